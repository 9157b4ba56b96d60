/*
 * Tests mail notification: signing in from the mail dialog, signing in on its own when the main
 * form loads with a stored address, and the single mail sent for downloads that finish together.
 * Each test first runs SignIn, so a token already sits in its settings folder. The sent mail is
 * read back as a file from the shared outbox folder.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Google.Apis.Auth.OAuth2;
using Xunit;

namespace ShutdownBuddy.Tests
{
    public class MailTests : UiTest
    {
        [Fact]
        public void MailDialogSignsInThenStoresTheAddress()
        {
            SignIn();
            OnUiThread(() =>
            {
                DialogResult result = DialogResult.None;
                // Answers are registered before the menu click because each dialog blocks inside
                // ShowDialog. The shared timer applies them once the forms open.
                On<EmailSettingsForm>(form =>
                {
                    Get<TextBox>(form, "txtEmailAddress").Text = "user@example.com";
                    // The result is captured on close, since the dialog is disposed as soon as its
                    // ShowDialog returns.
                    form.FormClosed += (sender, e) => result = form.DialogResult;
                    Click(form, "btnAuthorize");
                });
                On<SettingsForm>(form => { Click(form, "btnEmailSettings"); Click(form, "btnCancel"); });
                Get<ToolStripMenuItem>(ShowMainForm(), "settingsMenuItem").PerformClick();

                Assert.Equal(new[] { "成功: メールアドレスと認証情報が保存されました。" }, Boxes);
                Assert.Equal(DialogResult.OK, result);
                Assert.Equal("user@example.com", SettingsHelper.GetNotificationEmail());
            });
        }

        [Fact]
        public void LoadingWithAnAddressSignsInAndAnUnreachableClientValuesAddressShowsTheError()
        {
            SignIn();
            SettingsHelper.SetNotificationEmail("user@example.com");
            OnUiThread(() =>
            {
                MainForm main = ShowMainForm();
                // A stored address makes the loading form sign in without any dialog.
                Assert.True(PumpUntil(() => Get<UserCredential>(main, "credential") != null));

                // Mono keeps the loaded App.config in ClientConfigurationSystem.cfg.
                object configSystem = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
                KeyValueConfigurationElement address = ((Configuration)configSystem.GetType().GetField("cfg", BindingFlags.NonPublic | BindingFlags.Instance)
                    .GetValue(configSystem)).AppSettings.Settings["ClientValuesUrl"];
                string reachable = address.Value;
                // Points the client-values lookup at a loopback port where nothing is expected to
                // answer, so the next form's sign-in fails.
                address.Value = "http://127.0.0.1:9/exec";
                try
                {
                    MainForm failed = ShowMainForm();
                    Assert.True(PumpUntil(() => Boxes.Count == 1));
                    Assert.Equal("エラー: OAuth認証の初期化に失敗しました。", Boxes[0]);
                    Assert.Null(Get<UserCredential>(failed, "credential"));
                }
                finally
                {
                    // The configuration object is process-wide, so the address is restored for
                    // later tests even when an assertion fails.
                    address.Value = reachable;
                }
            });
        }

        [Fact]
        public void TwoDownloadsGiveOneMailNamingBoth()
        {
            SignIn();
            SettingsHelper.SetNotificationEmail("user@example.com");
            string outbox = Path.Combine(StubState, "outbox");
            Directory.CreateDirectory(outbox);
            // The outbox is shared across tests, so only files that are new since this point
            // count.
            List<string> before = Directory.GetFiles(outbox).ToList();
            OnUiThread(() =>
            {
                Configure(true);
                MainForm main = ShowMainForm();
                Assert.True(PumpUntil(() => Get<UserCredential>(main, "credential") != null));
                Click(main, "btnShutdown");
                Download("a.zip", "b.zip");
                Assert.True(PumpUntil(() => CountdownShown(main)));
            });

            string[] sent = Directory.GetFiles(outbox).Except(before).ToArray();
            Assert.Single(sent);
            // Headers and body are split at the first blank line. The count of 2 keeps any later
            // blank lines inside the body.
            string[] message = File.ReadAllText(sent[0]).Split(new[] { "\r\n\r\n" }, 2, StringSplitOptions.None);
            string[] headers = message[0].Split(new[] { "\r\n" }, StringSplitOptions.None);
            Assert.Equal("To: user@example.com", headers[0]);
            Assert.StartsWith("Subject: =?UTF-8?B?", headers[1]);
            // Strips the 19-character prefix "Subject: =?UTF-8?B?" and the 2-character "?="
            // suffix, then decodes the Base64 subject.
            Assert.Equal("ダウンロード完了通知", Encoding.UTF8.GetString(Convert.FromBase64String(headers[1].Substring(19, headers[1].Length - 21))));
            string[] body = message[1].Split('\n');
            Assert.Contains("a.zip", body);
            Assert.Contains("b.zip", body);
        }
    }
}
