/*
 * Exposes the editing actions for the resources of the selected estimate row as bindable commands.
 * Each command pairs an execute method with a can-execute predicate that reads flags from
 * EstimatingModel.ConditionsExtension. Most edits follow one sequence: change
 * EstimatingModel.SelectedRow.RowAnalisys.Resources or EstimatingModel.SelectedResource, call
 * DeepUpdate on the model, then record an undo step with UndoRedoExtension.AddChange. Copy, cut,
 * paste and the three replace actions exchange a ResourceModel through ClipboardServices. The
 * constructor subscribes to the model's PropertyChanged and re-queries every predicate when the
 * selected row or resource changes, so Dispose must be called to drop that subscription.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System;
using PECore;
using PECore.Helpers;
using PECommon;
using PECommon.Services;
using PEModel;
using PEComparersService;
using PEReports;
using PEDimesionService;

namespace PEResourceEditing.ResourcesTab
{
    /// <summary>
    /// Holds no resource list of its own; all state read by the predicates and changed by the
    /// commands lives in the EstimatingModel passed to the constructor.
    /// </summary>
    public class ResourcesTabViewModel : ViewModelBase, IDisposable
    {
        #region Model

        private EstimatingModel _estimatingModel;
        /// <summary>
        /// The setter only stores the reference. It raises no change notification and doesn't move
        /// the PropertyChanged subscription made in the constructor. Dispose unsubscribes from
        /// whatever model this property holds at that time, so it should still hold the one the
        /// constructor subscribed to.
        /// </summary>
        public EstimatingModel EstimatingModel
        {
            get { return _estimatingModel; }
            set { _estimatingModel = value; }
        }

        #endregion

        /// <summary>
        /// Supplies the units for the conversion dialog in ChangeDimensionExecute and is passed on
        /// to every resource report.
        /// </summary>
        private DimensionService _dimensionService;

        #region Comparers

        private ObservableCollection<ResourceComparer> _comparers;
        /// <summary>
        /// Sort orders offered to the view, loaded once in the constructor; each entry is the
        /// parameter that SortCommand hands to SortExecute.
        /// </summary>
        public ObservableCollection<ResourceComparer> Comparers
        {
            get { return _comparers; }
            set { SetProperty(ref _comparers, value); }
        }

        #endregion

        #region Commands

        #region HomeCommands

        /// <summary>
        /// Every command is assigned once in the constructor. RaiseAllCommandsCanExecute calls into
        /// them directly, so none may be null by the time a selection change arrives.
        /// </summary>
        public HomeCommand PasteResourceCommand { get; set; }
        public HomeCommand CopyResourceCommand { get; set; }
        public HomeCommand CutResourceCommand { get; set; }
        public HomeCommand ReplaceResourcePriceCommand { get; set; }
        public HomeCommand ReplaceResourceCommand { get; set; }
        public HomeCommand ReplaceResourceWithoutKCommand { get; set; }
        public HomeCommand AddWorkCommand { get; set; }
        public HomeCommand AddMaterialCommand { get; set; }
        public HomeCommand AddMechanizationCommand { get; set; }
        public HomeCommand AddOtherCommand { get; set; }
        public HomeCommand AddCustomResource01Command { get; set; }
        public HomeCommand AddCustomResource02Command { get; set; }
        public HomeCommand AddCustomResource03Command { get; set; }
        public HomeCommand AddCustomResource04Command { get; set; }
        public HomeCommand AddCustomResource05Command { get; set; }
        public HomeCommand DeleteCommand { get; set; }
        public HomeCommand MoveUpCommand { get; set; }
        public HomeCommand MoveDownCommand { get; set; }
        /// <summary>
        /// The only parameterised command: the bound ResourceComparer reaches SortExecute, and
        /// SortCanExecute receives it too but ignores it.
        /// </summary>
        public HomeCommand<ResourceComparer> SortCommand { get; set; }
        public HomeCommand ChangeDimensionCommand { get; set; }
        public HomeCommand ChangeCharCaseCommand { get; set; }
        public HomeCommand RunWorkReportCommand { get; set; }
        public HomeCommand RunMaterialsReportCommand { get; set; }
        public HomeCommand RunMechanizationReportCommand { get; set; }
        public HomeCommand CustomResource01ReportCommand { get; set; }
        public HomeCommand CustomResource02ReportCommand { get; set; }
        public HomeCommand CustomResource03ReportCommand { get; set; }
        public HomeCommand CustomResource04ReportCommand { get; set; }
        public HomeCommand CustomResource05ReportCommand { get; set; }
        public HomeCommand RunOtherReportCommand { get; set; }

        #endregion

        #endregion

        #region Constructor

        /// <summary>
        /// estimatingModel must not be null, because the constructor subscribes to its
        /// PropertyChanged right away. The handler stays attached until Dispose, so the model keeps
        /// this view model reachable until then.
        /// </summary>
        public ResourcesTabViewModel(EstimatingModel estimatingModel, DimensionService dimensionService)
        {
            #region Model

            EstimatingModel = estimatingModel;
            EstimatingModel.PropertyChanged += OnEstimatingModelPropertyChanged;

            #endregion

            _dimensionService = dimensionService;

            Comparers = ComparersService.GetResourceComparers();

            PasteResourceCommand = new HomeCommand(PasteResourceExecute, PasteResourceCanExecute);
            CopyResourceCommand = new HomeCommand(CopyResourceExecute, CopyResourceCanExecute);
            CutResourceCommand = new HomeCommand(CutResourceExecute, CutResourceCanExecute);
            ReplaceResourcePriceCommand = new HomeCommand(ReplaceResourcePriceExecute, ReplaceResourcePriceCanExecute);
            ReplaceResourceCommand = new HomeCommand(ReplaceResourceExecute, ReplaceResourceCanExecute);
            ReplaceResourceWithoutKCommand = new HomeCommand(ReplaceResourceWithoutKExecute, ReplaceResourceWithoutKCanExecute);
            // All add commands share AddResourceCanExecute and all report commands share
            // RunReportCanExecute, so changing one predicate changes the whole group.
            AddWorkCommand = new HomeCommand(AddWorkExecute, AddResourceCanExecute);
            AddMaterialCommand = new HomeCommand(AddMaterialExecute, AddResourceCanExecute);
            AddMechanizationCommand = new HomeCommand(AddMechanizationExecute, AddResourceCanExecute);
            AddOtherCommand = new HomeCommand(AddOtherExecute, AddResourceCanExecute);
            AddCustomResource01Command = new HomeCommand(AddCustomResource01Execute, AddResourceCanExecute);
            AddCustomResource02Command = new HomeCommand(AddCustomResource02Execute, AddResourceCanExecute);
            AddCustomResource03Command = new HomeCommand(AddCustomResource03Execute, AddResourceCanExecute);
            AddCustomResource04Command = new HomeCommand(AddCustomResource04Execute, AddResourceCanExecute);
            AddCustomResource05Command = new HomeCommand(AddCustomResource05Execute, AddResourceCanExecute);
            DeleteCommand = new HomeCommand(DeleteResourceExecute, DeleteResourceCanExecute);
            MoveUpCommand = new HomeCommand(MoveUpExecute, MoveUpCanExecute);
            MoveDownCommand = new HomeCommand(MoveDownExecute, MoveDownCanExecute);
            SortCommand = new HomeCommand<ResourceComparer>(SortExecute, SortCanExecute);
            ChangeDimensionCommand = new HomeCommand(ChangeDimensionExecute, ChangeDimensionCanExecute);
            ChangeCharCaseCommand = new HomeCommand(ChangeCharCaseExecute, ChangeCharCaseCanExecute);
            RunWorkReportCommand = new HomeCommand(RunWorkReportExecute, RunReportCanExecute);
            RunMaterialsReportCommand = new HomeCommand(RunMaterialsReportExecute, RunReportCanExecute);
            RunMechanizationReportCommand = new HomeCommand(RunMechanizationReportExecute, RunReportCanExecute);
            CustomResource01ReportCommand = new HomeCommand(CustomResource01ReportExecute, RunReportCanExecute);
            CustomResource02ReportCommand = new HomeCommand(CustomResource02ReportExecute, RunReportCanExecute);
            CustomResource03ReportCommand = new HomeCommand(CustomResource03ReportExecute, RunReportCanExecute);
            CustomResource04ReportCommand = new HomeCommand(CustomResource04ReportExecute, RunReportCanExecute);
            CustomResource05ReportCommand = new HomeCommand(CustomResource05ReportExecute, RunReportCanExecute);
            RunOtherReportCommand = new HomeCommand(RunOtherReportExecute, RunReportCanExecute);
        }

        /// <summary>
        /// Detaches the handler attached in the constructor; the null check lets Dispose run even
        /// after EstimatingModel was set to null.
        /// </summary>
        public void Dispose()
        {
            if (EstimatingModel != null)
            {
                EstimatingModel.PropertyChanged -= OnEstimatingModelPropertyChanged;
            }
        }

        #endregion

        #region Commands Execution and Predicate

        #region HomeCommands

        #region Clipboard

        /// <summary>
        /// Checks ContainsData even though PasteResourceCanExecute doesn't, because the predicate
        /// only looks at the selected row. With no ResourceModel on the clipboard the command does
        /// nothing. The object returned by GetData is added to the selected row's Resources, then
        /// the model is deep-updated and an undo step recorded.
        /// </summary>
        private void PasteResourceExecute()
        {
            TryExecute.ThisCode(
               () =>
               {
                   if (ClipboardServices.ContainsData<ResourceModel>())
                   {
                       var resourceModel = ClipboardServices.GetData<ResourceModel>();
                       EstimatingModel.SelectedRow.RowAnalisys.Resources.Add(resourceModel);
                       EstimatingModel.DeepUpdate();
                       UndoRedoExtension.AddChange();
                   }
               }
           , nameof(PasteResourceExecute));
        }

        /// <summary>
        /// Requires a selected row that is a row model and isn't empty. Clipboard content is not
        /// checked here, so the command can be enabled when there is nothing to paste.
        /// </summary>
        private bool PasteResourceCanExecute()
        {
            return EstimatingModel.ConditionsExtension.SelectedRowIsRowModel
                && EstimatingModel.ConditionsExtension.SelectedRowIsNotEmpty;
        }

        /// <summary>
        /// Puts the value returned by CloneThis on the clipboard rather than the object shown in
        /// the grid. The null check repeats the predicate's condition for direct calls such as the
        /// one from CutResourceExecute.
        /// </summary>
        private void CopyResourceExecute()
        {
            TryExecute.ThisCodeIf(EstimatingModel.SelectedResource != null, () =>
            {
                ClipboardServices.SetData(EstimatingModel.SelectedResource.CloneThis());
            }, nameof(CopyResourceExecute));
        }

        private bool CopyResourceCanExecute()
        {
            return EstimatingModel.ConditionsExtension.SelectedResourceIsNotEmpty;
        }

        /// <summary>
        /// Copies first and deletes second, so the resource is on the clipboard before it leaves
        /// the row. The delete is skipped when the selected row is not a row model, and in that
        /// case cut acts like copy.
        /// </summary>
        private void CutResourceExecute()
        {
            TryExecute.ThisCodeIf(CopyResourceCanExecute(), () =>
            {
                CopyResourceExecute();
                if (DeleteResourceCanExecute())
                {
                    // DeleteCommand was built with DeleteResourceExecute, which itself
                    // deep-updates and records an undo step before the AddChange that follows
                    // here.
                    DeleteCommand.Execute();
                    UndoRedoExtension.AddChange();
                }
            }, nameof(CutResourceExecute));
        }

        /// <summary>
        /// Same condition as CopyResourceCanExecute; whether the resource can also be deleted is
        /// decided inside the execute method.
        /// </summary>
        private bool CutResourceCanExecute()
        {
            return EstimatingModel.ConditionsExtension.SelectedResourceIsNotEmpty;
        }

        /// <summary>
        /// Copies only UnitPrice from the clipboard resource; the code, name, K, quantity and
        /// dimension of the selected resource stay as they are. Relies on
        /// ReplaceResourcePriceCanExecute having confirmed that a resource is selected and that the
        /// clipboard holds one of the same type.
        /// </summary>
        private void ReplaceResourcePriceExecute()
        {
            TryExecute.ThisCode(() =>
            {
                var clipboard = ClipboardServices.GetData<ResourceModel>();
                EstimatingModel.SelectedResource.UnitPrice = clipboard.UnitPrice;
                EstimatingModel.DeepUpdate();
                UndoRedoExtension.AddChange();
            }, nameof(ReplaceResourcePriceExecute));
        }

        /// <summary>
        /// Shared gate for all three replace commands. Example: a selected Material with a Work
        /// resource on the clipboard fails the type check and returns false, while a Material on
        /// both sides returns true. GetData runs on every re-query, not only on execute.
        /// </summary>
        private bool ReplaceResourcePriceCanExecute()
        {
            if (EstimatingModel.SelectedResource == null) return false;
            if (!ClipboardServices.ContainsData<ResourceModel>()) return false;

            var clipboard = ClipboardServices.GetData<ResourceModel>();
            if (clipboard == null) return false;
            if (clipboard.ResourceType != EstimatingModel.SelectedResource.ResourceType) return false;

            return true;
        }

        /// <summary>
        /// Overwrites code, name, K and unit price with the clipboard values and leaves quantity
        /// and dimension alone. The row therefore keeps its amount but takes the other resource's
        /// identity and price.
        /// </summary>
        private void ReplaceResourceExecute()
        {
            var clipboard = ClipboardServices.GetData<ResourceModel>();
            EstimatingModel.SelectedResource.Code = clipboard.Code;
            EstimatingModel.SelectedResource.ResourceName = clipboard.ResourceName;
            EstimatingModel.SelectedResource.K = clipboard.K;
            EstimatingModel.SelectedResource.UnitPrice = clipboard.UnitPrice;
            EstimatingModel.DeepUpdate();
            UndoRedoExtension.AddChange();
            Console.WriteLine("ReplaceResourceExecute");
        }

        private bool ReplaceResourceCanExecute()
        {
            return ReplaceResourcePriceCanExecute();
        }

        /// <summary>
        /// Same as ReplaceResourceExecute except that K is left unchanged, so only code, name and
        /// unit price come from the clipboard.
        /// </summary>
        private void ReplaceResourceWithoutKExecute()
        {
            var clipboard = ClipboardServices.GetData<ResourceModel>();
            EstimatingModel.SelectedResource.Code = clipboard.Code;
            EstimatingModel.SelectedResource.ResourceName = clipboard.ResourceName;
            EstimatingModel.SelectedResource.UnitPrice = clipboard.UnitPrice;
            EstimatingModel.DeepUpdate();
            UndoRedoExtension.AddChange();
            Console.WriteLine("ReplaceResourceWithoutKExecute");
        }

        private bool ReplaceResourceWithoutKCanExecute()
        {
            return ReplaceResourcePriceCanExecute();
        }

        #endregion

        /// <summary>
        /// Asks EditCommands.AddResource to create a Work resource, passing CustomResourcesModel as
        /// every add does, then deep-updates the model and records an undo step. The other add
        /// methods differ only in the ResourceType they pass.
        /// </summary>
        private void AddWorkExecute()
        {
            TryExecute.ThisCode(
               () =>
               {
                   EstimatingModel.EditCommands.AddResource(ResourceType.Work, EstimatingModel.CustomResourcesModel);
                   EstimatingModel.DeepUpdate();
                   UndoRedoExtension.AddChange();
               }
           , nameof(AddWorkExecute));
        }

        private void AddMaterialExecute()
        {
            TryExecute.ThisCode(
               () =>
               {
                   EstimatingModel.EditCommands.AddResource(ResourceType.Material, EstimatingModel.CustomResourcesModel);
                   EstimatingModel.DeepUpdate();
                   UndoRedoExtension.AddChange();
               }
           , nameof(AddMaterialExecute));
        }

        private void AddMechanizationExecute()
        {
            TryExecute.ThisCode(
               () =>
               {
                   EstimatingModel.EditCommands.AddResource(ResourceType.Mechanization, EstimatingModel.CustomResourcesModel);
                   EstimatingModel.DeepUpdate();
                   UndoRedoExtension.AddChange();
               }
           , nameof(AddMechanizationExecute));
        }

        private void AddOtherExecute()
        {
            TryExecute.ThisCode(
               () =>
               {
                   EstimatingModel.EditCommands.AddResource(ResourceType.Other, EstimatingModel.CustomResourcesModel);
                   EstimatingModel.DeepUpdate();
                   UndoRedoExtension.AddChange();
               }
           , nameof(AddOtherExecute));
        }

        private void AddCustomResource01Execute()
        {
            TryExecute.ThisCode(
               () =>
               {
                   EstimatingModel.EditCommands.AddResource(ResourceType.CustomType01, EstimatingModel.CustomResourcesModel);
                   EstimatingModel.DeepUpdate();
                   UndoRedoExtension.AddChange();
               }
           , nameof(AddCustomResource01Execute));
        }

        private void AddCustomResource02Execute()
        {
            TryExecute.ThisCode(
               () =>
               {
                   EstimatingModel.EditCommands.AddResource(ResourceType.CustomType02, EstimatingModel.CustomResourcesModel);
                   EstimatingModel.DeepUpdate();
                   UndoRedoExtension.AddChange();
               }
           , nameof(AddCustomResource02Execute));
        }

        private void AddCustomResource03Execute()
        {
            TryExecute.ThisCode(
               () =>
               {
                   EstimatingModel.EditCommands.AddResource(ResourceType.CustomType03, EstimatingModel.CustomResourcesModel);
                   EstimatingModel.DeepUpdate();
                   UndoRedoExtension.AddChange();
               }
           , nameof(AddCustomResource03Execute));
        }

        private void AddCustomResource04Execute()
        {
            TryExecute.ThisCode(
               () =>
               {
                   EstimatingModel.EditCommands.AddResource(ResourceType.CustomType04, EstimatingModel.CustomResourcesModel);
                   EstimatingModel.DeepUpdate();
                   UndoRedoExtension.AddChange();
               }
           , nameof(AddCustomResource04Execute));
        }

        private void AddCustomResource05Execute()
        {
            TryExecute.ThisCode(
               () =>
               {
                   EstimatingModel.EditCommands.AddResource(ResourceType.CustomType05, EstimatingModel.CustomResourcesModel);
                   EstimatingModel.DeepUpdate();
                   UndoRedoExtension.AddChange();
               }
           , nameof(AddCustomResource05Execute));
        }

        /// <summary>
        /// Adding needs only a row-model selection; unlike paste, a row for which
        /// SelectedRowIsNotEmpty is false still qualifies.
        /// </summary>
        private bool AddResourceCanExecute()
        {
            return EstimatingModel.ConditionsExtension.SelectedRowIsRowModel;
        }

        /// <summary>
        /// EditCommands.DeleteSelectedResource decides from the model's current selection which
        /// resource goes. This method only follows it with DeepUpdate and an undo step.
        /// CutResourceExecute reaches it through DeleteCommand.
        /// </summary>
        private void DeleteResourceExecute()
        {
            TryExecute.ThisCode(
               () =>
               {
                   EstimatingModel.EditCommands.DeleteSelectedResource();
                   EstimatingModel.DeepUpdate();
                   UndoRedoExtension.AddChange();
               }
           , nameof(DeleteResourceExecute));
        }

        /// <summary>
        /// Needs both a row-model row and a selected resource; CutResourceExecute uses this to
        /// decide whether to delete after copying.
        /// </summary>
        private bool DeleteResourceCanExecute()
        {
            return EstimatingModel.ConditionsExtension.SelectedRowIsRowModel
                && EstimatingModel.ConditionsExtension.SelectedResourceIsNotEmpty;
        }

        /// <summary>
        /// Swaps the selected resource with the one above it using ObservableCollection.Move, then
        /// selects the item now at previousIndex, which is the same resource in its new place.
        /// Example: with A, B, C and B selected, currentIndex is 1, B moves to index 0 giving B, A,
        /// C, and B stays selected.
        /// </summary>
        private void MoveUpExecute()
        {
            TryExecute.ThisCode(
               () =>
               {
                   var resourceRows = EstimatingModel.SelectedRow.RowAnalisys.Resources;
                   var currentIndex = resourceRows.IndexOf(EstimatingModel.SelectedResource);
                   var previousIndex = currentIndex - 1;
                   if (currentIndex > 0)
                   {
                       resourceRows.Move(currentIndex, previousIndex);
                   }
                   EstimatingModel.SelectedResource = resourceRows[previousIndex];
                   UndoRedoExtension.AddChange();
               }
           , nameof(MoveUpExecute));
            // Moving changes whether the selection is first or last, and both move predicates read
            // those flags, so both commands are re-queried after the try block.
            MoveUpCommand.RaiseCanExecuteChanged();
            MoveDownCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Disabled with no selection or when the selected resource is already first, which keeps
        /// currentIndex above zero in MoveUpExecute.
        /// </summary>
        private bool MoveUpCanExecute()
        {
            return EstimatingModel.ConditionsExtension.SelectedResourceIsNotEmpty
                && !EstimatingModel.ConditionsExtension.SelectedResourceIsFirst;
        }

        /// <summary>
        /// Mirror of MoveUpExecute. Example: with A, B, C and B selected, currentIndex is 1, B
        /// moves to index 2 giving A, C, B, and B stays selected at nextIndex.
        /// </summary>
        private void MoveDownExecute()
        {
            TryExecute.ThisCode(
               () =>
               {
                   var resourceRows = EstimatingModel.SelectedRow.RowAnalisys.Resources;
                   var currentIndex = resourceRows.IndexOf(EstimatingModel.SelectedResource);
                   var nextIndex = currentIndex + 1;
                   if (currentIndex < resourceRows.Count - 1)
                   {
                       resourceRows.Move(currentIndex, nextIndex);
                   }
                   EstimatingModel.SelectedResource = resourceRows[nextIndex];
                   UndoRedoExtension.AddChange();
               }
           , nameof(MoveDownExecute));
            MoveUpCommand.RaiseCanExecuteChanged();
            MoveDownCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Disabled with no selection or when the selected resource is already last, which keeps
        /// nextIndex inside the list in MoveDownExecute.
        /// </summary>
        private bool MoveDownCanExecute()
        {
            return EstimatingModel.ConditionsExtension.SelectedResourceIsNotEmpty
                && !EstimatingModel.ConditionsExtension.SelectedResourceIsLast;
        }

        /// <summary>
        /// Sorts a List copy with the comparer and then assigns a new ObservableCollection to
        /// Resources rather than reordering the existing one, so code holding the old collection
        /// keeps the old order. List.Sort is not stable, so resources the comparer ranks equal may
        /// change their relative order. A null comparer leaves the list untouched.
        /// </summary>
        private void SortExecute(ResourceComparer resourceComparer)
        {
            TryExecute.ThisCode(
                () =>
                {
                    if (resourceComparer == null)
                    {
                        return;
                    }

                    var newOrder = EstimatingModel.SelectedRow.RowAnalisys.Resources.ToList();
                    newOrder.Sort(resourceComparer);
                    EstimatingModel.SelectedRow.RowAnalisys.Resources = new ObservableCollection<ResourceModel>(newOrder);
                }
            , nameof(SortExecute));
        }

        /// <summary>
        /// Enabled when the selected row has an analysis; the comparer argument plays no part.
        /// </summary>
        private bool SortCanExecute(ResourceComparer resourceComparer)
        {
            return EstimatingModel.ConditionsExtension.SelectedRowHaveAnalyse;
        }

        /// <summary>
        /// Reads name, unit, quantity and unit price, then shows the conversion dialog, which
        /// writes the chosen unit and factor back through the ref arguments. newDim starts as
        /// oldDim and conversion as 0, so a dialog that leaves both unchanged leads to no edit.
        /// </summary>
        private void ChangeDimensionExecute()
        {
            var caption = EstimatingModel.SelectedResource.ResourceName;
            var oldDim = EstimatingModel.SelectedResource.ResourceDimension;
            var quantity = EstimatingModel.SelectedResource.Quantity;
            var price = EstimatingModel.SelectedResource.UnitPrice;

            var newDim = oldDim;
            var conversion = 0.0;

            DialogService.PromptForUnitConversion(
                $"Конвертиране на {caption}",
                $"Изберете как да се конвертира ресурсът с дименсия {oldDim}.",
                "Конвертирай по дименсия",
                "Конвертирай с коефициент",
                oldDim,
                _dimensionService,
                ref newDim,
                ref conversion);

            // Only a changed unit triggers conversion, and the factor must then be non-zero
            // because the price is divided by it. Quantity is multiplied and unit price divided by
            // the same factor, so their product is kept: with factor 1000, quantity 2 and price 50
            // become 2000 and 0.05, and 2 × 50 = 2000 × 0.05 = 100.
            if(oldDim != newDim)
            {
                quantity *= conversion;
                price /= conversion;
                EstimatingModel.SelectedResource.ResourceDimension = newDim;
                EstimatingModel.SelectedResource.Quantity = quantity;
                EstimatingModel.SelectedResource.UnitPrice = price;
                UndoRedoExtension.AddChange();
            }
        }

        /// <summary>
        /// Same condition as delete and change case: a row-model row with a selected resource.
        /// </summary>
        private bool ChangeDimensionCanExecute()
        {
            return EstimatingModel.ConditionsExtension.SelectedRowIsRowModel
                && EstimatingModel.ConditionsExtension.SelectedResourceIsNotEmpty;
        }

        /// <summary>
        /// Replaces the name with the result of StringHelper.ChangeCharCase on it and records an
        /// undo step; no other property of the resource changes.
        /// </summary>
        private void ChangeCharCaseExecute()
        {
            var resourceName = EstimatingModel.SelectedResource.ResourceName;
            EstimatingModel.SelectedResource.ResourceName = StringHelper.ChangeCharCase(resourceName);
            UndoRedoExtension.AddChange();
        }

        private bool ChangeCharCaseCanExecute()
        {
            return EstimatingModel.ConditionsExtension.SelectedRowIsRowModel
                && EstimatingModel.ConditionsExtension.SelectedResourceIsNotEmpty;
        }

        /// <summary>
        /// When ActivateByHeader returns true for this header the method stops, so no second Work
        /// report is opened; otherwise UniversalResourceReportView.Run opens one for
        /// ResourceType.Work.
        /// </summary>
        private void RunWorkReportExecute()
        {
            TryExecute.ThisCode(
               () =>
               {
                   if (OpenWindowsService.ActivateByHeader("Справка Труд"))
                   {
                       return;
                   }
                   UniversalResourceReportView.Run(_estimatingModel, ResourceType.Work, _dimensionService);
               }
           , nameof(RunWorkReportExecute));
        }

        /// <summary>
        /// Same pattern as the Work report, with the Materials header and ResourceType.Material.
        /// </summary>
        private void RunMaterialsReportExecute()
        {
            TryExecute.ThisCode(
               () =>
               {
                   if (OpenWindowsService.ActivateByHeader("Справка Материали"))
                   {
                       return;
                   }
                   UniversalResourceReportView.Run(_estimatingModel, ResourceType.Material, _dimensionService);
               }
           , nameof(RunMaterialsReportExecute));
        }

        /// <summary>
        /// Same pattern as the Work report, with the Mechanization header and
        /// ResourceType.Mechanization.
        /// </summary>
        private void RunMechanizationReportExecute()
        {
            TryExecute.ThisCode(
               () =>
               {
                   if (OpenWindowsService.ActivateByHeader("Справка Механизация"))
                   {
                       return;
                   }
                   UniversalResourceReportView.Run(_estimatingModel, ResourceType.Mechanization, _dimensionService);
               }
           , nameof(RunMechanizationReportExecute));
        }

        /// <summary>
        /// The header depends on the user's name for the first custom type: null or empty gives a
        /// fixed header numbered 01, otherwise the name is inserted. Example: CustomType01 set to
        /// Scaffolding gives a header ending in "тип Scaffolding". The same string is used for the
        /// lookup and passed to UniversalResourceReportView.Run, so renaming the type changes which
        /// open window is found.
        /// </summary>
        private void CustomResource01ReportExecute()
        {
            TryExecute.ThisCode(
                () =>
                {
                    // Проверка на името на ресурсите.
                    var custType = string.IsNullOrEmpty(EstimatingModel.CustomResourcesModel.CustomType01)
                        ? "Справка на ресурси Тип 01"
                        : $"Справка на ресурси тип {EstimatingModel.CustomResourcesModel.CustomType01}";

                    // Ако прозореца е отворен да се активира.
                    if (OpenWindowsService.ActivateByHeader(custType))
                    {
                        return;
                    }

                    // Отварянето на прозореца да е според типа на ресурси.
                    UniversalResourceReportView.Run(_estimatingModel, ResourceType.CustomType01, _dimensionService, custType);
                }
            , nameof(CustomResource01ReportExecute));
        }

        /// <summary>
        /// Same as CustomResource01ReportExecute, but the header comes from CustomType02 and the
        /// report covers ResourceType.CustomType02.
        /// </summary>
        private void CustomResource02ReportExecute()
        {
            TryExecute.ThisCode(
                () =>
                {
                    // Проверка на името на ресурсите.
                    var custType = string.IsNullOrEmpty(EstimatingModel.CustomResourcesModel.CustomType02)
                        ? "Справка на ресурси Тип 02"
                        : $"Справка на ресурси тип {EstimatingModel.CustomResourcesModel.CustomType02}";

                    // Ако прозореца е отворен да се активира.
                    if (OpenWindowsService.ActivateByHeader(custType))
                    {
                        return;
                    }

                    // Отварянето на прозореца да е според типа на ресурси.
                    UniversalResourceReportView.Run(_estimatingModel, ResourceType.CustomType02, _dimensionService, custType);
                }
            , nameof(CustomResource02ReportExecute));
        }

        /// <summary>
        /// Same as CustomResource01ReportExecute, but the header comes from CustomType03 and the
        /// report covers ResourceType.CustomType03.
        /// </summary>
        private void CustomResource03ReportExecute()
        {
            TryExecute.ThisCode(
                () =>
                {
                    // Проверка на името на ресурсите.
                    var custType = string.IsNullOrEmpty(EstimatingModel.CustomResourcesModel.CustomType03)
                        ? "Справка на ресурси Тип 03"
                        : $"Справка на ресурси тип {EstimatingModel.CustomResourcesModel.CustomType03}";

                    // Ако прозореца е отворен да се активира.
                    if (OpenWindowsService.ActivateByHeader(custType))
                    {
                        return;
                    }

                    // Отварянето на прозореца да е според типа на ресурси.
                    UniversalResourceReportView.Run(_estimatingModel, ResourceType.CustomType03, _dimensionService, custType);
                }
            , nameof(CustomResource03ReportExecute));
        }

        /// <summary>
        /// Same as CustomResource01ReportExecute, but the header comes from CustomType04 and the
        /// report covers ResourceType.CustomType04.
        /// </summary>
        private void CustomResource04ReportExecute()
        {
            TryExecute.ThisCode(
                () =>
                {
                    // Проверка на името на ресурсите.
                    var custType = string.IsNullOrEmpty(EstimatingModel.CustomResourcesModel.CustomType04)
                        ? "Справка на ресурси Тип 04"
                        : $"Справка на ресурси тип {EstimatingModel.CustomResourcesModel.CustomType04}";

                    // Ако прозореца е отворен да се активира.
                    if (OpenWindowsService.ActivateByHeader(custType))
                    {
                        return;
                    }

                    // Отварянето на прозореца да е според типа на ресурси.
                    UniversalResourceReportView.Run(_estimatingModel, ResourceType.CustomType04, _dimensionService, custType);
                }
            , nameof(CustomResource04ReportExecute));
        }

        /// <summary>
        /// Same as CustomResource01ReportExecute, but the header comes from CustomType05 and the
        /// report covers ResourceType.CustomType05.
        /// </summary>
        private void CustomResource05ReportExecute()
        {
            TryExecute.ThisCode(
                () =>
                {
                    // Проверка на името на ресурсите.
                    var custType = string.IsNullOrEmpty(EstimatingModel.CustomResourcesModel.CustomType05)
                        ? "Справка на ресурси Тип 05"
                        : $"Справка на ресурси тип {EstimatingModel.CustomResourcesModel.CustomType05}";

                    // Ако прозореца е отворен да се активира.
                    if (OpenWindowsService.ActivateByHeader(custType))
                    {
                        return;
                    }

                    // Отварянето на прозореца да е според типа на ресурси.
                    UniversalResourceReportView.Run(_estimatingModel, ResourceType.CustomType05, _dimensionService, custType);
                }
            , nameof(CustomResource05ReportExecute));
        }

        /// <summary>
        /// Same pattern as the Work report, with the Other header and ResourceType.Other.
        /// </summary>
        private void RunOtherReportExecute()
        {
            TryExecute.ThisCode(
               () =>
               {
                   if (OpenWindowsService.ActivateByHeader("Справка Други"))
                   {
                       return;
                   }

                   UniversalResourceReportView.Run(_estimatingModel, ResourceType.Other, _dimensionService);
               }
           , nameof(RunOtherReportExecute));
        }

        /// <summary>
        /// Every report command is always enabled, so re-querying them never changes their state.
        /// </summary>
        private bool RunReportCanExecute()
        {
            return true;
        }


        #endregion

        #endregion

        #region Core

        /// <summary>
        /// Re-queries every predicate, the same as the PropertyChanged path does for a selection
        /// change, but with an EventArgs signature.
        /// </summary>
        private void OnSelectedRowChanged(object sender, EventArgs e)
        {
            RaiseAllCommandsCanExecute();
        }

        private void OnSelectedResourceChanged(object sender, EventArgs e)
        {
            RaiseAllCommandsCanExecute();
        }

        /// <summary>
        /// Only the two selection properties trigger a re-query. nameof yields the plain strings
        /// SelectedRow and SelectedResource, which must match the names the model raises. Other
        /// property changes, such as edits to a resource's values, leave the command states as they
        /// were.
        /// </summary>
        private void OnEstimatingModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(EstimatingModel.SelectedRow)
                || e.PropertyName == nameof(EstimatingModel.SelectedResource))
            {
                RaiseAllCommandsCanExecute();
            }
        }

        /// <summary>
        /// Raises CanExecuteChanged on each command so that bound controls ask their predicates
        /// again. The five custom report commands are not raised here, and their shared predicate
        /// always returns true.
        /// </summary>
        private void RaiseAllCommandsCanExecute()
        {
            #region Home

            PasteResourceCommand.RaiseCanExecuteChanged();
            CopyResourceCommand.RaiseCanExecuteChanged();
            CutResourceCommand.RaiseCanExecuteChanged();

            ReplaceResourcePriceCommand.RaiseCanExecuteChanged();
            ReplaceResourceCommand.RaiseCanExecuteChanged();
            ReplaceResourceWithoutKCommand.RaiseCanExecuteChanged();

            AddWorkCommand.RaiseCanExecuteChanged();
            AddMaterialCommand.RaiseCanExecuteChanged();
            AddMechanizationCommand.RaiseCanExecuteChanged();
            AddOtherCommand.RaiseCanExecuteChanged();
            AddCustomResource01Command.RaiseCanExecuteChanged();
            AddCustomResource02Command.RaiseCanExecuteChanged();
            AddCustomResource03Command.RaiseCanExecuteChanged();
            AddCustomResource04Command.RaiseCanExecuteChanged();
            AddCustomResource05Command.RaiseCanExecuteChanged();
            DeleteCommand.RaiseCanExecuteChanged();
            MoveUpCommand.RaiseCanExecuteChanged();
            MoveDownCommand.RaiseCanExecuteChanged();

            SortCommand.RaiseCanExecuteChanged();

            ChangeDimensionCommand.RaiseCanExecuteChanged();
            ChangeCharCaseCommand.RaiseCanExecuteChanged();
            RunWorkReportCommand.RaiseCanExecuteChanged();
            RunMaterialsReportCommand.RaiseCanExecuteChanged();
            RunMechanizationReportCommand.RaiseCanExecuteChanged();
            RunOtherReportCommand.RaiseCanExecuteChanged();

            #endregion
        }

        #endregion
    }
}
