/*
 * Wraps acts for a bound tree: ActListItem computes its texts from the act's form on every read,
 * and Refresh re-announces them. FormChoice and SketchChoice carry menu headers for adding an act
 * or a sketch.
 */
using PEActs;

using System.ComponentModel;




namespace PEActsView {

/// <summary>
	/// Одна строка дерева актов.
	/// </summary>
	public abstract class ActsObservable: INotifyPropertyChanged {
		public event PropertyChangedEventHandler PropertyChanged;
		protected void Raise(string propertyName) {
			// Copying the handler first keeps the null check valid if the last subscriber detaches
			// before the call.
			var handler = PropertyChanged;
			if(handler != null)
				handler(this, new PropertyChangedEventArgs(propertyName));
		}
	}
		#region ActListItem — акт в дереве

		/// <summary>Акт в дереве.</summary>
		public sealed class ActListItem: ActsObservable {
			public ActListItem(ActModel act) { Act = act; }

			public ActModel Act { get; private set; }

			public string Title {
				get {
					var f = ActForms.Find(Act.Form);
					// Without a known form the title is built by hand, e.g. form 3, number 12
					// gives "Образец 3 № 12".
					return f != null ? f.TitleOf(Act.Number) : "Образец " + Act.Form + " № " + Act.Number;
				}
			}

			public string Subtitle {
				get {
					// The act's own title wins over the form's short name; empty when neither
					// exists.
					if(!string.IsNullOrWhiteSpace(Act.Title)) return Act.Title;
					var f = ActForms.Find(Act.Form);
					return f != null ? f.ShortName : string.Empty;
				}
			}

			public string DateText {
				get { return ActsRules.DateOf(Act, ActForms.Find(Act.Form)); }
			}

			/// <summary>
			/// These properties have no backing fields, so the view updates only when Refresh is
			/// called.
			/// </summary>
			public void Refresh() { Raise("Title"); Raise("Subtitle"); Raise("DateText"); }
		}

		#endregion

		#region Меню «Добавить акт» / «Добавить эскиз»

		/// <summary>Пункт меню «Добавить акт».</summary>
		public sealed class FormChoice {
			public ActForm Form { get; set; }
			/// <summary>
			/// Form must be set before the header is read.
			/// </summary>
			public string MenuHeader { get { return "Обр. " + Form.Id + " - " + Form.ShortName; } }
		}

		/// <summary>Пункт меню «Добавить эскиз».</summary>
		public sealed class SketchChoice {
			public string Key { get; set; }
			public SketchModel Attachment { get; set; }
			public string MenuHeader { get; set; }
		}

		#endregion


}
