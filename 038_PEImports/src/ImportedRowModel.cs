/*
 * Creates and edits one imported spreadsheet row. A new row starts as a plain row at level 0 with
 * no indicator. The level can be raised or lowered by one step at a time. Indicator and
 * IndicatorMessage change only through SetIndicator or ClearIndicator.
 */
using PECore;
using PEDimesionService;
using System;

namespace PEImports
{
    public partial class ImportedRowModel : ModelBase
    {
        #region Constructor
        private string _price = string.Empty;
        public ImportedRowModel(DimensionService dimensionService)
        {
            // The dimension service is stored before Type is assigned, because the Type setter
            // goes through the validating callback and that callback reads _dimensionService.
            _dimensionService = dimensionService;
            Type = ExcelRowEnumType.Row;
            Lavel = 0;
            Indicator = ExcelRowIndicatorType.None;
        }

        /// <summary>
        /// This goes through the private Lavel setter, which passes value &gt;= 0 as the condition
        /// to SetPropertyIf.
        /// </summary>
        public void SetLavel(int lavel)
        {
            Lavel = lavel;
        }

        public void SetIndicator(ExcelRowIndicatorType indicator, string message)
        {
            Indicator = indicator;
            IndicatorMessage = message;
        }

        public void ClearIndicator()
        {
            SetIndicator(ExcelRowIndicatorType.None, string.Empty);
        }

        /// <summary>
        /// Decreasing stops at 0. For example, calling this twice on a row at level 1 leaves it at
        /// 0.
        /// </summary>
        public void MoveLeft()
        {
            if (Lavel > 0)
            {
                Lavel--;
            }
        }

        /// <summary>
        /// There is no upper bound, so each call adds one level.
        /// </summary>
        public void MoveRight()
        {
            Lavel++;
        }
        #endregion

        #region Cloning
        /// <summary>
        /// Indicator and IndicatorMessage are not copied directly. Price passes through its
        /// cleaning setter again, and Lavel can be assigned here because the object initializer
        /// runs inside the class.
        /// </summary>
        public override object Clone()
        {
            var clone = new ImportedRowModel(_dimensionService)
            {
                Type = Type,
                Lavel = Lavel,
                Description = Description,
                Dimension = Dimension,
                Price = Price
            };
            if (Quantity != null)
            {
                clone.Quantity = Quantity;
            }
            return clone;
        }

        public ImportedRowModel CloneThisModel()
        {
            return (ImportedRowModel)(this).Clone();
        }
        #endregion
    }
}
