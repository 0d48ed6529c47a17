namespace TalviTo.SMI.Common.ServiceAdapters.PackageInstall
{
    public class SevenZipAdapter : IZipAdapter { }
}
