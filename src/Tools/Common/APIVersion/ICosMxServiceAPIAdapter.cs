/*
 * Empty interface; its implementers share this type but no members.
 */
namespace TalviTo.SMI.Tools.Common.APIVersion
{
    public interface ICosMxServiceAPIAdapter { }
}
