/*
 * BootstrapperCmdLineArgTags names command-line arguments, and CmdLine holds one parsed command
 * line as ICmdLineAdapter.Parse returns it. Method stays raw text beside its
 * BootstrapperMethodTypes value. MachineType and AtoMxEnvironment stay strings here, while
 * RootSettings keeps enums for those two.
 */
using Microsoft.Extensions.Configuration.CommandLine;

namespace TalviTo.SMI.Install.Bootstrapper.Models
{
    public enum BootstrapperCmdLineArgTags
    {
        Method,
        IgnoreReboot,
        IgnoreInstall,
        Force,
        Quiet,
        UpdateVersion,
        LocalUpdatePath,
        InstrumentSN,
        MachineType,
        AtoMxEnvironment,
    }

    public class CmdLine
    {
        public string Method { get; set; } = "";

        public BootstrapperMethodTypes BootstrapperMethodType { get; set; }
        
        public bool IgnoreReboot { get; set; }
        
        public bool IgnoreInstall {  get; set; }

        public bool Force { get; set; }

        public bool Quiet { get; set; }

        public string LocalUpdatePath { get; set; } = "";

        public string InstrumentSN { get; set; } = "";

        public string MachineType {  get; set; } = "";

        public string AtoMxEnvironment { get; set; } = "";

        public bool StopServices { get; set; }

        public bool StartServices { get; set; }

        
    }
}
