/*
 * Holds the saved content of a detail drawing under one XML root and looks up materials, layers,
 * blocks and views by id with linear searches, where the first match wins. Every layer question
 * (visible, printed, locked) goes through FindLayer. So a shape whose layer id matches nothing is
 * judged by the first layer. Only a document with no layers at all treats shapes as visible,
 * printed and unlocked.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;

namespace PEDetail
{
	/// <summary>
	/// The saved content of a detail sheet: shapes in views, layers, materials,
	/// block definitions (symbols) and the titleblock.
	/// </summary>
	[XmlRoot("DetailDocument")]
	public sealed class DetailDocumentModel
	{
		/// <summary>
		/// The constructor writes this into every new model; an XML file without the attribute
		/// keeps this value after loading.
		/// </summary>
		public const int CurrentFormatVersion = 1;

		public DetailDocumentModel()
		{
			this.FormatVersion = CurrentFormatVersion;
			this.Title = string.Empty;
			this.Sheet = new DetailSheet();
			this.Legend = new DetailLegend();
			this.Layers = new List<DetailLayer>();
			this.Materials = new List<DetailMaterial>();
			this.Blocks = new List<DetailBlock>();
			this.Views = new List<DetailView>();
		}

		[XmlAttribute]
		public int FormatVersion { get; set; }

		[XmlAttribute]
		public string Title { get; set; }

		/// <summary>
		/// With DefaultValue, the serializer leaves the attribute out of the XML when Units equals
		/// Millimeters.
		/// </summary>
		[XmlAttribute]
		[DefaultValue(DetailUnits.Millimeters)]
		public DetailUnits Units { get; set; }

		public DetailSheet Sheet { get; set; }

		public DetailLegend Legend { get; set; }

		[XmlArrayItem("Layer")]
		public List<DetailLayer> Layers { get; set; }

		[XmlArrayItem("Material")]
		public List<DetailMaterial> Materials { get; set; }

		/// <summary>
		/// Block definitions: the reusable detail symbols.
		/// </summary>
		[XmlArrayItem("Block")]
		public List<DetailBlock> Blocks { get; set; }

		[XmlArrayItem("View")]
		public List<DetailView> Views { get; set; }

		/// <summary>
		/// A null or empty id returns null without searching; with duplicate ids, the earliest
		/// material in the list is returned.
		/// </summary>
		public DetailMaterial FindMaterial(string id)
		{
			if (string.IsNullOrEmpty(id))
				return null;

			foreach (DetailMaterial material in this.Materials)
			{
				if (material.Id == id)
					return material;
			}

			return null;
		}

		/// <summary>
		/// Unlike the other finders, a missing or null id falls back to the first layer; null comes
		/// back only when the list is empty.
		/// </summary>
		public DetailLayer FindLayer(string id)
		{
			foreach (DetailLayer layer in this.Layers)
			{
				if (layer.Id == id)
					return layer;
			}

			return (this.Layers.Count > 0) ? this.Layers[0] : null;
		}

		public DetailBlock FindBlock(string id)
		{
			if (string.IsNullOrEmpty(id))
				return null;

			foreach (DetailBlock block in this.Blocks)
			{
				if (block.Id == id)
					return block;
			}

			return null;
		}

		public DetailView FindView(string id)
		{
			if (string.IsNullOrEmpty(id))
				return null;

			foreach (DetailView view in this.Views)
			{
				if (view.Id == id)
					return view;
			}

			return null;
		}

		/// <summary>
		/// Derived from Views, so it is not serialized; the first view flagged Paper wins.
		/// </summary>
		[XmlIgnore]
		public DetailView PaperView
		{
			get
			{
				foreach (DetailView view in this.Views)
				{
					if (view.Paper)
						return view;
				}

				return null;
			}
		}

		/// <summary>
		/// Searches every view's shape list in order and returns null when the shape is in none of
		/// them.
		/// </summary>
		public DetailView ViewOf(DetailShape shape)
		{
			foreach (DetailView view in this.Views)
			{
				if (view.Shapes.Contains(shape))
					return view;
			}

			return null;
		}

		public bool IsVisible(DetailShape shape)
		{
			DetailLayer layer = this.FindLayer(shape.Layer);
			return (layer == null) || layer.Visible;
		}

		public bool IsPrinted(DetailShape shape)
		{
			DetailLayer layer = this.FindLayer(shape.Layer);
			// A hidden layer never prints, even with Print set.
			return (layer == null) || (layer.Visible && layer.Print);
		}

		public bool IsLocked(DetailShape shape)
		{
			DetailLayer layer = this.FindLayer(shape.Layer);
			// Because of FindLayer's fallback, an unknown layer id takes the first layer's Locked
			// flag.
			return (layer != null) && layer.Locked;
		}
	}
}
