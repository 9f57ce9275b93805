/*
 * Bundles a preset's display text, description and input settings, and works out once, when the
 * preset is built, which of the five inputs (lever pull, lever push, left, middle and right
 * button) those settings touch. Callers can then read these flags instead of scanning the
 * settings.
 */
using System.Collections.Generic;
using System.Linq;
using SmartControl.Controller_MagShift_Shared.Models;
using LibEvremex.Sim_MagShift_Shared;
using LibEvremex.Sim_MagShift_Shared.Enum;

namespace SmartControl.Controller_MagShift.Models
{
    public sealed class MagShiftPreset : MagShiftPresetBase
    {
        public bool AltersLeverPush { get; }
        public bool AltersLeverPull { get; }
        public bool AltersLeftButton { get; }
        public bool AltersMiddleButton { get; }
        public bool AltersRightButton { get; }

        public MagShiftPreset(
            string display,
            string description,
            IEnumerable<Settings> settings)
            : base(display, description, settings)
        {
            // Only membership is tested, so several settings for one input still set a single
            // flag, and an input with no setting leaves its flag false.
            var alteredInputIds = Settings
                .Select(setting => setting.InputId)
                .ToList();

            AltersLeverPull = alteredInputIds.Contains(EInputId.LeverPull);
            AltersLeverPush = alteredInputIds.Contains(EInputId.LeverPush);
            AltersLeftButton = alteredInputIds.Contains(EInputId.LeftButton);
            AltersMiddleButton = alteredInputIds.Contains(EInputId.MiddleButton);
            AltersRightButton = alteredInputIds.Contains(EInputId.RightButton);
        }
    }
}
