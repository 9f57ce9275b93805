/*
 * Holds a named and described preset as a list of Settings. The constructor enumerates the given
 * sequence once and copies it into its own list.
 */
using System.Collections.Generic;
using System.Linq;
using LibEvremex.Enum;
using LibEvremex.Sim_MagShift_Shared;
using SmartControl.Controller_MagShift_Shared.Models;

namespace SmartControl.Controller_MagShift_Shared.Models; 

public abstract class MagShiftPresetBase
{
    public string Display { get; }

    public string Description { get; }

    public List<Settings> Settings { get; }

    protected MagShiftPresetBase(string display, string description, IEnumerable<Settings> settings)
    {
        Display = display;
        Description = description;
        Settings = settings.ToList();
    }
}
