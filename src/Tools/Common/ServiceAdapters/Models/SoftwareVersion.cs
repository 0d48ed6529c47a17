/*
 * A plain record of a name, version text, release date and description; the strings default to
 * empty.
 */
namespace TalviTo.SMI.Tools.Common.ServiceAdapters.Models
{
    public class SoftwareVersion
    {
        public string Name { get; set; } = "";
        public string Version { get; set; } = "";
        public DateTime ReleaseDate { get; set; }
        public string Description { get; set; } = "";
    }
}
