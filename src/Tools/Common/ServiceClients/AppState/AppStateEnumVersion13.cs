/*
 * An empty IAppStateEnumVersion implementation that declares no members of its own.
 */
namespace TalviTo.SMI.Tools.Common.ServiceClients.AppState
{
    public class AppStateEnumVersion13 : IAppStateEnumVersion { }
}
