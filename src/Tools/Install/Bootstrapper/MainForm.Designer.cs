namespace TalviTo.SMI.Tools.Install.Bootstrapper
{
    partial class MainForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.toolStripContainer1 = new System.Windows.Forms.ToolStripContainer();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.groupBoxSWUpdate = new System.Windows.Forms.GroupBox();
            this.labelUpdateInstructions = new System.Windows.Forms.Label();
            this.textBoxLocalPath = new System.Windows.Forms.TextBox();
            this.labelLocalPath = new System.Windows.Forms.Label();
            this.buttonBrowse = new System.Windows.Forms.Button();
            this.buttonStartInstall = new System.Windows.Forms.Button();
            this.radioButtonLocalMode = new System.Windows.Forms.RadioButton();
            this.radioButtonCloudMode = new System.Windows.Forms.RadioButton();
            this.labelProgressError4 = new System.Windows.Forms.Label();
            this.labelProgress4 = new System.Windows.Forms.Label();
            this.pictureBox4 = new System.Windows.Forms.PictureBox();
            this.labelProgressError0 = new System.Windows.Forms.Label();
            this.labelProgress0 = new System.Windows.Forms.Label();
            this.pictureBox0 = new System.Windows.Forms.PictureBox();
            this.labelProgressError6 = new System.Windows.Forms.Label();
            this.labelProgressError5 = new System.Windows.Forms.Label();
            this.labelProgressError3 = new System.Windows.Forms.Label();
            this.labelProgressError2 = new System.Windows.Forms.Label();
            this.labelProgressError1 = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.labelConfigurationTypeValue = new System.Windows.Forms.Label();
            this.LabelConfigurationType = new System.Windows.Forms.Label();
            this.labelVersionLatest = new System.Windows.Forms.Label();
            this.labelVersionLatestValue = new System.Windows.Forms.Label();
            this.labelEnvironment = new System.Windows.Forms.Label();
            this.labelEnvironmentValue = new System.Windows.Forms.Label();
            this.labelVersion = new System.Windows.Forms.Label();
            this.labelVersionValue = new System.Windows.Forms.Label();
            this.labelSerialNumber = new System.Windows.Forms.Label();
            this.labelSerialNumberValue = new System.Windows.Forms.Label();
            this.labelComputerName = new System.Windows.Forms.Label();
            this.labelComputerNameValue = new System.Windows.Forms.Label();
            this.labelSeperatorHorizontal = new System.Windows.Forms.Label();
            this.labelProgress6 = new System.Windows.Forms.Label();
            this.labelProgress5 = new System.Windows.Forms.Label();
            this.labelProgress3 = new System.Windows.Forms.Label();
            this.labelProgress2 = new System.Windows.Forms.Label();
            this.labelProgress1 = new System.Windows.Forms.Label();
            this.pictureBox6 = new System.Windows.Forms.PictureBox();
            this.pictureBox5 = new System.Windows.Forms.PictureBox();
            this.pictureBox3 = new System.Windows.Forms.PictureBox();
            this.pictureBox2 = new System.Windows.Forms.PictureBox();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.listViewEvents = new System.Windows.Forms.ListView();
            this.columnHeaderTimstamp = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderEvent = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderMessage = new System.Windows.Forms.ColumnHeader();
            this.backgroundWorkerInstall = new System.ComponentModel.BackgroundWorker();
            this.backgroundWorkerVersionCheck = new System.ComponentModel.BackgroundWorker();
            this.toolStripContainer1.ContentPanel.SuspendLayout();
            this.toolStripContainer1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.groupBoxSWUpdate.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox4)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox0)).BeginInit();
            this.groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox6)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox5)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox3)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // toolStripContainer1
            // 
            this.toolStripContainer1.BottomToolStripPanelVisible = false;
            // 
            // toolStripContainer1.ContentPanel
            // 
            this.toolStripContainer1.ContentPanel.Controls.Add(this.splitContainer1);
            this.toolStripContainer1.ContentPanel.Size = new System.Drawing.Size(789, 705);
            this.toolStripContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.toolStripContainer1.LeftToolStripPanelVisible = false;
            this.toolStripContainer1.Location = new System.Drawing.Point(0, 0);
            this.toolStripContainer1.Name = "toolStripContainer1";
            this.toolStripContainer1.RightToolStripPanelVisible = false;
            this.toolStripContainer1.Size = new System.Drawing.Size(789, 705);
            this.toolStripContainer1.TabIndex = 0;
            this.toolStripContainer1.Text = "toolStripContainer1";
            this.toolStripContainer1.TopToolStripPanelVisible = false;
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.Location = new System.Drawing.Point(0, 0);
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.AutoScroll = true;
            this.splitContainer1.Panel1.Controls.Add(this.groupBoxSWUpdate);
            this.splitContainer1.Panel1.Controls.Add(this.labelProgressError4);
            this.splitContainer1.Panel1.Controls.Add(this.labelProgress4);
            this.splitContainer1.Panel1.Controls.Add(this.pictureBox4);
            this.splitContainer1.Panel1.Controls.Add(this.labelProgressError0);
            this.splitContainer1.Panel1.Controls.Add(this.labelProgress0);
            this.splitContainer1.Panel1.Controls.Add(this.pictureBox0);
            this.splitContainer1.Panel1.Controls.Add(this.labelProgressError6);
            this.splitContainer1.Panel1.Controls.Add(this.labelProgressError5);
            this.splitContainer1.Panel1.Controls.Add(this.labelProgressError3);
            this.splitContainer1.Panel1.Controls.Add(this.labelProgressError2);
            this.splitContainer1.Panel1.Controls.Add(this.labelProgressError1);
            this.splitContainer1.Panel1.Controls.Add(this.groupBox1);
            this.splitContainer1.Panel1.Controls.Add(this.labelSeperatorHorizontal);
            this.splitContainer1.Panel1.Controls.Add(this.labelProgress6);
            this.splitContainer1.Panel1.Controls.Add(this.labelProgress5);
            this.splitContainer1.Panel1.Controls.Add(this.labelProgress3);
            this.splitContainer1.Panel1.Controls.Add(this.labelProgress2);
            this.splitContainer1.Panel1.Controls.Add(this.labelProgress1);
            this.splitContainer1.Panel1.Controls.Add(this.pictureBox6);
            this.splitContainer1.Panel1.Controls.Add(this.pictureBox5);
            this.splitContainer1.Panel1.Controls.Add(this.pictureBox3);
            this.splitContainer1.Panel1.Controls.Add(this.pictureBox2);
            this.splitContainer1.Panel1.Controls.Add(this.pictureBox1);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.listViewEvents);
            this.splitContainer1.Size = new System.Drawing.Size(789, 705);
            this.splitContainer1.SplitterDistance = 564;
            this.splitContainer1.TabIndex = 0;
            // 
            // groupBoxSWUpdate
            // 
            this.groupBoxSWUpdate.Controls.Add(this.labelUpdateInstructions);
            this.groupBoxSWUpdate.Controls.Add(this.textBoxLocalPath);
            this.groupBoxSWUpdate.Controls.Add(this.labelLocalPath);
            this.groupBoxSWUpdate.Controls.Add(this.buttonBrowse);
            this.groupBoxSWUpdate.Controls.Add(this.buttonStartInstall);
            this.groupBoxSWUpdate.Controls.Add(this.radioButtonLocalMode);
            this.groupBoxSWUpdate.Controls.Add(this.radioButtonCloudMode);
            this.groupBoxSWUpdate.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            this.groupBoxSWUpdate.Location = new System.Drawing.Point(14, 12);
            this.groupBoxSWUpdate.Name = "groupBoxSWUpdate";
            this.groupBoxSWUpdate.Size = new System.Drawing.Size(472, 194);
            this.groupBoxSWUpdate.TabIndex = 65;
            this.groupBoxSWUpdate.TabStop = false;
            this.groupBoxSWUpdate.Text = "Software Update";
            // 
            // labelUpdateInstructions
            // 
            this.labelUpdateInstructions.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            this.labelUpdateInstructions.Location = new System.Drawing.Point(6, 75);
            this.labelUpdateInstructions.Name = "labelUpdateInstructions";
            this.labelUpdateInstructions.Size = new System.Drawing.Size(339, 83);
            this.labelUpdateInstructions.TabIndex = 49;
            this.labelUpdateInstructions.Text = "TBD";
            // 
            // textBoxLocalPath
            // 
            this.textBoxLocalPath.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            this.textBoxLocalPath.Location = new System.Drawing.Point(44, 161);
            this.textBoxLocalPath.Name = "textBoxLocalPath";
            this.textBoxLocalPath.ReadOnly = true;
            this.textBoxLocalPath.Size = new System.Drawing.Size(301, 23);
            this.textBoxLocalPath.TabIndex = 48;
            this.textBoxLocalPath.Visible = false;
            this.textBoxLocalPath.TextChanged += new System.EventHandler(this.textBoxLocalPath_TextChanged);
            // 
            // labelLocalPath
            // 
            this.labelLocalPath.AutoSize = true;
            this.labelLocalPath.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            this.labelLocalPath.Location = new System.Drawing.Point(6, 165);
            this.labelLocalPath.Name = "labelLocalPath";
            this.labelLocalPath.Size = new System.Drawing.Size(35, 15);
            this.labelLocalPath.TabIndex = 45;
            this.labelLocalPath.Text = "Path:";
            this.labelLocalPath.Visible = false;
            // 
            // buttonBrowse
            // 
            this.buttonBrowse.Location = new System.Drawing.Point(366, 109);
            this.buttonBrowse.Name = "buttonBrowse";
            this.buttonBrowse.Size = new System.Drawing.Size(100, 34);
            this.buttonBrowse.TabIndex = 47;
            this.buttonBrowse.Text = "Browse";
            this.buttonBrowse.UseVisualStyleBackColor = true;
            this.buttonBrowse.Visible = false;
            this.buttonBrowse.Click += new System.EventHandler(this.buttonBrowse_Click);
            // 
            // buttonStartInstall
            // 
            this.buttonStartInstall.Location = new System.Drawing.Point(366, 150);
            this.buttonStartInstall.Name = "buttonStartInstall";
            this.buttonStartInstall.Size = new System.Drawing.Size(100, 34);
            this.buttonStartInstall.TabIndex = 42;
            this.buttonStartInstall.Text = "Start Upgrade";
            this.buttonStartInstall.UseVisualStyleBackColor = true;
            this.buttonStartInstall.Click += new System.EventHandler(this.buttonStartInstall_Click);
            // 
            // radioButtonLocalMode
            // 
            this.radioButtonLocalMode.AutoSize = true;
            this.radioButtonLocalMode.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            this.radioButtonLocalMode.Location = new System.Drawing.Point(5, 48);
            this.radioButtonLocalMode.Name = "radioButtonLocalMode";
            this.radioButtonLocalMode.Size = new System.Drawing.Size(221, 19);
            this.radioButtonLocalMode.TabIndex = 46;
            this.radioButtonLocalMode.Text = "Specify a Local Package Update File";
            this.radioButtonLocalMode.UseVisualStyleBackColor = true;
            this.radioButtonLocalMode.CheckedChanged += new System.EventHandler(this.radioButtonLocalMode_CheckedChanged);
            // 
            // radioButtonCloudMode
            // 
            this.radioButtonCloudMode.AutoSize = true;
            this.radioButtonCloudMode.Checked = true;
            this.radioButtonCloudMode.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            this.radioButtonCloudMode.Location = new System.Drawing.Point(5, 23);
            this.radioButtonCloudMode.Name = "radioButtonCloudMode";
            this.radioButtonCloudMode.Size = new System.Drawing.Size(164, 19);
            this.radioButtonCloudMode.TabIndex = 45;
            this.radioButtonCloudMode.TabStop = true;
            this.radioButtonCloudMode.Text = "Download Update Online";
            this.radioButtonCloudMode.UseVisualStyleBackColor = true;
            this.radioButtonCloudMode.CheckedChanged += new System.EventHandler(this.radioButtonCloudMode_CheckedChanged);
            // 
            // labelProgressError4
            // 
            this.labelProgressError4.AutoSize = true;
            this.labelProgressError4.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            this.labelProgressError4.Location = new System.Drawing.Point(238, 423);
            this.labelProgressError4.Name = "labelProgressError4";
            this.labelProgressError4.Size = new System.Drawing.Size(35, 15);
            this.labelProgressError4.TabIndex = 64;
            this.labelProgressError4.Text = "Error";
            // 
            // labelProgress4
            // 
            this.labelProgress4.AutoSize = true;
            this.labelProgress4.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            this.labelProgress4.Location = new System.Drawing.Point(72, 423);
            this.labelProgress4.Name = "labelProgress4";
            this.labelProgress4.Size = new System.Drawing.Size(95, 15);
            this.labelProgress4.TabIndex = 63;
            this.labelProgress4.Text = "Post Installation";
            // 
            // pictureBox4
            // 
            this.pictureBox4.Location = new System.Drawing.Point(14, 410);
            this.pictureBox4.Name = "pictureBox4";
            this.pictureBox4.Size = new System.Drawing.Size(40, 40);
            this.pictureBox4.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pictureBox4.TabIndex = 62;
            this.pictureBox4.TabStop = false;
            // 
            // labelProgressError0
            // 
            this.labelProgressError0.AutoSize = true;
            this.labelProgressError0.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            this.labelProgressError0.Location = new System.Drawing.Point(238, 231);
            this.labelProgressError0.Name = "labelProgressError0";
            this.labelProgressError0.Size = new System.Drawing.Size(35, 15);
            this.labelProgressError0.TabIndex = 61;
            this.labelProgressError0.Text = "Error";
            // 
            // labelProgress0
            // 
            this.labelProgress0.AutoSize = true;
            this.labelProgress0.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            this.labelProgress0.Location = new System.Drawing.Point(72, 231);
            this.labelProgress0.Name = "labelProgress0";
            this.labelProgress0.Size = new System.Drawing.Size(90, 15);
            this.labelProgress0.TabIndex = 60;
            this.labelProgress0.Text = "Pre Installation";
            // 
            // pictureBox0
            // 
            this.pictureBox0.Location = new System.Drawing.Point(14, 218);
            this.pictureBox0.Name = "pictureBox0";
            this.pictureBox0.Size = new System.Drawing.Size(40, 40);
            this.pictureBox0.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pictureBox0.TabIndex = 59;
            this.pictureBox0.TabStop = false;
            // 
            // labelProgressError6
            // 
            this.labelProgressError6.AutoSize = true;
            this.labelProgressError6.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            this.labelProgressError6.Location = new System.Drawing.Point(238, 522);
            this.labelProgressError6.Name = "labelProgressError6";
            this.labelProgressError6.Size = new System.Drawing.Size(35, 15);
            this.labelProgressError6.TabIndex = 58;
            this.labelProgressError6.Text = "Error";
            // 
            // labelProgressError5
            // 
            this.labelProgressError5.AutoSize = true;
            this.labelProgressError5.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            this.labelProgressError5.Location = new System.Drawing.Point(238, 472);
            this.labelProgressError5.Name = "labelProgressError5";
            this.labelProgressError5.Size = new System.Drawing.Size(35, 15);
            this.labelProgressError5.TabIndex = 57;
            this.labelProgressError5.Text = "Error";
            // 
            // labelProgressError3
            // 
            this.labelProgressError3.AutoSize = true;
            this.labelProgressError3.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            this.labelProgressError3.Location = new System.Drawing.Point(238, 377);
            this.labelProgressError3.Name = "labelProgressError3";
            this.labelProgressError3.Size = new System.Drawing.Size(35, 15);
            this.labelProgressError3.TabIndex = 56;
            this.labelProgressError3.Text = "Error";
            // 
            // labelProgressError2
            // 
            this.labelProgressError2.AutoSize = true;
            this.labelProgressError2.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            this.labelProgressError2.Location = new System.Drawing.Point(238, 327);
            this.labelProgressError2.Name = "labelProgressError2";
            this.labelProgressError2.Size = new System.Drawing.Size(35, 15);
            this.labelProgressError2.TabIndex = 55;
            this.labelProgressError2.Text = "Error";
            // 
            // labelProgressError1
            // 
            this.labelProgressError1.AutoSize = true;
            this.labelProgressError1.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            this.labelProgressError1.Location = new System.Drawing.Point(238, 277);
            this.labelProgressError1.Name = "labelProgressError1";
            this.labelProgressError1.Size = new System.Drawing.Size(35, 15);
            this.labelProgressError1.TabIndex = 54;
            this.labelProgressError1.Text = "Error";
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.labelConfigurationTypeValue);
            this.groupBox1.Controls.Add(this.LabelConfigurationType);
            this.groupBox1.Controls.Add(this.labelVersionLatest);
            this.groupBox1.Controls.Add(this.labelVersionLatestValue);
            this.groupBox1.Controls.Add(this.labelEnvironment);
            this.groupBox1.Controls.Add(this.labelEnvironmentValue);
            this.groupBox1.Controls.Add(this.labelVersion);
            this.groupBox1.Controls.Add(this.labelVersionValue);
            this.groupBox1.Controls.Add(this.labelSerialNumber);
            this.groupBox1.Controls.Add(this.labelSerialNumberValue);
            this.groupBox1.Controls.Add(this.labelComputerName);
            this.groupBox1.Controls.Add(this.labelComputerNameValue);
            this.groupBox1.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            this.groupBox1.Location = new System.Drawing.Point(492, 12);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(287, 194);
            this.groupBox1.TabIndex = 53;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "System Information";
            // 
            // labelConfigurationTypeValue
            // 
            this.labelConfigurationTypeValue.AutoSize = true;
            this.labelConfigurationTypeValue.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            this.labelConfigurationTypeValue.Location = new System.Drawing.Point(185, 173);
            this.labelConfigurationTypeValue.Name = "labelConfigurationTypeValue";
            this.labelConfigurationTypeValue.Size = new System.Drawing.Size(0, 15);
            this.labelConfigurationTypeValue.TabIndex = 46;
            // 
            // LabelConfigurationType
            // 
            this.LabelConfigurationType.AutoSize = true;
            this.LabelConfigurationType.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            this.LabelConfigurationType.Location = new System.Drawing.Point(11, 173);
            this.LabelConfigurationType.Name = "LabelConfigurationType";
            this.LabelConfigurationType.Size = new System.Drawing.Size(86, 15);
            this.LabelConfigurationType.TabIndex = 45;
            this.LabelConfigurationType.Text = "Configuration:";
            // 
            // labelVersionLatest
            // 
            this.labelVersionLatest.AutoSize = true;
            this.labelVersionLatest.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            this.labelVersionLatest.Location = new System.Drawing.Point(11, 143);
            this.labelVersionLatest.Name = "labelVersionLatest";
            this.labelVersionLatest.Size = new System.Drawing.Size(141, 15);
            this.labelVersionLatest.TabIndex = 43;
            this.labelVersionLatest.Text = "Latest Available Version:";
            // 
            // labelVersionLatestValue
            // 
            this.labelVersionLatestValue.AutoSize = true;
            this.labelVersionLatestValue.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            this.labelVersionLatestValue.Location = new System.Drawing.Point(185, 143);
            this.labelVersionLatestValue.Name = "labelVersionLatestValue";
            this.labelVersionLatestValue.Size = new System.Drawing.Size(0, 15);
            this.labelVersionLatestValue.TabIndex = 44;
            // 
            // labelEnvironment
            // 
            this.labelEnvironment.AutoSize = true;
            this.labelEnvironment.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            this.labelEnvironment.Location = new System.Drawing.Point(11, 23);
            this.labelEnvironment.Name = "labelEnvironment";
            this.labelEnvironment.Size = new System.Drawing.Size(82, 15);
            this.labelEnvironment.TabIndex = 34;
            this.labelEnvironment.Text = "Environment:";
            // 
            // labelEnvironmentValue
            // 
            this.labelEnvironmentValue.AutoSize = true;
            this.labelEnvironmentValue.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            this.labelEnvironmentValue.Location = new System.Drawing.Point(185, 23);
            this.labelEnvironmentValue.Name = "labelEnvironmentValue";
            this.labelEnvironmentValue.Size = new System.Drawing.Size(0, 15);
            this.labelEnvironmentValue.TabIndex = 35;
            // 
            // labelVersion
            // 
            this.labelVersion.AutoSize = true;
            this.labelVersion.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            this.labelVersion.Location = new System.Drawing.Point(11, 113);
            this.labelVersion.Name = "labelVersion";
            this.labelVersion.Size = new System.Drawing.Size(156, 15);
            this.labelVersion.TabIndex = 36;
            this.labelVersion.Text = "Currently Installed Version:";
            // 
            // labelVersionValue
            // 
            this.labelVersionValue.AutoSize = true;
            this.labelVersionValue.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            this.labelVersionValue.Location = new System.Drawing.Point(185, 113);
            this.labelVersionValue.Name = "labelVersionValue";
            this.labelVersionValue.Size = new System.Drawing.Size(0, 15);
            this.labelVersionValue.TabIndex = 37;
            // 
            // labelSerialNumber
            // 
            this.labelSerialNumber.AutoSize = true;
            this.labelSerialNumber.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            this.labelSerialNumber.Location = new System.Drawing.Point(11, 53);
            this.labelSerialNumber.Name = "labelSerialNumber";
            this.labelSerialNumber.Size = new System.Drawing.Size(90, 15);
            this.labelSerialNumber.TabIndex = 38;
            this.labelSerialNumber.Text = "Serial Number:";
            // 
            // labelSerialNumberValue
            // 
            this.labelSerialNumberValue.AutoSize = true;
            this.labelSerialNumberValue.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            this.labelSerialNumberValue.Location = new System.Drawing.Point(185, 53);
            this.labelSerialNumberValue.Name = "labelSerialNumberValue";
            this.labelSerialNumberValue.Size = new System.Drawing.Size(0, 15);
            this.labelSerialNumberValue.TabIndex = 39;
            // 
            // labelComputerName
            // 
            this.labelComputerName.AutoSize = true;
            this.labelComputerName.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            this.labelComputerName.Location = new System.Drawing.Point(11, 83);
            this.labelComputerName.Name = "labelComputerName";
            this.labelComputerName.Size = new System.Drawing.Size(102, 15);
            this.labelComputerName.TabIndex = 40;
            this.labelComputerName.Text = "Computer Name:";
            // 
            // labelComputerNameValue
            // 
            this.labelComputerNameValue.AutoSize = true;
            this.labelComputerNameValue.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            this.labelComputerNameValue.Location = new System.Drawing.Point(185, 83);
            this.labelComputerNameValue.Name = "labelComputerNameValue";
            this.labelComputerNameValue.Size = new System.Drawing.Size(0, 15);
            this.labelComputerNameValue.TabIndex = 41;
            // 
            // labelSeperatorHorizontal
            // 
            this.labelSeperatorHorizontal.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.labelSeperatorHorizontal.Location = new System.Drawing.Point(14, 209);
            this.labelSeperatorHorizontal.Name = "labelSeperatorHorizontal";
            this.labelSeperatorHorizontal.Size = new System.Drawing.Size(765, 2);
            this.labelSeperatorHorizontal.TabIndex = 52;
            // 
            // labelProgress6
            // 
            this.labelProgress6.AutoSize = true;
            this.labelProgress6.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            this.labelProgress6.Location = new System.Drawing.Point(72, 522);
            this.labelProgress6.Name = "labelProgress6";
            this.labelProgress6.Size = new System.Drawing.Size(87, 15);
            this.labelProgress6.TabIndex = 51;
            this.labelProgress6.Text = "Open Browser";
            // 
            // labelProgress5
            // 
            this.labelProgress5.AutoSize = true;
            this.labelProgress5.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            this.labelProgress5.Location = new System.Drawing.Point(72, 472);
            this.labelProgress5.Name = "labelProgress5";
            this.labelProgress5.Size = new System.Drawing.Size(142, 15);
            this.labelProgress5.TabIndex = 50;
            this.labelProgress5.Text = "Starting CosMx Services";
            // 
            // labelProgress3
            // 
            this.labelProgress3.AutoSize = true;
            this.labelProgress3.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            this.labelProgress3.Location = new System.Drawing.Point(72, 377);
            this.labelProgress3.Name = "labelProgress3";
            this.labelProgress3.Size = new System.Drawing.Size(87, 15);
            this.labelProgress3.TabIndex = 49;
            this.labelProgress3.Text = "Apply Updates";
            // 
            // labelProgress2
            // 
            this.labelProgress2.AutoSize = true;
            this.labelProgress2.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            this.labelProgress2.Location = new System.Drawing.Point(72, 327);
            this.labelProgress2.Name = "labelProgress2";
            this.labelProgress2.Size = new System.Drawing.Size(147, 15);
            this.labelProgress2.TabIndex = 48;
            this.labelProgress2.Text = "Stopping CosMx Services";
            // 
            // labelProgress1
            // 
            this.labelProgress1.AutoSize = true;
            this.labelProgress1.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            this.labelProgress1.Location = new System.Drawing.Point(72, 277);
            this.labelProgress1.Name = "labelProgress1";
            this.labelProgress1.Size = new System.Drawing.Size(86, 15);
            this.labelProgress1.TabIndex = 47;
            this.labelProgress1.Text = "Close Browser";
            // 
            // pictureBox6
            // 
            this.pictureBox6.Location = new System.Drawing.Point(14, 506);
            this.pictureBox6.Name = "pictureBox6";
            this.pictureBox6.Size = new System.Drawing.Size(40, 40);
            this.pictureBox6.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pictureBox6.TabIndex = 46;
            this.pictureBox6.TabStop = false;
            // 
            // pictureBox5
            // 
            this.pictureBox5.Location = new System.Drawing.Point(14, 458);
            this.pictureBox5.Name = "pictureBox5";
            this.pictureBox5.Size = new System.Drawing.Size(40, 40);
            this.pictureBox5.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pictureBox5.TabIndex = 45;
            this.pictureBox5.TabStop = false;
            // 
            // pictureBox3
            // 
            this.pictureBox3.Location = new System.Drawing.Point(14, 362);
            this.pictureBox3.Name = "pictureBox3";
            this.pictureBox3.Size = new System.Drawing.Size(40, 40);
            this.pictureBox3.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pictureBox3.TabIndex = 44;
            this.pictureBox3.TabStop = false;
            // 
            // pictureBox2
            // 
            this.pictureBox2.Location = new System.Drawing.Point(14, 314);
            this.pictureBox2.Name = "pictureBox2";
            this.pictureBox2.Size = new System.Drawing.Size(40, 40);
            this.pictureBox2.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pictureBox2.TabIndex = 43;
            this.pictureBox2.TabStop = false;
            // 
            // pictureBox1
            // 
            this.pictureBox1.Location = new System.Drawing.Point(14, 266);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(40, 40);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pictureBox1.TabIndex = 42;
            this.pictureBox1.TabStop = false;
            // 
            // listViewEvents
            // 
            this.listViewEvents.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeaderTimstamp,
            this.columnHeaderEvent,
            this.columnHeaderMessage});
            this.listViewEvents.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listViewEvents.GridLines = true;
            this.listViewEvents.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.listViewEvents.Location = new System.Drawing.Point(0, 0);
            this.listViewEvents.MultiSelect = false;
            this.listViewEvents.Name = "listViewEvents";
            this.listViewEvents.Size = new System.Drawing.Size(789, 137);
            this.listViewEvents.TabIndex = 0;
            this.listViewEvents.UseCompatibleStateImageBehavior = false;
            this.listViewEvents.View = System.Windows.Forms.View.Details;
            // 
            // columnHeaderTimstamp
            // 
            this.columnHeaderTimstamp.Text = "Time";
            this.columnHeaderTimstamp.Width = 140;
            // 
            // columnHeaderEvent
            // 
            this.columnHeaderEvent.Text = "Event";
            this.columnHeaderEvent.Width = 120;
            // 
            // columnHeaderMessage
            // 
            this.columnHeaderMessage.Text = "Message";
            this.columnHeaderMessage.Width = 525;
            // 
            // backgroundWorkerInstall
            // 
            this.backgroundWorkerInstall.WorkerReportsProgress = true;
            this.backgroundWorkerInstall.WorkerSupportsCancellation = true;
            this.backgroundWorkerInstall.DoWork += new System.ComponentModel.DoWorkEventHandler(this.backgroundWorkerInstall_DoWork);
            this.backgroundWorkerInstall.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.backgroundWorkerInstall_ProgressChanged);
            this.backgroundWorkerInstall.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.backgroundWorkerInstall_RunWorkerCompleted);
            // 
            // backgroundWorkerVersionCheck
            // 
            this.backgroundWorkerVersionCheck.WorkerReportsProgress = true;
            this.backgroundWorkerVersionCheck.DoWork += new System.ComponentModel.DoWorkEventHandler(this.backgroundWorkerVersionCheck_DoWork);
            this.backgroundWorkerVersionCheck.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.backgroundWorkerVersionCheck_ProgressChanged);
            this.backgroundWorkerVersionCheck.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.backgroundWorkerVersionCheck_RunWorkerCompleted);
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(789, 705);
            this.Controls.Add(this.toolStripContainer1);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "MainForm";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "CosMx Install Bootstrapper";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainForm_FormClosing);
            this.Load += new System.EventHandler(this.MainForm_Load);
            this.ResizeEnd += new System.EventHandler(this.MainForm_ResizeEnd);
            this.VisibleChanged += new System.EventHandler(this.MainForm_VisibleChanged);
            this.Resize += new System.EventHandler(this.MainForm_Resize);
            this.toolStripContainer1.ContentPanel.ResumeLayout(false);
            this.toolStripContainer1.ResumeLayout(false);
            this.toolStripContainer1.PerformLayout();
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel1.PerformLayout();
            this.splitContainer1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            this.groupBoxSWUpdate.ResumeLayout(false);
            this.groupBoxSWUpdate.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox4)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox0)).EndInit();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox6)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox5)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox3)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private TalviTo.SMI.Install.Bootstrapper.Controls.CustomProgressBar customProgressBar0;
        private TalviTo.SMI.Install.Bootstrapper.Controls.CustomProgressBar customProgressBar1;
        private TalviTo.SMI.Install.Bootstrapper.Controls.CustomProgressBar customProgressBar2;
        private TalviTo.SMI.Install.Bootstrapper.Controls.CustomProgressBar customProgressBar3;
        private TalviTo.SMI.Install.Bootstrapper.Controls.CustomProgressBar customProgressBar4;
        private TalviTo.SMI.Install.Bootstrapper.Controls.CustomProgressBar customProgressBar5;
        private TalviTo.SMI.Install.Bootstrapper.Controls.CustomProgressBar customProgressBar6;
        private System.Windows.Forms.ToolStripContainer toolStripContainer1;
        private System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.ListView listViewEvents;
        private System.Windows.Forms.ColumnHeader columnHeaderEvent;
        private System.Windows.Forms.ColumnHeader columnHeaderMessage;
        private System.Windows.Forms.Label labelComputerNameValue;
        private System.Windows.Forms.Label labelComputerName;
        private System.Windows.Forms.Label labelSerialNumberValue;
        private System.Windows.Forms.Label labelSerialNumber;
        private System.Windows.Forms.Label labelVersionValue;
        private System.Windows.Forms.Label labelVersion;
        private System.Windows.Forms.Label labelEnvironmentValue;
        private System.Windows.Forms.Label labelEnvironment;
        private System.ComponentModel.BackgroundWorker backgroundWorkerInstall;
        private System.Windows.Forms.PictureBox pictureBox2;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.PictureBox pictureBox6;
        private System.Windows.Forms.PictureBox pictureBox5;
        private System.Windows.Forms.PictureBox pictureBox3;
        private System.Windows.Forms.Label labelProgress1;
        private System.Windows.Forms.Label labelProgress6;
        private System.Windows.Forms.Label labelProgress5;
        private System.Windows.Forms.Label labelProgress3;
        private System.Windows.Forms.Label labelProgress2;
        private System.Windows.Forms.Label labelSeperatorHorizontal;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Button buttonStartInstall;
        private System.Windows.Forms.Label labelVersionLatest;
        private System.Windows.Forms.Label labelVersionLatestValue;
        private System.Windows.Forms.Label labelProgressError6;
        private System.Windows.Forms.Label labelProgressError5;
        private System.Windows.Forms.Label labelProgressError3;
        private System.Windows.Forms.Label labelProgressError2;
        private System.Windows.Forms.Label labelProgressError1;
        private System.Windows.Forms.ColumnHeader columnHeaderTimstamp;
        private System.Windows.Forms.Label labelProgressError0;
        private System.Windows.Forms.Label labelProgress0;
        private System.Windows.Forms.PictureBox pictureBox0;
        private System.Windows.Forms.Label labelProgressError4;
        private System.Windows.Forms.Label labelProgress4;
        private System.Windows.Forms.PictureBox pictureBox4;
        private System.ComponentModel.BackgroundWorker backgroundWorkerVersionCheck;
        private System.Windows.Forms.RadioButton radioButtonLocalMode;
        private System.Windows.Forms.RadioButton radioButtonCloudMode;
        private System.Windows.Forms.Button buttonBrowse;
        private System.Windows.Forms.GroupBox groupBoxSWUpdate;
        private System.Windows.Forms.TextBox textBoxLocalPath;
        private System.Windows.Forms.Label labelLocalPath;
        private System.Windows.Forms.Label labelUpdateInstructions;
        private System.Windows.Forms.Label labelConfigurationTypeValue;
        private System.Windows.Forms.Label LabelConfigurationType;
    }
}
