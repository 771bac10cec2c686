/*
 * Models one certificate row or branch. Identity, texts, unit price and current quantity are
 * stored. Contract quantity, previous quantity and previous value are not serialized and are set
 * from outside. Executed and remaining quantities are computed on read from these fields, and the
 * current and remaining values are delegated to ActingCalculator.CalculateValue. When one of the
 * inputs changes, RaiseResults re-announces every dependent figure so bound views refresh.
 * Branches hold their child rows in Items, and Parent links a child back to its branch.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Serialization;

namespace PEModel
{
	/// <summary>
	/// Описва един ред от акт за изпълнени СМР. Той може да бъде базиран на ресурс от сметката или да бъде създаден от потребителя.
	/// Той също може да бъде и клон, група от редове.
	/// </summary>
	[Serializable]
	public class ActRowModel : PECore.ModelBase
    {
		#region Properties

		string rowGuid;
		public string RowGuid
		{
			get
			{
				return this.rowGuid;
			}

			set
			{
				SetProperty(ref this.rowGuid, value, nameof(RowGuid));
			}
		}

		bool isCustom;

		/// <summary>
		/// Дали редът е направен от потребителя или се базира на ресурс от сметката.
		/// </summary>
		public bool IsCustom
		{
			get
			{
				return this.isCustom;
			}

			set
			{
				SetProperty(ref this.isCustom, value, nameof(IsCustom));
			}
		}

		bool isBranch;

		/// <summary>
		/// Дали редът е клон или не.
		/// </summary>
		public bool IsBranch
		{
			get
			{
				return this.isBranch;
			}

			set
			{
				SetProperty(ref this.isBranch, value, nameof(IsBranch));
			}
		}

		bool isExpanded;

		/// <summary>
		/// Дали клонът е отворен. Това е за връзката към UI че има как да го запази действието.
		/// </summary>
		public bool IsExpanded
		{
			get
			{
				return this.isExpanded;
			}

			set
			{
				SetProperty(ref this.isExpanded, value, nameof(IsExpanded));
			}
		}

		ObservableCollection<ActRowModel> items;

		/// <summary>
		/// Елементи от клона.
		/// </summary>
		public ObservableCollection<ActRowModel> Items
		{
			get
			{
				return this.items;
			}

			set
			{
				SetProperty(ref this.items, value, nameof(Items));
			}
		}

		/// <summary>
		/// Родителският ред, който съдържа този елемент.
		/// Полето е XmlIgnore.
		/// </summary>
		[XmlIgnore]
		public ActRowModel Parent
		{
			// Parent is not serialized, so a loaded row has no parent link. Clone sets it for each
			// cloned child.
			get; set;
		}

		string code;

		/// <summary>
		/// Код на реда.
		/// </summary>
		public string Code
		{
			get
			{
				return this.code;
			}

			set
			{
				SetProperty(ref this.code, value, nameof(Code));
			}
		}

		string rowName;

		/// <summary>
		/// Име на реда.
		/// </summary>
		public string RowName
		{
			get
			{
				return this.rowName;
			}

			set
			{
				SetProperty(ref this.rowName, value, nameof(RowName));
			}
		}

		string rowDimension;

		/// <summary>
		/// Мерна единица.
		/// </summary>
		public string RowDimension
		{
			get
			{
				return this.rowDimension;
			}

			set
			{
				SetProperty(ref this.rowDimension, value, nameof(RowDimension));
			}
		}

		double? unitPrice;

		/// <summary>
		/// Единична цена с печалбата.
		/// </summary>
		public double? UnitPrice
		{
			get
			{
				return this.unitPrice;
			}
			set
			{
				// Dependent figures are re-announced only when SetProperty reports a change, since
				// the current, total and remaining values depend on the unit price.
				if (SetProperty(ref this.unitPrice, value, nameof(UnitPrice)))
				{
					RaiseResults(); 
				}
			}
		}
		
		double? currentQuantity;

		/// <summary>
		/// Текущо количество за изпълнение.
		/// </summary>
		public double? CurrentQuantity
		{
			get
			{
				return this.currentQuantity;
			}

			set
			{
				// A new current quantity changes the executed and remaining quantities as well as
				// the current, total and remaining values.
				if (SetProperty(ref this.currentQuantity, value, nameof(CurrentQuantity)))
				{
					RaiseResults();
				}
			}
		}

		double? contractQuantity;

		/// <summary>
		/// Общо количество за изпълнение според договора.
		/// Полето е XmlIgnore.
		/// </summary>
		[XmlIgnore]
		public double? ContractQuantity
		{
			get
			{
				return this.contractQuantity;
			}

			set
			{
				// RemainingQuantity subtracts previous plus current (nulls as zero) from the
				// contract quantity and stays null while the contract quantity is null. For
				// example, contract 100, previous 30 and current 20 leave 50, while executing 120
				// gives -20.
				if (SetProperty(ref this.contractQuantity, value, nameof(ContractQuantity)))
				{
					RaiseResults();
				}
			}
		}

		double? previousQuantity;

		/// <summary>
		/// Предишно изпълнено количество в предешни актове.
		/// Полето е XmlIgnore.
		/// </summary>
		[XmlIgnore]
		public double? PreviousQuantity
		{
			get
			{
				return this.previousQuantity;
			}

			set
			{
				// TotalExecutedQuantity adds the previous quantity to the current one with nulls
				// as zero, so that figure is never null. For example, 30 and null give 30.
				if (SetProperty(ref this.previousQuantity, value, nameof(PreviousQuantity)))
				{
					RaiseResults();
				}
			}
		}

		/// <summary>
		/// Not serialized, so a loaded row starts with this flag false until it is set again.
		/// </summary>
		bool isMissingInEstimating;

		/// <summary>
		/// Реда е премахнат в сметката, върху която е базиран този акт.
		/// </summary>
		[XmlIgnore]
		public bool IsMissingInEstimating
		{
			get
			{
				return this.isMissingInEstimating;
			}
			set
			{
				SetProperty(ref this.isMissingInEstimating, value, nameof(IsMissingInEstimating));
			}
		}

		/// <summary>
		/// Общо изпълнен количество.
		/// Полето е XmlIgnore.
		/// </summary>
		[XmlIgnore]
		public double? TotalExecutedQuantity => this.PreviousQuantity.GetValueOrDefault() + this.CurrentQuantity.GetValueOrDefault();

		/// <summary>
		/// Остатъчно количество.
		/// Полето е XmlIgnore.
		/// </summary>
		[XmlIgnore]
		public double? RemainingQuantity => this.ContractQuantity - (this.TotalExecutedQuantity).GetValueOrDefault();

		/// <summary>
		/// Стойност на текущо количество.
		/// Полето е XmlIgnore.
		/// </summary>
		[XmlIgnore]
		public double? CurrentValue => ActingCalculator.CalculateValue(this, this.CurrentQuantity);

		double? previousValue;

		/// <summary>
		/// Стойност на предишно изпълнено количество.
		/// Полето е XmlIgnore.
		/// </summary>
		[XmlIgnore]
		public double? PreviousValue
		{
			get
			{
				return this.previousValue;
			}

			set
			{
				// PreviousValue is stored, not computed. TotalExecutedValue adds it to
				// CurrentValue with nulls as zero, and is null only when both are null.
				if (SetProperty(ref this.previousValue, value, nameof(PreviousValue)))
				{
					RaiseResults();
				}
			}
		}

		/// <summary>
		/// Стойност на общо количество.
		/// Полето е XmlIgnore.
		/// </summary>
		[XmlIgnore]
		public double? TotalExecutedValue => (this.PreviousValue != null || this.CurrentValue != null) ? this.PreviousValue.GetValueOrDefault() + this.CurrentValue.GetValueOrDefault() : (double?)null;

		/// <summary>
		/// Стойност на остатъчно количество.
		/// Полето е XmlIgnore.
		/// </summary>
		[XmlIgnore]
		public double? RemainingValue => ActingCalculator.CalculateValue(this, this.RemainingQuantity);

		#endregion

		/// <summary>
		/// Създава обект от kласа <see cref="ActRowModel" />.
		/// </summary>
		public ActRowModel()
		{
			// Every row gets an empty Items, plain rows included, so HasLeafRows and the row walk
			// can read it directly.
			this.items = new ObservableCollection<ActRowModel>();
        }

        #region Methods

        public void RaiseResults()
        {
            // Lists every figure derived from the inputs, including PreviousValue, whose own
            // setter also calls this method.
            OnPropertysChanged(
                nameof(this.TotalExecutedQuantity),
                nameof(this.RemainingQuantity),
                nameof(this.CurrentValue),
                nameof(this.PreviousValue),
                nameof(this.TotalExecutedValue),
                nameof(this.RemainingValue)
                );
        }

		protected override bool InvalidatesCalculations => false;

		public override object Clone()
		{
			// The copy includes the externally set ContractQuantity, PreviousQuantity and
			// PreviousValue, but not Parent. For a nested row, the cloning branch sets Parent.
			var result = new ActRowModel()
			{
				RowGuid = this.RowGuid,
				IsCustom = this.IsCustom,
				IsBranch = this.IsBranch,
				IsExpanded = this.IsExpanded,

				Code = this.Code,
				RowName = this.RowName,
				RowDimension = this.RowDimension,
				UnitPrice = this.UnitPrice,
				CurrentQuantity = this.CurrentQuantity,
				ContractQuantity = this.ContractQuantity,
				PreviousQuantity = this.PreviousQuantity,
				PreviousValue = this.PreviousValue,
				IsMissingInEstimating = this.IsMissingInEstimating,
			};

			foreach (var item in this.Items)
			{
				var clonedItem = item.CloneThis();
				// Each cloned child points to the cloned branch rather than the original, so the
				// copied tree links only to itself.
				clonedItem.Parent = result;
				result.Items.Add(clonedItem);
			}

			return result;
		}

		public ActRowModel CloneThis()
		{
			return (ActRowModel)this.Clone();
		}

		public bool ContentEquals(ActRowModel model)
		{
			if (model == null)
				return false;

			// The check covers identity, flags, texts, unit price and current quantity.
			// IsExpanded, the externally set quantities and values, and IsMissingInEstimating are
			// ignored, so expanding a branch or recalculating is not a content change.
			if (this.RowGuid != model.RowGuid || this.IsCustom != model.IsCustom || this.IsBranch != model.IsBranch ||
				this.Code != model.Code || this.RowName != model.RowName || this.RowDimension != model.RowDimension ||
				this.UnitPrice != model.UnitPrice || this.CurrentQuantity != model.CurrentQuantity)
			{
				return false;
			}

			if (this.Items.Count != model.Items.Count)
				return false;

			// Children are compared pairwise by position, recursing through the whole branch.
			for (int i = 0; i < this.Items.Count; i++)
			{
				if (!this.Items[i].ContentEquals(model.Items[i]))
					return false;
			}

			return true;
		}

		#endregion
	}
}
