/*
 * Default installer path, silent-install arguments and time limit for the NVIDIA driver update
 * step.
 */
namespace TalviTo.SMI.Common.ServiceAdapters.NVidiaUpdate.Models
{
    public class NVidiaUpdateSettings
    {
        public string NVidiaUpdateExePath { get; set; } = "C:\\Gemini\\collateral\\nVidiaRTXInstaller\\580.97-quadro-rtx-desktop-notebook-win10-win11-64bit-international-dch-whql.exe";
        public string NVidiaUpdateExeArgs { get; set; } = "-s -noeula -noreboot -nofinish";
        /// <summary>
        /// 600000 ms is ten minutes.
        /// </summary>
        public int NVidiaUpdateCommandTimeoutMs { get; set; } = 600000;
    }
}
