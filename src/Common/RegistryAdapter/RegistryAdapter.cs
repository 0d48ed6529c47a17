/*
 * Defines RegistryAdapter, a class with no members that implements IRegistryAdapter.
 */
namespace TalviTo.SMI.Common.RegistryAdapter
{
    public class RegistryAdapter : IRegistryAdapter { }
}
