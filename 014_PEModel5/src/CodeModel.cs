/*
 * Describes how one level of a dotted code is rendered: NumerationHelper switches on Type, appends
 * Sufix after every level but the last, and passes Lenght as the zero-padding width for the Number
 * type.
 */
using PECore;

namespace PEModel5
{
	/// <summary>
	/// Модел за код.
	/// </summary>
	public class CodeModel: ModelBase
	{
		#region Fields

		/// <summary>
		/// Тип за конвертиране с маска.
		/// </summary>
		private NumerationType type;

		/// <summary>
		/// Суфикс, след конвертирания кода.
		/// </summary>
		private string sufix;

		/// <summary>
		/// Дължина на конвертирания код.
		/// </summary>
		private int lenght;

		#endregion

		#region Properties

		/// <summary>
		/// Тип за конвертиране с маска.
		/// </summary>
		public NumerationType Type
		{
			get
			{
				return type;
			}
			set
			{
				SetProperty(ref type, value);
			}
		}

		/// <summary>
		/// Суфикс, след конвертирания кода.
		/// </summary>
		public string Sufix
		{
			get
			{
				return sufix;
			}
			set
			{
				SetProperty(ref sufix, value);
			}
		}

		/// <summary>
		/// Дължина на конвертирания код.
		/// </summary>
		public int Lenght
		{
			get
			{
				return lenght;
			}
			set
			{
				// Zero or negative widths are stored as given; the number formatter treats them as
				// width 1.
				SetProperty(ref lenght, value);
			}
		}

		#endregion

		#region Methods

		/// <summary>
		/// Създава deep копие.
		/// </summary>
		public override object Clone()
		{
			// All three values are immutable, so the copy shares no state with the original.
			return new CodeModel { Type = Type, Sufix = Sufix, Lenght = Lenght };
		}

		#endregion
	}
}
