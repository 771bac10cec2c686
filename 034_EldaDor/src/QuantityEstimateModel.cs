/*
 * Holds a whole estimate as an XML-serialized list of sections, each written as a Section element,
 * and offers an emptiness test and a deep copy.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Serialization;

namespace EldaDor {
	public class QuantityEstimateModel : QuantitiesObservable {

		private ObservableCollection<EstimateSectionModel> _sections = new ObservableCollection<EstimateSectionModel>();
		[XmlElement("Section")]
		public ObservableCollection<EstimateSectionModel> Sections {
			get => _sections;
			set => Set(ref _sections, value ?? new ObservableCollection<EstimateSectionModel>(), nameof(Sections));
		}

		[XmlIgnore]
		public bool IsEmpty => _sections.Count == 0 || _sections.All(x => x.Rows.Count == 0);

		/// <summary>
		/// Each section is cloned in turn, so the copy shares no collections with the source.
		/// </summary>
		public QuantityEstimateModel Clone() {
			var clone = new QuantityEstimateModel();
			foreach (var item in _sections)
				clone.Sections.Add(item.Clone());
			return clone;
		}
	}
}
