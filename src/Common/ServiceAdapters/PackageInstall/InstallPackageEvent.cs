/*
 * Package-install event type; it adds nothing to BaseEvent.
 */
using TalviTo.SMI.Common.ServiceAdapters.Events;

namespace TalviTo.SMI.Common.ServiceAdapters.PackageInstall
{
    public class InstallPackageEvent : BaseEvent { }
}
