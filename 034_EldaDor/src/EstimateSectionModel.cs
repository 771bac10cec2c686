/*
 * A named group of estimate rows, written as a Name attribute plus repeated Row elements, which
 * can copy itself along with copies of its rows.
 */
using System.Collections.ObjectModel;
using System.Xml.Serialization;

namespace EldaDor {
	public class EstimateSectionModel : QuantitiesObservable {

		private string _name = string.Empty;
		private ObservableCollection<EstimateRowModel> _rows = new ObservableCollection<EstimateRowModel>();

		[XmlAttribute]
		public string Name {
			get => _name;
			// A null value becomes an empty string, so Name is never null; in the same way,
			// assigning null to Rows stores a new empty collection.
			set => Set(ref _name, value ?? string.Empty, nameof(Name));
		}

		[XmlElement("Row")]
		public ObservableCollection<EstimateRowModel> Rows {
			get => _rows;
			set => Set(ref _rows, value ?? new ObservableCollection<EstimateRowModel>(), nameof(Rows));
		}

		public EstimateSectionModel Clone() {
			var clone = new EstimateSectionModel {
				Name = _name
			};
			foreach (var row in _rows)
				clone.Rows.Add(row.Clone());
			return clone;
		}
	}
}
