namespace TalviTo.SMI.Common.Settings
{
    /// <summary>
    /// The instrument settings file: serial number, machine type and AtoMx environment.
    /// </summary>
    public class InstrumentSettings
    {
        public string InstrumentSN { get; set; } = "";
        public string MachineType { get; set; } = "";
        public string AtomxEnvironment { get; set; } = "";
    }
}
