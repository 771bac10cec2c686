/*
 * Defines the abstract estimate row that every concrete row type derives from. Subclasses supply
 * the code, name, quantity, the analysis and all price, profit and time figures. This base adds an
 * identity, a bookmark flag and notes, plus three shared operations: DeepUpdate pushes additional
 * values and numeration down the row tree, UpdatePaths renumbers direct children, and Contain
 * tests a row against a search. After any update, RaiseAll is called so that bound views re-read
 * the derived figures.
 */
using PECore;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;

namespace PEModel
{
    /// <summary>
    /// The XmlInclude attributes let XmlSerializer write and read the listed subtypes where a field
    /// is typed as RowBase, such as RowsPackModel.Rows or Items.
    /// </summary>
    [System.Serializable]
    [XmlInclude(typeof(RowModel))]
    [XmlInclude(typeof(CloneModel))]
    [XmlInclude(typeof(EmptyRowModel))]
    [XmlInclude(typeof(FlatRowModel))]
    public abstract class RowBase : ModelBase, IGuid
    {
        string guid;

        public abstract string Path { get; set; }
        public abstract string PathCode { get; }
        public abstract bool IsExpanded { get; set; }
        public abstract ObservableCollection<RowBase> Items { get; set; }
        public abstract string Code { get; set; }
        public abstract string RowName { get; set; }
        public abstract string RowDimension { get; set; }
        public abstract double? Quantity { get; set; }
        public abstract AnalysisModel RowAnalisys { get; set; }
        public abstract RowFlag Flag { get; set; }
        public abstract string FlagMessage { get; set; }
        public abstract AdditionalValuesModel AdditionalValues { get; set; }
        public abstract NumerationModel NumerationModel { get; set; }


        public abstract double? UnitDirectPrice { get; }


        public abstract double? UnitDirectWorkPrice { get; }
        public abstract double? UnitDirectMaterialPrice { get; }
        public abstract double? UnitDirectMechanizationPrice { get; }
        public abstract double? UnitDirectCustomResource01Price { get; }
        public abstract double? UnitDirectCustomResource02Price { get; }
        public abstract double? UnitDirectCustomResource03Price { get; }
        public abstract double? UnitDirectCustomResource04Price { get; }
        public abstract double? UnitDirectCustomResource05Price { get; }
        public abstract double? UnitDirectOtherPrice { get; }

        public abstract double? DirectPrice { get; }
        public abstract double? DirectWorkPrice { get; }
        public abstract double? DirectMaterialPrice { get; }
        public abstract double? DirectMechanizationPrice { get; }
        public abstract double? DirectCustomResource01Price { get; }
        public abstract double? DirectCustomResource02Price { get; }
        public abstract double? DirectCustomResource03Price { get; }
        public abstract double? DirectCustomResource04Price { get; }
        public abstract double? DirectCustomResource05Price { get; }
        public abstract double? DirectOtherPrice { get; }

        [XmlIgnore]
        public abstract double? UnitExecutionTime { get; set; }
        [XmlIgnore]
        public abstract double? UnitsPer8h { get; }

        public abstract double? TotalExecutionTime { get; }
        public abstract double? ExecutionDays { get; }

        public abstract double? UnitAdditionalPrice { get; }
        public abstract double? UnitAdditionalWorkPrice { get; }
        public abstract double? UnitAdditionalMaterialPrice { get; }
        public abstract double? UnitAdditionalMechanizationPrice { get; }
        public abstract double? UnitAdditionalCustomResource01Price { get; }
        public abstract double? UnitAdditionalCustomResource02Price { get; }
        public abstract double? UnitAdditionalCustomResource03Price { get; }
        public abstract double? UnitAdditionalCustomResource04Price { get; }
        public abstract double? UnitAdditionalCustomResource05Price { get; }
        public abstract double? UnitAdditionalOtherPrice { get; }

        [XmlIgnore]
        public abstract double? AdditionalPrice { get; }
        public abstract double? AdditionalWorkPrice { get; }
        public abstract double? AdditionalMaterialPrice { get; }
        public abstract double? AdditionalMechanizationPrice { get; }
        public abstract double? AdditionalCustomResource01Price { get; }
        public abstract double? AdditionalCustomResource02Price { get; }
        public abstract double? AdditionalCustomResource03Price { get; }
        public abstract double? AdditionalCustomResource04Price { get; }
        public abstract double? AdditionalCustomResource05Price { get; }
        public abstract double? AdditionalOtherPrice { get; }


        public abstract double? WorkProfit { get; }
        public abstract double? TotalWorkPrice { get; }





        public abstract double? MaterialProfit { get; }
        public abstract double? TotalMaterialPrice { get; }



        public abstract double? MechanizationProfit { get; }
        public abstract double? TotalMechanizationPrice { get; }


        public abstract double? CustomResource01Profit { get; }
        public abstract double? TotalCustomResource01 { get; }


        public abstract double? CustomResource02Profit { get; }
        public abstract double? TotalCustomResource02 { get; }


        public abstract double? CustomResource03Profit { get; }
        public abstract double? TotalCustomResource03 { get; }


        public abstract double? CustomResource04Profit { get; }
        public abstract double? TotalCustomResource04 { get; }


        public abstract double? CustomResource05Profit { get; }
        public abstract double? TotalCustomResource05 { get; }


        public abstract double? OthersProfit { get; }
        public abstract double? TotalOthersPrice { get; }


        public abstract double? UnitPrice { get; }
        public abstract double? UnitProfit { get; }

        public abstract double? UnitPriceWithProfitRate { get; set; }
        public abstract double? TotalPrice { get; }
        public abstract double? Profit { get; }
        public abstract double? TotalPriceWithProfit { get; }


        public abstract void RaiseAll();
        public abstract void RaiseResults();


        bool isBookmark;
        bool exportNotes;


        /// <summary>
        /// The identifier is created lazily: the first read of an empty value stores a new GUID
        /// string, and every later read returns that same string. A value assigned through the
        /// setter, for example during deserialization, is kept and not regenerated.
        /// </summary>
        public string Guid
        {
            get
            {
                if (string.IsNullOrEmpty(guid))
                {
                    guid = System.Guid.NewGuid().ToString();
                }

                return guid;
            }

            set => SetProperty(ref guid, value);
        }

        string notes = string.Empty;



        public bool IsBookmark { get => isBookmark; set => SetProperty(ref isBookmark, value);}
        public bool ExportNotes { get => exportNotes; set => SetProperty(ref exportNotes, value);}
        /// <summary>
        /// Rows report no indicator unless a subtype overrides this.
        /// </summary>
        public virtual IndicatorType Indicator => IndicatorType.None;
        public string Notes
        {
            get => notes;

            set => SetProperty(ref notes, value);
        }

        /// <summary>
        /// The constructor assigns through the subtype's overridden setters, so every new row
        /// starts with an analysis, its own additional values and an empty child collection.
        /// </summary>
        public RowBase()
        {
            RowAnalisys = new AnalysisModel();
            AdditionalValues = new AdditionalValuesModel();
            Items = new ObservableCollection<RowBase>();
        }

        /// <summary>
        /// Children are updated first, and each one receives its own clone of the additional
        /// values, so no two rows share one instance. The numeration model is passed down unchanged
        /// and is shared by reference. The analysis and this row's additional values are replaced
        /// only when the analysis is present and does not carry custom additional values; rows with
        /// custom values keep them. RaiseAll runs last, after all inputs have changed.
        /// </summary>
        public virtual void DeepUpdate(AdditionalValuesModel additionalValuesModel, NumerationModel numerationModel)
        {
            if (Items != null)
            {
                foreach (RowBase row in Items)
                {
                    row.DeepUpdate(additionalValuesModel?.CloneThis(), numerationModel);
                }
            }

            if (RowAnalisys != null && !RowAnalisys.HaveCustomAdditionalVales)
            {
                // The reference check skips the analysis update when it already holds this exact
                // instance.
                if (RowAnalisys.AdditionalValues != additionalValuesModel)
                {

                    RowAnalisys.DeepUpdate(additionalValuesModel);
                }
            }


            if (additionalValuesModel != null)
            {
                if (AdditionalValues != additionalValuesModel)
                {
                    if (RowAnalisys != null && !RowAnalisys.HaveCustomAdditionalVales)
                    {
                        // The row stores a clone of the values, not the caller's instance.
                        AdditionalValues = additionalValuesModel.CloneThis();
                    }
                }
            }

            if (numerationModel != null)
            {

                if (NumerationModel != numerationModel)
                {
                    NumerationModel = numerationModel;
                }
            }

            RaiseAll();
        }

        /// <summary>
        /// Each direct child's Path is set to the parent path plus the child's one-based position.
        /// For example, a parent with Path "3" gives its second child "3.2". Children are numbered
        /// in collection order, so reordering Items needs another call.
        /// </summary>
        public void UpdatePaths()
        {

            if (Items != null)
            {
                for (int i = 0; i < Items.Count; i++)
                {
                    Items[i].Path = string.Format("{0}.{1}", this.Path, i + 1);
                }
            }
            else
            {
                // With no child collection, only the change notification for PathCode is raised.
                OnPropertyChanged(nameof(PathCode));
            }
        }


        /// <summary>
        /// Returns true when any field enabled in searchParameters contains the search text. A null
        /// search string or null parameters always returns false. Text fields and resource names
        /// are compared case-insensitively by lowering both sides.
        /// </summary>
        public bool Contain(string searchString, RowSearchModel searchParameters)
        {
            if (searchString == null)
            {
                return false;
            }

            if (searchParameters == null)
            {
                return false;
            }

            string lower = searchString.ToLower();

            bool foundIn_Code = false;
            bool foundIn_Name = false;
            bool foundIn_Dimension = false;
            bool foundIn_TotalPrice = false;
            bool foundIn_Quantity = false;
            bool foundIn_Resources = false;

            if (searchParameters.Code == true && Code != null)
                foundIn_Code = Code.ToLower().Contains(lower);

            if (searchParameters.Name == true && RowName != null)
                foundIn_Name = RowName.ToLower().Contains(lower);

            if (searchParameters.Dimension == true && RowDimension != null)
                foundIn_Dimension = RowDimension.ToLower().Contains(lower);

            // Numeric fields are matched against their default ToString form, so the search text
            // has to be written in the current culture's number format.
            if (searchParameters.Numbers == true)
                foundIn_TotalPrice = (Quantity?.ToString().Contains(lower) == true ||
                                      UnitPriceWithProfitRate?.ToString().Contains(lower) == true ||
                                      (TotalPriceWithProfit.ToString().Contains(lower)));


            if (searchParameters.Resources == true)
            {
                if (RowAnalisys != null)
                    if (RowAnalisys.Resources != null)
                    {
                        // Every resource is checked without stopping early, and the result becomes
                        // true once any resource name matches.
                        foreach (ResourceModel resource in RowAnalisys.Resources)
                        {
                            foundIn_Resources = foundIn_Resources || (resource.ResourceName != null && resource.ResourceName.ToLower().Contains(lower));
                        }
                    }
            }

            return foundIn_Code || foundIn_Name || foundIn_Dimension || foundIn_TotalPrice || foundIn_Resources;
        }
    }
}
