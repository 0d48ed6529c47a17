/*
 * Implementation of IEncryptionAdapter with no members of its own.
 */
namespace TalviTo.SMI.Common.ServiceAdapters.PackageInstall
{
    public class EncryptionAdapter : IEncryptionAdapter { }
}
