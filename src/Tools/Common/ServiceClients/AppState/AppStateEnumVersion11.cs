/*
 * An empty class implementing IAppStateEnumVersion; it declares no members of its own.
 */
namespace TalviTo.SMI.Tools.Common.ServiceClients.AppState
{
    public class AppStateEnumVersion11 : IAppStateEnumVersion { }
}
