/*
 * Pedal profile that adds a top deadzone percentage to the base profile, with the same optional
 * upper limit, the same change event and value-based equality.
 */
using System;
using System.Xml.Serialization;
using LibEvremex.Framework;

namespace LibEvremex
{
  [Serializable]
  public class PedalProfileBase : ProfileBase
  {
    [XmlIgnore]
    private int _deadzoneTopPercentage;

    public PedalProfileBase()
    {
    }

    public PedalProfileBase(EventWrapper<object> profileChanged, int maximumAllowedDeadzoneValue) : base(profileChanged, maximumAllowedDeadzoneValue)
    {
    }


    public int DeadzoneTopPercentage
    {
      get => _deadzoneTopPercentage;
      set
      {
        // This is the same cap as the bottom deadzone: with a limit of 30, setting 40 is dropped
        // silently and no event fires.
        if (_maximumAllowedDeadzoneValue != NO_MAXIMUM && value > _maximumAllowedDeadzoneValue)
          return;

        _deadzoneTopPercentage = value;
        RaiseProfileChangedEvent();
      }
    }

    public override bool Equals(object obj)
    {
      if (!(obj is PedalProfileBase objAs))
      {
        return false;
      }

      // The top deadzone counts in equality only after all base values match.
      return base.Equals(objAs) &&
             _deadzoneTopPercentage == objAs._deadzoneTopPercentage;
    }

    public override int GetHashCode()
    {
      return new { baseHashCode = base.GetHashCode(), _deadzoneTopPercentage }.GetHashCode();
    }
  }
}
