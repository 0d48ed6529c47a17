/*
 * Holds the ServiceMode that ToggleCosMxServices reads to choose start, stop or disable.
 */
namespace TalviTo.SMI.Tools.Common.ServiceAdapters.WindowsServiceAdapter
{
    public class ServiceControl
    {
        public ServiceMode Mode { get; set; }
    }
}
