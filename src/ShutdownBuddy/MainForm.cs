/*
 * Runs the main window and tray icon of a download watcher. Once armed, it counts temporary
 * download files that appear in the configured folder, and it treats a rename or an unlocked write
 * of a non-temporary file as a finished download. The start button resets all state and creates a
 * FileSystemWatcher and a 60-second timeout timer. Watcher events raise and lower a shared
 * counter; when the counter falls to zero, the finished names are mailed through the Gmail API and
 * an OS shutdown is scheduled with an on-screen countdown. The timeout, cancel, exit and close
 * paths run shutdown /a and reset the UI and flags.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Management.Automation;
using System.Net.Http;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using NLog;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Gmail.v1;
using Google.Apis.Services;
using Newtonsoft.Json.Linq;
using Google.Apis.Http;
using Google.Apis.Requests;
using Message = Google.Apis.Gmail.v1.Data.Message;

namespace ShutdownBuddy
{
    /// <summary>
    /// Holds all monitoring state in instance fields shared between the UI thread, the watcher's
    /// thread-pool callbacks and the timers. Counters and sets touched by watcher events are
    /// changed with Interlocked or under a lock, and UI changes are marshalled with Invoke.
    /// </summary>
    public class MainForm : Form
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Ticks once a second on the UI thread while a shutdown countdown is shown; each tick
        /// lowers countdownSeconds, and the tick that finds zero forces an immediate shutdown.
        /// </summary>
        private System.Windows.Forms.Timer countdownTimer;
        /// <summary>
        /// Created only when monitoring starts and the download folder exists; while it is null,
        /// StartFileWatcher and StopFileWatcher do nothing.
        /// </summary>
        private FileSystemWatcher watcher;
        /// <summary>
        /// Fires every 60 seconds during monitoring to check whether any download is still present;
        /// it is set to null after being disposed.
        /// </summary>
        private System.Windows.Forms.Timer downloadTimeoutTimer;
        /// <summary>
        /// Stays null until both the client-secret fetch and the user authorisation succeed;
        /// completion handling retries OAuth once when it finds null and skips the mail if it is
        /// still null.
        /// </summary>
        private UserCredential credential;
        private CheckBox chkAutoShutdown;
        private Button btnShutdown;
        private Label lblCountdown;
        private Button btnCancelShutdown;
        private NotifyIcon notifyIcon;
        private ContextMenuStrip contextMenuStrip;
        private ToolStripMenuItem contextSettingsMenuItem;
        private MenuStrip menuStrip1;
        private ToolStripMenuItem helpMenuItem;
        private ToolStripMenuItem settingsMenuItem;
        private ToolStripMenuItem updateMenuItem;
        private ToolStripMenuItem guideMenuItem;
        private ToolStripMenuItem faqMenuItem;
        private ToolStripMenuItem versionMenuItem;

        /// <summary>
        /// Overwritten by StartCountdown with the scheduled delay and lowered by each countdown
        /// tick.
        /// </summary>
        private int countdownSeconds = 60; // 初期値は60秒
        /// <summary>
        /// True from a successful shutdown /s call until the next CancelShutdown; a scheduling
        /// attempt made while it is true cancels the pending shutdown instead of adding another.
        /// </summary>
        private bool isShutdownScheduled = false;
        /// <summary>
        /// Set when monitoring starts; the timeout tick disposes its own timer when it finds this
        /// false.
        /// </summary>
        private bool isShutdownTriggered = false; // シャットダウントリガーの状態管理
        /// <summary>
        /// Set by the start button and cleared by the cancel button; completion handling schedules
        /// a shutdown only while it is true.
        /// </summary>
        private bool isShutdownEnabled = false; // シャットダウン有効化の状態管理
        /// <summary>
        /// Holds bare file names, not paths, so a name reported by both a rename and a change event
        /// is counted once per batch; cleared when a batch reaches zero and on cancel.
        /// </summary>
        private List<string> downloadedFiles = new List<string>();     // ダウンロードされたファイルを記録するリスト
        private bool isEmailSent = false; // メール送信済みフラグ
        private DateTime lastNotificationTime = DateTime.MinValue; // 前回通知時刻
        /// <summary>
        /// Raised by Created events for temporary files and lowered once per distinct finished name
        /// with Interlocked, because FileSystemWatcher raises events on thread-pool threads.
        /// </summary>
        private int activeDownloads = 0;                               // 現在ダウンロード中のファイル数
        /// <summary>
        /// Case-insensitive full paths ensure that a temporary file raising Created more than once
        /// adds only one to activeDownloads; cleared when monitoring is restarted.
        /// </summary>
        private HashSet<string> processedFiles = new HashSet<string>(StringComparer.OrdinalIgnoreCase); // 処理済みの一時ファイルを保持するセット
        private System.ComponentModel.IContainer components = null;

        public MainForm()
        {
            // InitializeComponent must run first because it creates notifyIcon, which
            // InitializeCustomComponents then configures.
            InitializeComponent();
            InitializeCustomComponents(); // カスタムUIコンポーネントの初期化
            // If the process is not elevated, this launches an elevated copy and ends the current
            // one; if elevation is refused, construction continues unelevated.
            EnsureRunningAsAdministrator(); // 管理者権限の確認

            // トレイアイコンを設定
            this.Icon = new Icon(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "icon-b.ico"));

            // チェックボックスの状態変更を防止

            chkAutoShutdown.Enabled = false; // 常に無効化

            // The disabled checkbox only mirrors the saved setting; the real gate is the
            // SettingsHelper check in btnShutdown_Click.
            chkAutoShutdown.Checked = SettingsHelper.IsAutoShutdownEnabled(); // 保存された値を反映

            // OAuth is left to the Load event so the constructor stays synchronous while
            // InitializeOAuthAsync awaits network calls.
            this.Load += MainForm_Load;
        }

        /// <summary>
        /// Checks the current Windows identity for the Administrator role; the relaunch uses the
        /// shell's runas verb, which raises the elevation prompt.
        /// </summary>
        public void EnsureRunningAsAdministrator()
        {
            WindowsIdentity identity = WindowsIdentity.GetCurrent();
            WindowsPrincipal principal = new WindowsPrincipal(identity);
            bool isAdmin = principal.IsInRole(WindowsBuiltInRole.Administrator);

            if (!isAdmin)
            {
                // 管理者権限で再起動
                ProcessStartInfo startInfo = new ProcessStartInfo
                {
                    UseShellExecute = true,
                    FileName = Application.ExecutablePath,
                    Verb = "runas"
                };

                // A refused elevation prompt makes Process.Start throw, so the error box is shown
                // and this instance is not exited.
                try
                {
                    Process.Start(startInfo);
                    Environment.Exit(0);
                }
                catch (Exception ex)
                {
                    MessageBox.Show("管理者権限で実行する必要があります。\n" + ex.Message, "エラー", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        /// <summary>
        /// Builds what the designer does not: the one-second countdown timer and the tray icon's
        /// Settings and Exit menu.
        /// </summary>
        private void InitializeCustomComponents()
        {
            // カウントダウンタイマーの初期化
            countdownTimer = new System.Windows.Forms.Timer();
            countdownTimer.Interval = 1000;
            countdownTimer.Tick += CountdownTimer_Tick;

            notifyIcon.Visible = true;
            
            // トレイアイコンを初期化時にアイコンで表示
            this.Icon = new Icon(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "icon-b.ico"));
            // The tray menu is built here in code; the designer's contextMenuStrip is never
            // assigned to the icon.
            notifyIcon.ContextMenuStrip = new ContextMenuStrip();
            notifyIcon.ContextMenuStrip.Items.Clear(); // 重複防止
            ToolStripMenuItem settingsToolStripMenuItem = new ToolStripMenuItem("設定");
            // This handler subscribes to SettingsChanged, so settings saved from the tray menu
            // refresh the checkbox and OAuth state.
            settingsToolStripMenuItem.Click += TraySettingsMenuItem_Click;
            notifyIcon.ContextMenuStrip.Items.Add(settingsToolStripMenuItem);
            ToolStripMenuItem exitToolStripMenuItem = new ToolStripMenuItem("終了");
            exitToolStripMenuItem.Click += ExitMenuItem_Click;
            notifyIcon.ContextMenuStrip.Items.Add(exitToolStripMenuItem);

            this.WindowState = FormWindowState.Normal;
            this.ShowInTaskbar = true;

            // 通知アイコンのクリックイベントをマッピング
            notifyIcon.DoubleClick += NotifyIcon_DoubleClick;
        }

        /// <summary>
        /// Runs once when the form loads; when settings say OAuth is not needed, it is skipped and
        /// credential stays null.
        /// </summary>
        private async void MainForm_Load(object sender, EventArgs e)
        {
            if (SettingsHelper.IsOAuthRequired())
            {
                await InitializeOAuthAsync();
            }
        }

        /// <summary>
        /// Fetches the client secrets first, then exchanges them for a user credential. Any failure
        /// in either step is logged and shown in a message box. Because credential is assigned only
        /// when both steps succeed, a failure keeps any earlier value.
        /// </summary>
        public async Task InitializeOAuthAsync()
        {
            try
            {
                ClientSecrets clientSecrets = await GetClientSecretsAsync();
                credential = await SettingsHelper.GetUserCredentialAsync(clientSecrets);
                logger.Info("OAuth認証が正常に初期化されました。");
            }
            catch (Exception ex)
            {
                logger.Error(ex, "OAuth認証の初期化中にエラーが発生しました。");
                MessageBox.Show("OAuth認証の初期化に失敗しました。", "エラー", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        /// <summary>
        /// UseShellExecute must be true on .NET 8 for a URL to open in the default browser; without
        /// it, Process.Start tries to run the URL as an executable.
        /// </summary>
        private void guideMenuItem_Click(object sender, EventArgs e)
        {
            string url = "https://app-guide.example/tools/shutdownbuddy-guide/#guide";
            ProcessStartInfo psi = new ProcessStartInfo
            {
                FileName = url,
                UseShellExecute = true
            };
            Process.Start(psi);
        }

        /// <summary>
        /// Shows fixed FAQ text in a message box without any network access.
        /// </summary>
        private void faqMenuItem_Click(object sender, EventArgs e)
        {
            string faqContent = 
@"Q1. ShutdownBuddyが動作しません。どうすればいいですか？
A1. 設定メニューでシャットダウン通知が有効になっているか確認してください。また、監視するフォルダの設定が正しく行われているかも確認しましょう。

Q2. メール通知が届きません。原因は何ですか？
A2. メールアドレスの入力ミスやGoogleアカウントの認証が正しく行われていない可能性があります。もう一度設定画面を開き、認証をやり直してください。

Q3. どのようにして最新バージョンを確認できますか？
A3. メインメニューの「アップデート確認」から、最新バージョンの確認とアップデートが可能です。定期的にこの機能を使用して最新機能をお楽しみください。";

            MessageBox.Show(faqContent, "FAQ", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// Shows fixed version and library licence text.
        /// </summary>
        private void versionMenuItem_Click(object sender, EventArgs e)
        {
            string versionContent = 
@"アプリケーションバージョン: 1.0.0
Copyright © 2024 Ralterel
使用ライブラリ:
- Newtonsoft.Json
  ライセンス: MIT License
  概要: JSONのシリアライズおよびデシリアライズを簡単に行うためのライブラリ。

- Google.Apis.Gmail.v1
  ライセンス: Apache License 2.0
  概要: Google Gmail APIを利用するためのライブラリ。

- NLog
  ライセンス: BSD License
  概要: .NETアプリケーション向けのログ管理ライブラリ。

- System.Management.Automation
  ライセンス: Microsoft Public License
  概要: PowerShellの自動化機能を利用するためのライブラリ。";

            MessageBox.Show(versionContent, "バージョン情報", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
        /// <summary>
        /// Opens settings modally without subscribing to SettingsChanged, so unlike the tray entry
        /// it does not refresh the checkbox or OAuth afterwards.
        /// </summary>
        private void settingsMenuItem_Click(object sender, EventArgs e)
        {
            SettingsForm settingsForm = new SettingsForm();
            settingsForm.ShowDialog();
        }

        /// <summary>
        /// Opens the update dialog modally; this handler returns only after the dialog closes.
        /// </summary>
        private void updateMenuItem_Click(object sender, EventArgs e)
        {
            UpdateForm updateForm = new UpdateForm();
            updateForm.ShowDialog();
        }

        /// <summary>
        /// Opens the guide section of the help page in the default browser, the same page as the
        /// Help menu's guide item.
        /// </summary>
        private void OpenGuideLink()
        {
            string url = "https://app-guide.example/tools/shutdownbuddy-guide/#guide";
            ProcessStartInfo psi = new ProcessStartInfo
            {
                FileName = url,
                UseShellExecute = true
            };
            Process.Start(psi);
        }

        /// <summary>
        /// Opens the FAQ section of the help page in the default browser.
        /// </summary>
        private void OpenFaqLink()
        {
            string url = "https://app-guide.example/tools/shutdownbuddy-guide/#faq";
            ProcessStartInfo psi = new ProcessStartInfo
            {
                FileName = url,
                UseShellExecute = true
            };
            Process.Start(psi);
        }

        /// <summary>
        /// Shows a shorter fixed version text than the Help menu's version item.
        /// </summary>
        private void ShowVersionInfo()
        {
            string versionInfo = 
@"アプリケーションバージョン: 1.0.0
Copyright © 2024 Your Company
ライブラリ: Newtonsoft.Json
ライセンス: MIT License";
            MessageBox.Show(versionInfo, "バージョン情報", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// Opens the same modal settings dialog as settingsMenuItem_Click, also with no
        /// SettingsChanged subscription.
        /// </summary>
        private void OpenSettingsForm()
        {
            SettingsForm settingsForm = new SettingsForm();
            settingsForm.ShowDialog();
        }

        /// <summary>
        /// Only shows the update page address in a message box; no version is fetched or compared.
        /// </summary>
        private void CheckForUpdates()
        {
            MessageBox.Show("最新バージョンを確認するには以下のリンクをクリックしてください。\nhttps://app-guide.example/tools/shutdownbuddy-guide/#update", "アップデート確認", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        private void TraySettingsMenuItem_Click(object sender, EventArgs e)
        {
            SettingsForm settingsForm = new SettingsForm();
            settingsForm.SettingsChanged += SettingsForm_SettingsChanged;
            settingsForm.ShowDialog();
        }

        /// <summary>
        /// Raised by SettingsForm; rereads the auto-shutdown flag and, if OAuth is required, starts
        /// authorisation again.
        /// </summary>
        private void SettingsForm_SettingsChanged(object sender, EventArgs e)
        {
            logger.Info("設定が変更されました。");

            // 自動シャットダウンの設定を確認
            chkAutoShutdown.Checked = SettingsHelper.IsAutoShutdownEnabled();

            // OAuth認証が必要な場合は再初期化
            if (SettingsHelper.IsOAuthRequired())
            {
                // The task is not awaited, so this handler returns while authorisation continues,
                // and credential changes only when it finishes.
                InitializeOAuthAsync();
            }
        }

        /// <summary>
        /// Watches only the top level of the configured folder. FileName in the notify filter
        /// produces Created and Renamed events, while Size and LastWrite produce Changed events
        /// during writing.
        /// </summary>
        private void InitializeFileWatcher()
        {
            string downloadPath = SettingsHelper.GetDownloadFolderPath();

            // With a missing or nonexistent path no watcher is created, so no download can be
            // counted and only the timeout timer can end monitoring.
            if (string.IsNullOrEmpty(downloadPath) || !Directory.Exists(downloadPath))
            {
                MessageBox.Show("ダウンロードフォルダのパスが正しく設定されていません。", "エラー", MessageBoxButtons.OK, MessageBoxIcon.Error);
                logger.Error("ダウンロードフォルダのパスが正しく設定されていません。");
                return;
            }

            watcher?.Dispose();
            watcher = new FileSystemWatcher
            {
                Path = downloadPath,
                Filter = "*.*",
                NotifyFilter = NotifyFilters.FileName | NotifyFilters.Size | NotifyFilters.LastWrite,
                IncludeSubdirectories = false
            };
            watcher.Created += OnFileCreated;    // ファイル作成検知
            watcher.Renamed += OnFileRenamed;    // リネーム検知（ダウンロード完了時）
            watcher.Changed += OnFileChanged;    // ファイル変更検知（ダウンロード進行中）
            watcher.EnableRaisingEvents = true;
            logger.Info($"FileSystemWatcher がパス '{downloadPath}' を監視開始しました。");
        }

        /// <summary>
        /// Resumes events on an existing watcher; does nothing before InitializeFileWatcher has
        /// succeeded.
        /// </summary>
        private void StartFileWatcher()
        {
            if (watcher != null)
            {
                watcher.EnableRaisingEvents = true;
                logger.Info("FileSystemWatcher を再開しました。");
            }
        }

        private void StopFileWatcher()
        {
            if (watcher != null)
            {
                watcher.EnableRaisingEvents = false;
                logger.Info("FileSystemWatcher を停止しました。");
            }
        }

        /// <summary>
        /// Compares the lower-cased extension, so "a.CRDOWNLOAD" counts as temporary; a name
        /// without an extension yields an empty string and is not temporary.
        /// </summary>
        private bool IsTemporaryFile(string filePath)
        {
            string ext = Path.GetExtension(filePath).ToLower();
            return ext == ".tmp" || ext == ".crdownload" || ext == ".part" || ext == ".download";
        }

        /// <summary>
        /// A new temporary file marks a download start: it is added once to processedFiles, raises
        /// activeDownloads and restarts the 60-second timeout. Other files are only logged.
        /// </summary>
        private void OnFileCreated(object sender, FileSystemEventArgs e)
        {
            if (IsTemporaryFile(e.FullPath))
            {
                // The lock is needed because watcher callbacks can run on several thread-pool
                // threads at once and HashSet is not thread-safe.
                lock (processedFiles)
                {
                    if (processedFiles.Contains(e.FullPath))
                    {
                        logger.Info($"既に処理済みの一時ファイルを再度検知しました: {e.FullPath}");
                        return;
                    }
                    processedFiles.Add(e.FullPath);
                }
                logger.Info($"一時ファイルを検知しました（ダウンロード開始）: {e.FullPath}");
                Interlocked.Increment(ref activeDownloads);
                logger.Info($"現在のダウンロード中ファイル数: {activeDownloads}");
                ResetDownloadTimeoutTimer(); // ダウンロードが開始されたのでタイマーをリセット
            }
            else
            {
                logger.Info($"ファイルが作成されました: {e.FullPath}");
            }
        }

        /// <summary>
        /// A rename whose new path has no temporary extension is treated as a completion, which
        /// covers a temporary file renamed to its final name; renames to a temporary name are
        /// ignored.
        /// </summary>
        private async void OnFileRenamed(object sender, RenamedEventArgs e)
        {
            if (IsTemporaryFile(e.FullPath))
            {
                logger.Info($"一時ファイルを無視します: {e.FullPath}");
                return;
            }
            logger.Info($"ファイルがリネームされました（ダウンロード完了）: {e.FullPath}");
            await HandleDownloadCompletionAsync(e.FullPath);
        }

        /// <summary>
        /// Covers a finished file that was still locked at its rename; only a non-temporary file
        /// whose temporary name was counted at its start and that passes IsDownloadComplete goes on
        /// to completion handling, so other files saved into the folder lower no counter.
        /// </summary>
        private async void OnFileChanged(object sender, FileSystemEventArgs e)
        {
            if (IsTemporaryFile(e.FullPath))
            {
                return;
            }
            bool started;
            lock (processedFiles)
            {
                started = processedFiles.Any(tempPath => string.Equals(Path.ChangeExtension(tempPath, null), e.FullPath, StringComparison.OrdinalIgnoreCase));
            }
            if (started && IsDownloadComplete(e.FullPath))
            {
                await HandleDownloadCompletionAsync(e.FullPath);
            }
        }

        /// <summary>
        /// Called from rename and change events on watcher threads. Each distinct finished name
        /// lowers activeDownloads once. Only the call that brings the counter to exactly zero sends
        /// the mail, schedules the shutdown and starts a new batch.
        /// </summary>
        private async Task HandleDownloadCompletionAsync(string filePath)
        {
            try
            {
                // Rename events reach this without a prior lock check, so it is tested here; a
                // file that is empty or still locked only logs and leaves the counter alone.
                if (IsDownloadComplete(filePath))
                {
                    string fileName = Path.GetFileName(filePath);
                    lock (downloadedFiles)
                    {
                        // Rename and change events often report the same finished file; this name
                        // check makes the second report return before the counter is lowered.
                        if (downloadedFiles.Contains(fileName))
                        {
                            logger.Info($"既に処理済みのファイルを再度処理します: {fileName}");
                            return;
                        }
                        else
                        {
                            downloadedFiles.Add(fileName);
                            logger.Info($"downloadedFiles に追加しました。現在の数: {downloadedFiles.Count}");
                        }
                    }

                    // ダウンロード完了後、activeDownloads を減算
                    int currentDownloads = Interlocked.Decrement(ref activeDownloads);
                    logger.Info($"ダウンロード完了。現在のダウンロード中ファイル数: {currentDownloads}");

                    // A completion with no matching start, such as a file renamed by the user, can
                    // take the counter to -1. This call's decrement is undone, which puts the field
                    // back to 0 without losing a concurrent increment, but this call's local value
                    // is still -1, so no batch runs for it.
                    if (currentDownloads < 0)
                    {
                        logger.Warn("activeDownloads が負の値になりました。0にリセットします。");
                        Interlocked.Increment(ref activeDownloads);
                    }

                    // Example: two temporary files are created, giving a counter of 2. The first
                    // completion lowers it to 1 and stops here; the second lowers it to 0, and
                    // both names go into one mail.
                    if (currentDownloads == 0)
                    {
                        string emailTo = SettingsHelper.GetNotificationEmail();
                        if (!string.IsNullOrEmpty(emailTo))
                        {
                            // OAuth認証が未初期化の場合は再初期化
                            if (credential == null)
                            {
                                await InitializeOAuthAsync();
                            }

                            if (credential == null)
                            {
                                logger.Warn("OAuth認証情報が初期化されていません。メール通知をスキップします。");
                            }
                            else
                            {
                                // isEmailSent prevents a second mail for the same batch; a copy of
                                // the list is passed because the list is cleared after this block.
                                if (!isEmailSent && downloadedFiles.Count > 0)
                                {
                                    List<string> fileNames;
                                    lock (downloadedFiles)
                                    {
                                        fileNames = new List<string>(downloadedFiles);
                                    }
                                    await SendEmailNotificationAsync(credential, fileNames);
                                    // Set even when sending failed, since
                                    // SendEmailNotificationAsync reports its errors itself and
                                    // does not throw.
                                    isEmailSent = true;
                                }
                            }
                        }

                        if (isShutdownEnabled)
                        {
                            logger.Info("すべてのダウンロードが完了しました。シャットダウンをスケジュールします。");
                            // The delay in seconds comes from settings and is used both for
                            // shutdown /t and for the on-screen countdown.
                            await ScheduleShutdownAsync(SettingsHelper.GetShutdownTimer());
                        }
                        else
                        {
                            logger.Info("シャットダウンが無効のため、シャットダウンは実行されません。");
                        }
                        // Starts a fresh batch whether or not a mail or shutdown happened, so
                        // names from this batch never reappear in the next mail.
                        lock (downloadedFiles)
                        {
                            downloadedFiles.Clear();
                        }
                        isEmailSent = false;
                    }
                }
                else
                {
                    logger.Info($"ファイルがまだダウンロード中です: {filePath}");
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, $"HandleDownloadCompletionAsyncでエラーが発生しました: {ex.Message}");
            }
        }

        /// <summary>
        /// A file counts as finished only when it is non-empty and can be opened with
        /// FileShare.None, which fails while the writer still holds it open.
        /// </summary>
        private bool IsDownloadComplete(string filePath)
        {
            try
            {
                FileInfo fileInfo = new FileInfo(filePath);
                if (fileInfo.Length == 0)
                {
                    logger.Info($"ファイルサイズが0のため、ダウンロード完了とみなしません: {filePath}");
                    return false;
                }
                using (File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.None))
                {
                    return true;
                }
            }
            catch (IOException)
            {
                // FileNotFoundException derives from IOException, so a file that has vanished is
                // also reported here as locked and yields false.
                logger.Info($"ファイルがロックされているため、ダウンロードが完了していません: {filePath}");
                return false;
            }
            catch (Exception ex)
            {
                logger.Error(ex, $"IsDownloadCompleteでエラーが発生しました: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Downloads JSON from the endpoint set in App.config and reads installed.client_id and
        /// installed.client_secret. A missing key throws NullReferenceException and an HTTP error
        /// status throws from GetStringAsync; InitializeOAuthAsync catches both.
        /// </summary>
        private async Task<ClientSecrets> GetClientSecretsAsync()
        {
            string apiUrl = System.Configuration.ConfigurationManager.AppSettings["ClientValuesUrl"]; // App.configでAPIのURLを設定

            using (HttpClient client = new HttpClient())
            {
                string response = await client.GetStringAsync(apiUrl);

                if (string.IsNullOrEmpty(response))
                {
                    throw new Exception("APIから空のレスポンスが返されました。");
                }

                JObject credentialsJson = JObject.Parse(response);

                string clientId = credentialsJson["installed"]["client_id"].ToString();
                string clientSecret = credentialsJson["installed"]["client_secret"].ToString();

                return new ClientSecrets
                {
                    ClientId = clientId,
                    ClientSecret = clientSecret
                };
            }
        }

        /// <summary>
        /// Re-reads the address, builds a minimal plain-text message and sends it as the
        /// authenticated user through the Gmail API. Every failure is shown as a balloon and logged
        /// rather than thrown.
        /// </summary>
        private async Task SendEmailNotificationAsync(UserCredential credential, List<string> fileNames)
        {
            string emailTo = SettingsHelper.GetNotificationEmail();
            if (string.IsNullOrEmpty(emailTo))
            {
                ShowNotification("メールアドレスが設定されていません。", ToolTipIcon.Error);
                logger.Error("メールアドレスが設定されていません。");
                return;
            }

            // Names are joined one per line to form the body.
            string fileList = string.Join(Environment.NewLine, fileNames);
            // 件名をUTF-8でBase64エンコードしてヘッダーに設定して文字化けを防ぐ
            string subject = "=?UTF-8?B?" + Convert.ToBase64String(Encoding.UTF8.GetBytes("ダウンロード完了通知")) + "?=";
            string body = "以下のファイルがダウンロードされました:\n" + fileList;

            try
            {
                var gmailService = new GmailService(new BaseClientService.Initializer()
                {
                    HttpClientInitializer = credential,
                    ApplicationName = SettingsHelper.ApplicationName,
                    BaseUri = System.Configuration.ConfigurationManager.AppSettings["GmailBaseUri"]
                });

                // Raw holds the whole message: header lines separated by CRLF, a blank line, then
                // the body, all encoded as base64url.
                var emailMessage = new Message
                {
                    Raw = Base64UrlEncode($"To: {emailTo}\r\nSubject: {subject}\r\nMIME-Version: 1.0\r\nContent-Type: text/plain; charset=UTF-8\r\n\r\n{body}")
                };

                // "me" names the account the credential belongs to.
                await gmailService.Users.Messages.Send(emailMessage, "me").ExecuteAsync();
                ShowNotification("メール通知が送信されました。", ToolTipIcon.Info);
                logger.Info("メール通知が送信されました。");
            }
            catch (Exception ex)
            {
                ShowNotification($"メール送信に失敗しました: {ex.Message}", ToolTipIcon.Error);
                logger.Error(ex, $"メール送信に失敗しました: {ex.Message}");
            }
        }

        /// <summary>
        /// Gmail's Raw field expects base64url without padding. Standard Base64 is computed first;
        /// then '+' becomes '-', '/' becomes '_' and '=' is dropped. Example: "a" encodes to "YQ=="
        /// and is sent as "YQ".
        /// </summary>
        private string Base64UrlEncode(string input)
        {
            var inputBytes = Encoding.UTF8.GetBytes(input);
            return Convert.ToBase64String(inputBytes)
                         .Replace('+', '-')
                         .Replace('/', '_')
                         .Replace("=", "");
        }

        /// <summary>
        /// Exposes the tray icon to code outside the form.
        /// </summary>
        public NotifyIcon TrayIcon
        {
            get { return this.notifyIcon; }
        }

        /// <summary>
        /// Arms monitoring. It refuses when the saved auto-shutdown setting is off; otherwise it
        /// resets every counter, flag and list, then starts the watcher and the timeout timer.
        /// </summary>
        private async void btnShutdown_Click(object sender, EventArgs e)
        {
            if (!SettingsHelper.IsAutoShutdownEnabled())
            {
                MessageBox.Show("自動シャットダウンが無効です。設定で有効にしてください。", "警告", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                logger.Warn("自動シャットダウンが無効のため、監視を開始できませんでした。");
                return;
            }

            isShutdownEnabled = true;
            isShutdownTriggered = true;
            isShutdownScheduled = false;
            isEmailSent = false;
            // Downloads already running before the click are not counted, because only Created
            // events raise the counter; the timeout tick still sees their temporary files on disk
            // and keeps monitoring alive.
            activeDownloads = 0;
            processedFiles.Clear();
            downloadedFiles.Clear();
            
            InitializeFileWatcher();

            // ダウンロード開始に対するタイムアウトを導入（60秒）
            StartTimeoutForShutdown();

            ShowNotification("シャットダウン監視を開始しました。ダウンロードの開始を待っています。", ToolTipIcon.Info);
            logger.Info("シャットダウン監視を開始しました。");
        }

        /// <summary>
        /// Creates a new 60-second Windows Forms timer each time monitoring is started, disposing the
        /// previous one.
        /// </summary>
        private void StartTimeoutForShutdown()
        {
            downloadTimeoutTimer?.Dispose();
            downloadTimeoutTimer = new System.Windows.Forms.Timer();
            downloadTimeoutTimer.Interval = 60000; // 60秒
            downloadTimeoutTimer.Tick += DownloadTimeoutTimer_Tick;
            downloadTimeoutTimer.Start();
            logger.Info("ダウンロード開始タイムアウトタイマーを開始しました。");
        }

        /// <summary>
        /// Runs on the UI thread, which owns the timer. Stop followed by Start restarts the interval
        /// from now, so the next tick comes a full 60 seconds after the latest download start.
        /// </summary>
        private void ResetDownloadTimeoutTimer()
        {
            if (InvokeRequired)
            {
                Invoke(new Action(ResetDownloadTimeoutTimer));
                return;
            }
            if (downloadTimeoutTimer != null)
            {
                downloadTimeoutTimer.Stop();
                downloadTimeoutTimer.Start();
                logger.Info("ダウンロードタイムアウトタイマーをリセットしました。");
            }
        }

        /// <summary>
        /// Every 60 seconds, ends monitoring if no download is counted and no temporary file
        /// remains in the folder; otherwise it restarts the interval.
        /// </summary>
        private async void DownloadTimeoutTimer_Tick(object sender, EventArgs e)
        {
            // 監視終了後はタイマーを停止して以降の動作をスキップする
            if (!isShutdownTriggered)
            {
                downloadTimeoutTimer.Stop();
                if (downloadTimeoutTimer != null)
                {
                    downloadTimeoutTimer.Dispose();
                    downloadTimeoutTimer = null;
                }
                return;
            }
            
            try
            {
                // Checks the folder on disk as well as the counter, so a download that began
                // before monitoring started still keeps monitoring alive; a folder that is unset or
                // missing holds none, so monitoring ends.
                bool anyTempFiles = Directory.Exists(SettingsHelper.GetDownloadFolderPath()) && (
                        Directory.GetFiles(SettingsHelper.GetDownloadFolderPath(), "*.tmp").Any() ||
                        Directory.GetFiles(SettingsHelper.GetDownloadFolderPath(), "*.crdownload").Any() ||
                        Directory.GetFiles(SettingsHelper.GetDownloadFolderPath(), "*.part").Any() ||
                        Directory.GetFiles(SettingsHelper.GetDownloadFolderPath(), "*.download").Any());

                if (activeDownloads == 0 && !anyTempFiles)
                {
                    // Runs shutdown /a and resets the UI and batch state, whether or not a
                    // shutdown is pending.
                    CancelShutdown();
                    isShutdownEnabled = false;
                    StopFileWatcher();
                    downloadTimeoutTimer.Stop();
                    if (downloadTimeoutTimer != null)
                    {
                        downloadTimeoutTimer.Dispose();
                        downloadTimeoutTimer = null;
                    }
                    ShowNotification("ダウンロードが開始されなかったため、シャットダウンがキャンセルされました。", ToolTipIcon.Warning);
                    logger.Warn("ダウンロードが開始されなかったため、シャットダウンがキャンセルされました。");
                }
                else
                {
                    logger.Info("ダウンロードが進行中のため、タイマーをリセットします。");
                    downloadTimeoutTimer.Stop();
                    downloadTimeoutTimer.Start();
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, $"DownloadTimeoutTimer_Tickでエラーが発生しました: {ex.Message}");
                ShowNotification($"エラーが発生しました: {ex.Message}", ToolTipIcon.Error);
            }
        }

        /// <summary>
        /// Runs shutdown /s /t seconds through PowerShell on a pool thread, then shows the
        /// countdown. If a shutdown is already pending, this call cancels it instead of scheduling
        /// another.
        /// </summary>
        private async Task ScheduleShutdownAsync(int seconds)
        {
            if (isShutdownScheduled)
            {
                logger.Info("既にシャットダウンがスケジュールされているため、キャンセルを呼び出します。");
                CancelShutdown();
                return;
            }

            try
            {
                using (PowerShell powerShell = PowerShell.Create())
                {
                    powerShell.AddScript($"shutdown /s /t {seconds}");
                    // Invoke blocks, so it runs on a pool thread to keep the caller responsive.
                    await Task.Run(() => powerShell.Invoke());
                }

                isShutdownScheduled = true;
                logger.Info($"シャットダウンを {seconds} 秒後にスケジュールしました。");
                // Callers are usually watcher callbacks on pool threads, so the label, button and
                // countdown timer are updated through Invoke.
                if (InvokeRequired)
                {
                    Invoke(new Action(() =>
                    {
                        StartCountdown(seconds);
                        ShowNotification($"シャットダウンまで {seconds} 秒", ToolTipIcon.Info);
                        btnCancelShutdown.Visible = true;
                    }));
                }
                else
                {
                    StartCountdown(seconds);
                    ShowNotification($"シャットダウンまで {seconds} 秒", ToolTipIcon.Info);
                    btnCancelShutdown.Visible = true;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"シャットダウンのスケジュールに失敗しました: {ex.Message}", "エラー", MessageBoxButtons.OK, MessageBoxIcon.Error);
                logger.Error(ex, $"シャットダウンのスケジュールに失敗しました: {ex.Message}");
            }
        }

        /// <summary>
        /// Marshals itself to the UI thread, then runs shutdown /a without a window. The finally
        /// block always hides the countdown and clears the scheduled flag, the mail flag and the
        /// batch list, even when the command could not start.
        /// </summary>
        private void CancelShutdown()
        {
            if (InvokeRequired)
            {
                Invoke(new Action(CancelShutdown));
                return;
            }
            logger.Info("シャットダウンキャンセルが呼び出されました。");
            try
            {
                // shutdown /a aborts a pending OS shutdown. isShutdownEnabled is left as it is, so
                // later completions can still schedule a new one.
                ProcessStartInfo psi = new ProcessStartInfo("shutdown", "/a")
                {
                    CreateNoWindow = true,
                    UseShellExecute = false
                };
                Process.Start(psi);
                logger.Info("シャットダウンをキャンセルしました。");
            }
            catch (Exception ex)
            {
                MessageBox.Show("シャットダウンのキャンセルに失敗しました: " + ex.Message, "エラー", MessageBoxButtons.OK, MessageBoxIcon.Error);
                logger.Error(ex, "シャットダウンのキャンセル中にエラーが発生しました。");
            }
            finally
            {
                ResetShutdownUI();
                isEmailSent = false;
                isShutdownScheduled = false;
                lock (downloadedFiles)
                {
                    downloadedFiles.Clear();
                }
            }
        }

        /// <summary>
        /// Hides the countdown label and cancel button and stops the countdown timer; it can be
        /// called from any thread because it marshals through Invoke.
        /// </summary>
        private void ResetShutdownUI()
        {
            if (InvokeRequired)
            {
                Invoke(new Action(ResetShutdownUI));
                return;
            }
            lblCountdown.Visible = false;
            btnCancelShutdown.Visible = false;
            countdownTimer.Stop();
            logger.Info("シャットダウン関連のUIをリセットしました。");
        }

        /// <summary>
        /// Closing the window by the user only hides it to the tray and cancels any pending
        /// shutdown. Other close reasons, such as Application.Exit or Windows shutting down, pass
        /// through unchanged, so the OS shutdown itself is not cancelled here.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            if (e.CloseReason == CloseReason.UserClosing)
            {
                if (isShutdownScheduled)
                {
                    CancelShutdown();
                }
                e.Cancel = true;
                this.Hide();
                logger.Info("アプリケーションが非表示にされました。");
            }
        }

        private void NotifyIcon_DoubleClick(object sender, EventArgs e)
        {
            this.Show();
            this.WindowState = FormWindowState.Normal;
            this.ShowInTaskbar = true;
            logger.Info("アプリケーションウィンドウが表示されました。");
        }

        /// <summary>
        /// Cancels a pending shutdown before hiding the tray icon and exiting, so quitting does not
        /// leave a scheduled OS shutdown behind.
        /// </summary>
        private void ExitMenuItem_Click(object sender, EventArgs e)
        {
            if (isShutdownScheduled)
            {
                CancelShutdown();
            }
            notifyIcon.Visible = false;
            Application.Exit();
            logger.Info("アプリケーションが終了しました。");
        }

        /// <summary>
        /// Shows the label at the given value and starts the one-second timer. Example: with 60,
        /// the label shows 60, ticks count it down to 0, and the next tick, about 61 seconds in,
        /// forces the shutdown.
        /// </summary>
        private void StartCountdown(int seconds)
        {
            countdownSeconds = seconds;
            lblCountdown.Text = $"シャットダウンまで: {countdownSeconds}秒";
            lblCountdown.Visible = true;
            if (!btnCancelShutdown.Visible)
            {
                btnCancelShutdown.Visible = true;
                logger.Info("キャンセルボタンが表示されました。");
            }
            countdownTimer.Start();
            logger.Info($"カウントダウンを開始しました: {countdownSeconds}秒");
        }

        private void CountdownTimer_Tick(object sender, EventArgs e)
        {
            // The label reaches 0 one tick before the forced shutdown, because the zero value is
            // displayed first and acted on at the following tick.
            if (countdownSeconds > 0)
            {
                countdownSeconds--;
                lblCountdown.Text = $"シャットダウンまで: {countdownSeconds}秒";
                logger.Info($"カウントダウン: {countdownSeconds}秒");
            }
            else
            {
                countdownTimer.Stop();
                ScheduleWindowsShutdown();
            }
        }

        /// <summary>
        /// Runs shutdown /s /t 0 synchronously on the UI thread, replacing the pending timed
        /// shutdown with an immediate one.
        /// </summary>
        private void ScheduleWindowsShutdown()
        {
            try
            {
                using (PowerShell ps = PowerShell.Create())
                {
                    ps.AddScript("shutdown /s /t 0");
                    ps.Invoke();
                }

                ShowNotification("シャットダウンが開始されます。", ToolTipIcon.Info);
                logger.Info("シャットダウンが開始されました。");
            }
            catch (Exception ex)
            {
                MessageBox.Show("シャットダウンの実行に失敗しました。\n" + ex.Message, "エラー", MessageBoxButtons.OK, MessageBoxIcon.Error);
                logger.Error(ex, $"シャットダウンの実行に失敗しました: {ex.Message}");
            }
        }

        /// <summary>
        /// Besides cancelling, clears isShutdownEnabled, so later completions only send mail and do
        /// not schedule again until the start button is pressed.
        /// </summary>
        private void btnCancelShutdown_Click(object sender, EventArgs e)
        {
            CancelShutdown();
            isShutdownEnabled = false;
        }

        /// <summary>
        /// Marshals to the UI thread, then shows a balloon with the given icon for 3000 ms and logs
        /// the text.
        /// </summary>
        private void ShowNotification(string message, ToolTipIcon icon)
        {
            if (InvokeRequired)
            {
                Invoke(new Action(() => ShowNotification(message, icon)));
                return;
            }
            notifyIcon.BalloonTipTitle = "ShutdownBuddy";
            notifyIcon.BalloonTipText = message;
            notifyIcon.BalloonTipIcon = icon;
            notifyIcon.ShowBalloonTip(3000);
            logger.Info($"通知を表示しました: {message}");
        }

        /// <summary>
        /// The components container owns notifyIcon and contextMenuStrip, which were created with
        /// it, so disposing the container also removes the tray icon.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout: creates the controls, wires the menu and button click handlers, and
        /// sets sizes and positions. notifyIcon and contextMenuStrip are created with the
        /// components container so they are disposed with the form.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.chkAutoShutdown = new System.Windows.Forms.CheckBox();
            this.btnShutdown = new System.Windows.Forms.Button();
            this.lblCountdown = new System.Windows.Forms.Label();
            this.btnCancelShutdown = new System.Windows.Forms.Button();
            this.notifyIcon = new System.Windows.Forms.NotifyIcon(this.components);
            this.contextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.contextSettingsMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.helpMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.guideMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.faqMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.versionMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.settingsMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.updateMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.contextMenuStrip.SuspendLayout();
            this.menuStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // chkAutoShutdown
            // 
            this.chkAutoShutdown.AutoSize = true;
            this.chkAutoShutdown.Location = new System.Drawing.Point(12, 57);
            this.chkAutoShutdown.Name = "chkAutoShutdown";
            this.chkAutoShutdown.Size = new System.Drawing.Size(212, 24);
            this.chkAutoShutdown.TabIndex = 0;
            this.chkAutoShutdown.Text = "自動シャットダウンを有効にする";
            this.chkAutoShutdown.UseVisualStyleBackColor = true;
            // 
            // btnShutdown
            // 
            this.btnShutdown.Location = new System.Drawing.Point(12, 98);
            this.btnShutdown.Name = "btnShutdown";
            this.btnShutdown.Size = new System.Drawing.Size(174, 72);
            this.btnShutdown.TabIndex = 1;
            this.btnShutdown.Text = "シャットダウンを開始";
            this.btnShutdown.UseVisualStyleBackColor = true;
            this.btnShutdown.Click += new System.EventHandler(this.btnShutdown_Click);
            // 
            // lblCountdown
            // 
            this.lblCountdown.AutoSize = true;
            this.lblCountdown.Location = new System.Drawing.Point(256, 57);
            this.lblCountdown.Name = "lblCountdown";
            this.lblCountdown.Size = new System.Drawing.Size(114, 20);
            this.lblCountdown.TabIndex = 2;
            this.lblCountdown.Text = "シャットダウンまで: ";
            this.lblCountdown.Visible = false;
            // 
            // btnCancelShutdown
            // 
            this.btnCancelShutdown.Location = new System.Drawing.Point(256, 98);
            this.btnCancelShutdown.Name = "btnCancelShutdown";
            this.btnCancelShutdown.Size = new System.Drawing.Size(174, 72);
            this.btnCancelShutdown.TabIndex = 3;
            this.btnCancelShutdown.Text = "シャットダウンをキャンセル";
            this.btnCancelShutdown.UseVisualStyleBackColor = true;
            this.btnCancelShutdown.Visible = false;
            this.btnCancelShutdown.Click += new System.EventHandler(this.btnCancelShutdown_Click);
            // 
            // notifyIcon
            // 
            this.notifyIcon.BalloonTipIcon = System.Windows.Forms.ToolTipIcon.Warning;
            this.notifyIcon.Icon = ((System.Drawing.Icon)(resources.GetObject("notifyIcon.Icon")));
            this.notifyIcon.Text = "ShutdownBuddy";
            this.notifyIcon.Visible = true;
            // 
            // contextMenuStrip
            // 
            this.contextMenuStrip.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.contextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.contextSettingsMenuItem});
            this.contextMenuStrip.Name = "contextMenuStrip";
            this.contextMenuStrip.Size = new System.Drawing.Size(109, 28);
            // 
            // contextSettingsMenuItem
            // 
            this.contextSettingsMenuItem.Name = "contextSettingsMenuItem";
            this.contextSettingsMenuItem.Size = new System.Drawing.Size(108, 24);
            this.contextSettingsMenuItem.Text = "設定";
            // 
            // menuStrip1
            // 
            this.menuStrip1.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.helpMenuItem,
            this.settingsMenuItem,
            this.updateMenuItem});
            this.menuStrip1.Location = new System.Drawing.Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new System.Drawing.Size(452, 28);
            this.menuStrip1.TabIndex = 4;
            this.menuStrip1.Text = "menuStrip1";
            // 
            // helpMenuItem
            // 
            this.helpMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.guideMenuItem,
            this.faqMenuItem,
            this.versionMenuItem});
            this.helpMenuItem.Name = "helpMenuItem";
            this.helpMenuItem.Size = new System.Drawing.Size(58, 24);
            this.helpMenuItem.Text = "ヘルプ";
            // 
            // guideMenuItem
            // 
            this.guideMenuItem.Name = "guideMenuItem";
            this.guideMenuItem.Size = new System.Drawing.Size(241, 26);
            this.guideMenuItem.Text = "使い方ガイド(公式ページ)";
            this.guideMenuItem.Click += new System.EventHandler(this.guideMenuItem_Click);
            // 
            // faqMenuItem
            // 
            this.faqMenuItem.Name = "faqMenuItem";
            this.faqMenuItem.Size = new System.Drawing.Size(241, 26);
            this.faqMenuItem.Text = "FAQ";
            this.faqMenuItem.Click += new System.EventHandler(this.faqMenuItem_Click);
            // 
            // versionMenuItem
            // 
            this.versionMenuItem.Name = "versionMenuItem";
            this.versionMenuItem.Size = new System.Drawing.Size(241, 26);
            this.versionMenuItem.Text = "バージョン情報";
            this.versionMenuItem.Click += new System.EventHandler(this.versionMenuItem_Click);
            // 
            // settingsMenuItem
            // 
            this.settingsMenuItem.Name = "settingsMenuItem";
            this.settingsMenuItem.Size = new System.Drawing.Size(53, 24);
            this.settingsMenuItem.Text = "設定";
            this.settingsMenuItem.Click += new System.EventHandler(this.settingsMenuItem_Click);
            // 
            // updateMenuItem
            // 
            this.updateMenuItem.Name = "updateMenuItem";
            this.updateMenuItem.Size = new System.Drawing.Size(117, 24);
            this.updateMenuItem.Text = "アップデート確認";
            this.updateMenuItem.Click += new System.EventHandler(this.updateMenuItem_Click);
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(452, 187);
            this.Controls.Add(this.menuStrip1);
            this.Controls.Add(this.btnCancelShutdown);
            this.Controls.Add(this.lblCountdown);
            this.Controls.Add(this.btnShutdown);
            this.Controls.Add(this.chkAutoShutdown);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MainMenuStrip = this.menuStrip1;
            this.Name = "MainForm";
            this.Text = "メインメニュー";
            this.contextMenuStrip.ResumeLayout(false);
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
