/*
 * Settings for the clock step: an on/off switch, the Windows time service name, and the w32tm.exe
 * resync command with its arguments.
 */
using TalviTo.SMI.Tools.Common.ServiceAdapters.Configuration;

namespace TalviTo.SMI.Install.Bootstrapper.Configuration
{
    public class DateTimeSettings
    {
        public bool ConfigureDateTime { get; set; } = true;

        public string DateTimeService { get; set; } = "w32time";

        public string DateTimeSyncTool { get; set; } = @"w32tm.exe";

        public string DateTimeSyncToolArgs { get; set; } = @"/resync";

    }
}
