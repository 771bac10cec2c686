/*
 * Holds all certificates of completed work for one estimate in an ordered collection, plus the act
 * chosen in the UI. Recalculation against an estimate is handed to ActingCalculator.DeepUpdate.
 * Cloning and content comparison work act by act in collection order.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Serialization;

namespace PEModel
{
	/// <summary>
	/// Описва акт за изпълнени СМР. Може да съдържа няколко подакта.
	/// </summary>
	[Serializable]
	public class ActingModel : PECore.ModelBase
	{
		#region Properties

		ObservableCollection<ActModel> acts;
		public ObservableCollection<ActModel> Acts
		{
			get
			{
				return this.acts;
			}

			set
			{
				SetProperty(ref this.acts, value, nameof(Acts));
			}
		}

		/// <summary>
		/// The selection is not serialized, and Clone does not copy it either, so a clone starts
		/// with no selected act.
		/// </summary>
		ActModel selectedAct;

		/// <summary>
		/// Izbraniq akt v user interface-a.
		/// Полето е XmlIgnore.
		/// </summary>
		[XmlIgnore]
		public ActModel SelectedAct
		{
			get
			{
				return this.selectedAct;
			}

			set
			{
				SetProperty(ref this.selectedAct, value, nameof(SelectedAct));
			}
		}

		#endregion

		/// <summary>
		/// Създава обект от kласа <see cref="ActingModel" />.
		/// </summary>
		public ActingModel()
		{
			this.acts = new ObservableCollection<ActModel>();
		}

		#region Methods

		/// <summary>
		/// Преизчислява цялото present-ване в oбекта <see cref="ActingModel" />.
		/// </summary>
		/// <param name="estimatingModel">Сметка, върху която се базира актът.</param>
		public void DeepUpdate(EstimatingModel estimatingModel)
		{
			ActingCalculator.DeepUpdate(this, estimatingModel);
		}

		protected override bool InvalidatesCalculations => false;

		public override object Clone()
		{
			var result = new ActingModel();
			// Each act is deep-copied with CloneThis, so the copy shares no act or row with the
			// original.
			foreach (var act in this.Acts)
				result.Acts.Add(act.CloneThis());

			return result;
		}

		public ActingModel CloneThis()
		{
			return (ActingModel)this.Clone();
		}

		public bool ContentEquals(ActingModel model)
		{
			if (model == null)
				return false;

			if (this.Acts.Count != model.Acts.Count)
				return false;

			// Acts are compared pairwise by position, so the same acts in a different order are
			// not equal.
			for (int i = 0; i < this.Acts.Count; i++)
			{
				if (!this.Acts[i].ContentEquals(model.Acts[i]))
					return false;
			}

			return true;
		}

		public static bool ContentEquals(ActingModel first, ActingModel second)
		{
			// Two nulls count as equal, and a single null as unequal.
			if (first == null || second == null)
				return first == null && second == null;

			return first.ContentEquals(second);
		}

		#endregion
	}
}
