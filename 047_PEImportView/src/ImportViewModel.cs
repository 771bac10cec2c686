/*
 * Holds what the Excel import window shows. Pasted cells become imported rows, each with its level
 * and indicator; moving a row left or right changes its level, and a row followed by a deeper row
 * is marked as a branch. Text that BuildingImport recognises as an old Building export is read as
 * a whole estimate instead. Import builds the estimate from whichever of the two was read.
 */
using System.ComponentModel;
using System.Linq;
using PECore;
using PEDimesionService;
using PEImports;
using PEModel;

namespace PEImportView
{
    public class ImportViewModel : ViewModelBase
    {
        private readonly DimensionService _dimensionService;

        /// <summary>
        /// The estimate read from an old Building export; null while the rows come from plain cells.
        /// </summary>
        private EstimatingModel _exportModel;

        public ImportViewModel(DimensionService dimensionService)
        {
            _dimensionService = dimensionService;
            _content = new ImportedExeclContentModel();

            PasteCommand = new HomeCommand(() => Load(ClipboardServices.GetText()));
            MoveLeftCommand = new HomeCommand(() => Move(-1), () => SelectedRow != null);
            MoveRightCommand = new HomeCommand(() => Move(1), () => SelectedRow != null);
            RemoveRowCommand = new HomeCommand(RemoveRow, () => SelectedRow != null);
        }

        public HomeCommand PasteCommand { get; private set; }
        public HomeCommand MoveLeftCommand { get; private set; }
        public HomeCommand MoveRightCommand { get; private set; }
        public HomeCommand RemoveRowCommand { get; private set; }

        private ImportedExeclContentModel _content;
        public ImportedExeclContentModel Content
        {
            get { return _content; }
            private set { SetProperty(ref _content, value); }
        }

        private ImportedRowModel _selectedRow;
        public ImportedRowModel SelectedRow
        {
            get { return _selectedRow; }
            set
            {
                if (SetProperty(ref _selectedRow, value))
                {
                    MoveLeftCommand.RaiseCanExecuteChanged();
                    MoveRightCommand.RaiseCanExecuteChanged();
                    RemoveRowCommand.RaiseCanExecuteChanged();
                }
            }
        }

        private string _message = string.Empty;
        public string Message
        {
            get { return _message; }
            private set { SetProperty(ref _message, value); }
        }

        /// <summary>
        /// An old export can always be imported; pasted rows only when there is at least one and
        /// none of them is flagged as an error.
        /// </summary>
        public bool CanImport
        {
            get
            {
                return _exportModel != null
                    || (Content.Rows.Count > 0 && !Content.Rows.Any(row => row.Indicator == ExcelRowIndicatorType.Error));
            }
        }

        /// <summary>
        /// Replaces whatever was read before. Text whose header BuildingImport accepts without an
        /// error is an old export; any other text is split into rows of cells.
        /// </summary>
        public void Load(string text)
        {
            _exportModel = null;
            Message = string.Empty;

            var content = new ImportedExeclContentModel();

            if (!string.IsNullOrWhiteSpace(text))
            {
                var buildingImport = new BuildingImport();
                var messages = buildingImport.CanDeserialize(text);

                if (messages.All(message => message.ErrorType != ValidationType.Error))
                {
                    _exportModel = buildingImport.Deserializer(text);
                    Message = string.Join(" ", messages.Select(message => message.Message));
                }
                else
                {
                    content = new TextToImportedExcelContentConvertor(_dimensionService).Convert(text);
                }
            }

            foreach (var row in content.Rows)
                row.PropertyChanged += OnRowChanged;

            SelectedRow = null;
            Content = content;
            UpdateBranches();
            OnPropertyChanged(nameof(CanImport));
        }

        /// <summary>
        /// The estimate the window hands back: the old export as read, or the tree built from the
        /// rows and their levels.
        /// </summary>
        public EstimatingModel Import()
        {
            return _exportModel ?? new ExcelContentToEstimatingModelConvertor().Convert(Content);
        }

        private void Move(int delta)
        {
            if (delta < 0)
                SelectedRow.MoveLeft();
            else
                SelectedRow.MoveRight();

            UpdateBranches();
        }

        private void RemoveRow()
        {
            SelectedRow.PropertyChanged -= OnRowChanged;
            Content.Rows.Remove(SelectedRow);
            SelectedRow = null;

            UpdateBranches();
            OnPropertyChanged(nameof(CanImport));
        }

        /// <summary>
        /// A row followed by a deeper row becomes a branch, as ExcelContentToEstimatingModelConvertor
        /// will build it, so its indicator no longer asks for a dimension and a quantity.
        /// </summary>
        private void UpdateBranches()
        {
            var rows = Content.Rows;

            for (int index = 0; index < rows.Count; index++)
                rows[index].Type = index + 1 < rows.Count && rows[index + 1].Lavel > rows[index].Lavel
                    ? ExcelRowEnumType.Clone
                    : ExcelRowEnumType.Row;
        }

        private void OnRowChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ImportedRowModel.Indicator))
                OnPropertyChanged(nameof(CanImport));
        }
    }
}
