/*
 * The items TechnologiesViewModel hands to the technologies page and the search box: catalogue
 * tabs and rows, suggestions, result entries, the drawer state and the rows of a card's analyses,
 * a set and an analysis. Items whose flags or texts the view model changes after they are shown
 * (IsActive, IsSelected, the snippet filled in later) raise change notices; the rest are set once.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows.Input;
using PECommon.Helpers.TechCards;
using PECore;

namespace PEFiles {
	// Таб на модул, раздел, група или раздел в резултатите.
	public class TechTabItem : ViewModelBase {
		private bool isActive;

		/// <summary>
		/// The section or group the tab stands for; module tabs and result tabs leave it null or set
		/// the section.
		/// </summary>
		public object Node { get; set; }
		public string Code { get; set; }
		public string Name { get; set; }
		public int Count { get; set; }
		// Етикетът на раздел в резултатите; при каталога е null и се показва Count.
		public string Label { get; set; }
		public ICommand Command { get; set; }

		public bool IsActive {
			get { return this.isActive; }
			set { this.SetProperty<bool>(ref this.isActive, value, null, "IsActive"); }
		}
	}

	public class TechSectionItem {
		public string Code { get; set; }
		public string Name { get; set; }
		public string Description { get; set; }
		public string CatalogMeta { get; set; }
	}

	public class TechCardItem : ViewModelBase {
		private bool isSelected;

		public string Code { get; set; }
		public string Title { get; set; }
		public string Description { get; set; }
		public ICommand Command { get; set; }

		public bool IsSelected {
			get { return this.isSelected; }
			set { this.SetProperty<bool>(ref this.isSelected, value, null, "IsSelected"); }
		}
	}

	public class TechCatalogHeaderRow {
		public TechSectionItem Section { get; set; }
	}

	public class TechThemeItem {
		public string Code { get; set; }
		public string Name { get; set; }
		public string Parent { get; set; }
		public string CountLabel { get; set; }
		public List<TechCardItem> Cards { get; set; }
	}

	public class TechSuggestItem : ViewModelBase {
		private bool isSelected;

		public string Icon { get; set; }
		public string Text { get; set; }
		public string Code { get; set; }
		public ICommand Command { get; set; }

		public bool IsSelected {
			get { return this.isSelected; }
			set { this.SetProperty<bool>(ref this.isSelected, value, null, "IsSelected"); }
		}
	}

	public class TechSuggestLabel {
		public string Text { get; set; }
	}

	public class TechSuggestNone {
		public string Text { get; set; }
	}

	// Едно търсене: думите, израза за маркиране и попаденията за карти и анализи.
	public class TechSearchRun {
		public List<TechQueryTerm> Terms { get; set; }
		public Regex Regex { get; set; }
		// Полета, защото Complete ги получава по ref; празни, когато индекс за търсене няма.
		public List<TechHit> Cards = new List<TechHit>();
		public List<TechHit> Analyses = new List<TechHit>();
		public bool PartialCards { get; set; }
		public bool PartialAnalyses { get; set; }
	}

	public class TechResultItem : ViewModelBase {
		private string snippet;
		private string chapter;

		public TechCardInfo Card { get; set; }
		public string Code { get; set; }
		public string Title { get; set; }
		public string Path { get; set; }
		public ICommand Command { get; set; }

		// Фрагментът и главата се попълват по-късно, на фон.
		public string Snippet {
			get { return this.snippet; }
			set { this.SetProperty<string>(ref this.snippet, value, null, "Snippet"); }
		}

		public string Chapter {
			get { return this.chapter; }
			set { this.SetProperty<string>(ref this.chapter, value, null, "Chapter"); }
		}
	}

	public class TechAnalysisResultItem {
		public string Code { get; set; }
		public string Title { get; set; }
		public string Path { get; set; }
		public string Snippet { get; set; }
		public string PriceText { get; set; }
		public ICommand Command { get; set; }
	}

	public enum TechDrawerMode {
		Card,
		Analysis,
		Set,
	}

	// Какво показва чертежът; пази се и в стека за „Назад“.
	public class TechDrawerState {
		public TechDrawerMode Mode { get; set; }
		public TechCardInfo Card { get; set; }
		public bool AnalysesTab { get; set; }
		public TechAnalysis Analysis { get; set; }
		public TechAnalysisSet Set { get; set; }
	}

	public class TechChipItem {
		public string Text { get; set; }
		public ICommand Command { get; set; }
	}

	public class TechAnalysisTile {
		public string Label { get; set; }
		public string Value { get; set; }
		public bool IsLead { get; set; }
	}

	public class TechAnalysisLine {
		public bool IsGroup { get; set; }
		public string Code { get; set; }
		public string Name { get; set; }
		public string Unit { get; set; }
		public string Norm { get; set; }
		public string K { get; set; }
		public string Price { get; set; }
		public string Value { get; set; }
	}

	public class TechAnalysisView {
		public TechAnalysisView() {
			this.Chips = new List<TechChipItem>();
			this.Tiles = new List<TechAnalysisTile>();
			this.Lines = new List<TechAnalysisLine>();
		}

		public string Eyebrow { get; set; }
		public string Name { get; set; }
		public string TableTitle { get; set; }
		public string Note { get; set; }
		public List<TechChipItem> Chips { get; private set; }
		public List<TechAnalysisTile> Tiles { get; private set; }
		public List<TechAnalysisLine> Lines { get; private set; }
	}

	public class TechAnalysisRow : ViewModelBase {
		private bool isSelected;

		public string Code { get; set; }
		public string Name { get; set; }
		public string Price { get; set; }
		public string Unit { get; set; }
		public ICommand Command { get; set; }

		public bool IsSelected {
			get { return this.isSelected; }
			set { this.SetProperty<bool>(ref this.isSelected, value, null, "IsSelected"); }
		}
	}

	public class TechSetLinkRow {
		public string Code { get; set; }
		public string Name { get; set; }
		public string CountLabel { get; set; }
		public ICommand Command { get; set; }
	}

	public class TechSetHeaderRow {
		public string Code { get; set; }
		public string Name { get; set; }
		public string CountLabel { get; set; }
		public ICommand Command { get; set; }
	}

	public class TechBranchRow {
		public string Name { get; set; }
	}

	public class TechOtherSetsRow {
		public string Title { get; set; }
	}

	public class TechAnalysesTitleRow {
		public string Title { get; set; }
		public string Note { get; set; }
	}

	public class TechSetPageHeaderRow {
		public TechSetPageHeaderRow() {
			this.Chips = new List<TechChipItem>();
		}

		public string Eyebrow { get; set; }
		public string Name { get; set; }
		public string Meta { get; set; }
		public List<TechChipItem> Chips { get; private set; }
	}
}
