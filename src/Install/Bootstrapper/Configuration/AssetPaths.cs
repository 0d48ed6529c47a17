/*
 * Holds the file and folder locations used by the manufacturing setup, reached through
 * ManufacturingSettings.AssetPaths. They cover an icon and an Opticon library under the relative
 * .\Assets folder, which resolves against the current working directory, two Opticon target
 * folders, a log file pattern, and collateral and script folders. They also cover a script and
 * installer folder pair for each of two prerequisites. Shortcuts has no default, so it stays null
 * unless configuration supplies entries.
 */
namespace TalviTo.SMI.Install.Bootstrapper.Configuration
{
    public class AssetPaths
    {
        public string IconPathFile {  get; set; } = @".\Assets\Garvodor.ico";

        public string OpticonSourcePathFile { get; set; } = @".\Assets\Opticon.dll";

        public string OpticonTargetPath1 { get; set; } = @"C:\Gemini\Hardware";

        public string OpticonTargetPath2 { get; set; } = @"C:\Gemini\EngTool";

        public string CosMxLogPath { get; set; } = @"C:\Logs\SMI\CosMxSetupBootstrapper\CosMxSetupBootstrapper-{0}.txt";

        public string CosMxCollateralPath { get; set; } = @"C:\Gemini\collateral";

        public string CosMxScriptsPath { get; set; } = @"C:\Gemini\scripts";

        public string PrerequisiteScriptPostgres { get; set; } = @"C:\Gemini\scripts\PostgreSQLControl.ps1";
        public string PrerequisitePathPostgres { get; set; } = @"C:\Gemini\collateral\PostgreSqlInstaller";

        public string PrerequisiteScriptSplunk { get; set; } = @"C:\Gemini\scripts\SplunkControl.ps1";
        public string PrerequisitePathSplunk { get; set; } = @"C:\Gemini\collateral\SplunkForwarderInstaller";

        public Dictionary<string, ShortCut>? Shortcuts {  get; set; }
    }
}
