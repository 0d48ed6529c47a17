/*
 * BaseEvent subtype exposed as IChromePathFinderAdapter.ChromeEvent for Chrome adapter messages.
 */
using TalviTo.SMI.Common.ServiceAdapters.Events;

namespace TalviTo.SMI.Tools.Common.ServiceAdapters.ChromePathFinderAdapter
{
    public class ChromeEvent : BaseEvent { }
}
