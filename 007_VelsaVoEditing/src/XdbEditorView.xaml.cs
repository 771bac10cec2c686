/*
 * The editor of an .xdb base: the budget tree, the tree of the catalog being shown, the analysis
 * and notes panel under the budget and the list of validations beside it. Everything is bound to
 * XdbEditorViewModel; the code here only passes on what the grids cannot bind - their
 * multi-selection, their drops and the edits of catalog entries - and scrolls revealed rows and
 * entries into view.
 */
using PETheme.Controls;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using VelsaVo.Editing;

namespace VelsaVoEditing
{
    /// <summary>
    /// Изгледът на редактора на БДКСС
    /// </summary>
    public partial class XdbEditorView : UserControl
    {
        private XdbEditorViewModel _viewModel;

        /// <summary>
        /// The catalog entry whose grid row is being edited and its values when the edit began, so
        /// each field the edit changed reaches ApplyCatalogEdit with its old value.
        /// </summary>
        private XdbEditorCatalogEntry _editedEntry;
        private Dictionary<string, object> _editedValues;

        public XdbEditorView()
        {
            InitializeComponent();
            DataContextChanged += OnDataContextChanged;
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (_viewModel != null)
            {
                _viewModel.RowRevealRequested -= OnRowRevealRequested;
                _viewModel.EntryRevealRequested -= OnEntryRevealRequested;
                _viewModel.PropertyChanged -= OnViewModelPropertyChanged;
            }

            _viewModel = e.NewValue as XdbEditorViewModel;
            if (_viewModel != null)
            {
                _viewModel.RowRevealRequested += OnRowRevealRequested;
                _viewModel.EntryRevealRequested += OnEntryRevealRequested;
                _viewModel.PropertyChanged += OnViewModelPropertyChanged;
            }

            UpdateCatalogColumns();
        }

        private void OnRowRevealRequested(object sender, XdbRowEventArgs e)
        {
            RowsTable.ScrollIntoView(e.Row);
        }

        private void OnEntryRevealRequested(object sender, XdbEntryEventArgs e)
        {
            CatalogTable.ScrollIntoView(e.Entry);
        }

        private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(XdbEditorViewModel.ActiveView)) UpdateCatalogColumns();
        }

        /// <summary>
        /// The grade belongs only to the work catalog and the ДСР only to materials.
        /// </summary>
        private void UpdateCatalogColumns()
        {
            CatalogTable.FindColumn("Grade").IsVisible = _viewModel != null && _viewModel.IsWorkView;
            CatalogTable.FindColumn("Dsr").IsVisible = _viewModel != null && _viewModel.IsMaterialView;
        }

        private void RowsTable_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_viewModel == null) return;
            List<XdbEditorRow> rows = new List<XdbEditorRow>();
            foreach (object item in RowsTable.SelectedItemsInOrder())
            {
                if (item is XdbEditorRow row) rows.Add(row);
            }

            _viewModel.SelectedRows = rows;
        }

        private void CatalogTable_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_viewModel == null) return;
            List<XdbEditorCatalogEntry> entries = new List<XdbEditorCatalogEntry>();
            foreach (object item in CatalogTable.SelectedItemsInOrder())
            {
                if (item is XdbEditorCatalogEntry entry) entries.Add(entry);
            }

            _viewModel.SelectedEntries = entries;
        }

        /// <summary>
        /// Both trees move what is dropped through the view model, which picks the row or the catalog
        /// path by the kind of the target.
        /// </summary>
        private void Table_RowsDropped(object sender, RowsDroppedEventArgs e)
        {
            if (_viewModel == null) return;
            XdbDropPlace place = e.Position == RowDropPosition.Before ? XdbDropPlace.Before
                : e.Position == RowDropPosition.Inside ? XdbDropPlace.Inside : XdbDropPlace.After;
            _viewModel.Drop(e.Items, e.Target, place);
        }

        private void CatalogTable_BeginningEdit(object sender, DataGridBeginningEditEventArgs e)
        {
            // BeginningEdit comes for every cell of the row, and the values from the first one are
            // the ones the row had before the edit.
            XdbEditorCatalogEntry entry = e.Row.Item as XdbEditorCatalogEntry;
            if (entry == null || entry == _editedEntry) return;
            _editedEntry = entry;
            _editedValues = EntryValues(entry);
        }

        private void CatalogTable_RowEditEnded(object sender, GridRowEditEndedEventArgs e)
        {
            XdbEditorCatalogEntry entry = _editedEntry;
            Dictionary<string, object> oldValues = _editedValues;
            _editedEntry = null;
            _editedValues = null;
            if (_viewModel == null || entry == null || e.Item != entry || e.EditAction != DataGridEditAction.Commit) return;

            Dictionary<string, object> newValues = EntryValues(entry);
            foreach (KeyValuePair<string, object> pair in oldValues)
            {
                if (!Equals(pair.Value, newValues[pair.Key])) _viewModel.ApplyCatalogEdit(entry, pair.Key, pair.Value);
            }
        }

        /// <summary>
        /// The fields of an entry that its uses in the analyses follow (XdbResourceService.ApplyEntryEdit).
        /// </summary>
        private static Dictionary<string, object> EntryValues(XdbEditorCatalogEntry entry)
        {
            return new Dictionary<string, object>
            {
                { nameof(XdbEditorCatalogEntry.Code), entry.Code },
                { nameof(XdbEditorCatalogEntry.Name), entry.Name },
                { nameof(XdbEditorCatalogEntry.Grade), entry.Grade },
                { nameof(XdbEditorCatalogEntry.Unit), entry.Unit },
                { nameof(XdbEditorCatalogEntry.Price), entry.Price }
            };
        }

        private void ResourcesTable_RowEditEnded(object sender, GridRowEditEndedEventArgs e)
        {
            // The figures of the selected position follow from its resources.
            if (_viewModel != null) _viewModel.OnPropertyChanged(nameof(XdbEditorViewModel.SelectedRowSummary));
        }
    }
}
