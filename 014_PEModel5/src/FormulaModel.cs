/*
 * A named user formula of a .pe5 estimate: its name and its text.
 */
using System;
using PECore;

namespace PEModel5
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
				SetProperty(ref text, value);
			}
		}

		#endregion

		#region Methods

		/// <summary>
		/// Прави clone.
		/// </summary>
		public override object Clone()
		{
			return new FormulaModel { Name = Name, Text = Text };
		}
		
		#endregion
	}
}
