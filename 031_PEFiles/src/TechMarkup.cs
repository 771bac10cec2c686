/*
 * Shows the text that TechSearch.Mark returns: the parts between MarkStart and MarkEnd are set in
 * bold on a light background, and the control characters themselves are left out.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Controls;
using System.Windows.Media;
using PECommon.Helpers.TechCards;

namespace PEFiles {
	/// <summary>
	/// Lets a TextBlock bind its text through an attached property. Each change rebuilds the
	/// block's Inlines: OnTextChanged walks the string and emits one Run per stretch between
	/// control characters, in bold on MarkBrush while inside a mark.
	/// </summary>
	public static class TechMarkup {
		public static readonly DependencyProperty TextProperty = DependencyProperty.RegisterAttached(
			"Text", typeof(string), typeof(TechMarkup), new PropertyMetadata(null, OnTextChanged));

		public static string GetText(DependencyObject element) { return (string)element.GetValue(TextProperty); }
		public static void SetText(DependencyObject element, string value) { element.SetValue(TextProperty, value); }

		private static readonly Brush MarkBrush = new SolidColorBrush(Color.FromRgb(0xFF, 0xF1, 0xA8));

		private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
			// Set on any other element, the property is stored but nothing is shown.
			TextBlock block = d as TextBlock;
			if (block == null)
				return;
			block.Inlines.Clear();
			string text = (string)e.NewValue ?? string.Empty;
			bool marked = false;
			int start = 0;
			// Running to text.Length flushes the last stretch; for example, "ab", MarkStart, "cd",
			// MarkEnd, "e" gives the runs "ab", bold "cd" and "e".
			for (int i = 0; i <= text.Length; i++) {
				if (i < text.Length && text[i] != TechSearch.MarkStart && text[i] != TechSearch.MarkEnd)
					continue;
				if (i > start) {
					Run run = new Run(text.Substring(start, i - start));
					if (marked) {
						run.FontWeight = FontWeights.Bold;
						run.Background = MarkBrush;
					}
					block.Inlines.Add(run);
				}
				// Only a control character gets here before the end, so MarkEnd switches marking
				// off and MarkStart switches it on.
				if (i < text.Length)
					marked = text[i] == TechSearch.MarkStart;
				start = i + 1;
			}
		}
	}
}
