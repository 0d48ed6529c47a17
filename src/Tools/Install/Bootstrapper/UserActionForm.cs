/*
 * Shows the lines of a user-action text file in a read-only box after a version is installed, or
 * one line naming the missing path in their place. Both buttons log an Information event through
 * the log event adapter and close with OK. Only Complete later also sets the flag on the passed-in
 * PostInstallSettings object, which stays set after the dialog returns.
 */
using TalviTo.SMI.Common.ServiceAdapters.Models;
using TalviTo.SMI.Install.Bootstrapper.Configuration;
using TalviTo.SMI.Install.Bootstrapper.ServiceAdapters;
using TalviTo.SMI.Tools.Common.ServiceAdapters.CgsCesAdapter;

namespace TalviTo.SMI.Tools.Install.Bootstrapper
{
    /// <summary>
    /// Shows the actions the user must take after installing a version. Both buttons return OK so
    /// the update still completes; "Complete later" also sets
    /// PostInstallSettings.UserActionCompleteLater.
    /// </summary>
    public class UserActionForm : Form
    {
        private readonly ILogEventAdapter logEventAdapter;
        private readonly ICgsCesAdapter cgsCesAdapter;
        private readonly PostInstallSettings postInstallSettings;
        private readonly string version;

        public UserActionForm(ILogEventAdapter logEventAdapter, ICgsCesAdapter cgsCesAdapter,
            PostInstallSettings postInstallSettings, string version, string userActionFile)
        {
            this.logEventAdapter = logEventAdapter;
            this.cgsCesAdapter = cgsCesAdapter;
            this.postInstallSettings = postInstallSettings;
            this.version = version;

            // Must run before the next two lines, because it creates labelVersion and
            // textBoxUserAction; touching them earlier would throw NullReferenceException.
            InitializeComponent();

            labelVersion.Text = $"Version {version} needs the following actions:";
            // A missing file does not stop the dialog: the box shows the not-found line and either
            // button still closes it.
            textBoxUserAction.Lines = File.Exists(userActionFile)
                ? File.ReadAllLines(userActionFile)
                : new[] { $"The user action file '{userActionFile}' was not found." };
        }

        private void buttonOK_Click(object sender, EventArgs e)
        {
            LogInformation($"User actions for version {version} confirmed");
            DialogResult = DialogResult.OK;
            Close();
        }

        private void buttonCompleteLater_Click(object sender, EventArgs e)
        {
            postInstallSettings.UserActionCompleteLater = true;
            LogInformation($"User actions for version {version} will be completed later");
            DialogResult = DialogResult.OK;
            Close();
        }

        private void LogInformation(string message)
        {
            logEventAdapter.LogEvent(logEventAdapter.MapLogEventTypeToArgs(message, LogEventType.Information));
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// AcceptButton makes Enter press OK, but no CancelButton is set, so Escape does nothing;
        /// closing with the title bar button gives DialogResult.Cancel and leaves
        /// UserActionCompleteLater unset.
        /// </summary>
        private void InitializeComponent()
        {
            this.labelVersion = new System.Windows.Forms.Label();
            this.textBoxUserAction = new System.Windows.Forms.TextBox();
            this.buttonOK = new System.Windows.Forms.Button();
            this.buttonCompleteLater = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // labelVersion
            // 
            this.labelVersion.AutoSize = true;
            this.labelVersion.Location = new System.Drawing.Point(12, 12);
            this.labelVersion.Name = "labelVersion";
            this.labelVersion.Size = new System.Drawing.Size(200, 13);
            this.labelVersion.TabIndex = 0;
            // 
            // textBoxUserAction
            // 
            this.textBoxUserAction.Location = new System.Drawing.Point(12, 32);
            this.textBoxUserAction.Multiline = true;
            this.textBoxUserAction.Name = "textBoxUserAction";
            this.textBoxUserAction.ReadOnly = true;
            this.textBoxUserAction.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.textBoxUserAction.Size = new System.Drawing.Size(460, 240);
            this.textBoxUserAction.TabIndex = 1;
            // 
            // buttonOK
            // 
            this.buttonOK.Location = new System.Drawing.Point(286, 284);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(75, 23);
            this.buttonOK.TabIndex = 2;
            this.buttonOK.Text = "OK";
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
            // 
            // buttonCompleteLater
            // 
            this.buttonCompleteLater.Location = new System.Drawing.Point(367, 284);
            this.buttonCompleteLater.Name = "buttonCompleteLater";
            this.buttonCompleteLater.Size = new System.Drawing.Size(105, 23);
            this.buttonCompleteLater.TabIndex = 3;
            this.buttonCompleteLater.Text = "Complete later";
            this.buttonCompleteLater.UseVisualStyleBackColor = true;
            this.buttonCompleteLater.Click += new System.EventHandler(this.buttonCompleteLater_Click);
            // 
            // UserActionForm
            // 
            this.AcceptButton = this.buttonOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(484, 319);
            this.Controls.Add(this.buttonCompleteLater);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.textBoxUserAction);
            this.Controls.Add(this.labelVersion);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "UserActionForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "User Action Required";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Label labelVersion;
        private System.Windows.Forms.TextBox textBoxUserAction;
        private System.Windows.Forms.Button buttonOK;
        private System.Windows.Forms.Button buttonCompleteLater;
    }
}
