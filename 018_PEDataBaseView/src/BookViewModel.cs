/*
 * Drives the database dialog. It exposes either one database of the group (browse) or ranked
 * search results over the group's index database (search), keeps a selected item, and turns that
 * item into estimate rows, analyses or clipboard text. IsIndexOpen, SearchCriteria and
 * SelectedDataBaseIndex are the inputs, and their setters announce the derived SelectedDataBase,
 * SelectedCMP, SelectedRow and WindowTitle, which are computed on each read rather than stored.
 * Search uses a BM25 index over item names that is built lazily and cached. Commands that edit the
 * estimate apply the change, call DeepUpdate and then record an undo step, in that order.
 */
using System.Collections.Generic;
using System;

using PEModel;
using PEDataBaseModel;
using EldaRia;
using PEDimesionService;
using PECore.Helpers;
using System.Collections.ObjectModel;
using PECommon.Helpers;
using PETheme.Controls;
using PECommon;
using System.Windows;
using System.Linq;
using PECommon.Services;
using System.Text;
using PECore;
using System.ComponentModel;

namespace PEDataBaseView
{
  
    public class BookViewModel : PECore.ViewModelBase
    {
        EstimatingModel estimatingModel;
        public EstimatingModel EstimatingModel
        {
            get { return estimatingModel; }
            set { SetProperty(ref estimatingModel, value); }
        }

        private GroupModel dataModel;

        public GroupModel DataModel
        {
            get { return dataModel; }
            set { SetProperty(ref dataModel, value); }
        }

        DimensionService dimensionService;

        /// <summary>
        /// This is the position in DataModel.DataBases used in browse mode. SelectedDataBase
        /// returns null when it is at or beyond the list's count.
        /// </summary>
        int selectedDataBaseIndex;
        public int SelectedDataBaseIndex
        {
            get { return selectedDataBaseIndex; }
            set
            {
                SetProperty(ref selectedDataBaseIndex, value);
                // SelectedDataBase, SelectedCMP, SelectedRow and WindowTitle all derive from the
                // index, so each is announced here for the bindings to re-read.
                OnPropertysChanged(nameof(SelectedDataBase), nameof(SelectedCMP), nameof(SelectedRow), nameof(WindowTitle));
            }
        }

        /// <summary>
        /// Builds a fresh list of full names on every read, in the same order as
        /// DataModel.DataBases, so a combo box position matches SelectedDataBaseIndex. DataModel
        /// must not be null here.
        /// </summary>
        public ObservableCollection<string> DataBaseList
        {
            get
            {
                ObservableCollection<string> dataBaseNames = new ObservableCollection<string>();

                foreach (DataBaseModel dataBase in DataModel.DataBases)
                {
                    dataBaseNames.Add(dataBase.Information.FullName);
                }

                return dataBaseNames;
            }
        }

        /// <summary>
        /// In search mode this is always the group's index database, whatever the combo box shows.
        /// In browse mode it is the database at SelectedDataBaseIndex, or null when the group or
        /// its list is missing or the index is past the end.
        /// </summary>
        public DataBaseModel SelectedDataBase
        {
            get
            {
                if (IsIndexOpen != null && IsIndexOpen == true && DataModel != null)
                    return DataModel.IndexDataBase;
                else
                    if (DataModel == null || DataModel.DataBases == null || DataModel.DataBases.Count <= SelectedDataBaseIndex)
                        return null;
                    else
                        return DataModel.DataBases[SelectedDataBaseIndex];
            }
        }

        CMPModel _selectedRow;
        public CMPModel SelectedRow
        {
            // When nothing has been chosen, this falls back to the first item of SelectedDataBase,
            // so the preview and commands have an item as soon as a database is shown. In search
            // mode that fallback is the index database's first item, not the first search hit.
            get
            {
                if (_selectedRow == null)
                {
                    if (SelectedDataBase == null || SelectedDataBase.CMP == null) return null;

                    return SelectedDataBase.CMP.FirstOrDefault();
                }

                return _selectedRow;
            }
            set
            {
                // Changing the selection re-checks the three commands whose availability depends
                // on it.
                SetProperty(ref _selectedRow, value, RaisCommandsCanExecute);
            }
        }

        

        /// <summary>
        /// Computed on each read: search results in search mode, otherwise the chosen database's
        /// items. WindowTitle also reads this, so a single change notice can run the search more
        /// than once.
        /// </summary>
        public IEnumerable<CMPModel> SelectedCMP
        {
            get
            {
                if (IsIndexOpen != null && IsIndexOpen == true)
                    return SearchWithBm25();

                if (SelectedDataBase == null) return null;
    			IEnumerable<CMPModel> selectedCMP = SelectedDataBase.CMP;

                return selectedCMP;
            }
        }


        bool _isIndexOpne;
        public bool IsIndexOpen
        {
            get { return _isIndexOpne; }
            set
            {
                // The callback runs only when the value actually changes. It refreshes the derived
                // properties and moves the selection to the first item of the new list, or to null
                // when that list is null.
                SetProperty(ref _isIndexOpne, value, () =>
                {
                    OnPropertysChanged(nameof(SelectedDataBase), nameof(SelectedCMP), nameof(WindowTitle));
                    SelectedRow = SelectedCMP != null ? SelectedCMP.FirstOrDefault() : null;
                    AddAnalysisCommand.RaiseCanExecuteChanged();
                });
            }
        }

        string _searchCriteria;
        public string SearchCriteria
        {
            get { return _searchCriteria; }
            // Unlike the other setters, this one notifies and resets the selection even when the
            // same text is assigned again, for example when Enter is pressed twice.
            set
            {
                _searchCriteria = value;

                OnPropertysChanged(nameof(IsSearchCriteriaEmpty), nameof(SelectedCMP), nameof(WindowTitle));
                SelectedRow = SelectedCMP != null ? SelectedCMP.FirstOrDefault() : null;

                AddAnalysisCommand.RaiseCanExecuteChanged();
            }
        }

        public bool IsSearchCriteriaEmpty
        {
            get
            {
                return string.IsNullOrEmpty(SearchCriteria);
            }
        }

        /// <summary>
        /// Returns empty text when the group, its code or its name is missing. Example: with 12
        /// rows, code and name both "A" give "A [12 реда]", while code "A" and name "B" give "A: B
        /// [12 реда]".
        /// </summary>
        public string WindowTitle
        {
            get
            {
                if (dataModel == null) return string.Empty;
                if (string.IsNullOrEmpty(dataModel.Code) || string.IsNullOrEmpty(dataModel.Name)) return string.Empty;
                int countRows = CountHelpers.CountRows(SelectedCMP);

                if (dataModel.Code == dataModel.Name)
                    return $"{dataModel.Code} [{countRows} реда]";
                else
                    return $"{dataModel.Code}: {dataModel.Name} [{countRows} реда]";
            }
        }

        /// <summary>
        /// When true, items taken from the database have their K values reset through
        /// ReplaceKHelper before they reach the estimate or the clipboard. It is on by default.
        /// </summary>
        private bool _replaceK = true;
        public bool ReplaceK
        {
            get { return _replaceK; }
            set
            {
                SetProperty(ref _replaceK, value);
            }
        }

        private bool _isDebug;
        public bool IsDebug
        {
            get { return _isDebug; }
            set { SetProperty(ref _isDebug, value); }
        }

        PETheme.Controls.TreeGrid _treeGrid;
        

        /// <summary>
        /// Returns an empty list when there is no index database or no search text, so SelectedCMP
        /// is never null in search mode. Hits carry positions into indexRows, so the index must be
        /// built from this same list in the same order. At most MaxSearchResults items come back,
        /// in the order Search yields them.
        /// </summary>
        private IEnumerable<CMPModel> SearchWithBm25()
        {
            ObservableCollection<CMPModel> indexRows = DataModel != null && DataModel.IndexDataBase != null
                ? DataModel.IndexDataBase.CMP
                : null;

            if (indexRows == null || string.IsNullOrEmpty(SearchCriteria))
                return new List<CMPModel>();

            Bm25Index index = GetSearchIndex(indexRows);
            List<CMPModel> result = new List<CMPModel>();

            foreach (Bm25Hit hit in index.Search(SearchCriteria, MaxSearchResults))
            {
                result.Add(indexRows[hit.Document]);
            }

            return result;
        }

        /// <summary>
        /// The cached index is reused only while its document count equals the row count, and a
        /// different count rebuilds it from the names. Example: 4,000 rows indexed once serve every
        /// search, and if the list grows to 4,001 the index is rebuilt. The check is by count
        /// alone, so changes that keep the count reuse the existing index.
        /// </summary>
        private Bm25Index GetSearchIndex(IList<CMPModel> rows)
        {
            if (_searchIndex != null && _searchIndex.DocumentCount == rows.Count)
                return _searchIndex;

            List<string> names = new List<string>(rows.Count);
            foreach (CMPModel row in rows)
            {
                names.Add(row.Name);
            }

            _searchIndex = new Bm25Index(names);
            return _searchIndex;
        }

        /// <summary>
        /// Upper bound on the number of hits SearchWithBm25 requests from the index.
        /// </summary>
        const int MaxSearchResults = 300;

        Bm25Index _searchIndex;

        public HomeCommand AddRowCommand { get; set; }
        public HomeCommand AddAnalysisCommand { get; set; }
        public HomeCommand CopyAnalysisCommand { get; set; }
        public HomeCommand CopyTableWithAllValuesCommand { get; set; }
        public HomeCommand CopyQAForAICommand { get; set; }
        public HomeCommand CopyDBForAICommand { get; set; }

        public HomeCommand RecapulateDimensionsCommand { get; set; }
        public HomeCommand RecapitulateShortExpressionsCommand { get; set; }
        public HomeCommand RecapitulateLatinExpressionsCommand { get; set; }
    


        /// <summary>
        /// EstimatingModel must be non-null, because the constructor subscribes to its property
        /// changes so the commands re-check whenever the estimate's selected row changes.
        /// </summary>
        public BookViewModel(EstimatingModel MainEstimatingModel, GroupModel GroupDataBaseModel, DimensionService dimService, TreeGrid treeGrid)
        {
            DataModel = GroupDataBaseModel;
            EstimatingModel = MainEstimatingModel;

            EstimatingModel.PropertyChanged += OnEstimatingModelPropertyChanged;

            dimensionService = dimService;

            _treeGrid = treeGrid;

            AddRowCommand = new HomeCommand(AddRowExecute, AddRowCanExecute);
            AddAnalysisCommand = new HomeCommand(AddAnalysisExecute, AddAnalysisCanExecute);
            CopyAnalysisCommand = new HomeCommand(CopyAnalysisExecute, CopyAnalysisCanExecute);


            CopyTableWithAllValuesCommand = new HomeCommand(CopyTableWithAllValuesExecute);
            CopyQAForAICommand = new HomeCommand(CopyQAForAIExecute, () => false);
            CopyDBForAICommand = new HomeCommand(CopyDBForAIExecute);

            RecapulateDimensionsCommand = new HomeCommand(RecapulateDimensionsExecute);
            RecapitulateShortExpressionsCommand = new HomeCommand(RecapitulateShortExpressionsExecute);
            RecapitulateLatinExpressionsCommand = new HomeCommand(RecapitulateLatinExpressionsExecute);
        }

        private void OnEstimatingModelPropertyChanged(object sender, PropertyChangedEventArgs eventArgs)
        {
            if (eventArgs.PropertyName == nameof(PEModel.EstimatingModel.SelectedRow))
            {
                RaisCommandsCanExecute();
            }
        }

        void AddRowExecute()
        {
            TryExecute.ThisCode(()=> 
            {
                // Builds the new row from the chosen item's code, name, unit and converted
                // analysis, using the estimate's recommended hour price and additional values,
                // with "code: name" as its notes. AddRowCanExecute has already excluded branch
                // items.
                RowModel newRow = RowFactory.CreateRow(SelectedRow.Code, SelectedRow.Name, SelectedRow.Dimension, EstimatingModel.RecommendedHourPrice, SelectedRow.Analisys.ToAnalysis(), EstimatingModel.AdditionalValues, $"{SelectedRow.Code}: {SelectedRow.Name}");

                EstimatingModel.EditCommands.AddRow(newRow);

                // K is reset after the row is added. DeepUpdate then recomputes the estimate
                // before the undo step is recorded.
                if (ReplaceK)
                {
                    ReplaceKHelper.SetDefaultK(newRow.RowAnalisys);
                }

                EstimatingModel.DeepUpdate();

                UndoRedoExtension.AddChange();
            });
            
        }

        bool AddRowCanExecute()
        {
            return SelectedRow != null && SelectedRow.RowType != RowType.Clone;
        }

        void AddAnalysisExecute()
        {
            // Applies the chosen item's analysis to the estimate's selected row. The row must be a
            // row model, otherwise nothing is changed.
            TryExecute.ThisCode(()=> 
            {
                PEModel.AnalysisModel newAnalisysModel = AnalysisHelper.ToAnalysis(SelectedRow.Analisys, EstimatingModel.RecommendedHourPrice);
                if (ReplaceK)
                {
                    ReplaceKHelper.SetDefaultK(newAnalisysModel);
                }


                if (EstimatingModel.ConditionsExtension.SelectedRowIsRowModel)
                {
                    string usersUnit = EstimatingModel.SelectedRow.RowDimension;
                    string otherUnit = SelectedRow.Dimension;
                    // A ratio of zero means no conversion was chosen. The dialog writes the ratio
                    // and the user's unit back through the ref parameters.
                    double ratio = 0;

                    // Starts as true and stays true if the dimension lookup throws, so units the
                    // service cannot resolve are treated as matching and no conversion is asked
                    // for.
                    bool areTheSame = true;
                    try
                    {
                        areTheSame = dimensionService.GetUserDimensionCode(usersUnit) == dimensionService.GetUserDimensionCode(otherUnit);
                    }
                    catch
                    {
                    }

                    if (!areTheSame)
                    {
                        DialogService.PromptForUnitConversion("Дименсиите не съвпадат", $"Дименсията на избраната позиция е {usersUnit}, а на тази от базата данни {otherUnit}. Изберете как да се уеднаквят.", "Конвертирай по дименсия", "Конвертирай с коефициент",
                       otherUnit, dimensionService, ref usersUnit, ref ratio, usersUnit);

                        // Quantities are divided by the ratio: with a ratio of 1000, a quantity of
                        // 5 becomes 0.005. A ratio left at zero leaves the method, so the row is
                        // unchanged and no undo step is recorded.
                        if (ratio != 0)
                        {
                            foreach (PEModel.ResourceModel resourceModel in newAnalisysModel.Resources)
                            {
                                resourceModel.Quantity = resourceModel.Quantity / ratio;
                            }
                        }
                        else return;
                    }

                    // When the row already has an analysis, the user chooses one of three options:
                    // replace it and take the item's code, append clones of every resource, or
                    // merge the resources into the existing ones.
                    if (EstimatingModel.ConditionsExtension.SelectedAnalysisIsNotEmptu)
                    {
                        DialogService.PropmptThreeChoiseDialog("В избрания ред вече има въведен анализ. Изберете опция.", "Замести", "Добави без промени", "Добави с обединяване на ресурсите",
                      () =>
                      {
                          EstimatingModel.SelectedRow.RowAnalisys = newAnalisysModel;
                          EstimatingModel.SelectedRow.Code = SelectedRow.Code;
                      },
                      () =>
                      {
                          foreach (PEModel.ResourceModel resourceModel in newAnalisysModel.Resources)
                          {
                              PEModel.ResourceModel newResourceModel = resourceModel.CloneThis();
                              if (ReplaceK)
                              {
                                  ReplaceKHelper.SetDefaultK(newResourceModel);
                              }
                              EstimatingModel.SelectedRow.RowAnalisys.Resources.Add(newResourceModel);
                          }
                      },
                      () =>
                      {
                          foreach (PEModel.ResourceModel resourceModel in newAnalisysModel.Resources)
                          {
                              PEModel.ResourceModel newResourceModel = resourceModel.CloneThis();
                              if (ReplaceK && newResourceModel.K != 1)
                              {
                                  newResourceModel.K = 1;
                              }
                              ResourceHelper.AddToExistingResource(EstimatingModel.SelectedRow.RowAnalisys, resourceModel);
                          }
                      });
                    }
                    else
                    {
                        // An empty row takes the new analysis and code, and its notes are
                        // overwritten with "code: name" followed by a newline.
                        EstimatingModel.SelectedRow.RowAnalisys = newAnalisysModel;
                        EstimatingModel.SelectedRow.Code = SelectedRow.Code;
                        EstimatingModel.SelectedRow.Notes = $"{SelectedRow.Code}: {SelectedRow.Name}\n";
                    }

                    // Runs after whichever branch was taken, and is followed by a single undo
                    // step.
                    EstimatingModel.DeepUpdate();

                    UndoRedoExtension.AddChange();
                }
            });
            
        }

        bool AddAnalysisCanExecute()
        {
            // Requires both a non-empty selected estimate row that is a row model and a database
            // item that is not a branch.
            bool selectedRowIsOk = EstimatingModel.ConditionsExtension.SelectedRowIsNotEmpty && EstimatingModel.ConditionsExtension.SelectedRowIsRowModel;
            bool selectedRowClassIsOk = SelectedRow != null && SelectedRow.RowType != RowType.Clone;
            return selectedRowIsOk && selectedRowClassIsOk;
        }

        void CopyAnalysisExecute()
        {
            TryExecute.ThisCode(()=> 
            {
                // The analysis is converted with the estimate's hour price and only copied to the
                // clipboard, so the estimate itself is not changed.
                PEModel.AnalysisModel analisys = SelectedRow.Analisys.ToAnalysis(estimatingModel.RecommendedHourPrice);

                if (ReplaceK)
                {
                    ReplaceKHelper.SetDefaultK(analisys);
                }

                ClipboardServices.SetData(analisys);
            });
            
        }

        bool CopyAnalysisCanExecute()
        {
            return SelectedRow != null && SelectedRow.RowType != RowType.Clone;
        }

        /// <summary>
        /// Called on both kinds of selection change: the database item here and the estimate's
        /// selected row.
        /// </summary>
        void RaisCommandsCanExecute()
        {
            AddRowCommand.RaiseCanExecuteChanged();
            AddAnalysisCommand.RaiseCanExecuteChanged();
            CopyAnalysisCommand.RaiseCanExecuteChanged();
        }

        void CopyTableWithAllValuesExecute()
        {
            // Writes nine tab-separated columns per index item. The price column is the sum of the
            // four parts: for example, work 10, materials 20, mechanization 5 and others 1 give
            // 36.
            CreateTextAndCopyToClipboard("code\tdescription\tdimension\tnvr\tprice\twork\tmaterials\tmechanization\tothers", p => p.Code + "\t" + p.Name + "\t" + p.Dimension + "\t" + p.Analisys.TimeForExecution.ToString() + "\t" + (p.WorkPrice + p.MaterialPrice + p.MechanizationPrice + p.ParametersPrice).ToString() + "\t" + p.WorkPrice.ToString() + "\t" + p.MaterialPrice.ToString() + "\t" + p.MechanizationPrice.ToString() + "\t" + p.ParametersPrice.ToString(), true);
        }

        void CopyQAForAIExecute()
        {
            Console.WriteLine("CopyQAForAIExecute");
        }

        void CopyDBForAIExecute()
        {
            // Lists every index item as name then code, one tab-separated pair per line.
            CreateTextAndCopyToClipboard("description\tcode", p => p.Name + "\t" + p.Code, true);
        }

        void RecapulateDimensionsExecute()
        {
            // Writes one line per resource of every index item, each holding that resource's unit.
            IterateResourcesAndCopyToClipboard("Дименсия", p => p.Dimension, true);
        }

        void RecapitulateShortExpressionsExecute()
        {
            CreateTextAndCopyToClipboard("Съкращения", p => $"{AbbreviationExtractor.ExtractAbbreviations(p.Name)}");
        }

        void RecapitulateLatinExpressionsExecute()
        {
            CreateTextAndCopyToClipboard("Латински съкращения", p => $"{AbbreviationExtractor.ExtractLatinWords(p.Name)}");
        }

        /// <summary>
        /// Always walks the group's index database, not the database chosen in browse mode, so
        /// DataModel and its index database must be set. The header goes first, the selector runs
        /// twice per item, and items whose text is null or empty are skipped. With recap, the
        /// builder passes through RecapToText before it is placed on the clipboard.
        /// </summary>
        private void CreateTextAndCopyToClipboard(string columnHeaders, Func<CMPModel, string> selector, bool recap = true)
        {
            if (selector == null) throw new ArgumentNullException(nameof(selector));
            if (columnHeaders == null) throw new ArgumentNullException(nameof(columnHeaders));

            StringBuilder list = new StringBuilder();

            list.AppendLine(columnHeaders);

            foreach (CMPModel row in dataModel.IndexDataBase.CMP)
            {
                if (!string.IsNullOrEmpty(selector(row)))
                {
                    list.AppendLine(selector(row));
                }
            }

            System.Windows.Clipboard.SetText(recap ? list.RecapToText() : list.ToString());
        }

        /// <summary>
        /// Produces the same output shape as CreateTextAndCopyToClipboard, but with one line per
        /// resource of every index item. Empty values are kept as blank lines rather than skipped.
        /// </summary>
        private void IterateResourcesAndCopyToClipboard(string columnHeaders, Func<PEDataBaseModel.ResourceModel, string> selector, bool recap = true)
        {
            if (selector == null) throw new ArgumentNullException(nameof(selector));
            if (columnHeaders == null) throw new ArgumentNullException(nameof(columnHeaders));

            StringBuilder list = new StringBuilder();

            list.AppendLine(columnHeaders);

            foreach (CMPModel cmpRow in dataModel.IndexDataBase.CMP)
            {
                foreach (PEDataBaseModel.ResourceModel resource in cmpRow.Analisys.Resources)
                {
                        list.AppendLine(selector(resource));
                }
            }

            System.Windows.Clipboard.SetText(recap ? list.RecapToText() : list.ToString());
        }

    }
}
