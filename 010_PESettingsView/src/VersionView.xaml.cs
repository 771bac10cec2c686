/*
 * Shows the latest version's notes in a dialog bound to a new VersionViewModel; pressing Escape
 * closes it.
 */
using PETheme.Controls;
using System.Windows.Input;

namespace PESettingsView
{
	public partial class VersionView : DialogWindow
	{
		public VersionView()
		{
			InitializeComponent();
			DataContext = new VersionViewModel();
			PreviewKeyDown += (object sender, KeyEventArgs e) => { if (e.Key == Key.Escape) Close(); };
		}
	}
}
