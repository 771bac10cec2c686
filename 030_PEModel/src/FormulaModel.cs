/*
 * A named user formula whose text is parsed lazily into an expression against RowModel and cached
 * until the text changes.
 */
using System;
using System.Xml.Serialization;
using System.Linq.Expressions;
using PECore;

namespace PEModel
{
	/// <summary>
	/// Потребителска Excel формула.
	/// </summary>
	[Serializable]
	public class FormulaModel : ModelBase
	{
		#region Fields

		private string name = string.Empty;
		private string text = string.Empty;

		/// <summary>
		/// Парснат израз.
		/// </summary>
		[NonSerialized]
		private Expression expression;

		#endregion

		#region Properties

		/// <summary>
		/// Наименование.
		/// </summary>
		public string Name
		{
			get
			{
				return name;
			}
			set
			{
				SetProperty(ref name, value);
			}
		}

		/// <summary>
		/// Формула.
		/// </summary>
		public string Text
		{
			get
			{
				return text;
			}
			set
			{
				// The callback drops the cached expression, so the next read of Expression parses
				// the new text.
				SetProperty(ref text, value, () => expression = null);
			}
		}

		/// <summary>
		/// Парснат израз.
		/// </summary>
		[XmlIgnore]
		public Expression Expression
		{
			get
			{
				// Blank text returns null without parsing; if TryParse returns null, the cache
				// stays empty and parsing is tried again on every read.
				if (expression == null && !string.IsNullOrWhiteSpace(text))
				{
					expression = FormulaParser.TryParse(text, typeof(RowModel));
				}

				return expression;
			}
			set
			{
				expression = value;
			}
		}
		#endregion

		#region Methods

		/// <summary>
		/// Прави clone.
		/// </summary>
		public override object Clone()
		{
			// The parsed expression is not copied; the clone parses its own on first access.
			return new FormulaModel { Name = Name, Text = Text };
		}
		
		#endregion
	}
}
