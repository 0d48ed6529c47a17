/*
 * Download-specific event type; it adds nothing to BaseEvent and only gives download messages a
 * type of their own.
 */
using TalviTo.SMI.Common.ServiceAdapters.Events;

namespace TalviTo.SMI.Common.ServiceAdapters.OnlineInstall
{
    public class DownloadEvent : BaseEvent { }
}
