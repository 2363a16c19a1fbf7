namespace telmeren.Updater
{
    using Version = telmeren.Tools.Diagnostic.Version;
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Net;
    using System.Reflection;
    using System.Threading.Tasks;
    using System.Xml.Linq;

    /// <summary>
    /// Checks the update server for a newer build of one package, on the schedule and with the
    /// choices kept in its UpdaterInfo. The server holds a build list per package, the JSON file
    /// {ServerUrl}/{package}.json, mapping each channel to its Manifest.
    /// </summary>
    public class AutoUpdater
    {
        private static AutoUpdater settings;

        private readonly UpdaterInfo info;

        private WebClient client;

        /// <summary>Constructor.</summary>
        public AutoUpdater(UpdaterInfo info)
        {
            this.info = info;
        }

        /// <summary>Occurs when a check finds a newer build, before UpdateCheckFinished.</summary>
        public event EventHandler<UpdateInfoEventArgs> NewUpdateDetected;

        /// <summary>Occurs after every check, with its message or its error.</summary>
        public event EventHandler<UpdateInfoEventArgs> UpdateCheckFinished;

        /// <summary>Gets or sets the file that Settings is loaded from and SaveSettings writes.</summary>
        public static string SettingsFile { get; set; } = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "telmeren.Updater", "UpdaterInfo.xml");

        /// <summary>Gets the shared updater, loaded from SettingsFile on first use where that file exists.</summary>
        public static AutoUpdater Settings
        {
            get
            {
                if (settings == null)
                    settings = new AutoUpdater(File.Exists(SettingsFile) ? UpdaterInfo.ParseXml(XElement.Load(SettingsFile)) : new UpdaterInfo());
                return settings;
            }
        }

        /// <summary>Gets or sets the address of the update server, e.g. http://host/updates or file:///folder.</summary>
        public string ServerUrl { get; set; }

        /// <summary>Gets or sets the running version; only builds above it are reported. By default the entry assembly's.</summary>
        public Version CurrentVersion { get; set; } = Version.Parse(Assembly.GetEntryAssembly()?.GetName().Version.ToString() ?? "0");

        public string PackageName {
            get { return this.info.Package; }
            set { this.info.Package = value; }
        }

        public bool CheckDisabled {
            get { return this.info.CheckDisabled; }
            set { this.info.CheckDisabled = value; }
        }

        public bool CheckForBeta {
            get { return this.info.CheckForBeta; }
            set { this.info.CheckForBeta = value; }
        }

        public bool CheckForAlpha { get; set; }

        public UpdateIntervals UpdateInterval {
            get { return this.info.UpdateInterval; }
            set { this.info.UpdateInterval = value; }
        }

        public Version SkipVersion {
            get { return this.info.SkipVersion; }
            set { this.info.SkipVersion = value; }
        }

        public DateTime LastCheckSucces {
            get { return this.info.LastCheckSucces; }
        }

        /// <summary>Gets or sets a value indicating whether the next check runs now and reports a skipped version too.</summary>
        public bool ForceUpdate { get; set; }

        /// <summary>Gets or sets a value indicating whether the next check runs now, after clearing the skipped version.</summary>
        public bool RollbackLatestRelease { get; set; }

        /// <summary>Writes the shared Settings to SettingsFile.</summary>
        public static void SaveSettings()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(SettingsFile));
            Settings.info.SaveXml().Save(SettingsFile);
        }

        /// <summary>
        /// Checks the server when ForceUpdate or RollbackLatestRelease is set, or when checks are
        /// enabled and one is due; else returns at once.
        /// </summary>
        public async Task StartAt()
        {
            if (this.ForceUpdate || this.RollbackLatestRelease || (!this.CheckDisabled && this.CheckDue()))
                await this.Check();
        }

        /// <summary>Cancels the read of a check under way; that check then ends with an error.</summary>
        public void CancelCheck()
        {
            this.client?.CancelAsync();
        }

        private bool CheckDue()
        {
            var now = DateTime.Now;
            // After a failed check the next one waits RetryTime seconds.
            if (this.info.RetryAttempt > 0 && now < this.info.LastCheck.AddSeconds(this.info.RetryTime))
                return false;
            switch (this.UpdateInterval)
            {
                case UpdateIntervals.Day:
                    return now >= this.LastCheckSucces.AddDays(1);
                case UpdateIntervals.Week:
                    return now >= this.LastCheckSucces.AddDays(7);
                case UpdateIntervals.Month:
                    return now >= this.LastCheckSucces.AddMonths(1);
                default:
                    return true;
            }
        }

        private async Task Check()
        {
            if (this.RollbackLatestRelease)
                this.SkipVersion = null;
            this.info.LastCheck = DateTime.Now;
            var channels = Channels.Release | (this.CheckForBeta ? Channels.Beta : 0) | (this.CheckForAlpha ? Channels.Alpha : 0);
            var result = new UpdateInfoEventArgs();
            bool found = false;
            try
            {
                string json;
                using (this.client = new WebClient())
                    json = await this.client.DownloadStringTaskAsync($"{this.ServerUrl}/{this.PackageName}.json");
                Manifest newest = null;
                Version newestVersion = null;
                foreach (var build in JsonConvert.DeserializeObject<Dictionary<Channels, Manifest>>(json))
                {
                    if (!channels.HasFlag(build.Key))
                        continue;
                    var version = Version.Parse(build.Value.Version);
                    if (version.CompareTo(newestVersion) > 0)
                    {
                        newest = build.Value;
                        newestVersion = version;
                    }
                }
                this.info.LastCheckSucces = DateTime.Now;
                this.info.RetryAttempt = 0;
                found = newestVersion != null && newestVersion.CompareTo(this.CurrentVersion) > 0
                    && (this.ForceUpdate || newestVersion.CompareTo(this.SkipVersion) > 0);
                result.Message = found
                    ? $"{newest.Name} {newest.Version} ({newest.BuildDate}) is available.{Environment.NewLine}{newest.ChangeLog}"
                    : "No update available.";
            }
            catch (Exception ex)
            {
                this.info.RetryAttempt++;
                result.Error = true;
                result.Exception = ex;
                result.Message = ex.Message;
            }
            finally
            {
                this.client = null;
                this.ForceUpdate = false;
                this.RollbackLatestRelease = false;
            }
            if (found)
                this.NewUpdateDetected?.Invoke(this, result);
            this.UpdateCheckFinished?.Invoke(this, result);
        }
    }
}
