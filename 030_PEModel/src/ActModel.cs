/*
 * Represents one certificate: its number, date, description and a tree of rows, plus totals that
 * are not serialized and are set from outside. IterateRows walks the row tree depth first,
 * visiting each row before its children. FindRow builds on that walk to look up a plain row by its
 * identifier. RaiseResults raises change notices for all totals and the title in one call. Clone
 * makes a deep copy that keeps the current totals, while ContentEquals compares only the stored
 * data.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;
using static PEModel.ActRowModel;

namespace PEModel
{
	/// <summary>
	/// Описва един акт за изпълнени СМР. Той се създава автоматично при натискане на бутона *Ново месечно* в интерфейса.
	/// </summary>
	[Serializable]
	public class ActModel : PECore.ModelBase
	{
		#region Properties

		int number;
		public int Number
		{
			get
			{
				return this.number;
			}

			set
			{
				SetProperty(ref this.number, value, nameof(Number));
			}
		}

		DateTime date;

		/// <summary>
		/// Datata na sazdavane.
		/// </summary>
		public DateTime Date
		{
			get
			{
				return this.date;
			}

			set
			{
				SetProperty(ref this.date, value, nameof(Date));
			}
		}

		string description;
		public string Description
		{
			get
			{
				return this.description;
			}

			set
			{
				SetProperty(ref this.description, value, nameof(Description));
			}
		}

		ObservableCollection<ActRowModel> rows;

		/// <summary>
		/// Редовете в акта. Това са отделни <see cref="ActRowModel" /> редове или клонове.
		/// </summary>
		public ObservableCollection<ActRowModel> Rows
		{
			get
			{
				return this.rows;
			}

			set
			{
				SetProperty(ref this.rows, value, nameof(Rows));
			}
		}

		/// <summary>
		/// This and the following value fields are XmlIgnore, so after loading they stay null until
		/// they are set again.
		/// </summary>
		double? totalValue;

		/// <summary>
		/// Izchislena stojonost na vsichki redove teku6tiq akt.
		/// Полето е XmlIgnore.
		/// </summary>
		[XmlIgnore]
		public double? TotalValue
		{
			get
			{
				return this.totalValue;
			}

			set
			{
				SetProperty(ref this.totalValue, value, nameof(TotalValue));
			}
		}

		double? cumulativeValue;

		/// <summary>
		/// Izchislena stojonost na vsichki redove na predhodni aktove do teku6tiq.
		/// Полето е XmlIgnore.
		/// </summary>
		[XmlIgnore]
		public double? CumulativeValue
		{
			get
			{
				return this.cumulativeValue;
			}

			set
			{
				SetProperty(ref this.cumulativeValue, value, nameof(CumulativeValue));
			}
		}

		double? outsideContractValue;

		/// <summary>
		/// Izchislena stojost izvyn dogovora za teku6tiq akt.
		/// Полето е XmlIgnore.
		/// </summary>
		[XmlIgnore]
		public double? OutsideContractValue
		{
			get
			{
				return this.outsideContractValue;
			}

			set
			{
				SetProperty(ref this.outsideContractValue, value, nameof(OutsideContractValue));
			}
		}

		double? cumulativeOutsideContractValue;

		/// <summary>
		/// Izchislena natrupana stojost izvyn dogovora do teku6tiq akt.
		/// Полето е XmlIgnore.
		/// </summary>
		[XmlIgnore]
		public double? CumulativeOutsideContractValue
		{
			get
			{
				return this.cumulativeOutsideContractValue;
			}

			set
			{
				SetProperty(ref this.cumulativeOutsideContractValue, value, nameof(CumulativeOutsideContractValue));
			}
		}

		double? contractValue;

		/// <summary>
		/// Изчислена обща стойост на договора.
		/// Полето е XmlIgnore.
		/// </summary>
		[XmlIgnore]
		public double? ContractValue
		{
			get
			{
				return this.contractValue;
			}

			set
			{
				SetProperty(ref this.contractValue, value, nameof(ContractValue));
			}
		}

		double? remainingContractValue;

		/// <summary>
		/// Остатъкът от цената за изпълнение, която остава за оттеглянe в бъдещите актове.
		/// Полето е XmlIgnore.
		/// </summary>
		[XmlIgnore]
		public double? RemainingContractValue
		{
			get
			{
				return this.remainingContractValue;
			}

			set
			{
				SetProperty(ref this.remainingContractValue, value, nameof(RemainingContractValue));
			}
		}

		/// <summary>
		/// Title is computed from Number and Date, with the date shown as day.month.four-digit
		/// year. It has no setter, so RaiseResults includes it to refresh bindings.
		/// </summary>
		[XmlIgnore]
		public string Title => $"Акт № {this.Number} / {this.Date:dd.MM.yyyy}";

		#endregion

		/// <summary>
		/// Създава обект от kласа <see cref="ActModel" />.
		/// </summary>
		public ActModel()
		{
			this.rows = new ObservableCollection<ActRowModel>();
			// The date defaults to today; CreateAct also sets it explicitly.
			this.date = DateTime.Today;
		}
		
		#region Methods

		public void IterateRows(Action<ActRowModel> applyAction)
		{
			// A null action does nothing instead of throwing.
			if (applyAction == null)
				return;

			IterateRows(this.Rows, applyAction);
		}

		static void IterateRows(ObservableCollection<ActRowModel> rows, Action<ActRowModel> applyAction)
		{
			// A row whose Items is null ends the descent at that row.
			if (rows == null)
				return;

			foreach (var row in rows)
			{
				// The action runs on a row before its Items, so parents are seen before their
				// children and siblings keep collection order.
				applyAction(row);
				IterateRows(row.Items, applyAction);
			}
		}

		/// <summary>
		/// Търси ред по идентификатор - null, ако не го намери.
		/// </summary>
		/// <param name="rowGuid">Идентификационния номер на reda <see cref="ActRowModel" />.</param>
		/// <returns></returns>
		public ActRowModel FindRow(string rowGuid)
		{
			// A null identifier returns null at once, without walking the rows.
			if (rowGuid == null)
				return null;

			ActRowModel found = null;
			this.IterateRows(row =>
			{
				// Branches are skipped even when their identifier matches. The first match in
				// depth-first order is kept and later duplicates are ignored, though the walk
				// still visits every row.
				if (found == null && !row.IsBranch && row.RowGuid == rowGuid)
					found = row;
			});

			return found;
		}

		public void RaiseResults()
		{
			OnPropertysChanged(
				nameof(this.TotalValue),
				nameof(this.CumulativeValue),
				nameof(this.RemainingContractValue),
				nameof(this.OutsideContractValue),
				nameof(this.CumulativeOutsideContractValue),
				nameof(this.ContractValue),
				nameof(this.Title)
				);
		}

		protected override bool InvalidatesCalculations => false;

		public override object Clone()
		{
			var result = new ActModel();

			result.Number = this.Number;
			result.Date = this.Date;
			result.Description = this.Description;

			foreach (var row in this.Rows)
				result.Rows.Add(row.CloneThis());

			// The totals are copied as they are, so a clone shows the same figures without
			// recalculation.
			result.TotalValue = this.TotalValue;
			result.CumulativeValue = this.CumulativeValue;
			result.RemainingContractValue = this.RemainingContractValue;
			result.OutsideContractValue = this.OutsideContractValue;
			result.CumulativeOutsideContractValue = this.CumulativeOutsideContractValue;
			result.ContractValue = this.ContractValue;
			return result;
		}

		public ActModel CloneThis()
		{
			return (ActModel)this.Clone();
		}

		public bool ContentEquals(ActModel model)
		{
			if (model == null)
				return false;

			// Number, date and description must match exactly. The computed totals take no part in
			// the comparison.
			if (this.Number != model.Number || this.Date != model.Date || this.Description != model.Description)
				return false;

			if (this.Rows.Count != model.Rows.Count)
				return false;

			// Rows are compared pairwise by position, and each row comparison recurses into its
			// children.
			for (int i = 0; i < this.Rows.Count; i++)
			{
				if (!this.Rows[i].ContentEquals(model.Rows[i]))
					return false;
			}

			return true;
		}

		#endregion
	}
}
