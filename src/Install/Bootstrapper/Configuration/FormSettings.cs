/*
 * Window options for the bootstrapper form. WindowPosition lists nine screen spots, with Center as
 * the default, and three switches default to true: topmost display, a completion dialog and
 * picture-box progress.
 */
namespace TalviTo.SMI.Install.Bootstrapper.Configuration
{
    public enum WindowPosition
    {
        TopRight, 
        CenterRight, 
        BottomRight, 
        BottomCenter, 
        BottomLeft, 
        CenterLeft, 
        TopLeft, 
        TopCenter,
        Center,
    }
    public class FormSettings
    {
        public WindowPosition InitialWindowPosition { get; set; } = WindowPosition.Center;

        public bool TopMost { get; set; } = true;

        public bool ShowUpgradeCompleteDialog { get; set; } = true;

        public bool UsePictureBoxProgress { get; set; } = true;
    }
}
