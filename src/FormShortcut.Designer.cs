using System.Windows.Forms;

namespace WelviTix {
    partial class FormShortcut {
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
        private void InitializeComponent() {
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormShortcut));
			this.checkBoxTransfer = new System.Windows.Forms.CheckBox();
			this.comboBoxLog = new System.Windows.Forms.ComboBox();
			this.comboBoxChannel = new System.Windows.Forms.ComboBox();
			this.checkBoxDebug = new System.Windows.Forms.CheckBox();
			this.checkBoxInit = new System.Windows.Forms.CheckBox();
			this.labelLog = new System.Windows.Forms.Label();
			this.labelChannel = new System.Windows.Forms.Label();
			this.saveFileDialogShortcut = new System.Windows.Forms.SaveFileDialog();
			this.panel1 = new System.Windows.Forms.Panel();
			this.buttonCreate = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.labelLogconfig = new System.Windows.Forms.Label();
			this.labelRecords = new System.Windows.Forms.Label();
			this.labelKdnrermittlung = new System.Windows.Forms.Label();
			this.comboBoxKdnrermittlung = new System.Windows.Forms.ComboBox();
			this.textBoxLogconfig = new System.Windows.Forms.TextBox();
			this.textBoxRecords = new System.Windows.Forms.TextBox();
			this.labelZip = new System.Windows.Forms.Label();
			this.comboBoxZip = new System.Windows.Forms.ComboBox();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// checkBoxTransfer
			// 
			this.checkBoxTransfer.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.checkBoxTransfer.Location = new System.Drawing.Point(10, 80);
			this.checkBoxTransfer.Name = "checkBoxTransfer";
			this.checkBoxTransfer.Size = new System.Drawing.Size(120, 20);
			this.checkBoxTransfer.TabIndex = 2;
			this.checkBoxTransfer.Text = "transfer";
			this.checkBoxTransfer.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.checkBoxTransfer.UseVisualStyleBackColor = true;
			// 
			// comboBoxLog
			// 
			this.comboBoxLog.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBoxLog.FormattingEnabled = true;
			this.comboBoxLog.Items.AddRange(new object[] {
            "FATAL",
            "ERROR",
            "WARN",
            "INFO",
            "DEBUG"});
			this.comboBoxLog.Location = new System.Drawing.Point(115, 110);
			this.comboBoxLog.Name = "comboBoxLog";
			this.comboBoxLog.Size = new System.Drawing.Size(100, 21);
			this.comboBoxLog.TabIndex = 3;
			// 
			// comboBoxChannel
			// 
			this.comboBoxChannel.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBoxChannel.FormattingEnabled = true;
			this.comboBoxChannel.Items.AddRange(new object[] {
            "elnorex",
            "amazon"});
			this.comboBoxChannel.Location = new System.Drawing.Point(115, 20);
			this.comboBoxChannel.Name = "comboBoxChannel";
			this.comboBoxChannel.Size = new System.Drawing.Size(100, 21);
			this.comboBoxChannel.TabIndex = 0;
			// 
			// checkBoxDebug
			// 
			this.checkBoxDebug.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.checkBoxDebug.Location = new System.Drawing.Point(10, 140);
			this.checkBoxDebug.Name = "checkBoxDebug";
			this.checkBoxDebug.Size = new System.Drawing.Size(120, 20);
			this.checkBoxDebug.TabIndex = 4;
			this.checkBoxDebug.Text = "debug";
			this.checkBoxDebug.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.checkBoxDebug.UseVisualStyleBackColor = true;
			// 
			// checkBoxInit
			// 
			this.checkBoxInit.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.checkBoxInit.Location = new System.Drawing.Point(10, 50);
			this.checkBoxInit.Name = "checkBoxInit";
			this.checkBoxInit.Size = new System.Drawing.Size(120, 20);
			this.checkBoxInit.TabIndex = 1;
			this.checkBoxInit.Text = "init";
			this.checkBoxInit.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.checkBoxInit.UseVisualStyleBackColor = true;
			// 
			// labelLog
			// 
			this.labelLog.Location = new System.Drawing.Point(10, 110);
			this.labelLog.Name = "labelLog";
			this.labelLog.Size = new System.Drawing.Size(100, 20);
			this.labelLog.TabIndex = 7;
			this.labelLog.Text = "log";
			this.labelLog.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// labelChannel
			// 
			this.labelChannel.Location = new System.Drawing.Point(10, 20);
			this.labelChannel.Name = "labelChannel";
			this.labelChannel.Size = new System.Drawing.Size(100, 20);
			this.labelChannel.TabIndex = 8;
			this.labelChannel.Text = "channel";
			this.labelChannel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.buttonCreate);
			this.panel1.Controls.Add(this.buttonCancel);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.panel1.Location = new System.Drawing.Point(0, 301);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(254, 50);
			this.panel1.TabIndex = 9;
			// 
			// buttonCreate
			// 
			this.buttonCreate.Location = new System.Drawing.Point(130, 14);
			this.buttonCreate.Name = "buttonCreate";
			this.buttonCreate.Size = new System.Drawing.Size(100, 23);
			this.buttonCreate.TabIndex = 3;
			this.buttonCreate.Text = "Erstellen";
			this.buttonCreate.UseVisualStyleBackColor = true;
			this.buttonCreate.Click += new System.EventHandler(this.buttonCreate_Click);
			// 
			// buttonCancel
			// 
			this.buttonCancel.Location = new System.Drawing.Point(25, 14);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(100, 23);
			this.buttonCancel.TabIndex = 2;
			this.buttonCancel.Text = "Schliessen";
			this.buttonCancel.UseVisualStyleBackColor = true;
			this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
			// 
			// labelLogconfig
			// 
			this.labelLogconfig.Location = new System.Drawing.Point(10, 170);
			this.labelLogconfig.Name = "labelLogconfig";
			this.labelLogconfig.Size = new System.Drawing.Size(100, 20);
			this.labelLogconfig.TabIndex = 10;
			this.labelLogconfig.Text = "logconfig";
			this.labelLogconfig.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// labelRecords
			// 
			this.labelRecords.Location = new System.Drawing.Point(10, 200);
			this.labelRecords.Name = "labelRecords";
			this.labelRecords.Size = new System.Drawing.Size(100, 20);
			this.labelRecords.TabIndex = 11;
			this.labelRecords.Text = "records";
			this.labelRecords.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// labelKdnrermittlung
			// 
			this.labelKdnrermittlung.Location = new System.Drawing.Point(10, 260);
			this.labelKdnrermittlung.Name = "labelKdnrermittlung";
			this.labelKdnrermittlung.Size = new System.Drawing.Size(100, 20);
			this.labelKdnrermittlung.TabIndex = 13;
			this.labelKdnrermittlung.Text = "kdnrermittlung";
			this.labelKdnrermittlung.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// comboBoxKdnrermittlung
			// 
			this.comboBoxKdnrermittlung.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBoxKdnrermittlung.FormattingEnabled = true;
			this.comboBoxKdnrermittlung.Items.AddRange(new object[] {
            "auto",
            "manuell"});
			this.comboBoxKdnrermittlung.Location = new System.Drawing.Point(115, 260);
			this.comboBoxKdnrermittlung.Name = "comboBoxKdnrermittlung";
			this.comboBoxKdnrermittlung.Size = new System.Drawing.Size(100, 21);
			this.comboBoxKdnrermittlung.TabIndex = 8;
			// 
			// textBoxLogconfig
			// 
			this.textBoxLogconfig.Location = new System.Drawing.Point(115, 170);
			this.textBoxLogconfig.Name = "textBoxLogconfig";
			this.textBoxLogconfig.Size = new System.Drawing.Size(100, 20);
			this.textBoxLogconfig.TabIndex = 5;
			this.textBoxLogconfig.Text = "Log.config";
			// 
			// textBoxRecords
			// 
			this.textBoxRecords.Location = new System.Drawing.Point(115, 200);
			this.textBoxRecords.Name = "textBoxRecords";
			this.textBoxRecords.Size = new System.Drawing.Size(100, 20);
			this.textBoxRecords.TabIndex = 6;
			this.textBoxRecords.Text = "0";
			// 
			// labelZip
			// 
			this.labelZip.Location = new System.Drawing.Point(10, 230);
			this.labelZip.Name = "labelZip";
			this.labelZip.Size = new System.Drawing.Size(100, 20);
			this.labelZip.TabIndex = 17;
			this.labelZip.Text = "zip";
			this.labelZip.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// comboBoxZip
			// 
			this.comboBoxZip.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBoxZip.FormattingEnabled = true;
			this.comboBoxZip.Items.AddRange(new object[] {
            "1",
            "0"});
			this.comboBoxZip.Location = new System.Drawing.Point(115, 230);
			this.comboBoxZip.Name = "comboBoxZip";
			this.comboBoxZip.Size = new System.Drawing.Size(100, 21);
			this.comboBoxZip.TabIndex = 7;
			// 
			// FormShortcut
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(254, 351);
			this.Controls.Add(this.comboBoxZip);
			this.Controls.Add(this.labelZip);
			this.Controls.Add(this.textBoxRecords);
			this.Controls.Add(this.textBoxLogconfig);
			this.Controls.Add(this.comboBoxKdnrermittlung);
			this.Controls.Add(this.labelKdnrermittlung);
			this.Controls.Add(this.labelRecords);
			this.Controls.Add(this.labelLogconfig);
			this.Controls.Add(this.panel1);
			this.Controls.Add(this.labelChannel);
			this.Controls.Add(this.labelLog);
			this.Controls.Add(this.checkBoxInit);
			this.Controls.Add(this.checkBoxDebug);
			this.Controls.Add(this.comboBoxChannel);
			this.Controls.Add(this.comboBoxLog);
			this.Controls.Add(this.checkBoxTransfer);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.KeyPreview = true;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FormShortcut";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Verknüpfung erstellen";
			this.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.FormShortcut_KeyPress);
			this.panel1.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();

        }

        #endregion

        private CheckBox checkBoxTransfer;
        private ComboBox comboBoxLog;
        private ComboBox comboBoxChannel;
        private CheckBox checkBoxDebug;
        private CheckBox checkBoxInit;
        private Label labelLog;
        private Label labelChannel;
        private System.Windows.Forms.SaveFileDialog saveFileDialogShortcut;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Button buttonCreate;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.Label labelLogconfig;
        private System.Windows.Forms.Label labelRecords;
        private System.Windows.Forms.Label labelKdnrermittlung;
        private System.Windows.Forms.ComboBox comboBoxKdnrermittlung;
        private System.Windows.Forms.TextBox textBoxLogconfig;
        private System.Windows.Forms.TextBox textBoxRecords;
        private System.Windows.Forms.Label labelZip;
        private System.Windows.Forms.ComboBox comboBoxZip;
    }
}
