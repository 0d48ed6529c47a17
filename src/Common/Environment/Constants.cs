namespace TalviTo.SMI.Common.Environment
{
    /// <summary>
    /// The instrument's folders. smi_home holds the installed software, smi_local the instrument's
    /// own data and settings; each comes from its environment variable, or the Windows default.
    /// </summary>
    public class Constants
    {
        public const string SmiHomeVariable = "smi_home";
        public const string SmiLocalVariable = "smi_local";

        public string SmiHomeDirectory => Read(SmiHomeVariable, @"C:\Gemini");

        public string SmiLocalDirectory => Read(SmiLocalVariable, @"C:\GeminiLocal");

        /// <summary>
        /// Relative to SmiLocalDirectory.
        /// </summary>
        public string ConfigDirectory => "Config";

        /// <summary>
        /// The settings templates that the software package brings.
        /// </summary>
        public string TemplatesDirectory => Path.Combine(SmiHomeDirectory, "Templates");

        /// <summary>
        /// Sets smi_home and smi_local for the machine and for this process.
        /// </summary>
        public void SetUpSMIEnvironment()
        {
            foreach (var (name, value) in new[] { (SmiHomeVariable, SmiHomeDirectory), (SmiLocalVariable, SmiLocalDirectory) })
            {
                System.Environment.SetEnvironmentVariable(name, value, EnvironmentVariableTarget.Machine);
                System.Environment.SetEnvironmentVariable(name, value, EnvironmentVariableTarget.Process);
            }
        }

        private static string Read(string variable, string defaultValue)
        {
            string? value = System.Environment.GetEnvironmentVariable(variable);
            return string.IsNullOrEmpty(value) ? defaultValue : value!;
        }
    }
}
