/*
 * Holds a lever profile: a Guid, plus settings for the pull input and the push input.
 * InputConfiguration holds one input's values with defaults, equality and hashing. The property
 * setters compare the old and new values. On a change they raise the per-setting event, if there
 * is one, and the shared profile-changed wrapper supplied by the owner. With the parameterless
 * constructor every wrapper stays null, which is why each raise is null-checked.
 */
using System;
using System.Xml.Serialization;
using LibEvremex.Framework;
using LibEvremex.Sim_MagShift_Shared.Enum;

namespace LibEvremex.Sim_MagShift_Shared
{
	[Serializable]
	public abstract class SimMagShiftProfileBase : ICloneable
	{
		[XmlIgnore]
		protected Framework.EventWrapper<object> _profileChanged;
		[XmlIgnore]
		private Guid _profileId;

		[XmlIgnore]
		public Framework.EventWrapper<object> InputLeverPullSettingsChanged;
		protected Settings _inputLeverPull;

		[XmlIgnore]
		public Framework.EventWrapper<object> InputLeverPushSettingsChanged;
		protected Settings _inputLeverPush;

		[XmlIgnore]
		public Guid ProfileId
		{
			get
			{
				return _profileId;
			}
			set
			{
				if(_profileId != value)
				{
					_profileId = value;
					RaiseProfileChangedEvent();
				}
			}
		}

		protected int InputLeverPullHashCode
		{
			get
			{
				return InputLeverPull.GetHashCode();
			}
		}

		public Settings InputLeverPull
		{
			get
			{
				return _inputLeverPull;
			}
			set
			{
				// A null value throws here, because Equals is called on it.
				if(!value.Equals(_inputLeverPull))
				{
					_inputLeverPull = value;

					// This wrapper is null when the object was built with the parameterless
					// constructor.
					if (InputLeverPullSettingsChanged != null)
					{
						InputLeverPullSettingsChanged.Raise(new object());
					}

					RaiseProfileChangedEvent();
				}
			}
		}

		protected int InputLeverPushHashCode
		{
			get
			{
				return InputLeverPush.GetHashCode();
			}
		}

		public Settings InputLeverPush
		{
			get
			{
				return _inputLeverPush;
			}
			set
			{
				if(!value.Equals(_inputLeverPush))
				{
					_inputLeverPush = value;

					if (InputLeverPushSettingsChanged != null)
					{
						InputLeverPushSettingsChanged.Raise(new object());
					}

					RaiseProfileChangedEvent();
				}
			}
		}

		/// <summary>
		/// The empty setter makes this a read/write property, which XmlSerializer needs in order to
		/// write it. Any value assigned to it is dropped.
		/// </summary>
		public string Hash
		{
			get
			{
				return GetHashCode().ToString();
			}
			set
			{ }
		}

		protected SimMagShiftProfileBase()
		{
			// No event is raised, since Guid.Empty equals the field's default and no wrapper
			// exists yet.
			ProfileId = Guid.Empty;

			_inputLeverPull = new Settings(EInputId.InputLeverPull);
			_inputLeverPush = new Settings(EInputId.InputLeverPush);
		}

		/// <summary>
		/// this() runs first, so both Settings already exist when the wrappers are attached.
		/// </summary>
		protected SimMagShiftProfileBase(Framework.EventWrapper<object> profileChanged) : this()
		{
			_profileChanged = profileChanged;

			InputLeverPullSettingsChanged = new Framework.EventWrapper<object>();
			InputLeverPushSettingsChanged = new Framework.EventWrapper<object>();
		}

		public abstract void LoadDefaultSettings();

		public abstract object Clone();

		protected void RaiseProfileChangedEvent()
		{
			if (_profileChanged != null)
			{
				_profileChanged.Raise(new object());
			}
		}
	}

	public class InputConfiguration
	{
		private const EMode MODE_DEFAULT_VALUE = EMode.Hold;
		private const EInputDeviceType INPUT_DEVICE_TYPE_DEFAULT_VALUE = EInputDeviceType.Gamepad;
		private const EInputEvent ACTIVATION_EDGE_DEFAULT_VALUE = EInputEvent.RisingEdge;
		private const ushort PULSEDURATION_DEFAULT_VALUE = 100;
		/// <summary>
		/// LoadDefaultSettings restores InputDeviceValue to this per-instance default.
		/// </summary>
		private ushort _inputDeviceValueDefaultValue = 1;

		public EMode Mode { get; set; }
		public EInputDeviceType InputDeviceType { get; set; }
		public ushort InputDeviceValue { get; set; }
		public EInputEvent ActivationEdge { get; set; }
		public ushort PulseDuration { get; set; }

		public InputConfiguration()
		{
			LoadDefaultSettings();
		}

		/// <summary>
		/// The same number becomes both the current InputDeviceValue and the remembered default.
		/// new InputConfiguration(5) starts at 5, and LoadDefaultSettings later resets it to 5.
		/// </summary>
		public InputConfiguration(ushort inputDeviceValueDefaultValue)
			: this(
				  MODE_DEFAULT_VALUE,
				  INPUT_DEVICE_TYPE_DEFAULT_VALUE,
				  inputDeviceValueDefaultValue,
				  ACTIVATION_EDGE_DEFAULT_VALUE,
				  PULSEDURATION_DEFAULT_VALUE,
				  inputDeviceValueDefaultValue)
		{
		}

		public InputConfiguration(EMode mode, EInputDeviceType inputDeviceType, ushort inputDeviceValue, EInputEvent activationEdge, ushort pulseDuration, ushort inputDeviceValueDefaultValue = 1)
		{
			Mode = mode;
			InputDeviceType = inputDeviceType;
			InputDeviceValue = inputDeviceValue;
			ActivationEdge = activationEdge;
			PulseDuration = pulseDuration;
			_inputDeviceValueDefaultValue = inputDeviceValueDefaultValue;
		}

		public void LoadDefaultSettings()
		{
			Mode = MODE_DEFAULT_VALUE;
			InputDeviceType = INPUT_DEVICE_TYPE_DEFAULT_VALUE;
			InputDeviceValue = _inputDeviceValueDefaultValue;
			ActivationEdge = ACTIVATION_EDGE_DEFAULT_VALUE;
			PulseDuration = PULSEDURATION_DEFAULT_VALUE;
		}

		/// <summary>
		/// The hash uses the same five properties that Equals compares, so equal configurations
		/// hash the same. The remembered default is left out of both.
		/// </summary>
		public override int GetHashCode()
		{
			return new { Mode, InputDeviceType, InputDeviceValue, ActivationEdge, PulseDuration }.GetHashCode();
		}

		public override bool Equals(object obj)
		{
			// as yields null for null or for another type, which makes the result false.
			var other = obj as InputConfiguration;

			if (other == null)
			{
				return false;
			}

			return (Mode == other.Mode &&
					InputDeviceType == other.InputDeviceType &&
					InputDeviceValue == other.InputDeviceValue &&
					ActivationEdge == other.ActivationEdge &&
					PulseDuration == other.PulseDuration);
		}
	}
}
