/*
 * Contract for reading AtoMx certificate settings, returning null and setting Error on failure.
 */
using TalviTo.SMI.Tools.Common.ServiceAdapters.Configuration;

namespace TalviTo.SMI.Common.AtoMxCertificateManagement
{
    public interface IAtoMxCertificateManagement
    {
        string Error { get; set; }

        CertificateSettings? Read();
    }
}
