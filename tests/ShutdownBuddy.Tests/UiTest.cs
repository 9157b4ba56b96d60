/*
 * Test helpers. Each test gets its own settings folder (Mono keeps the application-data folder in
 * XDG_CONFIG_HOME) and download folder, and runs on a UI thread with a timer that closes each
 * message box (noting "caption: text") and answers the modal forms the test expects. The stand-ins
 * of stubs/ must be running (README: stubs/run).
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ShutdownBuddy.Tests
{
    public abstract class UiTest
    {
        protected static readonly string StubState = Environment.GetEnvironmentVariable("SHUTDOWNBUDDY_STUBS_STATE") ?? "/tmp/shutdownbuddy-stubs";
        protected readonly string ConfigFolder;
        protected readonly string DownloadFolder;
        protected readonly List<string> Boxes = new List<string>();
        private readonly Dictionary<Type, Action<Form>> answers = new Dictionary<Type, Action<Form>>();
        private readonly HashSet<Form> answered = new HashSet<Form>();
        private readonly List<MainForm> mainForms = new List<MainForm>();
        private readonly int shutdownLogStart = ReadShutdownLog().Length;

        protected UiTest()
        {
            string root = Path.Combine(Path.GetTempPath(), "shutdownbuddy-test-" + Guid.NewGuid().ToString("N"));
            ConfigFolder = Path.Combine(root, "config", SettingsHelper.ApplicationName);
            DownloadFolder = Directory.CreateDirectory(Path.Combine(root, "downloads")).FullName;
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(root, "config"));
            Environment.CurrentDirectory = root; // as when started from autostart, not in the program's folder
        }

        /// <summary>
        /// Runs the test body on the one UI thread that all tests share (Mono's
        /// WindowsFormsSynchronizationContext posts to the thread that first made one).
        /// </summary>
        protected void OnUiThread(Action body)
        {
            Exception failure = null;
            ManualResetEventSlim done = new ManualResetEventSlim();
            UiWork.Add(() =>
            {
                System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 50 };
                timer.Tick += AnswerOpenForms;
                timer.Start();
                try { body(); } catch (Exception ex) { failure = ex; }
                timer.Dispose();
                foreach (MainForm main in mainForms)
                {
                    Get<System.Windows.Forms.Timer>(main, "downloadTimeoutTimer")?.Dispose();
                    Get<FileSystemWatcher>(main, "watcher")?.Dispose();
                    main.Dispose();
                }
                done.Set();
            });
            Assert.True(done.Wait(TimeSpan.FromMinutes(1)), "the test did not finish");
            if (failure != null) throw new Exception(failure.Message, failure);
        }

        private static readonly BlockingCollection<Action> UiWork = StartUiThread();

        private static BlockingCollection<Action> StartUiThread()
        {
            BlockingCollection<Action> work = new BlockingCollection<Action>();
            Thread thread = new Thread(() =>
            {
                SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
                foreach (Action action in work.GetConsumingEnumerable()) action();
            }) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            return work;
        }

        private void AnswerOpenForms(object sender, EventArgs e)
        {
            foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
            {
                if (form.GetType().Name == "MessageBoxForm")
                {
                    Boxes.Add(form.Text + ": " + Get<string>(form, "msgbox_text"));
                    form.Close();
                }
                else if (answers.TryGetValue(form.GetType(), out Action<Form> answer) && answered.Add(form))
                {
                    form.BeginInvoke(answer, form);
                }
            }
        }

        /// <summary>Answers the next modal form of type T that opens.</summary>
        protected void On<T>(Action<T> answer) where T : Form
        {
            answered.RemoveWhere(form => form is T);
            answers[typeof(T)] = form => answer((T)form);
        }

        protected static bool PumpUntil(Func<bool> done, double seconds = 10)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!done() && DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            return done();
        }

        protected static T Get<T>(object target, string field)
        {
            return (T)target.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target);
        }

        protected static void Click(object target, string button)
        {
            Get<Button>(target, button).PerformClick();
        }

        protected void Configure(bool autoShutdown, int seconds = 30)
        {
            SettingsHelper.SetAutoShutdownEnabled(autoShutdown);
            SettingsHelper.SetDownloadFolderPath(DownloadFolder);
            SettingsHelper.SetShutdownTimer(seconds);
        }

        protected MainForm ShowMainForm()
        {
            MainForm main = new MainForm();
            mainForms.Add(main);
            main.Show();
            Application.DoEvents();
            return main;
        }

        protected MainForm Arm(int seconds = 30)
        {
            Configure(true, seconds);
            MainForm main = ShowMainForm();
            Click(main, "btnShutdown");
            return main;
        }

        /// <summary>
        /// Starts a download for each name (a .crdownload file), then renames each to its final
        /// name as a browser does (Mono's File.Move links and unlinks instead).
        /// </summary>
        protected void Download(params string[] names)
        {
            foreach (string name in names)
            {
                File.WriteAllText(Path.Combine(DownloadFolder, name + ".crdownload"), "data of " + name);
            }
            PumpUntil(() => false, 1); // the watcher may raise its events out of order when they come at once
            foreach (string name in names)
            {
                Assert.Equal(0, rename(Path.Combine(DownloadFolder, name + ".crdownload"), Path.Combine(DownloadFolder, name)));
            }
        }

        [DllImport("libc")]
        private static extern int rename(string oldPath, string newPath);

        protected static bool CountdownShown(MainForm main)
        {
            return Get<Label>(main, "lblCountdown").Visible && Get<Button>(main, "btnCancelShutdown").Visible;
        }

        private static string[] ReadShutdownLog()
        {
            string log = Path.Combine(StubState, "shutdown.log");
            return File.Exists(log) ? File.ReadAllLines(log) : new string[0];
        }

        /// <summary>The arguments of each call to the shutdown stand-in since the test began.</summary>
        protected List<string> ShutdownCalls()
        {
            return ReadShutdownLog().Skip(shutdownLogStart).Select(line => line.Substring(line.IndexOf("shutdown ") + 9)).ToList();
        }

        protected static void SignIn()
        {
            ProcessStartInfo psi = new ProcessStartInfo("google-sign-in") { UseShellExecute = false };
            psi.EnvironmentVariables["XDG_CONFIG_HOME"] = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
            using (Process process = Process.Start(psi))
            {
                process.WaitForExit();
                Assert.Equal(0, process.ExitCode);
            }
        }
    }
}
