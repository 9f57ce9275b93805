/*
 * Holds the DisplayDash part of a profile: an id whose every assignment raises ProfileChanged.
 */
using System;
using LibEvremex.Framework;

namespace LibEvremex.Sim_DisplayDash
{
 public class SimDisplayDashProfile
 {
  [System.Xml.Serialization.XmlIgnore]
  public EventWrapper<object> ProfileChanged { get; }

  [System.Xml.Serialization.XmlArrayItem("Layer")]
  [System.Xml.Serialization.XmlArray("Layers")]
  [System.Xml.Serialization.XmlIgnore]
  public Guid ProfileId {
   get => _profileId;
   // Raises ProfileChanged even when the new id equals the old one.
   set
   {
    _profileId = value;
    RaiseProfileChangedEvent();
   }
  }

  [System.Xml.Serialization.XmlIgnore]
  private Guid _profileId;

  /// <summary>
  /// With this constructor the id starts as Guid.Empty without raising. With the parameterless one
  /// ProfileChanged stays null, so setting ProfileId raises nothing.
  /// </summary>
  public SimDisplayDashProfile(EventWrapper<object> profileChanged)
  {
   ProfileChanged = profileChanged;
   _profileId = Guid.Empty;
  }

  public SimDisplayDashProfile()
  {
  }

  private void RaiseProfileChangedEvent()
  {
   ProfileChanged?.Raise(new object());
  }
 }
}
