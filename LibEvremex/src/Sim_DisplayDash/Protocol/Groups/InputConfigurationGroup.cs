
/*
 * Handles protocol group 2 of the DisplayDash, which covers input configuration. Apply sends a
 * command through the controller. ReadReport reads the message id at byte 2 of an incoming report
 * and only dumps the raw report to the log, under a name chosen by that id; no parsed values are
 * stored.
 */
namespace LibEvremex.Sim_DisplayDash.Protocol.Groups
{
    public class InputConfigurationGroup
    {
        private const byte GroupId = 2;
        private readonly SimDisplayDashController _controller;

        /// <summary>
        /// These values are the message ids at byte 2 of this group's reports. A byte outside them
        /// is logged under UNKNOWN.
        /// </summary>
        public enum EParameter : byte
        {
            Apply = 0x0,
            OutputDisable = 0x1,
            DigitalInput = 0x2,
            EncoderInput = 0x3,
        }

        public InputConfigurationGroup(SimDisplayDashController controller)
        {
            _controller = controller;
        }

        public void ReadReport(byte[] report)
        {
            Helpers.Read(in report, reader =>
            {
                reader.BaseStream.Position = 2;
                var messageId = reader.ReadByte();
                string logMessage;
                switch ((EParameter) messageId)
                {
                    case EParameter.Apply:
                        logMessage = "DisplayDash.InputConfiguration.Apply";
                        Helpers.DumpRawReport(logMessage, report);
                        break;
                    case EParameter.OutputDisable:
                        logMessage = "DisplayDash.InputConfiguration.OutputDisable";
                        Helpers.DumpRawReport(logMessage, report);
                        break;
                    case EParameter.DigitalInput:
                        logMessage = "DisplayDash.InputConfiguration.Digital";
                        Helpers.DumpRawReport(logMessage, report);
                        break;
                    case EParameter.EncoderInput:
                        logMessage = "DisplayDash.InputConfiguration.Encoder";
                        Helpers.DumpRawReport(logMessage, report);
                        break;
                    default:
                        logMessage = "DisplayDash.InputConfiguration.UNKNOWN";
                        Helpers.DumpRawReport(logMessage, report);
                        break;
                }

            });
        }


        public void Apply()
        {
            // Sends the Apply id with a null payload writer, so no payload bytes are written here.
            var outputReport = Helpers.CreateCommand(GroupId, (byte) EParameter.Apply, null);
            _controller.SendReport(outputReport);
        }


        public void ConfigureDigitalInput(byte inputId, byte layer)
        {
        }
    }
}
