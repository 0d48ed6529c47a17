/*
 * Contract for reading local access settings, keeping the last failure in Error.
 */
namespace TalviTo.SMI.Common.LocalAccessManagement
{
    public interface ILocalAccessManagement
    {
        string Error { get; set; }

        LocalAccessSettings Read();
    }
}
