/*
 * Holds the display names of five user-defined resource kinds. It provides change notification, a
 * copying Clone, and DeepUpdate to re-announce all five names at once.
 */
using System;
using PECore;

namespace PEModel5
{
	/// <summary>
	/// Модел за настройка на видовете потребителски ресурси.
	/// </summary>
	[Serializable]
	public class CustomResourcesModel : ModelBase
	{
		#region Fields

		/// <summary>
		/// Име на потребителски вид ресурс 01.
		/// </summary>
		private string _customType01;

		/// <summary>
		/// Име на потребителски вид ресурс 02.
		/// </summary>
		private string _customType02;

		/// <summary>
		/// Име на потребителски вид ресурс 03.
		/// </summary>
		private string _customType03;

		/// <summary>
		/// Име на потребителски вид ресурс 04.
		/// </summary>
		private string _customType04;

		/// <summary>
		/// Име на потребителски вид ресурс 05.
		/// </summary>
		private string _customType05;

		#endregion

		#region Properties

		/// <summary>
		/// Име на потребителски вид ресурс 01.
		/// </summary>
		public string CustomType01
		{
			get
			{
				return _customType01;
			}
			set
			{
				// Any string, including null or empty, is stored as given.
				SetProperty(ref _customType01, value);
			}
		}

		/// <summary>
		/// Име на потребителски вид ресурс 02.
		/// </summary>
		public string CustomType02
		{
			get
			{
				return _customType02;
			}
			set
			{
				SetProperty(ref _customType02, value);
			}
		}

		/// <summary>
		/// Име на потребителски вид ресурс 03.
		/// </summary>
		public string CustomType03
		{
			get
			{
				return _customType03;
			}
			set
			{
				SetProperty(ref _customType03, value);
			}
		}

		/// <summary>
		/// Име на потребителски вид ресурс 04.
		/// </summary>
		public string CustomType04
		{
			get
			{
				return _customType04;
			}
			set
			{
				SetProperty(ref _customType04, value);
			}
		}

		/// <summary>
		/// Име на потребителски вид ресурс 05.
		/// </summary>
		public string CustomType05
		{
			get
			{
				return _customType05;
			}
			set
			{
				SetProperty(ref _customType05, value);
			}
		}

		#endregion

		#region Methods

		/// <summary>
		/// Прави clone.
		/// </summary>
		public override object Clone()
		{
			// Strings are immutable, so copying the five references yields an independent model.
			return new CustomResourcesModel
			{
				CustomType01 = this.CustomType01,
				CustomType02 = this.CustomType02,
				CustomType03 = this.CustomType03,
				CustomType04 = this.CustomType04,
				CustomType05 = this.CustomType05
			};
		}

		/// <summary>
		/// Обновява всики полета без да прави проверка дали са променени предходно.
		/// </summary>
		public void DeepUpdate()
		{
			// The names must match the property names exactly; a renamed property must also be
			// renamed here, or its listeners will not hear this update.
			OnPropertysChanged("CustomType01", "CustomType02", "CustomType03", "CustomType04", "CustomType05");
		}

		#endregion
	}
}
