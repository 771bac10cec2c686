/*
 * Groups five independent user formula slots, each of which may be null. The setters here fire
 * only when a whole FormulaModel is replaced, and Clone deep-copies every non-null slot.
 */
using System;
using PECore;

namespace PEModel5
{
	/// <summary>
	/// Потребителски Excel формули.
	/// </summary>
	[Serializable]
	public class FormulasDefinitionsModel : ModelBase
	{
		#region Fields

		/// <summary>
		/// Потребителска формула 01.
		/// </summary>
		private FormulaModel formula01;

		/// <summary>
		/// Потребителска формула 02.
		/// </summary>
		private FormulaModel formula02;

		/// <summary>
		/// Потребителска формула 03.
		/// </summary>
		private FormulaModel formula03;

		/// <summary>
		/// Потребителска формула 04.
		/// </summary>
		private FormulaModel formula04;

		/// <summary>
		/// Потребителска формула 05.
		/// </summary>
		private FormulaModel formula05;

		#endregion

		#region Properties

		/// <summary>
		/// Потребителска формула 01.
		/// </summary>
		public FormulaModel Formula01
		{
			get
			{
				return formula01;
			}
			set
			{
				// Edits to a formula's Name or Text go through that FormulaModel's own setters,
				// not through this one.
				SetProperty(ref formula01, value);
			}
		}

		/// <summary>
		/// Потребителска формула 02.
		/// </summary>
		public FormulaModel Formula02
		{
			get
			{
				return formula02;
			}
			set
			{
				SetProperty(ref formula02, value);
			}
		}

		/// <summary>
		/// Потребителска формула 03.
		/// </summary>
		public FormulaModel Formula03
		{
			get
			{
				return formula03;
			}
			set
			{
				SetProperty(ref formula03, value);
			}
		}

		/// <summary>
		/// Потребителска формула 04.
		/// </summary>
		public FormulaModel Formula04
		{
			get
			{
				return formula04;
			}
			set
			{
				SetProperty(ref formula04, value);
			}
		}

		/// <summary>
		/// Потребителска формула 05.
		/// </summary>
		public FormulaModel Formula05
		{
			get
			{
				return formula05;
			}
			set
			{
				SetProperty(ref formula05, value);
			}
		}

		#endregion

		#region Methods

		/// <summary>
		/// Прави clone.
		/// </summary>
		public override object Clone()
		{
			// Each non-null formula is copied through FormulaModel.Clone, so the copies share no
			// objects with the original and parse their own expressions; a null slot stays null.
			return new FormulasDefinitionsModel
			{
				Formula01 = formula01 == null ? null : (FormulaModel)Formula01.Clone(),
				Formula02 = formula02 == null ? null : (FormulaModel)Formula02.Clone(),
				Formula03 = formula03 == null ? null : (FormulaModel)Formula03.Clone(),
				Formula04 = formula04 == null ? null : (FormulaModel)Formula04.Clone(),
				Formula05 = formula05 == null ? null : (FormulaModel)Formula05.Clone()
			};
		}

		#endregion
	}
}
