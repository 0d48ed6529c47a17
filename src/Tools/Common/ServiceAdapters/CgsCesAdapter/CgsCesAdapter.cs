/*
 * Empty class implementing ICgsCesAdapter; it declares no members.
 */
namespace TalviTo.SMI.Tools.Common.ServiceAdapters.CgsCesAdapter
{
    public class CgsCesAdapter : ICgsCesAdapter { }
}
