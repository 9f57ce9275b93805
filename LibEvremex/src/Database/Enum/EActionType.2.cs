/*
 * Lists the actions a binding can trigger, each with a readable label in a Description attribute
 * that GetDescription returns in place of the member name. Apart from NoAction and the two profile
 * actions, the members come in set, increase and decrease groups for four devices.
 */
using System.ComponentModel;

namespace LibEvremex.Database.Enum
{
    public enum EActionType
    {
        /// <summary>
        /// Values count up from 0 in declaration order, so inserting a member shifts every later
        /// value; ActivateProfileWhilePressingButton is currently 14.
        /// </summary>
        [Description("No action")] NoAction = 0,
        [Description("Set profile")] SetProfile,
        [Description("Sprint: Set brake force")] SetBrakeForceSimPedalsSprint,
        [Description("Sprint: Increase brake force")] IncreaseBrakeForceSimPedalsSprint,
        [Description("Sprint: Decrease Brake Force")] DecreaseBrakeForceSimPedalsSprint,
        [Description("Handbrake: Set brake force")] SetBrakeForceSimHandbrakeV2,
        [Description("Handbrake: Increase brake force")] IncreaseBrakeForceSimHandbrakeV2,
        [Description("Handbrake: Decrease Brake Force")] DecreaseBrakeForceSimHandbrakeV2,
        [Description("Ultimate+: Set brake force")] SetBrakeForceSimPedalsUltimate,
        [Description("Ultimate+: Increase brake force")] IncreaseBrakeForceSimPedalsUltimate,
        [Description("Ultimate+: Decrease Brake Force")] DecreaseBrakeForceSimPedalsUltimate,
        [Description("RaceCenter: Set Brake Force")] SetBrakeForceSimPedalsRacecenter,
        [Description("RaceCenter: Increase Brake Force")] IncreaseBrakeForceSimPedalsRacecenter,
        [Description("RaceCenter: Decrease Brake Force")] DecreaseBrakeForceSimPedalsRacecenter,
        [Description("Activate a profile while pressing a button")] ActivateProfileWhilePressingButton,
    }
}
