/*
 * Declares an interface with no members, implemented by RegistryAdapter.
 */
namespace TalviTo.SMI.Common.RegistryAdapter
{
    public interface IRegistryAdapter { }
}
