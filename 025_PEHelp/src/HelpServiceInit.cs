/*
 * Builds a fresh string-keyed dictionary on every call to Init. Each entry maps a screen element
 * or menu entry name to a PageDeclarationViewModel, which holds a relative .xaml path and a
 * parameterless factory for the matching help page. Init creates the empty dictionary and passes
 * it in turn to one private filler per area of the interface; each filler only calls Add on it, so
 * that dictionary is the only state the sections share. Dictionary.Add throws ArgumentException on
 * a key that is already present, so every key must be unique across all fillers, and one clash
 * aborts Init before anything is returned. Some commands share one PageDeclarationViewModel object
 * under two keys, while others get separate objects that name the same page. No page is built
 * here, because each `() => new ...Page()` lambda runs only when something invokes it.
 */
using PECore;
using PEHelp.Pages;
using PEHelp.Pages.ActingTab;
using PEHelp.Pages.AdditionalValuesTab;
using PEHelp.Pages.DataBaseTab;
using PEHelp.Pages.DataBaseTab.DataBase;
using PEHelp.Pages.DataBaseTab.ResourceDataBase;
using PEHelp.Pages.EstimatingTab;
using PEHelp.Pages.EstimatingTab.AdditionalValues;
using PEHelp.Pages.EstimatingTab.Calculations;
using PEHelp.Pages.EstimatingTab.ParametersAndSettings;
using PEHelp.Pages.ExportTab;
using PEHelp.Pages.ExportTab.ExcelExports;
using PEHelp.Pages.Home;
using PEHelp.Pages.Home.MainScreen;
using PEHelp.Pages.Home.StartScreen;
using PEHelp.Pages.QuantitiesTab;
using PEHelp.Pages.ResourceTab;
using PEHelp.Pages.ResourceTab.Clipboard;
using PEHelp.Pages.ResourceTab.Editing;
using PEHelp.Pages.ResourceTab.Reports;
using PEHelp.Pages.RowTab;
using PEHelp.Pages.RowTab.Clipboard;
using PEHelp.Pages.RowTab.Editing;
using PEHelp.Pages.RowTab.Generators;
using PEHelp.Pages.SchedulingTab;
using PEHelp.Pages.ScriptsTab;
using PEHelp.Pages.ViewTab;
using PEHelp.Pages.ViewTab.AnalysisPanel;
using PEHelp.Pages.ViewTab.MainTable;
using System.Collections.Generic;

namespace PEHelp
{
    /// <summary>
    /// Has no fields and keeps nothing between calls, so every Init call rebuilds the whole table
    /// from scratch. A caller that wants a single shared table has to hold on to the returned
    /// dictionary itself.
    /// </summary>
    public static class HelpServiceInit
    {
        /// <summary>
        /// Returns the filled map. The dictionary uses the default string comparer, which is
        /// ordinal and case-sensitive, so a lookup succeeds only with a key written exactly as it
        /// is added here: "CopyButton" is found, "copyButton" is not.
        /// </summary>
        public static Dictionary<string, PageDeclarationViewModel> Init()
        {
            // A new instance on each call, with no comparer or capacity given. Nothing else refers
            // to it until Init returns it, and the fillers below only ever add to it, never read
            // or remove.
            Dictionary<string, PageDeclarationViewModel> helpBase = new Dictionary<string, PageDeclarationViewModel>();

            //StarSscreen
            InitStartScreen(helpBase);

            //HomeScrrenn
            InitHomeScreen(helpBase);

            //Row tab
            InitRowTab(helpBase);

            //Resource tab
            InitResourceTab(helpBase);

            //Estimating tab
            InitEstimatingTab(helpBase);

            //Exports tab
            InitExportsTab(helpBase);

            //Data base tab
            InitDataBaseTab(helpBase);

            //View tab
            InitViewTab(helpBase);

            //Aditional valulas tab
            InitAdditionalValuesTab(helpBase);

            //Acting tabs
            InitActingTabs(helpBase);

            //Scheduling tabs
            InitSchedulingTabs(helpBase);

            //Quantities tab
            InitQuantitiesTab(helpBase);

            //Scripts tab
            InitScriptsTab(helpBase);



            // Runs last, after all the per-tab fillers. Its pages live in folders that earlier
            // sections also use, so a key added there must not repeat any earlier key, or Add
            // throws at this point and Init returns nothing.
            InitVersionSevenAdditions(helpBase);
            // The caller owns the returned dictionary. Changes made to it affect only this
            // instance and never the result of a later Init call.
            return helpBase;
        }

        /// <summary>
        /// Adds the four start-screen entries, each with its own page in Pages/Home/StartScreen.
        /// Key names and page names are independent: "FailsOrganizationHelpMenuItem" opens
        /// FileOrganizationHelpPage, and only the key takes part in lookups.
        /// </summary>
        private static void InitStartScreen(Dictionary<string, PageDeclarationViewModel> helpBase)
        {
            // Nothing here checks that the path string and the factory name the same page. When a
            // page is renamed, the .xaml path and the type in the lambda have to be changed
            // together, or the two will point at different pages.
            helpBase.Add("StartScreenHelpMenuItem", 
                new PageDeclarationViewModel("../Pages/Home/StartScreen/StartSceeenHelpPage.xaml", () => new StartSceeenHelpPage()));
            helpBase.Add("EstimatingInformationHelpMenuItem", 
                new PageDeclarationViewModel("../Pages/Home/StartScreen/EstimatingInformationHelpPage.xaml", () => new EstimatingInformationHelpPage()));
            helpBase.Add("NotesHelpMenuItem", 
                new PageDeclarationViewModel("../Pages/Home/StartScreen/NotesHelpPage.xaml", () => new NotesHelpPage()));
            helpBase.Add("FailsOrganizationHelpMenuItem", 
                new PageDeclarationViewModel("../Pages/Home/StartScreen/FileOrganizationHelpPage.xaml", () => new FileOrganizationHelpPage()));
        }

        /// <summary>
        /// Adds the main-window entries for the title bar, ribbon, work area, analysis panel and
        /// status bar. Each key gets its own PageDeclarationViewModel, and none of the keys shares
        /// a page.
        /// </summary>
        private static void InitHomeScreen(Dictionary<string, PageDeclarationViewModel> helpBase)
        {
            helpBase.Add("TitleBarHelpMenuItem", 
                new PageDeclarationViewModel("../Pages/Home/MainScreen/TitleBarHelpPage.xaml", () => new TitleBarHelpPage()));

            helpBase.Add("RibbonHelpMenuItem", 
                new PageDeclarationViewModel("../Pages/Home/MainScreen/RibbonHelpPage.xaml", () => new RibbonHelpPage()));

            helpBase.Add("MainWorkAreaHelpMenuItem", 
                new PageDeclarationViewModel("../Pages/Home/MainScreen/WorkAreaHelpPage.xaml", () => new WorkAreaHelpPage()));

            // The type is written in full because PEHelp.Pages.ViewTab and
            // PEHelp.Pages.ViewTab.AnalysisPanel, both imported above, also contain a type named
            // AnalysisPanelHelpPage. An unqualified name would be ambiguous and would not compile.
            helpBase.Add("AnalysisPanelHelpMenuItem", 
                new PageDeclarationViewModel("../Pages/Home/MainScreen/AnalysisPanelHelpPage.xaml", () => new PEHelp.Pages.Home.MainScreen.AnalysisPanelHelpPage()));

            helpBase.Add("StatusbarHelpMenuItem", 
                new PageDeclarationViewModel("../Pages/Home/MainScreen/StatusBarHelpPage.xaml", () => new StatusBarHelpPage()));
        }

        /// <summary>
        /// Fills the Row tab in three groups: Clipboard, Editing and Generators. Each group has an
        /// overview page first, then its commands. Where a ribbon button and a menu item run the
        /// same command, one PageDeclarationViewModel is stored under both keys, so both lookups
        /// return the same object and any state it holds is seen through either key. For example,
        /// "CopyButton" and "CopyMenuItem" both yield copyComm.
        /// </summary>
        private static void InitRowTab(Dictionary<string, PageDeclarationViewModel> helpBase)
        {
            // This is the overview page for the clipboard group. Its .xaml sits one folder above
            // the individual command pages in RowTab/Clipboard.
            helpBase.Add("ClipboardHelpMenuItem", 
                new PageDeclarationViewModel("../Pages/RowTab/ClipboardHelpPage.xaml", () => new ClipboardHelpPage()));

            // Stored under the button key and the menu-item key, so both lookups return this one
            // instance and a reference comparison between the two results is true.
            var pasteComm = new PageDeclarationViewModel("../Pages/RowTab/Clipboard/PasteHelpPage.xaml", () => new PasteHelpPage());
            helpBase.Add("UniversalPasteButton", pasteComm);
            helpBase.Add("UniversalPasteMenuItem", pasteComm);

            // The analysis and Excel variants of paste and copy that follow each get their own
            // object. They have only a menu-item key and open a page separate from plain paste or
            // copy.
            helpBase.Add("PasteAnalysisMenuItem", 
                new PageDeclarationViewModel("../Pages/RowTab/Clipboard/PasteAnalysisHelpPage.xaml", () => new PasteAnalysisHelpPage()));

            helpBase.Add("PasteFromExcelMenuItem", 
                new PageDeclarationViewModel("../Pages/RowTab/Clipboard/PasteFromExcelHelpPage.xaml", () => new PasteFromExcelHelpPage()));

            var copyComm = new PageDeclarationViewModel("../Pages/RowTab/Clipboard/CopyHelpPage.xaml", () => new CopyHelpPage());
            helpBase.Add("CopyButton", copyComm);
            helpBase.Add("CopyMenuItem", copyComm);

            helpBase.Add("CopyAnalysisMenuItem", 
                new PageDeclarationViewModel("../Pages/RowTab/Clipboard/CopyAnalysisHelpPage.xaml", () => new CopyAnalysisHelpPage()));

            helpBase.Add("CopySelectedRowsToExeclMenuItem", 
                new PageDeclarationViewModel("../Pages/RowTab/Clipboard/CopySelectedRowsToExcelHelpPage.xaml", () => new CopySelectedRowsToExcelHelpPage()));

            helpBase.Add("CopyTableToExeclMenuItem", 
                new PageDeclarationViewModel("../Pages/RowTab/Clipboard/CopyTableToExcelHelpPage.xaml", () => new CopyTableToExcelHelpPage()));

            helpBase.Add("CopySelectedAnalysisMenuItem", 
                new PageDeclarationViewModel("../Pages/RowTab/Clipboard/CopySelectedAnalysisToExcelHelpPage.xaml", () => new CopySelectedAnalysisToExcelHelpPage()));

            helpBase.Add("CopyAllAnalysisMenuItem", 
                new PageDeclarationViewModel("../Pages/RowTab/Clipboard/CopyAllAnalysisToExcelHelpPage.xaml", () => new CopyAllAnalysisToExcelHelpPage()));

            // Same pairing as paste and copy: the cut button and the cut menu item resolve to one
            // shared object.
            var cut = new PageDeclarationViewModel("../Pages/RowTab/Clipboard/CutHelpPage.xaml", () => new CutHelpPage());
            helpBase.Add("CutButton", cut);
            helpBase.Add("CutMenuItem", cut);

            // This is the overview page for the editing group. The add, delete, case and search
            // commands follow it.
            helpBase.Add("EditingHelpMenuItem", 
                new PageDeclarationViewModel("../Pages/RowTab/EditingHelpPage.xaml", () => new EditingHelpPage()));

            // The add-clone button and menu item share this object. The top-clone entry on the
            // next line is a separate command with its own page, and the add-row pair below
            // follows the same pattern.
            var addClone = new PageDeclarationViewModel("../Pages/RowTab/Editing/AddCloneHelpPage.xaml", () => new AddCloneHelpPage());
            helpBase.Add("AddCloneButton", addClone);
            helpBase.Add("AddCloneMenuItem", addClone);

            helpBase.Add("AddTopCloneMenuItem", 
                new PageDeclarationViewModel("../Pages/RowTab/Editing/AddTopCloneHelpPage.xaml", () => new AddTopCloneHelpPage()));

            var addRow = new PageDeclarationViewModel("../Pages/RowTab/Editing/AddRowHelpPage.xaml", () => new AddRowHelpPage());
            helpBase.Add("AddRowButton", addRow);
            helpBase.Add("AddRowMenuItem", addRow);

            helpBase.Add("AddTopRowMenuItem", 
                new PageDeclarationViewModel("../Pages/RowTab/Editing/AddTopRowHelpPage.xaml", () => new AddTopRowHelpPage()));

            // The delete command has only a button key. Deleting an analysis is a separate key
            // with its own page.
            helpBase.Add("DeleteButton", 
                new PageDeclarationViewModel("../Pages/RowTab/Editing/RemoveHelpPage.xaml", () => new RemoveHelpPage()));

            helpBase.Add("DeleteAnalysisButton", 
                new PageDeclarationViewModel("../Pages/RowTab/Editing/RemoveAnalysisHelpPage.xaml", () => new RemoveAnalysisHelpPage()));

            // The case button shares its page only with the selected-row menu item. The all-rows
            // and all-resources menu items that follow each open a different page.
            var changeCaseForRow = new PageDeclarationViewModel("../Pages/RowTab/Editing/ChangeCaseForRowHelpPage.xaml", () => new ChangeCaseForRowHelpPage());
            helpBase.Add("ChangeCaseButton", changeCaseForRow);
            helpBase.Add("ChangeCaseForSelectedRowMunuItem", changeCaseForRow);

            helpBase.Add("ChangeCaseForAllRowsMunuItem", 
                new PageDeclarationViewModel("../Pages/RowTab/Editing/ChangeCaseForAllRowsHelpPage.xaml", () => new ChangeCaseForAllRowsHelpPage()));

            helpBase.Add("ChangeCaseForAllResourcesMunuItem", 
                new PageDeclarationViewModel("../Pages/RowTab/Editing/ChangeCaseForResourcesHelpPage.xaml", () => new ChangeCaseForResourcesHelpPage()));

            // Search has both a button and a menu-item key sharing one object. Replace, on the
            // next entry, has only a menu-item key.
            var search = new PageDeclarationViewModel("../Pages/RowTab/Editing/SearchHelpPage.xaml", () => new SearchHelpPage());
            helpBase.Add("SearchButton", search);
            helpBase.Add("SearchRowMunuItem", search);

            helpBase.Add("ReplaceMunuItem", 
                new PageDeclarationViewModel("../Pages/RowTab/Editing/ReplaceHelpPage.xaml", () => new ReplaceHelpPage()));

            // This is the overview page for the generators group. Of the generator commands below,
            // only multiply has both a button key and a menu-item key that share one object; the
            // rest have a button key only.
            helpBase.Add("GeneratorsHelpMenuItem", 
                new PageDeclarationViewModel("../Pages/RowTab/GeneratorsHelpPage.xaml", () => new GeneratorsHelpPage()));

            helpBase.Add("CalibrateGeneratorButton", 
                new PageDeclarationViewModel("../Pages/RowTab/Generators/CalibrateHelpPage.xaml", () => new CalibrateHelpPage()));

            var multiply = new PageDeclarationViewModel("../Pages/RowTab/Generators/MultiplyHelpPage.xaml", () => new MultiplyHelpPage());
            helpBase.Add("MultiplyGeneratorButton", multiply);
            helpBase.Add("MultiplyGeneratorMunuItem", multiply);

            helpBase.Add("ConvertByDimensionGeneratorButton", 
                new PageDeclarationViewModel("../Pages/RowTab/Generators/DimensionHelpPage.xaml", () => new DimensionHelpPage()));

            helpBase.Add("DelivaryGeneratorButton", 
                new PageDeclarationViewModel("../Pages/RowTab/Generators/DelivaryHelpPage.xaml", () => new DelivaryHelpPage()));

            helpBase.Add("ProportionGeneratorButton", 
                new PageDeclarationViewModel("../Pages/RowTab/Generators/ProportionHelpPage.xaml", () => new ProportionHelpPage()));
        }

        /// <summary>
        /// Adds the Resource tab in three groups: clipboard, editing and reports. Each group has an
        /// overview page, then one page per command. No command here has both a button key and a
        /// menu-item key, so every key gets its own object. The pages come from the ResourceTab
        /// namespaces and stay apart from the Row tab pages with similar roles, such as
        /// CutResourceHelpPage versus CutHelpPage.
        /// </summary>
        private static void InitResourceTab(Dictionary<string, PageDeclarationViewModel> helpBase)
        {
            helpBase.Add("ResourceClipboardButton", 
                new PageDeclarationViewModel("../Pages/ResourceTab/ResourceClipboardHelpPage.xaml", () => new ResourceClipboardHelpPage()));

            helpBase.Add("PasteResourceButton", 
                new PageDeclarationViewModel("../Pages/ResourceTab/Clipboard/PasteResourceHelpPage.xaml", () => new PasteResourceHelpPage()));

            helpBase.Add("CopyResourceButton", 
                new PageDeclarationViewModel("../Pages/ResourceTab/Clipboard/CopyResourceHelpPage.xaml", () => new CopyResourceHelpPage()));

            helpBase.Add("CutResourceButton", 
                new PageDeclarationViewModel("../Pages/ResourceTab/Clipboard/CutResourceHelpPage.xaml", () => new CutResourceHelpPage()));

            helpBase.Add("ResourceEditingButton", 
                new PageDeclarationViewModel("../Pages/ResourceTab/ResourceEditingHelpPage.xaml", () => new ResourceEditingHelpPage()));

            // The four add commands, one per resource kind (work, material, mechanization, other),
            // each open a separate page. The four report buttons further down follow the same
            // split.
            helpBase.Add("AddWorkResourceButton", 
                new PageDeclarationViewModel("../Pages/ResourceTab/Editing/AddWorkResourceHelpPage.xaml", () => new AddWorkResourceHelpPage()));

            helpBase.Add("AddMaterialResourceButton", 
                new PageDeclarationViewModel("../Pages/ResourceTab/Editing/AddMaterialResourceHelpPage.xaml", () => new AddMaterialResourceHelpPage()));

            helpBase.Add("AddMechanizationResourceButton", 
                new PageDeclarationViewModel("../Pages/ResourceTab/Editing/AddMechanizationResourceHelpPage.xaml", () => new AddMechanizationResourceHelpPage()));

            helpBase.Add("AddOtherResourceButton", 
                new PageDeclarationViewModel("../Pages/ResourceTab/Editing/AddOtherResourceHelpPage.xaml", () => new AddOtherResourceHelpPage()));

            helpBase.Add("DeleteResourceButton", 
                new PageDeclarationViewModel("../Pages/ResourceTab/Editing/RemoveResourceHelpPage.xaml", () => new RemoveResourceHelpPage()));

            helpBase.Add("MoveUpResourceButton", 
                new PageDeclarationViewModel("../Pages/ResourceTab/Editing/MoveUpResourceHelpPage.xaml", () => new MoveUpResourceHelpPage()));

            helpBase.Add("MoveDownResourceButtton", 
                new PageDeclarationViewModel("../Pages/ResourceTab/Editing/MoveDownResourceHelpPage.xaml", () => new MoveDownResourceHelpPage()));
            helpBase.Add("ChangeDimensionResourceButton", 
                new PageDeclarationViewModel("../Pages/ResourceTab/Editing/ChangeDimensionHelpPage.xaml", () => new ChangeDimensionHelpPage()));

            // This key is distinct from the Row tab's "ChangeCaseButton". It opens
            // ResourceTab/Editing/ChangeCaseHelpPage rather than the row case page.
            helpBase.Add("ChangeCharCaseButton", 
                new PageDeclarationViewModel("../Pages/ResourceTab/Editing/ChangeCaseHelpPage.xaml", () => new ChangeCaseHelpPage()));

            helpBase.Add("SortResourcesButton", 
                new PageDeclarationViewModel("../Pages/ResourceTab/Editing/SortResourcesHelpPage.xaml", () => new SortResourcesHelpPage()));

            // This is the overview page for the reports group; the four per-kind report pages
            // follow it.
            helpBase.Add("ResourceReportsButton", 
                new PageDeclarationViewModel("../Pages/ResourceTab/ResourceReportsHelpPage.xaml", () => new ResourceReportsHelpPage()));

            helpBase.Add("WorkReportButton", 
                new PageDeclarationViewModel("../Pages/ResourceTab/Reports/ReportWorkHelpPage.xaml", () => new ReportWorkHelpPage()));

            helpBase.Add("MaterialReportButton", 
                new PageDeclarationViewModel("../Pages/ResourceTab/Reports/ReportMaterialsHelpPage.xaml", () => new ReportMaterialsHelpPage()));

            helpBase.Add("MechanizationReportButton", 
                new PageDeclarationViewModel("../Pages/ResourceTab/Reports/ReportMechanizationHelpPage.xaml", () => new ReportMechanizationHelpPage()));

            helpBase.Add("OtherReportButton", 
                new PageDeclarationViewModel("../Pages/ResourceTab/Reports/ReportOthersHelpPage.xaml", () => new ReportOthersHelpPage()));
        }

        /// <summary>
        /// Adds the Estimating tab in three groups: calculations, parameters and settings, and
        /// additional values. It uses both ways of sharing: the dimensions button and menu item
        /// share one object, while the four additional-value boxes each get their own object that
        /// names the same page.
        /// </summary>
        private static void InitEstimatingTab(Dictionary<string, PageDeclarationViewModel> helpBase)
        {
            // This is the overview page for the calculations group; the result, recalculate,
            // validation and clear-K buttons follow it.
            helpBase.Add("CalculationsHelpButton", 
                new PageDeclarationViewModel("../Pages/EstimatingTab/CalculationsHelpPage.xaml", () => new CalculationsHelpPage()));

            helpBase.Add("EstimatingResultButton", 
                new PageDeclarationViewModel("../Pages/EstimatingTab/Calculations/ResultsHelpPage.xaml", () => new ResultsHelpPage()));

            helpBase.Add("EstimatingRecalculateButton", 
                new PageDeclarationViewModel("../Pages/EstimatingTab/Calculations/RefreshHelpPage.xaml", () => new RefreshHelpPage()));

            helpBase.Add("EstimatingValidationsButton", 
                new PageDeclarationViewModel("../Pages/EstimatingTab/Calculations/ValidationHelpPage.xaml", () => new ValidationHelpPage()));

            helpBase.Add("EstimatingClearKButton", 
                new PageDeclarationViewModel("../Pages/EstimatingTab/Calculations/ClearKHelpPage.xaml", () => new ClearKHelpPage()));

            // This is the overview page for the parameters-and-settings group. The entries up to
            // the sort button belong to this group.
            helpBase.Add("ParametersAndSettingsButton", 
                new PageDeclarationViewModel("../Pages/EstimatingTab/ParametersAndSettingsHelpPage.xaml", () => new ParametersAndSettingsHelpPage()));

            helpBase.Add("EstimatingInfoButton", 
                new PageDeclarationViewModel("../Pages/EstimatingTab/ParametersAndSettings/EstimatingInfoHelpPage.xaml", () => new EstimatingInfoHelpPage()));

            helpBase.Add("StandardWorkRateButton", 
                new PageDeclarationViewModel("../Pages/EstimatingTab/ParametersAndSettings/StandardRateHelpPage.xaml", () => new StandardRateHelpPage()));

            helpBase.Add("NumerationDefinitionButton", 
                new PageDeclarationViewModel("../Pages/EstimatingTab/ParametersAndSettings/PathSettingsHelpPage.xaml", () => new PathSettingsHelpPage()));

            // Shared by the dimensions button and menu item. The two "Fix...Dimensions" menu items
            // that follow each get their own page.
            var changeDimensions = new PageDeclarationViewModel("../Pages/EstimatingTab/ParametersAndSettings/ChangeDimensionsDefinitionsHelpPage.xaml", () => new ChangeDimensionsDefinitionsHelpPage());
            helpBase.Add("DimensionsButton", changeDimensions);
            helpBase.Add("DimensionsMenuItem", changeDimensions);

            helpBase.Add("FixRowDimensionsMenuItem", 
                new PageDeclarationViewModel("../Pages/EstimatingTab/ParametersAndSettings/FixRowDimensionsHelpPage.xaml", () => new FixRowDimensionsHelpPage()));

            helpBase.Add("FixResourceDimensionsMenuItem", 
                new PageDeclarationViewModel("../Pages/EstimatingTab/ParametersAndSettings/FixResourcesDimensionsHelpPage.xaml", () => new FixResourcesDimensionsHelpPage()));

            helpBase.Add("SortResourcesInAllEstimatingButton", 
                new PageDeclarationViewModel("../Pages/EstimatingTab/ParametersAndSettings/SortAllAnalysisHelpPage.xaml", () => new SortAllAnalysisHelpPage()));

            // This is the overview page for the rates and additional values group; the per-box
            // entries follow it.
            helpBase.Add("RatesValuesHelpButton", 
                new PageDeclarationViewModel("../Pages/EstimatingTab/RatesValuesHelpPage.xaml", () => new RatesValuesHelpPage()));

            // This key and the next three each build a new PageDeclarationViewModel with the same
            // path and page type. Their lookups give equal content but four distinct objects, so
            // state set on one box's entry is not seen through another key, unlike the shared
            // variables above.
            helpBase.Add("AdditonalWorkBox", 
                new PageDeclarationViewModel("../Pages/EstimatingTab/AdditionalValues/AdditonalValuesHelpPage.xaml", () => new AdditonalValuesHelpPage()));

            helpBase.Add("AdditonalMaterialBox", 
                new PageDeclarationViewModel("../Pages/EstimatingTab/AdditionalValues/AdditonalValuesHelpPage.xaml", () => new AdditonalValuesHelpPage()));

            helpBase.Add("AditionalMechanizationBox", 
                new PageDeclarationViewModel("../Pages/EstimatingTab/AdditionalValues/AdditonalValuesHelpPage.xaml", () => new AdditonalValuesHelpPage()));

            helpBase.Add("AdditonalOtherBox", 
                new PageDeclarationViewModel("../Pages/EstimatingTab/AdditionalValues/AdditonalValuesHelpPage.xaml", () => new AdditonalValuesHelpPage()));

            // The profit box is the only one in this group that opens a different page,
            // ProfitValueHelpPage from the AdditionalValues folder.
            helpBase.Add("AditionalProfitBox", 
                new PageDeclarationViewModel("../Pages/EstimatingTab/AdditionalValues/ProfitValueHelpPage.xaml", () => new ProfitValueHelpPage()));
        }

        /// <summary>
        /// Adds the Excel export entries: one overview page for the group, then one page per export
        /// button. Each key gets its own object, and no two keys here share a page.
        /// </summary>
        private static void InitExportsTab(Dictionary<string, PageDeclarationViewModel> helpBase)
        {
            // The group overview comes from ExportTab, while the per-export pages below come from
            // ExportTab/ExcelExports. The using directives for both namespaces are what let these
            // short type names resolve.
            helpBase.Add("ExcelExportsHelpButton", 
                new PageDeclarationViewModel("../Pages/ExportTab/ExcelExportsHelpPage.xaml", () => new ExcelExportsHelpPage()));

            helpBase.Add("GroupExportButton", 
                new PageDeclarationViewModel("../Pages/ExportTab/ExcelExports/GroupExportsHelpPage.xaml", () => new GroupExportsHelpPage()));

            helpBase.Add("ExportKSSButton", 
                new PageDeclarationViewModel("../Pages/ExportTab/ExcelExports/KSSExportHelpPage.xaml", () => new KSSExportHelpPage()));

            helpBase.Add("ExportAnalysisButton", 
                new PageDeclarationViewModel("../Pages/ExportTab/ExcelExports/AnalysisExportHelpPage.xaml", () => new AnalysisExportHelpPage()));

            helpBase.Add("ExportWorkButton", 
                new PageDeclarationViewModel("../Pages/ExportTab/ExcelExports/WorkExportHelpPage.xaml", () => new WorkExportHelpPage()));

            helpBase.Add("ExportResourceUsageButton", 
                new PageDeclarationViewModel("../Pages/ExportTab/ExcelExports/ResourceUsageExportHelpPage.xaml", () => new ResourceUsageExportHelpPage()));

            helpBase.Add("ExportAkt19Button", 
                new PageDeclarationViewModel("../Pages/ExportTab/ExcelExports/Akt19ExportHelpPage.xaml", () => new Akt19ExportHelpPage()));

            helpBase.Add("ExportOthersButton", 
                new PageDeclarationViewModel("../Pages/ExportTab/ExcelExports/OthersExportHelpPage.xaml", () => new OthersExportHelpPage()));
        }

        /// <summary>
        /// Adds two overview pages and the work, material and mechanization pages from
        /// DataBaseTab/ResourceDataBase. The pages under DataBaseTab/DataBase are registered in
        /// InitVersionSevenAdditions, not here.
        /// </summary>
        private static void InitDataBaseTab(Dictionary<string, PageDeclarationViewModel> helpBase)
        {
            helpBase.Add("DataBaseHelpButton", 
                new PageDeclarationViewModel("../Pages/DataBaseTab/DataBaseHelpPage.xaml", () => new DataBaseHelpPage()));

            helpBase.Add("ResourcesDataBasHelpButton", 
                new PageDeclarationViewModel("../Pages/DataBaseTab/ResourcesDataBaseHelpPage.xaml", () => new ResourcesDataBaseHelpPage()));

            // The three resource database pages that follow come from the ResourceDataBase
            // namespace. They sit one folder below the two overview pages above.
            helpBase.Add("WorkDataBaseButton", 
                new PageDeclarationViewModel("../Pages/DataBaseTab/ResourceDataBase/WorkDataBaseHelpPage.xaml", () => new WorkDataBaseHelpPage()));

            helpBase.Add("MaterialDataBaseButton", 
                new PageDeclarationViewModel("../Pages/DataBaseTab/ResourceDataBase/MaterialDataBaseHelpPage.xaml", () => new MaterialDataBaseHelpPage()));

            helpBase.Add("MechanizationDataBaseButton",
                new PageDeclarationViewModel("../Pages/DataBaseTab/ResourceDataBase/MechanizationDataBaseHelpPage.xaml", () => new MechanizationDataBaseHelpPage()));
        }

        /// <summary>
        /// Adds the View tab entries for the main table and the analysis panel. Three different
        /// AnalysisPanelHelpPage types exist across the imported namespaces, so both uses in this
        /// method are fully qualified, each pointing to a different one.
        /// </summary>
        private static void InitViewTab(Dictionary<string, PageDeclarationViewModel> helpBase)
        {
            // This is the overview page for the main table group. The table, column, level and
            // window-list entries that follow come from ViewTab/MainTable.
            helpBase.Add("MainTableHelpButton", 
                new PageDeclarationViewModel("../Pages/ViewTab/MainTableHelpPage.xaml", () => new MainTableHelpPage()));

            helpBase.Add("ChangeTableList", 
                new PageDeclarationViewModel("../Pages/ViewTab/MainTable/TablesHelpPage.xaml", () => new TablesHelpPage()));

            helpBase.Add("ShowHideColumnsButton", 
                new PageDeclarationViewModel("../Pages/ViewTab/MainTable/ColumnsHelpPage.xaml", () => new ColumnsHelpPage()));

            helpBase.Add("ExpandToList", 
                new PageDeclarationViewModel("../Pages/ViewTab/MainTable/LavelsHelpPage.xaml", () => new LavelsHelpPage()));

            helpBase.Add("WindowsDropDownButton", 
                new PageDeclarationViewModel("../Pages/ViewTab/MainTable/WindowsListHelpPage.xaml", () => new WindowsListHelpPage()));

            // The analysis panel group button opens the ViewTab version of AnalysisPanelHelpPage,
            // which is not the same type as the main-screen entry in InitHomeScreen.
            helpBase.Add("AnalysisPanelHelpButton", 
                new PageDeclarationViewModel("../Pages/ViewTab/AnalysisPanelHelpPage.xaml", () => new PEHelp.Pages.ViewTab.AnalysisPanelHelpPage()));

            // This button opens the third AnalysisPanelHelpPage type, the one in the
            // ViewTab.AnalysisPanel namespace. Its path also differs from the one above only by
            // the extra AnalysisPanel folder.
            helpBase.Add("ShowTabButton", 
                new PageDeclarationViewModel("../Pages/ViewTab/AnalysisPanel/AnalysisPanelHelpPage.xaml", () => new PEHelp.Pages.ViewTab.AnalysisPanel.AnalysisPanelHelpPage()));

            // The unit result, total result, time result, filter and grouping buttons that follow
            // each open their own page in ViewTab/AnalysisPanel.
            helpBase.Add("ShowUnitResultButton", 
                new PageDeclarationViewModel("../Pages/ViewTab/AnalysisPanel/UnitResultPanelHelpPage.xaml", () => new UnitResultPanelHelpPage()));

            helpBase.Add("ShowTotalResultButton", 
                new PageDeclarationViewModel("../Pages/ViewTab/AnalysisPanel/EndResultPanelHelpPage.xaml", () => new EndResultPanelHelpPage()));

            helpBase.Add("ShowTimeResultsButton", 
                new PageDeclarationViewModel("../Pages/ViewTab/AnalysisPanel/TimeResultHelpPage.xaml", () => new TimeResultHelpPage()));

            helpBase.Add("FilterResourcesButton", 
                new PageDeclarationViewModel("../Pages/ViewTab/AnalysisPanel/AnalysisFilterHelpPage.xaml", () => new AnalysisFilterHelpPage()));

            helpBase.Add("GroupResourcesButton", 
                new PageDeclarationViewModel("../Pages/ViewTab/AnalysisPanel/AnalysisGroupingHelpPage.xaml", () => new AnalysisGroupingHelpPage()));
        }

        /// <summary>
        /// Adds the Additional Values tab entries, all pointing into Pages/AdditionalValuesTab.
        /// These are separate pages from the EstimatingTab/AdditionalValues pages that
        /// InitEstimatingTab uses for the value boxes.
        /// </summary>
        private static void InitAdditionalValuesTab(Dictionary<string, PageDeclarationViewModel> helpBase)
        {
            helpBase.Add("AdditionalValuesOverviewHelpMenuItem", 
                new PageDeclarationViewModel("../Pages/AdditionalValuesTab/AdditionalValuesOverviewHelpPage.xaml", () => new AdditionalValuesOverviewHelpPage()));

            helpBase.Add("AdditionalCostsHelpMenuItem", 
                new PageDeclarationViewModel("../Pages/AdditionalValuesTab/AdditionalCostsHelpPage.xaml", () => new AdditionalCostsHelpPage()));

            // The profit menu entry opens AdditionalValuesTab/ProfitHelpPage, which is not the
            // ProfitValueHelpPage used by the Estimating tab's profit box.
            helpBase.Add("ProfitValuesHelpMenuItem", 
                new PageDeclarationViewModel("../Pages/AdditionalValuesTab/ProfitHelpPage.xaml", () => new ProfitHelpPage()));

            helpBase.Add("AddonsDefinitionHelpMenuItem", 
                new PageDeclarationViewModel("../Pages/AdditionalValuesTab/AddonsDefinitionHelpPage.xaml", () => new AddonsDefinitionHelpPage()));

            // Opens the same page as "AdditionalCostsHelpMenuItem" above, but through a second,
            // separate object rather than a shared one.
            helpBase.Add("CustomAdditionalValuesButton",
               new PageDeclarationViewModel("../Pages/AdditionalValuesTab/AdditionalCostsHelpPage.xaml", () => new AdditionalCostsHelpPage()));
        }

        /// <summary>
        /// Adds eight menu entries, one per acting page, and then four button keys. Each button
        /// reuses the page of a related menu entry: the new-act and delete-act buttons open
        /// ActsHelpPage, the delete-row button opens ActRowsHelpPage, and the view button opens
        /// ActingSummaryHelpPage. Every button gets a new object, so no two keys in this method
        /// return the same instance.
        /// </summary>
        private static void InitActingTabs(Dictionary<string, PageDeclarationViewModel> helpBase)
        {
            //Acting
            helpBase.Add("ActingOverviewHelpMenuItem",
                new PageDeclarationViewModel("../Pages/ActingTab/ActingOverviewHelpPage.xaml", () => new ActingOverviewHelpPage()));

            helpBase.Add("ActingActsHelpMenuItem",
                new PageDeclarationViewModel("../Pages/ActingTab/ActsHelpPage.xaml", () => new ActsHelpPage()));

            helpBase.Add("ActingRowsHelpMenuItem",
                new PageDeclarationViewModel("../Pages/ActingTab/ActRowsHelpPage.xaml", () => new ActRowsHelpPage()));

            helpBase.Add("ActingReportsHelpMenuItem",
                new PageDeclarationViewModel("../Pages/ActingTab/ActingReportsHelpPage.xaml", () => new ActingReportsHelpPage()));

            helpBase.Add("ActingSummaryHelpMenuItem",
                new PageDeclarationViewModel("../Pages/ActingTab/ActingSummaryHelpPage.xaml", () => new ActingSummaryHelpPage()));

            helpBase.Add("ActingStatusBarHelpMenuItem",
                new PageDeclarationViewModel("../Pages/ActingTab/ActingStatusBarHelpPage.xaml", () => new ActingStatusBarHelpPage()));

            helpBase.Add("ActingExportHelpMenuItem",
                new PageDeclarationViewModel("../Pages/ActingTab/ActingExportHelpPage.xaml", () => new ActingExportHelpPage()));

            helpBase.Add("ActingReportExportHelpMenuItem",
                new PageDeclarationViewModel("../Pages/ActingTab/ActingReportExportHelpPage.xaml", () => new ActingReportExportHelpPage()));

            // The button entries start here. Each one repeats the path and type of a menu entry
            // above instead of reusing that entry's object.
            helpBase.Add("NewActButton",
                new PageDeclarationViewModel("../Pages/ActingTab/ActsHelpPage.xaml", () => new ActsHelpPage()));

            helpBase.Add("DeleteActButton",
                new PageDeclarationViewModel("../Pages/ActingTab/ActsHelpPage.xaml", () => new ActsHelpPage()));

            helpBase.Add("DeleteActRowButton",
                new PageDeclarationViewModel("../Pages/ActingTab/ActRowsHelpPage.xaml", () => new ActRowsHelpPage()));

            helpBase.Add("ActingViewButton",
                new PageDeclarationViewModel("../Pages/ActingTab/ActingSummaryHelpPage.xaml", () => new ActingSummaryHelpPage()));
        }

        /// <summary>
        /// Adds five Quantities tab menu entries, one page each. Init calls this after
        /// InitSchedulingTabs although it is declared before it; the call order only decides where
        /// a duplicate key would throw.
        /// </summary>
        private static void InitQuantitiesTab(Dictionary<string, PageDeclarationViewModel> helpBase)
        {
            helpBase.Add("QuantitiesOverviewHelpMenuItem",
                new PageDeclarationViewModel("../Pages/QuantitiesTab/QuantitiesOverviewHelpPage.xaml", () => new QuantitiesOverviewHelpPage()));

            helpBase.Add("QuantitiesMeasuringHelpMenuItem",
                new PageDeclarationViewModel("../Pages/QuantitiesTab/QuantitiesMeasuringHelpPage.xaml", () => new QuantitiesMeasuringHelpPage()));

            helpBase.Add("QuantitiesDataHelpMenuItem",
                new PageDeclarationViewModel("../Pages/QuantitiesTab/QuantitiesDataHelpPage.xaml", () => new QuantitiesDataHelpPage()));

            helpBase.Add("QuantitiesExportHelpMenuItem",
                new PageDeclarationViewModel("../Pages/QuantitiesTab/QuantitiesExportHelpPage.xaml", () => new QuantitiesExportHelpPage()));

            helpBase.Add("QuantitiesEstimateHelpMenuItem",
                new PageDeclarationViewModel("../Pages/QuantitiesTab/QuantitiesEstimateHelpPage.xaml", () => new QuantitiesEstimateHelpPage()));
        }

        /// <summary>
        /// Adds four Scripts tab menu entries, one page each. Init calls this just before
        /// InitVersionSevenAdditions.
        /// </summary>
        private static void InitScriptsTab(Dictionary<string, PageDeclarationViewModel> helpBase)
        {
            helpBase.Add("ScriptsOverviewHelpMenuItem",
                new PageDeclarationViewModel("../Pages/ScriptsTab/ScriptsOverviewHelpPage.xaml", () => new ScriptsOverviewHelpPage()));

            helpBase.Add("ScriptsModuleHelpMenuItem",
                new PageDeclarationViewModel("../Pages/ScriptsTab/ScriptsModuleHelpPage.xaml", () => new ScriptsModuleHelpPage()));

            helpBase.Add("ScriptsLanguageHelpMenuItem",
                new PageDeclarationViewModel("../Pages/ScriptsTab/ScriptsLanguageHelpPage.xaml", () => new ScriptsLanguageHelpPage()));

            helpBase.Add("ScriptsActionsHelpMenuItem",
                new PageDeclarationViewModel("../Pages/ScriptsTab/ScriptsActionsHelpPage.xaml", () => new ScriptsActionsHelpPage()));
        }

        /// <summary>
        /// Adds eighteen menu entries, one per scheduling page, followed by ten button keys. Each
        /// button reuses one of those pages through a new object.
        /// </summary>
        private static void InitSchedulingTabs(Dictionary<string, PageDeclarationViewModel> helpBase)
        {
            //Scheduling
            helpBase.Add("ScheduleOverviewHelpMenuItem",
                new PageDeclarationViewModel("../Pages/SchedulingTab/ScheduleOverviewHelpPage.xaml", () => new ScheduleOverviewHelpPage()));

            helpBase.Add("ScheduleProjectHelpMenuItem",
                new PageDeclarationViewModel("../Pages/SchedulingTab/ProjectSettingsHelpPage.xaml", () => new ProjectSettingsHelpPage()));

            helpBase.Add("ScheduleActivityHelpMenuItem",
                new PageDeclarationViewModel("../Pages/SchedulingTab/ActivityEditHelpPage.xaml", () => new ActivityEditHelpPage()));

            helpBase.Add("ScheduleEditingHelpMenuItem",
                new PageDeclarationViewModel("../Pages/SchedulingTab/ScheduleEditingHelpPage.xaml", () => new ScheduleEditingHelpPage()));

            helpBase.Add("ScheduleLinksHelpMenuItem",
                new PageDeclarationViewModel("../Pages/SchedulingTab/ScheduleLinksHelpPage.xaml", () => new ScheduleLinksHelpPage()));

            helpBase.Add("ScheduleGanttHelpMenuItem",
                new PageDeclarationViewModel("../Pages/SchedulingTab/GanttViewHelpPage.xaml", () => new GanttViewHelpPage()));

            helpBase.Add("ScheduleNetworkHelpMenuItem",
                new PageDeclarationViewModel("../Pages/SchedulingTab/NetworkViewHelpPage.xaml", () => new NetworkViewHelpPage()));

            helpBase.Add("ScheduleWorkforceHelpMenuItem",
                new PageDeclarationViewModel("../Pages/SchedulingTab/WorkforceViewHelpPage.xaml", () => new WorkforceViewHelpPage()));

            helpBase.Add("MachineScheduleHelpMenuItem",
                new PageDeclarationViewModel("../Pages/SchedulingTab/MachineScheduleHelpPage.xaml", () => new MachineScheduleHelpPage()));

            helpBase.Add("MachineDiagramsHelpMenuItem",
                new PageDeclarationViewModel("../Pages/SchedulingTab/MachineDiagramsHelpPage.xaml", () => new MachineDiagramsHelpPage()));

            helpBase.Add("MaterialDiagramsHelpMenuItem",
                new PageDeclarationViewModel("../Pages/SchedulingTab/MaterialDiagramsHelpPage.xaml", () => new MaterialDiagramsHelpPage()));

            helpBase.Add("StandaloneScheduleHelpMenuItem",
                new PageDeclarationViewModel("../Pages/SchedulingTab/StandaloneScheduleHelpPage.xaml", () => new StandaloneScheduleHelpPage()));

            helpBase.Add("FinancialScheduleHelpMenuItem",
                new PageDeclarationViewModel("../Pages/SchedulingTab/FinancialScheduleHelpPage.xaml", () => new FinancialScheduleHelpPage()));

            // This key belongs to the scheduling pages and opens
            // SchedulingTab/ActingProgressHelpPage. It is distinct from all the Acting keys added
            // in InitActingTabs.
            helpBase.Add("ActingProgressHelpMenuItem",
                new PageDeclarationViewModel("../Pages/SchedulingTab/ActingProgressHelpPage.xaml", () => new ActingProgressHelpPage()));

            helpBase.Add("ExecutionProgressHelpMenuItem",
                new PageDeclarationViewModel("../Pages/SchedulingTab/ExecutionProgressHelpPage.xaml", () => new ExecutionProgressHelpPage()));

            helpBase.Add("ScheduleTablesHelpMenuItem",
                new PageDeclarationViewModel("../Pages/SchedulingTab/ScheduleTablesHelpPage.xaml", () => new ScheduleTablesHelpPage()));

            helpBase.Add("BarStylesHelpMenuItem",
                new PageDeclarationViewModel("../Pages/SchedulingTab/BarStylesHelpPage.xaml", () => new BarStylesHelpPage()));

            helpBase.Add("SchedulePrintHelpMenuItem",
                new PageDeclarationViewModel("../Pages/SchedulingTab/SchedulePrintHelpPage.xaml", () => new SchedulePrintHelpPage()));

            // The button keys start here and only reuse pages registered above. For example, the
            // split button opens the overview page, and the branch, add-activity and
            // delete-activity buttons all open ScheduleEditingHelpPage, each through its own
            // object.
            helpBase.Add("SubViewSplitButton",
                new PageDeclarationViewModel("../Pages/SchedulingTab/ScheduleOverviewHelpPage.xaml", () => new ScheduleOverviewHelpPage()));

            helpBase.Add("ProjectSettingsButton",
                new PageDeclarationViewModel("../Pages/SchedulingTab/ProjectSettingsHelpPage.xaml", () => new ProjectSettingsHelpPage()));

            helpBase.Add("EditActivityButton",
                new PageDeclarationViewModel("../Pages/SchedulingTab/ActivityEditHelpPage.xaml", () => new ActivityEditHelpPage()));

            helpBase.Add("AddBranchButton",
                new PageDeclarationViewModel("../Pages/SchedulingTab/ScheduleEditingHelpPage.xaml", () => new ScheduleEditingHelpPage()));

            helpBase.Add("AddActivityButton",
                new PageDeclarationViewModel("../Pages/SchedulingTab/ScheduleEditingHelpPage.xaml", () => new ScheduleEditingHelpPage()));

            helpBase.Add("DeleteActivityButton",
                new PageDeclarationViewModel("../Pages/SchedulingTab/ScheduleEditingHelpPage.xaml", () => new ScheduleEditingHelpPage()));

            // Both link commands, sequential linking and clearing predecessors, open the links
            // page.
            helpBase.Add("LinkSequentiallyButton",
                new PageDeclarationViewModel("../Pages/SchedulingTab/ScheduleLinksHelpPage.xaml", () => new ScheduleLinksHelpPage()));

            helpBase.Add("ClearPredecessorsButton",
                new PageDeclarationViewModel("../Pages/SchedulingTab/ScheduleLinksHelpPage.xaml", () => new ScheduleLinksHelpPage()));

            // The print preview button and the print menu entry open the same page, but through
            // different objects.
            helpBase.Add("PrintPreviewButton",
                new PageDeclarationViewModel("../Pages/SchedulingTab/SchedulePrintHelpPage.xaml", () => new SchedulePrintHelpPage()));

            // The collapse-to-level command opens the schedule tables page.
            helpBase.Add("CollapseToLevelButton",
                new PageDeclarationViewModel("../Pages/SchedulingTab/ScheduleTablesHelpPage.xaml", () => new ScheduleTablesHelpPage()));

        }

        /// <summary>
        /// Adds entries whose pages sit in folders already used by the tab fillers: Calculations,
        /// Editing, Generators, ParametersAndSettings, StartScreen, Home and DataBase. Because Init
        /// runs this filler last, any key here that repeats an earlier one makes Add throw here.
        /// </summary>
        private static void InitVersionSevenAdditions(Dictionary<string, PageDeclarationViewModel> helpBase)
        {
            //Seven
            helpBase.Add("CompareEstimateHelpMenuItem",
                new PageDeclarationViewModel("../Pages/EstimatingTab/Calculations/CompareHelpPage.xaml", () => new CompareHelpPage()));

            helpBase.Add("VariantsHelpMenuItem",
                new PageDeclarationViewModel("../Pages/EstimatingTab/Calculations/VariantsHelpPage.xaml", () => new VariantsHelpPage()));

            // The grouping page goes with the Row tab editing pages, and the two generator pages
            // after it go with the Row tab generators.
            helpBase.Add("GroupInBranchHelpMenuItem",
                new PageDeclarationViewModel("../Pages/RowTab/Editing/GroupInBranchHelpPage.xaml", () => new GroupInBranchHelpPage()));

            helpBase.Add("WorkOnlyGeneratorHelpMenuItem",
                new PageDeclarationViewModel("../Pages/RowTab/Generators/WorkOnlyGeneratorHelpPage.xaml", () => new WorkOnlyGeneratorHelpPage()));

            helpBase.Add("DismantleGeneratorHelpMenuItem",
                new PageDeclarationViewModel("../Pages/RowTab/Generators/DismantleGeneratorHelpPage.xaml", () => new DismantleGeneratorHelpPage()));

            // The company profile, formulas and custom resources pages join the
            // parameters-and-settings folder.
            helpBase.Add("CompanyProfileHelpMenuItem",
                new PageDeclarationViewModel("../Pages/EstimatingTab/ParametersAndSettings/CompanyProfileHelpPage.xaml", () => new CompanyProfileHelpPage()));

            helpBase.Add("FormulasHelpMenuItem",
                new PageDeclarationViewModel("../Pages/EstimatingTab/ParametersAndSettings/FormulasHelpPage.xaml", () => new FormulasHelpPage()));

            helpBase.Add("CustomResourcesHelpMenuItem",
                new PageDeclarationViewModel("../Pages/EstimatingTab/ParametersAndSettings/CustomResourcesHelpPage.xaml", () => new CustomResourcesHelpPage()));

            // The Excel import page sits under Home/StartScreen next to the pages added in
            // InitStartScreen.
            helpBase.Add("ExcelImportHelpMenuItem",
                new PageDeclarationViewModel("../Pages/Home/StartScreen/ExcelImportHelpPage.xaml", () => new ExcelImportHelpPage()));

            // The what's-new page sits directly in Pages/Home, not in MainScreen or StartScreen.
            helpBase.Add("WhatsNewHelpMenuItem",
                new PageDeclarationViewModel("../Pages/Home/WhatsNewHelpPage.xaml", () => new WhatsNewHelpPage()));

            // The five database pages that follow are the only entries that use
            // DataBaseTab/DataBase. Their keys end in "HelpPageMenuItem" rather than the
            // "HelpMenuItem" used elsewhere, and must be looked up in exactly that form.
            helpBase.Add("ASNDataBaseHelpPageMenuItem",
                new PageDeclarationViewModel("../Pages/DataBaseTab/DataBase/ASNDataBaseHelpPage.xaml", () => new ASNDataBaseHelpPage()));

            helpBase.Add("BOXDataBaseHelpPageMenuItem",
                new PageDeclarationViewModel("../Pages/DataBaseTab/DataBase/BOXDataBaseHelpPage.xaml", () => new BOXDataBaseHelpPage()));

            helpBase.Add("REMDataBaseHelpPageMenuItem",
                new PageDeclarationViewModel("../Pages/DataBaseTab/DataBase/REMDataBaseHelpPage.xaml", () => new REMDataBaseHelpPage()));

            helpBase.Add("TNSDataBaseHelpPageMenuItem",
                new PageDeclarationViewModel("../Pages/DataBaseTab/DataBase/TNSDataBaseHelpPage.xaml", () => new TNSDataBaseHelpPage()));

            helpBase.Add("USNDataBaseHelpPageMenuItem",
                new PageDeclarationViewModel("../Pages/DataBaseTab/DataBase/USNDataBaseHelpPage.xaml", () => new USNDataBaseHelpPage()));
        }
    }
}
