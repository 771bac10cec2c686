/*
 * Builds new acting objects: an empty acting model, a new act prefilled with earlier unplanned
 * rows, and act rows built from estimate rows, branches or user input. CreateAct reads every
 * existing act in the order given by ActingCalculator.GetOrderedActs to carry custom rows forward.
 * HasLeafRows walks a branch tree recursively.
 */
using System.Collections.Generic;

namespace PEModel
{
	/// <summary>
	/// Statichen klas, koito uprapvlenia sazdavenadannini modeli.
	/// </summary>
	public static class ActingFactory
	{
		public static ActingModel Create()
		{
			return new ActingModel();
		}

		/// <summary>
		/// Suzdava nov akt s posochen nomer.
		/// </summary>
		public static ActModel CreateAct(ActingModel actingModel, int number)
		{
			// The act is dated with today's date at creation, whatever its number.
			var result = new ActModel { Number = number, Date = System.DateTime.Today };

			if (actingModel != null)
			{
				// Добавя всички униклани непредвидени редвое от всички актове, но в тяхната последователност.
				var prevAdded = new Dictionary<string, ActRowModel>();
				var prevOrder = new List<string>();
				foreach (var act in ActingCalculator.GetOrderedActs(actingModel))
				{
					// IterateRows also visits nested rows, so custom rows inside branches are
					// collected and later added at the top level of the new act.
					act.IterateRows(row =>
					{
						// Добавяме само непредвидени редове.
						if (!row.IsCustom || row.RowGuid == null)
							return;

						// A row's position is fixed by its first appearance, while later acts
						// overwrite the stored row. For example, custom rows A, B in one act and
						// B, C in a later one give the order A, B, C, with B's data taken from the
						// later act.
						if (!prevAdded.ContainsKey(row.RowGuid))
							prevOrder.Add(row.RowGuid);

						prevAdded[row.RowGuid] = row;
					});
				}

				foreach (var k in prevOrder)
				{
					var row = prevAdded[k];
					// Only identity, texts and unit price are copied. Quantities stay unset, so
					// the new act starts with nothing executed for these rows.
					result.Rows.Add(new ActRowModel
					{
						RowGuid = row.RowGuid,
						IsCustom = true,
						Code = row.Code,
						RowName = row.RowName,
						RowDimension = row.RowDimension,
						UnitPrice = row.UnitPrice,
					});
				}
			}

			return result;
		}

		/// <summary>
		/// Vrushta true ako vyv podadeniq branch se nomiraat tochkovo obikniovenite redove.
		/// </summary>
		public static bool HasLeafRows(ActRowModel branch)
		{
			foreach (var item in branch.Items)
			{
				// Returns at the first plain row found at any depth. An empty branch, or one
				// holding only empty branches, gives false.
				if (!item.IsBranch)
					return true;

				if (HasLeafRows(item))
					return true;
			}

			return false;
		}

		/// <summary>
		/// Suzdava nova stuktura za aktova tablica na baza preizcislenata.
		/// </summary>
		public static ActRowModel CreateBranchRow(RowBase branch)
		{
			var newBranch = new ActRowModel()
			{
				RowGuid = branch.Guid,
				IsBranch = true,
				IsExpanded = true,
				Code = branch.Code,
				RowName = branch.RowName,
			};

			return newBranch;
		}

		public static ActRowModel CreateRowFromEstimating(RowBase row)
		{
			var newRow = new ActRowModel()
			{
				RowGuid = row.Guid,
				IsCustom = false,
				Code = row.Code,
				RowName = row.RowName,
				RowDimension = row.RowDimension,
				UnitPrice = row.UnitPriceWithProfitRate,
			};

			return newRow;
		}

		public static ActRowModel CreateCustomRow()
		{
			return new ActRowModel
			{
				RowGuid = System.Guid.NewGuid().ToString(),
				IsCustom = true,
				Code = "[код]",
				RowName = "[непредвидена работа]",
			};
		}
	}
}
