/*
 * Holds the saved state of an update checker and converts it to and from JSON and XML: the package
 * name, check settings, the skipped version, reminder and last-check times, and retry counters.
 * Callers either create an instance with defaults through the constructor or rebuild one with
 * ParseFromJson or ParseXml, change it through its properties, and save it with SaveToJson or
 * SaveXml. Setting SkipVersion to a non-null value, setting LastCheck, or changing RetryAttempt
 * raises UpdaterInfoChanged, so a listener can react to the new state. The XML methods switch the
 * thread to the invariant culture so that text written by SaveXml parses back the same way on any
 * machine.
 */
namespace telmeren.Updater
{
    using telmeren.Tools.Diagnostic;
    using Newtonsoft.Json;
    using NLog;
    using System;
    using System.Globalization;
    using System.Threading;
    using System.Xml.Linq;

    public class UpdaterInfo
    {
        private int version = 0;

        private string package = string.Empty;

        private bool checkDisabled = false;

        private UpdateIntervals updateInterval = UpdateIntervals.Day;

        private bool checkForBeta = false;

        /// <summary>
        /// This field is public and is also exposed through SkipVersion; assigning the field
        /// directly bypasses the change event that the property raises.
        /// </summary>
        public telmeren.Tools.Diagnostic.Version skipVersion = null;

        private DateTime remindMeAt = DateTime.MinValue;

        /// <summary>
        /// This field is public alongside the LastCheck property; writing it directly does not
        /// raise UpdaterInfoChanged.
        /// </summary>
        public DateTime lastCheck = DateTime.MinValue;

        /// <summary>
        /// The constructor never assigns this, so it starts at default(DateTime), which is
        /// DateTime.MinValue.
        /// </summary>
        private DateTime lastCheckSucces;

        private string securityToken;

        private int retryAttempt = 0;

        /// <summary>
        /// The constructor sets this to 3600, and ParseXml falls back to the same value.
        /// </summary>
        private int retryTime;
        private static Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>Constructor.</summary>
        public UpdaterInfo()
        {
            // The constructor assigns through the properties, so setting LastCheck here already
            // fires UpdaterInfoChanged, which has no subscribers yet on a new instance;
            // SkipVersion stays null and so raises nothing.
            this.Version = 0;
            this.CheckDisabled = false;
            this.Package = string.Empty;
            this.SecurityToken = string.Empty;
            this.UpdateInterval = UpdateIntervals.Day;
            this.SkipVersion = null;
            this.LastCheck = DateTime.MinValue;
            this.RemindMeAt = DateTime.MinValue;
            this.retryAttempt = 0;
            this.RetryTime = 3600;
            this.CheckForBeta = false;
        }
        #region events

        /// <summary>Delegate for notifications on Updater-Info change.</summary>
        public delegate void UpdaterInfoChangedDelegate();

        /// <summary>occurs every when UpdaterInfo has been changed by the updater-class or by setting properties of this class.</summary>
        public event UpdaterInfoChangedDelegate UpdaterInfoChanged;

        /// <summary>Raises the event when UpdaterInfo has been changed.</summary>
        protected void OnUpdaterInfoChanged()
        {
            // The null-conditional call makes raising a no-op when no handler is attached.
            this.UpdaterInfoChanged?.Invoke();
        }
        #endregion events


        #region properties

        public int Version {
            get { return this.version; }
            // Only the constructor and ParseXml can assign this, through the private setter.
            private set { this.version = value; }
        }

        /// <summary>Gets or sets the package-name. This name is used by the updater to check the server, if there is a newer package with the same name.</summary>
        public string Package {
            get { return this.package; }
            set {
                // The value is stored lower-cased using the current thread culture, which is
                // invariant when called from ParseXml; for example "MyApp" is kept as "myapp".
                // Passing null throws NullReferenceException because ToLower is called on it.
                this.package = value.ToLower();
            }
        }

        /// <summary>Gets or sets a value indicating whether update-checks are disabled. Set to true to disable checks or set to false to enable checks</summary>
        public bool CheckDisabled {
            get { return this.checkDisabled; }
            set { this.checkDisabled = value; }
        }

        /// <summary>Gets or sets the interval when the updater will check, if there is a new version available on the server.</summary>
        public UpdateIntervals UpdateInterval {
            get { return this.updateInterval; }
            set { this.updateInterval = value; }
        }

        /// <summary>Gets or sets a value indicating whether it should check for beta, rc, r or non stable versions.</summary>
        public bool CheckForBeta {
            get { return this.checkForBeta; }
            set { this.checkForBeta = value; }
        }

        /// <summary>Gets or sets a version number, which should be skipped to inform the user.</summary>
        public telmeren.Tools.Diagnostic.Version SkipVersion {
            get { return this.skipVersion; }
            set {
                this.skipVersion = value;
                // Only a non-null version raises the change event; setting it to null is stored
                // without notification.
                if (skipVersion != null)
                    this.OnUpdaterInfoChanged();
            }
        }

        /// <summary>Gets or sets the time until, when the user wants to check the version at latest.</summary>
        public DateTime RemindMeAt {
            get { return this.remindMeAt; }
            set { this.remindMeAt = value; }
        }

        /// <summary>Gets or sets the time of the last check, independent from the result. </summary>
        public DateTime LastCheck {
            get { return this.lastCheck; }
            set {
                this.lastCheck = value;
                // This raises the event on every assignment, even when the new time equals the old
                // one.
                this.OnUpdaterInfoChanged();
            }
        }

        public DateTime LastCheckSucces {
            get { return this.lastCheckSucces; }
            set { this.lastCheckSucces = value; }
        }

        public string SecurityToken {
            get { return this.securityToken; }
            set { this.securityToken = value; }
        }

        /// <summary>Gets or sets the current number of check-attempts, if server was not available.</summary>
        public int RetryAttempt {
            get { return this.retryAttempt; }
            set
            {
                // The event is raised only on a real change: setting 2 when the count is already 2
                // does nothing.
                if (this.retryAttempt != value)
                {
                    this.retryAttempt = value;
                    this.OnUpdaterInfoChanged();
                }
            }
        }

        /// <summary>Gets or sets the last retry-time.</summary>
        public int RetryTime {
            get { return this.retryTime; }
            set { this.retryTime = value; }
        }

        #endregion properties

        public static UpdaterInfo ParseFromJson(string txt)
        {
            // Newtonsoft builds the object through the public parameterless constructor, so any
            // value absent from the text keeps its constructor default.
            return JsonConvert.DeserializeObject<UpdaterInfo>(txt);
        }

        public string SaveToJson(UpdaterInfo updaterInfo)
        {
            // This serializes the argument passed in, which need not be this instance.
            return JsonConvert.SerializeObject(updaterInfo);
        }

        public XElement SaveXml()
        {
            // The invariant culture makes the bool, int and DateTime text independent of regional
            // settings. DateTime values are written in the invariant "MM/dd/yyyy HH:mm:ss" form,
            // which drops fractions of a second and the DateTime kind.
            var current = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            XElement ret = null;
            try
            {
                // Version is written as an attribute and every other value as a child element
                // named after its property; SecurityToken is stored as plain element text.
                ret = new XElement(nameof(UpdaterInfo),
                    new XAttribute(nameof(Version), Version.ToString()),
                    new XElement(nameof(CheckDisabled), CheckDisabled.ToString()),
                    new XElement(nameof(Package), Package),
                    new XElement(nameof(CheckForBeta), CheckForBeta.ToString()),
                    new XElement(nameof(SecurityToken), SecurityToken),
                    new XElement(nameof(UpdateInterval), UpdateInterval.ToString()));
                // The SkipVersion element is omitted when the value is null, and ParseXml then
                // leaves it null.
                if (SkipVersion != null)
                    ret.Add(new XElement(nameof(SkipVersion), SkipVersion.ToString()));
                ret.Add(new XElement(nameof(LastCheck), LastCheck.ToString()));
                ret.Add(new XElement(nameof(LastCheckSucces), LastCheckSucces.ToString()));
                ret.Add(new XElement(nameof(RemindMeAt), RemindMeAt.ToString()));
                ret.Add(new XElement(nameof(RetryAttempt), RetryAttempt.ToString()));
                ret.Add(new XElement(nameof(RetryTime), RetryTime.ToString()));
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // The caller's culture is restored even if building the element throws.
                Thread.CurrentThread.CurrentCulture = current;
            }
            return ret;
        }

        /// <summary>
        /// Rebuilds an instance from the element that SaveXml produces. Only the Version attribute
        /// and CheckDisabled are strict: a missing Version attribute, or an unparsable value for
        /// either one, propagates out. Every other value falls back to a default when its element
        /// is missing or malformed.
        /// </summary>
        public static UpdaterInfo ParseXml(XElement x)
        {
            var curCult = System.Threading.Thread.CurrentThread.CurrentCulture;
            System.Threading.Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            // Starting from a constructor-built instance supplies the defaults for any elements
            // that are skipped below.
            var ret = new UpdaterInfo();
            XElement value;
            try
            {
                // A missing attribute makes Attribute return null, so reading Value throws and the
                // whole parse fails.
                ret.Version = int.Parse(x.Attribute(nameof(UpdaterInfo.Version)).Value);
                // A missing CheckDisabled element keeps false, but text such as "yes" makes
                // bool.Parse throw outside any inner catch.
                if (x.Element(nameof(UpdaterInfo.CheckDisabled)) != null)
                    ret.CheckDisabled = bool.Parse(x.Element(nameof(UpdaterInfo.CheckDisabled)).Value);
                // An absent Package element leaves the constructor's empty string.
                value = x.Element(nameof(UpdaterInfo.Package));
                if (value != null)
                {
                    try
                    {
                        ret.Package = x.Element(nameof(UpdaterInfo.Package)).Value;
                    }
                    catch
                    {
                        ret.Package = string.Empty;
                    }
                }
                try
                {
                    ret.SecurityToken = x.Element(nameof(UpdaterInfo.SecurityToken)).Value;
                }
                catch
                {
                    ret.SecurityToken = string.Empty;
                }
                try
                {
                    if (x.Element(nameof(UpdaterInfo.CheckForBeta)) != null)
                    {
                        ret.CheckForBeta = bool.Parse(x.Element(nameof(UpdaterInfo.CheckForBeta)).Value);
                    }
                    else
                        ret.CheckForBeta = false;
                }
                catch
                {
                    ret.CheckForBeta = false;
                }
                try
                {
                    // Enum.Parse reads the name written by SaveXml, such as "Day"; an unknown name
                    // or a missing element falls back to Day.
                    ret.UpdateInterval = (UpdateIntervals)Enum.Parse(typeof(UpdateIntervals), x.Element(nameof(UpdaterInfo.UpdateInterval)).Value);
                }
                catch
                {
                    ret.UpdateInterval = UpdateIntervals.Day;
                }
                value = x.Element(nameof(UpdaterInfo.SkipVersion));
                if (value != null)
                {
                    try
                    {
                        // An unreadable version string leaves SkipVersion null, which raises no
                        // change event.
                        ret.SkipVersion = telmeren.Tools.Diagnostic.Version.Parse(value.Value);
                    }
                    catch
                    {
                        ret.SkipVersion = null;
                    }
                }
                try
                {
                    // A missing or unreadable RemindMeAt becomes DateTime.MaxValue here, while the
                    // constructor's default is DateTime.MinValue.
                    ret.RemindMeAt = DateTime.Parse(x.Element(nameof(UpdaterInfo.RemindMeAt)).Value);
                }
                catch
                {
                    ret.RemindMeAt = DateTime.MaxValue;
                }
                try
                {
                    // Assigning LastCheck raises UpdaterInfoChanged on ret, which has no
                    // subscribers while it is being built.
                    ret.LastCheck = DateTime.Parse(x.Element(nameof(UpdaterInfo.LastCheck)).Value);
                }
                catch
                {
                    ret.LastCheck = DateTime.MinValue;
                }
                try
                {
                    ret.LastCheckSucces = DateTime.Parse(x.Element(nameof(UpdaterInfo.LastCheckSucces)).Value);
                }
                catch
                {
                    ret.LastCheckSucces = DateTime.MinValue;
                }
                try
                {
                    // A missing or non-numeric value resets the count to 0, the same as the
                    // constructor default.
                    ret.RetryAttempt = int.Parse(x.Element(nameof(UpdaterInfo.RetryAttempt)).Value);
                }
                catch
                {
                    ret.RetryAttempt = 0;
                }
                try
                {
                    // The fallback 3600 matches the constructor default.
                    ret.RetryTime = int.Parse(x.Element(nameof(UpdaterInfo.RetryTime)).Value);
                }
                catch
                {
                    ret.RetryTime = 3600;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // Restoring the culture in finally means a failed parse does not leave the thread
                // on the invariant culture.
                System.Threading.Thread.CurrentThread.CurrentCulture = curCult;
            }
            return ret;
        }
    }
}
