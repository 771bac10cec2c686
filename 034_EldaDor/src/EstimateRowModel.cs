/*
 * One estimate line held entirely as XML attributes. The optional attributes are written only when
 * they carry a value, through ShouldSerialize methods that XmlSerializer looks up by property
 * name. Clone copies every field, including Id.
 */
using System;
using System.Xml.Serialization;

namespace EldaDor {
	public class EstimateRowModel : QuantitiesObservable {

		private Guid _id = Guid.NewGuid();
		private string _code = string.Empty;
		private string _name = string.Empty;
		private string _unit = string.Empty;
		private string _query = string.Empty;
		private string _note = string.Empty;
		/// <summary>
		/// A value of -1 marks Decimals as unset. ShouldSerializeDecimals leaves any negative value
		/// out of the XML, so reading it back gives the field default of -1.
		/// </summary>
		private int _decimals = -1;
		private bool _roundUp;

		[XmlAttribute]
		public Guid Id {
			get => _id;
			set => Set(ref _id, value, nameof(Id));
		}
		[XmlAttribute]
		public string Code {
			get => _code;
			set => Set(ref _code, value ?? string.Empty, nameof(Code));
		}
		[XmlAttribute]
		public string Name {
			get => _name;
			set => Set(ref _name, value ?? string.Empty, nameof(Name));
		}
		[XmlAttribute]
		public string Unit {
			get => _unit;
			set => Set(ref _unit, value ?? string.Empty, nameof(Unit));
		}

		[XmlAttribute]
		public string Query {
			get => _query;
			set => Set(ref _query, value ?? string.Empty, nameof(Query));
		}

		[XmlAttribute]
		public int Decimals {
			get => _decimals;
			set => Set(ref _decimals, value, nameof(Decimals));
		}

		public bool ShouldSerializeDecimals() => _decimals >= 0;

		[XmlAttribute]
		public bool RoundUp {
			get => _roundUp;
			set => Set(ref _roundUp, value, nameof(RoundUp));
		}

		/// <summary>
		/// RoundUp is written only when true, and a missing attribute reads back as false.
		/// </summary>
		public bool ShouldSerializeRoundUp() => _roundUp;

		[XmlAttribute]
		public string Note {
			get => _note;
			set => Set(ref _note, value ?? string.Empty, nameof(Note));
		}

		public bool ShouldSerializeNote() => !string.IsNullOrEmpty(_note);

		/// <summary>
		/// The copy keeps the same Id as its source, so the two rows share an identity.
		/// </summary>
		public EstimateRowModel Clone() {
			return new EstimateRowModel {
				Id = _id,
				Code = _code,
				Name = _name,
				Unit = _unit,
				Query = _query,
				Note = _note,
				Decimals = _decimals,
				RoundUp = _roundUp
			};
		}
	}
}
