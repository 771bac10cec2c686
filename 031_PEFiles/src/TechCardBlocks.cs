/*
 * Turns a parsed technology card into the elements the card drawer lists one under the other: a
 * heading with the card's code, name and a link to its section, then each chapter's title and its
 * blocks. Paragraphs, subheadings and list items become text, tables become grids whose cells keep
 * their spans, and images are decoded from the bytes stored in the card.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using PECommon.Helpers.TechCards;

namespace PEFiles {
	public static class TechCardBlocks {
		public static List<object> Build(TechCardDocument document, string title, ICommand openSection) {
			TechCardInfo card = document.Card;
			List<object> blocks = new List<object>();
			blocks.Add(Text(card.Code, 12, FontWeights.SemiBold, 0));
			blocks.Add(Text(title, 20, FontWeights.SemiBold, 0));
			// Връзката отваря раздела в каталога.
			blocks.Add(new Button { Content = "Вижте всички карти от раздел " + card.Section.Code + " " + TechSearch.Capitalize(card.Section.Name),
				Command = openSection, HorizontalAlignment = HorizontalAlignment.Left, Margin = new Thickness(0, 4, 0, 8) });
			if (!string.IsNullOrEmpty(document.Source))
				blocks.Add(Text("Източник: " + document.Source, 11, FontWeights.Normal, 0));
			foreach (TechChapter chapter in document.Chapters) {
				if (!string.IsNullOrWhiteSpace(chapter.Title))
					blocks.Add(Text((string.IsNullOrEmpty(chapter.Number) ? string.Empty : chapter.Number + ". ") + TechSearch.Capitalize(chapter.Title.Trim()), 16, FontWeights.SemiBold, 0));
				foreach (TechBlock block in chapter.Blocks) {
					switch (block.Kind) {
						case TechBlockKind.Subheading:
							blocks.Add(Text(block.Text, 13, FontWeights.SemiBold, 0));
							break;
						case TechBlockKind.ListItem:
							blocks.Add(Text("• " + block.Text, 13, FontWeights.Normal, 12 * (Math.Max(0, block.Level) + 1)));
							break;
						case TechBlockKind.Table:
							blocks.Add(Table(block));
							break;
						case TechBlockKind.Image:
							blocks.Add(Picture(block.Image));
							break;
						default:
							blocks.Add(Text(block.Text, 13, FontWeights.Normal, 0));
							break;
					}
				}
			}
			return blocks;
		}

		private static TextBlock Text(string text, double size, FontWeight weight, double indent) {
			return new TextBlock { Text = (text ?? string.Empty).Trim(), FontSize = size, FontWeight = weight, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(indent, 4, 0, 4) };
		}

		// Клетките се нареждат по колони според обхвата си; слетите клетки остават празни.
		private static Grid Table(TechBlock block) {
			Grid grid = new Grid { Margin = new Thickness(0, 6, 0, 6) };
			int columns = block.Rows.Count == 0 ? 0 : block.Rows.Max(delegate (TechTableRow r) { return r.Cells.Sum(delegate (TechTableCell c) { return c.Span; }); });
			for (int i = 0; i < columns; i++)
				grid.ColumnDefinitions.Add(new ColumnDefinition());
			for (int row = 0; row < block.Rows.Count; row++) {
				TechTableRow tableRow = block.Rows[row];
				grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
				int column = 0;
				foreach (TechTableCell cell in tableRow.Cells) {
					StackPanel content = new StackPanel();
					if (!cell.IsMerged) {
						content.Children.Add(new TextBlock { Text = (cell.Text ?? string.Empty).Trim(), TextWrapping = TextWrapping.Wrap,
							FontWeight = tableRow.IsHeader ? FontWeights.SemiBold : FontWeights.Normal });
						foreach (TechImage image in cell.Images)
							content.Children.Add(Picture(image));
					}
					Border border = new Border { BorderBrush = Brushes.Gray, BorderThickness = new Thickness(0.5), Padding = new Thickness(4), Child = content };
					Grid.SetRow(border, row);
					Grid.SetColumn(border, column);
					Grid.SetColumnSpan(border, cell.Span);
					grid.Children.Add(border);
					column += cell.Span;
				}
			}
			return grid;
		}

		private static FrameworkElement Picture(TechImage image) {
			try {
				BitmapImage bitmap = new BitmapImage();
				using (MemoryStream stream = new MemoryStream(image.Data)) {
					bitmap.BeginInit();
					bitmap.CacheOption = BitmapCacheOption.OnLoad;
					bitmap.StreamSource = stream;
					bitmap.EndInit();
				}
				bitmap.Freeze();
				return new Image { Source = bitmap, Stretch = Stretch.Uniform, MaxWidth = bitmap.PixelWidth, HorizontalAlignment = HorizontalAlignment.Left, Margin = new Thickness(0, 4, 0, 4) };
			}
			catch (NotSupportedException) {
				// Вид изображение, който WPF не чете (напр. EMF) - картата се показва без него.
				return Text("(изображение " + image.ContentType + ")", 11, FontWeights.Normal, 0);
			}
		}
	}
}
