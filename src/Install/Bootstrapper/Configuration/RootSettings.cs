using TalviTo.SMI.Install.Bootstrapper.ServiceAdapters;

namespace TalviTo.SMI.Install.Bootstrapper.Configuration
{
    /// <summary>
    /// Environment the instrument connects to; None (0) means not given.
    /// </summary>
    public enum AtoMxEnvironment
    {
        None = 0,
        Dev,
        Test,
        Uat, // using Uat, Dev, etc due to the EnumHelper requirement. These map to the old, DEV, TEST, UAT, PROD instead
        Production,
    }

    /// <summary>
    /// Kind of machine; None (0) means not given.
    /// </summary>
    public enum MachineType
    {
        None = 0,
        Hardware,
        Simulator,
    }
    /// <summary>
    /// Settings bound from the command line; unlike CmdLine, MachineType and AtoMxEnvironment are
    /// typed enums here.
    /// </summary>
    public class RootSettings
    {
        public string Method { get; set; } = "";
        
        public bool IgnoreReboot { get; set; }

        public bool IgnoreInstall { get; set; }

        public bool Force { get; set; }

        public bool Quiet { get; set; }

        public string LocalUpdatePath { get; set; } = "";

        public string InstrumentSN { get; set; } = "";

        public MachineType MachineType { get; set; }

        public AtoMxEnvironment AtoMxEnvironment { get; set; }

        public bool StopServices { get; set; }

        public bool StartServices { get; set; }

    }
}
