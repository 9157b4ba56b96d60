/*
 * Tests the settings path. Values saved from the settings dialog reach the main form and a newly
 * created one. The start button refuses when auto-shutdown is off or the folder is missing. The
 * mail dialog rejects a bad address and clears the sign-in. Each dialog is answered by the shared
 * timer while its ShowDialog blocks.
 */
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace ShutdownBuddy.Tests
{
    public class SettingsTests : UiTest
    {
        [Fact]
        public void SettingsSavedFromTrayRefreshTheCheckboxAndSurviveRestart()
        {
            OnUiThread(() =>
            {
                MainForm main = ShowMainForm();
                On<SettingsForm>(form => Click(form, "btnCancel"));
                Get<ToolStripMenuItem>(main, "settingsMenuItem").PerformClick();
                // Cancel stores nothing, so no settings file exists yet.
                Assert.False(File.Exists(Path.Combine(ConfigFolder, "settings.json")));

                On<SettingsForm>(form =>
                {
                    Get<CheckBox>(form, "chkAutoShutdown").Checked = true;
                    Get<TextBox>(form, "txtDownloadFolder").Text = DownloadFolder;
                    Get<NumericUpDown>(form, "numShutdownTimer").Value = 30;
                    Click(form, "btnSave");
                });
                // Tray item 0 is 設定. After Save, the main form's checkbox shows the new value
                // without a restart.
                main.TrayIcon.ContextMenuStrip.Items[0].PerformClick();
                Assert.True(Get<CheckBox>(main, "chkAutoShutdown").Checked);

                // A new MainForm reads the file again, as a restart would.
                MainForm restarted = ShowMainForm();
                Assert.True(Get<CheckBox>(restarted, "chkAutoShutdown").Checked);
                decimal seconds = 0;
                string folder = null;
                On<SettingsForm>(form =>
                {
                    seconds = Get<NumericUpDown>(form, "numShutdownTimer").Value;
                    folder = Get<TextBox>(form, "txtDownloadFolder").Text;
                    Click(form, "btnCancel");
                });
                Get<ToolStripMenuItem>(restarted, "settingsMenuItem").PerformClick();
                Assert.Equal(30, seconds);
                Assert.Equal(DownloadFolder, folder);
            });
        }

        [Fact]
        public void StartButtonRefusesWhileAutoShutdownIsOffAndWhenTheFolderIsMissing()
        {
            OnUiThread(() =>
            {
                Configure(false);
                MainForm main = ShowMainForm();
                Click(main, "btnShutdown");
                Assert.True(PumpUntil(() => Boxes.Count == 1));
                Assert.Equal("警告: 自動シャットダウンが無効です。設定で有効にしてください。", Boxes[0]);
                // A refused start creates no watcher.
                Assert.Null(Get<FileSystemWatcher>(main, "watcher"));

                Configure(true);
                // The setting still names the folder, but the folder no longer exists.
                Directory.Delete(DownloadFolder);
                Click(main, "btnShutdown");
                Assert.True(PumpUntil(() => Boxes.Count == 2));
                Assert.Equal("エラー: ダウンロードフォルダのパスが正しく設定されていません。", Boxes[1]);
                Assert.Null(Get<FileSystemWatcher>(main, "watcher"));
            });
        }

        [Fact]
        public void MailDialogRefusesAnInvalidAddressAndClearRemovesSignInAndAddress()
        {
            SettingsHelper.SetNotificationEmail("user@example.com");
            // A token file is written under the name FileDataStore gives the key "user", so
            // clearing has something to remove.
            File.WriteAllText(Path.Combine(ConfigFolder, "Google.Apis.Auth.OAuth2.Responses.TokenResponse-user"), "{}");
            OnUiThread(() =>
            {
                DialogResult result = DialogResult.None;
                On<EmailSettingsForm>(form =>
                {
                    Get<TextBox>(form, "txtEmailAddress").Text = "not an address";
                    Click(form, "btnAuthorize");
                    // Clearing closes the dialog with OK even after the invalid address was
                    // refused.
                    Click(form, "btnClearCredentials");
                    result = form.DialogResult;
                });
                On<SettingsForm>(form => { Click(form, "btnEmailSettings"); Click(form, "btnCancel"); });
                // Opened directly, without a main form, so only the dialogs are in play.
                new SettingsForm().ShowDialog();

                Assert.Equal(new[] { "エラー: 有効なメールアドレスを入力してください。", "成功: 認証データとメールアドレスをクリアしました。" }, Boxes);
                Assert.Equal(DialogResult.OK, result);
                Assert.Null(SettingsHelper.GetNotificationEmail());
                Assert.Empty(Directory.GetFiles(ConfigFolder, "*TokenResponse*"));
            });
        }
    }
}
