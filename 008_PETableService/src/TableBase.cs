/*
 * Holds what every estimate grid layout shares: a header, a description, a column collection and a
 * visibility flag, all exposed as change-notifying properties. The constructor fills these by
 * calling the subclass's Init overrides and then appends five formula columns, F1 to F5, which
 * start hidden. It then listens to the estimating model. Whenever the model reports a change to
 * Formulas, each formula column that has an expression is shown and gets that expression and the
 * formula's name.
 */
using PECore;
using System;
using System.ComponentModel;
using System.Windows;
using PEModel;
using PETheme.Controls;
using System.Windows.Controls;

namespace PETableService
{
    /// <summary>
    /// Subclasses supply only the header, description and columns; the formula columns and their
    /// updates are handled entirely here.
    /// </summary>
    public abstract class TableBase : ModelBase
    {
        private GridColumnCollection _columnCollection;
        private string _tableHeader;
        private string _tableDescription;
        protected EstimatingModel _estimatingModel;

        /// <summary>
        /// Kept as fields because they are added to ColumnCollection once and then updated in place
        /// by FormulasChanged rather than rebuilt.
        /// </summary>
        private GridExpressionColumn Formula01;
        private GridExpressionColumn Formula02;
        private GridExpressionColumn Formula03;
        private GridExpressionColumn Formula04;
        private GridExpressionColumn Formula05;

        public abstract string InitTableHeader();
        public abstract string InitTableDescription();
        public abstract GridColumnCollection InitColumnCollection();

        public string TableHeader
        {
            get { return _tableHeader; }
            set { SetProperty(ref _tableHeader, value, "TableHeader"); }
        }

        public string TableDescription
        {
            get { return _tableDescription; }
            set { SetProperty(ref _tableDescription, value, "TableDescription"); }
        }

        public GridColumnCollection ColumnCollection
        {
            get { return _columnCollection; }
            set { SetProperty(ref _columnCollection, value, "ColumnCollection"); }
        }

        /// <summary>
        /// Starts true; TableService.GetTables leaves out tables whose flag is false.
        /// </summary>
        private bool _isVisible = true;
        public bool IsVisible
        {
            get { return _isVisible; }
            set
            {
                SetProperty(ref _isVisible, value, "IsVisible");
            }
        }
        /// <summary>
        /// Defaults to 0, the first column; StandardTable raises it to 1 from InitTableHeader.
        /// </summary>
        private int hierarchyColumnIndex;
        public int HierarchyColumnIndex
        {
            get { return hierarchyColumnIndex; }
            set
            {
                SetProperty(ref hierarchyColumnIndex, value, "HierarchyColumnIndex");
            }
        }

        /// <summary>
        /// Order matters: InitColumnCollection must have set ColumnCollection before
        /// AddCommonColumns appends to it, which is why F1 to F5 always follow the subclass's
        /// columns. The model is stored only after the columns exist, and a null model throws at
        /// the subscription. Formulas already on the model at this point are not applied, so the
        /// formula columns stay hidden until the model next raises a change named Formulas.
        /// </summary>
        public TableBase(EstimatingModel estimatingModel)
        {
            TableHeader = InitTableHeader();
            TableDescription = InitTableDescription();
            ColumnCollection = InitColumnCollection();
            AddCommonColumns();
            _estimatingModel = estimatingModel;
            _estimatingModel.PropertyChanged += FormulasChanged;
        }

        /// <summary>
        /// Each formula column starts hidden, with header F1 to F5 and UnitPriceCellStyle;
        /// FormulasChanged later replaces the header with the formula's name.
        /// </summary>
        private void AddCommonColumns()
        {

            Formula01 = new GridExpressionColumn
            {
                Header = "F1",
                ToolTip = "Формула 1.",
                Width = 100,
                HeaderTextAlignment = TextAlignment.Center,
                CellStyle = FindStyle("UnitPriceCellStyle"),
                IsVisible = false,
            };
            Formula02 = new GridExpressionColumn
            {
                Header = "F2",
                ToolTip = "Формула 2.",
                Width = 100,
                HeaderTextAlignment = TextAlignment.Center,
                CellStyle = FindStyle("UnitPriceCellStyle"),
                IsVisible = false,
            };
            Formula03 = new GridExpressionColumn
            {
                Header = "F3",
                ToolTip = "Формула 3.",
                Width = 100,
                HeaderTextAlignment = TextAlignment.Center,
                CellStyle = FindStyle("UnitPriceCellStyle"),
                IsVisible = false,
            };
            Formula04 = new GridExpressionColumn
            {
                Header = "F4",
                ToolTip = "Формула 4.",
                Width = 100,
                HeaderTextAlignment = TextAlignment.Center,
                CellStyle = FindStyle("UnitPriceCellStyle"),
                IsVisible = false,
            };
            Formula05 = new GridExpressionColumn
            {
                Header = "F5",
                ToolTip = "Формула 5.",
                Width = 100,
                HeaderTextAlignment = TextAlignment.Center,
                CellStyle = FindStyle("UnitPriceCellStyle"),
                IsVisible = false,
            };

            // Appended in order, so after ten subclass columns F1 sits at index 10 and F5 at index
            // 14.
            ColumnCollection.Add(Formula01);
            ColumnCollection.Add(Formula02);
            ColumnCollection.Add(Formula03);
            ColumnCollection.Add(Formula04);
            ColumnCollection.Add(Formula05);
        }

        /// <summary>
        /// Resolves the style through Application.Current, so a running WPF Application that holds
        /// the named resource must exist. A missing key makes FindResource throw, while a resource
        /// that isn't a Style yields null.
        /// </summary>
        protected Style FindStyle(string styleName)
        {
            return Application.Current.FindResource(styleName) as Style;
        }

        /// <summary>
        /// Cloning a table isn't supported; every call throws NotImplementedException.
        /// </summary>
        public override Object Clone()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Ignores every model change except Formulas, and a null Formulas object leaves all five
        /// columns as they were.
        /// </summary>
        private void FormulasChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != "Formulas")
            {
                return;
            }

            if (_estimatingModel == null)
            {
                return;
            }

            if (_estimatingModel.Formulas == null)
            {
                return;
            }

            // A column is visible only when its formula slot exists and has a non-null Expression.
            // For example, if Formula01 has an expression and Formula02 is null, F1 shows and F2
            // is hidden. When an expression goes back to null, the column hides but keeps its last
            // Expression and Header.
            Formula01.IsVisible = _estimatingModel.Formulas != null && _estimatingModel.Formulas.Formula01 != null ? _estimatingModel.Formulas.Formula01.Expression != null : false;
            // The header takes the formula's Name in place of the F1 placeholder.
            if (_estimatingModel.Formulas.Formula01 != null && _estimatingModel.Formulas.Formula01.Expression != null)
            {
                Formula01.Expression = _estimatingModel.Formulas.Formula01.Expression;
                Formula01.Header = _estimatingModel.Formulas.Formula01.Name;
            }

            Formula02.IsVisible = _estimatingModel.Formulas != null && _estimatingModel.Formulas.Formula02 != null ? _estimatingModel.Formulas.Formula02.Expression != null : false;
            if (_estimatingModel.Formulas.Formula02 != null && _estimatingModel.Formulas.Formula02.Expression != null)
            {
                Formula02.Expression = _estimatingModel.Formulas.Formula02.Expression;
                Formula02.Header = _estimatingModel.Formulas.Formula02.Name;
            }

            Formula03.IsVisible = _estimatingModel.Formulas != null && _estimatingModel.Formulas.Formula03 != null ? _estimatingModel.Formulas.Formula03.Expression != null : false;
            if (_estimatingModel.Formulas.Formula03 != null && _estimatingModel.Formulas.Formula03.Expression != null)
            {
                Formula03.Expression = _estimatingModel.Formulas.Formula03.Expression;
                Formula03.Header = _estimatingModel.Formulas.Formula03.Name;
            }

            Formula04.IsVisible = _estimatingModel.Formulas != null && _estimatingModel.Formulas.Formula04 != null ? _estimatingModel.Formulas.Formula04.Expression != null : false;
            if (_estimatingModel.Formulas.Formula04 != null && _estimatingModel.Formulas.Formula04.Expression != null)
            {
                Formula04.Expression = _estimatingModel.Formulas.Formula04.Expression;
                Formula04.Header = _estimatingModel.Formulas.Formula04.Name;
            }

            Formula05.IsVisible = _estimatingModel.Formulas != null && _estimatingModel.Formulas.Formula05 != null ? _estimatingModel.Formulas.Formula05.Expression != null : false;
            if (_estimatingModel.Formulas.Formula05 != null && _estimatingModel.Formulas.Formula05.Expression != null)
            {
                Formula05.Expression = _estimatingModel.Formulas.Formula05.Expression;
                Formula05.Header = _estimatingModel.Formulas.Formula05.Name;
            }
        }
    }
}
