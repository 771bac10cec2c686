/*
 * Defines the abstract contract for an estimate position: identity fields, an optional list of
 * child positions, the analysis and shared settings, and the full set of derived price and time
 * results. The constructor gives each new position an empty analysis, rate settings and child
 * list. DeepUpdate walks the tree and pushes one set of rate and numeration settings down to every
 * position. UpdatePaths renumbers children from the parent's path, and Contain decides whether a
 * position matches a search. XmlInclude lets the serializer write both derived row kinds in one
 * Items list.
 */
using PECore;
using System;
using System.Collections.ObjectModel;
using System.Xml.Serialization;

namespace PEModel4
{
    /// <summary>
    /// Базовият абстрактен модел за позиция в обект.
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(RowModel))]
    [XmlInclude(typeof(CloneModel))]
    public abstract class RowBase : ModelBase
    {

        /// <summary>
        /// Път към позицията - пр. 2.3.5.3.2 Означава че това е 2-рата под-под-под-позиция<br />
        /// от трета под-подпозиция, от пета подпозиция от 3-та позиция от 2-ра глава
        /// </summary>
        public abstract string Path { get; set; }

        /// <summary>
        /// Read-only display form of Path, computed by derived types. UpdatePaths announces it on
        /// positions whose Items is null.
        /// </summary>
        public abstract string PathCode { get; }

        public abstract bool IsExpanded { get; set; }

        /// <summary>
        /// Listing of all positions in this position
        /// In case of no subpositions - this value is null
        /// </summary>
        [XmlArrayItem(typeof(RowBase))]
        public abstract ObservableCollection<RowBase> Items { get; set; }



        /// <summary>
        /// Шифър на всекя позиция в обекта
        /// </summary>
        public abstract string Code { get; set; }

        /// <summary>
        /// Име на всекя позиция в обекта
        /// </summary>
        public abstract string RowName { get; set; }

        /// <summary>
        /// Разменрост на всекя позиция в обекта
        /// </summary>
        public abstract string RowDimension { get; set; }

        /// <summary>
        /// Количество за всекя позиция в обекта
        /// </summary>
        public abstract double? Quantity { get; set; }

        /// <summary>
        /// Анализ за всеки позиция в обекта
        /// </summary>
        public abstract AnalysisModel RowAnalisys { get; set; }

        public abstract RowFlag Flag { get; set; }

        public abstract string FlagMessage { get; set; }

        /// <summary>
        /// The rate settings and numeration scheme are the same instances across a tree once
        /// DeepUpdate has assigned them to every position.
        /// </summary>
        public abstract AdditionalValuesModel AdditionalValues { get; set; }


        public abstract NumerationModel NumerationModel { get; set; }



        #region Results

        #region Unit

        /// <summary>
        /// Единична стойност на позицията - изцяло по разходно-сметъчни проценти
        /// </summary>
        public abstract double? UnitDirectPrice { get; }

        public abstract double? UnitDirectWorkPrice { get; }

        public abstract double? UnitDirectMaterialPrice { get; }

        public abstract double? UnitDirectMechanizationPrice { get; }

        public abstract double? UnitDirectOtherPrice { get; }


        /// <summary>
        /// Обща преяка цена на позицията - изцяло по разходно-сметъчни проценти
        /// </summary>
        public abstract double DirectPrice { get; }

        public abstract double DirectWorkPrice { get; }

        public abstract double DirectMaterialPrice { get; }

        public abstract double DirectMechanizationPrice { get; }

        public abstract double DirectOtherPrice { get; }


        /// <summary>
        /// Единично време за изпълнение на позицията
        /// </summary>
        [XmlIgnore]
        public abstract double? UnitExecutionTime { get; }

        /// <summary>
        /// Бройки позиция които могат да бъдат извършвани за един работен ден от 8 часа.
        /// </summary>
        [XmlIgnore]
        public abstract double? UnitsPer8h { get; }

        /// <summary>
        /// Обще време за изпълнение на позицията
        /// </summary>
        public abstract double TotalExecutionTime { get; }

        /// <summary>
        /// Време за изпълнение на позицията в работни дни
        /// </summary>
        public abstract double ExecutionDays { get; }


        /// <summary>
        /// Единична добавена стойност върху останалите, по видове: труд, материал, механизация, други
        /// </summary>
        public abstract double? UnitAdditionalPrice { get; }

        public abstract double? UnitAdditionalWorkPrice { get; }

        public abstract double? UnitAdditionalMaterialPrice { get; }

        public abstract double? UnitAdditionalMechanizationPrice { get; }
        
        public abstract double? UnitAdditionalOtherPrice { get; }

        [XmlIgnore]    public abstract double AdditionalPrice { get; }
        

        public abstract double AdditionalWorkPrice { get; }
        

        public abstract double AdditionalMaterialPrice { get; }

        public abstract double AdditionalMechanizationPrice { get; }

        public abstract double AdditionalOtherPrice { get; }

        /// <summary>
        /// Печалба от нечисти разходи от труд
        /// </summary>
        public abstract double WorkProfit { get; }

        /// <summary>
        /// Обща цена на труда
        /// </summary>
        public abstract double TotalWorkPrice { get; }


        /// <summary>
        /// Печалба от нечисти разходи от материали
        /// </summary>
        public abstract double MaterialProfit { get; }

        /// <summary>
        /// Обща цена на материалите
        /// </summary>
        public abstract double TotalMaterialPrice { get; }






        /// <summary>
        /// Печалба от нечисти разходи от механизация
        /// </summary>
        public abstract double MechanizationProfit { get; }

        /// <summary>
        /// Обща цена в механизацията
        /// </summary>
        public abstract double TotalMechanizationPrice { get; }

        /// <summary>
        /// Печалба от нечисти разходи от други разходи
        /// </summary>
        public abstract double OthersProfit { get; }

        /// <summary>
        /// Обща цена от другите разходи
        /// </summary>
        public abstract double TotalOthersPrice { get; }

        public abstract double? UnitPrice { get; }

        /// <summary>
        /// Единична печалба от нечтиста разходи
        /// </summary>
        public abstract double? UnitProfit { get; }

        /// <summary>
        /// Единична цена с включена печалба
        /// </summary>
        public abstract double? UnitPriceWithProfitRate { get; }



        /// <summary>
        /// Обща цена на позицията
        /// </summary>
        public abstract double TotalPrice { get; }

        /// <summary>
        /// Печалба по позицията
        /// </summary>
        public abstract double Profit { get; }

        /// <summary>
        /// Обща цена с включена печалба по позицията
        /// </summary>
        public abstract double TotalPriceWithProfit { get; }

        #endregion Unit

        #endregion Results

        #region Methods

        /// <summary>
        /// The abstract setters run here before any derived constructor body, so derived setters
        /// must cope with a partly built object. RowModel, for example, raises its results here and
        /// discards the Items assignment.
        /// </summary>
        public RowBase()
        {
            RowAnalisys = new AnalysisModel();
            AdditionalValues = new AdditionalValuesModel();
            Items         = new ObservableCollection<RowBase>(); 
        }


        /// <summary>
        /// RaiseAll announces every property while RaiseResults announces only the computed ones,
        /// and DeepUpdate ends with RaiseAll.
        /// </summary>
        public abstract void RaiseAll();

        public abstract void RaiseResults();

        /// <summary>
        /// Descendants are updated first, so children are refreshed before their parent. A null
        /// argument leaves the current value in place, and nothing is reassigned when the position
        /// already holds the same object.
        /// </summary>
        public virtual void DeepUpdate(AdditionalValuesModel additionalValuesModel, NumerationModel numerationModel)
        {
            if (Items != null)
            {
                foreach (RowBase r in Items)
                {
                    r.DeepUpdate(additionalValuesModel, numerationModel);
                }
            }


            // The analysis is updated whenever its settings differ from the argument, even when
            // the argument is null; the position's own AdditionalValues below is replaced only by
            // a non-null value.
            if (RowAnalisys != null && RowAnalisys.AdditionalValues != additionalValuesModel)
            {
                RowAnalisys.DeepUpdate(additionalValuesModel);
            }



            if (additionalValuesModel != null && AdditionalValues != additionalValuesModel)
            {
                AdditionalValues = additionalValuesModel;
            }

            if (numerationModel != null && NumerationModel != numerationModel)
            {
                NumerationModel = numerationModel;
            }



            // RaiseAll runs even when nothing was replaced, so calling DeepUpdate on the root also
            // refreshes every position in the tree.
            RaiseAll();
        }

        /// <summary>
        /// Children are numbered from one: with Path "2.3" the first child becomes "2.3.1" and the
        /// third "2.3.3". In RowModel the Path setter calls UpdatePaths again, so a renumbering
        /// started at one position runs down its subtree. A null Items only announces PathCode, and
        /// an empty list announces nothing.
        /// </summary>
        public void UpdatePaths()
        {
            if (Items != null)
            {
                for (int i = 0; i < Items.Count; i++)
                {
                    Items[i].Path = $"{Path}.{i + 1}";
                }
            }
            else
            {
                OnPropertyChanged(nameof(PathCode));
            }
        }

        /// <summary>
        /// Returns true when any enabled field contains the search text. Both sides are lowered, so
        /// case is ignored, and a null search string or null parameters always give false.
        /// </summary>
        public bool Contain(string searchString, RowSearchModel searchParameters)
        {
            bool result = false;
            bool code = false;
            bool rowName = false;
            bool rowDimension = false;
            bool numbers = false;
            bool resource = false;

            if (searchString is null) return false;
            if (searchParameters is null) return false;

            string lowedString = searchString.ToLower();

            // A text field is tested only when its flag is set and its value is not null.
            code = (searchParameters.Code && Code != null) ? Code.ToLower().Contains(lowedString) : false;
            rowName = (searchParameters.Name && RowName != null) ? RowName.ToLower().Contains(lowedString) : false;
            rowDimension = (searchParameters.Dimension && RowDimension != null) ? RowDimension.ToLower().Contains(lowedString) : false;
            // Numbers are matched on their default ToString form, which uses the current culture.
            // A search for "12" matches a quantity of 12.5 or a total of 1125.4, and a typed
            // decimal separator matches only the culture's own.
            numbers = (searchParameters.Numbers) ? (Quantity != null && Quantity.Value.ToString().Contains(lowedString))
                || (UnitPriceWithProfitRate != null && UnitPriceWithProfitRate.Value.ToString().Contains(lowedString))
                || TotalPriceWithProfit.ToString().Contains(lowedString) : false;
            // Resource names are searched under the Numbers flag, not under a flag of their own;
            // any resource whose name contains the text makes the position match.
            if (searchParameters.Numbers && RowAnalisys != null && RowAnalisys.Resources != null)
            {
                foreach (ResourceModel el in RowAnalisys.Resources)
                {
                    resource = resource || (el.ResourceName != null && el.ResourceName.ToLower().Contains(lowedString));
                }
            }

            result = code || rowName || rowDimension || numbers || resource;

            return result;
        }


        #endregion
    }
}
