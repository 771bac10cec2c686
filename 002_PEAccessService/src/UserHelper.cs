/*
 * Keeps the application-wide answer to whether this user is licensed on this machine, plus the
 * user's display details, in static fields shared by every caller. The first read of IsPE4Active
 * runs EnsureLicense once. Default or missing credentials mean locked. A cached verdict is used at
 * once while BeginRevalidation asks the server in the background. With no cache, the caller waits
 * for the server. CheckNow and ForceUpdate repeat both requests synchronously, and background
 * results update the fields, rewrite the cache and raise LicenseChanged through
 * TryExecute.ThisInUI.
 */
using System.Threading.Tasks;
using PECore;

namespace PEAccessService
{
    /// <summary>
    /// CheckNow returns None for default credentials or when its checks throw; the other values
    /// match the branches of its final decision.
    /// </summary>
    public enum LicenseCheckResult
    {
        None,
        Ok,
        WrongUser,
        NoLicense,
        NoConnection
    }

    /// <summary>
    /// Лицензната проверка не блокира: състоянието се пази криптирано в кеша
    /// и при пускане не се чака нищо — кешираната присъда важи, докато проверката
    /// на заден план не я потвърди. Промяна предизвиква LicenseChanged.
    /// Потребителската информация се зарежда на заден план за изглед/статус бара.
    /// </summary>
    public static class UserHelper
    {
        private static AccessService accessService = new AccessService();
        private static string programName = "PE7";
        private static string defaultCredential = "public";

        /// <summary>
        /// Stays null until a user request succeeds; Group and UserFullName show the wrong-user
        /// text while it is null.
        /// </summary>
        private static UserModel userModel;
        private static bool isLicenseChecked;
        private static bool isLicenseValid;
        /// <summary>
        /// Set once the background user request has started, so EnsureUserInfo starts at most one.
        /// CheckNow and ForceUpdate also set it after making their own request.
        /// </summary>
        private static bool isUserInfoRequested;
        private static bool isRevalidationStarted;

        private static readonly object initLock = new object();

        public static event LicenseChangedHandler LicenseChanged;

        public static string Username { get; set; }

        public static string Password { get; set; }

        /// <summary>
        /// Резултатът от последната проверка — от него изгледът избира съобщение.
        /// </summary>
        public static LicenseCheckResult LastCheck { get; private set; }

        public static bool HasAccount
        {
            get { return HasRealCredentials; }
        }

        /// <summary>
        /// Both values must be set and neither may equal "public"; otherwise the licence paths
        /// below do not contact the server.
        /// </summary>
        private static bool HasRealCredentials
        {
            get
            {
                return !string.IsNullOrEmpty(Username) && !string.IsNullOrEmpty(Password)
                    && Username != defaultCredential && Password != defaultCredential;
            }
        }

        public static string Group
        {
            get
            {
                EnsureUserInfo();
                // Until the background request fills userModel this returns the wrong-user text,
                // and LicenseChanged is raised once the request succeeds.
                if (userModel == null)
                {
                    return "[грешен потребител]";
                }
                return userModel.Group;
            }
        }

        public static string UserFullName
        {
            get
            {
                EnsureUserInfo();
                if (userModel == null)
                {
                    return "[грешен потребител]";
                }
                return string.Format("{0} {1}", userModel.FirstName, userModel.LastName);
            }
        }

        public static bool IsPE4Active
        {
            get
            {
                EnsureLicense();
                return isLicenseValid;
            }
        }

        private static void EnsureLicense()
        {
            // Double-checked locking: the unlocked test keeps later reads cheap, and the locked
            // test stops two first callers from both running the check.
            if (isLicenseChecked)
                return;

            lock (initLock)
            {
                if (isLicenseChecked)
                    return;

                if (!HasRealCredentials)
                {
                    isLicenseValid = false;
                    StartupTrace.Step("Лиценз: заключен (потребител по подразбиране)");
                }
                else
                {
                    // A cache entry counts only for the same user, program name and disk id.
                    LicenseCacheModel cached = LicenseCacheService.Load(Username, programName,
                        HardDiskHelper.HardDiskId);
                    if (cached != null)
                    {
                        // При пускане не се чака мрежата: водим до кешираното състояние,
                        // а проверката на заден план го потвърждава/променя.
                        isLicenseValid = cached.IsValid;
                        StartupTrace.Step(string.Format("Лиценз: от кеша (валиден: {0}); проверката при пускане е на заден план",
                            cached.IsValid));
                        BeginRevalidation();
                    }
                    else
                    {
                        // Първо пускане без кеш: проверка веднага. При липса на отговор
                        // резултатът НЕ се кешира — следващото пускане пак опитва.
                        OnlineCheckResult check = CheckLicenseOnline();
                        // Without an answer the program stays locked for this run.
                        isLicenseValid = check.HasAnswer && check.IsValid;
                        if (check.HasAnswer)
                            LicenseCacheService.Save(Username, programName, HardDiskHelper.HardDiskId,
                                check.IsValid);
                        StartupTrace.Step(string.Format("Лиценз: онлайн проверка при първо пускане (отговор: {0}, валиден: {1})",
                            check.HasAnswer, isLicenseValid));
                    }
                }

                isLicenseChecked = true;
            }

            // Called outside the lock; it starts the user request at most once, and only for real
            // credentials.
            EnsureUserInfo();
        }

        private class OnlineCheckResult
        {
            public bool HasAnswer;
            public bool IsValid;
        }

        /// <summary>
        /// Една обиколка към сървъра. HasAnswer е false при липсваща мрежа/сървър
        /// или празен отговор.
        /// </summary>
        private static OnlineCheckResult CheckLicenseOnline()
        {
            OnlineCheckResult result = new OnlineCheckResult();
            try
            {
                LicenseModel license = accessService
                    .GetLicenseModel(Username, Password, programName, HardDiskHelper.HardDiskId);
                // An empty CryptedHardDiskId counts as no answer. This covers a failed request,
                // which gives an empty reply, and a null model for default credentials. A valid
                // licence means the decrypted reply equals this machine's disk id.
                result.HasAnswer = license != null
                    && !string.IsNullOrEmpty(license.CryptedHardDiskId);
                // HardDiskId = сървърният отговор, дешифриран локално.
                result.IsValid = result.HasAnswer
                    && license.HardDiskId == HardDiskHelper.HardDiskId;
            }
            catch
            {
            }
            return result;
        }

        /// <summary>
        /// Лицензна проверка при пускане, на заден план: запазва присъдата в кеша
        /// и уведомява, само ако тя се е променила.
        /// </summary>
        private static void BeginRevalidation()
        {
            // At most one background check runs per process.
            if (isRevalidationStarted)
                return;
            isRevalidationStarted = true;

            Task.Factory.StartNew(() =>
            {
                try
                {
                    OnlineCheckResult check = CheckLicenseOnline();
                    // With no answer, the cached verdict stays in force and the cache file is left
                    // untouched.
                    if (!check.HasAnswer)
                        return;

                    // Saving even an unchanged verdict sets a fresh next-check time 5 to 9 days
                    // ahead.
                    LicenseCacheService.Save(Username, programName, HardDiskHelper.HardDiskId,
                        check.IsValid);
                    StartupTrace.Step(string.Format("Фон: лицензната проверка при пускане мина (валиден: {0})",
                        check.IsValid));

                    // Listeners are notified only when the verdict flips, for example when the
                    // cache said valid but the server now says otherwise.
                    if (check.IsValid == isLicenseValid)
                        return;

                    isLicenseValid = check.IsValid;
                    if (LicenseChanged != null)
                    {
                        TryExecute.ThisInUI(() => LicenseChanged(), "BeginRevalidation");
                    }
                }
                catch
                {
                }
            });
        }

        private static void EnsureUserInfo()
        {
            // Returns early once a request has started, a user has been loaded or the credentials
            // are default, so at most one background request runs.
            if (isUserInfoRequested || userModel != null || !HasRealCredentials)
                return;

            isUserInfoRequested = true;
            Task.Factory.StartNew(() =>
            {
                try
                {
                    UserModel loadedUserModel = accessService.GetUser(Username, Password);
                    // A failed request still returns a model with empty fields, which is stored
                    // here and shows as a blank name.
                    if (loadedUserModel == null)
                        return;

                    userModel = loadedUserModel;
                    if (LicenseChanged != null)
                    {
                        TryExecute.ThisInUI(() => LicenseChanged(), "EnsureUserInfo");
                    }
                }
                catch
                {
                }
            });
        }

        /// <summary>
        /// Пуска проверката веднага; при липса на отговор резултатът НЕ се кешира.
        /// Резултатът е и в LastCheck.
        /// </summary>
        public static LicenseCheckResult CheckNow()
        {
            LicenseCheckResult result = LicenseCheckResult.None;
            try
            {
                if (!HasRealCredentials)
                {
                    userModel = null;
                    isLicenseValid = false;
                }
                else
                {
                    UserModel loadedUserModel = accessService.GetUser(Username, Password);
                    // The flag is per thread and each request overwrites it, so it is read
                    // straight after each call. NoConnection requires both calls to have failed at
                    // the transport.
                    bool userRequestFailed = RequestService.LastRequestFailed;

                    OnlineCheckResult onlineCheck = CheckLicenseOnline();
                    bool licenseRequestFailed = RequestService.LastRequestFailed;

                    // An empty Id means the reply was too short to parse or the request failed, so
                    // such a model counts as no user.
                    userModel = loadedUserModel != null && !string.IsNullOrEmpty(loadedUserModel.Id)
                        ? loadedUserModel : null;
                    isLicenseValid = onlineCheck.HasAnswer && onlineCheck.IsValid;

                    if (onlineCheck.HasAnswer)
                        LicenseCacheService.Save(Username, programName, HardDiskHelper.HardDiskId,
                            onlineCheck.IsValid);

                    // Order matters: a valid licence wins, then a double transport failure, then
                    // an unknown user, otherwise NoLicense. For example, if the user request
                    // succeeds but the licence request times out, the two did not both fail and
                    // the user is known, so the result is NoLicense.
                    result = isLicenseValid ? LicenseCheckResult.Ok
                        : (userRequestFailed && licenseRequestFailed) ? LicenseCheckResult.NoConnection
                        : (userModel == null) ? LicenseCheckResult.WrongUser
                        : LicenseCheckResult.NoLicense;
                }

                // Marking both as done stops EnsureLicense and EnsureUserInfo from repeating what
                // this call just did.
                isLicenseChecked = true;
                isUserInfoRequested = true;
            }
            catch
            {
            }

            LastCheck = result;

            // Raised after every manual check, whether or not anything changed, so listeners can
            // show LastCheck.
            if (LicenseChanged != null)
            {
                TryExecute.ThisInUI(() => LicenseChanged(), "CheckNow");
            }

            return result;
        }

        /// <summary>
        /// Принудителна лицензна проверка; при липса на отговор НЕ кешира.
        /// </summary>
        public static void ForceUpdate()
        {
            try
            {
                // Unlike in CheckNow, the model is stored exactly as returned, even with an empty
                // Id or as null for default credentials.
                userModel = accessService.GetUser(Username, Password);

                OnlineCheckResult onlineCheck = CheckLicenseOnline();
                isLicenseValid = onlineCheck.HasAnswer && onlineCheck.IsValid;
                isLicenseChecked = true;
                isUserInfoRequested = true;

                // HasRealCredentials is tested here because this method does not check it up
                // front.
                if (onlineCheck.HasAnswer && HasRealCredentials)
                    LicenseCacheService.Save(Username, programName, HardDiskHelper.HardDiskId,
                        onlineCheck.IsValid);

                if (LicenseChanged != null)
                {
                    // Invoked directly on the calling thread, not through TryExecute.ThisInUI.
                    LicenseChanged();
                }
            }
            catch
            {
            }
        }

        public delegate void LicenseChangedHandler();
    }
}
