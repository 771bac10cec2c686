/*
 * Drives the quick search from a private IndexViewModel it creates itself. Each Query change
 * restarts a 160 ms timer whose tick calls Search, which passes the trimmed query to the index's
 * SearchCommand; when the index's IsSearching turns false, OnSearchCompleted is queued on the
 * dispatcher. That method keeps the first eight hits as QuickSearchResult rows with one
 * highlighted row, or searches again when the query changed or another search was requested
 * meanwhile. The estimate's selected row decides the add target, base selection lives in the
 * index's SearchGroups, and the bound flags are computed properties refreshed by explicit change
 * notifications.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using PECore;
using PEDataBaseModel;
using PEModel;

namespace PEDataBaseView
{
    /// <summary>
    /// One loaded analysis as it appears in the results list.
    /// </summary>
    public class QuickSearchResult : ViewModelBase
    {
        private bool _isHighlighted;

        public QuickSearchResult(IndexedCMPModel item)
        {
            this.Item = item;
        }

        /// <summary>
        /// The wrapped analysis; Add and OpenInIndex hand this object, not the row, on to the
        /// index.
        /// </summary>
        public IndexedCMPModel Item { get; private set; }

        public string Name => this.Item.Name;
        public string Code => this.Item.Code;
        public string BookCode => this.Item.BookCode;
        public string Unit => this.Item.Dimension;

        public bool IsHighlighted
        {
            get => _isHighlighted;
            // Set only by SyncHighlight, which keeps exactly one row of the list flagged.
            set => SetProperty(ref _isHighlighted, value);
        }
    }

    /// <summary>
    /// The quick search of the Index workspace.
    ///
    /// Data Indexes already had everything required to search as the user is typing - the
    /// ordered word index, the per-base search order, the CMP filter, the bases to search.
    /// The only thing the Search box lacked was anywhere to show what was found - this class
    /// only arranges that, it does not search any differently.
    /// </summary>
    public class IndexQuickSearchViewModel : ViewModelBase
    {
        /// <summary>
        /// Only this many rows are built; TotalCount still counts everything the index found.
        /// </summary>
        public const int VisibleResults = 8;

        /// <summary>
        /// From this many found analyses on, the count is shown as a lower bound.
        /// </summary>
        private const int MaxResults = 300;

        private readonly DataBaseTabViewModel _dataBases;
        private readonly EstimatingModel _estimatingModel;
        private readonly IndexViewModel _index;
        /// <summary>
        /// Debounces typing and base toggles into one search per pause.
        /// </summary>
        private readonly DispatcherTimer _searchTimer;
        /// <summary>
        /// The groups currently subscribed to, kept apart from SearchGroups so they can still be
        /// detached after that collection has changed.
        /// </summary>
        private readonly List<IndexSearchGroup> _watchedGroups = new List<IndexSearchGroup>();

        private string _query = string.Empty;
        private string _notice;
        private string _targetText;
        private bool _isTargetValid;
        /// <summary>
        /// True from a completed search until the next ClearResults, so the nothing-found line does
        /// not show before the first search finishes.
        /// </summary>
        private bool _hasSearched;
        /// <summary>
        /// Set when Search is called while the index is busy; OnSearchCompleted then discards that
        /// result and searches again.
        /// </summary>
        private bool _pendingSearch;
        /// <summary>
        /// The trimmed query the running search started with, compared with the current query when
        /// it completes.
        /// </summary>
        private string _searchingQuery;
        private int _totalCount;
        /// <summary>
        /// Position in Results, reset to 0 after each search; ClearResults does not reset it, so it
        /// can point past the list, where HighlightedResult yields null.
        /// </summary>
        private int _highlighted;

        public IndexQuickSearchViewModel(DataBaseTabViewModel dataBases, EstimatingModel estimatingModel)
        {
            _dataBases = dataBases;
            _estimatingModel = estimatingModel;

            // One hidden index serves every estimate - the bound one is only ever shown
            // in the Data Indexes workspace itself.
            _index = dataBases.CreateIndexViewModel();
            this.Results = new ObservableCollection<QuickSearchResult>();

            _searchTimer = new DispatcherTimer(DispatcherPriority.Background)
            {
                // Long enough that fast typing does not search - and run through the base
                // resolution - on every single letter.
                Interval = TimeSpan.FromMilliseconds(160)
            };
            // Stopping in the tick makes each started countdown fire at most once.
            _searchTimer.Tick += (e, g) =>
            {
                _searchTimer.Stop();
                this.Search();
            };

            // Completion is detected through the index's IsSearching notification rather than
            // through SearchCommand itself.
            _index.PropertyChanged += this.Index_PropertyChanged;
            _index.SearchGroups.CollectionChanged += this.SearchGroups_CollectionChanged;
            this.WatchGroups();

            this.SelectGroupsCommand = new HomeCommand<string>(mode => _index.SelectGroupsCommand.Execute(mode));
            // A null group is ignored; flipping IsSelected reaches Group_PropertyChanged, which
            // refreshes the counts and restarts the timer.
            this.ToggleGroupCommand = new HomeCommand<IndexSearchGroup>(group =>
            {
                if (group != null)
                {
                    group.IsSelected = !group.IsSelected;
                }
            });

            // The bases themselves (and the index that wraps them) are loaded
            // asynchronously - show the state once they are, so the filter is not empty at
            // first and then quietly change underneath the user.
            _dataBases.DataBaseLoaded += (e, g) => Application.Current?.Dispatcher?.BeginInvoke((Action)this.Refresh);
            // Changes of the estimate selection update TargetText and IsTargetValid as soon as
            // they are raised.
            _estimatingModel.OnSelectedRowChangedEvent += (e, g) => this.UpdateTarget();

            this.UpdateTarget();
        }

        #region State

        public string Query
        {
            get => _query;
            set
            {
                // Null becomes empty; when SetProperty reports no change, nothing else runs and a
                // pending countdown keeps going.
                if (!this.SetProperty(ref _query, value ?? string.Empty))
                {
                    return;
                }

                // Any edit clears a notice left over from a failed add.
                this.Notice = null;
                this.OnPropertysChanged(nameof(HasQuery));
                // Stop followed by Start restarts the countdown: letters typed 100 ms apart keep
                // pushing the search back, and it runs 160 ms after the last one.
                _searchTimer.Stop();

                if (this.HasQuery)
                {
                    // Searching straight away - an explicit Search button is not required,
                    // and with the search becoming live it would only be an extra click to
                    // make one's living.
                    _searchTimer.Start();
                }
                else
                {
                    // An emptied or whitespace-only query clears the list at once, without waiting
                    // for the timer.
                    this.ClearResults();
                }
            }
        }

        public bool HasQuery => !string.IsNullOrWhiteSpace(_query);

        public ObservableCollection<QuickSearchResult> Results { get; private set; }

        public int TotalCount
        {
            get => _totalCount;
            private set
            {
                if (this.SetProperty(ref _totalCount, value))
                {
                    this.OnPropertysChanged(nameof(CountText));
                }
            }
        }

        /// <summary>
        /// From MaxResults on the count reads as a lower bound - the search has to be
        /// refined to get any further.
        /// </summary>
        public string CountText
        {
            get
            {
                // Worked example: 412 found reads as 300+, 1 takes the singular form, and 0 or 7
                // the plural.
                var count = _totalCount;
                if (count >= MaxResults)
                {
                    return MaxResults + "+ позиции";
                }

                return count == 1 ? "1 позиция" : count + " позиции";
            }
        }

        public ObservableCollection<IndexSearchGroup> SearchGroups => _index.SearchGroups;

        /// <summary>
        /// Counted afresh on every read, since IsSelected changes are only signalled through
        /// RaiseGroups.
        /// </summary>
        public int SelectedGroupsCount => this.SearchGroups.Count(g => g.IsSelected);

        /// <summary>
        /// False while no groups exist, so an index still loading does not read as filtered.
        /// </summary>
        public bool IsFiltered => this.SearchGroups.Count > 0 && this.SelectedGroupsCount < this.SearchGroups.Count;

        public string GroupsText
        {
            get
            {
                var selected = this.SelectedGroupsCount;
                var total = this.SearchGroups.Count;
                // Cases in order: no groups yet, all selected (singular for a single base), none
                // selected, then selected of total, e.g. 2 of 5.
                if (total == 0)
                {
                    return "базите се зареждат";
                }
                if (selected == total)
                {
                    return total == 1 ? "1 база" : "всички " + total + " бази";
                }
                if (selected == 0)
                {
                    return "нито една база";
                }

                return string.Format("{0} от {1} бази", selected, total);
            }
        }

        public bool IsLoading
        {
            get
            {
                var groups = _dataBases.GroupsDataBase;
                // Loading lasts until both the groups database and its index database are present.
                return groups == null || groups.IndexDataBase == null;
            }
        }

        /// <summary>
        /// No base selected at all is not an error - it searches none and
        /// there is nothing to find, exactly like unchecking them in Data Indexes.
        /// </summary>
        public bool NoGroups => !this.IsLoading && this.SearchGroups.Count > 0
            && this.SelectedGroupsCount == 0;

        /// <summary>
        /// Shown only after a completed search with no hits, and never together with the loading or
        /// no-bases lines.
        /// </summary>
        public bool IsEmpty => _hasSearched && this.HasQuery && !this.IsLoading
            && !this.NoGroups && this.Results.Count == 0;

        public bool HasResults => this.Results.Count > 0;

        public string Notice
        {
            get => _notice;
            set
            {
                // Set by Add to the target text when nothing can be added; cleared by query edits,
                // a valid target and a successful add.
                if (this.SetProperty(ref _notice, value))
                {
                    this.OnPropertysChanged(nameof(HasNotice));
                }
            }
        }

        public bool HasNotice => !string.IsNullOrEmpty(_notice);

        public string TargetText
        {
            get => _targetText;
            private set => this.SetProperty(ref _targetText, value);
        }

        public bool IsTargetValid
        {
            get => _isTargetValid;
            private set => this.SetProperty(ref _isTargetValid, value);
        }

        #endregion

        #region Commands

        public HomeCommand<string> SelectGroupsCommand { get; private set; }
        public HomeCommand<IndexSearchGroup> ToggleGroupCommand { get; private set; }

        #endregion

        #region Searching

        public void Refresh()
        {
            TryExecute.ThisCode(() =>
            {
                // The index's own group sync and warm-up run first, so the group properties,
                // target and search below see the current bases.
                _index.SyncGroups();
                // An index that arrived after LoadIndex found nothing wrapped around itself -
                // wrapping it here covers the estimate that is opened, or given bases for the
                // first time, while the quick search has been closed.
                IndexViewModel.WarmUpIndex(_dataBases.GroupsDataBase);
            });

            this.RaiseGroups();
            this.UpdateTarget();

            // With a query the search reruns at once; without one only the loading and empty flags
            // are re-announced.
            if (this.HasQuery)
            {
                this.Search();
            }
            else
            {
                this.OnPropertysChanged(nameof(IsLoading), nameof(IsEmpty));
            }
        }

        public void Search()
        {
            // Stopped first so a direct call, such as from Refresh, is not followed by a duplicate
            // tick.
            _searchTimer.Stop();

            // While the bases load the list is emptied; the DataBaseLoaded refresh searches again
            // once they arrive.
            if (!this.HasQuery || this.IsLoading)
            {
                this.ClearResults();
                this.OnPropertysChanged(nameof(IsLoading));
                return;
            }

            if (_index.IsSearching)
            {
                // A search still running is never cut off - the new one follows it.
                _pendingSearch = true;
                return;
            }

            // Only the trimmed text is searched, e.g. "  concrete slab " runs as "concrete slab".
            _searchingQuery = _query.Trim();
            _index.SearchCommand.Execute(_searchingQuery);
        }

        private void Index_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the change of IsSearching to false matters; it fires for every search on the
            // private index, and the handling is queued rather than run inside the notification.
            if (e.PropertyName != nameof(IndexViewModel.IsSearching) || _index.IsSearching)
            {
                return;
            }

            Application.Current?.Dispatcher?.BeginInvoke((Action)this.OnSearchCompleted);
        }

        private void OnSearchCompleted()
        {
            // A result is dropped when another search was requested, the query was cleared, or the
            // trimmed query differs: if "conc" is still running when "concrete" is searched, the
            // "conc" hits are thrown away and "concrete" is searched.
            if (_pendingSearch || !this.HasQuery || _searchingQuery != _query.Trim())
            {
                _pendingSearch = false;
                if (this.HasQuery)
                {
                    this.Search();
                }
                return;
            }

            var found = _index.SearchedCMP;
            this.Results.Clear();
            foreach (var item in found.Take(VisibleResults))
            {
                this.Results.Add(new QuickSearchResult(item));
            }

            // TotalCount covers every hit, e.g. 120 found shows 8 rows and a count of 120.
            this.TotalCount = found.Count;
            _hasSearched = true;

            // The first - best matching - result is ready to be added by Enter straight
            // away, which is how an estimator works: type a few words, press Enter, keep
            // typing.
            _highlighted = 0;
            // With no hits SyncHighlight flags nothing and HighlightedResult is null.
            this.SyncHighlight();

            this.RaiseGroups();
            this.OnPropertysChanged(nameof(IsLoading), nameof(IsEmpty), nameof(HasResults));
        }

        private void ClearResults()
        {
            this.Results.Clear();
            this.TotalCount = 0;
            // Clearing _hasSearched keeps IsEmpty false until the next completed search.
            _hasSearched = false;
            this.OnPropertysChanged(nameof(IsEmpty), nameof(HasResults));
        }

        public void MoveHighlight(int delta)
        {
            if (this.Results.Count == 0)
            {
                return;
            }

            // Clamped, not wrapped: with 8 rows, Down on row 7 stays on 7 and Up on row 0 stays on
            // 0.
            _highlighted = Math.Max(0, Math.Min(this.Results.Count - 1, _highlighted + delta));
            this.SyncHighlight();
        }

        public void Highlight(QuickSearchResult result)
        {
            var index = this.Results.IndexOf(result);
            // A row not in the current list, such as one from an earlier search, is ignored.
            if (index < 0)
            {
                return;
            }

            _highlighted = index;
            this.SyncHighlight();
        }

        public QuickSearchResult HighlightedResult
        {
            get
            {
                return _highlighted < 0 || _highlighted >= this.Results.Count
                    ? null
                    : this.Results[_highlighted];
            }
        }

        private void SyncHighlight()
        {
            for (var i = 0; i < this.Results.Count; i++)
            {
                this.Results[i].IsHighlighted = i == _highlighted;
            }
        }

        #endregion

        #region Adding

        /// <summary>
        /// The analysis goes into the selected row through the index's own add command.
        /// Returns true when something was actually added and the popup can close.
        /// </summary>
        public bool Add(QuickSearchResult result)
        {
            if (result == null)
            {
                return false;
            }

            // The target is read again here instead of trusting IsTargetValid from the last
            // selection event.
            this.UpdateTarget();
            if (!this.IsTargetValid)
            {
                // The reason text becomes the notice, shown in orange in the drop-down.
                this.Notice = this.TargetText;
                return false;
            }

            this.Notice = null;
            _index.AddAnalysisCommand.Execute(result.Item);
            // Read again after the add so TargetText reflects whatever row the add command left
            // selected.
            this.UpdateTarget();
            return true;
        }

        public void OpenInIndex(QuickSearchResult result)
        {
            // Unselected groups become the exclusion set, duplicate keys collapsing in the
            // HashSet; a null result opens the index with no item.
            var excluded = new HashSet<string>(this.SearchGroups.Where(g => !g.IsSelected).Select(g => g.Key));
            _dataBases.OpenIndex(_query.Trim(), excluded, result?.Item);
        }

        /// <summary>
        /// Only a position can take an analysis - for any other row, or none, the text
        /// explains what to select instead.
        /// </summary>
        private void UpdateTarget()
        {
            var row = _estimatingModel.SelectedRow;
            // Only a RowModel counts as a target; a CloneModel and any other row type each get
            // their own explanation.
            if (row is RowModel)
            {
                // Line breaks become spaces, e.g. "Wall\r\nplaster" becomes "Wall  plaster" with
                // two spaces, since only the ends are trimmed.
                var name = (row.RowName ?? string.Empty).Replace("\r", " ").Replace("\n", " ").Trim();
                var code = row.PathCode;
                // Without a PathCode the name is shown in quotes, otherwise the code goes before
                // it.
                this.TargetText = string.IsNullOrEmpty(code)
                    ? "Добавяне в позиция „" + name + "“"
                    : "Добавяне в позиция " + code + " " + name;
                this.IsTargetValid = true;
                this.Notice = null;
                return;
            }

            this.IsTargetValid = false;
            if (row == null)
            {
                this.TargetText = "Няма избрана позиция в сметката - изберете ред, за да добавите анализа.";
            }
            else if (row is CloneModel)
            {
                this.TargetText = "Избран е клон - изберете позиция в него, за да добавите анализа.";
            }
            else
            {
                this.TargetText = "Избраният ред не е позиция - изберете позиция, за да добавите анализа.";
            }
        }

        #endregion

        #region Bases

        private void SearchGroups_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // The whole collection is re-watched on any change, so groups added or replaced get
            // the handler and removed ones lose it.
            this.WatchGroups();
            this.RaiseGroups();
        }

        private void WatchGroups()
        {
            // Every old subscription is removed before the new ones are added, so a group still
            // present is not subscribed twice.
            foreach (var group in _watchedGroups)
            {
                group.PropertyChanged -= this.Group_PropertyChanged;
            }
            _watchedGroups.Clear();
            _watchedGroups.AddRange(this.SearchGroups);
            foreach (var group in _watchedGroups)
            {
                group.PropertyChanged += this.Group_PropertyChanged;
            }
        }

        private void Group_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(IndexSearchGroup.IsSelected))
            {
                return;
            }

            this.RaiseGroups();
            if (this.HasQuery)
            {
                // Restarting the timer means toggling several bases in quick succession leads to
                // one search.
                _searchTimer.Stop();
                _searchTimer.Start();
            }
        }

        private void RaiseGroups()
        {
            // IsEmpty is raised too because it depends on NoGroups.
            this.OnPropertysChanged(nameof(SelectedGroupsCount), nameof(IsFiltered), nameof(GroupsText), nameof(NoGroups), nameof(IsEmpty));
        }

        #endregion
    }
}
