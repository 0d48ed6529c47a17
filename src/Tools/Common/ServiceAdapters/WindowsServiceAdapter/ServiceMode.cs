/*
 * The three modes ToggleCosMxServices branches on to pick both the service order and the action.
 */
namespace TalviTo.SMI.Tools.Common.ServiceAdapters.WindowsServiceAdapter
{
    public enum ServiceMode
    {
        Start,
        Stop,
        Disable,
    }
}
