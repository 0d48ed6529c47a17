/*
 * Implements IAppStateEnumVersion without adding any members or behavior of its own.
 */
namespace TalviTo.SMI.Tools.Common.ServiceClients.AppState
{
    public class AppStateEnumVersion12 : IAppStateEnumVersion { }
}
