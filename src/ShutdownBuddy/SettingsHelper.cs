/*
 * Keeps the program's settings in a small JSON file in the user's application-data folder, so that
 * they survive a restart, and the Gmail sign-in token beside it in a FileDataStore.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Auth.OAuth2.Responses;
using Google.Apis.Gmail.v1;
using Google.Apis.Util.Store;
using Newtonsoft.Json;

namespace ShutdownBuddy
{
    public static class SettingsHelper
    {
        public const string ApplicationName = "ShutdownBuddy";

        private class Settings
        {
            public bool AutoShutdownEnabled;
            public string DownloadFolderPath;
            public int ShutdownTimer = 60; // 初期値は60秒
            public string NotificationEmail;
        }

        private static string SettingsFolder
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ApplicationName); }
        }

        private static string SettingsFile
        {
            get { return Path.Combine(SettingsFolder, "settings.json"); }
        }

        private static FileDataStore TokenStore
        {
            get { return new FileDataStore(SettingsFolder, true); }
        }

        private static Settings Load()
        {
            return File.Exists(SettingsFile) ? JsonConvert.DeserializeObject<Settings>(File.ReadAllText(SettingsFile)) : new Settings();
        }

        private static void Save(Action<Settings> change)
        {
            Settings settings = Load();
            change(settings);
            Directory.CreateDirectory(SettingsFolder);
            File.WriteAllText(SettingsFile, JsonConvert.SerializeObject(settings, Formatting.Indented));
        }

        public static bool IsAutoShutdownEnabled()
        {
            return Load().AutoShutdownEnabled;
        }

        public static void SetAutoShutdownEnabled(bool enabled)
        {
            Save(s => s.AutoShutdownEnabled = enabled);
        }

        public static string GetDownloadFolderPath()
        {
            return Load().DownloadFolderPath;
        }

        public static void SetDownloadFolderPath(string path)
        {
            Save(s => s.DownloadFolderPath = path);
        }

        public static int GetShutdownTimer()
        {
            return Load().ShutdownTimer;
        }

        public static void SetShutdownTimer(int seconds)
        {
            Save(s => s.ShutdownTimer = seconds);
        }

        public static string GetNotificationEmail()
        {
            return Load().NotificationEmail;
        }

        public static void SetNotificationEmail(string email)
        {
            Save(s => s.NotificationEmail = email);
        }

        /// <summary>
        /// Sign-in is needed only to send the mail, and the mail is sent only to a stored address.
        /// </summary>
        public static bool IsOAuthRequired()
        {
            return !string.IsNullOrEmpty(GetNotificationEmail());
        }

        /// <summary>
        /// Returns the stored token when there is one; otherwise asks the user's consent in the
        /// browser and stores the token it yields.
        /// </summary>
        public static Task<UserCredential> GetUserCredentialAsync(ClientSecrets clientSecrets)
        {
            return GoogleWebAuthorizationBroker.AuthorizeAsync(clientSecrets, new[] { GmailService.Scope.GmailSend },
                "user", CancellationToken.None, TokenStore);
        }

        public static void ClearCredentials()
        {
            TokenStore.DeleteAsync<TokenResponse>("user").Wait();
            SetNotificationEmail(null);
        }
    }
}
