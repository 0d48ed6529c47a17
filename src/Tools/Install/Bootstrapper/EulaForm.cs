/*
 * Fills a read-only, vertically scrolling box in a fixed-size dialog with the license file's
 * lines. Enter and Escape act as Accept and Decline through AcceptButton and CancelButton.
 */
namespace TalviTo.SMI.Tools.Install.Bootstrapper
{
    /// <summary>
    /// Shows the license agreement; ShowDialog returns OK when it is accepted, Cancel when declined.
    /// </summary>
    public class EulaForm : Form
    {
        public EulaForm(string eulaFile)
        {
            InitializeComponent();

            // A missing file shows a notice in the box instead of an error from reading it, so the
            // dialog still opens.
            textBoxEula.Lines = File.Exists(eulaFile)
                ? File.ReadAllLines(eulaFile)
                : new[] { $"The license agreement file '{eulaFile}' was not found." };
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.textBoxEula = new System.Windows.Forms.TextBox();
            this.buttonAccept = new System.Windows.Forms.Button();
            this.buttonDecline = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // textBoxEula
            // 
            this.textBoxEula.Location = new System.Drawing.Point(12, 12);
            this.textBoxEula.Multiline = true;
            this.textBoxEula.Name = "textBoxEula";
            this.textBoxEula.ReadOnly = true;
            this.textBoxEula.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.textBoxEula.Size = new System.Drawing.Size(560, 360);
            this.textBoxEula.TabIndex = 0;
            // 
            // buttonAccept
            // 
            this.buttonAccept.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonAccept.Location = new System.Drawing.Point(416, 384);
            this.buttonAccept.Name = "buttonAccept";
            this.buttonAccept.Size = new System.Drawing.Size(75, 23);
            this.buttonAccept.TabIndex = 1;
            this.buttonAccept.Text = "Accept";
            this.buttonAccept.UseVisualStyleBackColor = true;
            // 
            // buttonDecline
            // 
            this.buttonDecline.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonDecline.Location = new System.Drawing.Point(497, 384);
            this.buttonDecline.Name = "buttonDecline";
            this.buttonDecline.Size = new System.Drawing.Size(75, 23);
            this.buttonDecline.TabIndex = 2;
            this.buttonDecline.Text = "Decline";
            this.buttonDecline.UseVisualStyleBackColor = true;
            // 
            // EulaForm
            // 
            this.AcceptButton = this.buttonAccept;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonDecline;
            this.ClientSize = new System.Drawing.Size(584, 419);
            this.Controls.Add(this.buttonDecline);
            this.Controls.Add(this.buttonAccept);
            this.Controls.Add(this.textBoxEula);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "EulaForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "License Agreement";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.TextBox textBoxEula;
        private System.Windows.Forms.Button buttonAccept;
        private System.Windows.Forms.Button buttonDecline;
    }
}
