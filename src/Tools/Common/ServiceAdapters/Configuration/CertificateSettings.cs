namespace TalviTo.SMI.Tools.Common.ServiceAdapters.Configuration
{
    /// <summary>
    /// The client certificate used with AtoMx; also the content of AtoMxCertificateSettings.json.
    /// </summary>
    public class CertificateSettings
    {
        public string CertificatePath { get; set; } = "";
        public string Thumbprint { get; set; } = "";
    }
}
