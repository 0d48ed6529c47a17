/*
 * Empty interface with no members, implemented by CgsCesAdapter.
 */
namespace TalviTo.SMI.Tools.Common.ServiceAdapters.CgsCesAdapter
{
    public interface ICgsCesAdapter { }
}
