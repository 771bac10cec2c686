/*
 * Backing view model for the settings backstage. It covers sign-in and licence status, the machine
 * serial number and its source, update checks, file associations, the error log and the
 * calculation dialog. Most values are read live from PEAccessService.UserHelper,
 * PECore.MachineIdentityService and the static Settings, which notify nothing themselves. After
 * any action that changes them, RaiseLicenseProperties re-announces every derived property. The
 * class's own state is limited to the login edit buffers, a pending serial-source choice and two
 * "in progress" flags. Licence checks run on a background task and finish on the UI
 * synchronization context.
 */
using PECommon.Services;
using PECore;
using PEModel;
using PESettings;
using PEValidationService;
using PEVersionService;
using System;
using System.ComponentModel;
using System.Windows;

namespace PESettingsView
{
    public class SettingsViewModel : ViewModelBase
    {
        #region Fields
        /// <summary>
        /// This model is used only after the calculation dialog is accepted, to recalculate and
        /// revalidate with the new rounding.
        /// </summary>
        private PEModel.EstimatingModel _estimatingModel;
        private ValidationIterator _validationIterator;
        private QuantityRoundingValidation _quantityRoundingValidation;
        private ProjectEstimatorVersionService _versionService = new ProjectEstimatorVersionService();

        /// <summary>
        /// The sign-in form starts open only when no account is stored, and the username field is
        /// prefilled with the stored name.
        /// </summary>
        private bool _isEditingAccount = !PEAccessService.UserHelper.HasAccount;
        private string _editUsername = PEAccessService.UserHelper.HasAccount
            ? PEAccessService.UserHelper.Username
            : string.Empty;
        private string _editPassword = string.Empty;
        /// <summary>
        /// The value -1 means no pending change; otherwise it holds the chosen source as 0 (Mac) or
        /// 1 (Windows), the same numbering as SerialNumberSourceIndex.
        /// </summary>
        private int _pendingSerialSource = -1;
        /// <summary>
        /// While this flag is set, CanLogin and CanCheckLicense are false and LicenseState reports
        /// "checking".
        /// </summary>
        private bool _isCheckingLicense;
        #endregion Fields

        public bool IsCheckingForUpdate
        {
            get
            {
                return _isCheckingForUpdate;
            }
            set
            {
                // There is no equality check, so every assignment re-raises both properties and
                // re-queries the command's CanExecute.
                _isCheckingForUpdate = value;

                OnPropertyChanged("IsCheckingForUpdate");
                OnPropertyChanged("UpdateCheckStatus");

                CheckForUpdateCommand.RaiseCanExecuteChanged();
            }
        }
        private bool _isCheckingForUpdate = false;

        public string UpdateCheckStatus
        {
            get
            {
                // This is derived from the flag alone, which is why the flag's setter also raises
                // UpdateCheckStatus.
                if (!_isCheckingForUpdate)
                {
                    return string.Empty;
                }

                return "Проверява се...";
            }
        }

        public string ErrorLogStatus
        {
            get
            {
                // This is computed on every read from ErrorTrace.HasEntries; this class raises no
                // change notification for it.
                if (!ErrorTrace.HasEntries)
                {
                    return "Няма записани грешки.";
                }

                return "Има записани грешки.";
            }
        }

        public string UserFullName
        {
            get
            {
                // This is read straight from UserHelper on each get, so it changes on screen only
                // when RaiseLicenseProperties or SaveUserDataExecute raises it.
                return PEAccessService.UserHelper.UserFullName;
            }
        }

        public string UserGroup
        {
            get
            {
                return PEAccessService.UserHelper.Group;
            }
        }

        public bool IsLicenseActive
        {
            get
            {
                return PEAccessService.UserHelper.IsPE4Active;
            }
        }

        public bool HasAccount
        {
            get
            {
                return PEAccessService.UserHelper.HasAccount;
            }
        }

        public string AccountUsername
        {
            get
            {
                return PEAccessService.UserHelper.HasAccount
                    ? PEAccessService.UserHelper.Username
                    : string.Empty;
            }
        }

        public bool IsEditingAccount
        {
            get
            {
                return _isEditingAccount;
            }
            set
            {
                _isEditingAccount = value;
                // Both the sign-in form and the account panel are bound to these values; the view
                // also watches IsEditingAccount to focus the username box.
                OnPropertysChanged("IsEditingAccount", "IsAccountShown", "CanCancelAccountEdit");
            }
        }

        public bool IsAccountShown
        {
            get
            {
                return !_isEditingAccount;
            }
        }

        public bool CanCancelAccountEdit
        {
            get
            {
                // Cancelling the edit only makes sense when there is a signed-in account to return
                // to.
                return PEAccessService.UserHelper.HasAccount;
            }
        }

        public string EditUsername
        {
            get
            {
                return _editUsername;
            }
            set
            {
                // Coalescing null to empty keeps the Trim and Length calls in CanLogin from
                // failing.
                _editUsername = value ?? string.Empty;
                OnPropertysChanged("EditUsername", "CanLogin");
            }
        }

        public string EditPassword
        {
            get
            {
                return _editPassword;
            }
            set
            {
                _editPassword = value ?? string.Empty;
                OnPropertysChanged("EditPassword", "CanLogin");
            }
        }

        public string PasswordPlaceholder
        {
            get
            {
                // With an account, an empty password keeps the stored one, because LoginExecute
                // overwrites the password only when one was typed.
                return PEAccessService.UserHelper.HasAccount
                    ? "Парола (без промяна)"
                    : "Парола";
            }
        }

        public bool CanLogin
        {
            get
            {
                // For example, username "  " trims to empty and gives false; username "user1" with
                // an empty password gives true only if an account already exists; any input gives
                // false while a check runs.
                return !_isCheckingLicense
                    && _editUsername.Trim().Length > 0
                    && (_editPassword.Length > 0 || PEAccessService.UserHelper.HasAccount);
            }
        }

        public bool IsCheckingLicense
        {
            get
            {
                return _isCheckingLicense;
            }
        }

        public bool CanCheckLicense
        {
            get
            {
                return !_isCheckingLicense;
            }
        }

        /// <summary>
        /// Състояние на лиценза за индикатора в Backstage: проверка, без вход,
        /// активен лиценз или грешка.
        /// </summary>
        public string LicenseState
        {
            get
            {
                // The check state comes first, so the shield pulses even when an account exists.
                // The XAML triggers match "checking", "ok" and "error", while "none" matches no
                // trigger and leaves the shield white with a gray outline.
                if (_isCheckingLicense)
                {
                    return "checking";
                }
                if (!PEAccessService.UserHelper.HasAccount)
                {
                    return "none";
                }
                return PEAccessService.UserHelper.IsPE4Active ? "ok" : "error";
            }
        }

        public string LicenseStateText
        {
            get
            {
                switch (LicenseState)
                {
                    case "checking":
                        return "Проверка…";
                    case "ok":
                        return "Активен";
                    case "error":
                        return "Няма лиценз";
                    // The default branch covers "none".
                    default:
                        return "Без вход";
                }
            }
        }

        /// <summary>
        /// Обяснението под редовете на акаунта според резултата от последната проверка.
        /// </summary>
        public string LicenseMessage
        {
            get
            {
                // An empty message makes HasLicenseMessage false, which hides the message block
                // during a check and when signed out.
                if (_isCheckingLicense || !PEAccessService.UserHelper.HasAccount)
                {
                    return string.Empty;
                }

                if (PEAccessService.UserHelper.IsPE4Active)
                {
                    return "Лицензът е активен за този компютър.";
                }

                // This branch is reached only for an inactive licence, and LastCheck picks the
                // explanation.
                switch (PEAccessService.UserHelper.LastCheck)
                {
                    case PEAccessService.LicenseCheckResult.WrongUser:
                        return "Грешно потребителско име или парола.";
                    case PEAccessService.LicenseCheckResult.NoConnection:
                        return "Сървърът за лицензи не отговаря. Проверете връзката с интернет и натиснете „Провери“.";
                    default:
                        return "Няма активен лиценз на Project Estimator за този компютър. Изпратете серийния номер на доставчика на програмата.";
                }
            }
        }

        public bool HasLicenseMessage
        {
            get
            {
                return LicenseMessage.Length > 0;
            }
        }

        public HomeCommand LoginCommand { get; set; }

        public HomeCommand CheckLicenseCommand { get; set; }

        public HomeCommand ChangeAccountCommand { get; set; }

        public HomeCommand CancelAccountEditCommand { get; set; }

        public HomeCommand LogoutCommand { get; set; }

        public HomeCommand ConfirmSerialChangeCommand { get; set; }

        public HomeCommand CancelSerialChangeCommand { get; set; }

        /// <summary>
        /// Актуализира всичко, което отразява състоянието на входа/лиценза — индикатора,
        /// съобщението, полетата и бутоните (вкл. IsDefault).
        /// </summary>
        private void RaiseLicenseProperties()
        {
            // Every name listed here depends on state outside this class, so it is re-raised as a
            // whole after a check, login, logout or serial change.
            OnPropertysChanged(new string[]
            {
                "HasAccount", "AccountUsername", "CanCancelAccountEdit", "PasswordPlaceholder",
                "CanLogin", "IsCheckingLicense", "CanCheckLicense",
                "LicenseState", "LicenseStateText", "LicenseMessage", "HasLicenseMessage",
                "SerialNumberSourceIndex", "SerialNumberSourceHint", "SerialNumber",
                "IsMacSourceChosen", "IsWindowsSourceChosen", "IsSerialChangePending",
                "UserFullName", "UserGroup", "UserLicense", "IsLicenseActive", "IsDefault"
            });
        }

        private void BeginLicenseCheck()
        {
            // A second request while a check is running is ignored instead of starting a parallel
            // CheckNow.
            if (_isCheckingLicense)
            {
                return;
            }

            _isCheckingLicense = true;
            // The flag is raised before the task starts so the UI shows "checking" and disables
            // the buttons at once.
            RaiseLicenseProperties();

            // CheckNow runs on the thread pool. The continuation's scheduler is captured here, so
            // this method must be called on the UI thread for the property updates to run there.
            System.Threading.Tasks.Task
                .Factory.StartNew(() => PEAccessService.UserHelper.CheckNow())
                .ContinueWith(task =>
                {
                    // A ContinueWith without options also runs after a faulted CheckNow, so the
                    // flag is always cleared.
                    _isCheckingLicense = false;
                    RaiseLicenseProperties();
                }, System.Threading.Tasks.TaskScheduler.FromCurrentSynchronizationContext());
        }

        private void LoginExecute()
        {
            if (!CanLogin)
            {
                return;
            }

            // The username is stored trimmed, and CanLogin has already ensured it is not empty.
            string typedUsername = _editUsername.Trim();
            UserSettings.Username = typedUsername;
            // An empty password leaves the saved one in place, which is what PasswordPlaceholder
            // tells the user.
            if (_editPassword.Length > 0)
            {
                UserSettings.Password = _editPassword;
            }

            TryExecute.ThisCode(() => Settings.Save(), "LoginExecute");
            // Clearing the buffer also makes the view empty its PasswordBox.
            EditPassword = string.Empty;
            IsEditingAccount = false;
            // The form is closed first, so the account panel with the "checking" indicator appears
            // while the stored credentials are checked.
            BeginLicenseCheck();
        }

        private void ChangeAccountExecute()
        {
            // The form is prefilled with the current username, but the password is never
            // prefilled.
            EditUsername = AccountUsername;
            EditPassword = string.Empty;
            IsEditingAccount = true;
        }

        private void CancelAccountEditExecute()
        {
            EditUsername = AccountUsername;
            EditPassword = string.Empty;
            // Without an account the form stays open, so cancelling cannot leave the user with
            // neither form nor account.
            IsEditingAccount = !PEAccessService.UserHelper.HasAccount;
        }

        private void LogoutExecute()
        {
            // Signing out writes the "public" credentials into the shared settings and saves them.
            UserSettings.Username = "public";
            UserSettings.Password = "public";
            TryExecute.ThisCode(() => Settings.Save(), "LogoutExecute");
            // Here CheckNow runs synchronously on the calling thread rather than through
            // BeginLicenseCheck, so the properties raised below already reflect its result.
            PEAccessService.UserHelper.CheckNow();

            EditUsername = string.Empty;
            EditPassword = string.Empty;
            IsEditingAccount = true;
            RaiseLicenseProperties();
        }

        private void ConfirmSerialChangeExecute()
        {
            // Confirming with nothing pending does nothing.
            if (_pendingSerialSource < 0)
            {
                return;
            }

            // Only 1 maps to Windows, and any other pending value maps to Mac.
            var newSource = _pendingSerialSource == 1
                ? PECore.MachineIdentitySource.WindowsInstallation
                : PECore.MachineIdentitySource.MacAddress;
            // The pending choice is cleared before the change, so the confirm buttons disappear on
            // the next refresh whatever ChangeSource does.
            _pendingSerialSource = -1;

            TryExecute.ThisCriticalCode("Смяна на серийния номер",
                () => PECore.MachineIdentityService.ChangeSource(newSource));
            // SerialNumber and the radio buttons are re-read here, so the new number is shown at
            // once.
            RaiseLicenseProperties();

            // Номерът се смени — старият регистриран в сървъра вече не важи до пререгистрация,
            // затова проверяваме пак веднага
            if (PEAccessService.UserHelper.HasAccount)
            {
                BeginLicenseCheck();
            }
        }

        private void CancelSerialChangeExecute()
        {
            // Dropping the pending choice makes the radio buttons fall back to the active source
            // on refresh.
            _pendingSerialSource = -1;
            RaiseLicenseProperties();
        }

        private void UserHelper_LicenseChanged()
        {
            if (_isCheckingLicense)
            {
                return; // след проверката свойствата се обновяват от BeginLicenseCheck
            }
            // A licence change made elsewhere refreshes the screen; during a check, the
            // continuation in BeginLicenseCheck refreshes it instead.
            RaiseLicenseProperties();
        }

        public string UserLicense
        {
            get
            {
                return PEAccessService.UserHelper.IsPE4Active
                    ? "Лицензът е активен"
                    : "Лицензът не е активен";
            }
        }

        /// <summary>
        /// Показваният сериен номер на машината.
        /// </summary>
        public string SerialNumber
        {
            get
            {
                // This is read on every get, so after a source change the refresh shows the new
                // value.
                return PECore.HardDiskHelper.HardDiskId;
            }
        }

        /// <summary>
        /// Източникът на серийния номер, който се използва в момента (Mac = 0, Windows = 1).
        /// </summary>
        public int SerialNumberSourceIndex
        {
            get
            {
                return (int)PECore.MachineIdentityService.Source;
            }
        }

        /// <summary>
        /// Избраният източник — първо непотвърденият избор, после вече използваният.
        /// Избор, различен от действащия, бележи смяна за потвърждение; избор пак върху
        /// действащия я отменя.
        /// </summary>
        private int ChosenSerialSource
        {
            get { return _pendingSerialSource >= 0 ? _pendingSerialSource : SerialNumberSourceIndex; }
            set
            {
                // For example, with the active source 0, choosing 1 stores pending 1 and shows the
                // confirm buttons; choosing 0 again stores -1 and hides them.
                _pendingSerialSource = value == SerialNumberSourceIndex ? -1 : value;
                OnPropertysChanged("IsMacSourceChosen", "IsWindowsSourceChosen", "IsSerialChangePending");
            }
        }

        public bool IsMacSourceChosen
        {
            get { return ChosenSerialSource == 0; }
            // False is ignored because unchecking the other radio button in the group pushes false
            // through its binding, and that must not clear the choice just made.
            set { if (value) ChosenSerialSource = 0; }
        }

        public bool IsWindowsSourceChosen
        {
            get { return ChosenSerialSource == 1; }
            set { if (value) ChosenSerialSource = 1; }
        }

        public bool IsSerialChangePending
        {
            get { return _pendingSerialSource >= 0; }
        }

        /// <summary>
        /// Обяснение под серийния номер според текущия източник.
        /// </summary>
        public string SerialNumberSourceHint
        {
            get
            {
                // The hint follows the active source, not a pending choice, so it changes only
                // after confirming.
                return PECore.MachineIdentityService.Source == PECore.MachineIdentitySource.WindowsInstallation
                    ? "Номерът не зависи от мрежовите карти. Сменя се само при преинсталиране на Windows."
                    : "Ако компютърът мени мрежовите си адаптери (VPN, докинг станция, виртуални машини), изберете „Инсталация на Windows“ и съобщете новия сериен номер за пререгистрация.";
            }
        }

        public UserModel UserSettings
        {
            // These settings properties pass straight through to the static Settings, so setting
            // them replaces the shared object for the whole program.
            get
            {
                return Settings.UserSettings;
            }
            set
            {
                Settings.UserSettings = value;
                OnPropertyChanged("UserSettings");
            }
        }

        public CalculationSettingsModel CalculationSettings
        {
            get
            {
                return Settings.CalculationSettings;
            }
            set
            {
                Settings.CalculationSettings = value;
                OnPropertyChanged("CalculationSettings");
            }
        }

        public EditModel EditSettings
        {
            get
            {
                return Settings.EditSettings;
            }
            set
            {
                Settings.EditSettings = value;
                OnPropertyChanged("EditSettings");
            }
        }

        public bool IsDefault
        {
            get
            {
                // This is true whenever the licence is not active, and it is re-raised with the
                // licence properties.
                return !PEAccessService.UserHelper.IsPE4Active;
            }
        }

        public string FullVersion
        {
            get
            {
                // The third part uses the "00" format, so a numeric sub-version 5 is shown as 05.
                string version = string.Format("{0}.{1}.{2:00}", _versionService.GetLatestVersion(),
                    _versionService.GetLatestCycle(), _versionService.GetLatestSubVersion());
                return version;
            }
        }

        public bool IsVideoCourseActive
        {
            get
            {
                return false;
            }
        }
        public HomeCommand SaveUserDataCommand { get; set; }

        public HomeCommand RunVersionDialogCommand { get; set; }
        public HomeCommand RunSynteticErrorCommand { get; set; }
        public HomeCommand RunCalculationSettingsCommand { get; set; }
        public HomeCommand SaveSerialNumberCommand { get; set; }
        public HomeCommand AssociateFilesCommand { get; set; }
        public HomeCommand CheckForUpdateCommand { get; set; }
        public HomeCommand ShowErrorLogCommand { get; set; }

        #region Methods

        public SettingsViewModel(PEModel.EstimatingModel estimatingModel, ValidationIterator validationIterator)
        {
            this._estimatingModel = estimatingModel;
            _validationIterator = validationIterator;
            _quantityRoundingValidation = new QuantityRoundingValidation();
            SaveUserDataCommand = new HomeCommand(SaveUserDataExecute);
            RunVersionDialogCommand = new HomeCommand(RunVersionDialogExecute);
            RunSynteticErrorCommand = new HomeCommand(RunSynteticErrorExecute);
            RunCalculationSettingsCommand = new HomeCommand(RunCalculationSettingsExecute);
            AssociateFilesCommand = new HomeCommand(AssociateFilesExecute);
            // Only update checks have a CanExecute; the enabled state of the account buttons comes
            // from bound properties such as CanLogin and CanCheckLicense.
            CheckForUpdateCommand = new HomeCommand(CheckForUpdateExecute, CheckForUpdateCanExecute);
            ShowErrorLogCommand = new HomeCommand(ShowErrorLogExecute);
            LoginCommand = new HomeCommand(LoginExecute);
            CheckLicenseCommand = new HomeCommand(BeginLicenseCheck);
            ChangeAccountCommand = new HomeCommand(ChangeAccountExecute);
            CancelAccountEditCommand = new HomeCommand(CancelAccountEditExecute);
            LogoutCommand = new HomeCommand(LogoutExecute);
            ConfirmSerialChangeCommand = new HomeCommand(ConfirmSerialChangeExecute);
            CancelSerialChangeCommand = new HomeCommand(CancelSerialChangeExecute);

            // This subscription keeps the backstage current when UserHelper reports a licence
            // change that did not start here.
            PEAccessService.UserHelper.LicenseChanged += UserHelper_LicenseChanged;
        }

        private void SaveUserDataExecute()
        {
            // ForceUpdate refreshes the user data first, then the four user-related properties are
            // raised.
            PEAccessService.UserHelper.ForceUpdate();
            OnPropertysChanged("UserFullName", "UserGroup", "UserLicense", "IsLicenseActive");
        }

        private void AssociateFilesExecute()
        {
            TryExecute.ThisCode(() =>
            {
                // The confirmation is inside the same lambda, so it is shown only if the
                // association call returns without throwing.
                PECommon.Services.FileAssociationService.AssociateForCurrentUser();
                MessageBox.Show("Файловете на Project Estimator (.pe7, .pe5, .pe4, .efo),\n" +
                    "графиците (.pegantt), базите с анализи (.xdb),\n" +
                    "количествата (.peq), актовете (.act), детайлите (.detail) и скриптовете (.pex)\n" +
                    "са асоциирани с програмата за текущия потребител.",
                    "Файлови асоциации",
                    MessageBoxButton.OK, MessageBoxImage.Information);
            });
        }

        private void RunVersionDialogExecute()
        {
            new VersionView().ShowDialog();
        }

        private void CheckForUpdateExecute()
        {
            string currentVersion = PEAccessService.UpdateService.CurrentVersion;
            PEAccessService.UpdateInfo updateInfo = null;

            // The flag disables the command through CheckForUpdateCanExecute until afterAction
            // clears it.
            IsCheckingForUpdate = true;
            TryExecute.ThisCode(
                () => updateInfo = new PEAccessService.UpdateService().CheckForUpdate(currentVersion),
                beforeAction: null,
                afterAction: () =>
                {
                    IsCheckingForUpdate = false;

                    // updateInfo stays null unless CheckForUpdate returns an object, and a null
                    // result is reported as already having the newest version.
                    if (updateInfo == null)
                    {
                        DialogService.Alert(string.Format("Използвате най-новата версия ({0}).", currentVersion),
                            "Проверка за нова версия", 400);
                        return;
                    }

                    UpdateView updateView = new UpdateView(updateInfo, currentVersion);
                    // The main window becomes the owner only when an Application instance exists.
                    if (System.Windows.Application.Current != null)
                    {
                        updateView.Owner = System.Windows.Application.Current.MainWindow;
                    }

                    updateView.ShowDialog();
                });
        }

        private bool CheckForUpdateCanExecute()
        {
            return !_isCheckingForUpdate;
        }

        private void ShowErrorLogExecute()
        {
            ErrorLogView.Run();
        }

        private void RunSynteticErrorExecute()
        {
            // This deliberately throws a WarningException inside TryExecute.ThisCode.
            TryExecute.ThisCode(() =>
            {
                throw new WarningException("Примерна системан грешка.");
            });
        }

        private void RunCalculationSettingsExecute()
        {
            // The dialog opens with the current rounding level and the two precision indexes from
            // the shared settings.
            CalculationView dialog = new CalculationView(Settings.CalculationSettings.CalculationRoundingLavel,
                    Settings.CalculationSettings.CalculationRoindingIndex, Settings.CalculationSettings.QuantityRoundingIndex);

            dialog.ShowDialog();

            // Values are copied back only when the dialog set DialogResult to true through Apply.
            if (dialog.DialogResult.HasValue)
            {
                if (dialog.DialogResult.Value)
                {
                    CalculationSettings.CalculationRoundingLavel = dialog.CalculationRoundingLavel;
                    CalculationSettings.CalculationRoindingIndex = dialog.CalculationIndex;
                    CalculationSettings.QuantityRoundingIndex = dialog.QuantityIndex;
                    // The model is updated before it is validated, so the rounding validation runs
                    // on the values produced with the new settings.
                    _estimatingModel.DeepUpdate();
                    _validationIterator.Validate(_estimatingModel, _quantityRoundingValidation);
                }
            }
        }

        #endregion Methods
    }
}
