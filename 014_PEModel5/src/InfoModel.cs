/*
 * Descriptive information for an estimate file: title, type, description, investor, author and a
 * list of user-defined name and value properties. Clone makes a deep copy in which each custom
 * property is cloned as well.
 */
using System;
using System.Collections.ObjectModel;
using PECore;

namespace PEModel5
{
	/// <summary>
	/// Информация за файла на сметката.
	/// </summary>
	[Serializable]
	public class InfoModel: ModelBase
	{
		#region Fields

		private string title;
		private string type;
		private string description;
		private string investor;
		private string author;
		/// <summary>
		/// Set to an empty list by the constructor, but the setter can replace it with null.
		/// </summary>
		private ObservableCollection<CustomPropertyModel> customPropertys;
        #endregion

        #region Properties

        /// <summary>
        /// Наименование на обекта.
        /// </summary>
        public string Title
		{
			get
			{
				return title;
			}
			set
			{
				SetProperty(ref title, value);
			}
		}

		/// <summary>
		/// Тип / Категория на обекта.
		/// </summary>
		public string Type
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
		/// Описание за обекта.
		/// </summary>
		public string Description
		{
			get
			{
				return description;
			}
			set
			{
				SetProperty(ref description, value);
			}
		}

		/// <summary>
		/// Възложител на обекта.
		/// </summary>
		public string Investor
		{
			get
			{
				return investor;
			}
			set
			{
				SetProperty(ref investor, value);
			}
		}

		/// <summary>
		/// Създател на сметката.
		/// </summary>
		public string Author
		{
			get
			{
				return author;
			}
			set
			{
				SetProperty(ref author, value);
			}
		}

		/// <summary>
		/// Собствени евойства на информацията.
		/// </summary>
		public ObservableCollection<CustomPropertyModel> CustomPropertys
		{
			get
			{
				return customPropertys;
			}
			set
			{
				SetProperty(ref customPropertys, value);
			}
		}
        #endregion

        #region Constructor

        /// <summary>
        /// Създава информация за сметка.
        /// </summary>
        public InfoModel()
		{
			CustomPropertys = new ObservableCollection<CustomPropertyModel>();
		}

		#endregion

		#region Methods

		/// <summary>
		/// Създава deep копие.
		/// </summary>
		public override object Clone()
		{
			// The local name hides the field, which is why the field is reached below as
			// this.customPropertys.
			ObservableCollection<CustomPropertyModel> customPropertys = new ObservableCollection<CustomPropertyModel>();

			// A null list makes this loop throw NullReferenceException, and so does a null entry
			// when its Clone is called.
			foreach (var property in this.customPropertys)
			{
				customPropertys.Add((CustomPropertyModel)property.Clone());
			}

			// Strings are immutable, so copying the five text values is enough for a full copy.
			InfoModel model = new InfoModel
			{
				Title = this.Title,
				Type = this.Type,
				Description = this.Description,
				Investor = this.Investor,
				Author = this.Author,
				CustomPropertys = customPropertys
			};

			return model;
		}

		/// <summary>
		/// Създава deep копие.
		/// </summary>
		public InfoModel CloneThis()
		{
			return (InfoModel)Clone();
		}

		#endregion
	}
}
