/*
 * Defines SetupGroupsManagement, a class with no members that implements ISetupGroupsManagement.
 */
namespace TalviTo.SMI.Common.LocalAccessManagement
{
    public class SetupGroupsManagement : ISetupGroupsManagement { }
}
