/*
 * Edits an instrument's serial number, machine type and environment. The constructor reads the
 * stored settings through the settings-management interface and preloads the controls. OK checks
 * that the serial number is not blank, then runs the adapter's pattern check, then requires a
 * selection in both combos. Only after all of these pass does it copy the values into the public
 * properties and return DialogResult.OK. Cancel returns DialogResult.Cancel with the properties
 * left unset. Nothing is written back here; the caller reads the properties.
 */
using System;
using System.Windows.Forms;
using TalviTo.SMI.Common.Settings;
using TalviTo.SMI.Tools.Common.ServiceAdapters.ChangeSerialNumberAdapter;

public class InstrumentSettingsForm : Form
{
    private readonly IChangeSerialNumberAdapter _changeSerialNumberAdapter;

    private readonly IInstrumentSettingsManagement _instrumentSettingsManagement;

    public string InstrumentSN { get; private set; }
    public string MachineType { get; private set; }
    public string AtoMxEnvironment { get; private set; }

    public InstrumentSettingsForm(IInstrumentSettingsManagement instrumentSettingsManagement,
        IChangeSerialNumberAdapter changeSerialNumberAdapter)
    {
        _instrumentSettingsManagement = instrumentSettingsManagement;
        _changeSerialNumberAdapter = changeSerialNumberAdapter;

        InitializeComponent();

        // The controls must exist before they are filled, so this runs after InitializeComponent.
        // A stored value that is not among the listed items leaves that combo with no selection,
        // which OK then rejects.
        InstrumentSettings instrumentSettings = instrumentSettingsManagement.Read();
        textBoxInstrumentSN.Text = instrumentSettings.InstrumentSN;
        comboBoxMachineType.Items.AddRange(new object[] { "Hardware", "Simulator" });
        comboBoxMachineType.SelectedItem = instrumentSettings.MachineType;
        comboBoxAtoMxEnvironment.Items.AddRange(new object[] { "Dev", "Test", "UAT", "Production" });
        comboBoxAtoMxEnvironment.SelectedItem = instrumentSettings.AtomxEnvironment;
    }

    private void buttonOK_Click(object sender, EventArgs e)
    {
        if (string.IsNullOrWhiteSpace(textBoxInstrumentSN.Text))
        {
            MessageBox.Show("Instrument Serial Number cannot be empty.", "Error", MessageBoxButtons.OK,
                MessageBoxIcon.Error);
            return;
        }

        // The adapter supplies both the pattern test and the message shown when it fails.
        if (!_changeSerialNumberAdapter.IsMatch(textBoxInstrumentSN.Text))
        {
            MessageBox.Show(_changeSerialNumberAdapter.Error, "Error", MessageBoxButtons.OK,
                MessageBoxIcon.Error);
            return;
        }

        if (comboBoxMachineType.SelectedItem == null)
        {
            MessageBox.Show("Please select a Machine Type.", "Error", MessageBoxButtons.OK,
                MessageBoxIcon.Error);
            return;
        }

        if (comboBoxAtoMxEnvironment.SelectedItem == null)
        {
            MessageBox.Show("Please select an AtoMx Environment.", "Error", MessageBoxButtons.OK,
                MessageBoxIcon.Error);
            return;
        }

        // These lines run only when every check has passed; otherwise the properties stay null.
        InstrumentSN = textBoxInstrumentSN.Text;
        MachineType = comboBoxMachineType.SelectedItem.ToString();
        AtoMxEnvironment = comboBoxAtoMxEnvironment.SelectedItem.ToString();

        DialogResult = DialogResult.OK;
        Close();
    }

    private void buttonCancel_Click(object sender, EventArgs e)
    {
        DialogResult = DialogResult.Cancel;
        Close();
    }

    #region Windows Form Designer generated code

    /// <summary>
    /// DropDownList style limits each combo's selection to one of the strings added in the
    /// constructor, or to no selection.
    /// </summary>
    private void InitializeComponent()
    {
        this.labelInstrumentSN = new System.Windows.Forms.Label();
        this.textBoxInstrumentSN = new System.Windows.Forms.TextBox();
        this.labelMachineType = new System.Windows.Forms.Label();
        this.comboBoxMachineType = new System.Windows.Forms.ComboBox();
        this.labelAtoMxEnvironment = new System.Windows.Forms.Label();
        this.comboBoxAtoMxEnvironment = new System.Windows.Forms.ComboBox();
        this.buttonOK = new System.Windows.Forms.Button();
        this.buttonCancel = new System.Windows.Forms.Button();
        this.SuspendLayout();

        // 
        // labelInstrumentSN
        // 
        this.labelInstrumentSN.AutoSize = true;
        this.labelInstrumentSN.Location = new System.Drawing.Point(12, 15);
        this.labelInstrumentSN.Name = "labelInstrumentSN";
        this.labelInstrumentSN.Size = new System.Drawing.Size(83, 13);
        this.labelInstrumentSN.TabIndex = 0;
        this.labelInstrumentSN.Text = "Instrument SN:";
        // 
        // textBoxInstrumentSN
        // 
        this.textBoxInstrumentSN.Location = new System.Drawing.Point(101, 12);
        this.textBoxInstrumentSN.Name = "textBoxInstrumentSN";
        this.textBoxInstrumentSN.Size = new System.Drawing.Size(171, 20);
        this.textBoxInstrumentSN.TabIndex = 1;
        // 
        // labelMachineType
        // 
        this.labelMachineType.AutoSize = true;
        this.labelMachineType.Location = new System.Drawing.Point(12, 41);
        this.labelMachineType.Name = "labelMachineType";
        this.labelMachineType.Size = new System.Drawing.Size(83, 13);
        this.labelMachineType.TabIndex = 2;
        this.labelMachineType.Text = "Machine Type:";
        // 
        // comboBoxMachineType
        // 
        this.comboBoxMachineType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
        this.comboBoxMachineType.FormattingEnabled = true;
        this.comboBoxMachineType.Location = new System.Drawing.Point(101, 38);
        this.comboBoxMachineType.Name = "comboBoxMachineType";
        this.comboBoxMachineType.Size = new System.Drawing.Size(171, 21);
        this.comboBoxMachineType.TabIndex = 3;
        // 
        // labelAtoMxEnvironment
        // 
        this.labelAtoMxEnvironment.AutoSize = true;
        this.labelAtoMxEnvironment.Location = new System.Drawing.Point(12, 67);
        this.labelAtoMxEnvironment.Name = "labelAtoMxEnvironment";
        this.labelAtoMxEnvironment.Size = new System.Drawing.Size(108, 13);
        this.labelAtoMxEnvironment.TabIndex = 4;
        this.labelAtoMxEnvironment.Text = "AtoMx Environment:";
        // 
        // comboBoxAtoMxEnvironment
        // 
        this.comboBoxAtoMxEnvironment.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
        this.comboBoxAtoMxEnvironment.FormattingEnabled = true;
        this.comboBoxAtoMxEnvironment.Location = new System.Drawing.Point(126, 64);
        this.comboBoxAtoMxEnvironment.Name = "comboBoxAtoMxEnvironment";
        this.comboBoxAtoMxEnvironment.Size = new System.Drawing.Size(146, 21);
        this.comboBoxAtoMxEnvironment.TabIndex = 5;
        // 
        // buttonOK
        // 
        this.buttonOK.Location = new System.Drawing.Point(116, 90);
        this.buttonOK.Name = "buttonOK";
        this.buttonOK.Size = new System.Drawing.Size(75, 23);
        this.buttonOK.TabIndex = 6;
        this.buttonOK.Text = "OK";
        this.buttonOK.UseVisualStyleBackColor = true;
        this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
        // 
        // buttonCancel
        // 
        this.buttonCancel.Location = new System.Drawing.Point(197, 90);
        this.buttonCancel.Name = "buttonCancel";
        this.buttonCancel.Size = new System.Drawing.Size(75, 23);
        this.buttonCancel.TabIndex = 7;
        this.buttonCancel.Text = "Cancel";
        this.buttonCancel.UseVisualStyleBackColor = true;
        this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
        // 
        // InstrumentSettingsForm
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.ClientSize = new System.Drawing.Size(284, 125);
        this.Controls.Add(this.buttonCancel);
        this.Controls.Add(this.buttonOK);
        this.Controls.Add(this.comboBoxAtoMxEnvironment);
        this.Controls.Add(this.labelAtoMxEnvironment);
        this.Controls.Add(this.comboBoxMachineType);
        this.Controls.Add(this.labelMachineType);
        this.Controls.Add(this.textBoxInstrumentSN);
        this.Controls.Add(this.labelInstrumentSN);
        this.Name = "InstrumentSettingsForm";
        this.Text = "Instrument Settings";
        this.ResumeLayout(false);
        this.PerformLayout();
    }

    #endregion

    private System.ComponentModel.IContainer components;
    private System.Windows.Forms.Label labelInstrumentSN;
    private System.Windows.Forms.TextBox textBoxInstrumentSN;
    private System.Windows.Forms.Label labelMachineType;
    private System.Windows.Forms.ComboBox comboBoxMachineType;
    private System.Windows.Forms.Label labelAtoMxEnvironment;
    private System.Windows.Forms.ComboBox comboBoxAtoMxEnvironment;
    private System.Windows.Forms.Button buttonOK;
    private System.Windows.Forms.Button buttonCancel;
}
