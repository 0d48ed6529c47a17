/*
 * Marker interface with no members; implementations share only this type.
 */
namespace TalviTo.SMI.Common.ServiceAdapters.PackageInstall
{
    public interface IEncryptionAdapter { }
}
