/*
 * Runs the construction technology card library browser: a catalogue of modules, sections, groups
 * and themes, a search box with debounced suggestions, a paged results page, and a side drawer
 * that shows a card, an analysis or a collection. EnsureLoaded reads the index, the analyses and
 * the optional search index on a background thread, then BuildStatic and Refresh run on the UI
 * thread. Every change of selection goes through Refresh, which updates the card highlight, the
 * catalogue and the drawer labels in that order. Row lists, tabs and items are built lazily and
 * cached per object, so that IsActive and IsSelected flags are set on the same instances the view
 * already holds. The drawer keeps a back stack of state snapshots; Apply is the only place that
 * swaps the shown state.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using PECommon.Helpers.TechCards;
using PECore;

namespace PEFiles {
	// Представя библиотеката с технологични карти: каталог (модул -> раздел -> група -> темa -> карти), подсказки, нива на резултатите, съдържание на карта и връзката с анализните цени.
	// Всичко се чете от файлове, които вече са на диска, на фонов поток.
	public class TechnologiesViewModel : ViewModelBase {
		/// <summary>
		/// The card list and the analysis list are paged in step by this size, so one
		/// LoadMoreResults call adds at most 20 of each.
		/// </summary>
		private const int PageSize = 20;                                    // до 20 резултата на страница
		private const int SuggestSections = 3, SuggestCards = 4, SuggestAnalyses = 3; // лимити на подсказките
		/// <summary>
		/// Maximum length passed to TechSearch.Snippet, both for analysis snippets and for card
		/// snippets filled in later in the background.
		/// </summary>
		private const int SnippetLength = 190;                              // дължина на фрагмента с контекст

		private readonly string directory;
		private TechCardsIndex index;
		private TechAnalyses analyses;
		/// <summary>
		/// When search is null, CardName and CardDescription fall back to the index text, and Run
		/// returns terms and a regex but no hits.
		/// </summary>
		private TechSearch search; // търсенето по съдържание; null ако индексът за търсене липсва
		/// <summary>
		/// An index into index.Modules, not a module object; UpdateCatalog clamps it into range
		/// before use.
		/// </summary>
		private int catalogModule;
		private TechSection catalogSection;
		/// <summary>
		/// Stays null while the "All" tab is shown; UpdateCatalog resets it to null when it belongs
		/// to a different section than catalogSection.
		/// </summary>
		private TechGroup catalogGroup;                                     // null = всички групи от раздела
		private bool isLoading, isLoaded;
		private string loadError;
		/// <summary>
		/// The single card item currently highlighted; only this item and the newly selected one
		/// are changed on each refresh.
		/// </summary>
		private TechCardItem selectedCardItem;
		private TechAnalysisRow selectedAnalysisRow;
		private bool isSuggestOpen;
		private bool isResultsView;
		/// <summary>
		/// The highlight regex of the last ShowResults run, used by LoadMoreResults to mark later
		/// pages.
		/// </summary>
		private Regex regex;
		/// <summary>
		/// How many hits of each list have been paged in so far; it grows by PageSize per page even
		/// when fewer hits remain.
		/// </summary>
		private int resultsShown;
		/// <summary>
		/// Incremented by every new search and by closing results, so that background snippet work
		/// started earlier can tell its results are stale and drop them.
		/// </summary>
		private int resultsGeneration;
		private bool noResults;
		/// <summary>
		/// The state the drawer currently shows; null means the drawer is closed.
		/// </summary>
		private TechDrawerState drawer;
		private TechCardDocument cardDocument;
		private TechAnalysisView analysisView;
		/// <summary>
		/// Caches keyed by library objects. They are filled on first use and never cleared, because
		/// the index is loaded once and its objects keep their identity for the life of the view
		/// model.
		/// </summary>
		private readonly Dictionary<TechCardInfo, TechCardItem> cardItems = new Dictionary<TechCardInfo, TechCardItem>();
		private readonly Dictionary<TechSection, TechSectionItem> sectionItems = new Dictionary<TechSection, TechSectionItem>();
		/// <summary>
		/// Keyed by either a TechSection (the "All groups" list) or a TechGroup (a single group's
		/// list); both kinds share this one dictionary.
		/// </summary>
		private readonly Dictionary<object, List<object>> catalogRowLists = new Dictionary<object, List<object>>();
		private readonly Dictionary<TechModule, List<TechTabItem>> sectionTabs = new Dictionary<TechModule, List<TechTabItem>>();
		private readonly Dictionary<TechSection, List<TechTabItem>> groupTabs = new Dictionary<TechSection, List<TechTabItem>>();
		private readonly Dictionary<TechCardInfo, List<object>> cardAnalysisRows = new Dictionary<TechCardInfo, List<object>>();
		/// <summary>
		/// Filled by CardAnalysisRows and read by UpdateDrawerState for the analyses tab badge; a
		/// card missing from it reads as 0.
		/// </summary>
		private readonly Dictionary<TechCardInfo, int> cardAnalysisCounts = new Dictionary<TechCardInfo, int>();
		private readonly Dictionary<TechAnalysisSet, List<object>> setRows = new Dictionary<TechAnalysisSet, List<object>>();
		private readonly Dictionary<TechAnalysis, TechAnalysisRow> analysisRows = new Dictionary<TechAnalysis, TechAnalysisRow>();
		private readonly Dictionary<TechSection, int> analysesInSection = new Dictionary<TechSection, int>();
		private List<TechTabItem> moduleTabs = new List<TechTabItem>();
		private string query = string.Empty, summary = string.Empty;
		private List<TechTabItem> catalogModules = new List<TechTabItem>();
		private List<TechTabItem> catalogSections = new List<TechTabItem>();
		private List<TechTabItem> catalogGroups = new List<TechTabItem>();
		private List<object> catalogRows = new List<object>();
		private TechSectionItem catalogSectionItem;
		private bool isAllGroups = true;
		private int allGroupsCount;
		/// <summary>
		/// A debounce timer: each keystroke in Query restarts it, so suggestions are computed once,
		/// 150 ms after typing pauses.
		/// </summary>
		private readonly DispatcherTimer suggestTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(150) };
		private List<object> suggestions = new List<object>();
		/// <summary>
		/// The position among selectable suggestion items only, not among labels; -1 means nothing
		/// is highlighted.
		/// </summary>
		private int suggestIndex = -1;
		private string resultsQuery = string.Empty;
		private List<TechQueryTerm> terms = new List<TechQueryTerm>();
		private List<TechHit> cardHits = new List<TechHit>();
		private List<TechHit> analysisHits = new List<TechHit>();
		private string resultsTitle = string.Empty;
		private string resultsSummary = string.Empty;
		private string noResultsText = string.Empty;
		private string techResultsLabel = string.Empty;
		private string analysisResultsLabel = string.Empty;
		private List<TechTabItem> resultSections = new List<TechTabItem>();
		/// <summary>
		/// Snapshots of earlier drawer states, pushed only when something is opened from a link
		/// inside the drawer.
		/// </summary>
		private readonly Stack<TechDrawerState> back = new Stack<TechDrawerState>();
		private List<object> cardBlocks = new List<object>();
		private List<object> analysesRows = new List<object>();
		private List<object> setRowsShown = new List<object>();
		private string drawerCode = string.Empty;
		private string drawerPosition = string.Empty;
		private string analysesTabCount = string.Empty;
		private string copyStatus = string.Empty;
		/// <summary>
		/// Hides the copy confirmation 5 seconds after the last copy.
		/// </summary>
		private readonly DispatcherTimer statusTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(5) };

		public TechnologiesViewModel(string directory) {
			this.directory = directory;
			this.TechResults = new ObservableCollection<TechResultItem>();
			this.AnalysisResults = new ObservableCollection<TechAnalysisResultItem>();

			// Both timers stop themselves on their first tick, so each works as a one-shot delay
			// rather than a repeating timer.
			this.suggestTimer.Tick += delegate { this.suggestTimer.Stop(); this.UpdateSuggestions(); };
			this.statusTimer.Tick += delegate { this.statusTimer.Stop(); this.CopyStatus = string.Empty; };

			this.ClearQueryCommand = new HomeCommand(delegate { this.Query = string.Empty; });
			this.CloseCardCommand = new HomeCommand(delegate { this.CloseDrawer(); });
			this.BackCommand = new HomeCommand(delegate { this.GoBack(); });
			this.PreviousCardCommand = new HomeCommand(delegate { this.Step(-1); }, delegate { return this.HasPrevious; });
			this.NextCardCommand = new HomeCommand(delegate { this.Step(1); }, delegate { return this.HasNext; });
			this.OpenCardSectionCommand = new HomeCommand(delegate { this.OpenCardSection(); });
			// Clearing the group switches the catalogue to the "All" tab of the current section.
			this.AllGroupsCommand = new HomeCommand(delegate { this.catalogGroup = null; this.Refresh(); });
			this.ShowTechnologyTabCommand = new HomeCommand(delegate { this.SetCardTab(false); });
			this.ShowAnalysesTabCommand = new HomeCommand(delegate { this.SetCardTab(true); });
			this.CopyAnalysisCommand = new HomeCommand(delegate { this.CopyAnalysis(); });
		}

		#region Команди.

		public ICommand ClearQueryCommand { get; private set; }
		public ICommand CloseCardCommand { get; private set; }
		public ICommand BackCommand { get; private set; }
		public HomeCommand PreviousCardCommand { get; private set; }
		public HomeCommand NextCardCommand { get; private set; }
		public ICommand OpenCardSectionCommand { get; private set; }
		public ICommand AllGroupsCommand { get; private set; }
		public ICommand ShowTechnologyTabCommand { get; private set; }
		public ICommand ShowAnalysesTabCommand { get; private set; }
		public ICommand CopyAnalysisCommand { get; private set; }

		#endregion

		#region Състояние на библиотеката.

		public bool IsLoading {
			get { return this.isLoading; }
			private set { this.SetProperty<bool>(ref this.isLoading, value, null, "IsLoading"); }
		}

		public bool IsLoaded {
			get { return this.isLoaded; }
			private set { this.SetProperty<bool>(ref this.isLoaded, value, null, "IsLoaded"); }
		}

		public string LoadError {
			get { return this.loadError; }
			private set {
				// HasLoadError is derived from loadError, so it is raised together with it.
				this.SetProperty<string>(ref this.loadError, value, null, "LoadError");
				this.RaisePropertyChanged("HasLoadError");
			}
		}

		public bool HasLoadError {
			get { return !string.IsNullOrEmpty(this.loadError); }
		}

		// Стойността в полето за търсене - търсенето върви, щом има поне една дума.
		public string Query {
			get { return this.query; }
			set {
				// SetProperty returns true only when the value actually changes, so setting the
				// same text again does not restart the debounce. A null value is stored as an
				// empty string.
				if (this.SetProperty<string>(ref this.query, value ?? string.Empty, null, "Query")) {
					this.RaisePropertyChanged("HasQuery");
					this.suggestTimer.Stop();
					// Whitespace-only text counts as empty: it closes the suggestions and leaves
					// the results view right away, with no timer. Any other text restarts the 150
					// ms timer, so typing quickly computes suggestions only once.
					if (this.query.Trim().Length == 0) {
						this.IsSuggestOpen = false;
						this.Suggestions = new List<object>();
						this.CloseResults();
					}
					else
						this.suggestTimer.Start();
				}
			}
		}

		public bool HasQuery {
			get { return !string.IsNullOrEmpty(this.query); }
		}

		// Кратко представяне на каталога: броя карти, анализи, модули и раздели.
		public string Summary {
			get { return this.summary; }
			private set { this.SetProperty<string>(ref this.summary, value, null, "Summary"); }
		}

		#endregion

		#region Каталог.

		public List<TechTabItem> CatalogModules {
			get { return this.catalogModules; }
			private set { this.SetProperty<List<TechTabItem>>(ref this.catalogModules, value, null, "CatalogModules"); }
		}

		public List<TechTabItem> CatalogSections {
			get { return this.catalogSections; }
			private set { this.SetProperty<List<TechTabItem>>(ref this.catalogSections, value, null, "CatalogSections"); }
		}

		public TechSectionItem CatalogSection {
			get { return this.catalogSectionItem; }
			private set { this.SetProperty<TechSectionItem>(ref this.catalogSectionItem, value, null, "CatalogSection"); }
		}

		// Табът „Всички“ е избран, когато няма избрана група.
		public bool IsAllGroups {
			get { return this.isAllGroups; }
			private set { this.SetProperty<bool>(ref this.isAllGroups, value, null, "IsAllGroups"); }
		}

		public int AllGroupsCount {
			get { return this.allGroupsCount; }
			private set { this.SetProperty<int>(ref this.allGroupsCount, value, null, "AllGroupsCount"); }
		}

		public List<TechTabItem> CatalogGroups {
			get { return this.catalogGroups; }
			private set { this.SetProperty<List<TechTabItem>>(ref this.catalogGroups, value, null, "CatalogGroups"); }
		}

		// Редовете на каталога: като заглавие + теми при „Всички“, като обичайни - при група.
		public List<object> CatalogRows {
			get { return this.catalogRows; }
			private set { this.SetProperty<List<object>>(ref this.catalogRows, value, null, "CatalogRows"); }
		}

		#endregion

		#region Подсказки и резултати.

		public List<object> Suggestions {
			get { return this.suggestions; }
			private set { this.SetProperty<List<object>>(ref this.suggestions, value, null, "Suggestions"); }
		}

		public bool IsSuggestOpen {
			get { return this.isSuggestOpen; }
			set { this.SetProperty<bool>(ref this.isSuggestOpen, value, null, "IsSuggestOpen"); }
		}

		public bool IsResultsView {
			get { return this.isResultsView; }
			private set {
				// IsCatalogView is just the negation, so it is raised only when this flag really
				// flips.
				if (this.SetProperty<bool>(ref this.isResultsView, value, null, "IsResultsView"))
					this.RaisePropertyChanged("IsCatalogView");
			}
		}

		public bool IsCatalogView {
			get { return !this.isResultsView; }
		}

		public string ResultsTitle {
			get { return this.resultsTitle; }
			private set { this.SetProperty<string>(ref this.resultsTitle, value, null, "ResultsTitle"); }
		}

		public string ResultsSummary {
			get { return this.resultsSummary; }
			private set { this.SetProperty<string>(ref this.resultsSummary, value, null, "ResultsSummary"); }
		}

		public List<TechTabItem> ResultSections {
			get { return this.resultSections; }
			private set { this.SetProperty<List<TechTabItem>>(ref this.resultSections, value, null, "ResultSections"); }
		}

		public string TechResultsLabel {
			get { return this.techResultsLabel; }
			private set { this.SetProperty<string>(ref this.techResultsLabel, value, null, "TechResultsLabel"); }
		}

		public string AnalysisResultsLabel {
			get { return this.analysisResultsLabel; }
			private set { this.SetProperty<string>(ref this.analysisResultsLabel, value, null, "AnalysisResultsLabel"); }
		}

		public ObservableCollection<TechResultItem> TechResults { get; private set; }

		public ObservableCollection<TechAnalysisResultItem> AnalysisResults { get; private set; }

		public bool HasTechResults {
			get { return this.cardHits.Count > 0; }
		}

		public bool HasAnalysisResults {
			get { return this.analysisHits.Count > 0; }
		}

		// TRUE, ако нищо не е намерено в нито една група.
		public bool NoResults {
			get { return this.noResults; }
			private set { this.SetProperty<bool>(ref this.noResults, value, null, "NoResults"); }
		}

		public string NoResultsText {
			get { return this.noResultsText; }
			private set { this.SetProperty<string>(ref this.noResultsText, value, null, "NoResultsText"); }
		}

		#endregion

		#region Чертеж на картата / анализа / сборника.

		public TechCardInfo SelectedCard {
			// Analysis and set views opened from a card keep that card in their state, so
			// SelectedCard can be non-null outside card mode.
			get { return this.drawer == null ? null : this.drawer.Card; }
		}

		public bool IsCardOpen {
			get { return this.drawer != null; }
		}

		public bool IsCardMode {
			get { return this.drawer != null && this.drawer.Mode == TechDrawerMode.Card; }
		}

		public bool IsTechnologyTab {
			get { return this.IsCardMode && !this.drawer.AnalysesTab; }
		}

		public bool IsAnalysesTab {
			get { return this.IsCardMode && this.drawer.AnalysesTab; }
		}

		public bool IsAnalysisMode {
			get { return this.drawer != null && this.drawer.Mode == TechDrawerMode.Analysis; }
		}

		public bool IsSetMode {
			get { return this.drawer != null && this.drawer.Mode == TechDrawerMode.Set; }
		}

		// В чертежа има от какво да се върви назад.
		public bool CanGoBack {
			get { return this.back.Count > 0; }
		}

		public TechCardDocument CardDocument {
			get { return this.cardDocument; }
			private set { this.SetProperty<TechCardDocument>(ref this.cardDocument, value, null, "CardDocument"); }
		}

		public List<object> CardBlocks {
			get { return this.cardBlocks; }
			private set { this.SetProperty<List<object>>(ref this.cardBlocks, value, null, "CardBlocks"); }
		}

		public List<object> AnalysesRows {
			get { return this.analysesRows; }
			private set { this.SetProperty<List<object>>(ref this.analysesRows, value, null, "AnalysesRows"); }
		}

		public string AnalysesTabCount {
			get { return this.analysesTabCount; }
			private set { this.SetProperty<string>(ref this.analysesTabCount, value, null, "AnalysesTabCount"); }
		}

		public List<object> SetRows {
			get { return this.setRowsShown; }
			private set { this.SetProperty<List<object>>(ref this.setRowsShown, value, null, "SetRows"); }
		}

		public TechAnalysisView AnalysisView {
			get { return this.analysisView; }
			private set { this.SetProperty<TechAnalysisView>(ref this.analysisView, value, null, "AnalysisView"); }
		}

		public string DrawerCode {
			get { return this.drawerCode; }
			private set { this.SetProperty<string>(ref this.drawerCode, value, null, "DrawerCode"); }
		}

		public string CardPosition {
			get { return this.drawerPosition; }
			private set { this.SetProperty<string>(ref this.drawerPosition, value, null, "CardPosition"); }
		}

		public bool HasPosition {
			// A set has no place in a sequence, so the position and the step buttons apply to card
			// and analysis modes only.
			get { return this.drawer != null && this.drawer.Mode != TechDrawerMode.Set; }
		}

		// Кратко обратно потвърждение след копиране на анализ; празно = скрито.
		public string CopyStatus {
			get { return this.copyStatus; }
			private set {
				if (this.SetProperty<string>(ref this.copyStatus, value, null, "CopyStatus"))
					this.RaisePropertyChanged("HasCopyStatus");
			}
		}

		public bool HasCopyStatus {
			get { return !string.IsNullOrEmpty(this.copyStatus); }
		}

		// Бутоните за движение в чертежа: карта по място в алфавитния ред, анализ по място в сборника.
		public bool HasPrevious {
			get {
				// Cards step through index.Cards by their Position, and analyses through their own
				// set's list. For example, the first analysis of a set (IndexOf 0) has no previous
				// one.
				if (this.IsCardMode) return this.drawer.Card.Position > 0;
				return this.IsAnalysisMode && this.drawer.Analysis.Set.Analyses.IndexOf(this.drawer.Analysis) > 0;
			}
		}

		public bool HasNext {
			get {
				if (this.IsCardMode) return this.drawer.Card.Position < this.index.Cards.Count - 1;
				if (this.IsAnalysisMode) {
					List<TechAnalysis> analyses = this.drawer.Analysis.Set.Analyses;
					return analyses.IndexOf(this.drawer.Analysis) < analyses.Count - 1;
				}
				return false;
			}
		}

		#endregion

		// Зарежда каталога и анализните цени от файловете на диска - на фонов поток.
		public void EnsureLoaded() {
			// Both flags guard against a second load. One load is already running or done, and a
			// failed load leaves isLoaded false, so a later call tries again.
			if (this.isLoaded || this.isLoading)
				return;
			this.IsLoading = true;
			// Captured on the calling thread so the background task can post its results back to
			// it.
			Dispatcher dispatcher = Dispatcher.CurrentDispatcher;
			Task.Factory.StartNew(delegate {
				TechCardsIndex index = null;
				TechAnalyses analyses = null;
				TechSearch search = null;
				string error = null;
				try {
					// A missing index is reported as an error without throwing. A missing analyses
					// file gives an empty TechAnalyses, and a missing search index gives null, so
					// only the index is required.
					if (!TechCardsFile.Exists(this.directory))
						error = "Технологичните карти не са инсталирани (липсва " + Path.Combine(this.directory, "index.ctk") + ").";
					else {
						index = TechCardsFile.ReadIndex(this.directory);
						analyses = TechAnalysesFile.Exists(this.directory) ? TechAnalysesFile.Read(this.directory, index) : new TechAnalyses();
						search = TechSearch.Exists(this.directory) ? TechSearch.Read(this.directory) : null;
					}
				}
				catch (Exception ex) {
					error = "Технологичните карти не могат да се прочетат: " + ex.Message;
					// Any exception while reading discards the index, so a partly read library is
					// never installed.
					index = null;
				}
				// Assigns the fields and builds the static parts on the dispatcher thread, because
				// they feed bound properties.
				dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(delegate {
						try {
							if (index != null) {
								this.index = index;
								this.analyses = analyses;
								this.search = search;
								// BuildStatic runs before IsLoaded becomes true, so anything
								// reacting to IsLoaded sees the summary and module tabs already in
								// place.
								this.BuildStatic();
								this.IsLoaded = true;
							}
							this.LoadError = error;
						}
						finally {
							// The finally block clears IsLoading and refreshes even if building
							// throws. Refresh does nothing while index is still null, so a failed
							// load only shows the error.
							this.IsLoading = false;
							this.Refresh();
							// Ако търсенето е започнало, докато каталогът е бил още зареден, подсказката се изчислява сега.
							if (this.IsLoaded && this.query.Trim().Length > 0)
								this.UpdateSuggestions();
						}
					}));
			});
		}

		// Веднъж - каталогът и сумарните броеве не зависят от търсенето.
		private void BuildStatic() {
			// Counts analyses per section once, so that SectionItem can later read them from the
			// dictionary without asking the analyses again.
			foreach (TechSection section in this.index.Modules.SelectMany(delegate (TechModule m) { return m.Sections; }))
				this.analysesInSection[section] = this.analyses.CountInSection(section);
			this.Summary = Plural(this.index.Cards.Count, "карта", "карти") + " · " + Plural(this.analyses.Count, "анализ", "анализа") + " · " +
				this.index.Modules.Count.ToString() + " модула · " + this.index.SectionCount.ToString() + " раздела";
			// Module tabs are built once with their list index captured in n. Clicking one stores
			// that index and clears the section and group, so UpdateCatalog picks the module's
			// first section.
			this.moduleTabs = this.index.Modules.Select(delegate(TechModule m, int i) { int n = i; return new TechTabItem { Code = m.Code, Name = m.Name, Count = m.CardCount,
				Command = new HomeCommand(delegate { this.catalogModule = n; this.catalogSection = null; this.catalogGroup = null; this.Refresh(); }) }; }).ToList();
		}

		private static string Plural(int n, string one, string many) {
			// Uses the singular form only for exactly 1, so 0 and 2 both take the plural. The
			// number is formatted with bg-BG digit grouping, so 1234 gets a group separator before
			// "234".
			return n.ToString("#,0", System.Globalization.CultureInfo.GetCultureInfo("bg-BG")) + " " + (n == 1 ? one : many);
		}

		// Опреснява селекцията, каталога и чертежа.
		private void Refresh() {
			// The measured part covers the synchronous rebuild; UntilIdle is handed the same key
			// after that.
			using (PerfTrace.Measure("Tech.Refresh")) this.RefreshCore();
			PerfTrace.UntilIdle("Tech.Refresh");
		}

		private void RefreshCore() {
			// Every refresh before a successful load does nothing, because all the steps below
			// rely on index.
			if (this.index == null)
				return;
			// The order matters: the catalogue rows reuse the card items whose IsSelected was just
			// set, and drawer labels go last.
			this.UpdateCardSelection();
			this.UpdateCatalog();
			this.UpdateDrawerState();
		}

		#region Елементи за представяне.

		private string CardName(TechCardInfo card) {
			string name;
			// The display name comes from the search index when it holds a non-empty entry for the
			// card id; otherwise the index's own name is used.
			return this.search != null && this.search.CardNames.TryGetValue(card.Id, out name) && !string.IsNullOrEmpty(name) ? name : card.Name;
		}

		private string CardDescription(TechCardInfo card) {
			string text;
			return this.search != null && this.search.CardDescriptions.TryGetValue(card.Id, out text) && !string.IsNullOrEmpty(text) ? text : card.Description;
		}

		private static string SectionName(TechSection section) {
			return TechSearch.Capitalize(section.Name);
		}

		private TechCardItem CardItem(TechCardInfo card) {
			TechCardItem item;
			// One item per card for the whole session. The same instance appears in every
			// catalogue row list, so setting IsSelected once highlights it wherever it is shown.
			if (!this.cardItems.TryGetValue(card, out item)) {
				TechCardInfo c = card;
				item = new TechCardItem {
					Code = c.Code, Title = this.CardName(c), Description = this.CardDescription(c), Command = new HomeCommand(delegate { this.OpenCard(c, false); })
				};
				this.cardItems.Add(card, item);
			}
			return item;
		}

		// Селекцията обхваща само отворения път; съседните елементи не се пипат.
		private void UpdateCardSelection() {
			TechCardItem selected = this.SelectedCard == null ? null : this.CardItem(this.SelectedCard);
			// The highlight changes only when the selected card changes; in that case only the old
			// and the new items are touched.
			if (ReferenceEquals(selected, this.selectedCardItem))
				return;
			if (this.selectedCardItem != null)
				this.selectedCardItem.IsSelected = false;
			this.selectedCardItem = selected;
			if (selected != null)
				selected.IsSelected = true;
		}

		private TechSectionItem SectionItem(TechSection section) {
			TechSectionItem item;
			if (this.sectionItems.TryGetValue(section, out item))
				return item;
			int analyses;
			// A section with no entry reads as 0 analyses, and the analyses part is then left out
			// of the meta line.
			this.analysesInSection.TryGetValue(section, out analyses);
			item = new TechSectionItem {
				Code = section.Code,
				Name = section.Name,
				Description = section.Description,
				CatalogMeta = Plural(section.CardCount, "карта", "карти") + (analyses > 0 ? " · " + Plural(analyses, "анализ", "анализа") : string.Empty) + " · " +
				              Plural(section.Groups.Count, "група", "групи")
			};
			this.sectionItems.Add(section, item);
			return item;
		}

		// Каталогът на изглед „Всички групи“: заглавие с раздела + теми от всички негови групи.
		private void UpdateCatalog() {
			// Clamps the stored module index into range. With 5 modules, 7 becomes 4 and -1
			// becomes 0.
			int m = Math.Max(0, Math.Min(this.catalogModule, this.index.Modules.Count - 1));
			TechModule module = this.index.Modules[m];
			// A section from another module, or none at all, is replaced by the first section of
			// the chosen module. This is what happens after a module tab is clicked.
			if (this.catalogSection == null || !ReferenceEquals(this.catalogSection.Module, module))
				this.catalogSection = module.Sections[0];
			if (this.catalogGroup != null && !ReferenceEquals(this.catalogGroup.Section, this.catalogSection))
				this.catalogGroup = null;

			// Модулите са същите обекти през целия живот на изгледа - само се маркира избраният.
			for (int i = 0; i < this.moduleTabs.Count; i++)
				this.moduleTabs[i].IsActive = i == m;
			this.CatalogModules = this.moduleTabs;

			List<TechTabItem> sections;
			// Section tabs are cached per module and group tabs per section, so switching back
			// reuses the same tab objects and only their IsActive flags change.
			if (!this.sectionTabs.TryGetValue(module, out sections)) {
				sections = module.Sections.Select(delegate(TechSection s) { TechSection section = s; return new TechTabItem { Node = section, Code = section.Code, Name = section.Name, Count = section.CardCount,
					Command = new HomeCommand(delegate { this.catalogSection = section; this.catalogGroup = null; this.Refresh(); }) }; }).ToList();
				this.sectionTabs.Add(module, sections);
			}
			foreach (TechTabItem tab in sections)
				tab.IsActive = tab.Node == this.catalogSection;
			this.CatalogSections = sections;
			this.CatalogSection = this.SectionItem(this.catalogSection);

			List<TechTabItem> groups;
			if (!this.groupTabs.TryGetValue(this.catalogSection, out groups)) {
				groups = this.catalogSection.Groups.Select(delegate(TechGroup g) { TechGroup group = g; return new TechTabItem { Node = group, Code = group.Code, Name = group.Name, Count = group.CardCount,
					Command = new HomeCommand(delegate { this.catalogGroup = group; this.Refresh(); }) }; }).ToList();
				this.groupTabs.Add(this.catalogSection, groups);
			}
			foreach (TechTabItem tab in groups)
				tab.IsActive = tab.Node == this.catalogGroup;
			this.CatalogGroups = groups;
			this.IsAllGroups = this.catalogGroup == null;
			this.AllGroupsCount = this.catalogSection.CardCount;

			// Списъкът на редовете се строи веднъж за раздела („Всички“) и веднъж за всяка група - не при всяко превключване.
			object scope = this.catalogGroup == null ? (object) this.catalogSection : this.catalogGroup;
			List<object> rows;
			if (!this.catalogRowLists.TryGetValue(scope, out rows)) {
				// Every list starts with a header row for the section, whichever scope it is.
				rows = new List<object> { new TechCatalogHeaderRow { Section = this.SectionItem(this.catalogSection) } };
				IEnumerable<TechGroup> scopeGroups = this.catalogGroup == null ? this.catalogSection.Groups : (IEnumerable<TechGroup>) new[] { this.catalogGroup };
				foreach (TechGroup g in scopeGroups)
					foreach (TechTheme theme in g.Themes)
						rows.Add(new TechThemeItem { Code = theme.HasName ? theme.Code : g.Code, Name = theme.HasName ? theme.Name : g.Name,
							Parent = theme.HasName ? (g.Code + " " + g.Name).Trim() : string.Empty, CountLabel = Plural(theme.Cards.Count, "карта", "карти"),
							Cards = theme.Cards.Select(this.CardItem).ToList() });
				this.catalogRowLists.Add(scope, rows);
			}
			this.CatalogRows = rows;
		}

		// Отваря раздела в каталога, както го прави „Вижте всички карти от този раздел“.
		private void OpenSectionInCatalog(TechSection section) {
			// Points the catalogue at the section's module and the section itself, with the "All"
			// tab, before the drawer is closed.
			this.catalogModule = this.index.Modules.IndexOf(section.Module);
			this.catalogSection = section;
			this.catalogGroup = null;
			this.CloseDrawer();
			// With a query present, clearing it through the Query setter also leaves the results
			// view. The catalogue is refreshed either way, because CloseDrawer does not refresh
			// when the drawer is already closed.
			if (this.HasQuery)
				this.Query = string.Empty;
			this.Refresh();
		}

		private void OpenCardSection() {
			TechCardInfo card = this.SelectedCard;
			if (card != null)
				this.OpenSectionInCatalog(card.Section);
		}

		#endregion

		#region Подсказки и резултати - принадлежат на този изглед.

		// Един и същ анализ на думите е и за подсказката, и за резултатите - едни класификация,
		// лимит и нормализиране в целия каталог.
		private TechSearchRun Run(string query) {
			TechSearchRun run = new TechSearchRun();
			// Terms and regex are always produced, even without a search index, so the
			// highlighting and section matching still work.
			run.Terms = TechSearch.QueryTerms(query);
			run.Regex = TechSearch.TermsRegex(run.Terms);
			if (this.search == null)
				return run; // няма индекс за търсене
			// The same search index is asked twice, once for cards and once for analyses, as the
			// false and true arguments show.
			run.Cards = this.search.Search(run.Terms, false);
			run.Analyses = this.search.Search(run.Terms, true);
			// „12 02а 021“ е шифър, не думи - ако точно такъв анализ има, първи е той.
			Match code = Regex.Match(query, @"^\s*(?:рсн\s*)?(\d\d)\s*(\d\d)([а-я]?)\s*(\d{2,3})\s*$", RegexOptions.IgnoreCase);
			if (code.Success) {
				// Rebuilds the code in its spaced form with the letter lowercased, so "12 02А 021"
				// and "1202а021" both become "12 02а 021" and are compared with analysis.Code
				// exactly.
				string wanted = code.Groups[1].Value + " " + code.Groups[2].Value + code.Groups[3].Value.ToLowerInvariant() + " " + code.Groups[4].Value;
				// An exact hit gets a score one above the best text hit, or 1 when there is none,
				// and is marked as covering all terms. It therefore ranks first and also survives
				// the filtering in Complete.
				double top = run.Analyses.Count > 0 ? run.Analyses[0].Score + 1 : 1;
				List<TechHit> exact = new List<TechHit>();
				// Scans every analysis document, because a code match does not depend on the text
				// search having found it.
				for (int i = 0; i < this.search.AnalysisDocs.Count; i++) {
					TechAnalysis analysis = this.AnalysisOf(i);
					if (analysis != null && analysis.Code == wanted)
						exact.Add(new TechHit { Doc = i, Score = top, Mask = 1, All = true });
				}
				if (exact.Count > 0) {
					HashSet<int> docs = new HashSet<int>(exact.Select(delegate (TechHit h) { return h.Doc; }));
					// Puts exact hits first and removes the same documents from the text hits, so
					// no analysis appears twice.
					run.Analyses = exact.Concat(run.Analyses.Where(delegate (TechHit h) { return !docs.Contains(h.Doc); })).ToList();
				}
			}
			// Runs after the exact code hits have been merged, so they count as full matches.
			run.PartialCards = TechnologiesViewModel.Complete(ref run.Cards);
			run.PartialAnalyses = TechnologiesViewModel.Complete(ref run.Analyses);
			return run;
		}

		// Ако обхваща всички думи, тук остават само те; иначе остава най-добрата степен - и вторият ред го казва.
		private static bool Complete(ref List<TechHit> hits) {
			// If any hit covers every term, only those hits are kept and the return value is
			// false. For example, hits A (all terms) and B (some) leave [A]. If none covers all,
			// every hit is kept and true is returned, but an empty list returns false.
			List<TechHit> all = hits.Where(delegate (TechHit h) { return h.All; }).ToList();
			if (all.Count > 0) {
				hits = all;
				return false;
			}
			return hits.Count > 0;
		}

		private TechCardInfo CardOf(int doc) {
			// Maps a search document number to its card id and then looks the card up by id in a
			// linear scan; it returns null when the index has no such card.
			string id = this.search.CardDocs[doc];
			return this.index.Cards.FirstOrDefault(delegate (TechCardInfo c) { return c.Id == id; });
		}

		private TechAnalysis AnalysisOf(int doc) {
			// An analysis document key has the form "set.number". For example, "3.17" selects
			// Sets[3] and the analysis whose Number is 17. A key with any other shape, or a set
			// index past the end, gives null.
			string[] key = this.search.AnalysisDocs[doc].Split('.');
			int set, number;
			if (key.Length != 2 || !int.TryParse(key[0], out set) || !int.TryParse(key[1], out number) || set >= this.analyses.Sets.Count)
				return null;
			return this.analyses.Sets[set].Analyses.FirstOrDefault(delegate (TechAnalysis a) { return a.Number == number; });
		}

		// Раздели, чието име/код обхваща всички думи.
		private List<TechSection> SectionsNamed(IList<TechQueryTerm> terms) {
			List<TechSection> found = new List<TechSection>();
			// An empty query matches no section, rather than matching every section.
			if (terms.Count == 0)
				return found;
			foreach (TechSection section in this.index.Modules.SelectMany(delegate (TechModule m) { return m.Sections; })) {
				List<string> words = TechSearch.Tokens(section.Code + " " + TechnologiesViewModel.SectionName(section));
				// Every term must match some token of the section's code plus name: either
				// exactly, or as a prefix when the term is marked Prefix. A section that matches
				// only some terms is left out.
				if (terms.All(delegate (TechQueryTerm t) { return words.Any(delegate (string w) { return w == t.Stem || (t.Prefix && w.StartsWith(t.Stem, StringComparison.Ordinal)); }); }))
					found.Add(section);
			}
			return found;
		}

		// Подсказките се изчисляват върху метаданните, вече заредени в паметта - без четене от диска.
		// Атомарно: първо се готвят, после заменят подсказката наведнъж.
		private void UpdateSuggestions() {
			// A new list always starts with nothing highlighted, so any earlier arrow-key
			// selection is dropped.
			this.suggestIndex = -1;
			string text = this.query.Trim();
			// Before the library has loaded, the popup is only closed. EnsureLoaded calls this
			// again once loading finishes if there is still text.
			if (this.index == null || text.Length == 0) {
				this.IsSuggestOpen = false;
				return;
			}
			TechSearchRun run = this.Run(text);
			List<object> entries = new List<object>();
			// At most 3 sections, 4 cards and 3 analyses. Hits that resolve to no card or analysis
			// are dropped after the limit, so fewer than 4 cards can be shown.
			foreach (TechSection section in this.SectionsNamed(run.Terms).Take(TechnologiesViewModel.SuggestSections)) {
				TechSection s = section;
				entries.Add(new TechSuggestItem { Icon = "grid_on", Text = TechSearch.Mark(TechnologiesViewModel.SectionName(s), run.Regex),
					Code = s.Code + " · раздел", Command = new HomeCommand(delegate { this.OpenSectionInCatalog(s); }) });
			}
			List<TechCardInfo> cards = run.Cards.Take(TechnologiesViewModel.SuggestCards).Select(delegate (TechHit h) { return this.CardOf(h.Doc); }).Where(delegate (TechCardInfo c) { return c != null; }).ToList();
			// A group label is added only when its group has entries, so an empty group leaves no
			// header behind.
			if (cards.Count > 0)
				entries.Add(new TechSuggestLabel { Text = "Технологии" });
			foreach (TechCardInfo c1 in cards) {
				TechCardInfo card = c1;
				entries.Add(new TechSuggestItem { Icon = "description", Text = TechSearch.Mark(this.CardName(card), run.Regex), Code = card.Code,
					Command = new HomeCommand(delegate { this.IsSuggestOpen = false; this.OpenCard(card, false); }) });
			}
			List<TechAnalysis> found = run.Analyses.Take(TechnologiesViewModel.SuggestAnalyses).Select(delegate (TechHit h) { return this.AnalysisOf(h.Doc); }).Where(delegate (TechAnalysis a) { return a != null; }).ToList();
			if (found.Count > 0)
				entries.Add(new TechSuggestLabel { Text = "Анализи" });
			foreach (TechAnalysis a1 in found) {
				TechAnalysis analysis = a1;
				entries.Add(new TechSuggestItem { Icon = "table_chart", Text = TechSearch.Mark(analysis.Name, run.Regex), Code = analysis.Code,
					Command = new HomeCommand(delegate { this.IsSuggestOpen = false; this.OpenAnalysis(analysis, false); }) });
			}
			if (entries.Count == 0)
				entries.Add(new TechSuggestNone { Text = "Няма подсказки - натиснете Enter, за да търсите в целия текст." });
			// The whole list is built first and then assigned at once, so the view never shows a
			// partly built set of suggestions.
			this.Suggestions = entries;
			this.IsSuggestOpen = true;
		}

		// Стрелките и Enter ходят по резултатните елементи.
		public void MoveSuggestion(int delta) {
			// Only real items count for arrow navigation; labels and the placeholder are skipped.
			List<TechSuggestItem> items = this.suggestions.OfType<TechSuggestItem>().ToList();
			if (!this.isSuggestOpen || items.Count == 0)
				return;
			// Clamps the index to the range -1 through count-1. With 3 items, going down from -1
			// gives 0, going down from 2 stays at 2, and going up from 0 gives -1, which clears
			// the highlight.
			this.suggestIndex = Math.Max(-1, Math.Min(items.Count - 1, this.suggestIndex + delta));
			for (int i = 0; i < items.Count; i++)
				items[i].IsSelected = i == this.suggestIndex;
		}

		// Enter без избран елемент отваря страница с резултати - не избира първия.
		public void Submit() {
			// A pending debounce is flushed so that Enter acts on the current text. Because
			// UpdateSuggestions resets suggestIndex to -1, Enter pressed before the popup caught
			// up always opens the results page.
			if (this.suggestTimer.IsEnabled) {
				this.suggestTimer.Stop();
				this.UpdateSuggestions(); // Enter не чака дебаунса
			}
			List<TechSuggestItem> items = this.suggestions.OfType<TechSuggestItem>().ToList();
			if (this.isSuggestOpen && this.suggestIndex >= 0 && this.suggestIndex < items.Count) {
				this.IsSuggestOpen = false;
				// The popup is closed before the item runs, so a command that leaves it alone
				// still hides it.
				items[this.suggestIndex].Command.Execute(null);
				return;
			}
			this.IsSuggestOpen = false;
			this.ShowResults(this.query.Trim());
		}

		// Страница „Резултати“: раздели (до четири), после технологиите, после анализите. Писано е от нулата.
		private void ShowResults(string query) {
			// An empty query or a library that is not loaded leaves the current view as it is.
			if (this.index == null || query.Length == 0)
				return;
			using (PerfTrace.Measure("Tech.Results")) {
				TechSearchRun run = this.Run(query);
				this.resultsQuery = query;
				this.terms = run.Terms;
				this.regex = run.Regex;
				this.cardHits = run.Cards;
				this.analysisHits = run.Analyses;
				this.resultsShown = 0;
				// Makes background snippet work from any earlier search discard its results.
				this.resultsGeneration++;
				this.TechResults.Clear();
				this.AnalysisResults.Clear();

				// Разделът на всеки резултат идва от метаданните в паметта, без отделно четене от диска.
				Dictionary<TechSection, int> facets = new Dictionary<TechSection, int>();
				HashSet<TechSection> sections = new HashSet<TechSection>();
				foreach (TechHit hit in this.cardHits) {
					TechCardInfo card = this.CardOf(hit.Doc);
					if (card != null) {
						int n;
						facets.TryGetValue(card.Section, out n);
						facets[card.Section] = n + 1;
						sections.Add(card.Section);
					}
				}
				foreach (TechHit hit in this.analysisHits) {
					TechAnalysis analysis = this.AnalysisOf(hit.Doc);
					if (analysis != null && analysis.Set.Section != null)
						sections.Add(analysis.Set.Section);
				}
				List<TechSection> named = this.SectionsNamed(this.terms);
				foreach (TechSection s in named)
					sections.Add(s);
				// Раздел, съвпаднал само по име, без карта между резултатите държи своите карти за етикет.
				List<TechSection> order = named.Count > 0 ? named : this.cardHits.Take(12).Select(delegate (TechHit h) { return this.CardOf(h.Doc); }).Where(delegate (TechCardInfo c) { return c != null; }).Select(delegate (TechCardInfo c) { return c.Section; }).ToList();
				// At most 4 distinct sections. The label shows the number of result cards in that
				// section, or the section's total card count when none of the result cards falls
				// in it.
				this.ResultSections = order.Distinct().Take(4).Select(delegate(TechSection s) { TechSection section = s; int n; facets.TryGetValue(section, out n); return new TechTabItem { Node = section, Code = section.Code,
					Name = "Раздел " + TechnologiesViewModel.SectionName(section), Label = Plural(n > 0 ? n : section.CardCount, "карта", "карти"),
					Command = new HomeCommand(delegate { this.OpenSectionInCatalog(section); }) }; }).ToList();
				this.ResultsTitle = "Резултати за „" + query + "“";
				// The summary is empty when nothing was found, and the NoResults text is shown
				// instead. A note is added when either list kept hits that cover only some of the
				// words.
				this.ResultsSummary = (this.cardHits.Count + this.analysisHits.Count) > 0 ? "Намерени: " + Plural(this.cardHits.Count, "карта", "карти") + " и " + Plural(this.analysisHits.Count, "анализ", "анализа") + " в " + Plural(sections.Count, "раздел", "раздела") + ((run.PartialCards || run.PartialAnalyses) ? " · показани са и резултати с част от думите" : string.Empty) : string.Empty;
				this.TechResultsLabel = "ТЕХНОЛОГИИ · " + this.cardHits.Count.ToString();
				this.AnalysisResultsLabel = "АНАЛИЗИ · " + this.analysisHits.Count.ToString();
				this.NoResults = this.cardHits.Count + this.analysisHits.Count == 0;
				this.NoResultsText = "Няма намерени карти и анализи за „" + query + "“. Опитайте с по-малко или с по-общи думи.";
				this.OnPropertysChanged("HasTechResults", "HasAnalysisResults");
				// Runs while IsResultsView may still be false. Its guard lets the first page
				// through because resultsShown was just reset to 0.
				this.LoadMoreResults();
				this.IsResultsView = true;
			}
		}

		private void CloseResults() {
			// Does nothing when results are not shown, so clearing the query from the catalogue
			// costs nothing.
			if (!this.isResultsView)
				return;
			this.resultsGeneration++; // спира започналия фрагмент
			this.IsResultsView = false;
			this.TechResults.Clear();
			this.AnalysisResults.Clear();
			// The hit lists are replaced with new empty lists rather than cleared, so any earlier
			// reference to the old lists still sees them as they were.
			this.cardHits = new List<TechHit>();
			this.analysisHits = new List<TechHit>();
		}

		// По 20 резултата: фрагментите с контекст за картите се попълват на фона.
		public void LoadMoreResults() {
			// Later pages load only while the results view is open; the first page is allowed in
			// before the view is switched on.
			if (!this.isResultsView && this.resultsShown > 0)
				return;
			// Pages stop when the longer list is used up. For example, with 45 cards and 8
			// analyses, pages cover hits 0-19, 20-39 and 40-44 of cards, while the analyses all
			// come with the first page.
			if (this.resultsShown >= Math.Max(this.cardHits.Count, this.analysisHits.Count))
				return;
			int from = this.resultsShown;
			this.resultsShown += TechnologiesViewModel.PageSize;
			List<TechResultItem> added = new List<TechResultItem>();
			foreach (TechHit hit in this.cardHits.Skip(from).Take(TechnologiesViewModel.PageSize)) {
				TechCardInfo card = this.CardOf(hit.Doc);
				if (card == null)
					continue;
				TechCardInfo c = card;
				TechResultItem item = new TechResultItem {
					Card = c,
					Code = c.Code,
					Title = TechSearch.Mark(this.CardName(c), this.regex),
					Path = c.Section.Code + " " + TechnologiesViewModel.SectionName(c.Section) + (string.IsNullOrEmpty(c.Group.Name) ? string.Empty : " › " + c.Group.Name),
					Snippet = TechSearch.Mark(this.CardDescription(c), this.regex),
					Command = new HomeCommand(delegate { this.OpenCard(c, false); })
				};
				added.Add(item);
				this.TechResults.Add(item);
			}
			// The same chapter variable is passed by ref to Snippet for each analysis on this
			// page.
			string chapter = null;
			foreach (TechHit hit in this.analysisHits.Skip(from).Take(TechnologiesViewModel.PageSize)) {
				TechAnalysis analysis = this.AnalysisOf(hit.Doc);
				if (analysis == null)
					continue;
				TechAnalysis a = analysis;
				this.AnalysisResults.Add(new TechAnalysisResultItem {
					Code = a.Code,
					Title = TechSearch.Mark(a.Name, this.regex),
					Path = (a.Set.Section == null ? string.Empty : a.Set.Section.Code + " " + TechnologiesViewModel.SectionName(a.Set.Section) + " › ") + a.Set.Name,
					Snippet = TechSearch.Snippet(TechnologiesViewModel.AnalysisLines(a), this.terms, TechnologiesViewModel.SnippetLength, ref chapter),
					PriceText = TechnologiesViewModel.PriceText(a) + " за " + a.Unit + ", без печалба",
					Command = new HomeCommand(delegate { this.OpenAnalysis(a, false); })
				});
			}
			// Only the card items of this page are handed on, so each card file is read at most
			// once per page.
			this.LoadSnippets(added);
		}

		// Фрагментите се довършват на фон по един; поколението спира застаряла работа при ново търсене.
		// Долавят се само фрагмент и име на главата.
		private void LoadSnippets(List<TechResultItem> items) {
			// Captures the generation, terms and index on the UI thread, so the background loop
			// works with the values of the search that started it.
			int generation = this.resultsGeneration;
			List<TechQueryTerm> terms = this.terms;
			TechCardsIndex index = this.index; // фиксирано, докато трае изглед „Резултати“
			Dispatcher dispatcher = Dispatcher.CurrentDispatcher;
			Task.Factory.StartNew(delegate {
				foreach (TechResultItem item in items) {
					string snippet;
					string chapter = null;
					try {
						// A card that fails to read is skipped and keeps its description snippet
						// from LoadMoreResults.
						snippet = TechSearch.Snippet(TechSearch.CardLines(TechCardsFile.ReadCard(index, item.Card)), terms, TechnologiesViewModel.SnippetLength, ref chapter);
					}
					catch {
						continue;
					}
					TechResultItem target = item;
					// Posted at Background priority so the snippet updates wait behind input and
					// layout. An update is dropped if another search or a close has changed the
					// generation since.
					dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(delegate {
						if (generation != this.resultsGeneration) return;
						target.Snippet = snippet;
						target.Chapter = string.IsNullOrEmpty(chapter) ? string.Empty : "Намерено в: " + chapter;
					}));
				}
			});
		}

		// Редовете на анализ за фрагмента: имената на ресурсите по вид.
		private static List<string> AnalysisLines(TechAnalysis analysis) {
			List<string> lines = new List<string>();
			// Builds one line per resource kind, in the order of Kinds, listing that kind's
			// resource names separated by semicolons. Kinds with no resources are left out.
			foreach (KeyValuePair<string, string> kind in TechnologiesViewModel.Kinds) {
				List<string> names = analysis.Resources.Where(delegate (TechAnalysisResource r) { return r.Kind == kind.Key; }).Select(delegate (TechAnalysisResource r) { return r.Name; }).ToList();
				if (names.Count > 0)
					lines.Add(kind.Value + ": " + string.Join("; ", names));
			}
			// An analysis with no resources still yields one empty line, so the snippet builder
			// always receives at least one line.
			if (lines.Count == 0)
				lines.Add(string.Empty);
			return lines;
		}

		private static string PriceText(TechAnalysis analysis) {
			// The currency is appended only when the set defines one.
			return TechAnalysesFile.Display(analysis.Price) + (string.IsNullOrEmpty(analysis.Set.Currency) ? string.Empty : " " + analysis.Set.Currency);
		}

		#endregion

		#region Състояние на чертежа.

		private TechDrawerState Snapshot() {
			// Copies each field into a new state object. SetCardTab changes drawer.AnalysesTab in
			// place, so without the copy it would also change the states saved on the back stack.
			return this.drawer == null ? null : new TechDrawerState { Mode = this.drawer.Mode, Card = this.drawer.Card,
				AnalysesTab = this.drawer.AnalysesTab, Analysis = this.drawer.Analysis, Set = this.drawer.Set };
		}

		// keep - отворено от връзка в същия чертеж (показва се бутон „Назад“); иначе изгледът се нулира.
		private void Show(TechDrawerState state, bool keep) {
			// keep=true pushes the current view so Back can return to it. keep=false starts a
			// fresh history. keep=true with the drawer closed neither pushes nor clears.
			if (keep && this.drawer != null)
				this.back.Push(this.Snapshot());
			else if (!keep)
				this.back.Clear();
			this.Apply(state);
		}

		// Единствената точка за смяна на изгледа - движението „назад“ минава оттук без да пипа стека.
		private void Apply(TechDrawerState state) {
			// A card is reloaded only when the drawer had no card, a different card, or no
			// document for it. This way switching tabs or coming back from an analysis of the same
			// card does not read the file again.
			bool cardChanged = state.Card != null && (this.drawer == null || !ReferenceEquals(this.drawer.Card, state.Card) || this.CardDocument == null || !ReferenceEquals(this.CardDocument.Card, state.Card));
			this.drawer = state;
			if (state.Mode == TechDrawerMode.Card) {
				if (cardChanged)
					this.LoadCard(state.Card);
				// Builds the card's analysis rows, or takes them from the cache, before Refresh
				// runs, so the tab badge count read by UpdateDrawerState is already known.
				this.AnalysesRows = this.CardAnalysisRows(state.Card);
			}
			else if (state.Mode == TechDrawerMode.Analysis)
				this.AnalysisView = this.BuildAnalysisView(state.Analysis);
			else if (state.Mode == TechDrawerMode.Set)
				this.SetRows = this.BuildSetRows(state.Set);
			// The analysis highlight depends on the back stack, so it is updated after Show has
			// pushed or cleared it.
			this.UpdateAnalysisSelection();
			this.Refresh();
		}

		private void LoadCard(TechCardInfo card) {
			try {
				using (PerfTrace.Measure("Tech.ReadCard+Blocks")) {
					TechCardDocument document = TechCardsFile.ReadCard(this.index, card);
					// The blocks are built before CardDocument is assigned. If reading or building
					// throws, the catch leaves both empty and no half-shown card remains.
					this.CardBlocks = TechCardBlocks.Build(document, this.CardName(card), this.OpenCardSectionCommand);
					this.CardDocument = document;
				}
			}
			catch (Exception ex) {
				this.CardDocument = null;
				this.CardBlocks = new List<object>();
				MessageBox.Show("Картата не може да се прочете: " + ex.Message, "Технологии", MessageBoxButton.OK, MessageBoxImage.Exclamation);
			}
		}

		private void OpenCard(TechCardInfo card, bool keep) {
			this.IsSuggestOpen = false;
			this.Show(new TechDrawerState { Mode = TechDrawerMode.Card, Card = card }, keep);
		}

		private void OpenAnalysis(TechAnalysis analysis, bool keep) {
			this.IsSuggestOpen = false;
			// An analysis opened from within the drawer keeps the current card in its state. One
			// opened from search or suggestions belongs to no card.
			this.Show(new TechDrawerState { Mode = TechDrawerMode.Analysis, Analysis = analysis, Card = this.drawer != null && keep ? this.drawer.Card : null }, keep);
		}

		private void OpenSet(TechAnalysisSet set, bool keep) {
			this.Show(new TechDrawerState { Mode = TechDrawerMode.Set, Set = set, Card = this.drawer != null && keep ? this.drawer.Card : null }, keep);
		}

		private void SetCardTab(bool analyses) {
			// Outside card mode, or when the tab is already the requested one, nothing happens.
			// Only the flag changes, so the card is not reloaded and only the labels are updated.
			if (!this.IsCardMode || this.drawer.AnalysesTab == analyses)
				return;
			this.drawer.AnalysesTab = analyses;
			this.UpdateDrawerState();
		}

		// „Назад“ се връща на предишния изглед; ако няма такъв, чертежът се затваря.
		private void GoBack() {
			if (this.back.Count == 0) {
				this.CloseDrawer();
				return;
			}
			// Applies the popped state directly, without going through Show, so going back never
			// pushes onto the stack.
			this.Apply(this.back.Pop());
		}

		// Затварянето изчиства и историята за „Назад“.
		private void CloseDrawer() {
			if (this.drawer == null)
				return;
			// The history is cleared along with the drawer, so the next card opened starts with no
			// Back button.
			this.back.Clear();
			this.drawer = null;
			this.CardDocument = null;
			this.CardBlocks = new List<object>();
			this.AnalysesRows = new List<object>();
			this.SetRows = new List<object>();
			this.AnalysisView = null;
			// A pending copy confirmation is hidden at once rather than waiting for its timer.
			this.CopyStatus = string.Empty;
			this.UpdateAnalysisSelection();
			this.Refresh();
		}

		public void Escape() {
			// With history this goes back one step; otherwise it closes the drawer, which is also
			// what GoBack does on an empty stack.
			if (this.back.Count > 0)
				this.GoBack();
			else
				this.CloseDrawer();
		}

		// Бутоните за движение: карта по място в алфавитния ред на страницата, анализ по място в сборника.
		private void Step(int delta) {
			if (this.IsCardMode) {
				// Cards step through the whole index by Position, not only the cards of the
				// current page. The analyses tab choice is carried over to the next card.
				int n = this.drawer.Card.Position + delta;
				if (n >= 0 && n < this.index.Cards.Count)
					this.Apply(new TechDrawerState { Mode = TechDrawerMode.Card, Card = this.index.Cards[n], AnalysesTab = this.drawer.AnalysesTab });
			}
			else if (this.IsAnalysisMode) {
				List<TechAnalysis> analyses = this.drawer.Analysis.Set.Analyses;
				int n = analyses.IndexOf(this.drawer.Analysis) + delta;
				if (n >= 0 && n < analyses.Count)
					this.Apply(new TechDrawerState { Mode = TechDrawerMode.Analysis, Analysis = analyses[n], Card = this.drawer.Card });
			}
		}

		// Селекцията на анализна цена се показва само при отворен път.
		private void UpdateAnalysisSelection() {
			TechAnalysisRow selected = null;
			// A row is highlighted only for an analysis reached through a link in the drawer,
			// which is what a non-empty back stack means. An analysis opened from search has no
			// list to highlight it in.
			if (this.back.Count > 0 && this.IsAnalysisMode)
				this.analysisRows.TryGetValue(this.drawer.Analysis, out selected);
			// Only the previous and the new rows are touched, and only when the selection changes.
			if (ReferenceEquals(selected, this.selectedAnalysisRow))
				return;
			if (this.selectedAnalysisRow != null)
				this.selectedAnalysisRow.IsSelected = false;
			this.selectedAnalysisRow = selected;
			if (selected != null)
				selected.IsSelected = true;
		}

		private void UpdateDrawerState() {
			if (this.drawer == null) {
				this.DrawerCode = string.Empty;
				this.CardPosition = string.Empty;
			}
			else if (this.drawer.Mode == TechDrawerMode.Card) {
				this.DrawerCode = this.drawer.Card.Code;
				// The position is shown 1-based. For example, Position 0 in an index of 1250 cards
				// reads "1 / 1,250" with bg-BG digit grouping.
				this.CardPosition = (this.drawer.Card.Position + 1).ToString() + " / " + this.index.Cards.Count.ToString("#,0", System.Globalization.CultureInfo.GetCultureInfo("bg-BG"));
				int n;
				this.cardAnalysisCounts.TryGetValue(this.drawer.Card, out n);
				// An empty string hides the badge when the card has no counted analyses, including
				// cards whose rows fell back to the group level.
				this.AnalysesTabCount = n > 0 ? n.ToString() : string.Empty;
			}
			else if (this.drawer.Mode == TechDrawerMode.Analysis) {
				List<TechAnalysis> analyses = this.drawer.Analysis.Set.Analyses;
				this.DrawerCode = this.drawer.Analysis.Code;
				this.CardPosition = (analyses.IndexOf(this.drawer.Analysis) + 1).ToString() + " / " + analyses.Count.ToString();
			}
			else {
				this.DrawerCode = this.drawer.Set.Code;
				this.CardPosition = string.Empty;
			}
			// These getters are computed from drawer and back, so they are raised here explicitly
			// after every change.
			this.OnPropertysChanged("SelectedCard", "IsCardOpen", "IsCardMode", "IsTechnologyTab", "IsAnalysesTab", "IsAnalysisMode", "IsSetMode", "CanGoBack", "HasPosition");
			// CanExecute of the step commands depends on the drawer state, so it is asked for
			// again.
			this.PreviousCardCommand.RaiseCanExecuteChanged();
			this.NextCardCommand.RaiseCanExecuteChanged();
		}

		#endregion

		#region Редове на „Свързани анализи“ и сборник.

		private TechAnalysisRow AnalysisRow(TechAnalysis analysis) {
			TechAnalysisRow row;
			// One row per analysis is cached, so the same row instance appears in card lists and
			// in set lists, and UpdateAnalysisSelection can highlight it wherever it is.
			if (!this.analysisRows.TryGetValue(analysis, out row)) {
				TechAnalysis a = analysis;
				row = new TechAnalysisRow { Code = a.Code, Name = a.Name, Price = TechnologiesViewModel.PriceText(a), Unit = "/ " + a.Unit,
					Command = new HomeCommand(delegate { this.OpenAnalysis(a, true); }) };
				this.analysisRows.Add(analysis, row);
			}
			return row;
		}

		private TechSetLinkRow SetLink(TechAnalysisSet set) {
			TechAnalysisSet s = set;
			// Link rows are not cached; a new one is made on each call.
			return new TechSetLinkRow { Code = s.Code, Name = s.Name, CountLabel = Plural(s.Analyses.Count, "анализ", "анализа"),
				Command = new HomeCommand(delegate { this.OpenSet(s, true); }) };
		}

		private void AddBranches(List<object> rows, TechAnalysisSet set) {
			string last = null;
			foreach (TechAnalysis analysis in set.Analyses) {
				// A branch header is added when the branch code or name differs from the previous
				// analysis. For example, branches X, X, Y give header X, a1, a2, header Y, a3. An
				// empty name produces no header but still resets the comparison.
				string key = analysis.BranchCode + "|" + analysis.BranchName;
				if (key != last) {
					last = key;
					if (!string.IsNullOrEmpty(analysis.BranchName))
						rows.Add(new TechBranchRow { Name = analysis.BranchName });
				}
				rows.Add(this.AnalysisRow(analysis));
			}
		}

		// „Свързани анализи“: първо към точния анализ, после към същата тема между сборниците, после останалите в групата.
		private List<object> CardAnalysisRows(TechCardInfo card) {
			List<object> rows;
			// Rows are built once per card, and so is the count stored alongside them.
			if (this.cardAnalysisRows.TryGetValue(card, out rows))
				return rows;
			rows = new List<object>();
			TechSetsTier tier = default(TechSetsTier);
			// ForCard reports through tier how closely the returned sets relate to the card; tier
			// decides the note, the layout and whether other sets in the group are asked for.
			List<TechAnalysisSet> own = this.analyses.ForCard(card, ref tier);
			// At group level the own sets already are the group's sets, so no separate other list
			// is looked up.
			List<TechAnalysisSet> other = tier == TechSetsTier.Group ? new List<TechAnalysisSet>() : this.analyses.OtherInGroup(card, own);
			TechAnalysesTitleRow title = new TechAnalysesTitleRow { Title = "Анализи към „" + this.CardName(card) + "“" };
			// The note depends on the case: no sets at all, sets matching the theme rather than
			// the card, or group sets shown because the card has no analysis of its own.
			if (own.Count == 0 && other.Count == 0)
				title.Note = "Към тази карта още няма анализи.";
			else if (tier == TechSetsTier.Theme)
				title.Note = "Анализите са за същата тема, а не само за тази карта.";
			else if (tier == TechSetsTier.Group && own.Count > 0)
				title.Note = "За тази карта няма отделен анализ. Показани са сборниците от групата „" + card.Group.Name + "“.";
			rows.Add(title);
			if (tier == TechSetsTier.Group) {
				// За група е достатъчен списък с връзки, без разгънати анализи; обхватът и съдържанието са на чертежа.
				foreach (TechAnalysisSet set in own)
					rows.Add(this.SetLink(set));
			}
			else {
				foreach (TechAnalysisSet set in own) {
					TechAnalysisSet s = set;
					// At card or theme level each own set is expanded: a header row that opens the
					// set, followed by all its analyses grouped by branch.
					rows.Add(new TechSetHeaderRow { Code = s.Code, Name = s.Name, CountLabel = Plural(s.Analyses.Count, "анализ", "анализа"),
						Command = new HomeCommand(delegate { this.OpenSet(s, true); }) });
					this.AddBranches(rows, s);
				}
			}
			if (other.Count > 0) {
				rows.Add(new TechOtherSetsRow { Title = "Други анализи в групата" });
				foreach (TechAnalysisSet set in other)
					rows.Add(this.SetLink(set));
			}
			this.cardAnalysisRows.Add(card, rows);
			// Group-level results count as 0 for the badge. Otherwise the count is the total
			// number of analyses across the own sets; other sets in the group are never counted.
			this.cardAnalysisCounts[card] = tier == TechSetsTier.Group ? 0 : own.Sum(delegate (TechAnalysisSet s) { return s.Analyses.Count; });
			return rows;
		}

		private List<object> BuildSetRows(TechAnalysisSet set) {
			List<object> rows;
			// Set pages are cached per set, like the card rows.
			if (this.setRows.TryGetValue(set, out rows))
				return rows;
			TechSetPageHeaderRow header = new TechSetPageHeaderRow { Eyebrow = "СБОРНИК АНАЛИЗИ · " + set.Code, Name = set.Name, Meta = Plural(set.Analyses.Count, "анализ", "анализа") };
			if (set.Section != null) {
				TechSection section = set.Section;
				// The section chip and each card chip open their targets in different ways. The
				// section goes to the catalogue and closes the drawer, while a card opens with
				// keep=true so Back returns to the set.
				header.Chips.Add(new TechChipItem { Text = section.Code + " " + TechnologiesViewModel.SectionName(section), Command = new HomeCommand(delegate { this.OpenSectionInCatalog(section); }) });
			}
			foreach (TechCardInfo card in set.Cards) {
				TechCardInfo c = card;
				header.Chips.Add(new TechChipItem { Text = c.Code + " " + this.CardName(c), Command = new HomeCommand(delegate { this.OpenCard(c, true); }) });
			}
			rows = new List<object> { header };
			this.AddBranches(rows, set);
			this.setRows.Add(set, rows);
			return rows;
		}

		// Чертеж за анализ: код, наименование, плочки с цената и разходите, ресурси по видове.
		private TechAnalysisView BuildAnalysisView(TechAnalysis a) {
			TechAnalysisSet set = a.Set;
			// The currency is added only to the lead price tile; the other tiles show bare
			// numbers.
			string currency = string.IsNullOrEmpty(set.Currency) ? string.Empty : " " + set.Currency;
			TechAnalysisView view = new TechAnalysisView { Eyebrow = "АНАЛИЗНА ЦЕНА · " + a.Code, Name = a.Name, TableTitle = "Анализ за 1 " + a.Unit };
			if (set.Section != null) {
				TechSection section = set.Section;
				view.Chips.Add(new TechChipItem { Text = section.Code + " " + TechnologiesViewModel.SectionName(section), Command = new HomeCommand(delegate { this.OpenSectionInCatalog(section); }) });
			}
			view.Chips.Add(new TechChipItem { Text = set.Code + " " + set.Name, Command = new HomeCommand(delegate { this.OpenSet(set, true); }) });
			view.Tiles.Add(new TechAnalysisTile { Label = "Цена за " + a.Unit + ", без печалба", Value = TechAnalysesFile.Display(a.Price) + currency, IsLead = true });
			view.Tiles.Add(new TechAnalysisTile { Label = "Труд", Value = TechAnalysesFile.Display(a.Work) });
			view.Tiles.Add(new TechAnalysisTile { Label = "Материали", Value = TechAnalysesFile.Display(a.Materials) });
			view.Tiles.Add(new TechAnalysisTile { Label = "Механизация", Value = TechAnalysesFile.Display(a.Mechanization) });
			// The services tile appears only when the services amount parses to a value above
			// zero. Labour, materials, mechanisation and additional costs are always shown.
			if (TechAnalysesFile.Number(a.Services) > 0)
				view.Tiles.Add(new TechAnalysisTile { Label = "Услуги", Value = TechAnalysesFile.Display(a.Services) });
			view.Tiles.Add(new TechAnalysisTile { Label = "Допълнителни разходи", Value = TechAnalysesFile.Display(a.Additional) });
			List<string> percents = new List<string>();
			// Lists each overhead percentage that parses to more than zero. The note is set only
			// when at least one does, and the time norm is shown only inside that note.
			Action<string, string> add = delegate(string value, string label) { if (TechAnalysesFile.Number(value) > 0) percents.Add(label + " " + TechAnalysesFile.Display(value) + " %"); };
			add(set.WorkPercent, "труд"); add(set.MaterialsPercent, "материали");
			add(set.MechanizationPercent, "механизация"); add(set.ServicesPercent, "услуги");
			if (percents.Count > 0)
				view.Note = "Допълнителни разходи върху " + string.Join(", ", percents) + (string.IsNullOrEmpty(a.TimeNorm) ? string.Empty : " · Норма време " + TechAnalysesFile.Display(a.TimeNorm) + " ч.ч.");
			// The total of each resource kind, shown on that kind's group line; the keys match
			// those in Kinds.
			Dictionary<string, string> sums = new Dictionary<string, string> { { "tr", a.Work }, { "mt", a.Materials }, { "mh", a.Mechanization }, { "us", a.Services } };
			foreach (KeyValuePair<string, string> kind in TechnologiesViewModel.Kinds) {
				List<TechAnalysisResource> group = a.Resources.Where(delegate (TechAnalysisResource r) { return r.Kind == kind.Key; }).ToList();
				// Kinds with no resources get no group line at all.
				if (group.Count == 0) continue;
				view.Lines.Add(new TechAnalysisLine { IsGroup = true, Name = kind.Value, Value = TechAnalysesFile.Display(sums[kind.Key]) });
				foreach (TechAnalysisResource r in group)
					view.Lines.Add(new TechAnalysisLine { Code = r.Code, Name = r.Name, Unit = r.Unit,
						Norm = TechAnalysesFile.Display(r.Norm), K = TechAnalysesFile.Display(r.K), Price = TechAnalysesFile.Display(r.Price), Value = TechAnalysesFile.Display(r.Value) });
			}
			return view;
		}

		/// <summary>
		/// The resource kind codes in display order, each paired with its label. AnalysisLines,
		/// BuildAnalysisView and the sums keys all use these codes.
		/// </summary>
		private static readonly KeyValuePair<string, string>[] Kinds = {
			new KeyValuePair<string, string>("tr", "Труд"), new KeyValuePair<string, string>("mt", "Материали"),
			new KeyValuePair<string, string>("mh", "Механизация"), new KeyValuePair<string, string>("us", "Услуги")
		};

		private void CopyAnalysis() {
			// Copying works only while an analysis is shown in the drawer.
			if (!this.IsAnalysisMode)
				return;
			TechAnalysis analysis = this.drawer.Analysis;
			PEModel.AnalysisModel model = new PEModel.AnalysisModel();
			foreach (TechAnalysisResource r in analysis.Resources) {
				model.Resources.Add(new PEModel.ResourceModel {
					ResourceType = TechnologiesViewModel.ToResourceType(r.Kind), Code = r.Code, ResourceName = r.Name, ResourceDimension = r.Unit,
					Quantity = TechAnalysesFile.Number(r.Norm), K = string.IsNullOrEmpty(r.K) ? 1 : TechAnalysesFile.Number(r.K), UnitPrice = TechAnalysesFile.Number(r.Price)
				});
			}
			model.Code = analysis.Code;
			try {
				ClipboardServices.SetData(model);
			}
			catch (Exception ex) {
				// When the clipboard call fails, the error is shown and no confirmation appears.
				MessageBox.Show("Анализът не може да се копира: " + ex.Message, "Технологии", MessageBoxButton.OK, MessageBoxImage.Exclamation);
				return;
			}
			this.CopyStatus = "Анализ " + analysis.Code + " е копиран - поставете го в ред от сметката с „Вмъкни“.";
			// Stopping and starting again restarts the 5 second period, so a second copy keeps its
			// message for the full time.
			this.statusTimer.Stop();
			this.statusTimer.Start();
		}

		private static ResourceType ToResourceType(string kind) {
			switch (kind) {
				case "mt": return ResourceType.Material;
				case "mh": return ResourceType.Mechanization;
				case "us": return ResourceType.Other;
				// Any code other than the three listed, including the labour code, is mapped to
				// Work.
				default: return ResourceType.Work;
			}
		}

		#endregion
	}
}
