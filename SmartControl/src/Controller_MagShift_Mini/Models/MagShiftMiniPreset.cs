/*
 * Wraps a named, described set of MagShift settings and, once at construction, records whether any
 * of the base class's Settings target the lever-pull or lever-push input, so callers can read two
 * flags instead of scanning the settings again.
 */
using System.Collections.Generic;
using System.Linq;
using LibEvremex.Sim_MagShift_Mini;
using LibEvremex.Sim_MagShift_Shared.Enum;
using SmartControl.Controller_MagShift_Shared.Models;

namespace SmartControl.Controller_MagShift_Mini.Models
{
    public sealed class MagShiftMiniPreset : MagShiftPresetBase
    {
        public bool AltersLeverPush { get; }
        public bool AltersLeverPull { get; }
        
        public MagShiftMiniPreset(string display, string description, IEnumerable<global::LibEvremex.Sim_MagShift_Shared.Settings> settings)
            : base(display, description, settings)
        {
            var inputIds = Settings.Select(setting => setting.InputId).ToList();
            AltersLeverPull = inputIds.Contains(EInputId.LeverPull);
            AltersLeverPush = inputIds.Contains(EInputId.LeverPush);
        }
    }
}
