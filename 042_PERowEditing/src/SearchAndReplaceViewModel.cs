/*
 * Keeps the state of one search or replace dialog: the text to find, the replacement, the search
 * options and the list of matching rows. Any change to the text or options runs FindExecute, which
 * walks every row of the estimating model, flags matches, collects them in _result and selects the
 * first. The find, replace and paste commands then act on _estimatingModel.SelectedRow, and each
 * edit is followed by a fresh search or a step through _result. Edits record an undo step through
 * UndoRedoExtension.AddChange.
 */
using PECommon;
using PECommon.Helpers;
using PECommon.Services;
using PECore;
using PEModel;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;

namespace PERowEditing
{
    class SearchAndReplaceViewModel : ViewModelBase
    {
        #region Fields
        private EstimatingModel _estimatingModel;
        private string _searchString;
        private string _searchStatus;
        private string _replaceString;
        private SearchAndReplaceType _type;
        private RowSearchModel _searchParameters;
        /// <summary>
        /// Holds matches in the order EstimatingIteratorHelper visits them and is cleared at the
        /// start of every FindExecute, so it never keeps rows from an earlier search.
        /// </summary>
        private ObservableCollection<RowBase> _result;
        #endregion

        #region Poperties
        public string SearchString
        {
            get => _searchString;
            set
            {
                // Assigning the text it already holds, for example confirming the same query
                // again, moves the selection to the next match before SetProperty is called.
                if (value == _searchString)
                    if (FindNextCanExecute() == true)
                        FindNextExecute();
                SetProperty(ref _searchString, value, () =>
                {
                    FindExecute();
                    RaiseCommands();

                });
            }
        }
        public string SearchStatus
        {
            get
            {
                if (string.IsNullOrEmpty(_searchStatus) == false)
                    return _searchStatus;
                return Type.GetDescription();
            }
            set
            {
                SetProperty(ref _searchStatus, value, () =>
                {
                    // A message with neither bracket is wrapped, so "3 found" becomes the type's
                    // description followed by "[3 found]"; a message already containing a bracket
                    // is kept as given. Empty text would be wrapped into empty brackets, so the
                    // next check resets it to the bare description.
                    if (_searchStatus.Contains('[') == false && _searchStatus.Contains(']') == false)
                        _searchStatus = $"{Type.GetDescription()} [{_searchStatus}]";

                    if (value == string.Empty)
                        _searchStatus = Type.GetDescription();

                    // Announced again so the window header shows the wrapped text, which is what
                    // OpenWindowsService.ActivateByHeader looks for.
                    OnPropertyChanged(nameof(SearchStatus));
                });
            }
        }
        public string ReplaceString
        {
            get => _replaceString;
            set
            {
                SetProperty(ref _replaceString, value, () =>
                {
                    ReplaceNextCommand.RaiseCanExecuteChanged();
                    ReplaceAllCommand.RaiseCanExecuteChanged();
                });
            }
        }
        public SearchAndReplaceType Type { get => _type; set => SetProperty(ref _type, value); }
        public RowSearchModel SearchParameters { get => _searchParameters; set => SetProperty(ref _searchParameters, value); }
        public HomeCommand FindCommand { get; set; }
        public HomeCommand FindNextCommand { get; set; }
        public HomeCommand ReplaceNextCommand { get; set; }
        public HomeCommand ReplaceAllCommand { get; set; }
        public HomeCommand PasteNextCommand { get; set; }
        public HomeCommand PasteAllCommand { get; set; }

        #endregion

        public SearchAndReplaceViewModel(EstimatingModel estimatingModel, SearchAndReplaceType type)
        {
            _estimatingModel = estimatingModel;
            _result = new ObservableCollection<RowBase>();
            SearchParameters = new RowSearchModel();

            // Replace only edits code, name and unit, so searching numbers and resources is
            // switched off here; these defaults are set before subscribing to PropertyChanged, so
            // they start no search while the commands below are still null.
            if (type == SearchAndReplaceType.Replace)
            {
                SearchParameters.Numbers = false;
                SearchParameters.Resources = false;
            }

            SearchParameters.PropertyChanged += OnSearchParametersChanged;

            Type = type;
            FindCommand = new HomeCommand(FindExecute, FindCanExecute);
            FindNextCommand = new HomeCommand(FindNextExecute, FindNextCanExecute);
            ReplaceNextCommand = new HomeCommand(ReplaceNextExecute, ReplaceNextCanExecute);
            ReplaceAllCommand = new HomeCommand(ReplaceAllExecute, ReplaceAllCanExecute);
            PasteNextCommand = new HomeCommand(PasteNextExecute, PasteNextCanExecute);
            PasteAllCommand = new HomeCommand(PasteAllExecute, PasteAllCanExecute);
        }

        #region OnChange

        /// <summary>
        /// A changed search option repeats the search and re-evaluates every command, since the
        /// matches and the selected row may both have changed.
        /// </summary>
        private void OnSearchParametersChanged(object sender, PropertyChangedEventArgs e)
        {
            FindExecute();
            RaiseCommands();
        }

        #endregion

        private void RaiseCommands()
        {
            FindCommand.RaiseCanExecuteChanged();
            FindNextCommand.RaiseCanExecuteChanged();
            ReplaceNextCommand.RaiseCanExecuteChanged();
            ReplaceAllCommand.RaiseCanExecuteChanged();
            PasteNextCommand.RaiseCanExecuteChanged();
            PasteAllCommand.RaiseCanExecuteChanged();
        }

        public void RefreshCommands()
        {
            RaiseCommands();
        }

        #region FindCommand

        /// <summary>
        /// Flags are reset on every row in both branches, so rows that matched an earlier search
        /// lose their flag. Empty text is not searched at all and leaves _result empty, which
        /// disables every command that needs a match.
        /// </summary>
        void FindExecute()
        {
            _result.Clear();
            SearchStatus = string.Empty;

            if (SearchString == string.Empty)
            {
                EstimatingIteratorHelper.Iterate(_estimatingModel,
                row =>
                {
                    row.Flag = RowFlag.None;
                    row.FlagMessage = string.Empty;
                });
                return;
            }

            EstimatingIteratorHelper.Iterate(_estimatingModel,
                row =>
                {
                    if (row == null)
                        return;

                    if (row.Contain(SearchString, SearchParameters))
                    {
                        row.Flag = RowFlag.Yellow;
                        row.FlagMessage = $"Този ред съдържа '{SearchString}'";
                        _result.Add(row);
                    }
                    else
                    {
                        row.Flag = RowFlag.None;
                        row.FlagMessage = string.Empty;
                    }
                });
            // Selects the first match in iteration order, or clears the selection when there is
            // none.
            _estimatingModel.SelectedRow = _result.FirstOrDefault();
            SearchStatus = $"намерени са {_result.Count()} резултата за '{_searchString}'";

        }

        /// <summary>
        /// Null text or options disable searching; empty text is allowed because FindExecute uses
        /// it to clear the flags.
        /// </summary>
        bool FindCanExecute() => SearchString != null && SearchParameters != null;

        void FindNextExecute()
        {
            if (_result.Count() == 0)
                return;

            // Steps forward and wraps around: with three matches, a selection at index 2 goes back
            // to 0, and a selection outside the results (IndexOf gives -1) also starts at 0.
            int currentIndex = _result.IndexOf(_estimatingModel.SelectedRow);
            if (currentIndex == -1 || currentIndex >= _result.Count() - 1)
                currentIndex = 0;
            else
                currentIndex++;
            RowBase nextItem = _result[currentIndex];
            _estimatingModel.SelectedRow = nextItem;
        }

        bool FindNextCanExecute()
        {
            return _result != null && _result.Count() > 0;
        }
        #endregion

        #region ReplaceCommands

        void ReplaceNextExecute()
        {
            ReplaceNextTheMethod();
            RaiseCommands();
            UndoRedoExtension.AddChange();
        }

        /// <summary>
        /// Applies String.Replace, which is ordinal and case-sensitive, to every occurrence inside
        /// each field enabled in SearchParameters, on the selected row only. It then searches
        /// again, which rebuilds _result and reselects the first remaining match.
        /// </summary>
        private void ReplaceNextTheMethod()
        {
            if (SearchParameters.Code)
            {
                _estimatingModel.SelectedRow.Code = _estimatingModel.SelectedRow.Code.Replace(_searchString, _replaceString);
            }

            if (SearchParameters.Name)
            {
                _estimatingModel.SelectedRow.RowName = _estimatingModel.SelectedRow.RowName.Replace(_searchString, _replaceString);
            }

            if (SearchParameters.Dimension)
            {
                _estimatingModel.SelectedRow.RowDimension = _estimatingModel.SelectedRow.RowDimension.Replace(_searchString, _replaceString);
            }

            if (FindCanExecute() == true)
                FindExecute();
        }

        /// <summary>
        /// Besides a match and a selection, the three edited fields must be non-null because
        /// ReplaceNextTheMethod calls Replace on them. Texts that differ only in case are rejected,
        /// so "abc" to "ABC" stays disabled even though the replace itself is case-sensitive.
        /// </summary>
        bool ReplaceNextCanExecute()
        {
            return _result != null &&
                _result.Count() > 0 &&
                _replaceString != null &&
                _searchString != null &&
                _searchString.ToLower() != _replaceString.ToLower() &&
                _searchParameters != null &&

                _estimatingModel.SelectedRow != null &&
                _estimatingModel.SelectedRow.Code != null &&
                _estimatingModel.SelectedRow.RowName != null &&
                _estimatingModel.SelectedRow.RowDimension != null;
        }

        /// <summary>
        /// Each pass selects the next row of the snapshot and edits it, so every match is edited
        /// once even though ReplaceNextTheMethod re-runs the search. With 3 matches the loop makes
        /// 3 passes, and a pass does nothing when its row can no longer be replaced.
        /// </summary>
        void ReplaceAllExecute()
        {
            // Counted before replacing, since the later searches shrink _result; the status
            // message reports this number.
            int countResult = _result.Count();
            var tempResult = new ObservableCollection<RowBase>(_result);

            foreach (var row in tempResult)
            {
                _estimatingModel.SelectedRow = row;
                if (ReplaceNextCanExecute() == true)
                {
                    ReplaceNextTheMethod();
                }
            }

            if (FindCanExecute() == true)
                FindExecute();

            RaiseCommands();
            UndoRedoExtension.AddChange();
            SearchStatus = $"'{_replaceString}' е заместен в {countResult} резултата";
        }

        bool ReplaceAllCanExecute()
        {
            return ReplaceNextCanExecute();
        }
        #endregion

        #region PasteCommands
        void PasteNextExecute()
        {
            // No choice is passed, so a row that already has an analysis gets its own three-way
            // prompt.
            PasteIntoSelectedRow(null);

            // _result is not rebuilt after pasting, so stepping continues from the row just pasted
            // into.
            if (FindNextCanExecute() == true)
                FindNextExecute();

            _estimatingModel.DeepUpdate();
            UndoRedoExtension.AddChange();
            RaiseCommands();
        }

        bool PasteNextCanExecute()
        {
            bool containsRow = ClipboardServices.ContainsData<RowModel>();
            bool containsAnalysis = ClipboardServices.ContainsData<AnalysisModel>();
            bool containsResource = ClipboardServices.ContainsData<ResourceModel>();
            // Enabled when the clipboard holds any of the three kinds the paste can apply; unlike
            // replace, no replacement text is needed.
            bool containsData = containsRow || containsAnalysis || containsResource;

            return _result != null &&
                _result.Count() > 0 &&
                _searchString != null &&
                _searchParameters != null &&

                _estimatingModel.SelectedRow != null &&
            containsData;
        }

        void PasteAllExecute()
        {
            var tempResult = new ObservableCollection<RowBase>(_result);

            int? choice = null;

            int countResult = tempResult.Count();
            bool isRowCopied = ClipboardServices.ContainsData<RowModel>() || ClipboardServices.ContainsData<AnalysisModel>();
            // Counts only RowModel matches whose analysis has at least one resource.
            bool thereIsAnalysisInTheRows = tempResult.Any(row => row is RowModel && row.RowAnalisys != null && row.RowAnalisys.Resources != null && row.RowAnalisys.Resources.Count > 0);

            // The question is asked once for all rows. The answer is kept as 1 replace, 2 append
            // or 3 merge and handed to every PasteIntoSelectedRow call, so ApplyAnalysis does not
            // prompt per row. If choice is still null when the dialog returns, nothing is pasted.
            if (isRowCopied && thereIsAnalysisInTheRows)
            {
                DialogService.PropmptThreeChoiseDialog(
                "В откритите редове вече има въведени анализи. Изберете опция?",
                "Замести", "Добави без промени", "Добави с обединяване на ресурсите",
                () => { choice = 1; },
                () => { choice = 2; },
                () => { choice = 3; });

                if (choice == null)
                    return;
            }

            // PasteIntoSelectedRow works on the selected row, so each match is selected in turn
            // before pasting.
            foreach (var row in tempResult)
            {
                _estimatingModel.SelectedRow = row;
                PasteIntoSelectedRow(choice);
            }

            if (FindCanExecute() == true)
                FindExecute();

            // The checks run in this order so that when the clipboard holds several kinds, the
            // resource message wins over the analysis, and the analysis over the row.
            string dataDescription = string.Empty;

            if (ClipboardServices.ContainsData<RowModel>())
                dataDescription = $"Анализът от копираният ред";

            if (ClipboardServices.ContainsData<AnalysisModel>())
                dataDescription = $"Копираният анализ";

            if (ClipboardServices.ContainsData<ResourceModel>())
                dataDescription = $"Копираният ресурс";

            SearchStatus = string.IsNullOrEmpty(dataDescription) ? string.Empty : $"{dataDescription} е вмъкнат в {countResult} резултата";

            _estimatingModel.DeepUpdate();
            UndoRedoExtension.AddChange();
            RaiseCommands();
        }

        bool PasteAllCanExecute()
        {
            return PasteNextCanExecute();
        }

        private void PasteIntoSelectedRow(int? choice)
        {
            // Only RowModel rows take pasted data; other matches are left untouched.
            if (_estimatingModel.ConditionsExtension.SelectedRowIsRowModel == false)
                return;


            // The three blocks are independent, so a clipboard holding several kinds applies each
            // one in order: row, then analysis, then resource.
            if (ClipboardServices.ContainsData<RowModel>())
            {
                //вмъква или замества код номер и анализ
                var tempRow = ClipboardServices.GetData<RowModel>();
                // The copied row's code travels with its analysis, so a replace also takes over
                // the code.
                if (tempRow != null)
                {
                    //анализа е в отделен елемент и трябва да бъде подаден като параметър
                    ApplyAnalysis(tempRow.RowAnalisys, tempRow.Code, choice);
                }
            }

            if (ClipboardServices.ContainsData<AnalysisModel>())
            {
                //вмъква или замества анализа
                var tempAnalisys = ClipboardServices.GetData<AnalysisModel>();
                if (tempAnalisys != null)
                {
                    // A null code keeps the row's own code when a bare analysis is pasted.
                    ApplyAnalysis(tempAnalisys, null, choice);
                }
            }

            if (ClipboardServices.ContainsData<ResourceModel>())
            {
                //вмъква ресурса
                var tempResorce = ClipboardServices.GetData<ResourceModel>();
                // A resource is added only to a row that already has an analysis; otherwise it is
                // dropped.
                if (tempResorce != null && _estimatingModel.SelectedRow.RowAnalisys != null)
                {
                    _estimatingModel.SelectedRow.RowAnalisys.Resources.Add(tempResorce);
                }
            }
        }

        /// <summary>
        /// When ConditionsExtension.SelectedAnalysisIsNotEmptu is false, the analysis is replaced
        /// with no question. Otherwise a null choice opens the three-way prompt for this row, whose
        /// buttons call the helpers directly. A value from PasteAllExecute selects the helper
        /// without asking, and any value other than 1, 2 or 3 does nothing.
        /// </summary>
        private void ApplyAnalysis(AnalysisModel analysis, string code, int? choice)
        {
            if (analysis == null)
                return;

            if (_estimatingModel.ConditionsExtension.SelectedAnalysisIsNotEmptu == false)
            {
                ReplaceAnalysis(analysis, code);
                return;
            }

            if (choice == null)
            {
                DialogService.PropmptThreeChoiseDialog(
                "В избрания ред вече има въведен анализ. Изберете опция.",
                "Замести", "Добави без промени", "Добави с обединяване на ресурсите",
                () => { ReplaceAnalysis(analysis, code); },
                () => { AppendAnalysisResources(analysis); },
                () => { MergeAnalysisResources(analysis); });
                return;
            }

            if (choice == 1)
                ReplaceAnalysis(analysis, code);
            if (choice == 2)
                AppendAnalysisResources(analysis);
            if (choice == 3)
                MergeAnalysisResources(analysis);
        }

        /// <summary>
        /// The code is overwritten only when one is given, which happens for a pasted row and not
        /// for a pasted analysis.
        /// </summary>
        private void ReplaceAnalysis(AnalysisModel analysis, string code)
        {
            _estimatingModel.SelectedRow.RowAnalisys = analysis;
            if (code != null)
                _estimatingModel.SelectedRow.Code = code;
        }

        /// <summary>
        /// Each resource is passed through CloneThis before being added, and the resources already
        /// in the analysis are kept.
        /// </summary>
        private void AppendAnalysisResources(AnalysisModel analysis)
        {
            foreach (var resource in analysis.Resources)
            {
                _estimatingModel.SelectedRow.RowAnalisys.Resources.Add(resource.CloneThis());
            }
        }

        /// <summary>
        /// Hands each pasted resource to the analysis's AddToExistingResource; unlike the append
        /// path, CloneThis is not called here.
        /// </summary>
        private void MergeAnalysisResources(AnalysisModel analysis)
        {
            foreach (var resource in analysis.Resources)
            {
                _estimatingModel.SelectedRow.RowAnalisys.AddToExistingResource(resource);
            }
        }
        #endregion
    }
}
