namespace TalviTo.SMI.Tools.Common.ServiceAdapters.Configuration
{
    public class FirmwareUpdateSettings
    {
        public string FirmwareUpdateTool { get; set; } = @"C:\Gemini\collateral\SMIFirmware\SMIBoardFirmwareUpdate.exe";

        public string FirmwareUpdateToolArgs { get; set; } = "";

        /// <summary>
        /// 600000 ms is a 10 minute limit for the firmware tool.
        /// </summary>
        public int FirmwareUpdateToolTimeoutMs { get; set; } = 600000;
    }
}
