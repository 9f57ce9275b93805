/*
 * Holds a wheel profile as a list of layers and serializes it with XmlSerializer. Each layer keeps
 * its own lists of digital inputs, clutches and rotary encoders. The constructor that takes an
 * event wrapper builds two default layers, while the parameterless constructors leave the content
 * to deserialization. Lookups go through indexers that cast an enum id to byte and use it as a
 * list position, so every list's order must follow its enum's numeric values. Callers change an
 * element and then call a Raise method, which fires the layer's own event and then the
 * profile-wide ProfileChanged; Hash and Equals walk the same content to compare profiles.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Serialization;
using LibEvremex.Framework;
using LibEvremex.Sim_Wheel_One.Enum;

namespace LibEvremex.Sim_Wheel_One
{
    /// <summary>
    /// Marked serializable, but the XML shape comes from the XmlArray/XmlIgnore attributes read by
    /// XmlSerializer, which needs the public parameterless constructors below.
    /// </summary>
    [Serializable]
    public class SimWheelOneProfile : ICloneable
    {
        /// <summary>
        /// One complete set of input, clutch and encoder settings, with its own change events so
        /// listeners can follow a single layer.
        /// </summary>
        public class Layer : ICloneable
        {
            /// <summary>
            /// Events are left out of the XML and are created again by the constructor, so a
            /// deserialized layer still has live wrappers.
            /// </summary>
            [XmlIgnore]
            public EventWrapper<EDigitalInputId> DigitalInputChanged { get; private set; }
            [XmlIgnore]
            public EventWrapper<EEncoderId> EncoderChanged { get; private set; }
            [XmlIgnore]
            public EventWrapper<EClutchId> ClutchChanged { get; private set; }
            [XmlIgnore]
            public EventWrapper<EClutchId, ESplineSegmentIndex> ClutchSplineChanged { get; set; }

            /// <summary>
            /// Position in this list is the EDigitalInputId value, because the indexer below reads
            /// DigitalInputs[(byte)id].
            /// </summary>
            [XmlArray("DigitalInputs"), XmlArrayItem("DigitalInput")]
            public List<DigitalInput> DigitalInputs { get; set; }

            [XmlArray("Clutches"), XmlArrayItem("Clutch")]
            public List<Clutch> Clutches { get; set; }

            [XmlArray("RotaryEncoders"), XmlArrayItem("RotaryEncoder")]
            public List<RotaryEncoder> RotaryEncoders { get; set; }

            /// <summary>
            /// Builds a layer with one entry per digital input id, the two clutches and the six
            /// encoders, each given a fixed default button or device value.
            /// </summary>
            public static Layer CreateWithDefaults()
            {
                // Capacity is taken from the count of unique enum names, so enum aliases do not
                // make the list larger than needed.
                List<DigitalInput> digitalInputs = new List<DigitalInput>(EnumHelpers.UniqueNameCount<EDigitalInputId>());
                // The entry is added in the order ForEach visits the ids, and the indexer only
                // finds the right input if that order matches the ids' numeric values.
                EnumHelpers.ForEach<EDigitalInputId>(digitalInputId =>
                {
                    digitalInputs.Add(CreateDigitalInputForInputId(digitalInputId));
                });

                // Left is added before Right, so this[EClutchId] returns the right clutch only if
                // Left and Right have the values 0 and 1.
                List<Clutch> clutches = new List<Clutch>
            {
                new Clutch(EClutchId.Left),
                new Clutch(EClutchId.Right)
            };

                // Encoders are listed in the order the indexer expects: TopLeft at position 0
                // through CenterRight at position 5, each with its two device values and a true
                // flag.
                List<RotaryEncoder> rotaryEncoders = new List<RotaryEncoder>
            {
                new RotaryEncoder(EEncoderId.TopLeft, 21, 20, true),
                new RotaryEncoder(EEncoderId.BottomLeft, 26, 25, true),
                new RotaryEncoder(EEncoderId.TopRight, 31, 30, true),
                new RotaryEncoder(EEncoderId.BottomRight, 36, 35, true),
                new RotaryEncoder(EEncoderId.CenterLeft, 41, 40, true),
                new RotaryEncoder(EEncoderId.CenterRight, 51, 50, true)
            };

                return new Layer(digitalInputs, clutches, rotaryEncoders);
            }

            /// <summary>
            /// Creates empty lists for XmlSerializer to fill; event wrappers still get created
            /// through the chained constructor.
            /// </summary>
            public Layer() : this(
                new List<DigitalInput>(),
                new List<Clutch>(),
                new List<RotaryEncoder>()
            )
            { }

            /// <summary>
            /// Picks the default button number for one input, either from the explicit table below
            /// or, where no case lists a number, from the id's own numeric value.
            /// </summary>
            private static DigitalInput CreateDigitalInputForInputId(in EDigitalInputId id)
            {
                switch (id)
                {
                    case EDigitalInputId.LeftJoystickUp:
                        return DigitalInput.SingleJoystickButtonOutput(id, 42);

                    case EDigitalInputId.LeftJoystickDown:
                        return DigitalInput.SingleJoystickButtonOutput(id, 44);

                    case EDigitalInputId.LeftJoystickLeft:
                        return DigitalInput.SingleJoystickButtonOutput(id, 45);

                    case EDigitalInputId.LeftJoystickRight:
                        return DigitalInput.SingleJoystickButtonOutput(id, 43);

                    case EDigitalInputId.RightJoystickUp:
                        return DigitalInput.SingleJoystickButtonOutput(id, 52);

                    case EDigitalInputId.RightJoystickDown:
                        return DigitalInput.SingleJoystickButtonOutput(id, 54);

                    case EDigitalInputId.RightJoystickLeft:
                        return DigitalInput.SingleJoystickButtonOutput(id, 55);

                    case EDigitalInputId.RightJoystickRight:
                        return DigitalInput.SingleJoystickButtonOutput(id, 53);

                    case EDigitalInputId.TopLeftClusterTopLeftButton:
                    case EDigitalInputId.TopLeftClusterTopMiddleButton:
                    case EDigitalInputId.TopLeftClusterTopRightButton:
                    case EDigitalInputId.TopLeftClusterBottomLeftButton:
                    case EDigitalInputId.TopLeftClusterBottomRightButton:
                    case EDigitalInputId.CenterClusterTopLeftButton:
                    case EDigitalInputId.CenterClusterBottomLeftButton:
                    case EDigitalInputId.LeftClutch:
                    case EDigitalInputId.RightClutch:
                        // These ids use their own enum value as the button number, so changing the
                        // enum's numbering changes their default output.
                        return DigitalInput.SingleJoystickButtonOutput(id, (byte)id);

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

                    default:
                        // Any id without its own case is handled the same way as the grouped case
                        // above.
                        return DigitalInput.SingleJoystickButtonOutput(id, (byte)id);
                }
            }

            /// <summary>
            /// Stores the given list references as they are, so the caller and the layer share the
            /// same lists.
            /// </summary>
            public Layer(List<DigitalInput> digitalInputs,
                List<Clutch> clutches,
                List<RotaryEncoder> rotaryEncoders)
            {
                DigitalInputs = digitalInputs;
                Clutches = clutches;
                RotaryEncoders = rotaryEncoders;

                DigitalInputChanged = new EventWrapper<EDigitalInputId>();
                EncoderChanged = new EventWrapper<EEncoderId>();
                ClutchChanged = new EventWrapper<EClutchId>();
                ClutchSplineChanged = new EventWrapper<EClutchId, ESplineSegmentIndex>();
            }

            /// <summary>
            /// Indexing needs no search, but it throws ArgumentOutOfRangeException if the list is
            /// shorter than the id's value, for example in a layer built by the parameterless
            /// constructor.
            /// </summary>
            public Clutch this[EClutchId clutchId] => Clutches[(byte)clutchId];
            public DigitalInput this[EDigitalInputId digitalInputId] => DigitalInputs[(byte)digitalInputId];
            public IReadOnlyList<DigitalInput> DigitalInputsList => DigitalInputs;
            public RotaryEncoder this[EEncoderId encoderId] => RotaryEncoders[(byte)encoderId];
            public IReadOnlyList<RotaryEncoder> RotaryEncodersList => RotaryEncoders;

            /// <summary>
            /// MemberwiseClone copies only the references, so the clone shares the lists, elements
            /// and event wrappers with the original.
            /// </summary>
            public object Clone() => MemberwiseClone();
        }

        /// <summary>
        /// Supplied by the creator of the profile and null after deserialization;
        /// RaiseProfileChangedEvent checks for that.
        /// </summary>
        [XmlIgnore]
        public EventWrapper<object> ProfileChanged { get; private set; }

        [XmlIgnore]
        private Guid _profileId;
        /// <summary>
        /// Position in this list is the ELayer value; the main constructor fills positions 0 and 1.
        /// </summary>
        private List<Layer> _layers;

        [XmlArray("Layers"), XmlArrayItem("Layer")]
        public List<Layer> Layers
        {
            get => _layers;
            set => _layers = value;
        }

        /// <summary>
        /// Gives the profile two default layers and an empty id, and takes the profile-level change
        /// event from the caller.
        /// </summary>
        public SimWheelOneProfile(EventWrapper<object> profileChanged)
        {
            ProfileChanged = profileChanged;
            _profileId = Guid.Empty;
            _layers = new List<Layer> { Layer.CreateWithDefaults(), Layer.CreateWithDefaults() };
        }

        /// <summary>
        /// Leaves _layers and ProfileChanged null for XmlSerializer, so any lookup before
        /// deserialization fills Layers throws.
        /// </summary>
        public SimWheelOneProfile()
        {
        }

        public DigitalInput GetDigitalInput(in EDigitalInputId digitalInputId, in ELayer layer)
        {
            return _layers[(byte)layer][digitalInputId];
        }

        /// <summary>
        /// Finds the digital input that a raw device value belongs to. It first compares against
        /// each input's primary device value. If none matches, it looks for an encoder whose
        /// increment or decrement value matches and returns that encoder's push button instead. It
        /// returns null when neither search finds a match.
        /// </summary>
        public DigitalInput GetDigitalInputFromDeviceValue(ushort deviceValue, in ELayer layer)
        {
            var digitalInput = this[layer].DigitalInputsList.FirstOrDefault(d =>
                d.PrimaryInputConfiguration.InputDeviceValue == deviceValue);
            if (digitalInput != null) return digitalInput;

            // Only the first matching encoder is used, so two encoders sharing a device value
            // resolve to the earlier one in the list.
            var rotaryEncoder = this[layer].RotaryEncodersList.FirstOrDefault(r =>
                r.IncrementInputDeviceValue == deviceValue || r.DecrementInputDeviceValue == deviceValue);
            if (rotaryEncoder != null)
            {
                switch (rotaryEncoder.EncoderId)
                {
                    case EEncoderId.TopLeft:
                        return this[layer].DigitalInputsList.FirstOrDefault(d =>
                            d.InputId == EDigitalInputId.TopLeftRotaryEncoderPush);
                    case EEncoderId.BottomLeft:
                        return this[layer].DigitalInputsList.FirstOrDefault(d =>
                            d.InputId == EDigitalInputId.BottomLeftRotaryEncoderPush);
                    case EEncoderId.TopRight:
                        return this[layer].DigitalInputsList.FirstOrDefault(d =>
                            d.InputId == EDigitalInputId.TopRightRotaryEncoderPush);
                    case EEncoderId.BottomRight:
                        return this[layer].DigitalInputsList.FirstOrDefault(d =>
                            d.InputId == EDigitalInputId.BottomRightRotaryEncoderPush);
                    // The centre encoders are paired with the joystick push buttons rather than an
                    // encoder push input.
                    case EEncoderId.CenterLeft:
                        return this[layer].DigitalInputsList.FirstOrDefault(d =>
                            d.InputId == EDigitalInputId.LeftJoystickPush);
                    case EEncoderId.CenterRight:
                        return this[layer].DigitalInputsList.FirstOrDefault(d =>
                            d.InputId == EDigitalInputId.RightJoystickPush);
                }
            }

            // Reached both when nothing matches and when an encoder id has no case in the switch.
            return null;
        }

        public RotaryEncoder GetRotaryEncoder(in EEncoderId encoderId, in ELayer layer)
        {
            return this[layer][encoderId];
        }

        public Clutch GetClutch(in EClutchId clutchId, in ELayer layer)
        {
            return this[layer][clutchId];
        }

        /// <summary>
        /// Throws ArgumentOutOfRangeException for a layer value at or above the number of layers
        /// held.
        /// </summary>
        public Layer this[ELayer layer] => _layers[(byte)layer];

        /// <summary>
        /// Sends a fresh object as the payload; listeners get no detail, only the fact that
        /// something in the profile changed.
        /// </summary>
        private void RaiseProfileChangedEvent()
        {
            this.ProfileChanged?.Raise(new object());
        }

        /// <summary>
        /// The specific per-layer event fires before the profile-wide one, so layer listeners have
        /// updated before ProfileChanged handlers run.
        /// </summary>
        public void RaiseDigitalInputChangedEvent(ELayer layer, EDigitalInputId digitalInputId)
        {
            this[layer].DigitalInputChanged.Raise(digitalInputId);
            this.RaiseProfileChangedEvent();
        }

        public void RaiseEncoderChangedEvent(ELayer layer, EEncoderId encoderId)
        {
            this[layer].EncoderChanged.Raise(encoderId);
            this.RaiseProfileChangedEvent();
        }

        public void RaiseClutchChangedEvent(ELayer layer, EClutchId clutchId)
        {
            this[layer].ClutchChanged.Raise(clutchId);
            this.RaiseProfileChangedEvent();
        }

        public void RaiseClutchSplineChangedEvent(ELayer layer, EClutchId clutchId, ESplineSegmentIndex splineSegmentIndex)
        {
            this[layer].ClutchSplineChanged.Raise(clutchId, splineSegmentIndex);
            this.RaiseProfileChangedEvent();
        }

        /// <summary>
        /// Not written to the XML, so a deserialized profile comes back with Guid.Empty; setting it
        /// also fires ProfileChanged.
        /// </summary>
        [XmlIgnore]
        public Guid ProfileId
        {
            get => _profileId;
            set
            {
                _profileId = value;
                RaiseProfileChangedEvent();
            }
        }

        // Hash is recalculated on get to reflect the current state.
        // The setter exists only for serializer compatibility.
        public string Hash 
        { 
            get => CalculateHash(); 
            set { } 
        }

        /// <summary>
        /// Joins every layer's input, encoder, clutch and spline segment values into one text,
        /// ending each value with '|'. It then hashes that text with SHA-512 and returns the 64
        /// bytes as 128 uppercase hex characters. Changing which fields are appended, or their
        /// order, changes every stored hash.
        /// </summary>
        private string CalculateHash()
        {
            StringBuilder combinedData = new StringBuilder();

            // Layers and elements are visited in list order, so two profiles with the same
            // settings in a different order give different hashes.
            foreach (var layer in _layers)
            {
                foreach (var digitalInput in layer.DigitalInputs)
                {
                    // A null PrimaryInputConfiguration makes the ?. expressions null, and
                    // interpolation turns them into empty text, so the field becomes just '|'.
                    combinedData.Append($"{digitalInput.InputId}|")
                                .Append($"{digitalInput.PrimaryInputConfiguration?.InputDeviceValue}|")
                                .Append($"{digitalInput.PrimaryInputConfiguration?.PulseDuration}|")
                                .Append($"{digitalInput.PrimaryInputConfiguration?.ActivationType}|")
                                .Append($"{digitalInput.PrimaryInputConfiguration?.Edge}|")
                                .Append($"{digitalInput.SecondaryFunctionInterval}|")
                                .Append($"{digitalInput.SecondaryFunctionType}|")
                                .Append($"{digitalInput.SecondaryInputConfiguration.InputDeviceValue}|")
                                .Append($"{digitalInput.SecondaryInputConfiguration.PulseDuration}|")
                                .Append($"{digitalInput.SecondaryInputConfiguration.ActivationType}|")
                                .Append($"{digitalInput.SecondaryInputConfiguration.Edge}|");
                }

                foreach (var encoder in layer.RotaryEncoders)
                {
                    combinedData.Append($"{encoder.EncoderId}|")
                                .Append($"{encoder.IncrementInputDeviceValue}|")
                                .Append($"{encoder.IncrementInputDeviceType}|")
                                .Append($"{encoder.DecrementInputDeviceValue}|")
                                .Append($"{encoder.DecrementInputDeviceType}|")
                                .Append($"{encoder.Active}|")
                                .Append($"{encoder.PulseDuration}|")
                                .Append($"{encoder.RateLimitEnabled}|");
                }

                foreach (var clutch in layer.Clutches)
                {
                    combinedData.Append($"{clutch.OutputType}|")
                                .Append($"{clutch.DeadzoneBottomType}|")
                                .Append($"{clutch.DeadzoneBottom}|")
                                .Append($"{clutch.DeadzoneTop}|")
                                .Append($"{clutch.DeadzoneTopType}|")
                                .Append($"{clutch.OutputAxis}|")
                                .Append($"{clutch.OutputScale}|")
                                .Append($"{clutch.OutputType}|");

                    // Segment values are formatted with the current culture, so the same numbers
                    // can give different text and a different hash on machines with different
                    // number formats.
                    foreach (var segment in clutch.Spline.Segments)
                    {
                        combinedData.Append($"{segment.Index}|")
                                    .Append($"{segment.A}|")
                                    .Append($"{segment.B}|")
                                    .Append($"{segment.C}|")
                                    .Append($"{segment.D}|")
                                    .Append($"{segment.RangeStart}|");
                    }
                }
            }

            byte[] hashBytes;
            // The using block disposes the hash object once the single ComputeHash call has
            // finished.
            using (SHA512 sha512 = new SHA512Managed())
            {
                hashBytes = sha512.ComputeHash(Encoding.UTF8.GetBytes(combinedData.ToString()));
            }

            StringBuilder hashStringBuilder = new StringBuilder();
            // "X2" writes each byte as two uppercase hex digits with a leading zero, so byte 10
            // becomes "0A" and the result always has a fixed length.
            foreach (byte b in hashBytes) hashStringBuilder.Append(b.ToString("X2"));
            return hashStringBuilder.ToString();
        }

        /// <summary>
        /// Shallow copy: the clone shares the layer list and the ProfileChanged wrapper with the
        /// original.
        /// </summary>
        public object Clone() => MemberwiseClone();

        /// <summary>
        /// Resets every input, encoder and clutch in every ELayer value through its own
        /// LoadDefaultSettings, and needs one layer for each ELayer value.
        /// </summary>
        public void LoadDefaultSettings()
        {
            EnumHelpers.ForEach<ELayer>(layer =>
            {
                EnumHelpers.ForEach<EDigitalInputId>(id => this[layer][id].LoadDefaultSettings());
                EnumHelpers.ForEach<EEncoderId>(id => this[layer][id].LoadDefaultSettings());
                EnumHelpers.ForEach<EClutchId>(id => this[layer][id].LoadDefaultSettings());
            });
        }

        /// <summary>
        /// Compares item by item over every enum value of every layer. It returns false at the
        /// first element that differs, and it also returns false for any object that is not a
        /// SimWheelOneProfile.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is SimWheelOneProfile profile)) return false;

            // Enum.GetValues returns every declared value, aliases included, so each layer named
            // by ELayer must exist in both profiles or the indexer throws.
            foreach(ELayer layer in System.Enum.GetValues(typeof(ELayer)))
            {
                foreach(EDigitalInputId inputId in System.Enum.GetValues(typeof(EDigitalInputId)))
                {
                    var thisDigitalInput = this[layer][inputId];
                    var thatDigitalInput = profile[layer][inputId];
                    if (!thisDigitalInput.Equals(thatDigitalInput)) return false;
                }

                foreach(EEncoderId encoderId in System.Enum.GetValues(typeof(EEncoderId)))
                {
                    var thisEncoder = this[layer][encoderId];
                    var thatEncoder = profile[layer][encoderId];
                    if (!thisEncoder.Equals(thatEncoder)) return false;
                }

                foreach(EClutchId clutchId in System.Enum.GetValues(typeof(EClutchId)))
                {
                    var thisClutch = this[layer][clutchId];
                    var thatClutch = profile[layer][clutchId];
                    if (!thisClutch.Equals(thatClutch)) return false;

                    // Splines are also compared segment by segment, apart from whatever
                    // Clutch.Equals checks.
                    var thisClutchSpline = thisClutch.Spline;
                    var thatClutchSpline = thatClutch.Spline;

                    // Each segment is found by casting its index enum to byte, so both splines
                    // need a segment at every ESplineSegmentIndex position.
                    foreach (ESplineSegmentIndex segmentId in System.Enum.GetValues(typeof(ESplineSegmentIndex)))
                    {
                        if (!thisClutchSpline.Segments[(byte)segmentId].Equals(thatClutchSpline.Segments[(byte)segmentId])) return false;
                    }
                }
            }

            return true;
        }
    }
}
