/*
 * Holds the estimate model and every editing panel's view model as bindable properties, and
 * provides undo and redo for the estimate. The constructor only stores the panels it is given. Its
 * one real piece of work is to bind the static UndoRedoExtension to the estimate model, set the
 * stack depth from the edit settings and subscribe to stack changes. Undo and redo then act
 * through that shared static stack. Each stack change makes both commands re-check whether they
 * can run.
 */
using PECore;
using PEDataBaseView;
using PEDimesionService;
using PEEstimatingEditing;
using PEExportView;
using PEFiles;
using PEHelp;
using PEImportView;
using PEModel;
using PERowEditing;
using PEResourceEditing.ResourcesTab;
using PESchedulingView;
using PESettings;
using PESettingsView;
using PETaskEditing;
using PEValidationService;
using System;
using System.Windows;

namespace ProjectEstimator.MainView
{
	public class MainViewModel : ViewModelBase
	{
		#region Properties -----------------------
		private EstimatingModel _estimatingModel;
		public EstimatingModel EstimatingModel
		{
			get
			{
				return _estimatingModel;
			}

			set
			{
				SetProperty(ref _estimatingModel, value);
			}
		}

		private DimensionService _dimensionService;
		public DimensionService DimensionService
		{
			get
			{
				return _dimensionService;
			}

			set
			{
				SetProperty(ref _dimensionService, value);
			}
		}

		private RowsTabViewModel _rowsTabViewModel;
		public RowsTabViewModel RowsTabViewModel
		{
			get
			{
				return _rowsTabViewModel;
			}

			set
			{
				SetProperty(ref _rowsTabViewModel, value);
			}
		}

		private ResourcesTabViewModel _resourcesTabViewModel;
		public ResourcesTabViewModel ResourcesTabViewModel
		{
			get
			{
				return _resourcesTabViewModel;
			}

			set
			{
				SetProperty(ref _resourcesTabViewModel, value);
			}
		}

		private EstimatingInformationViewModel _estimatingInformationViewModel;
		public EstimatingInformationViewModel EstimatingInformationViewModel
		{
			get
			{
				return _estimatingInformationViewModel;
			}

			set
			{
				SetProperty(ref _estimatingInformationViewModel, value);
			}
		}

		private AdditionalValuesViewModel _additionalValuesViewModel;
		public AdditionalValuesViewModel AdditionalValuesViewModel
		{
			get
			{
				return _additionalValuesViewModel;
			}

			set
			{
				SetProperty(ref _additionalValuesViewModel, value);
			}
		}

		private TaskBackstageViewModel _taskBackstageViewModel;
		public TaskBackstageViewModel TaskBackstageViewModel
		{
			get
			{
				return _taskBackstageViewModel;
			}

			set
			{
				SetProperty(ref _taskBackstageViewModel, value);
			}
		}

		private ViewTabViewModel _viewStateModel;
		public ViewTabViewModel ViewStateViewModel
		{
			get
			{
				return _viewStateModel;
			}

			set
			{
				SetProperty(ref _viewStateModel, value);
			}
		}

		private FileSystemViewModel _fileSystemViewModel;
		public FileSystemViewModel FileSystemViewModel
		{
			get
			{
				return _fileSystemViewModel;
			}

			set
			{
				SetProperty(ref _fileSystemViewModel, value);
			}
		}

		/// <summary>
		/// Read straight from the static Settings on every get, with no backing field, so this
		/// class never raises a change notification for it.
		/// </summary>
		public string ApplicationTitle
		{
			get
			{
				return Settings.AppName;
			}
		}

		private SettingsViewModel _settingsViewModel;
		public SettingsViewModel SettingsViewModel
		{
			get
			{
				return _settingsViewModel;
			}

			set
			{
				SetProperty(ref _settingsViewModel, value);
			}
		}

		private ImportViewModel _importViewModel;
		public ImportViewModel ImportViewModel
		{
			get
			{
				return _importViewModel;
			}
			set
			{
				SetProperty(ref _importViewModel, value);
			}
		}

		private ExportTabViewModel _exportTabViewModel;
		public ExportTabViewModel ExportTabViewModel
		{
			get
			{
				return _exportTabViewModel;
			}
			set
			{
				SetProperty(ref _exportTabViewModel, value);
			}
		}

		private DataBaseTabViewModel _dataBaseTabViewModel;
		public DataBaseTabViewModel DataBaseTabViewModel
		{
			get
			{
				return _dataBaseTabViewModel;
			}

			set
			{
				SetProperty(ref _dataBaseTabViewModel, value);
			}
		}

		private HelpTabViewModel _helpTabViewModel;
		public HelpTabViewModel HelpTabViewModel
		{
			get
			{
				return _helpTabViewModel;
			}

			set
			{
				SetProperty(ref _helpTabViewModel, value);
			}
		}

		private PEActingView.ActingViewModel _actingViewModel;
		public PEActingView.ActingViewModel ActingViewModel
		{
			get
			{
				return _actingViewModel;
			}

			set
			{
				SetProperty(ref _actingViewModel, value);
			}
		}

		private PEExportView.ActingExportTabViewModel _actingExportTabViewModel;
		public PEExportView.ActingExportTabViewModel ActingExportTabViewModel
		{
			get
			{
				return _actingExportTabViewModel;
			}
			set
			{
				SetProperty(ref _actingExportTabViewModel, value);
			}
		}

		private SchedulingViewModel _schedulingViewModel;
		public SchedulingViewModel SchedulingViewModel
		{
			get
			{
				return _schedulingViewModel;
			}

			set
			{
				SetProperty(ref _schedulingViewModel, value);
			}
		}

		/// <summary>
		/// Returns the shared Settings.EditSettings object itself, the same object the constructor
		/// reads the undo depth from.
		/// </summary>
		public EditModel EditSettings
		{
			get
			{
				return Settings.EditSettings;
			}
		}

		/// <summary>
		/// Assigned at the end of the constructor and null until then, which the stack-change
		/// handler allows for.
		/// </summary>
		public PECore.HomeCommand UndoCommand { get; set; }

		public PECore.HomeCommand RedoCommand { get; set; }

		private bool _isBackstageOpen;
		public bool IsBackstageOpen
		{
			get => _isBackstageOpen;
			// Unlike the other properties, this setter calls OnPropertyChanged directly instead of
			// SetProperty, so it notifies on every assignment, even when the value is unchanged.
			set
			{
				_isBackstageOpen = value;
				OnPropertyChanged();
			}
		}

		#endregion

		#region Constructor
		public MainViewModel(EstimatingModel estimatingModel,
			DimensionService dimensionService,
			RowsTabViewModel rowsTabViewModel,
			ResourcesTabViewModel resourcesTabViewModel,
			EstimatingInformationViewModel estimatingInformationViewModel,
			AdditionalValuesViewModel аdditionalValuesViewModel,
			TaskBackstageViewModel taskBackstageViewModel,
			ViewTabViewModel viewStateModel,
			FileSystemViewModel fileSystemViewModel,
			SettingsViewModel settingsViewModel,
			ImportViewModel importViewModel,
			ExportTabViewModel exportTabViewModel,
			DataBaseTabViewModel dataBaseTabViewModel,
			HelpTabViewModel helpTabViewModel,
			PEActingView.ActingViewModel actingViewModel,
			ActingExportTabViewModel actingExportTabViewModel,
			SchedulingViewModel schedulingViewModel)
		{
			EstimatingModel = estimatingModel;
			// Binds the static undo/redo stack to this estimate model before anything else touches
			// it; because the members are static, their state is shared with every other caller in
			// the program.
			UndoRedoExtension.Init(EstimatingModel);
			// The depth is read only once, here; a later change to NumberOfUndoMoves does not
			// reach the stack through this class.
			UndoRedoExtension.LimitUndoRedo = Settings.EditSettings.NumberOfUndoMoves;
			// Subscribing before AddChange means any notification raised by that first AddChange
			// already reaches OnUndoRedoStackIsChanged.
			UndoRedoExtension.StackIsChanged += OnUndoRedoStackIsChanged;
			UndoRedoExtension.AddChange();

			DimensionService = dimensionService;
			RowsTabViewModel = rowsTabViewModel;
			ResourcesTabViewModel = resourcesTabViewModel;
			EstimatingInformationViewModel = estimatingInformationViewModel;
			AdditionalValuesViewModel = аdditionalValuesViewModel;
			TaskBackstageViewModel = taskBackstageViewModel;
			ViewStateViewModel = viewStateModel;
			FileSystemViewModel = fileSystemViewModel;
			SettingsViewModel = settingsViewModel;
			ImportViewModel = importViewModel;
			ExportTabViewModel = exportTabViewModel;
			DataBaseTabViewModel = dataBaseTabViewModel;
			HelpTabViewModel = helpTabViewModel;
			ActingViewModel = actingViewModel;
			ActingExportTabViewModel = actingExportTabViewModel;
			SchedulingViewModel = schedulingViewModel;

			// The commands are created last, after the stack is set up, and take their can-execute
			// checks from the static counters.
			UndoCommand = new PECore.HomeCommand(UndoExecute, UndoCanExecute);
			RedoCommand = new PECore.HomeCommand(RedoExecute, RedoCanExecute);
		}

		/// <summary>
		/// If the event fires from AddChange inside the constructor, UndoCommand and RedoCommand do
		/// not exist yet, hence the null-conditional calls; afterwards it makes both commands
		/// re-run their can-execute checks.
		/// </summary>
		private void OnUndoRedoStackIsChanged(object sender, EventArgs e)
		{
			UndoCommand?.RaiseCanExecuteChanged();
			RedoCommand?.RaiseCanExecuteChanged();
		}
		#endregion

		#region Command actions

		private void UndoExecute()
		{
			// Undo and the status refresh share one delegate inside TryExecute.ThisCode, so if
			// Undo throws, RaiseStatusProperties is not reached.
			TryExecute.ThisCode(() =>
			{
				UndoRedoExtension.Undo();
				EstimatingModel.RaiseStatusProperties();
			});
		}

		/// <summary>
		/// The command is enabled only while the shared stack holds at least one undo entry; with
		/// UndoCount at 0 it is disabled.
		/// </summary>
		private bool UndoCanExecute()
		{
			return UndoRedoExtension.UndoCount > 0;
		}

		private void RedoExecute()
		{
			// Mirrors UndoExecute: redo first, then RaiseStatusProperties on the estimate model,
			// both in one delegate.
			TryExecute.ThisCode(() =>
			{
				UndoRedoExtension.Redo();
				EstimatingModel.RaiseStatusProperties();
			});
		}

		/// <summary>
		/// Same rule as UndoCanExecute, applied to RedoCount.
		/// </summary>
		private bool RedoCanExecute()
		{
			return UndoRedoExtension.RedoCount > 0;
		}
		#endregion
	}
}
