/*
 * Contract with an Error string, an event object, a synchronous environment check and an
 * asynchronous update that returns success.
 */
namespace TalviTo.SMI.Tools.Common.ServiceAdapters.FirmwareUpdateAdapter
{
    public interface IFirmwareUpdateAdapter
    {
        string Error { get; set; }
        FirmwareUpdateEvent FirmwareUpdateEvent { get; set; }

        bool IsHardwareEnvironment();
        Task<bool> UpdateControlBoardFirmware();
    }
}
