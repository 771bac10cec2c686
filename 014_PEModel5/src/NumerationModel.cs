/*
 * A conversion mask made of a prefix, a suffix and an ordered list of per-level CodeModels. Index
 * 0 styles the first level of the user code, and levels beyond the list fall back to a default.
 */
using System;
using System.Collections.ObjectModel;
using PECore;

namespace PEModel5
{
	/// <summary>
	/// Маска за конвертиране на код.
	/// </summary>
	[Serializable]
	public class NumerationModel: ModelBase
	{
		#region Fields

		/// <summary>
		/// Префикс, преди конвертирания код.
		/// </summary>
		private string _prefix;

		/// <summary>
		/// Суфикс, след конвертирания код.
		/// </summary>
		private string _sufix;

		/// <summary>
		/// Маски за конвертиране на кодове използвани, при конвертиране на кодове.
		/// </summary>
		private ObservableCollection<CodeModel> _codes;

		#endregion

		#region Properties

		/// <summary>
		/// Префикс, преди конвертирания код.
		/// </summary>
		public string Prefix
		{
			get
			{
				return _prefix;
			}
			set
			{
				SetProperty(ref _prefix, value);
			}
		}

		/// <summary>
		/// Суфикс, след конвертирания код.
		/// </summary>
		public string Sufix
		{
			get
			{
				return _sufix;
			}
			set
			{
				SetProperty(ref _sufix, value);
			}
		}

		/// <summary>
		/// Маски за конвертиране на кодове използвани, при конвертиране на кодове.
		/// </summary>
		public ObservableCollection<CodeModel> Codes
		{
			get
			{
				return _codes;
			}
			set
			{
				SetProperty(ref _codes, value);
			}
		}

		#endregion

		#region Constructor

		/// <summary>
		/// Създава конвертор за кодове.
		/// </summary>
		public NumerationModel()
			: base()
		{
			// Starting with an empty list lets ConvertCode read Codes.Count without a null check.
			Codes = new ObservableCollection<CodeModel>();
		}

		#endregion

		#region Methods

		/// <summary>
		/// Създава копие.
		/// </summary>
		public override object Clone()
		{
			// Only the list is new: it holds the same CodeModel instances, so editing a level in
			// the original also changes the clone, including the copy NumerationHelper keeps. A
			// null Codes makes the collection constructor throw ArgumentNullException.
			return new NumerationModel
			{
				Prefix = this.Prefix,
				Sufix = this.Sufix,
				Codes = new ObservableCollection<CodeModel>(this.Codes)
			};
		}

		/// <summary>
		/// Създава копие.
		/// </summary>
		public NumerationModel CloneThis()
		{
			return (NumerationModel)Clone();
		}

		#endregion
	}
}
