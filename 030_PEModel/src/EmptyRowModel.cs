/*
 * Represents a separator row in the estimate tree that keeps only a path, a name, an expanded flag
 * and the inherited notes. Every other row member is overridden to return null, empty or default,
 * and to drop any value assigned to it. Setting Path runs the base path update and then announces
 * PathCode, which is derived from Path. RaiseAll and RaiseResults push change notifications for
 * every bound member so views re-read them, and every figure they re-read stays empty. Clone and
 * CloneThis build a new separator that carries the identifier, name and notes.
 */
using PECore;
using System;
using System.Collections.ObjectModel;
using System.Xml.Serialization;

namespace PEModel
{
    /// <summary>
    /// Serializable marks the type for binary formatting, while XML saving is steered by the
    /// XmlSerializer attributes on the members below.
    /// </summary>
    [Serializable]
    public class EmptyRowModel: RowBase 
    {
		/// <summary>
		/// Backing field for Path, written only by the Path setter.
		/// </summary>
		private string _path;
		public override string Path
		{
			get { return _path; }
			// Order matters: the value is stored first so that UpdatePaths, from the base class,
			// runs after the new path is in place. PathCode is raised last because its getter
			// recomputes from Path rather than keeping its own value.
			set
			{
				SetProperty(ref _path, value);
				UpdatePaths();
				OnPropertyChanged(nameof(PathCode));
            }
		}

		public override string PathCode
		{
			// Computed on each read and never cached, so a new Path only shows in bound views once
			// PathCode is announced. NumerationModel on this row always returns null, so the
			// conversion is always given a null numeration model.
			get
			{
				return NumerationHelper.SafeConvertCode(Path, NumerationModel);
			}
		}

		/// <summary>
		/// The only view state the row keeps. It has a getter and setter and no XmlIgnore, so it is
		/// saved with the row.
		/// </summary>
		bool _isExpanded;

		public override bool IsExpanded
		{
			get { return _isExpanded; }
			set
			{
				SetProperty(ref _isExpanded, value);
			}
		}

        /// <summary>
        /// The separator never has children: the getter always returns null and any assigned
        /// collection is dropped. The XmlArrayItem list names the row types allowed as items, but
        /// with a null collection no item elements are written.
        /// </summary>
        [XmlArrayItem(typeof(RowModel))]
        [XmlArrayItem(typeof(CloneModel))]
        [XmlArrayItem(typeof(FlatRowModel))]
        [XmlArrayItem(typeof(EmptyRowModel))]
		public override ObservableCollection<RowBase> Items { get => null; set {  } }
        /// <summary>
        /// Code and RowDimension always read as empty strings and drop assigned values, so loading
        /// saved XML cannot fill them.
        /// </summary>
        public override string Code { get { return string.Empty; } set { } }
        /// <summary>
        /// Backing field for RowName, the only text besides the notes that this row keeps and
        /// copies.
        /// </summary>
        string rowName;
        public override string RowName { get => rowName; set => SetProperty(ref rowName, value); }
        public override string RowDimension { get { return string.Empty; } set { } }
        /// <summary>
        /// Quantity, Flag and FlagMessage read as null, default and empty, and each setter ignores
        /// its value.
        /// </summary>
        public override double? Quantity { get { return null; } set { } }
        /// <summary>
        /// Analysis, additional values and numeration are always null and are left out of XML.
        /// </summary>
        [XmlIgnore]
        public override AnalysisModel RowAnalisys { get => null; set { } }
		public override RowFlag Flag { get => default(RowFlag); set { } }
		public override string FlagMessage { get => string.Empty; set { } }
        [XmlIgnore]
        public override AdditionalValuesModel AdditionalValues { get => null; set { } }
        [XmlIgnore]
        public override NumerationModel NumerationModel { get => null; set { } }
        /// <summary>
        /// From here on, every price, time and profit figure returns null. XmlIgnore keeps these
        /// figures out of saved XML, and most of them are get-only.
        /// </summary>
        [XmlIgnore]
        public override double? UnitDirectPrice { get => null;  }
        [XmlIgnore]
        public override double? UnitDirectWorkPrice { get => null;  }
        [XmlIgnore]
        public override double? UnitDirectMaterialPrice { get => null;  }
        [XmlIgnore]
        public override double? UnitDirectMechanizationPrice { get => null;  }
        [XmlIgnore]
        public override double? UnitDirectCustomResource01Price { get => null;  }
        [XmlIgnore]
        public override double? UnitDirectCustomResource02Price { get => null;  }
        [XmlIgnore]
        public override double? UnitDirectCustomResource03Price { get => null;  }
        [XmlIgnore]
        public override double? UnitDirectCustomResource04Price { get => null;  }
        [XmlIgnore]
        public override double? UnitDirectCustomResource05Price { get => null;  }
        [XmlIgnore]
        public override double? UnitDirectOtherPrice { get => null;  }
        [XmlIgnore]
        public override double? DirectPrice { get => null;  }
        [XmlIgnore]
        public override double? DirectWorkPrice { get => null;  }
        [XmlIgnore]
        public override double? DirectMaterialPrice { get => null;  }
        [XmlIgnore]
        public override double? DirectMechanizationPrice { get => null;  }
        [XmlIgnore]
        public override double? DirectCustomResource01Price { get => null;  }
        [XmlIgnore]
        public override double? DirectCustomResource02Price { get => null;  }
        [XmlIgnore]
        public override double? DirectCustomResource03Price { get => null;  }
        [XmlIgnore]
        public override double? DirectCustomResource04Price { get => null;  }
        [XmlIgnore]
        public override double? DirectCustomResource05Price { get => null;  }
        [XmlIgnore]
        public override double? DirectOtherPrice { get => null;  }
        /// <summary>
        /// UnitExecutionTime is the only time figure with a setter, and that setter discards the
        /// value.
        /// </summary>
        [XmlIgnore]
        public override double? UnitExecutionTime { get => null; set { } }
        [XmlIgnore]
        public override double? UnitsPer8h { get => null;  }
        [XmlIgnore]
        public override double? TotalExecutionTime { get => null;  }
        [XmlIgnore]
        public override double? ExecutionDays { get => null;  }
        [XmlIgnore]
        public override double? UnitAdditionalPrice { get => null; } 
        [XmlIgnore]
        public override double? UnitAdditionalWorkPrice { get => null;  }
        [XmlIgnore]
        public override double? UnitAdditionalMaterialPrice { get => null;  }
        [XmlIgnore]
        public override double? UnitAdditionalMechanizationPrice { get => null;  }
        [XmlIgnore]
        public override double? UnitAdditionalCustomResource01Price { get => null;  }
        [XmlIgnore]
        public override double? UnitAdditionalCustomResource02Price { get => null;  }
        [XmlIgnore]
        public override double? UnitAdditionalCustomResource03Price { get => null;  }
        [XmlIgnore]
        public override double? UnitAdditionalCustomResource04Price { get => null;  }
        [XmlIgnore]
        public override double? UnitAdditionalCustomResource05Price { get => null;  }
        [XmlIgnore]
        public override double? UnitAdditionalOtherPrice { get => null;  }
        [XmlIgnore]
        public override double? AdditionalPrice { get => null;  }
        [XmlIgnore]
        public override double? AdditionalWorkPrice { get => null;  }
        [XmlIgnore]
        public override double? AdditionalMaterialPrice { get => null;  }
        [XmlIgnore]
        public override double? AdditionalMechanizationPrice { get => null;  }
        [XmlIgnore]
        public override double? AdditionalCustomResource01Price { get => null;  }
        [XmlIgnore]
        public override double? AdditionalCustomResource02Price { get => null;  }
        [XmlIgnore]
        public override double? AdditionalCustomResource03Price { get => null;  }
        [XmlIgnore]
        public override double? AdditionalCustomResource04Price { get => null;  }
        [XmlIgnore]
        public override double? AdditionalCustomResource05Price { get => null;  }
        [XmlIgnore]
        public override double? AdditionalOtherPrice { get => null;  }
        [XmlIgnore]
        public override double? WorkProfit { get => null;  }
        [XmlIgnore]
        public override double? TotalWorkPrice { get => null;  }
        [XmlIgnore]
        public override double? MaterialProfit { get => null;  }
        [XmlIgnore]
        public override double? TotalMaterialPrice { get => null;  }
        [XmlIgnore]
        public override double? MechanizationProfit { get => null;  }
        [XmlIgnore]
        public override double? TotalMechanizationPrice { get => null;  }
        [XmlIgnore]
        public override double? CustomResource01Profit { get => null;  }
        [XmlIgnore]
        public override double? TotalCustomResource01 { get => null;  }
        [XmlIgnore]
        public override double? CustomResource02Profit { get => null;  }
        [XmlIgnore]
        public override double? TotalCustomResource02 { get => null;  }
        [XmlIgnore]
        public override double? CustomResource03Profit { get => null;  }
        [XmlIgnore]
        public override double? TotalCustomResource03 { get => null;  }
        [XmlIgnore]
        public override double? CustomResource04Profit { get => null;  }
        [XmlIgnore]
        public override double? TotalCustomResource04 { get => null;  }
        [XmlIgnore]
        public override double? CustomResource05Profit { get => null;  }
        [XmlIgnore]
        public override double? TotalCustomResource05 { get => null;  }
        [XmlIgnore]
        public override double? OthersProfit { get => null;  }
        [XmlIgnore]
        public override double? TotalOthersPrice { get => null;  }
        /// <summary>
        /// UnitPrice has no XmlIgnore, but it has only a getter that returns null, and
        /// XmlSerializer does not write get-only properties of this kind.
        /// </summary>
        public override double? UnitPrice { get => null; } 
        [XmlIgnore]
        public override double? UnitProfit { get => null;  }
        /// <summary>
        /// Backing field for UnitPriceWithProfitRate. The setter below stores null whatever value
        /// it is given, so this field stays null after any assignment.
        /// </summary>
        double? unitPriceWithProfitRate;
        /// <summary>
        /// Unlike the other price figures, this one has a setter and no XmlIgnore, so XmlSerializer
        /// includes it when saving and loading. Loading a saved value still leaves it null, because
        /// the setter passes null to SetProperty.
        /// </summary>
        public override double? UnitPriceWithProfitRate { get =>  unitPriceWithProfitRate;  set => SetProperty(ref unitPriceWithProfitRate, null); }
        [XmlIgnore]
        public override double? TotalPrice { get => null;  }
        [XmlIgnore]
        public override double? Profit { get => null;  }
        [XmlIgnore]
        public override double? TotalPriceWithProfit { get => null;  }
        /// <summary>
        /// Parameterless constructor, which XmlSerializer needs in order to create rows while
        /// loading.
        /// </summary>
        public EmptyRowModel() : base() { }
        /// <summary>
        /// Raises the structural members first and then calls RaiseResults for the computed ones,
        /// so a single call refreshes every bound cell of the row.
        /// </summary>
        public override void RaiseAll()
        {
            OnPropertysChanged(nameof(Items), nameof(Path), nameof(Code), nameof(RowName), nameof(Flag), nameof(FlagMessage));
            RaiseResults();
        }
        public override void RaiseResults()
        {
            // Announces every figure even though each one is constant, so a view bound to this row
            // re-reads them and shows empty cells. PathCode is included because it is recomputed
            // from Path.
            OnPropertysChanged(
                nameof(PathCode),
                nameof(UnitDirectPrice), nameof(UnitDirectWorkPrice), nameof(UnitDirectMaterialPrice), nameof(UnitDirectMechanizationPrice), nameof(UnitDirectCustomResource01Price), nameof(UnitDirectCustomResource02Price), nameof(UnitDirectCustomResource03Price), nameof(UnitDirectCustomResource04Price), nameof(UnitDirectCustomResource05Price), nameof(UnitDirectOtherPrice),
                nameof(DirectPrice), nameof(DirectWorkPrice), nameof(DirectMaterialPrice), nameof(DirectMechanizationPrice), nameof(DirectCustomResource01Price), nameof(DirectCustomResource02Price), nameof(DirectCustomResource03Price), nameof(DirectCustomResource04Price), nameof(DirectCustomResource05Price), nameof(DirectOtherPrice),
                nameof(UnitExecutionTime), nameof(UnitsPer8h), nameof(TotalExecutionTime), nameof(ExecutionDays),
                nameof(UnitAdditionalPrice), nameof(UnitAdditionalWorkPrice), nameof(UnitAdditionalMaterialPrice), nameof(UnitAdditionalMechanizationPrice), nameof(UnitAdditionalCustomResource01Price), nameof(UnitAdditionalCustomResource02Price), nameof(UnitAdditionalCustomResource03Price), nameof(UnitAdditionalCustomResource04Price), nameof(UnitAdditionalCustomResource05Price), nameof(UnitAdditionalOtherPrice),
                nameof(AdditionalPrice), nameof(AdditionalWorkPrice), nameof(AdditionalMaterialPrice), nameof(AdditionalMechanizationPrice), nameof(AdditionalCustomResource01Price), nameof(AdditionalCustomResource02Price), nameof(AdditionalCustomResource03Price), nameof(AdditionalCustomResource04Price), nameof(AdditionalCustomResource05Price), nameof(AdditionalOtherPrice),
                nameof(WorkProfit),nameof(TotalWorkPrice), nameof(MaterialProfit), nameof(TotalMaterialPrice), nameof(MechanizationProfit), nameof(TotalMechanizationPrice), nameof(CustomResource01Profit), nameof(TotalCustomResource01), nameof(CustomResource02Profit), nameof(TotalCustomResource02), nameof(CustomResource03Profit), nameof(TotalCustomResource03), nameof(CustomResource04Profit), nameof(TotalCustomResource04), nameof(CustomResource05Profit), nameof(TotalCustomResource05), nameof(OthersProfit), nameof(TotalOthersPrice),
                nameof(UnitProfit), nameof(Profit), nameof(UnitPrice), nameof(UnitPriceWithProfitRate), nameof(TotalPrice),nameof(TotalPriceWithProfit)
            );
        }

        /// <summary>
        /// Copies only the identifier, name and notes. Path and IsExpanded are not copied, so the
        /// caller must set Path wherever the copy is placed. The copy keeps the same Guid as its
        /// source.
        /// </summary>
        public override object Clone()
        {
            return new EmptyRowModel()
            {
                Guid = Guid,
                RowName = RowName,
                Notes = Notes,
                ExportNotes = ExportNotes
            };
        }

        /// <summary>
        /// Typed wrapper over Clone, so callers get an EmptyRowModel without having to cast.
        /// </summary>
        public EmptyRowModel 
            CloneThis()
        {
            return (EmptyRowModel)Clone();
        }
    }
}
