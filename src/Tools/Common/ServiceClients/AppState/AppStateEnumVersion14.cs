/*
 * Implements IAppStateEnumVersion and declares no members of its own, so it carries no behavior.
 */
namespace TalviTo.SMI.Tools.Common.ServiceClients.AppState
{
    public class AppStateEnumVersion14 : IAppStateEnumVersion { }
}
