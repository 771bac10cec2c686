/*
 * A user-defined name and value pair of text, with change notification and a copying Clone.
 */
using System;
using PECore;

namespace PEModel5
{
	/// <summary>
	/// Потребителско свойство.
	/// </summary>
	[Serializable]
	public class CustomPropertyModel: ModelBase
	{
		#region Fields

		/// <summary>
		/// Име на потребителско свойство.
		/// </summary>
		private string name;

		/// <summary>
		/// Стойност на потребителско свойство.
		/// </summary>
		private string value;

		#endregion

		#region Properties

		/// <summary>
		/// Име на потребителско свойство.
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
		/// Стойност на потребителско свойство.
		/// </summary>
		public string Value
		{
			get
			{
				return value;
			}
			set
			{
				// this.value names the field, since value alone is the setter's incoming argument.
				SetProperty(ref this.value, value);
			}
		}

		#endregion

		#region Methods

		/// <summary>
		/// Прави клонинг.
		/// </summary>
		public override object Clone()
		{
			// Strings are immutable, so the copy is independent of the original.
			return new CustomPropertyModel
			{
				Name = this.name,
				Value = this.value
			};
		}

		#endregion
	}
}
