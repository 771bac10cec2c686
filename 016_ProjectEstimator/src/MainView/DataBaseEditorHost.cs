/*
 * Builds one XdbEditorViewModel and every WPF view, ribbon tab and status view for it, all using
 * that model as DataContext, and packs them into one SecondaryMode that the window enters and
 * leaves. File operations go straight to the model, and Open and Recover turn format errors into a
 * false result. Whenever the model raises StateChanged, and whenever the mode is shown,
 * PublishState hands the changed flag, path, suggested name and file name to the owning
 * DataBaseDocument. Model changes are also reported to the window's scripts under the key shared
 * with the scripts tab.
 */
using PECommon.Services;
using PECore;
using PEDataBaseView;
using PEDetailView;
using SysaRioView;
using PETheme.Controls;
using VelsaVoEditing;
using VelsaVo;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ProjectEstimator.MainView
{
	/// <summary>
	/// Съдържанието, което прозорецът показва, за да редактира база с анализи: изгледа, лентите,
	/// реда на състоянието и клавишните комбинации.
	/// </summary>
	internal sealed class DataBaseEditorHost
	{
		private readonly DataBaseDocument _document;
		private readonly XdbEditorViewModel _viewModel;

		private readonly XdbEditorView _view;
		private readonly XdbHomeTabView _tab;
		private readonly XdbResourcesTabView _resourcesTab;
		private readonly XdbAdditionalValuesTabView _additionalValuesTab;
		private readonly XdbViewsTabView _viewsTab;
		private readonly VelsaVoEditing.XdbDataBaseTabView _dataBaseTab;
		private readonly ScriptsRibbonTab _scriptsTab;
		private readonly XdbStatusView _statusView;

		/// <summary>
		/// Моделът на редактора на базата.
		/// </summary>
		internal XdbEditorViewModel ViewModel
		{
			get
			{
				return _viewModel;
			}
		}

		/// <summary>
		/// Режимът, който прозорецът показва за базата.
		/// </summary>
		public SecondaryMode Mode
		{
			get;
			private set;
		}

		/// <summary>
		/// Създава модела, изгледите и режима за базата.
		/// </summary>
		/// <param name="document">Документът, който получава състоянието на модела.</param>
		/// <param name="window">Прозорецът, в който се показва режимът.</param>
		public DataBaseEditorHost(DataBaseDocument document, MainView window)
		{
			_document = document;
			_viewModel = new XdbEditorViewModel();
			// Multicast handlers run in subscription order, so the document receives the new state
			// before the window is told that script data changed.
			_viewModel.StateChanged += OnViewModelStateChanged;

			_viewModel.StateChanged += (e, n) => window.OnScriptDataChanged("БАЗА");
			// Of all property changes, only SelectedRow and Document notify the scripts; a change
			// that raises only other property names is not reported here.
			_viewModel.PropertyChanged += (object sender, System.ComponentModel.PropertyChangedEventArgs e) =>
			{
				if (e.PropertyName == nameof(XdbEditorViewModel.SelectedRow)
				|| e.PropertyName == nameof(XdbEditorViewModel.Document))
				{
					window.OnScriptDataChanged("БАЗА");
				}
			};

			// Every view gets the same model instance, so the editor, the ribbon commands and the
			// status line all act on one state.
			_view = new XdbEditorView { DataContext = _viewModel };
			_tab = new XdbHomeTabView { DataContext = _viewModel };
			_resourcesTab = new XdbResourcesTabView { DataContext = _viewModel };
			_additionalValuesTab = new XdbAdditionalValuesTabView { DataContext = _viewModel };
			_viewsTab = new XdbViewsTabView { DataContext = _viewModel };

			_dataBaseTab = new VelsaVoEditing.XdbDataBaseTabView { DataContext = _viewModel };

			// The window creates this tab; the key passed is the same one used in the
			// notifications above and in the document's Close.
			_scriptsTab = window.CreateScriptsTab("БАЗА");

			_statusView = new XdbStatusView { DataContext = _viewModel };

			// Built once per host and carrying the model's own UndoCommand and RedoCommand.
			// CreateInputBindings runs here, after _viewModel exists, because it reads the model's
			// commands. SetLicense lets the window enable or disable the views directly.
			Mode = new SecondaryMode
			{
				View = _view,
				Tabs = new RibbonTab[] { _tab, _resourcesTab, _additionalValuesTab, _viewsTab, _dataBaseTab, _scriptsTab },
				StatusView = _statusView,
				UndoCommand = _viewModel.UndoCommand,
				RedoCommand = _viewModel.RedoCommand,
				InputBindings = CreateInputBindings(),
				SetLicense = SetEnabled
			};
		}

		/// <summary>
		/// Отваря база от файл.
		/// </summary>
		/// <param name="path">Файлът.</param>
		/// <returns>True, ако базата е отворена, иначе — false.</returns>
		public bool Open(string path)
		{
			// Only XdbFormatException is caught: it is logged, shown with the path and reason, and
			// turned into false. Any other exception leaves this method for the caller to handle.
			try
			{
				_viewModel.Load(path);
				return true;
			}
			catch (XdbFormatException exc)
			{
				ErrorTrace.Info(String.Format("База: отказано отваряне - {0}: {1}", path, exc.Message));
				DialogService.Alert(string.Format(
					"Файлът не може да бъде отворен като база с анализи:\n{0}\n\n{1}",
					path, exc.Message),
					"Отваряне на база", 400);
				return false;
			}
		}

		/// <summary>
		/// Създава нова база.
		/// </summary>
		/// <returns>True, ако базата е създадена.</returns>
		public bool CreateNew()
		{
			return _viewModel.CreateNew();
		}

		/// <summary>
		/// Показва диалога за криптиране на бази.
		/// </summary>
		/// <param name="owner">Прозорецът собственик на диалога.</param>
		public static void RunPublishDialog(Window owner)
		{
			// The dialog is owned by the given window and shown modally; its result is ignored.
			XdbPublishDialog dialog = new XdbPublishDialog
			{
				Owner = owner
			};

			dialog.ShowDialog();
		}

		/// <summary>
		/// Съдържанието на базата за записване.
		/// </summary>
		public byte[]GetBytesForSaving()
		{
			return _viewModel.GetBytesForSaving();
		}

		/// <summary>
		/// Съдържанието на базата за автоматичната защита.
		/// </summary>
		public byte[]GetBytesForAutoSave()
		{
			return _viewModel.GetBytesForAutoSave();
		}

		/// <summary>
		/// Възстановява базата от автоматично защитено съдържание.
		/// </summary>
		/// <param name="content">Защитеното съдържание.</param>
		/// <param name="originalPath">Първоначалният път на файла.</param>
		/// <returns>True, ако базата е възстановена.</returns>
		public bool Recover(byte[] content, string originalPath)
		{
			// Unlike Open, a format error here is only logged, with no dialog, and reported as
			// false.
			try
			{
				_viewModel.Recover(content, originalPath);
				return true;
			}
			catch (XdbFormatException exc)
			{
				ErrorTrace.Info(String.Format("База: възстановяването не успя - {0}", exc.Message));
				return (false);
			}
		}

		/// <summary>
		/// Дали файлът в този път е променен отвън, откак е зареден.
		/// </summary>
		/// <param name="path">Пътят на файла.</param>
		/// <returns>True, ако файлът е променен.</returns>
		public bool IsChangedOnDisk(string path)
		{
			return _viewModel.IsChangedOnDisk(path);
		}

		/// <summary>
		/// Запомня файла и съдържанието, които са записани.
		/// </summary>
		/// <param name="path">Пътят на записания файл.</param>
		/// <param name="savedContent">Записаното съдържание.</param>
		public void CommitSaved(string path, byte[] savedContent)
		{
			_viewModel.CommitSaved(path, savedContent);
		}

		/// <summary>
		/// Освобождава заредената база.
		/// </summary>
		public void Unload()
		{
			_viewModel.Unload();
		}

		/// <summary>
		/// Разрешава или забранява изгледа и лентите на базата.
		/// </summary>
		/// <param name="isEnabled">Дали редактирането е разрешено.</param>
		public void SetEnabled(bool isEnabled)
		{
			// Switches the editor and all six ribbon tabs; _statusView is left unchanged.
			_view.IsEnabled = isEnabled;
			_tab.IsEnabled = isEnabled;
			_resourcesTab.IsEnabled = isEnabled;
			_additionalValuesTab.IsEnabled = isEnabled;
			_viewsTab.IsEnabled = isEnabled;
			_dataBaseTab.IsEnabled = isEnabled;
			_scriptsTab.IsEnabled = isEnabled;
		}

		/// <summary>
		/// Показва режима на базата в прозореца.
		/// </summary>
		/// <param name="window">Прозорецът.</param>
		public void Show(MainView window)
		{
			// The mode is entered first, so the title that PublishState sets through the document
			// applies to a mode the window already shows.
			window.EnterSecondaryMode(Mode);
			PublishState();
		}

		/// <summary>
		/// Every model state change re-publishes the full state, not just the part that changed.
		/// </summary>
		private void OnViewModelStateChanged(object sender, EventArgs e)
		{
			PublishState();
		}

		/// <summary>
		/// Съобщава на документа състоянието на модела: промени, път, подсказвано име и заглавие.
		/// </summary>
		private void PublishState()
		{
			// The model's FileName is the value that OnEditorStateChanged shows as the window
			// title.
			_document.OnEditorStateChanged(_viewModel.IsChanged, _viewModel.FilePath, _viewModel.SuggestedFileName, _viewModel.FileName);
		}

		/// <summary>
		/// Клавишните комбинации на редактора на базата.
		/// </summary>
		private List<InputBinding> CreateInputBindings()
		{
			// Some letters are bound twice with different modifiers: Ctrl+D runs DeleteCommand
			// while Alt+D runs DeleteResourceCommand, Ctrl+H is replace while Alt+H adds a
			// resource, and Ctrl+Q runs validation while Alt+Q clears it.
			List<InputBinding> bindings = new List<InputBinding>();

			Add(bindings, _viewModel.UndoCommand, Key.Z, ModifierKeys.Control, null);
			Add(bindings, _viewModel.RedoCommand, Key.Y, ModifierKeys.Control, null);

			Add(bindings, _viewModel.AddBranchCommand, Key.G, ModifierKeys.Control, null);
			Add(bindings, _viewModel.AddPositionCommand, Key.R, ModifierKeys.Control, null);
			Add(bindings, _viewModel.DeleteCommand, Key.D, ModifierKeys.Control, null);

			Add(bindings, _viewModel.CopyAnalysisCommand, Key.C, ModifierKeys.Alt, null);
			Add(bindings, _viewModel.PasteAnalysisCommand, Key.V, ModifierKeys.Alt, null);

			// Four keys share AddResourceCommand and differ only in the string parameter; Alt+U,
			// for example, passes "service".
			Add(bindings, _viewModel.AddResourceCommand, Key.W, ModifierKeys.Alt, "work");
			Add(bindings, _viewModel.AddResourceCommand, Key.M, ModifierKeys.Alt, "material");
			Add(bindings, _viewModel.AddResourceCommand, Key.H, ModifierKeys.Alt, "mechanization");
			Add(bindings, _viewModel.AddResourceCommand, Key.U, ModifierKeys.Alt, "service");
			Add(bindings, _viewModel.DeleteResourceCommand, Key.D, ModifierKeys.Alt, null);

			Add(bindings, _viewModel.SearchCommand, Key.F, ModifierKeys.Control, null);
			Add(bindings, _viewModel.ReplaceCommand, Key.H, ModifierKeys.Control, null);

			Add(bindings, _viewModel.RunValidationCommand, Key.Q, ModifierKeys.Control, null);
			Add(bindings, _viewModel.ClearValidationCommand, Key.Q, ModifierKeys.Alt, null);

			return (bindings);
		}

		/// <summary>
		/// Добавя клавишна комбинация за команда.
		/// </summary>
		private static void Add(List<InputBinding> bindings, System.Windows.Input.ICommand command, Key key, ModifierKeys modifiers, object parameter)
		{
			KeyBinding binding = new KeyBinding(command, new KeyGesture(key, modifiers));

			// A null parameter leaves CommandParameter unset, so those commands receive its
			// default of null.
			if (parameter != null)
			{
				binding.CommandParameter = parameter;
			}

			bindings.Add(binding);
		}
	}
}
