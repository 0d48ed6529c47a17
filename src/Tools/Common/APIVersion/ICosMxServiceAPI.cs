/*
 * Contract that maps a version string to one CosMxAPIVersion value.
 */
namespace TalviTo.SMI.Tools.Common.APIVersion
{
    public interface ICosMxServiceAPI
    {
        CosMxAPIVersion GetCosMxAPIVersion(string version);
    }
}
