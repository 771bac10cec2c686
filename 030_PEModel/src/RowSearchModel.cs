/*
 * Holds which row fields a search looks at, namely code, name, dimension, numbers and resources,
 * each as an on or off flag with change notification.
 */
using PECore;

namespace PEModel
{
	public class RowSearchModel : ModelBase
	{
		#region Fields

		/// <summary>
		/// Търсене по код.
		/// </summary>
		private bool _code;

		/// <summary>
		/// Търсене по наименование.
		/// </summary>
		private bool _name;

		/// <summary>
		/// Търсене по мярка.
		/// </summary>
		private bool _dimension;

		/// <summary>
		/// Търсене по числа.
		/// </summary>
		private bool _numbers;

		/// <summary>
		/// Търсене по ресурси.
		/// </summary>
		private bool _resources;

		#endregion

		#region Properties

		/// <summary>
		/// Търсене по код.
		/// </summary>
		public bool Code
		{
			get
			{
				return _code;
			}
			set
			{
				SetProperty(ref _code, value);
			}
		}

		/// <summary>
		/// Търсене по наименование.
		/// </summary>
		public bool Name
		{
			get
			{
				return _name;
			}
			set
			{
				SetProperty(ref _name, value);
			}
		}

		/// <summary>
		/// Търсене по мярка.
		/// </summary>
		public bool Dimension
		{
			get
			{
				return _dimension;
			}
			set
			{
				SetProperty(ref _dimension, value);
			}
		}

		/// <summary>
		/// Търсене по числа.
		/// </summary>
		public bool Numbers
		{
			get
			{
				return _numbers;
			}
			set
			{
				SetProperty(ref _numbers, value);
			}
		}

		/// <summary>
		/// Търсене по ресурси.
		/// </summary>
		public bool Resources
		{
			get
			{
				return _resources;
			}
			set
			{
				SetProperty(ref _resources, value);
			}
		}

		#endregion

		#region Constructor

		/// <summary>
		/// Конструктор с инициализация на полетата.
		/// </summary>
		public RowSearchModel() : base()
		{
			// The defaults go through the same setters as later edits, so every field but numbers
			// starts switched on.
			Code = true;
			Name = true;
			Dimension = true;
			Numbers = false;
			Resources = true;
		}

		#endregion
		#region Methods

		/// <summary>
		/// Прави клонинг.
		/// </summary>
		public override object Clone()
		{
			// The object initializer runs after the constructor's defaults, so every flag,
			// including Numbers, ends up with the source value.
			return new RowSearchModel
			{
				Code = this.Code,
				Name = this.Name,
				Dimension = this.Dimension,
				Numbers = this.Numbers,
				Resources = this.Resources
			};
		}
		#endregion
	}
}
