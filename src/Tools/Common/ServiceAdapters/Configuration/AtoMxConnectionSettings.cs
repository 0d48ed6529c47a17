namespace TalviTo.SMI.Tools.Common.ServiceAdapters.Configuration
{
    /// <summary>
    /// How the instrument reaches AtoMx; also the content of AtoMxConnectionSettings.json.
    /// </summary>
    public class AtoMxConnectionSettings
    {
        public string ServerUrl { get; set; } = "";
        public string Environment { get; set; } = "";
        public string ClientId { get; set; } = "";
        public string InstrumentId { get; set; } = "";
    }
}
