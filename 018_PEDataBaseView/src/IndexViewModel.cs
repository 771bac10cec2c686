/*
 * Backs a search screen over a reference database of priced analyses and resource lists, and turns
 * chosen results into clipboard data or changes to the open estimate. On tab 0 a query ranks
 * analyses with one static BM25 index and keeps only hits from the checked source groups. Tabs 1
 * to 4 rank resource names with per-collection indexes held in a static cache. SyncGroups runs
 * before the analyses search and the related-analyses lookup so the current database, the group
 * list and the caches agree, and it empties the resource cache whenever the database instance
 * changes. Every add command recalculates the estimate and then records an undo step.
 */
using PECommon;
using PECommon.Helpers;
using PECommon.Services;
using PECore;
using PEDataBaseModel;
using PEDimesionService;
using PEModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace PEDataBaseView
{
    /// <summary>
    /// The index fields are static, so every instance of this view model shares the same cached
    /// indexes and the same lock.
    /// </summary>
    public class IndexViewModel : ViewModelBase
    {
        /// <summary>
        /// Estimate that the add commands change. Its hour price or work rate feeds every analysis
        /// conversion below.
        /// </summary>
        private readonly EstimatingModel _estimatingModel;
        /// <summary>
        /// Called on every SyncGroups to fetch the current database. A null delegate is treated as
        /// having no database.
        /// </summary>
        private readonly Func<GroupsModel> _getGroups;
        /// <summary>
        /// Database instance last seen by SyncGroups. A reference comparison against it decides
        /// whether the groups and caches must be rebuilt.
        /// </summary>
        private GroupsModel _groupsDataBaseModel;
        // Постоянен Bm25-индекс върху анализите на текущата база.
        private static GroupsModel _indexedModel;
        /// <summary>
        /// Rebuilt by GetIndex when the model instance or its analysis count changes. It is read
        /// and written only under _indexLock.
        /// </summary>
        private static Bm25Index _index;
        // Максимален брой резултати от едно търсене.
        private const int MaxResults = 300;
        // Кеш на индекс по една ресурсна таблица (Work/Materials/Mechanization/Others).
        private static readonly object _indexLock = new object();
        /// <summary>
        /// Keyed by the resource collection instance. An entry is rebuilt when the collection's
        /// count no longer equals the index's document count.
        /// </summary>
        private static readonly Dictionary<object, Bm25Index> _resourceIndexes
            = new Dictionary<object, Bm25Index>();
        /// <summary>
        /// Used only by AddAnalysisExecute to compare and convert units.
        /// </summary>
        private DimensionService _dimensionService;
        /// <summary>
        /// Result lists for each tab. Each search replaces the whole collection through its
        /// property setter instead of editing it in place.
        /// </summary>
        private ObservableCollection<IndexedCMPModel> _searchedCMP = new ObservableCollection<IndexedCMPModel>();
        private ObservableCollection<WorkModel> _searchedWork = new ObservableCollection<WorkModel>();
        private ObservableCollection<MaterialModel> _searchedMaterial = new ObservableCollection<MaterialModel>();
        private ObservableCollection<MechanizationModel> _searchedMechanization = new ObservableCollection<MechanizationModel>();
        private ObservableCollection<OthersModel> _searchedOther = new ObservableCollection<OthersModel>();
        public ObservableCollection<IndexedCMPModel> SearchedCMP { get => _searchedCMP; set => this.SetProperty(ref _searchedCMP, value); }
        public ObservableCollection<WorkModel> SearchedWork { get => _searchedWork; set => this.SetProperty(ref _searchedWork, value); }
        public ObservableCollection<MaterialModel> SearchedMaterial { get => _searchedMaterial; set => this.SetProperty(ref _searchedMaterial, value); }
        public ObservableCollection<MechanizationModel> SearchedMechanization { get => _searchedMechanization; set => this.SetProperty(ref _searchedMechanization, value); }
        public ObservableCollection<OthersModel> SearchedOther { get => _searchedOther; set => this.SetProperty(ref _searchedOther, value); }

        /// <summary>
        /// Active tab: 0 analyses, 1 work, 2 materials, 3 mechanization, 4 others. SearchExecute
        /// switches on it, and any other value makes a search do nothing.
        /// </summary>
        private int _selectedIndex = 0;
        /// <summary>
        /// When true, the copy and add commands reset K factors with ReplaceKHelper before handing
        /// resources over.
        /// </summary>
        private bool _replaceK = true;
        private bool _isSearching;
        // Селекциите в ресурсните таблици, по които се търсят свързаните анализи.
        private object _selectedWorkItem;
        private object _selectedMaterialItem;
        private object _selectedMechanizationItem;
        private object _selectedOtherItem;

        public int SelectedIndex { get => _selectedIndex; set => this.SetProperty(ref _selectedIndex, value); }
        public bool ReplaceK { get => _replaceK; set => this.SetProperty(ref _replaceK, value); }

        /// <summary>
        /// Raised only around the analyses search on tab 0. Resource searches never change it.
        /// </summary>
        public bool IsSearching { get => _isSearching; set => this.SetProperty(ref _isSearching, value); }

        /// <summary>
        /// Groups of the current database. Only the checked ones pass the filter of the analyses
        /// search and of the related-analyses lookup.
        /// </summary>
        public ObservableCollection<IndexSearchGroup> SearchGroups { get; private set; }

        /// <summary>
        /// Menu source: two command entries with the parameters "all" and "none", a separator, and
        /// then the same objects held in SearchGroups. Checking a group in the menu therefore
        /// changes the search filter directly.
        /// </summary>
        public ObservableCollection<IndexSearchGroup> GroupMenuItems { get; private set; }

        public HomeCommand<string> SelectViewCommand { get; set; }
        public HomeCommand<string> SearchCommand { get; set; }
        public HomeCommand<string> ShowRelatedAnalysesCommand { get; set; }
        /// <summary>
        /// Set by the resource tables. ShowRelatedAnalysesCommand reads one of these by property
        /// name rather than by value.
        /// </summary>
        public object SelectedWorkItem { get => _selectedWorkItem; set => this.SetProperty(ref _selectedWorkItem, value); }
        public object SelectedMaterialItem { get => _selectedMaterialItem; set => this.SetProperty(ref _selectedMaterialItem, value); }
        public object SelectedMechanizationItem { get => _selectedMechanizationItem; set => this.SetProperty(ref _selectedMechanizationItem, value); }
        public object SelectedOtherItem { get => _selectedOtherItem; set => this.SetProperty(ref _selectedOtherItem, value); }
        public HomeCommand<string> SelectGroupsCommand { get; set; }
        public HomeCommand<IndexedCMPModel> CopyAnalysisCommand { get; set; }
        public HomeCommand<IndexedCMPModel> AddRowCommand { get; set; }
        public HomeCommand<IndexedCMPModel> AddAnalysisCommand { get; set; }
        public HomeCommand<WorkModel> WorkCopyCommand { get; set; }
        public HomeCommand<WorkModel> WorkAddCommand { get; set; }
        public HomeCommand<MaterialModel> MaterialCopyCommand { get; set; }
        public HomeCommand<MaterialModel> MaterialAddCommand { get; set; }

        public HomeCommand<MechanizationModel> MechanizationCopyCommand { get; set; }
        public HomeCommand<MechanizationModel> MechanizationAddCommand { get; set; }

        public HomeCommand<OthersModel> OtherCopyCommand { get; set; }
        public HomeCommand<OthersModel> OtherAddCommand { get; set; }

        /// <summary>
        /// Groups are synced here so SearchGroups and the menu are filled before the view binds to
        /// them.
        /// </summary>
        public IndexViewModel(EstimatingModel estimatingModel, Func<GroupsModel> getGroups, DimensionService dimensionService)
        {
            _estimatingModel = estimatingModel;
            _getGroups = getGroups;
            // Групите се четат от подадения източник при всяко синхронизиране.
            SearchGroups = new ObservableCollection<IndexSearchGroup>();
            GroupMenuItems = new ObservableCollection<IndexSearchGroup>();

            _dimensionService = dimensionService;
            SelectViewCommand = new HomeCommand<string>(SelectViewExecute);
            SearchCommand = new HomeCommand<string>(SearchExecute, SearchCanExecute);
            ShowRelatedAnalysesCommand = new HomeCommand<string>(ShowRelatedAnalysesExecute, _ => true);
            // Every group is checked for "all" and unchecked for any other parameter, "none"
            // included.
            SelectGroupsCommand = new HomeCommand<string>(mode =>
            {
                foreach (IndexSearchGroup group in SearchGroups)
                    group.IsSelected = mode == "all";
            });
            CopyAnalysisCommand = new HomeCommand<IndexedCMPModel>(CopyAnalysisExecute);
            AddRowCommand = new HomeCommand<IndexedCMPModel>(AddRowExecute);
            AddAnalysisCommand = new HomeCommand<IndexedCMPModel>(AddAnalysisExecute);
            WorkCopyCommand = new HomeCommand<WorkModel>(WorkCopyExecute);
            WorkAddCommand = new HomeCommand<WorkModel>(WorkAddExecute);
            MaterialCopyCommand = new HomeCommand<MaterialModel>(MaterialCopyExecute);
            MaterialAddCommand = new HomeCommand<MaterialModel>(MaterialAddExecute);
            MechanizationCopyCommand = new HomeCommand<MechanizationModel>(MechanizationCopyExecute);
            MechanizationAddCommand = new HomeCommand<MechanizationModel>(MechanizationAddExecute);
            OtherCopyCommand = new HomeCommand<OthersModel>(OthersCopyExecute);
            OtherAddCommand = new HomeCommand<OthersModel>(OthersAddExecute);
            // Synced after the commands exist, so the menu's "all" and "none" entries carry
            // SelectGroupsCommand.
            SyncGroups();
        }

        /// <summary>
        /// The parameter is the tab number as text. int.Parse throws on anything that is not a
        /// number.
        /// </summary>
        private void SelectViewExecute(string index)
        {
            this.SelectedIndex = int.Parse(index);
        }
        private void SearchExecute(string searchString)
        {
            switch (SelectedIndex)
            {
                case 0:
                    // Syncing first picks up a database swap made since the last search before the
                    // groups are read below.
                    SyncGroups();
                    GroupsModel groups = _groupsDataBaseModel;
                    // Checked keys are captured before the action runs, so the filter uses the
                    // selection as it stood when the command fired.
                    HashSet<string> selected = new HashSet<string>(
                        SearchGroups.Where(g => g.IsSelected).Select(g => g.Key));

                    TryExecute.ThisCode(
                        action: () =>
                        {
                            // An empty query or a missing database yields an empty list rather
                            // than every analysis.
                            if (String.IsNullOrEmpty(searchString) || groups == null)
                            {
                                this.SearchedCMP = new ObservableCollection<IndexedCMPModel>();
                                return;
                            }
                            ObservableCollection<IndexedCMPModel> rows = groups.IndexDataBase.CMP;
                            // The filter receives a document position, which is the row's position
                            // in CMP because GetIndex adds names in CMP order. Rows outside the
                            // checked groups are dropped, and at most MaxResults hits come back.
                            List<Bm25Hit> hits = GetIndex(groups).Search(
                                searchString, MaxResults,
                                document => selected.Contains(
                                    IndexSearchGroup.MakeKey(rows[document].BookCode, rows[document].BookDescription)));
                            ObservableCollection<IndexedCMPModel> result = new ObservableCollection<IndexedCMPModel>();
                            foreach (Bm25Hit hit in hits)
                            {
                                // The score is written onto the shared row object, so the row
                                // carries the latest score wherever else it is shown.
                                rows[hit.Document].Similarity = (float)hit.Score;
                                result.Add(rows[hit.Document]);
                            }
                            this.SearchedCMP = result;
                        },
                        beforeAction: () => this.IsSearching = true,
                        afterAction: () => this.IsSearching = false);
                    break;
                case 1:
                    // Resource tabs run without TryExecute, IsSearching or a group sync. A null
                    // database passes null items, which gives an empty list.
                    this.SearchedWork = SearchResources(_groupsDataBaseModel?.IndexDataBase.Work, searchString, worker => worker.Name);
                    break;
                case 2:
                    this.SearchedMaterial = SearchResources(_groupsDataBaseModel?.IndexDataBase.Materials, searchString, material => material.Name);
                    break;
                case 3:
                    this.SearchedMechanization = SearchResources(_groupsDataBaseModel?.IndexDataBase.Mechanization, searchString, machine => machine.Name);
                    break;
                case 4:
                    this.SearchedOther = SearchResources(_groupsDataBaseModel?.IndexDataBase.Others, searchString, other => other.Name);
                    break;
            }
        }

        /// <summary>
        /// Синхронизира групите с текущата база. Пази избора на потребителя
        /// при смяна на базата — нови групи влизат отметнати.
        /// </summary>
        public void SyncGroups()
        {
            // With no delegate the current database counts as null.
            GroupsModel current = _getGroups != null ? _getGroups() : null;
            // The same instance with groups already loaded means nothing changed, so the user's
            // checks and the cached indexes are kept.
            if (ReferenceEquals(current, _groupsDataBaseModel) && SearchGroups.Count > 0)
                return;

            _groupsDataBaseModel = current;
            lock (_indexLock)
            {
                // Resource indexes are keyed by the old database's collections, so they are
                // dropped. The analyses index checks the model reference on its own in GetIndex.
                _resourceIndexes.Clear();
            }

            // Only unchecked keys are remembered, so a group stays unchecked only if it was
            // unchecked before. Example: old groups A and B with B unchecked; new groups A, B and
            // C come in as A checked, B unchecked, C checked.
            HashSet<string> previouslyUnselected = new HashSet<string>(
                SearchGroups.Where(g => g.IsSelected == false).Select(g => g.Key));

            SearchGroups.Clear();
            if (current == null)
                return;

            HashSet<string> seen = new HashSet<string>();
            foreach (GroupModel group in current.GroupsList)
            {
                IndexSearchGroup item = new IndexSearchGroup { Code = group.Code, Name = group.Name };
                // Групи с повтарящ се ключ се пропускат.
                if (!seen.Add(item.Key))
                    continue;
                item.IsSelected = !previouslyUnselected.Contains(item.Key);
                SearchGroups.Add(item);
            }

            // The menu is rebuilt on each sync so it holds the new group objects that the search
            // reads.
            GroupMenuItems.Clear();
            GroupMenuItems.Add(new IndexSearchGroup
            {
                Code = "Всички",
                IsCheckable = false,
                IsSelected = false,
                Command = SelectGroupsCommand,
                CommandParameter = "all",
            });
            GroupMenuItems.Add(new IndexSearchGroup
            {
                Code = "Нито една",
                IsCheckable = false,
                IsSelected = false,
                Command = SelectGroupsCommand,
                CommandParameter = "none",
            });
            GroupMenuItems.Add(new IndexSearchGroup { IsSeparator = true, IsCheckable = false, IsSelected = false });
            foreach (IndexSearchGroup group in SearchGroups)
                GroupMenuItems.Add(group);
        }

        /// <summary>
        /// Ranks one resource list by the names that the name selector returns. A null or empty
        /// list, or an empty query, returns an empty collection.
        /// </summary>
        private static ObservableCollection<T> SearchResources<T>(IList<T> items, string searchString, Func<T, string> name)
        {
            ObservableCollection<T> result = new ObservableCollection<T>();
            if (items == null || items.Count == 0 || String.IsNullOrEmpty(searchString))
                return result;

            Bm25Index index = null;
            lock (_indexLock)
            {
                // Example: an index built over 120 materials is reused until the list holds a
                // different count, such as 121, and is then rebuilt from every current name.
                if (!_resourceIndexes.TryGetValue(items, out index) || index.DocumentCount != items.Count)
                {
                    List<string> names = new List<string>(items.Count);
                    foreach (T item in items)
                        names.Add(name(item));
                    index = new Bm25Index(names);
                    // Stored under the collection instance so the next search on the same list
                    // skips the rebuild.
                    _resourceIndexes[items] = index;
                }
            }

            // The search runs outside the lock. hit.Document is the item's position because names
            // were added in list order.
            foreach (Bm25Hit hit in index.Search(searchString, MaxResults))
                result.Add(items[hit.Document]);
            return result;
        }

        /// <summary>
        /// Построява search-индекса в пул-нишка веднага след като моделите са
        /// готови, така че първото търсене да не чака. GetIndex е под lock и
        /// индексът е общ за всички инстанции.
        /// </summary>
        public static void WarmUpIndex(GroupsModel groups)
        {
            // Without an index database there are no analyses to index.
            if (groups == null || groups.IndexDataBase == null)
                return;
            System.Threading.ThreadPool.QueueUserWorkItem(_ =>
            {
                // Exceptions are swallowed, so a failed warm-up leaves the previous index in place
                // and the next real search tries the build again through GetIndex.
                try { GetIndex(groups); } catch { }
            });
        }

        /// <summary>
        /// Returns the cached analyses index, or builds a new one over the analysis names. Holding
        /// the lock for the whole build makes a search wait for a warm-up that is already running
        /// instead of building a second index.
        /// </summary>
        private static Bm25Index GetIndex(GroupsModel groups)
        {
            lock (_indexLock)
            {
                // Ключът е моделът + броят анализи.
                if (_index != null && ReferenceEquals(_indexedModel, groups)
                    && _index.DocumentCount == groups.IndexDataBase.CMP.Count)
                    return _index;

                // Names go in CMP order, so document number N always points at CMP[N].
                List<string> names = new List<string>(groups.IndexDataBase.CMP.Count);
                foreach (IndexedCMPModel row in groups.IndexDataBase.CMP)
                    names.Add(row.Name);
                _index = new Bm25Index(names);
                // The model reference is stored so the next call can reuse this index.
                _indexedModel = groups;
                return _index;
            }
        }

        // Параметърът е името на свойството със селекцията, не самата стойност.
        private void ShowRelatedAnalysesExecute(string which)
            => ShowRelatedAnalyses(SelectedResourceItem(which));

        /// <summary>
        /// Изкарва всички анализи, в които влиза избраният ресурс, в същия списък,
        /// в който излизат резултатите от търсенето.
        /// </summary>
        public void ShowRelatedAnalyses(object item)
        {
            // Lists every analysis from the checked groups that contains the given resource. The
            // list replaces the analyses-tab results and that tab is shown.
            TryExecute.ThisCode(
                action: () =>
                {
                    SyncGroups();
                    GroupsModel groups = _groupsDataBaseModel;

                    // Unknown item types end the lookup silently, including the null that
                    // SelectedResourceItem returns for an unknown property name.
                    if (groups == null || !DescribeResource(
                        item, out ResourceType type, out string name))
                        return;

                    HashSet<string> selected = new HashSet<string>(
                        SearchGroups.Where(g => g.IsSelected).Select(g => g.Key));

                    ObservableCollection<IndexedCMPModel> result = new ObservableCollection<IndexedCMPModel>();
                    foreach (IndexedCMPModel row in groups.IndexDataBase.CMP)
                    {
                        // Rows without resources, or from a group that is not checked, are
                        // skipped.
                        if (row.Analisys?.Resources == null || !selected.Contains(
                            IndexSearchGroup.MakeKey(row.BookCode, row.BookDescription)))
                            continue;

                        foreach (PEDataBaseModel.ResourceModel resource in row.Analisys.Resources)
                        {
                            // The type has to match first, so a material and a work item with the
                            // same name never match each other.
                            if (resource.Type != type || !IsSameResource(resource.Name, name, type))
                                continue;

                            // Анализите влизат независимо от думите, затова сходството е максимално.
                            row.Similarity = 1f;
                            result.Add(row);
                            // Stopping at the first match adds a row once, even when it lists the
                            // resource several times.
                            break;
                        }
                    }

                    SearchedCMP = result;
                    // Switches to the analyses tab so the related rows are visible.
                    SelectedIndex = 0;

                    // The user is told only when nothing matched, so an empty list is never shown
                    // without explanation.
                    if (result.Count == 0)
                        DialogService.Alert(
                            $"Няма анализи с ресурса „{name}“ в отметнатите бази.",
                            "Свързани анализи",
                            400);
                });
        }

        /// <summary>
        /// Maps the property name given as the command parameter to its backing field. Any other
        /// name yields null.
        /// </summary>
        private object SelectedResourceItem(string which)
        {
            switch (which)
            {
                case nameof(SelectedWorkItem): return _selectedWorkItem;
                case nameof(SelectedMaterialItem): return _selectedMaterialItem;
                case nameof(SelectedMechanizationItem): return _selectedMechanizationItem;
                case nameof(SelectedOtherItem): return _selectedOtherItem;
                default: return null;
            }
        }

        // Work се пази като „Име - 01“ с разреда в края на името.
        private static bool DescribeResource(object item, out ResourceType type, out string name)
        {
            // The out parameters are assigned before any test, so they hold Work and null when
            // false is returned, and callers must check the return value.
            type = ResourceType.Work;
            name = null;

            if (item is WorkModel work)
            {
                // Work names are built the way analyses store them. Example: name "Painter " at
                // II gives "Painter - 02". A null Name throws here and is caught by the
                // caller's TryExecute.
                name = work.Name.Trim() + " - " + GradeOf(work.Lavel);
                return true;
            }
            if (item is MaterialModel material)
            {
                type = ResourceType.Material;
                name = material.Name;
                return true;
            }
            if (item is MechanizationModel machine)
            {
                type = ResourceType.Mechanization;
                name = machine.Name;
                return true;
            }
            if (item is OthersModel other)
            {
                type = ResourceType.Other;
                name = other.Name;
                return true;
            }
            return false;
        }

        /// <summary>
        /// II gives "02" and III gives "03". Any other value, I included, gives "01".
        /// </summary>
        private static string GradeOf(WorkLavel lavel)
        {
            switch (lavel)
            {
                case WorkLavel.II: return "02";
                case WorkLavel.III: return "03";
                default: return "01";
            }
        }

        private static bool IsSameResource(string resourceName, string name, ResourceType type)
        {
            // Both names are normalized, so case and whitespace runs do not affect the match.
            string a = NormalizeName(resourceName);
            string b = NormalizeName(name);
            if (a == b)
                return true;

            // Resources other than work must match exactly after normalization.
            if (type != ResourceType.Work)
                return false;

            // „Име - NN“ — разредът се сравнява без водещите нули.
            int sepA = a.LastIndexOf(" - ", StringComparison.Ordinal);
            int sepB = b.LastIndexOf(" - ", StringComparison.Ordinal);
            // Example: "PAINTER - 2" against "PAINTER - 02" fails the exact test, but both contain
            // " - ", both prefixes are "PAINTER", and both grades trim to "2", so they match. A
            // name without " - " never matches this way.
            return sepA >= 0 && sepB >= 0
                && a.Substring(0, sepA) == b.Substring(0, sepB)
                && a.Substring(sepA + 3).TrimStart('0') == b.Substring(sepB + 3).TrimStart('0');
        }

        /// <summary>
        /// Null becomes an empty string. The name is trimmed, each whitespace run becomes one
        /// space, and the text is upper-cased invariantly, so " concrete\tc20 " becomes "CONCRETE
        /// C20".
        /// </summary>
        private static string NormalizeName(string name)
            => System.Text.RegularExpressions.Regex.Replace((name ?? string.Empty).Trim(), @"\s+", " ").ToUpperInvariant();

        /// <summary>
        /// Always true, so a search can start with any text. Empty text then clears the results of
        /// the analyses and resource tabs.
        /// </summary>
        private bool SearchCanExecute(string searchString)
        {
            return true;
        }

        /// <summary>
        /// Converts the analysis at the recommended hour price, resets K if ReplaceK is set, and
        /// puts the result on the clipboard without changing the estimate.
        /// </summary>
        private void CopyAnalysisExecute(IndexedCMPModel selectedRow)
        {
            TryExecute.ThisCode(
                action: () =>
                {
                    var newAnalisysModel = AnalysisHelper.ToAnalysis(selectedRow.Analisys, _estimatingModel.RecommendedHourPrice);
                    if (ReplaceK)
                    {
                        ReplaceKHelper.SetDefaultK(newAnalisysModel);
                    }

                    ClipboardServices.SetData(newAnalisysModel);
                });
        }

        /// <summary>
        /// Appends a new estimate row built from the database analysis. Its notes read "code:
        /// name", and its analysis is converted with AdditionalValues.WorkRate.
        /// </summary>
        private void AddRowExecute(IndexedCMPModel selectedRow)
        {
            TryExecute.ThisCode(
                action: () =>
                {
                    var newRow = RowFactory.CreateRow(
                        selectedRow.Code,
                        selectedRow.Name,
                        selectedRow.Dimension,
                        _estimatingModel.RecommendedHourPrice,
                        AnalysisHelper.ToAnalysis(selectedRow.Analisys, _estimatingModel.AdditionalValues.WorkRate),
                        _estimatingModel.AdditionalValues,
                        $"{selectedRow.Code}: {selectedRow.Name}");
                    _estimatingModel.EditCommands.AddRow(newRow);
                    // K is reset on the row's own analysis after the row has been added.
                    if (ReplaceK)
                    {
                        ReplaceKHelper.SetDefaultK(newRow.RowAnalisys);
                    }
                    // The estimate is recalculated first and only then recorded as an undo step.
                    // Every add command keeps this order.
                    _estimatingModel.DeepUpdate();
                    UndoRedoExtension.AddChange();
                });
        }

        /// <summary>
        /// Loads a database analysis into the selected estimate row. Nothing happens unless the
        /// selected row is a RowModel.
        /// </summary>
        private void AddAnalysisExecute(IndexedCMPModel selectedRow)
        {
            TryExecute.ThisCode(
                action: () =>
                {
                    if (selectedRow == null)
                        return;
                    var newAnalisysModel = AnalysisHelper.ToAnalysis(selectedRow.Analisys, _estimatingModel.RecommendedHourPrice);

                    if (ReplaceK)
                    {
                        ReplaceKHelper.SetDefaultK(newAnalisysModel);
                    }
                    if (_estimatingModel.ConditionsExtension.SelectedRowIsRowModel)
                    {
                        string rowDimension = _estimatingModel.SelectedRow.RowDimension;
                        string analysisDimension = selectedRow.Dimension;
                        double factor = 0;

                        bool sameDim = true;
                        // If the dimension service throws, sameDim stays true and the analysis is
                        // added without any conversion.
                        try
                        {
                            sameDim = _dimensionService.GetUserDimensionCode(rowDimension) == _dimensionService.GetUserDimensionCode(analysisDimension);
                        }
                        catch { }

                        if (!sameDim)
                        {
                            // The dialog writes rowDimension and factor back through ref. A factor
                            // of 0 afterwards means no conversion was chosen.
                            DialogService.PromptForUnitConversion(
                                "Дименсиите не съвпадат",
                                $"Дименсията на избраната позиция е {rowDimension}, а на тази от базата данни {analysisDimension}. Изберете как да се уеднаквят.",
                                "Конвертирай по дименсия",
                                "Конвертирай с коефициент",
                                analysisDimension,
                                _dimensionService,
                                ref rowDimension,
                                ref factor,
                                rowDimension);

                            // Quantities are divided by the factor. Example: factor 100 turns a
                            // quantity of 5 into 0.05. A zero factor returns before the row is
                            // touched.
                            if (factor != 0)
                            {
                                foreach (var rs in newAnalisysModel.Resources)
                                    rs.Quantity /= factor;
                            }
                            else
                            {
                                return;
                            }
                        }

                        // A row that already holds an analysis offers three choices: replace it,
                        // append the resources, or merge them into existing ones.
                        if (_estimatingModel.ConditionsExtension.SelectedAnalysisIsNotEmptu)
                        {
                            DialogService.PropmptThreeChoiseDialog(
                                "В избрания ред вече има въведен анализ. Изберете опция.",
                                "Замести",
                                "Добави без промени",
                                "Добави с обединяване на ресурсите",
                                action1: () =>
                                {
                                    // Replace swaps in the analysis and the code but keeps the
                                    // row's existing notes.
                                    _estimatingModel.SelectedRow.RowAnalisys = newAnalisysModel;
                                    _estimatingModel.SelectedRow.Code = selectedRow.Code;
                                },
                                action2: () =>
                                {
                                    // Append adds a clone of each converted resource, with K reset
                                    // again when ReplaceK is set.
                                    foreach (var r in newAnalisysModel.Resources)
                                    {
                                        var sel = r.CloneThis();
                                        if (ReplaceK)
                                            ReplaceKHelper.SetDefaultK(sel);
                                        _estimatingModel.SelectedRow.RowAnalisys.Resources.Add(sel);
                                    }
                                },
                                action3: () =>
                                {
                                    // Merge hands each converted resource to
                                    // ResourceHelper.AddToExistingResource for the selected row's
                                    // analysis.
                                    foreach (var r in newAnalisysModel.Resources)
                                    {
                                        var sel = r.CloneThis();
                                        if (ReplaceK && sel.K != 1)
                                            sel.K = 1;
                                        ResourceHelper.AddToExistingResource(_estimatingModel.SelectedRow.RowAnalisys, r);
                                    }
                                });
                        }
                        else
                        {
                            // An empty analysis is replaced directly, and the notes are
                            // overwritten with "code: name" followed by a newline.
                            _estimatingModel.SelectedRow.RowAnalisys = newAnalisysModel;
                            _estimatingModel.SelectedRow.Code = selectedRow.Code;
                            _estimatingModel.SelectedRow.Notes = $"{selectedRow.Code}: {selectedRow.Name}\n";
                        }
                        // These calls run after the dialog call returns, whichever choice was
                        // taken.
                        _estimatingModel.DeepUpdate();
                        UndoRedoExtension.AddChange();
                    }
                });
        }

        /// <summary>
        /// Puts a work resource with the item's code, name and rate on the clipboard. The estimate
        /// stays unchanged.
        /// </summary>
        private void WorkCopyExecute(WorkModel selectedWorker)
        {
            if (selectedWorker == null)
                return;

            ClipboardServices.SetData(ResourceFactory.CreateWorkResource(selectedWorker.Code, selectedWorker.Name, selectedWorker.Rate));
        }

        /// <summary>
        /// Add commands act only when the selected row is a RowModel, and they ignore a null item.
        /// </summary>
        private void WorkAddExecute(WorkModel selectedWorker)
        {
            if (!(_estimatingModel.SelectedRow is RowModel))
                return;
            if (selectedWorker == null)
                return;
            var newResourceModel = ResourceFactory.CreateWorkResource(selectedWorker.Code, selectedWorker.Name, selectedWorker.Rate);
            _estimatingModel.SelectedRow.RowAnalisys.Resources.Add(newResourceModel);
            _estimatingModel.DeepUpdate();
            UndoRedoExtension.AddChange();
        }

        private void MaterialCopyExecute(MaterialModel selectedMaterial)
        {
            if (selectedMaterial == null)
                return;
            var newResourceModel = ResourceFactory.CreateMaterialResource(selectedMaterial.Code, selectedMaterial.Name, selectedMaterial.Dimension, selectedMaterial.Dsr);
            // double.Parse uses the current culture and throws on text it cannot read. The copy
            // and add commands run without TryExecute, so such an exception leaves this method.
            newResourceModel.UnitPrice = double.Parse(selectedMaterial.UnitPrice);
            ClipboardServices.SetData(newResourceModel);
        }

        /// <summary>
        /// Same resource as the copy command, appended to the selected row's analysis and followed
        /// by recalculation and an undo step.
        /// </summary>
        private void MaterialAddExecute(MaterialModel selectedMaterial)
        {
            if (!(_estimatingModel.SelectedRow is RowModel))
                return;
            if (selectedMaterial == null)
                return;
            var newResourceModel = ResourceFactory.CreateMaterialResource(selectedMaterial.Code, selectedMaterial.Name, selectedMaterial.Dimension, selectedMaterial.Dsr);
            newResourceModel.UnitPrice = double.Parse(selectedMaterial.UnitPrice);
            _estimatingModel.SelectedRow.RowAnalisys.Resources.Add(newResourceModel);
            _estimatingModel.DeepUpdate();
            UndoRedoExtension.AddChange();
        }

        /// <summary>
        /// Mechanization resources take code, name and dimension. The price is parsed from text
        /// afterwards, as for materials.
        /// </summary>
        private void MechanizationCopyExecute(MechanizationModel mechanizationModel)
        {
            if (mechanizationModel == null)
                return;
            var newResourceModel = ResourceFactory.CreateMechanizationResource(mechanizationModel.Code, mechanizationModel.Name, mechanizationModel.Dimension);
            newResourceModel.UnitPrice = double.Parse(mechanizationModel.UnitPrice);
            ClipboardServices.SetData(newResourceModel);
        }

        /// <summary>
        /// Adds to the selected row only when it is a RowModel, then recalculates and records an
        /// undo step.
        /// </summary>
        private void MechanizationAddExecute(MechanizationModel mechanizationModel)
        {
            if (!(_estimatingModel.SelectedRow is RowModel))
                return;
            if (mechanizationModel == null)
                return;
            var newResourceModel = ResourceFactory.CreateMechanizationResource(mechanizationModel.Code, mechanizationModel.Name, mechanizationModel.Dimension);
            newResourceModel.UnitPrice = double.Parse(mechanizationModel.UnitPrice);
            _estimatingModel.SelectedRow.RowAnalisys.Resources.Add(newResourceModel);
            _estimatingModel.DeepUpdate();
            UndoRedoExtension.AddChange();
        }

        private void OthersCopyExecute(OthersModel othersModel)
        {
            if (othersModel == null)
                return;
            // CreateOtherResource takes no arguments, so the code, name, dimension and price are
            // set on the new resource afterwards.
            var newResourceModel = ResourceFactory.CreateOtherResource();
            newResourceModel.Code = othersModel.Code;
            newResourceModel.ResourceName = othersModel.Name;
            newResourceModel.ResourceDimension = othersModel.Dimension;
            newResourceModel.UnitPrice = double.Parse(othersModel.UnitPrice);
            ClipboardServices.SetData(newResourceModel);
        }

        /// <summary>
        /// Builds the same resource as OthersCopyExecute and appends it to the selected row's
        /// analysis.
        /// </summary>
        private void OthersAddExecute(OthersModel othersModel)
        {
            if (!(_estimatingModel.SelectedRow is RowModel))
                return;
            if (othersModel == null)
                return;
            var newResourceModel = ResourceFactory.CreateOtherResource();
            newResourceModel.Code = othersModel.Code;
            newResourceModel.ResourceName = othersModel.Name;
            newResourceModel.ResourceDimension = othersModel.Dimension;
            newResourceModel.UnitPrice = double.Parse(othersModel.UnitPrice);
            _estimatingModel.SelectedRow.RowAnalisys.Resources.Add(newResourceModel);
            _estimatingModel.DeepUpdate();
            UndoRedoExtension.AddChange();
        }

    }
}
