/*
 * Empty class implementing IAuthClientAdapter; it declares no members.
 */
namespace TalviTo.SMI.Tools.Common.ServiceAdapters.AuthClientAdapter
{
    public class AuthClientAdapter : IAuthClientAdapter { }
}
