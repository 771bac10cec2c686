/*
 * Keeps the rows found by XdbSearchService.Find, highlights them in the editor document and moves
 * the editor between them in a loop, replacing text in the selected row or in all found rows.
 * Changing the search string or any search parameter reruns the search, reveals the first hit and
 * updates whether the three commands can run. Replace operations rerun the search without
 * revealing the first hit, then write their own counts into the status line.
 */
using System;
using System.Collections.Generic;
using PECore;
using VelsaVo.Editing;

namespace VelsaVoEditing
{
    /// <summary>
    /// Панел за търсене и/или заместване в текущия изглед:
    /// - търсене при промяна на полето за търсене;
    /// - последователно търсене между резултатите;
    /// - статус с броя на намерените или заместените редове.
    /// </summary>
    internal class XdbSearchViewModel : ViewModelBase
    {
        private readonly XdbEditorViewModel _editor;
        private PECore.SearchAndReplaceType _type;
        private XdbSearchParameters _parameters;
        /// <summary>
        /// Found rows in the order Find returned them; rebuilt on every Refresh, and all three
        /// command availability checks depend on it.
        /// </summary>
        private readonly List<XdbEditorRow> _result = new List<XdbEditorRow>();
        private string _searchString = string.Empty;
        private string _replaceString = string.Empty;
        private string _searchStatus = string.Empty;

        public XdbSearchViewModel(XdbEditorViewModel editor, PECore.SearchAndReplaceType type)
        {
            _editor = editor;
            _type = type;
            Parameters = new XdbSearchParameters();
            // Any parameter change reruns the search at once, so the highlighting always matches
            // the current options.
            Parameters.PropertyChanged += OnParametersChanged;

            FindNextCommand = new HomeCommand(FindNextExecute, FindNextCanExecute);
            ReplaceNextCommand = new HomeCommand(ReplaceNextExecute, ReplaceNextCanExecute);
            ReplaceAllCommand = new HomeCommand(ReplaceAllExecute, ReplaceAllCanExecute);
        }

        public static string HeaderFor(PECore.SearchAndReplaceType type) =>
            type == PECore.SearchAndReplaceType.Replace ? "Заместване в базата" : "Търсене в базата";

        /// <summary>
        /// Низ за търсене; при повторно задаване на същия низ се преминава към следващия резултат.
        /// </summary>
        public string SearchString
        {
            get => _searchString;
            set
            {
                // Null becomes empty so that clearing the box removes all highlighting.
                string v = value ?? string.Empty;
                // Entering the same string again jumps to the next hit instead of searching again,
                // but only while there are hits. Any other value runs a fresh search through the
                // callback.
                if (v == _searchString && FindNextCanExecute()) FindNextExecute();
                else SetProperty(ref _searchString, v, () =>
                {
                    FindExecute();
                    RaiseCommands();
                });
            }
        }

        public string ReplaceString
        {
            get => _replaceString;
            set => SetProperty(ref _replaceString, value ?? string.Empty, RaiseCommands);
        }

        /// <summary>Заглавие на панела плюс (ако има) статуса на последната операция.</summary>
        public string SearchStatus
        {
            // The panel header is always shown; a non-empty status is added in brackets, so an
            // empty status shows only the header.
            get => string.IsNullOrEmpty(_searchStatus) ? HeaderFor(_type) : $"{HeaderFor(_type)} [{_searchStatus}]";
            set => SetProperty(ref _searchStatus, value ?? string.Empty);
        }

        public PECore.SearchAndReplaceType Type
        {
            get => _type;
            set => SetProperty(ref _type, value);
        }

        public XdbSearchParameters Parameters
        {
            get => _parameters;
            set => SetProperty(ref _parameters, value);
        }

        public HomeCommand FindNextCommand { get; private set; }
        public HomeCommand ReplaceNextCommand { get; private set; }
        public HomeCommand ReplaceAllCommand { get; private set; }

        private void OnParametersChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // променени са параметрите за търсене
            FindExecute();
            RaiseCommands();
        }

        private void RaiseCommands()
        {
            FindNextCommand.RaiseCanExecuteChanged();
            ReplaceNextCommand.RaiseCanExecuteChanged();
            ReplaceAllCommand.RaiseCanExecuteChanged();
        }

        /// <summary>Чисти полето за търсене.</summary>
        public void Clear() => SearchString = string.Empty;

        /// <summary>
        /// Провежда търсенето за стойности от <see cref="SearchString"/> с зададените параметри;
        /// ако зададеният за търсене низ е празен, маркировката се премахва.
        /// </summary>
        private void FindExecute()
        {
            // първият резултат се показва
            Refresh(true);
        }

        private void Refresh(bool revealFirst)
        {
            _result.Clear();
            // The status is cleared first so that an early return, for example with no document,
            // leaves only the header.
            SearchStatus = string.Empty;

            XdbEditorDocument doc = _editor.Document;
            if (doc is null) return;

            if (string.IsNullOrEmpty(_searchString))
            {
                // An empty search string removes all highlighting and leaves _result empty, which
                // disables every command.
                foreach (XdbEditorRow row in doc.AllRows()) row.IsHighlighted = false;
                return;
            }

            List<XdbEditorRow> found = XdbSearchService.Find(doc, _searchString, Parameters.ToOptions());
            // The set makes the membership test for each document row constant-time instead of a
            // scan of the found list.
            var set = new HashSet<XdbEditorRow>(found);
            foreach (XdbEditorRow row in doc.AllRows()) row.IsHighlighted = set.Contains(row);
            _result.AddRange(found);

            // Replace operations pass false so that they can decide which row to reveal.
            if (revealFirst && _result.Count > 0) _editor.Reveal(_result[0]);

            SearchStatus = $"намерени са {_result.Count} резултата за '{_searchString}'";
        }

        /// <summary>
        /// Последователно търсене между резултатите; ако избраният ред не е резултат,
        /// се показва първият резултат след него.
        /// </summary>
        private void FindNextExecute()
        {
            if (_result.Count == 0) return;
            // Example with 4 hits: if hit 3 is selected, i becomes 3, which is at least Count - 1,
            // so the search wraps to hit 0.
            int i = _result.IndexOf(_editor.SelectedRow);
            if (i < 0)
            {
                // следващият ред спрямо селекцията, който е резултат
                i = IndexOfFirstAfterSelected() - 1;
            }
            // циклично търсене — след последния резултат се пристъпва на първия
            i = (i < 0 || i >= _result.Count - 1) ? 0 : i + 1;
            _editor.Reveal(_result[i]);
        }

        private int IndexOfFirstAfterSelected()
        {
            // Walks the rows in document order and relies on IsHighlighted matching _result, as
            // Refresh sets it. It returns a _result index, and 0 when nothing is selected or no
            // hit follows, which wraps to the first hit.
            XdbEditorRow sel = _editor.SelectedRow;
            if (sel is null) return 0;
            bool afterSel = false;
            foreach (XdbEditorRow row in _editor.Document.AllRows())
            {
                if (row == sel) afterSel = true;
                else if (afterSel && row.IsHighlighted) return _result.IndexOf(row);
            }
            return 0;
        }

        private bool FindNextCanExecute() => _result.Count > 0;

        /// <summary>Заместване в селектирания ред от полетата за търсене и заместване.</summary>
        private void ReplaceNextExecute()
        {
            XdbEditorRow selected = _editor.SelectedRow;
            // When the selection is not a hit, the first press only moves to the next hit, so the
            // row is seen before anything in it is replaced.
            if (selected is null || !_result.Contains(selected))
            {
                FindNextExecute();
                return;
            }
            int changed = XdbSearchService.Replace(_editor.Document, new[] { selected }, _searchString, _replaceString, Parameters.ToOptions());
            // The replaced row may no longer match. The next hit after the still-selected row is
            // revealed, or the first hit if none follows.
            Refresh(false);
            // състоянието на резултатите след заместването.
            if (_result.Count > 0) _editor.Reveal(_result[IndexOfFirstAfterSelected()]);
            // Overwrites the status that Refresh just set.
            SearchStatus = $"направени са {changed} замени, остават {_result.Count} реда";
            RaiseCommands();
        }

        private bool ReplaceNextCanExecute() =>
            _result.Count > 0 && !string.IsNullOrEmpty(_searchString)
            && !string.Equals(_searchString, _replaceString, Parameters.MatchCase ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase);

        /// <summary>Заместване във всички редове с резултат от търсене на полетата за търсене и заместване.</summary>
        private void ReplaceAllExecute()
        {
            // The count is taken before Refresh rebuilds _result. The copy hands the service a
            // list that stays the same while _result is cleared.
            int count = _result.Count;
            int changed = XdbSearchService.Replace(_editor.Document, new List<XdbEditorRow>(_result), _searchString, _replaceString, Parameters.ToOptions());
            Refresh(false);
            SearchStatus = $"'{_replaceString}' е заместен в {count} реда ({changed} замени)";
            RaiseCommands();
        }

        private bool ReplaceAllCanExecute() => ReplaceNextCanExecute();
    }
}
