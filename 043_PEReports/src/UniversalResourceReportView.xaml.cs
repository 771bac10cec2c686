/*
 * Hosts the resource report dialog. The constructor makes a UniversalResourceReportViewModel the
 * DataContext, and that view model loads the report at once. Run shows the dialog without blocking
 * the caller. Escape closes the window. Closing sends null to
 * ResourceHelper.SelectResourceInEstimating in place of the resource the view model selected in
 * the estimate while the dialog was open.
 */
using System;
using System.Collections.Generic;
using PEModel;
using PETheme.Controls;
using PECommon.Helpers;
using System.Windows.Input;
using PEDimesionService;
using PECore;

namespace PEReports
{
    public partial class UniversalResourceReportView : DialogWindow
    {
        public EstimatingModel EstimatingModel { get; set; }
        private UniversalResourceReportViewModel ViewModel
        {
            get => (UniversalResourceReportViewModel)DataContext;
            set => DataContext = value;
        }
        
        /// <summary>
        /// Throws ArgumentNullException from the view model when estimatingModel is null. When
        /// quantitiesFactory is given, it replaces each row's own quantity in the report.
        /// </summary>
        public UniversalResourceReportView(EstimatingModel estimatingModel, ResourceType resourceType, DimensionService dimensionService, string header = null, Func<Dictionary<string, double>> quantitiesFactory = null)
        {
            InitializeComponent();
            PreviewKeyDown += HandleEsc;
            Closed += HandleClosed;
            ViewModel = new UniversalResourceReportViewModel(estimatingModel, resourceType, dimensionService, header, quantitiesFactory);
            EstimatingModel = estimatingModel;
        }

        public static void Run(EstimatingModel estimatingModel, ResourceType resourceType, DimensionService dimensionService, string header = null, Func<Dictionary<string, double>> quantitiesFactory = null)
        {
            var dialog = new UniversalResourceReportView(estimatingModel, resourceType, dimensionService, header, quantitiesFactory);
            dialog.Show();
        }

        private void HandleEsc(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
                Close();
        }

        private void HandleClosed(object sender, WindowClosedEventArgs e)
        {
            ResourceHelper.SelectResourceInEstimating(EstimatingModel, null);
        }
    }
}
