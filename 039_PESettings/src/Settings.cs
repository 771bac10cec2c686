/*
 * Central static access point for application-wide settings: product name, file-dialog filters,
 * per-user data folders, and the persisted settings models, each paired with its own XML file
 * under ApplicationDataPath. Load reads every model through XMLSerializingService and assigns it
 * through a setter that turns null into a new instance, and Save writes each back to its file.
 * Load must run before the models are relied on: the User, Calculation, Edit and Dimension getters
 * hand out a new unstored instance while their field is null, whereas CompanyProfile, FileHistory
 * and FloatingPointSettings create and keep one.
 */
using PECore;
using PEDimesionService;
using PEVersionService;
using System;
using System.IO;

namespace PESettings
{
    public static class Settings
    {
        /// <summary>
        /// Created once with the class and used by AppName on every read.
        /// </summary>
        private static ProjectEstimatorVersionService _versionService = new ProjectEstimatorVersionService();

        #region Application settings
        public static string AppName
        {
            get
            {
                // The version is fetched on every read, so the name, and the folder built from it,
                // follow whatever version the service reports.
                var estimatorName = "Project Estimator";
                var patchSpecification = string.Empty;
                return $"{estimatorName} {_versionService.GetLatestVersion()}{patchSpecification}";
            }
        }

        public static string FileExstensionsFilter
        {
            get
            {
                // File-dialog filter syntax: description and pattern pairs joined by vertical
                // bars, shown in the dialog in this order.
                return "Файлове на Project Estimator 7 (*.pe7)|*.pe7|" +
                    "Файлове на Project Estimator 5 - 6 (*.pe5)|*.pe5|" +
                    "Файлове на Project Estimator 4 (*.pe4)|*.pe4|" +
                    "Файлове на Project Estimator 1, 2 и 3 (*.efo)|*.efo|" +
                    "Всички файлове (*.*)|*.*";
            }
        }

        public static string PEFileExstensionsFilter
        {
            get
            {
                return "Файлове на Project Estimator 7 (*.pe7)|*.pe7|" +
                    "Project Estimator 5 - стар формат, без актуване (*.pe5)|*.pe5";
            }
        }

        public static string ExcelExtensionsFilter
        {
            get
            {
                return "Excel файлове (*.xlsx)|*.xlsx|Всички файлове (*.*)|*.*";
            }
        }
        public static string PdfExtensionsFilter
        {
            get
            {
                return "PDF файлове (*.pdf)|*.pdf|Всички файлове (*.*)|*.*";
            }
        }

        public static string ApplicationDataPath
        {
            get
            {
                // The settings folder is a subfolder of the user's application data folder named
                // after AppName, which includes the version, so each version gets its own settings
                // folder; it is created on demand on every read.
                var applicationData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                applicationData = Path.Combine(applicationData, AppName);
                if (!Directory.Exists(applicationData)) Directory.CreateDirectory(applicationData);

                return applicationData;
            }
        }

        public static string TempPath
        {
            get
            {
                // Temp lives inside the per-version data folder, which reading ApplicationDataPath
                // creates first.
                var tempPath = Path.Combine(ApplicationDataPath, "Temp");
                if (!Directory.Exists(tempPath)) Directory.CreateDirectory(tempPath);

                return tempPath;
            }
        }

        #endregion

        #region Saved Settings models

        #region User
        private static UserModel _userSettings;
        public static UserModel UserSettings
        {
            get
            {
                // While no model is assigned, each read returns a different new UserModel, so
                // changes made to it are not kept.
                if (_userSettings == null) return new UserModel();
                else return _userSettings;
            }
            set
            {
                // Null is replaced with a new model, so after an assignment the field is never
                // null.
                _userSettings = value == null ? new UserModel() : value;
            }
        }

        public static string UserSettingsPath
        {
            get
            {
                return Path.Combine(ApplicationDataPath, "settings.user.xml");
            }
        }
        #endregion

        #region Calculation
        private static CalculationSettingsModel _calculationSettings;
        public static CalculationSettingsModel CalculationSettings
        {
            get
            {
                // Same rule as UserSettings: a new unstored model per read until one is assigned.
                if (_calculationSettings == null) return new CalculationSettingsModel();
                else return _calculationSettings;
            }
            set
            {
                _calculationSettings = value == null ? new CalculationSettingsModel() : value;
            }
        }

        public static string CalculationSettingsPath
        {
            get
            {
                return Path.Combine(ApplicationDataPath, "settings.calculation.xml");
            }
        }
        #endregion

        #region Company
        private static CompanyProfileModel _companyProfile;
        public static CompanyProfileModel CompanyProfile
        {
            get
            {
                // Unlike the user and calculation getters, a missing profile is created and
                // stored, so edits to it persist across reads.
                if (_companyProfile == null)
                {
                    _companyProfile = new CompanyProfileModel();
                }

                return _companyProfile;
            }
            set
            {
                _companyProfile = value == null ? new CompanyProfileModel() : value;
            }
        }

        public static void SaveCompanyProfile()
        {
            // Writes only the company profile, leaving the other settings files untouched.
            XMLSerializingService.SerializeObject(CompanyProfile, CompanyProfilePath);
        }

        public static string CompanyProfilePath
        {
            get
            {
                return Path.Combine(ApplicationDataPath, "settings.company.xml");
            }
        }
        #endregion

        #region Edit
        private static EditModel _editSettings;
        public static EditModel EditSettings
        {
            get
            {
                if (_editSettings == null) return new EditModel();
                else return _editSettings;
            }
            set
            {
                _editSettings = value == null ? new EditModel() : value;
            }
        }

        public static string EditSettingsPath
        {
            get
            {
                return Path.Combine(ApplicationDataPath, "settings.edit.xml");
            }
        }
        #endregion

        #region FileHistory
        private static FileHistoryModel _fileHistory;
        public static FileHistoryModel FileHistory
        {
            get
            {
                if (_fileHistory == null)
                {
                    // Created and stored on first read, so history pushed before Load is kept in
                    // this instance until Load replaces it.
                    _fileHistory = new FileHistoryModel();
                }

                return _fileHistory;
            }
            set
            {
                _fileHistory = value == null ? new FileHistoryModel() : value;
            }
        }

        public static void SaveFileHistory()
        {
            // Writes only the file history, leaving the other settings files untouched.
            XMLSerializingService.SerializeObject(FileHistory, FileHistoryPath);
        }

        public static string FileHistoryPath
        {
            get
            {
                return Path.Combine(ApplicationDataPath, "settings.history.file.xml");
            }
        }
        #endregion

        #region Dimension
        private static DimensionSettingsModel _dimensionSettings;
        public static DimensionSettingsModel DimensionSettings
        {
            get
            {
                // Returns a new unstored model while none is assigned, like the user getter.
                if (_dimensionSettings == null) return new DimensionSettingsModel();
                else return _dimensionSettings;
            }
            set
            {
                _dimensionSettings = value == null ? new DimensionSettingsModel() : value;
            }
        }

        public static string DimensionSettingsPath
        {
            get
            {
                return Path.Combine(ApplicationDataPath, "settings.dimension.xml");
            }
        }
        #endregion

        #endregion

        #region Property dont not saved
        /// <summary>
        /// Not part of Load or Save; the format strings are rebuilt from code on each run.
        /// </summary>
        private static FloatingPointSettings _floatingPointSettings;
        public static FloatingPointSettings FloatingPointSettings
        {
            get
            {
                if (_floatingPointSettings == null)
                {
                    _floatingPointSettings = new FloatingPointSettings();
                }

                return _floatingPointSettings;
            }
            set
            {
                _floatingPointSettings = value == null ? new FloatingPointSettings() : value;
            }
        }
        #endregion

        #region Methods
        public static void Load()
        {
            // Each model is read from its file; the existence flag and a default factory are
            // handed to the service, and the setter replaces any null result with a new instance.
            UserSettings = XMLSerializingService.DeSerializeObject(UserSettingsPath, File.Exists(UserSettingsPath), () => new UserModel());
            CalculationSettings = XMLSerializingService.DeSerializeObject(CalculationSettingsPath, File.Exists(CalculationSettingsPath), () => new CalculationSettingsModel());
            EditSettings = XMLSerializingService.DeSerializeObject(EditSettingsPath, File.Exists(EditSettingsPath), () => new EditModel());
            FileHistory = XMLSerializingService.DeSerializeObject(FileHistoryPath, File.Exists(FileHistoryPath), () => new FileHistoryModel());
            // EditSettings is loaded just above, so the configured recent-file count is known
            // here; assigning Limit trims the history at once, and a count of zero or less leaves
            // the limit at 10.
            FileHistory.Limit = Settings.EditSettings.NumberOfLastOpenedFiles;
            DimensionSettings = XMLSerializingService.DeSerializeObject(DimensionSettingsPath, File.Exists(DimensionSettingsPath), () => new DimensionSettingsModel());
            // Whether the file is missing, holds no groups or gives a null list, the result is the
            // two default Cyrillic groups.
            if (DimensionSettings.Groups == null || DimensionSettings.Groups.Count == 0)
            {
                DimensionSettingsHelper.RestoreDefaultDimensionSettings();

            }
            CompanyProfile = XMLSerializingService.DeSerializeObject(CompanyProfilePath, File.Exists(CompanyProfilePath), () => new CompanyProfileModel());
        }

        public static void Save()
        {
            // Writes all six persisted models, each to its own file, in the same order Load reads
            // them.
            XMLSerializingService.SerializeObject(UserSettings, UserSettingsPath);
            XMLSerializingService.SerializeObject(CalculationSettings, CalculationSettingsPath);
            XMLSerializingService.SerializeObject(EditSettings, EditSettingsPath);
            XMLSerializingService.SerializeObject(FileHistory, FileHistoryPath);
            XMLSerializingService.SerializeObject(DimensionSettings, DimensionSettingsPath);
            XMLSerializingService.SerializeObject(CompanyProfile, CompanyProfilePath);


        }
        #endregion
    }
}
