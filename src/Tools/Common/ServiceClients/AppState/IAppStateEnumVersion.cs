/*
 * An interface without members, implemented by AppStateEnumVersion11 through
 * AppStateEnumVersion14.
 */
namespace TalviTo.SMI.Tools.Common.ServiceClients.AppState
{
    public interface IAppStateEnumVersion { }
}
