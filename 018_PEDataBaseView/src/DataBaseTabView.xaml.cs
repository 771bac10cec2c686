/*
 * A ribbon tab whose constructor only loads its XAML, which holds three database buttons.
 */
using PETheme.Controls;
using System.Windows;
using PEDataBaseModel;
using EldaRia;
using PECommon.Services;

namespace PEDataBaseView
{
    public partial class DataBaseTabView : RibbonTab
    {
        public DataBaseTabView()
        {
            InitializeComponent();
        }
    }
}
