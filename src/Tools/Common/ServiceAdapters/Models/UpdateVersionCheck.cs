/*
 * Pairs an update kind with a local package path, which defaults to empty.
 */
namespace TalviTo.SMI.Tools.Common.ServiceAdapters.Models
{
    public class UpdateVersionCheck
    {
        public UpdateType UpdateType { get; set; }
        public string LocalPackageFile { get; set; } = "";
    }
}
