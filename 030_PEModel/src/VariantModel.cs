/*
 * Named, serializable estimate snapshot: PE XML content, its total with profit and a save-time
 * string.
 */
using System;

namespace PEModel
{
	[Serializable()]
	public class VariantModel
	{
		public string Name { get; set; }

		// Snapshot of the whole model (estimate, prices, settings) in PE XML
		public string Content { get; set; }

		public double Total { get; set; }

		public string SavedAt { get; set; }
	}
}
