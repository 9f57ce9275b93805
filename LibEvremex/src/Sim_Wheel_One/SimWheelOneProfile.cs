/*
 * Holds a wheel configuration as a list of layers, each owning per-input digital input, rotary
 * encoder and clutch settings that are addressed by casting an enum id to a list index. Edits are
 * announced through the Raise methods, which fire the layer's own event first and then the
 * profile-wide ProfileChanged. The rest of the program can look up the setting that matches a raw
 * device value, list inputs acting as Fn hold or toggle, reset everything to defaults, compare two
 * profiles field by field, or fingerprint the whole profile as an uppercase hex SHA-512 string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LibEvremex.Framework;
using LibEvremex.Sim_Wheel_One.Enum;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Serialization;

namespace LibEvremex.Sim_Wheel_One
{
    [Serializable]
    public class SimWheelOneProfile : ICloneable
    {
        /// <summary>
        /// Indexed by (int)ELayer through the profile indexer; the main constructor fills it with
        /// two default layers, while the parameterless constructor leaves it null until the Layers
        /// setter assigns it.
        /// </summary>
        private List<Layer> _layers;
        [XmlIgnore]
        private Guid _profileId;

        /// <summary>
        /// Starts with an empty id and two freshly built default layers, so this[ELayer] works
        /// right away for the first two layer values.
        /// </summary>
        public SimWheelOneProfile(EventWrapper<object> profileChanged)
        {
            ProfileChanged = profileChanged;
            _profileId = Guid.Empty;
            _layers = new List<Layer> { Layer.CreateWithDefaults(), Layer.CreateWithDefaults() };
        }

        /// <summary>
        /// Leaves _layers and ProfileChanged unset, which lets XmlSerializer build the object and
        /// then fill Layers from the XML; ProfileChanged stays null, which RaiseProfileChangedEvent
        /// tolerates through its null-conditional call.
        /// </summary>
        public SimWheelOneProfile()
        {
        }

        [XmlIgnore]
        public EventWrapper<object> ProfileChanged { get; private set; }

        [XmlArray("Layers")]
        [XmlArrayItem("Layer")]
        public List<Layer> Layers
        {
            get => _layers;
            set => _layers = value;
        }

        /// <summary>
        /// Reads _layers[(int)layer], so the list order must match the numeric values of ELayer; an
        /// out-of-range value throws ArgumentOutOfRangeException.
        /// </summary>
        public Layer this[ELayer layer] => _layers[(int)layer];

        [XmlIgnore]
        public Guid ProfileId
        {
            get => _profileId;
            // Raises ProfileChanged on every assignment, even when the new id equals the old one.
            set
            {
                _profileId = value;
                RaiseProfileChangedEvent();
            }
        }

        /// <summary>
        /// Recomputed on each read, so it always reflects the current layers; the empty setter
        /// makes it a read/write property, which XmlSerializer needs before it writes the value
        /// out, and any value read back from XML is discarded.
        /// </summary>
        public string Hash
        {
            get => CalculateHash();
            set { /* Ignore set operations */ }
        }

        /// <summary>
        /// MemberwiseClone is shallow: the copy shares the same _layers list, the same Layer
        /// objects and the same ProfileChanged wrapper, so edits through either profile are seen by
        /// both.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone();
        }

        /// <summary>
        /// Pairs an input id with its primary-layer secondary function type and the
        /// PhysicalInputAttribute found on that enum value.
        /// </summary>
        public struct FnInput
        {
            public EDigitalInputId InputId;
            public ESecondaryFunctionType SecondaryFunctionType;
            public PhysicalInputAttribute PhysicalInput;

            public FnInput(EDigitalInputId inputId, ESecondaryFunctionType secondaryFunctionType, PhysicalInputAttribute physicalInput)
            {
                InputId = inputId;
                SecondaryFunctionType = secondaryFunctionType;
                PhysicalInput = physicalInput;
            }
        }

        /// <summary>
        /// Walks every EDigitalInputId value; values without a PhysicalInputAttribute become
        /// default(FnInput), whose SecondaryFunctionType is the enum's zero value, so they are kept
        /// only if IsFnHoldOrToggle accepts that value. Only the Primary layer is consulted,
        /// whatever the other layers hold.
        /// </summary>
        public List<FnInput> GetFnInputs()
        {
            var enumValues = System.Enum.GetValues(typeof(EDigitalInputId));
            var allinputs = enumValues.Cast<EDigitalInputId>()
                .Select(inputId => inputId.TryGetAttribute(out PhysicalInputAttribute physicalInput)
                    ? new FnInput(inputId, this[ELayer.Primary][inputId].SecondaryFunctionType, physicalInput)
                    : default);
            return allinputs.Where(fnInput => fnInput.SecondaryFunctionType.IsFnHoldOrToggle()).ToList();
        }

        public DigitalInput GetDigitalInput(in EDigitalInputId digitalInputId, in ELayer layer)
        {
            return this[layer][digitalInputId];
        }

        // DigitalInput GetDigitalInputFromDeviceValue and GetRotaryEncoder are used to translate the digital input values
        // and rotary encoders events received from the SimWheelOne device so that the correct
        // profile can be applied when sending the messages to the simulator.
        public DigitalInput GetDigitalInputFromDeviceValue(ushort deviceValue, in ELayer layer)
        {
            // Matches only the primary configuration's device value and returns the first hit in
            // list order, so if two inputs share a value the later one is never found.
            var digitalInput = this[layer].DigitalInputsList.FirstOrDefault(d => d.PrimaryInputConfiguration.InputDeviceValue == deviceValue);
            if (digitalInput != null)
                return digitalInput;

            // Either encoder direction counts as a match; for example, 25 is one of BottomLeft's
            // two default values, so when no digital input claims 25 the result is the
            // BottomLeftRotaryEncoderPush input.
            var rotaryEncoder = this[layer].RotaryEncodersList.FirstOrDefault(r => r.IncrementInputDeviceValue == deviceValue || r.DecrementInputDeviceValue == deviceValue);
            if (rotaryEncoder == null)
                return null;

            // Encoders are answered with the push-button input of the same control; the two center
            // encoders map to the left and right joystick pushes.
            switch (rotaryEncoder.EncoderId)
            {
                case EEncoderId.TopLeft:
                    return this[layer].DigitalInputsList.FirstOrDefault(d => d.InputId == EDigitalInputId.TopLeftRotaryEncoderPush);
                case EEncoderId.BottomLeft:
                    return this[layer].DigitalInputsList.FirstOrDefault(d => d.InputId == EDigitalInputId.BottomLeftRotaryEncoderPush);
                case EEncoderId.TopRight:
                    return this[layer].DigitalInputsList.FirstOrDefault(d => d.InputId == EDigitalInputId.TopRightRotaryEncoderPush);
                case EEncoderId.BottomRight:
                    return this[layer].DigitalInputsList.FirstOrDefault(d => d.InputId == EDigitalInputId.BottomRightRotaryEncoderPush);
                case EEncoderId.CenterLeft:
                    return this[layer].DigitalInputsList.FirstOrDefault(d => d.InputId == EDigitalInputId.LeftJoystickPush);
                case EEncoderId.CenterRight:
                    return this[layer].DigitalInputsList.FirstOrDefault(d => d.InputId == EDigitalInputId.RightJoystickPush);
                // An encoder id with no case here yields null, the same result as no match at all.
                default:
                    return null;
            }

        }

        public RotaryEncoder GetRotaryEncoder(in EEncoderId encoderId, in ELayer layer)
        {
            return this[layer][encoderId];
        }

        public Clutch GetClutch(in EClutchId clutchId, in ELayer layer)
        {
            return this[layer][clutchId];
        }

        private void RaiseProfileChangedEvent()
        {
            ProfileChanged?.Raise(new object());
        }

        /// <summary>
        /// The layer event fires before the profile-wide one, so a handler of ProfileChanged sees
        /// the layer handlers already run; the same order holds in the three methods below.
        /// </summary>
        public void RaiseDigitalInputChangedEvent(ELayer layer, EDigitalInputId digitalInputId)
        {
            this[layer].DigitalInputChanged.Raise(digitalInputId);
            RaiseProfileChangedEvent();
        }

        public void RaiseEncoderChangedEvent(ELayer layer, EEncoderId encoderId)
        {
            this[layer].EncoderChanged.Raise(encoderId);
            RaiseProfileChangedEvent();
        }

        public void RaiseClutchChangedEvent(ELayer layer, EClutchId clutchId)
        {
            this[layer].ClutchChanged.Raise(clutchId);
            RaiseProfileChangedEvent();
        }

        public void RaiseClutchSplineChangedEvent(ELayer layer, EClutchId clutchId, ESplineSegmentIndex splineSegmentIndex)
        {
            this[layer].ClutchSplineChanged.Raise(clutchId, splineSegmentIndex);
            RaiseProfileChangedEvent();
        }

        /// <summary>
        /// Keeps parallel lists whose positions must match the numeric values of EDigitalInputId,
        /// EEncoderId and EClutchId, since every indexer casts the id straight to a list index.
        /// </summary>
        public class Layer : ICloneable
        {
            /// <summary>
            /// Gives XmlSerializer a parameterless constructor; the empty lists are then replaced
            /// by the deserialized ones through the list setters, while the event wrappers built by
            /// the chained constructor are kept.
            /// </summary>
            public Layer() : this(new List<DigitalInput>(), new List<Clutch>(), new List<RotaryEncoder>())
            {
            }

            /// <summary>
            /// The event wrappers are always created here and are not serialized, so a layer read
            /// from XML gets fresh wrappers with no subscribers.
            /// </summary>
            public Layer(List<DigitalInput> digitalInputs, List<Clutch> clutches, List<RotaryEncoder> rotaryEncoders)
            {
                DigitalInputs = digitalInputs;
                Clutches = clutches;
                RotaryEncoders = rotaryEncoders;
                DigitalInputChanged = new EventWrapper<EDigitalInputId>();
                EncoderChanged = new EventWrapper<EEncoderId>();
                ClutchChanged = new EventWrapper<EClutchId>();
                ClutchSplineChanged = new EventWrapper<EClutchId, ESplineSegmentIndex>();
            }

            [XmlIgnore]
            public EventWrapper<EDigitalInputId> DigitalInputChanged { get; }

            [XmlIgnore]
            public EventWrapper<EEncoderId> EncoderChanged { get; }

            [XmlIgnore]
            public EventWrapper<EClutchId> ClutchChanged { get; }

            [XmlIgnore]
            public EventWrapper<EClutchId, ESplineSegmentIndex> ClutchSplineChanged { get; set; }

            [XmlArray("DigitalInputs")]
            [XmlArrayItem("DigitalInput")]
            public List<DigitalInput> DigitalInputs { get; set; }

            [XmlArray("Clutches")]
            [XmlArrayItem("Clutch")]
            public List<Clutch> Clutches { get; set; }

            [XmlArray("RotaryEncoders")]
            [XmlArrayItem("RotaryEncoder")]
            public List<RotaryEncoder> RotaryEncoders { get; set; }

            public Clutch this[EClutchId clutchId] => Clutches[(int)clutchId];
            public DigitalInput this[EDigitalInputId digitalInputId] => DigitalInputs[(int)digitalInputId];
            public IReadOnlyList<DigitalInput> DigitalInputsList => DigitalInputs;
            public RotaryEncoder this[EEncoderId encoderId] => RotaryEncoders[(int)encoderId];
            public IReadOnlyList<RotaryEncoder> RotaryEncodersList => RotaryEncoders;

            /// <summary>
            /// Shallow copy: the clone shares the three lists and all four event wrappers with the
            /// original.
            /// </summary>
            public object Clone()
            {
                return MemberwiseClone();
            }

            public static Layer CreateWithDefaults()
            {
                // Sized to the count returned by EnumHelpers.UniqueNameCount; inputs are then
                // added in the order EnumHelpers.ForEach visits the ids, which must agree with the
                // enum's numeric order for the indexer to find them.
                var digitalInputs = new List<DigitalInput>(EnumHelpers.UniqueNameCount<EDigitalInputId>());
                // Create the digital inputs with the default input mappings
                EnumHelpers.ForEach((EDigitalInputId digitalInputId) => { digitalInputs.Add(CreateDigitalInputForInputId(in digitalInputId)); });

                // Left is added before Right so each sits at its enum position for the clutch
                // indexer.
                var clutches = new List<Clutch> { new Clutch(EClutchId.Left), new Clutch(EClutchId.Right) };
                // Each encoder gets a pair of device values one apart (for example 21 and 20 for
                // TopLeft), and each pair sits next to the button number given to that encoder's
                // push input below (19 for TopLeft, 24 for BottomLeft).
                var rotaryEncoders = new List<RotaryEncoder>
                {
                    new RotaryEncoder(EEncoderId.TopLeft,21,20,true),
                    new RotaryEncoder(EEncoderId.BottomLeft,26,25,true),
                    new RotaryEncoder(EEncoderId.TopRight,31,30,true),
                    new RotaryEncoder(EEncoderId.BottomRight,36,35,true),
                    new RotaryEncoder(EEncoderId.CenterLeft,41,40,true),
                    new RotaryEncoder(EEncoderId.CenterRight,51,50,true),
                };

                return new Layer(digitalInputs, clutches, rotaryEncoders);
            }

            /// <summary>
            /// Builds the default single joystick-button output for one input; the button number
            /// either comes from the table below or equals the id's numeric value.
            /// </summary>
            private static DigitalInput CreateDigitalInputForInputId(in EDigitalInputId id)
            {
                switch (id)
                {
                    // Left Joystick Up, Down, Left and Right have specific joystick button values, for some reason they are not at the same positions as the others...
                    case EDigitalInputId.LeftJoystickUp:
                        return DigitalInput.SingleJoystickButtonOutput(id, 42);
                    case EDigitalInputId.LeftJoystickDown:
                        return DigitalInput.SingleJoystickButtonOutput(id, 44);
                    case EDigitalInputId.LeftJoystickLeft:
                        return DigitalInput.SingleJoystickButtonOutput(id, 45);
                    case EDigitalInputId.LeftJoystickRight:
                        return DigitalInput.SingleJoystickButtonOutput(id, 43);
                    // Right Joystick Up, Down, Left and Right have specific joystick button values
                    case EDigitalInputId.RightJoystickUp:
                        return DigitalInput.SingleJoystickButtonOutput(id, 52);
                    case EDigitalInputId.RightJoystickDown:
                        return DigitalInput.SingleJoystickButtonOutput(id, 54);
                    case EDigitalInputId.RightJoystickLeft:
                        return DigitalInput.SingleJoystickButtonOutput(id, 55);
                    case EDigitalInputId.RightJoystickRight:
                        return DigitalInput.SingleJoystickButtonOutput(id, 53);
                    // These have the same value as their id
                    case EDigitalInputId.TopLeftClusterTopLeftButton:
                    case EDigitalInputId.TopLeftClusterTopMiddleButton:
                    case EDigitalInputId.TopLeftClusterTopRightButton:
                    case EDigitalInputId.TopLeftClusterBottomLeftButton:
                    case EDigitalInputId.TopLeftClusterBottomRightButton:
                    case EDigitalInputId.CenterClusterTopLeftButton:
                    case EDigitalInputId.CenterClusterBottomLeftButton:
                    case EDigitalInputId.LeftClutch:
                    case EDigitalInputId.RightClutch:
                        // The cast keeps only the low eight bits of the id, so ids above 255 would
                        // wrap to a smaller button number.
                        return DigitalInput.SingleJoystickButtonOutput(id, (byte)id);
                    // Top right cluster has specific joystick button values
                    case EDigitalInputId.TopRightClusterTopLeftButton:
                        return DigitalInput.SingleJoystickButtonOutput(id, 12);
                    case EDigitalInputId.TopRightClusterTopMiddleButton:
                        return DigitalInput.SingleJoystickButtonOutput(id, 11);
                    case EDigitalInputId.TopRightClusterTopRightButton:
                        return DigitalInput.SingleJoystickButtonOutput(id, 10);
                    case EDigitalInputId.TopRightClusterBottomLeftButton:
                        return DigitalInput.SingleJoystickButtonOutput(id, 14);
                    case EDigitalInputId.TopRightClusterBottomRightButton:
                        return DigitalInput.SingleJoystickButtonOutput(id, 13);
                    case EDigitalInputId.CenterClusterTopRightButton:
                        return DigitalInput.SingleJoystickButtonOutput(id, 15);
                    case EDigitalInputId.CenterClusterBottomRightButton:
                        return DigitalInput.SingleJoystickButtonOutput(id, 16);
                    case EDigitalInputId.TopLeftRotaryEncoderPush:
                        return DigitalInput.SingleJoystickButtonOutput(id, 19);
                    case EDigitalInputId.BottomLeftRotaryEncoderPush:
                        return DigitalInput.SingleJoystickButtonOutput(id, 24);
                    case EDigitalInputId.TopRightRotaryEncoderPush:
                        return DigitalInput.SingleJoystickButtonOutput(id, 29);
                    case EDigitalInputId.BottomRightRotaryEncoderPush:
                        return DigitalInput.SingleJoystickButtonOutput(id, 34);
                    case EDigitalInputId.LeftJoystickPush:
                        return DigitalInput.SingleJoystickButtonOutput(id, 39);
                    case EDigitalInputId.RightJoystickPush:
                        return DigitalInput.SingleJoystickButtonOutput(id, 49);
                    case EDigitalInputId.LeftShifterPull:
                        return DigitalInput.SingleJoystickButtonOutput(id, 59);
                    case EDigitalInputId.LeftShifterPush:
                        return DigitalInput.SingleJoystickButtonOutput(id, 61);
                    case EDigitalInputId.RightShifterPull:
                        return DigitalInput.SingleJoystickButtonOutput(id, 60);
                    case EDigitalInputId.RightShifterPush:
                        return DigitalInput.SingleJoystickButtonOutput(id, 62);
                    // Any id not listed gets its own numeric value as its button number, the same
                    // rule as the group of cases above.
                    default:
                        return DigitalInput.SingleJoystickButtonOutput(id, (byte)id);
                }
            }
        }

        /// <summary>
        /// Serializes every layer in list order into one pipe-delimited string, hashes its UTF-8
        /// bytes with SHA-512 and returns the 64 hash bytes as 128 uppercase hex characters. Enums
        /// appear by their ToString names and numbers by their default formatting, so any change in
        /// a field's value or in list order yields a different hash.
        /// </summary>
        private string CalculateHash()
        {
            byte[] hashBytes;
            var sb = new StringBuilder();

            void GenerateDataByte(StringBuilder stringBuilder)
            {
                foreach (var layer in _layers)
                {
                    foreach (var digitalInput in layer.DigitalInputs)
                    {
                        // A null PrimaryInputConfiguration contributes empty fields through the
                        // null-conditional operator, so the field count per input stays the same;
                        // the secondary configuration is read without that guard.
                        stringBuilder
                            .Append($"{digitalInput.InputId}|")
                            .Append($"{digitalInput.PrimaryInputConfiguration?.InputDeviceValue}|")
                            .Append($"{digitalInput.PrimaryInputConfiguration?.PulseDuration}|")
                            .Append($"{digitalInput.PrimaryInputConfiguration?.ActivationType}|")
                            .Append($"{digitalInput.PrimaryInputConfiguration?.Edge}|")
                            .Append($"{digitalInput.SecondaryFunctionInterval}|")
                            .Append($"{digitalInput.SecondaryFunctionType}|")
                            .Append($"{digitalInput.SecondaryInputConfiguration.InputDeviceValue}|")
                            .Append($"{digitalInput.SecondaryInputConfiguration.PulseDuration}|")
                            .Append($"{digitalInput.SecondaryInputConfiguration.ActivationType}|")
                            .Append($"{digitalInput.SecondaryInputConfiguration.Edge}|")
                            ;
                    }

                    // Each encoder adds eight fields: its id, both device values with their types,
                    // its active flag, pulse duration and rate-limit flag.
                    foreach (var rotary in layer.RotaryEncoders)
                        stringBuilder.Append($"{rotary.EncoderId}|").Append($"{rotary.IncrementInputDeviceValue}|").Append($"{rotary.IncrementInputDeviceType}|")
                            .Append($"{rotary.DecrementInputDeviceValue}|").Append($"{rotary.DecrementInputDeviceType}|").Append($"{rotary.Active}|").Append($"{rotary.PulseDuration}|").Append($"{rotary.RateLimitEnabled}|");

                    foreach (var clutch in layer.Clutches)
                    {
                        stringBuilder.Append($"{clutch.OutputType}|").Append($"{clutch.DeadzoneBottomType}|").Append($"{clutch.DeadzoneBottom}|")
                            .Append($"{clutch.DeadzoneTop}|").Append($"{clutch.DeadzoneTopType}|").Append($"{clutch.OutputAxis}|").Append($"{clutch.OutputScale}|").Append($"{clutch.OutputType}|");
                        // Spline segments follow their clutch's own fields, so segment data stays
                        // grouped under the clutch it belongs to.
                        foreach (var segment in clutch.Spline.Segments)
                            stringBuilder.Append($"{segment.Index}|").Append($"{segment.A}|").Append($"{segment.B}|").Append($"{segment.C}|")
                                .Append($"{segment.D}|").Append($"{segment.RangeStart}|");
                    }
                }
            }

            // The data string is built inside the using block, and the hash object is disposed
            // once the bytes are computed.
            using (SHA512 sha512 = new SHA512Managed())
            {
                GenerateDataByte(sb);
                hashBytes = sha512.ComputeHash(Encoding.UTF8.GetBytes(sb.ToString()));
            }
            var hashSb = new StringBuilder();
            foreach (var data in hashBytes)
                hashSb.Append(data.ToString("X2"));
            return hashSb.ToString();
        }

        /// <summary>
        /// Resets every digital input, encoder and clutch of every layer in place through its own
        /// LoadDefaultSettings; the lists are not rebuilt, so each layer must already hold an entry
        /// at every enum index.
        /// </summary>
        public void LoadDefaultSettings()
        {
            EnumHelpers.ForEach((ELayer layer) =>
            {
                EnumHelpers.ForEach((EDigitalInputId id) => { this[layer][id].LoadDefaultSettings(); });
                EnumHelpers.ForEach((EEncoderId id) => { this[layer][id].LoadDefaultSettings(); });
                EnumHelpers.ForEach((EClutchId id) => { this[layer][id].LoadDefaultSettings(); });
            });
        }

        /// <summary>
        /// Compares only the items reachable through the enum ids, layer by layer, using each
        /// item's own Equals; ProfileId, the event wrappers and any list entries beyond the enum
        /// range are ignored, and the first mismatch returns false.
        /// </summary>
        public override bool Equals(object obj)
        {
            // Try to cast the object to the same type as this
            if (!(obj is SimWheelOneProfile otherProfile)) return false;

            foreach (ELayer layer in System.Enum.GetValues(typeof(ELayer)))
            {
                foreach (EDigitalInputId digitalInput in System.Enum.GetValues(typeof(EDigitalInputId)))
                {
                    var thisDigitalInput = this[layer][digitalInput];
                    var otherDigitalInput = otherProfile[layer][digitalInput];
                    if (!thisDigitalInput.Equals(otherDigitalInput))
                        return false;
                }

                foreach (EEncoderId encoder in System.Enum.GetValues(typeof(EEncoderId)))
                {
                    var thisEncoder = this[layer][encoder];
                    var otherEncoder = otherProfile[layer][encoder];
                    if (!thisEncoder.Equals(otherEncoder))
                        return false;
                }

                foreach (EClutchId clutch in System.Enum.GetValues(typeof(EClutchId)))
                {
                    var thisClutch = this[layer][clutch];
                    var otherClutch = otherProfile[layer][clutch];
                    if (!thisClutch.Equals(otherClutch))
                        return false;
                    var thisSpline = thisClutch.Spline;
                    var otherSpline = otherClutch.Spline;
                    // Segments are compared separately from the clutch's Equals, by casting each
                    // ESplineSegmentIndex value to a position in both splines' segment lists.
                    foreach (ESplineSegmentIndex segmentIndex in System.Enum.GetValues(typeof(ESplineSegmentIndex)))
                    {
                        if (!thisSpline.Segments[(int)segmentIndex].Equals(otherSpline.Segments[(int)segmentIndex]))
                            return false;
                    }
                }
            }

            // Reached only when every layer, input, encoder, clutch and spline segment matched.
            return true;
        }
    }
}
