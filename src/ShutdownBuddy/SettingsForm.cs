/*
 * Settings screen: auto-shutdown on or off, the download folder, the shutdown delay in seconds and
 * the way to the mail settings. Save stores the values through SettingsHelper, raises
 * SettingsChanged and closes; cancel closes without storing.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace ShutdownBuddy
{
    public class SettingsForm : Form
    {
        private CheckBox chkAutoShutdown;
        private Label lblDownloadFolder;
        private TextBox txtDownloadFolder;
        private Button btnBrowse;
        private Label lblShutdownTimer;
        private NumericUpDown numShutdownTimer;
        private Button btnEmailSettings;
        private Button btnSave;
        private Button btnCancel;

        public event EventHandler SettingsChanged;

        private System.ComponentModel.IContainer components = null;

        public SettingsForm()
        {
            InitializeComponent();
            // The icon is looked up beside the executable rather than in the current directory, so
            // it loads even when the program is started from another folder.
            this.Icon = new Icon(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "icon-b.ico"));

            // Each getter reads the settings file again. With no file, the box stays unchecked and
            // the timer shows its default of 60.
            chkAutoShutdown.Checked = SettingsHelper.IsAutoShutdownEnabled();
            txtDownloadFolder.Text = SettingsHelper.GetDownloadFolderPath();
            // A stored value outside 0 to 315360000 would make NumericUpDown throw here.
            numShutdownTimer.Value = SettingsHelper.GetShutdownTimer();
        }

        private void btnBrowse_Click(object sender, EventArgs e)
        {
            // The folder browser opens at the folder currently typed, and cancelling it leaves the
            // text as it was.
            using (FolderBrowserDialog dialog = new FolderBrowserDialog { SelectedPath = txtDownloadFolder.Text })
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    txtDownloadFolder.Text = dialog.SelectedPath;
                }
            }
        }

        private void btnEmailSettings_Click(object sender, EventArgs e)
        {
            // ShowDialog does not dispose the form, hence the using block.
            using (EmailSettingsForm emailSettingsForm = new EmailSettingsForm())
            {
                emailSettingsForm.ShowDialog(this);
            }
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            // Each setter loads the file, changes one field and rewrites it, so these three calls
            // write the file three times and keep the stored mail address untouched.
            SettingsHelper.SetAutoShutdownEnabled(chkAutoShutdown.Checked);
            SettingsHelper.SetDownloadFolderPath(txtDownloadFolder.Text);
            SettingsHelper.SetShutdownTimer((int)numShutdownTimer.Value);
            // Raised only after the writes, so listeners that read SettingsHelper see the new
            // values.
            SettingsChanged?.Invoke(this, EventArgs.Empty);
            DialogResult = DialogResult.OK;
            Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.chkAutoShutdown = new CheckBox();
            this.lblDownloadFolder = new Label();
            this.txtDownloadFolder = new TextBox();
            this.btnBrowse = new Button();
            this.lblShutdownTimer = new Label();
            this.numShutdownTimer = new NumericUpDown();
            this.btnEmailSettings = new Button();
            this.btnSave = new Button();
            this.btnCancel = new Button();
            ((System.ComponentModel.ISupportInitialize)(this.numShutdownTimer)).BeginInit();
            this.SuspendLayout();

            // chkAutoShutdown
            this.chkAutoShutdown.AutoSize = true;
            this.chkAutoShutdown.Location = new Point(15, 17);
            this.chkAutoShutdown.Name = "chkAutoShutdown";
            this.chkAutoShutdown.Size = new Size(212, 24);
            this.chkAutoShutdown.TabIndex = 0;
            this.chkAutoShutdown.Text = "自動シャットダウンを有効にする";
            this.chkAutoShutdown.UseVisualStyleBackColor = true;

            // lblDownloadFolder
            this.lblDownloadFolder.AutoSize = true;
            this.lblDownloadFolder.Location = new Point(15, 55);
            this.lblDownloadFolder.Name = "lblDownloadFolder";
            this.lblDownloadFolder.Size = new Size(150, 20);
            this.lblDownloadFolder.TabIndex = 1;
            this.lblDownloadFolder.Text = "ダウンロードフォルダ:";

            // txtDownloadFolder
            this.txtDownloadFolder.Location = new Point(15, 82);
            this.txtDownloadFolder.Name = "txtDownloadFolder";
            this.txtDownloadFolder.Size = new Size(280, 27);
            this.txtDownloadFolder.TabIndex = 2;

            // btnBrowse
            this.btnBrowse.Location = new Point(301, 78);
            this.btnBrowse.Name = "btnBrowse";
            this.btnBrowse.Size = new Size(82, 36);
            this.btnBrowse.TabIndex = 3;
            this.btnBrowse.Text = "参照...";
            this.btnBrowse.UseVisualStyleBackColor = true;
            this.btnBrowse.Click += btnBrowse_Click;

            // lblShutdownTimer
            this.lblShutdownTimer.AutoSize = true;
            this.lblShutdownTimer.Location = new Point(15, 131);
            this.lblShutdownTimer.Name = "lblShutdownTimer";
            this.lblShutdownTimer.Size = new Size(180, 20);
            this.lblShutdownTimer.TabIndex = 4;
            this.lblShutdownTimer.Text = "シャットダウンまでの秒数:";

            // numShutdownTimer
            this.numShutdownTimer.Location = new Point(233, 129);
            this.numShutdownTimer.Maximum = new decimal(315360000);
            this.numShutdownTimer.Name = "numShutdownTimer";
            this.numShutdownTimer.Size = new Size(150, 27);
            this.numShutdownTimer.TabIndex = 5;

            // btnEmailSettings
            this.btnEmailSettings.Location = new Point(15, 172);
            this.btnEmailSettings.Name = "btnEmailSettings";
            this.btnEmailSettings.Size = new Size(368, 36);
            this.btnEmailSettings.TabIndex = 6;
            this.btnEmailSettings.Text = "メール通知の設定...";
            this.btnEmailSettings.UseVisualStyleBackColor = true;
            this.btnEmailSettings.Click += btnEmailSettings_Click;

            // btnSave
            this.btnSave.Location = new Point(183, 226);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new Size(97, 36);
            this.btnSave.TabIndex = 7;
            this.btnSave.Text = "保存";
            this.btnSave.UseVisualStyleBackColor = true;
            this.btnSave.Click += btnSave_Click;

            // btnCancel
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Location = new Point(286, 226);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new Size(97, 36);
            this.btnCancel.TabIndex = 8;
            this.btnCancel.Text = "キャンセル";
            this.btnCancel.UseVisualStyleBackColor = true;

            // SettingsForm
            this.AcceptButton = this.btnSave;
            this.AutoScaleDimensions = new SizeF(8F, 20F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new Size(406, 279);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnSave);
            this.Controls.Add(this.btnEmailSettings);
            this.Controls.Add(this.numShutdownTimer);
            this.Controls.Add(this.lblShutdownTimer);
            this.Controls.Add(this.btnBrowse);
            this.Controls.Add(this.txtDownloadFolder);
            this.Controls.Add(this.lblDownloadFolder);
            this.Controls.Add(this.chkAutoShutdown);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SettingsForm";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "設定";
            ((System.ComponentModel.ISupportInitialize)(this.numShutdownTimer)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
