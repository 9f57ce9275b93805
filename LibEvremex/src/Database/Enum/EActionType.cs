/*
 * Lists the actions that can be chosen, each with its display text in a Description attribute; no
 * member has an explicit number, so the values run from 0 to 14 in declared order.
 */
using System.ComponentModel;

namespace LibEvremex.Database.Enum
{
    public enum EActionType
    {
        /// <summary>
        /// Values come only from declaration order, so inserting, removing or reordering a member
        /// changes the number of every member after it, including any number already kept somewhere
        /// else.
        /// </summary>
        [Description("No action")] NoAction,
        [Description("Set profile")] SetProfile,

        /// <summary>
        /// Each pedal or handbrake model has three actions, always set, increase and decrease in
        /// that order, so one model's values are consecutive; Sprint, for example, takes 2, 3 and
        /// 4.
        /// </summary>
        [Description("Sprint: Set brake force")]
        SetBrakeForceSimPedalsSprint,
        [Description("Sprint: Increase brake force")]
        IncreaseBrakeForceSimPedalsSprint,
        [Description("Sprint: Decrease Brake Force")]
        DecreaseBrakeForceSimPedalsSprint,
        [Description("Handbrake: Set brake force")]
        SetBrakeForceSimHandbrakeV2,
        [Description("Handbrake: Increase brake force")]
        IncreaseBrakeForceSimHandbrakeV2,
        [Description("Handbrake: Decrease Brake Force")]
        DecreaseBrakeForceSimHandbrakeV2,
        [Description("Ultimate+: Set brake force")]
        SetBrakeForceSimPedalsUltimate,
        [Description("Ultimate+: Increase brake force")]
        IncreaseBrakeForceSimPedalsUltimate,
        [Description("Ultimate+: Decrease Brake Force")]
        DecreaseBrakeForceSimPedalsUltimate,

        [Description("RaceCenter: Set Brake Force")]
        SetBrakeForceSimPedalsRacecenter,
        [Description("RaceCenter: Increase Brake Force")]
        IncreaseBrakeForceSimPedalsRacecenter,
        [Description("RaceCenter: Decrease Brake Force")]
        DecreaseBrakeForceSimPedalsRacecenter,

        /// <summary>
        /// As the last member this has the value 14.
        /// </summary>
        [Description("Activate a profile while pressing a button")]
        ActivateProfileWhilePressingButton
    }
}
