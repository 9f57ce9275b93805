/*
 * Serializable profile holding a bottom deadzone and six values named for 0, 20, 40, 60, 80 and
 * 100 percent. Each setter stores its value and raises the shared change event, if one was given,
 * so listeners hear of every edit. Profiles compare equal by these seven stored values and can be
 * copied shallowly.
 */
using System;
using System.Xml.Serialization;
using LibEvremex.Framework;

namespace LibEvremex
{
  [Serializable]
  public class ProfileBase : ICloneable
  {
    /// <summary>
    /// This limit value means the deadzone setters accept any value.
    /// </summary>
    protected const int NO_MAXIMUM = -1;

    [XmlIgnore]
    private int _deadzoneBottomPercentage;
    [XmlIgnore]
    private int _zeroPercentage;
    [XmlIgnore]
    private int _twentyPercentage;
    [XmlIgnore]
    private int _fourtyPercentage;
    [XmlIgnore]
    private int _sixtyPercentage;
    [XmlIgnore]
    private int _eightyPercentage;
    [XmlIgnore]
    private int _hundredPercentage;

    [XmlIgnore]
    protected EventWrapper<object> _profileChanged;
    [XmlIgnore]
    protected int _maximumAllowedDeadzoneValue = NO_MAXIMUM;

    /// <summary>
    /// A profile built this way has no event and no limit, so it raises nothing and accepts any
    /// deadzone; XmlSerializer needs this parameterless constructor.
    /// </summary>
    public ProfileBase()
    {
    }

    public ProfileBase(EventWrapper<object> profileChanged, int maximumAllowedDeadzoneValue)
    {
      _profileChanged = profileChanged;
      _maximumAllowedDeadzoneValue = maximumAllowedDeadzoneValue;
    }

    public int DeadzoneBottomPercentage
    {
      get => _deadzoneBottomPercentage;
      set
      {
        // Values above a set limit are ignored and raise no event. Only the deadzones are limited,
        // not the six percentage values.
        if (_maximumAllowedDeadzoneValue != NO_MAXIMUM && value > _maximumAllowedDeadzoneValue)
          return;

        _deadzoneBottomPercentage = value;
        RaiseProfileChangedEvent();
      }
    }

    public int ZeroPercentage
    {
      get => _zeroPercentage;
      set
      {
        // The event fires even when the new value equals the old one.
        _zeroPercentage = value;
        RaiseProfileChangedEvent();
      }
    }

    public int TwentyPercentage
    {
      get => _twentyPercentage;
      set
      {
        _twentyPercentage = value;
        RaiseProfileChangedEvent();
      }
    }

    public int FourtyPercentage
    {
      get => _fourtyPercentage;
      set
      {
        _fourtyPercentage = value;
        RaiseProfileChangedEvent();
      }
    }

    public int SixtyPercentage
    {
      get => _sixtyPercentage;
      set
      {
        _sixtyPercentage = value;
        RaiseProfileChangedEvent();
      }
    }

    public int EightyPercentage
    {
      get => _eightyPercentage;
      set
      {
        _eightyPercentage = value;
        RaiseProfileChangedEvent();
      }
    }

    public int HundredPercentage
    {
      get => _hundredPercentage;
      set
      {
        _hundredPercentage = value;
        RaiseProfileChangedEvent();
      }
    }

    protected void RaiseProfileChangedEvent()
    {
      // The null check lets profiles without an event, such as those built by the parameterless
      // constructor, be edited without notifying anyone.
      _profileChanged?.Raise(new object());
    }

    public object Clone()
    {
      // This is a shallow copy, so the clone shares the same event wrapper and edits to the clone
      // reach the original's listeners too.
      return this.MemberwiseClone();
    }

    public override bool Equals(object obj)
    {
      if (!(obj is ProfileBase objAs))
      {
        return false;
      }

      // The event and the deadzone limit are not compared, so profiles with different limits but
      // equal values are equal.
      return _deadzoneBottomPercentage == objAs._deadzoneBottomPercentage &&
             _zeroPercentage == objAs._zeroPercentage &&
             _twentyPercentage == objAs._twentyPercentage &&
             _fourtyPercentage == objAs._fourtyPercentage &&
             _sixtyPercentage == objAs._sixtyPercentage &&
             _eightyPercentage == objAs._eightyPercentage &&
             _hundredPercentage == objAs._hundredPercentage;
    }
  }
}
