/*
 * Implementation of IMicrosoftUpdatesManagement with no members of its own.
 */
namespace TalviTo.SMI.Common.ServiceAdapters.OnlineInstall
{
    public class MicrosoftUpdatesManagement : IMicrosoftUpdatesManagement { }
}
