/*
 * Dialog that checks an entered address, fetches OAuth client values as JSON over HTTP, and runs a
 * user sign-in through SettingsHelper with them. Only when that sign-in yields a token is the
 * address stored as the notification address and the dialog closed with OK. The clear button also
 * closes with OK, so the OK result alone does not tell a caller which action ran. Failures show in
 * the status label and a message box, and the dialog stays open.
 */
using System;
using System.Net.Http;
using System.Windows.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Google.Apis.Auth.OAuth2;
using System.Drawing;
using System.IO;
using Google.Apis.Util.Store;

namespace ShutdownBuddy
{
    public class EmailSettingsForm : Form
    {
        private TextBox txtEmailAddress;
        private Button btnAuthorize;
        private Label lblStatus;
        private Button btnClearCredentials;

        /// <summary>
        /// Set from the text box as soon as validation passes and before sign-in, so it keeps the
        /// entered address even when sign-in later fails.
        /// </summary>
        public string EmailAddress { get; private set; }

        private System.ComponentModel.IContainer components = null;

        public EmailSettingsForm()
        {
            InitializeComponent();
            this.Icon = new Icon(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "icon-b.ico"));
        }

        /// <summary>
        /// The handler is async void, as event handlers must be, so every failure inside the try,
        /// including network errors, is caught here and none escapes the handler.
        /// </summary>
        private async void btnAuthorize_Click(object sender, EventArgs e)
        {
            if (!IsValidEmail(txtEmailAddress.Text))
            {
                MessageBox.Show("有効なメールアドレスを入力してください。", "エラー", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            EmailAddress = txtEmailAddress.Text;
            lblStatus.Text = "認証中...";
            lblStatus.ForeColor = Color.Black;

            string apiUrl = System.Configuration.ConfigurationManager.AppSettings["ClientValuesUrl"]; // GASのAPI URl

            try
            {
                using (var client = new HttpClient())
                {
                    var response = await client.GetStringAsync(apiUrl);
                    // Expects an object with an "installed" member holding client_id and
                    // client_secret; if "installed" is absent the indexer returns null and the
                    // next lookup throws, which lands in the catch below.
                    JObject credentialsJson = JObject.Parse(response);

                    string clientId = credentialsJson["installed"]["client_id"].ToString();
                    string clientSecret = credentialsJson["installed"]["client_secret"].ToString();

                    var clientSecrets = new ClientSecrets
                    {
                        ClientId = clientId,
                        ClientSecret = clientSecret
                    };

                    var credential = await SettingsHelper.GetUserCredentialAsync(clientSecrets);
                    // A null credential or one without a token counts as failure, and the address
                    // is then not saved.
                    if (credential != null && credential.Token != null)
                    {
                        lblStatus.Text = "認証が成功しました。";
                        lblStatus.ForeColor = Color.Green;

                        SettingsHelper.SetNotificationEmail(EmailAddress);

                        MessageBox.Show("メールアドレスと認証情報が保存されました。", "成功", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        DialogResult = DialogResult.OK;
                        Close();
                    }
                    else
                    {
                        lblStatus.Text = "認証に失敗しました。";
                        lblStatus.ForeColor = Color.Red;
                        MessageBox.Show("認証に失敗しました。", "エラー", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
            }
            catch (Exception ex)
            {
                lblStatus.Text = "認証に失敗しました。";
                lblStatus.ForeColor = Color.Red;
                MessageBox.Show("認証中にエラーが発生しました: " + ex.Message, "エラー", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void btnClearCredentials_Click(object sender, EventArgs e)
        {
            try
            {
                SettingsHelper.ClearCredentials();
                MessageBox.Show("認証データとメールアドレスをクリアしました。", "成功", MessageBoxButtons.OK, MessageBoxIcon.Information);
                lblStatus.Text = "認証データがクリアされました。";
                lblStatus.ForeColor = Color.Orange;
                DialogResult = DialogResult.OK;
                Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show("認証データのクリアに失敗しました: " + ex.Message, "エラー", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private bool IsValidEmail(string email)
        {
            try
            {
                var addr = new System.Net.Mail.MailAddress(email);
                return addr.Address == email;
            }
            catch
            {
                return false;
            }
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
            this.txtEmailAddress = new TextBox();
            this.btnAuthorize = new Button();
            this.lblStatus = new Label();
            this.btnClearCredentials = new Button();
            this.SuspendLayout();

            // txtEmailAddress
            this.txtEmailAddress.Location = new Point(15, 17);
            this.txtEmailAddress.Name = "txtEmailAddress";
            this.txtEmailAddress.Size = new Size(368, 27);
            this.txtEmailAddress.TabIndex = 0;

            // btnAuthorize
            this.btnAuthorize.Location = new Point(15, 59);
            this.btnAuthorize.Name = "btnAuthorize";
            this.btnAuthorize.Size = new Size(368, 30);
            this.btnAuthorize.TabIndex = 1;
            this.btnAuthorize.Text = "認証と保存";
            this.btnAuthorize.UseVisualStyleBackColor = true;
            this.btnAuthorize.Click += btnAuthorize_Click;

            // lblStatus
            this.lblStatus.AutoSize = true;
            this.lblStatus.Location = new Point(15, 103);
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Size = new Size(66, 20);
            this.lblStatus.TabIndex = 2;
            this.lblStatus.Text = "ステータス:";

            // btnClearCredentials
            this.btnClearCredentials.Location = new Point(17, 146);
            this.btnClearCredentials.Name = "btnClearCredentials";
            this.btnClearCredentials.Size = new Size(368, 30);
            this.btnClearCredentials.TabIndex = 3;
            this.btnClearCredentials.Text = "認証データをクリア";
            this.btnClearCredentials.UseVisualStyleBackColor = true;
            this.btnClearCredentials.Click += btnClearCredentials_Click;

            // EmailSettingsForm
            this.AutoScaleDimensions = new SizeF(8F, 20F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(406, 193);
            this.Controls.Add(this.btnClearCredentials);
            this.Controls.Add(this.lblStatus);
            this.Controls.Add(this.btnAuthorize);
            this.Controls.Add(this.txtEmailAddress);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Margin = new Padding(4, 5, 4, 5);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "EmailSettingsForm";
            this.Padding = new Padding(12, 14, 12, 14);
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "EmailSettingsForm";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
