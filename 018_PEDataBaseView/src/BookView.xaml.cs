/*
 * Hosts the price-database dialog. The constructor builds a BookViewModel over the estimate, the
 * database group and the dimension service, hands it the tree grid, and makes Escape close the
 * window. The view model does the work, and this code-behind only adds key handling and
 * window-level adjustments.
 */
using System;
using EldaRia;

using PEDataBaseModel;
using PEDimesionService;
using PEModel;
using PETheme.Controls;
using System.Windows.Input;
using System.Windows.Controls.Primitives;
using PECore.Helpers;
using PECore;
using PECommon.Controls;

namespace PEDataBaseView
{
    public partial class BookView : DialogWindow
    {
        public BookViewModel ViewModel
        {
            get { return (BookViewModel)DataContext; }
            set { DataContext = value; }
        }

        public BookView(EstimatingModel estimatingModel, GroupModel groupDataBaseModel, DimensionService dimensionService)
        {
            InitializeComponent();
            InitializaViewModel(estimatingModel, groupDataBaseModel, dimensionService);
            PrepareWindowIfDataBaseIsTNS(groupDataBaseModel);
            // PreviewKeyDown is the tunnelling event, so Escape closes the dialog even when a
            // child control such as the search box has focus and would handle the key itself.
            PreviewKeyDown += (sender, e) =>
            {
                if (e.Key == Key.Escape)
                {
                    Close();
                }
            };
        }

        void InitializaViewModel(EstimatingModel estimatingModel, GroupModel groupDataBaseModel, DimensionService dimensionService)
        {
            // The view model receives DBListView, which exists only after InitializeComponent, so
            // the constructor must keep that call first.
            ViewModel = new BookViewModel(estimatingModel, groupDataBaseModel, dimensionService, DBListView);

            Closed += (e, g) =>
            {
                GC.Collect();
                GC.Collect();
                GC.WaitForPendingFinalizers();
            };
        }

        /// <summary>
        /// For a group whose code matches one of the two given spellings, this hides the browse
        /// option and switches to search mode. A null group, or one missing its code or name, is
        /// left untouched.
        /// </summary>
        void PrepareWindowIfDataBaseIsTNS(GroupModel GroupDataBaseModel)
        {
            if (GroupDataBaseModel == null) return;

            if (string.IsNullOrEmpty(GroupDataBaseModel.Code) || string.IsNullOrEmpty(GroupDataBaseModel.Name)) return;

            if (ParsingHelper.IsSomeOfThisStrings(GroupDataBaseModel.Code, "ТНС", "TNS"))
            {
                BrowseDataBaseRadioButton.Visibility = System.Windows.Visibility.Collapsed;
                ViewModel.IsIndexOpen = true;
                
                UpdateLayout();
            }
        }

        /// <summary>
        /// A TextBox Text binding normally writes back only when focus is lost. Pushing it on Enter
        /// sets SearchCriteria at once, and that setter re-runs the search.
        /// </summary>
        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                System.Windows.Controls.TextBox tBox = (System.Windows.Controls.TextBox)sender;
                System.Windows.DependencyProperty prop = System.Windows.Controls.TextBox.TextProperty;

                System.Windows.Data.BindingExpression binding = System.Windows.Data.BindingOperations.GetBindingExpression(tBox, prop);
                if (binding != null) { binding.UpdateSource(); }
            }
        }
    }
}
