/*
 * Empty interface with no members; AuthClientAdapter implements it.
 */
namespace TalviTo.SMI.Tools.Common.ServiceAdapters.AuthClientAdapter
{
    public interface IAuthClientAdapter { }
}
