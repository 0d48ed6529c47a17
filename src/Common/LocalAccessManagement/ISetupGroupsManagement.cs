/*
 * Declares an interface with no members, implemented by SetupGroupsManagement.
 */
namespace TalviTo.SMI.Common.LocalAccessManagement
{
    public interface ISetupGroupsManagement { }
}
