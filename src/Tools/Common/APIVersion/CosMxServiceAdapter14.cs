/*
 * Empty class implementing ICosMxServiceAPIAdapter; it declares no members.
 */
namespace TalviTo.SMI.Tools.Common.APIVersion
{
    public class CosMxServiceAdapter14 : ICosMxServiceAPIAdapter { }
}
