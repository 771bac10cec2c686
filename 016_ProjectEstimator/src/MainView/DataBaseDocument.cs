/*
 * Keeps the window-side state of the analysis-database document and forwards every file operation
 * to a DataBaseEditorHost, which GetHost creates on first need and then reuses. Open, CreateNew
 * and Recover share one pattern: the host call runs inside a TryExecute wrapper, and only on
 * success does Activate mark the document active, enter the host's mode and raise StateChanged.
 * State flows back through OnEditorStateChanged, which stores the changed flag, path and suggested
 * name and updates the title while the document is active. Close reverses Activate but keeps the
 * host for the next opening.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using PECommon.Services;
using PECore;
using VelsaVoEditing;

namespace ProjectEstimator.MainView
{
	/// <summary>
	/// Документ за работа с потребителски бази с анализи — вторият документ на програмата (след
	/// Сметка). Редакторът му е в VelsaVoEditing; всичко, което той умее сам, се поддържа от него —
	/// <see cref="XdbEditorViewModel.Recover"/>, <see cref="XdbEditorViewModel.CommitSaved"/>,
	/// <see cref="XdbEditorViewModel.IsChangedOnDisk"/>, — докато тук остава само онова, което изисква
	/// прозорец: лентата, показването на документа и състоянието му.
	/// </summary>
	/// <remarks>
	/// Документът е тънка обвивка — той няма нито модела, нито правилата на базата; всичко това живее в
	/// <see cref="XdbEditorViewModel"/>, а този клас само превежда операциите на прозореца към него и
	/// включва документа в общата обработка на грешките, в общата автоматична защита и в общото
	/// държание при затваряне.
	/// </remarks>
	internal sealed class DataBaseDocument : ISecondaryDocument
	{
		/// <summary>
		/// Прозорецът, в чиито режими този документ се показва.
		/// </summary>
		private readonly MainView _window;

		/// <summary>
		/// Редакторът с лентите и изгледите на базата. Създава се при първото нужно отваряне.
		/// </summary>
		private DataBaseEditorHost _host;

		/// <summary>
		/// Дали базата е показана като втори документ. Документът се появява, когато се отвори базата, и
		/// изчезва, когато тя се затвори.
		/// </summary>
		private bool _isActive;

		/// <summary>
		/// Дали в базата има промени, които не са записани.
		/// </summary>
		private bool _isChanged;

		/// <summary>
		/// Моделът на редактора на базата.
		/// </summary>
		internal XdbEditorViewModel ViewModel
		{
			get
			{
				// До първото отваряне няма нито host, нито модел.
				if (_host == null)
				{
					return null;
				}

				return _host.ViewModel;
			}
		}

		// Пътят на файла и подсказваното му име при записване се държат тук и се актуализират, когато
		// моделът извика OnEditorStateChanged.
		private string _filePath = string.Empty;
		private string _suggestedFileName = string.Empty;

		/// <summary>
		/// Създава документа. В този момент няма файл; редакторът се създава при първото отваряне.
		/// </summary>
		/// <param name="window">Прозорецът, чиито режими този документ показва.</param>
		public DataBaseDocument(MainView window)
		{
			_window = window;
		}

		/// <summary>
		/// <see cref="ISecondaryDocument.Extension"/> на базите е „xdb“.
		/// </summary>
		public string Extension
		{
			get
			{
				return "xdb";
			}
		}

		/// <summary>
		/// <see cref="ISecondaryDocument.FileFilter"/> при записване на база.
		/// </summary>
		public string FileFilter
		{
			get
			{
				return "Бази с анализи (*.xdb)|*.xdb";
			}
		}

		/// <summary>
		/// Името на вида документ.
		/// </summary>
		public string DocumentName
		{
			get
			{
				return "база";
			}
		}

		/// <summary>
		/// <see cref="ISecondaryDocument.NewDocumentHeader"/> е „Нова база“ за новата база.
		/// </summary>
		public string NewDocumentHeader
		{
			get
			{
				return "Нова база";
			}
		}

		/// <summary>
		/// Set only by Activate and cleared only by Close; it gates IsChanged, the title update and
		/// GetBytesForAutoSave.
		/// </summary>
		public bool IsActive
		{
			get
			{
				return _isActive;
			}
		}

		/// <summary>
		/// Дали базата е показана и има промени, които не са записани.
		/// </summary>
		public bool IsChanged
		{
			get
			{
				// Close does not clear _isChanged, so that flag can stay true afterwards; this
				// guard makes IsChanged report false for any closed database.
				return _isActive && _isChanged;
			}
		}

		/// <inheritdoc cref="ISecondaryDocument.FilePath" />
		public string FilePath
		{
			get
			{
				return _filePath;
			}
		}

		/// <summary>
		/// Името при записване на база, взето от модела на редактора.
		/// </summary>
		public string SuggestedFileName
		{
			get
			{
				return _suggestedFileName;
			}
		}

		/// <summary>
		/// <see cref="ISecondaryDocument.StateChanged"/> — състоянието на документа се е променило.
		/// </summary>
		public event EventHandler StateChanged;

		/// <summary>
		/// Отваря база от файл и я показва.
		/// </summary>
		/// <param name="path">Пълен път до файла.</param>
		/// <returns>True, ако базата е отворена и показана, иначе — false.</returns>
		public bool Open(string path)
		{
			// Заключена база от папката на програмата не се отваря за редактиране.
			if (UserDataBaseDirectory.IsLocked(path))
			{
				// The lock check runs before GetHost, so refusing a locked path never creates the
				// editor host.
				DialogService.Alert("Базите в папката на програмата са заключени и не се редактират. " +
					"Направете копие на файла на друго място и отворете него.", "Заключена база", 400);
				return false;
			}

			// Starts false and is set only inside the delegate, so if the host call throws,
			// Activate is skipped and false is returned.
			bool opened = false;

			TryExecute.ThisCriticalCode("Отваряне на база", () =>
			{
				// On the first call this also builds the host and all its views inside the same
				// wrapper; format errors are handled by the host's Open itself and come back as
				// false.
				opened = GetHost().Open(path);
			});

			if (opened)
			{
				Activate();
			}

			return opened;
		}

		public bool CreateNew()
		{
			bool created = false;

			TryExecute.ThisCriticalCode("Нова база", () =>
			{
				created = GetHost().CreateNew();
			});

			if (created)
			{
				Activate();
			}

			return created;
		}

		/// <summary>
		/// Съдържанието на базата за записване.
		/// </summary>
		public byte[]GetBytesForSaving()
		{
			// Без редактор няма данни.
			if (_host == null)
			{
				return null;
			}

			// Unlike GetBytesForAutoSave, this does not require the document to be active; after
			// Close it still asks the kept host.
			return _host.GetBytesForSaving();
		}

		/// <summary>
		/// Дали файлът в този път е променен отвън, откак е зареден тук.
		/// </summary>
		public bool IsChangedOnDisk(string path)
		{
			return _host != null && _host.IsChangedOnDisk(path);
		}

		/// <inheritdoc cref="ISecondaryDocument.ValidateSaveTarget" />
		public string ValidateSaveTarget(string path)
		{
			// Uses the same IsLocked rule as Open, so a locked folder can be neither opened from
			// nor saved to; a non-null result is the message, and null accepts the path.
			if (UserDataBaseDirectory.IsLocked(path))
			{
				return "Базите в папката на програмата са заключени и не се променят. Запишете файла на друго място.";
			}

			return (null);
		}

		/// <summary>
		/// Запомня файла и съдържанието, които са записани.
		/// </summary>
		public void CommitSaved(string path, byte[] savedContent)
		{
			if (_host != null)
			{
				_host.CommitSaved(path, savedContent);
			}
		}

		/// <summary>
		/// Returns null for a closed or never-opened database, so auto-save has nothing to write
		/// for it.
		/// </summary>
		public byte[]GetBytesForAutoSave()
		{
			if (!_isActive || _host == null)
			{
				return null;
			}

			return _host.GetBytesForAutoSave();
		}

		public bool Recover(byte[] content, string originalPath)
		{
			bool recovered = false;
			// Uses the unlabelled ThisCode, not ThisCriticalCode; a format error is caught in the
			// host, which logs it and returns false without a dialog.
			TryExecute.ThisCode(()=>
			{
				recovered = GetHost().Recover(content, originalPath);
			});

			if (recovered)
			{
				Activate();
			}

			return (recovered);
		}

		public void Close()
		{
			// A repeated Close, or a Close before any opening, returns here without raising
			// StateChanged.
			if (!_isActive)
			{
				return;
			}

			// The flag is cleared before Unload, so any state the model reports during Unload
			// reaches OnEditorStateChanged without changing the window title.
			_isActive = false;

			if (_host != null)
			{
				_window.LeaveSecondaryMode(_host.Mode);
			}

			if (_host != null)
			{
				_host.Unload();
			}

			// This key must match the one the host passes to CreateScriptsTab and
			// OnScriptDataChanged.
			_window.OnScriptSourceClosed("БАЗА");

			RaiseStateChanged();
		}

		public void RunPublishDialog()
		{
			TryExecute.ThisCriticalCode("Криптиране на бази", () =>
			{
				// The method is static on the host, so the dialog can run before any database is
				// opened, and no host is created for it.
				DataBaseEditorHost.RunPublishDialog(_window);
			});
		}

		public void SetLicense(bool isLicenseActive)
		{
			// With no host yet the call has no effect, and the value is not stored for a host
			// created later.
			if (_host != null)
			{
				_host.SetEnabled(isLicenseActive);
			}
		}

		/// <summary>
		/// Показва този документ в прозореца.
		/// </summary>
		private void Activate()
		{
			// _isActive is set before Show because Show publishes state to OnEditorStateChanged,
			// which sets the title only while active; listeners then receive StateChanged twice.
			_isActive = true;
			GetHost().Show(_window);
			RaiseStateChanged();
		}

		/// <summary>
		/// Приема новото състояние на редактирания модел и подновява заглавието в прозореца.
		/// </summary>
		/// <param name="isChanged">Дали има промени, които не са записани.</param>
		/// <param name="filePath">Пътят на записания файл.</param>
		/// <param name="suggestedFileName">Подсказваното име при записване.</param>
		/// <param name="title">Заглавието, което се показва в прозореца.</param>
		internal void OnEditorStateChanged(bool isChanged, string filePath, string suggestedFileName, string title)
		{
			_isChanged = isChanged;
			// Nulls become empty strings, so FilePath and SuggestedFileName never return null.
			_filePath = filePath ?? string.Empty;
			_suggestedFileName = suggestedFileName ?? string.Empty;

			if (_isActive && _host != null)
			{
				_window.SetSecondaryTitle(_host.Mode, title);
			}

			RaiseStateChanged();
		}

		private void RaiseStateChanged()
		{
			EventHandler handler = StateChanged;
			if (handler != null)
			{
				handler(this, EventArgs.Empty);
			}
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private DataBaseEditorHost GetHost()
		{
			// Created once and reused across Close and reopen; the host keeps references to this
			// document and to the window.
			if (_host == null)
			{
				_host = new DataBaseEditorHost(this, _window);
			}

			return _host;
		}
	}
}
