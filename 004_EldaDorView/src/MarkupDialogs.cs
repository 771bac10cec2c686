/*
 * Holds the code behind for the page-rename and rebar-text dialogs, plus the data types that rebar
 * editing uses. MarkupTextDialog re-parses the rebar notation on every edit and shows the total
 * bar count, length and weight. When the notation does not parse, it warns that the text will be
 * kept as plain text. RebarPositionItem is a row model that converts to a shape and to a rebar
 * item for validation and display. Because its properties raise no change events, RaiseDisplay
 * must be called after edits to refresh the computed texts.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using EldaDor;

namespace EldaDorView
{
    public partial class PageNameDialog : PETheme.Controls.DialogWindow
    {
        public PageNameDialog(string currentName)
        {
            InitializeComponent();
            NameBox.Text = currentName ?? string.Empty;
            // Focusing and selecting on Loaded lets typing replace the current name at once.
            Loaded += (s, e) => { NameBox.Focus(); NameBox.SelectAll(); };
        }

        public string PageName
        {
            // The name is trimmed on read. An empty result is returned as-is and not rejected
            // here.
            get { return (NameBox.Text ?? string.Empty).Trim(); }
        }

        private void ApplyButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }

    public partial class MarkupTextDialog : PETheme.Controls.DialogWindow
    {
        public MarkupTextDialog(string current)
        {
            InitializeComponent();
            InputBox.Text = current ?? string.Empty;
            // Runs once explicitly so an existing notation shows its totals immediately.
            UpdatePreview();
            Loaded += (s, e) => { InputBox.Focus(); InputBox.SelectAll(); };
        }

        /// <summary>Текстът, който ще се разпарсне като запис на армировка.</summary>
        public string MarkupText
        {
            get { return (InputBox.Text ?? string.Empty).Trim(); }
        }

        private void UpdatePreview()
        {
            // Guards against the text-changed handler running before the preview element exists.
            if (PreviewText == null)
                return;

            if (string.IsNullOrWhiteSpace(InputBox.Text))
            {
                PreviewText.Text = string.Empty;
                return;
            }

            List<RebarItem> parsed;
            if (!RebarNotation.TryParse(InputBox.Text, out parsed))
            {
                // An unparsed notation is only a warning in the danger brush. Saving stays
                // possible.
                PreviewText.Text = "Записът не е разпознат - ще се запази само като текст.";
                PreviewText.Foreground = (System.Windows.Media.Brush)FindResource("PE.Brush.Danger");
                return;
            }

            // Clears the danger colour a previous failure may have set, so the style's foreground
            // applies again.
            PreviewText.ClearValue(TextBlock.ForegroundProperty);
            // Totals are summed over all parsed items. Example: two items with 10 and 5 bars give
            // "15 пръта", with lengths and weights to two decimals.
            PreviewText.Text = string.Format(CultureInfo.CurrentCulture, "{0} пръта · {1:N2} m · {2:N2} kg",
                parsed.Sum(x => x.TotalCount), parsed.Sum(x => x.TotalLength), parsed.Sum(x => x.Weight));
        }

        private void InputBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            UpdatePreview();
        }

        private void ApplyButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }

    /// <summary>Резултат от диалога за армировка.</summary>
    public sealed class RebarEditResult
    {
        public string Text { get; set; }
        public List<RebarShapeModel> Shapes { get; set; }
    }

    /// <summary>Ред от позициите на армировката.</summary>
    public sealed class RebarPositionItem : System.ComponentModel.INotifyPropertyChanged
    {
        public RebarPositionItem()
        {
            // Multiplier starts at 1 so a new row is not invalid by default. Count, diameter and
            // length still start at zero.
            Multiplier = 1;
        }

        public int Multiplier { get; set; }
        public int Count { get; set; }
        public string Mark { get; set; }
        public double Diameter { get; set; }
        public RebarShapeKind Kind { get; set; }
        public double A { get; set; }
        public double B { get; set; }
        public double C { get; set; }
        public double BarLength { get; set; }

        /// <summary>
        /// Only the shape fields are copied. Count, diameter and length go to the item built by
        /// ToItem.
        /// </summary>
        public RebarShapeModel ToShape(int position)
        {
            return new RebarShapeModel { Position = position, Kind = Kind, A = A, B = B, C = C };
        }

        public RebarItem ToItem()
        {
            return new RebarItem { Multiplier = Multiplier, Count = Count, Mark = Mark, Diameter = Diameter, BarLength = BarLength };
        }

        public bool IsValid
        {
            get
            {
                // Every count and size must be positive and the shape must pass its own check.
                // Position 0 is used only to build a shape for that check.
                return Multiplier > 0 && Count > 0 && Diameter > 0 && BarLength > 0 && ToShape(0).IsValid;
            }
        }

        public string Notation
        {
            get
            {
                if (!IsValid)
                    return "Непълна позиция";
                // Formats this row alone as notation, the same format that MarkupTextDialog
                // parses.
                return RebarNotation.Format(new[] { ToItem() });
            }
        }

        public string Summary
        {
            get
            {
                if (!IsValid)
                    return QuantitiesText.Describe(Kind);
                var item = ToItem();
                return string.Format(CultureInfo.CurrentCulture, "{0} · {1:N2} m · {2:N2} kg",
                    QuantitiesText.Describe(Kind), item.TotalLength, item.Weight);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Notation and Summary are computed, so bound views refresh only when this is called after
        /// a property change.
        /// </summary>
        public void RaiseDisplay()
        {
            var handler = PropertyChanged;
            if (handler == null)
                return;
            handler(this, new PropertyChangedEventArgs("Notation"));
            handler(this, new PropertyChangedEventArgs("Summary"));
        }
    }
}
