/*
 * Tests the main form's watch-and-shutdown cycle. The start button arms a watcher on the download
 * folder, and a finished download schedules a shutdown. A cancel, a second schedule, a timeout or
 * exit aborts it. Downloads are simulated as .crdownload files renamed to their final names.
 * Shutdown commands are checked from the shutdown log as argument strings such as "/s /t 30". The
 * remaining tests cover the tray, help and update menus.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace ShutdownBuddy.Tests
{
    public class MainFormTests : UiTest
    {
        [Fact]
        public void StartShowsMainWindowAndTrayThenExitEndsTheProgram()
        {
            SettingsHelper.SetAutoShutdownEnabled(true);
            OnUiThread(() =>
            {
                string title = null, menu = null, trayMenu = null;
                bool checkboxMirrorsSetting = false, iconsLoaded = false;
                // Program.Main blocks in Application.Run, so the form is inspected from the answer
                // timer. It is then ended through the tray's second item, 終了, which lets the entry
                // point return.
                On<MainForm>(main =>
                {
                    title = main.Text;
                    menu = string.Join("/", main.MainMenuStrip.Items.Cast<ToolStripItem>().Select(item => item.Text));
                    trayMenu = string.Join("/", main.TrayIcon.ContextMenuStrip.Items.Cast<ToolStripItem>().Select(item => item.Text));
                    CheckBox checkbox = Get<CheckBox>(main, "chkAutoShutdown");
                    // The main window only mirrors the setting: checked as stored, but disabled.
                    checkboxMirrorsSetting = checkbox.Checked && !checkbox.Enabled;
                    iconsLoaded = main.Icon != null && main.TrayIcon.Icon != null && main.TrayIcon.Visible;
                    main.TrayIcon.ContextMenuStrip.Items[1].PerformClick();
                });
                typeof(MainForm).Assembly.EntryPoint.Invoke(null, null);

                Assert.Equal("メインメニュー", title);
                Assert.Equal("ヘルプ/設定/アップデート確認", menu);
                Assert.Equal("設定/終了", trayMenu);
                Assert.True(checkboxMirrorsSetting);
                Assert.True(iconsLoaded);
            });
        }

        [Fact]
        public void StartButtonWatchesTheFolderWithSixtySecondTimeout()
        {
            OnUiThread(() =>
            {
                MainForm main = Arm();

                Assert.Equal(DownloadFolder, Get<FileSystemWatcher>(main, "watcher").Path);
                // 60000 ms is the window in which a download must begin.
                Assert.Equal(60000, Get<Timer>(main, "downloadTimeoutTimer").Interval);
                Assert.StartsWith("シャットダウン監視を開始しました。", main.TrayIcon.BalloonTipText);
            });
        }

        [Fact]
        public void TwoDownloadsStartedTogetherScheduleOneShutdownWhenBothFinish()
        {
            OnUiThread(() =>
            {
                MainForm main = Arm();
                // b.zip is left mid-download, and notes.txt is a file no browser wrote. Neither
                // may bring a shutdown while b.zip is unfinished.
                File.WriteAllText(Path.Combine(DownloadFolder, "b.zip.crdownload"), "data");
                Download("a.zip");
                File.WriteAllText(Path.Combine(DownloadFolder, "notes.txt"), "saved by another program");
                Assert.False(PumpUntil(() => CountdownShown(main), 2));
                Download("b.zip");

                Assert.True(PumpUntil(() => CountdownShown(main)));
                // A single scheduling covers both downloads, using the configured 30 seconds.
                Assert.Equal(new[] { "/s /t 30" }, ShutdownCalls());
            });
        }

        [Fact]
        public void CountdownTicksDownAndShutsDownAtZero()
        {
            OnUiThread(() =>
            {
                // A 2-second delay keeps the test short. The label counts 2, then 1, and at zero a
                // call with /t 0 follows the scheduled one.
                MainForm main = Arm(2);
                Download("a.zip");

                Assert.True(PumpUntil(() => CountdownShown(main)));
                Assert.Equal("シャットダウンまで: 2秒", Get<Label>(main, "lblCountdown").Text);
                Assert.True(PumpUntil(() => Get<Label>(main, "lblCountdown").Text == "シャットダウンまで: 1秒", 3));
                Assert.True(PumpUntil(() => ShutdownCalls().Count == 2, 5));
                Assert.Equal(new[] { "/s /t 2", "/s /t 0" }, ShutdownCalls());
            });
        }

        [Fact]
        public void SecondScheduleWhilePendingCancelsTheFirst()
        {
            OnUiThread(() =>
            {
                MainForm main = Arm();
                Download("a.zip");
                Assert.True(PumpUntil(() => CountdownShown(main)));
                // A second finished download while a shutdown is pending aborts it with /a instead
                // of scheduling another.
                Download("b.zip");

                Assert.True(PumpUntil(() => !CountdownShown(main)));
                Assert.True(PumpUntil(() => ShutdownCalls().Count == 2));
                Assert.Equal(new[] { "/s /t 30", "/a" }, ShutdownCalls());
            });
        }

        [Fact]
        public void CancelAbortsShutdownAndStopsFurtherScheduling()
        {
            OnUiThread(() =>
            {
                MainForm main = Arm();
                Download("a.zip", "b.zip");
                Assert.True(PumpUntil(() => CountdownShown(main)));
                // After the cancel, the countdown hides at once and a later download no longer
                // schedules anything.
                Click(main, "btnCancelShutdown");
                Assert.False(CountdownShown(main));
                Download("c.zip");

                Assert.False(PumpUntil(() => CountdownShown(main), 2));
                Assert.True(PumpUntil(() => ShutdownCalls().Count == 2));
                Assert.Equal(new[] { "/s /t 30", "/a" }, ShutdownCalls());
            });
        }

        [Fact]
        public void TimeoutWaitsWhileATemporaryFileRemainsAndCancelsWhenNone()
        {
            OnUiThread(() =>
            {
                File.WriteAllText(Path.Combine(DownloadFolder, "started-before.part"), "data");
                MainForm main = Arm();
                // The interval is shortened so the timeout fires within the one-second pump. The
                // .part file made before arming still counts as a download in progress, so the
                // timer stays and nothing is called.
                Get<Timer>(main, "downloadTimeoutTimer").Interval = 100;
                PumpUntil(() => false, 1);
                Assert.NotNull(Get<Timer>(main, "downloadTimeoutTimer"));
                Assert.Empty(ShutdownCalls());

                // With no temporary file left, the next tick clears the timer, tells the user and
                // aborts with /a. Watching has stopped, so a.zip then changes nothing.
                File.Delete(Path.Combine(DownloadFolder, "started-before.part"));
                Assert.True(PumpUntil(() => Get<Timer>(main, "downloadTimeoutTimer") == null));
                Assert.Equal("ダウンロードが開始されなかったため、シャットダウンがキャンセルされました。", main.TrayIcon.BalloonTipText);
                Assert.True(PumpUntil(() => ShutdownCalls().Count == 1));
                Assert.Equal("/a", ShutdownCalls()[0]);

                Download("a.zip");
                Assert.False(PumpUntil(() => CountdownShown(main), 2));
                Assert.Equal(new[] { "/a" }, ShutdownCalls());
            });
        }

        [Fact]
        public void ClosingHidesToTrayAndDoubleClickShowsAgainThenExitCancels()
        {
            OnUiThread(() =>
            {
                MainForm main = Arm();
                Download("a.zip");
                Assert.True(PumpUntil(() => CountdownShown(main)));

                main.Close();
                Assert.False(main.Visible);
                Assert.False(main.IsDisposed);
                // OnDoubleClick is protected, so the tray double-click is raised through
                // reflection.
                typeof(NotifyIcon).GetMethod("OnDoubleClick", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                    .Invoke(main.TrayIcon, new object[] { System.EventArgs.Empty });
                Assert.True(main.Visible);

                Download("b.zip");
                Assert.True(PumpUntil(() => CountdownShown(main)));
                // Exit from the tray hides the icon and aborts the pending shutdown, giving the
                // last /a.
                main.TrayIcon.ContextMenuStrip.Items[1].PerformClick();
                Assert.False(main.TrayIcon.Visible);
                Assert.True(PumpUntil(() => ShutdownCalls().Count == 4));
                Assert.Equal(new[] { "/s /t 30", "/a", "/s /t 30", "/a" }, ShutdownCalls());
            });
        }

        [Fact]
        public void HelpMenuShowsFaqAndVersion()
        {
            OnUiThread(() =>
            {
                MainForm main = ShowMainForm();
                Get<ToolStripMenuItem>(main, "faqMenuItem").PerformClick();
                Get<ToolStripMenuItem>(main, "versionMenuItem").PerformClick();

                // Boxes holds the caption and text of each message box, so both messages are
                // checked by how they start.
                Assert.Equal(2, Boxes.Count);
                Assert.StartsWith("FAQ: Q1. ShutdownBuddyが動作しません。", Boxes[0]);
                Assert.StartsWith("バージョン情報: アプリケーションバージョン: 1.0.0", Boxes[1]);
            });
        }

        [Fact]
        public void UpdateMenuOpensUpdateFormAndCloseButtonClosesIt()
        {
            OnUiThread(() =>
            {
                MainForm main = ShowMainForm();
                string link = null;
                // The link text is read while the modal form is open, and btnClose then ends it.
                On<UpdateForm>(form =>
                {
                    link = Get<LinkLabel>(form, "linkLabelUpdate").Text;
                    Click(form, "btnClose");
                });
                Get<ToolStripMenuItem>(main, "updateMenuItem").PerformClick();

                Assert.Equal("アップデートはこちら", link);
                Assert.Empty(Application.OpenForms.OfType<UpdateForm>());
            });
        }
    }
}
