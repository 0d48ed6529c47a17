/*
 * InstructionType names the text slots the bootstrapper shows, such as titles, package-browse
 * dialog fields and completion text. Instruction holds one such text, which is empty by default.
 */
namespace TalviTo.SMI.Install.Bootstrapper.Configuration
{
    public enum InstructionType
    {
        OnlineUpdate,
        LocalUpdate,
        PackageBrowseTitle,
        PackageBrowseFilter,
        PackageBrowseDefaultExt,
        PackageBrowseInitialDirectory,
        BootstrapperTitle,
        UpdateCompleteTitle,
        UpdateCompleteBody,
        UrlCheckFailureReason,
        BootstrapperTitleManufacturing,
    }
    public class Instruction
    {
        public string Text { get; set; } = "";
    }
}
