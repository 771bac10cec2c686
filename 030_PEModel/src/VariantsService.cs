/*
 * Manages the estimate's variants: named PE XML snapshots kept in EstimatingModel.Variants that
 * can be taken, restored into the live model or deleted. Loading and deleting mark the model as
 * changed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

using PECore;

namespace PEModel
{
	public static class VariantsService
	{
		/// <summary>
		/// Formatted with InvariantCulture, so SavedAt reads the same whatever the system locale.
		/// </summary>
		private const string DateFormat = "dd.MM.yyyy HH:mm";

		/// <summary>
		/// Captures the whole current model (estimate and all amounts,
		/// prices, resources and settings) in PE XML. The variants list
		/// itself is left out of the snapshot.
		/// </summary>
		public static VariantModel SnapshotCurrent(EstimatingModel model, string name)
		{
			if (model == null) return null;

			// Variants are swapped for an empty list during serialization so a snapshot does not
			// contain earlier snapshots; finally puts them back even when serializing throws.
			List<VariantModel> backup = model.Variants;
			model.Variants = new List<VariantModel>();

			string content;

			try
			{
				content = XMLSerializingService.SerializeToSource(model);
			}
			finally
			{
				model.Variants = backup;
			}

			VariantModel variant = new VariantModel
			{
				Name = string.IsNullOrEmpty(name) ? "Вариант" : name,
				Content = content,
				Total = model.TotalPriceWithProfit,
				SavedAt = DateTime.Now.ToString(DateFormat, CultureInfo.InvariantCulture)
			};

			model.Variants.Add(variant);

			return variant;
		}

		public static bool LoadVariant(EstimatingModel model, VariantModel variant)
		{
			if (model == null || variant == null || string.IsNullOrEmpty(variant.Content)) return false;

			bool loaded = false;

			TryExecute.ThisCode(() =>
			{
				EstimatingModel restored = XMLSerializingService.DeSerializeSource<EstimatingModel>(variant.Content);
				if (restored == null) return;

				// The live variants list is kept aside across CopyTo and put back, so loading a
				// variant never replaces the list of variants.
				List<VariantModel> variants = model.Variants;

				EstimatingFactory.CopyTo(restored, model);

				model.Variants = variants;

				// History restarts at the loaded state.
				UndoRedoExtension.Clear();
				UndoRedoExtension.AddChange();
				model.DeepUpdate();
				model.IsModelChanged = true;

				// loaded stays false if deserialization yields null or the block does not run to
				// its end.
				loaded = true;
			});

			return loaded;
		}

		public static void DeleteVariant(EstimatingModel model, VariantModel variant)
		{
			if (model == null || variant == null) return;

			if (model.Variants.Contains(variant))
			{
				model.Variants.Remove(variant);
			}

			// Marked as changed even when the variant was not in the list.
			model.IsModelChanged = true;
		}
	}
}
