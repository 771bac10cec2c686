/*
 * Drives the certificate-export panel: it keeps the estimating model, fills the act selector and
 * the resource-scope list, and turns each panel command into a check, an options dialog and an
 * export model that saves the file and can open it. Every command body runs inside
 * TryExecute.ThisCriticalCode, and each one shows an alert instead of exporting when Acting is
 * null or has no acts. All act lists follow the reverse of the order
 * ActingCalculator.GetOrderedActs returns. The constructor only creates empty collections, so both
 * lists stay empty until their Refresh methods are called.
 */
using PECore;
using PEExport;
using PEModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using PECommon.Services;
using PESettings;

namespace PEExportView
{
    public class ActingExportTabViewModel : ViewModelBase
    {
        private EstimatingModel _estimatingModel;
        public EstimatingModel EstimatingModel
        {
            get
            {
                return _estimatingModel;
            }
            set
            {
                SetProperty(ref _estimatingModel, value);
            }
        }
        /// <summary>
        /// Source for the act selector; its SelectedValue is matched on act Number against
        /// Acting.SelectedAct.
        /// </summary>
        public ObservableCollection<ActModel> ActsForExport { get; private set; }
        /// <summary>
        /// Clears before refilling, so repeated calls never duplicate entries; EstimatingModel
        /// itself must be non-null or the Acting check throws.
        /// </summary>
        public void RefreshActsForExport()
        {
            ActsForExport.Clear();

            if (EstimatingModel.Acting == null)
            {
                return;
            }

            // Reverse flips the calculator's order, so the act it returns last is shown first.
            foreach (ActModel act in ActingCalculator.GetOrderedActs(EstimatingModel.Acting).Reverse())
            {
                ActsForExport.Add(act);
            }
        }

        public ObservableCollection<ActingResourceExportOption> ResourceExportOptions { get; private set; }
        public void RefreshResourceExportOptions()
        {
            ResourceExportOptions.Clear();
            // This entry has a null Act and is added before the Acting check, so the list always
            // holds at least it; ExportResourceReport reads a null Act as all acts together.
            ResourceExportOptions.Add(new ActingResourceExportOption { Act = null, Title = "Всички актове — общо" });

            if (EstimatingModel.Acting == null)
            {
                return;
            }

            foreach (ActModel act in ActingCalculator.GetOrderedActs(EstimatingModel.Acting).Reverse())
            {
                ResourceExportOptions.Add(new ActingResourceExportOption { Act = act, Title = act.Title });
            }
        }

        public HomeCommand GroupExportCommand { get; set; }
        /// <summary>
        /// The parameter is optional: ExportActExecute falls back to Acting.SelectedAct when it is
        /// null.
        /// </summary>
        public HomeCommand<ActModel> ExportActCommand { get; set; }
        public HomeCommand ExportOverviewCommand { get; set; }
        public HomeCommand<ActingResourceExportOption> ExportWorkReportCommand { get; set; }
        public HomeCommand<ActingResourceExportOption> ExportMaterialsReportCommand { get; set; }
        public HomeCommand<ActingResourceExportOption> ExportMechanizationReportCommand { get; set; }
        public HomeCommand<ActingResourceExportOption> ExportOtherReportCommand { get; set; }
        public ActingExportTabViewModel(EstimatingModel estimatingModel)
        {
            EstimatingModel = estimatingModel;

            ActsForExport = new ObservableCollection<ActModel>();
            ResourceExportOptions = new ObservableCollection<ActingResourceExportOption>();

            GroupExportCommand = new HomeCommand(GroupExportExecute);
            ExportActCommand = new HomeCommand<ActModel>(ExportActExecute);
            ExportOverviewCommand = new HomeCommand(ExportOverviewExecute);
            // Each resource command fixes its ResourceType here and forwards only the command
            // parameter, so the four buttons share one export path.
            ExportWorkReportCommand = new HomeCommand<ActingResourceExportOption>(
                option => ExportResourceReport(ResourceType.Work, option));
            ExportMaterialsReportCommand = new HomeCommand<ActingResourceExportOption>(
                option => ExportResourceReport(ResourceType.Material, option));
            ExportMechanizationReportCommand = new HomeCommand<ActingResourceExportOption>(
                option => ExportResourceReport(ResourceType.Mechanization, option));
            ExportOtherReportCommand = new HomeCommand<ActingResourceExportOption>(
                option => ExportResourceReport(ResourceType.Other, option));
        }

        /// <summary>
        /// Pairs an act with its display title; Act null stands for the whole set of acts.
        /// </summary>
        public class ActingResourceExportOption
        {
            public ActModel Act { get; set; }
            public string Title { get; set; }
        }

        /// <summary>
        /// Shows the bulk dialog, then reads its option rows and hands the chosen acts, overview
        /// flag and resource types to BulkExportHelper in a single call.
        /// </summary>
        private void GroupExportExecute()
        {
            TryExecute.ThisCriticalCode("Експорт на актове", () =>
            {
                if (EstimatingModel.Acting == null || EstimatingModel.Acting.Acts.Count == 0)
                {
                    DialogService.Alert("Няма създадени актове за експорт.", "Групов експорт");
                    return;
                }

                ActingBulkExportView activingBulkExportView = new ActingBulkExportView(
                    ActingCalculator.GetOrderedActs(EstimatingModel.Acting).Reverse().ToList());
                activingBulkExportView.ShowDialog();

                if (activingBulkExportView.DialogResult == true)
                {
                    // Acts are sorted by Number ascending, whatever order the dialog listed them
                    // in.
                    ActModel[] selectedActs = activingBulkExportView.Data.ExportOptions
                        .Where(option => option.MustExport && option.Act != null)
                        .Select(option => option.Act)
                        .OrderBy(act => act.Number)
                        .ToArray();
                    // A row with neither an Act nor a ResourceType is the overview row.
                    bool exportOverview = activingBulkExportView.Data.ExportOptions
                        .Any(option => option.MustExport && option.Act == null && option.ResourceType == null);
                    ResourceType[] selectedResourceTypes = activingBulkExportView.Data.ExportOptions
                        .Where(option => option.MustExport && option.ResourceType != null)
                        .Select(option => option.ResourceType.Value)
                        .ToArray();

                    // Resource types alone never start an export: with only labour ticked and no
                    // act or overview, the method returns without a message.
                    if (selectedActs.Length == 0 && !exportOverview)
                    {
                        return;
                    }

                    BulkExportHelper.ExportActingModels(activingBulkExportView.Data.Path,
                        EstimatingModel, EstimatingModel.Acting, selectedActs, exportOverview,
                        selectedResourceTypes);

                    // Run is reached only after ExportActingModels returns, so the file exists
                    // before it is opened.
                    if (activingBulkExportView.Data.RunAfterExport)
                    {
                        BulkExportHelper.Run(activingBulkExportView.Data.Path);
                    }
                }
            });
        }
        /// <summary>
        /// Exports one act to Excel or letterhead PDF; the command parameter wins, and
        /// Acting.SelectedAct is used only when the parameter is null.
        /// </summary>
        private void ExportActExecute(ActModel actFromMenu)
        {
            TryExecute.ThisCriticalCode("Експорт на актове", () =>
            {
                ActModel act = actFromMenu;
                if (act == null && EstimatingModel.Acting != null)
                {
                    act = EstimatingModel.Acting.SelectedAct;
                }

                if (act == null)
                {
                    DialogService.Alert("Няма избран акт за експорт.", "Експорт на акт");
                    return;
                }

                // The PDF choice is shown and the scope radio buttons are disabled, since a single
                // act has no selection scope.
                ExportOptionsView exportOptionsView = new ExportOptionsView(
                    $"Акт № {act.Number}",
                    "Редовете на избрания акт с изпълнено преди, текущо и оставащо количество и стойността за периода. Изберете Excel или PDF (с фирмена бланка).",
                    ExportTargetType.Excel, showSelectionOptions: false, showPdfOption: true);
                exportOptionsView.ShowDialog();

                // A dialog closed with Escape or the cancel button leaves DialogResult unset,
                // which GetValueOrDefault treats as false.
                if (!exportOptionsView.DialogResult.GetValueOrDefault())
                {
                    return;
                }

                ExportOptionsViewModel exportOptions = exportOptionsView.Data;
                // Any format other than Pdf goes to the Excel branch.
                if (exportOptions.SelectedFormat == ExportFormat.Pdf)
                {
                    // The PDF model takes its data in the constructor, while the Excel model needs
                    // Build before Save; in both branches the using block disposes the model only
                    // after Save and Run.
                    using (ActPdfExportModel exportModel = new ActPdfExportModel(EstimatingModel, act))
                    {
                        exportModel.Save(exportOptions.Path);
                        if (exportOptions.RunAfterExport)
                        {
                            exportModel.Run(exportOptions.Path);
                        }
                    }
                }
                else
                {
                    using (ActExcelExportModel exportModel = new ActExcelExportModel())
                    {
                        exportModel.Build(EstimatingModel, act);
                    exportModel.Save(exportOptions.Path);
                    if (exportOptions.RunAfterExport)
                    {
                        exportModel.Run(exportOptions.Path);
                    }
                }
                }
            });
        }

        /// <summary>
        /// Builds the totals for one resource type, either for one act or across all acts, and
        /// refuses to open the dialog when the result is empty.
        /// </summary>
        private void ExportResourceReport(ResourceType resourceType, ActingResourceExportOption option)
        {
            TryExecute.ThisCriticalCode("Експорт на актове", () =>
            {
                if (EstimatingModel.Acting == null || EstimatingModel.Acting.Acts.Count == 0)
                {
                    DialogService.Alert("Няма създадени актове за справка.", "Експорт на ресурси");
                    return;
                }

                // A null option and an option with a null Act both lead to the all-acts overload.
                ActModel act = option?.Act;
                ObservableCollection<ResourceReportModel> resourceReportCollection = act != null
                    ? ActingResourceReportCalculator.BuildReport(EstimatingModel, act, resourceType)
                    : ActingResourceReportCalculator.BuildReport(EstimatingModel, EstimatingModel.Acting, resourceType);
                // Checked before the dialog, so the user is not asked for a path when there is
                // nothing to write.
                if (resourceReportCollection.Count == 0)
                {
                    DialogService.Alert("Няма актувани ресурси от този тип.", "Експорт на ресурси");
                    return;
                }

                // The title names the act number or all acts, so the suggested file name from the
                // dialog matches the scope.
                ExportOptionsView exportOptionsView = new ExportOptionsView(
                    act != null ? $"{GetResourceReportTitle(resourceType)} — акт № {act.Number}" : $"{GetResourceReportTitle(resourceType)} — всички актове",
                    "Този експорт съдържа обобщените ресурси по актуваните количества.",
                    ExportTargetType.Excel, showSelectionOptions: false);
                exportOptionsView.ShowDialog();

                if (exportOptionsView.DialogResult == true)
                {
                    using (ResourceReportExcelExport exportModel = new ResourceReportExcelExport())
                    {
                        // ResourceType and CustomResourceModel are set before the builder runs, so
                        // it fills a model that already knows what it exports.
                        exportModel.ResourceType = resourceType;
                        exportModel.CustomResourceModel = EstimatingModel.CustomResourcesModel;

                        // The builder writes the report rows into exportModel; Save must follow
                        // Build or the file would be empty of rows.
                        ResourceReportBuilder resourceReportBuilder = new ResourceReportBuilder(
                            EstimatingModel, resourceReportCollection, exportModel);
                        resourceReportBuilder.Build();

                        exportModel.Save(exportOptionsView.Data.Path);
                        if (exportOptionsView.Data.RunAfterExport)
                        {
                            exportModel.Run(exportOptionsView.Data.Path);
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Maps a resource type to the label used in dialog titles; any other type gets the generic
        /// label.
        /// </summary>
        private static string GetResourceReportTitle(ResourceType resourceType)
        {
            switch (resourceType)
            {
                case ResourceType.Work: return "Труд";
                case ResourceType.Material: return "Материали";
                case ResourceType.Mechanization: return "Механизация";
                case ResourceType.Other: return "Услуги";
                default: return "Ресурси";
            }
        }
        /// <summary>
        /// Exports the whole estimate with a column per act to Excel; Build must run before Save.
        /// </summary>
        private void ExportOverviewExecute()
        {
            TryExecute.ThisCriticalCode("Експорт на актове", () =>
            {
                if (EstimatingModel.Acting == null || EstimatingModel.Acting.Acts.Count == 0)
                {
                    DialogService.Alert("Няма създадени актове за обобщение.", "Експорт на обобщение");
                    return;
                }

                ExportOptionsView exportOptionsView = new ExportOptionsView(
                    "Обобщение по актове",
                    "Този експорт съдържа цялата сметка с колона за всеки акт, общо актуваното и оставащото по договор.",
                    ExportTargetType.Excel, showSelectionOptions: false);
                exportOptionsView.ShowDialog();

                if (exportOptionsView.DialogResult == true)
                {
                    using (ActingOverviewExcelExportModel exportModel = new ActingOverviewExcelExportModel())
                    {
                        exportModel.Build(EstimatingModel, EstimatingModel.Acting);
                        exportModel.Save(exportOptionsView.Data.Path);
                        if (exportOptionsView.Data.RunAfterExport)
                        {
                            exportModel.Run(exportOptionsView.Data.Path);
                        }
                    }
                }
            });
        }
    }
}
