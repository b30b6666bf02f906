namespace ColumbiaFirmwareUpdater
{
    partial class UpdaterDialog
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UpdaterDialog));
            this.buttonUpdateFirmware = new System.Windows.Forms.Button();
            this.labelModelName = new System.Windows.Forms.Label();
            this.labelSerialNumber = new System.Windows.Forms.Label();
            this.labelFirmware = new System.Windows.Forms.Label();
            this.label15 = new System.Windows.Forms.Label();
            this.label14 = new System.Windows.Forms.Label();
            this.label13 = new System.Windows.Forms.Label();
            this.label12 = new System.Windows.Forms.Label();
            this.comboPrinters = new System.Windows.Forms.ComboBox();
            this.buttonConnect = new System.Windows.Forms.Button();
            this.labelSTM8Ver = new System.Windows.Forms.Label();
            this.label57 = new System.Windows.Forms.Label();
            this.buttonAddAudio = new System.Windows.Forms.Button();
            this.labelBootloaderVer = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.buttonFactory = new System.Windows.Forms.Button();
            this.buttonJobs = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // buttonUpdateFirmware
            // 
            this.buttonUpdateFirmware.Enabled = false;
            this.buttonUpdateFirmware.Location = new System.Drawing.Point(237, 185);
            this.buttonUpdateFirmware.Name = "buttonUpdateFirmware";
            this.buttonUpdateFirmware.Size = new System.Drawing.Size(119, 40);
            this.buttonUpdateFirmware.TabIndex = 29;
            this.buttonUpdateFirmware.Text = "Update Firmware";
            this.buttonUpdateFirmware.UseVisualStyleBackColor = true;
            this.buttonUpdateFirmware.Click += new System.EventHandler(this.buttonUpdateFirmware_Click);
            // 
            // labelModelName
            // 
            this.labelModelName.AutoSize = true;
            this.labelModelName.Location = new System.Drawing.Point(265, 62);
            this.labelModelName.Name = "labelModelName";
            this.labelModelName.Size = new System.Drawing.Size(56, 13);
            this.labelModelName.TabIndex = 37;
            this.labelModelName.Text = "Model No.";
            // 
            // labelSerialNumber
            // 
            this.labelSerialNumber.AutoSize = true;
            this.labelSerialNumber.Location = new System.Drawing.Point(264, 81);
            this.labelSerialNumber.Name = "labelSerialNumber";
            this.labelSerialNumber.Size = new System.Drawing.Size(22, 13);
            this.labelSerialNumber.TabIndex = 36;
            this.labelSerialNumber.Text = "SN";
            // 
            // labelFirmware
            // 
            this.labelFirmware.AutoSize = true;
            this.labelFirmware.Location = new System.Drawing.Point(265, 102);
            this.labelFirmware.Name = "labelFirmware";
            this.labelFirmware.Size = new System.Drawing.Size(24, 13);
            this.labelFirmware.TabIndex = 35;
            this.labelFirmware.Text = "FW";
            // 
            // label15
            // 
            this.label15.AutoSize = true;
            this.label15.Location = new System.Drawing.Point(155, 62);
            this.label15.Name = "label15";
            this.label15.Size = new System.Drawing.Size(36, 13);
            this.label15.TabIndex = 34;
            this.label15.Text = "Model";
            // 
            // label14
            // 
            this.label14.AutoSize = true;
            this.label14.Location = new System.Drawing.Point(154, 81);
            this.label14.Name = "label14";
            this.label14.Size = new System.Drawing.Size(73, 13);
            this.label14.TabIndex = 33;
            this.label14.Text = "Serial Number";
            // 
            // label13
            // 
            this.label13.AutoSize = true;
            this.label13.Location = new System.Drawing.Point(155, 102);
            this.label13.Name = "label13";
            this.label13.Size = new System.Drawing.Size(87, 13);
            this.label13.TabIndex = 32;
            this.label13.Text = "Firmware Version";
            // 
            // label12
            // 
            this.label12.AutoSize = true;
            this.label12.Location = new System.Drawing.Point(32, 31);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size(37, 13);
            this.label12.TabIndex = 31;
            this.label12.Text = "Printer";
            // 
            // comboPrinters
            // 
            this.comboPrinters.FormattingEnabled = true;
            this.comboPrinters.Location = new System.Drawing.Point(128, 28);
            this.comboPrinters.Name = "comboPrinters";
            this.comboPrinters.Size = new System.Drawing.Size(228, 21);
            this.comboPrinters.TabIndex = 30;
            this.comboPrinters.SelectedIndexChanged += new System.EventHandler(this.comboPrinters_SelectedIndexChanged);
            // 
            // buttonConnect
            // 
            this.buttonConnect.Location = new System.Drawing.Point(35, 88);
            this.buttonConnect.Name = "buttonConnect";
            this.buttonConnect.Size = new System.Drawing.Size(81, 40);
            this.buttonConnect.TabIndex = 38;
            this.buttonConnect.Text = "Connect";
            this.buttonConnect.UseVisualStyleBackColor = true;
            this.buttonConnect.Click += new System.EventHandler(this.buttonConnect_Click);
            // 
            // labelSTM8Ver
            // 
            this.labelSTM8Ver.AutoSize = true;
            this.labelSTM8Ver.Location = new System.Drawing.Point(265, 126);
            this.labelSTM8Ver.Name = "labelSTM8Ver";
            this.labelSTM8Ver.Size = new System.Drawing.Size(36, 13);
            this.labelSTM8Ver.TabIndex = 40;
            this.labelSTM8Ver.Text = "STM8";
            // 
            // label57
            // 
            this.label57.AutoSize = true;
            this.label57.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.label57.Location = new System.Drawing.Point(155, 126);
            this.label57.Name = "label57";
            this.label57.Size = new System.Drawing.Size(74, 13);
            this.label57.TabIndex = 39;
            this.label57.Text = "STM8 Version";
            // 
            // buttonAddAudio
            // 
            this.buttonAddAudio.Enabled = false;
            this.buttonAddAudio.Location = new System.Drawing.Point(35, 185);
            this.buttonAddAudio.Name = "buttonAddAudio";
            this.buttonAddAudio.Size = new System.Drawing.Size(118, 40);
            this.buttonAddAudio.TabIndex = 41;
            this.buttonAddAudio.Text = "Install Audio Files";
            this.buttonAddAudio.UseVisualStyleBackColor = true;
            this.buttonAddAudio.Click += new System.EventHandler(this.buttonAddAudio_Click);
            // 
            // labelBootloaderVer
            // 
            this.labelBootloaderVer.AutoSize = true;
            this.labelBootloaderVer.Location = new System.Drawing.Point(265, 149);
            this.labelBootloaderVer.Name = "labelBootloaderVer";
            this.labelBootloaderVer.Size = new System.Drawing.Size(29, 13);
            this.labelBootloaderVer.TabIndex = 43;
            this.labelBootloaderVer.Text = "Boot";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.label2.Location = new System.Drawing.Point(155, 149);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(96, 13);
            this.label2.TabIndex = 42;
            this.label2.Text = "Bootloader Version";
            // 
            // buttonFactory
            // 
            this.buttonFactory.BackColor = System.Drawing.SystemColors.Control;
            this.buttonFactory.Enabled = false;
            this.buttonFactory.Location = new System.Drawing.Point(237, 242);
            this.buttonFactory.Name = "buttonFactory";
            this.buttonFactory.Size = new System.Drawing.Size(119, 41);
            this.buttonFactory.TabIndex = 44;
            this.buttonFactory.Text = "Need 1.2.4 to download factory.srec";
            this.buttonFactory.UseVisualStyleBackColor = true;
            this.buttonFactory.Click += new System.EventHandler(this.buttonFactory_Click);
            // 
            // buttonJobs
            // 
            this.buttonJobs.Enabled = false;
            this.buttonJobs.Location = new System.Drawing.Point(35, 243);
            this.buttonJobs.Name = "buttonJobs";
            this.buttonJobs.Size = new System.Drawing.Size(118, 40);
            this.buttonJobs.TabIndex = 45;
            this.buttonJobs.Text = "Add Demo Jobs";
            this.buttonJobs.UseVisualStyleBackColor = true;
            this.buttonJobs.Click += new System.EventHandler(this.buttonJobs_Click);
            // 
            // UpdaterDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(428, 313);
            this.Controls.Add(this.buttonJobs);
            this.Controls.Add(this.buttonFactory);
            this.Controls.Add(this.labelBootloaderVer);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.buttonAddAudio);
            this.Controls.Add(this.labelSTM8Ver);
            this.Controls.Add(this.label57);
            this.Controls.Add(this.buttonConnect);
            this.Controls.Add(this.labelModelName);
            this.Controls.Add(this.labelSerialNumber);
            this.Controls.Add(this.labelFirmware);
            this.Controls.Add(this.label15);
            this.Controls.Add(this.label14);
            this.Controls.Add(this.label13);
            this.Controls.Add(this.label12);
            this.Controls.Add(this.comboPrinters);
            this.Controls.Add(this.buttonUpdateFirmware);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "UpdaterDialog";
            this.Text = "Columbia & Delta Firmware Updater";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Button buttonUpdateFirmware;
        private System.Windows.Forms.Label labelModelName;
        private System.Windows.Forms.Label labelSerialNumber;
        private System.Windows.Forms.Label labelFirmware;
        private System.Windows.Forms.Label label15;
        private System.Windows.Forms.Label label14;
        private System.Windows.Forms.Label label13;
        private System.Windows.Forms.Label label12;
        private System.Windows.Forms.ComboBox comboPrinters;
        private System.Windows.Forms.Button buttonConnect;
        private System.Windows.Forms.Label labelSTM8Ver;
        private System.Windows.Forms.Label label57;
        private System.Windows.Forms.Button buttonAddAudio;
        private System.Windows.Forms.Label labelBootloaderVer;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Button buttonFactory;
        private System.Windows.Forms.Button buttonJobs;
    }
}
