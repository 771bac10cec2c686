/*
 * Builds and edits a report of every resource of one type used in an estimate. UpdateReport walks
 * the estimate's rows, multiplies each matching resource's quantity by its row quantity, and
 * merges equal resources into one ResourceReportModel with a summed Quantity and a NumberOfUses
 * count. Selecting an entry copies its values into the Code, ResourceName, Dimension, K and
 * UnitPrice edit fields and the Is...Changed flags compare against it. ReplaceCommand writes those
 * fields into every matching resource of the estimate and rebuilds the report. Paste fills the
 * edit fields from a clipboard resource, Copy puts one there, and Export writes Resources to
 * Excel.
 */
using System.Linq;
using System.Collections.ObjectModel;
using PEModel;
using PECommon.Services;
using PECommon.Helpers;
using PEExport;
using PECommon;
using System;
using PEExportView;
using PECore;
using PEDimesionService;
using System.Collections.Generic;

namespace PEReports
{
    public class UniversalResourceReportViewModel : ViewModelBase
    {
        private EstimatingModel _estimatingModel;
        private ResourceType _resourceType;
        private DimensionService _dimensionService;
        /// <summary>
        /// Optional. When set, UpdateReport takes each row's quantity from this dictionary, keyed
        /// by row Guid, instead of the row's own Quantity.
        /// </summary>
        private Func<Dictionary<string, double>> _quantitiesFactory;
        private ObservableCollection<ResourceReportModel> _resources;
        private ResourceReportModel _selectedResource;
        /// <summary>
        /// Edit fields bound to the form under the grid. They start as copies of the selected entry
        /// and are what ReplaceResource writes into the estimate.
        /// </summary>
        private string _code;
        private string _resourceName;
        private string _dimension;
        private string _header;
        private double _k;
        private double _unitPrice;

        public ObservableCollection<ResourceReportModel> Resources
        {
            get => _resources;
            set => SetProperty(ref _resources, value);
        }

        public ResourceReportModel SelectedResource
        {
            get => _selectedResource;
            // On a non-null entry, copies its values into the edit fields, so every Is...Changed
            // flag turns false. It then selects the entry in the estimate and requeries the
            // commands. On null the edit fields keep their previous values.
            set => SetProperty(ref _selectedResource, value, () =>
            {
                if (value == null)
                    return;
                Code = value.Code;
                ResourceName = value.ResourceName;
                Dimension = value.ResourceDimension;
                K = value.K;
                UnitPrice = value.UnitPrice;
                ResourceHelper.SelectResourceInEstimating(_estimatingModel, value);
                RaisAllCommands();
            });
        }

        public string Header
        {
            get => _header;
            set => SetProperty(ref _header, value);
        }

        public string Code
        {
            get => _code;
            // Each edit-field setter raises its Is...Changed flag and requeries ReplaceCommand,
            // whose enablement depends on those flags.
            set => SetProperty(ref _code, value, () =>
            {
                OnPropertyChanged("IsCodeChanged");
                ReplaceCommand.RaiseCanExecuteChanged();
            });
        }
        public string ResourceName
        {
            get => _resourceName;
            set => SetProperty(ref _resourceName, value, () =>
            {
                OnPropertyChanged("IsResourceNameChanged");
                ReplaceCommand.RaiseCanExecuteChanged();
            });
        }

        public string Dimension
        {
            get => _dimension;
            set => SetProperty(ref _dimension, value, () =>
            {
                OnPropertyChanged("IsDimensionChanged");
                ReplaceCommand.RaiseCanExecuteChanged();
            });
        }
        public double K
        {
            get => _k;
            set => SetProperty(ref _k, value, () =>
            {
                OnPropertyChanged("IsKChanged");
                ReplaceCommand.RaiseCanExecuteChanged();
            });
        }
        public double UnitPrice
        {
            get => _unitPrice;
            set => SetProperty(ref _unitPrice, value, () =>
            {
                OnPropertyChanged("IsUnitPriceChanged");
                ReplaceCommand.RaiseCanExecuteChanged();
            });
        }

        /// <summary>
        /// False with no selection; otherwise true while the edit field differs from the selected
        /// entry. K and UnitPrice below use exact double comparison, so any difference counts.
        /// </summary>
        public bool IsCodeChanged
        {
            get
            {
                if (SelectedResource == null)
                    return false;
                return SelectedResource.Code != Code;
            }
        }
        public bool IsResourceNameChanged
        {
            get
            {
                if (SelectedResource == null)
                    return false;
                return SelectedResource.ResourceName != ResourceName;
            }
        }
        public bool IsDimensionChanged
        {
            get
            {
                if (SelectedResource == null)
                    return false;
                return SelectedResource.ResourceDimension != Dimension;
            }
        }
        public bool IsKChanged
        {
            get
            {
                if (SelectedResource == null)
                    return false;
                return SelectedResource.K != K;
            }
        }
        public bool IsUnitPriceChanged
        {
            get
            {
                if (SelectedResource == null)
                    return false;
                return SelectedResource.UnitPrice != UnitPrice;
            }
        }

        public HomeCommand CopyCommand { get; set; }
        public HomeCommand ExportCommand { get; set; }
        public HomeCommand UpdateCommand { get; set; }
        public HomeCommand ReplaceCommand { get; set; }
        public HomeCommand PasteCommand { get; set; }
        public HomeCommand PastePriceCommand { get; set; }
        public HomeCommand PasteWithoutKCommand { get; set; }

        public UniversalResourceReportViewModel(EstimatingModel estimatingModel, ResourceType resourceType, DimensionService dimensionService, string header = null, Func<Dictionary<string, double>> quantitiesFactory = null)
        {
            _estimatingModel = estimatingModel ?? throw new System.ArgumentNullException("estimatingModel", "Основният модел не е инициализиран или е подадена празна референция.");
            _resourceType = resourceType;
            _dimensionService = dimensionService;
            _quantitiesFactory = quantitiesFactory;
            // A null or empty header falls back to the title chosen by resource type.
            Header = string.IsNullOrEmpty(header) ? GetResourceReportTitle(resourceType) : header;
            CopyCommand = new HomeCommand(CopyExecute, CopyCanExecute);
            ExportCommand = new HomeCommand(ExportExecute, ExportCanExecute);
            UpdateCommand = new HomeCommand(UpdateExecute, UpdateCanExecute);
            ReplaceCommand = new HomeCommand(ReplaceExecute, ReplaceCanExecute);
            // Paste commands get no can-execute delegate and are not requeried by RaisAllCommands.
            PasteCommand = new HomeCommand(PasteExecute);
            PastePriceCommand = new HomeCommand(PastePriceExecute);
            PasteWithoutKCommand = new HomeCommand(PasteWithoutKExecute);
            // Runs last so the commands exist before the SelectedResource setter requeries them.
            UpdateReport();
        }

        private void UpdateReport()
        {
            // A fresh collection each time, so every refresh re-sums from zero instead of adding
            // onto the previous totals; the selection is then reset to the first entry.
            Resources = new ObservableCollection<ResourceReportModel>();
            // Invoked once per refresh, not once per row.
            var externalQuantities = _quantitiesFactory?.Invoke();
            EstimatingIteratorHelper.Iterate(_estimatingModel, rowBase =>
            {
                // Only RowModel rows that have an analysis with a resource list contribute.
                if (rowBase is not RowModel)
                    return;
                if (rowBase.RowAnalisys == null)
                    return;
                if (rowBase.RowAnalisys.Resources == null)
                    return;
                RowModel row = (RowModel)rowBase;
                var items = row.RowAnalisys.Resources.Where(r => r.ResourceType == _resourceType);
                double rowQty;
                // With a factory, rows with no Guid, no entry or a zero quantity are left out
                // entirely; without one, the row's Quantity.Value is used. Example: a row of
                // quantity 10 holding a resource of quantity 2.5 adds 25.
                if (externalQuantities != null)
                {
                    if (row.Guid == null || !externalQuantities.TryGetValue(row.Guid, out rowQty) || rowQty == 0)
                        return;
                }
                else
                    rowQty = rowBase.Quantity.Value;
                foreach (var resource in items)
                    AddResource(resource, rowQty);
            });
            // Null when no resource of this type was found; the setter then leaves the edit fields
            // as they were.
            SelectedResource = Resources.FirstOrDefault();
        }

        /// <summary>
        /// Merges by the key of IsResourceExist. A resource of quantity 2.5 in rows of quantity 10
        /// and 4 gives one entry with Quantity 35 and NumberOfUses 2. Resources differing in any
        /// key field, even only UnitPrice, stay separate entries.
        /// </summary>
        private void AddResource(ResourceModel resource, double RowQuantity)
        {
            ResourceReportModel ResourceInTable = IsResourceExist(resource);

            if (ResourceInTable != null)
            {
                ResourceInTable.Quantity += RowQuantity * resource.Quantity;
                ResourceInTable.NumberOfUses += 1;
            }

            if (ResourceInTable == null)
                Resources.Add(new ResourceReportModel(resource) { Quantity = RowQuantity * resource.Quantity, NumberOfUses = 1});
        }

        /// <summary>
        /// Linear scan returning the first entry equal on Code, ResourceName, ResourceDimension, K,
        /// UnitPrice and ResourceType, or null; each added resource rescans the list.
        /// </summary>
        private ResourceReportModel IsResourceExist(ResourceModel resource)
        {
            if (Resources != null && Resources.Count > 0)
            {
                for (int i = 0; i < Resources.Count; i++)
                    if (resource.Code == Resources[i].Code &&
                        resource.ResourceName == Resources[i].ResourceName &&
                        resource.ResourceDimension == Resources[i].ResourceDimension &&
                        resource.K == Resources[i].K &&
                        resource.UnitPrice == Resources[i].UnitPrice &&
                        resource.ResourceType == Resources[i].ResourceType)
                        return Resources[i];
            }
            return null;
        }

        private void ReplaceResource()
        {
            // Copies the selected entry before anything changes, because the later UpdateReport
            // replaces Resources and the selection.
            ResourceReportModel OldResource = new ResourceReportModel(SelectedResource);
            // Values come from the edit fields, but the old resource type is kept.
            ResourceReportModel NewResource = new ResourceReportModel(Code, ResourceName, Dimension, UnitPrice, K, OldResource.ResourceType);

            // This Iterate overload visits resources; each one that IsBaseOfResourceEquals matches
            // to the old values is overwritten in place.
            EstimatingIteratorHelper.Iterate(_estimatingModel, currentResource =>
            {
                if (OldResource.IsBaseOfResourceEquals(currentResource))
                {
                    ReplaceResource(NewResource, currentResource);
                }
            });
            // Order: rebuild the report, DeepUpdate the model, then reselect the entry matching
            // the new values, into which resources that became equal are now merged. The lookup
            // yields null if no rebuilt entry matches, e.g. when the quantity factory skips every
            // row using it.
            UpdateReport();
            _estimatingModel.DeepUpdate();
            SelectedResource = Resources.Where(r =>
                                        r.Code == NewResource.Code &&
                                        r.ResourceName == NewResource.ResourceName &&
                                        r.ResourceDimension == NewResource.ResourceDimension &&
                                        r.K == NewResource.K &&
                                        r.UnitPrice == NewResource.UnitPrice)
                                        .FirstOrDefault();
        }

        private void ReplaceResource(ResourceReportModel NewResource, ResourceModel CurrentResource)
        {
            if (CurrentResource == null || NewResource == null)
                return;

            // Quantity is not touched, so each occurrence keeps its own per-row amount.
            CurrentResource.Code = NewResource.Code;
            CurrentResource.ResourceName = NewResource.ResourceName;
            CurrentResource.ResourceDimension = NewResource.ResourceDimension;
            CurrentResource.K = NewResource.K;
            CurrentResource.UnitPrice = NewResource.UnitPrice;
            CurrentResource.ResourceType = NewResource.ResourceType;
        }

        private string GetResourceReportTitle(ResourceType resourceType)
        {
            // Each known resource type maps to a fixed Bulgarian title; any other value gets a
            // generic fallback title.
            switch (resourceType)
            {
                case ResourceType.Work:
                    return "Справка Труд";
                case ResourceType.Material:
                    return "Справка Материали";
                case ResourceType.Mechanization:
                    return "Справка Механизация";
                case ResourceType.Other:
                    return "Справка Други";

                default:
                    return "Недефинирано им на справка";
            }
        }

        private void CopyExecute()
        {
            TryExecute.ThisCodeIf(SelectedResource != null, () =>
            {
                // The clone's Quantity is reset to 1, so the report's summed total does not travel
                // to the clipboard.
                ResourceModel resourceModel = SelectedResource.CloneThis();
                resourceModel.Quantity = 1;
                ClipboardServices.SetData(resourceModel);
            });
        }

        private bool CopyCanExecute()
        {
            return SelectedResource != null;
        }

        private void ExportExecute()
        {
            // Nothing is written unless the options dialog returns true. The export is then filled
            // by ResourceReportBuilder from the current Resources, saved to the chosen path,
            // optionally opened, and disposed by the using block.
            var exportView = new PEExportView.ExportOptionsView(
                exportTitle: "Експорт ресурси",
                exportDescription: "Този експорт съдържа конкретната справка с ресурси.",
                exportTarget: ExportTargetType.Excel,
                showSelectionOptions: false,
                showPdfOption: false);
            exportView.ShowDialog();
            if (exportView.DialogResult == true)
            {
                using (var resourceReportExport = new ResourceReportExcelExport())
                {
                    resourceReportExport.ResourceType = _resourceType;
                    resourceReportExport.CustomResourceModel = _estimatingModel.CustomResourcesModel;
                    new ResourceReportBuilder(_estimatingModel, Resources, resourceReportExport).Build();
                    resourceReportExport.Save(exportView.Data.Path);
                    if (exportView.Data.RunAfterExport)
                    {
                        resourceReportExport.Run(exportView.Data.Path);
                    }
                }
            }
        }

        /// <summary>
        /// Export is disabled for an empty report.
        /// </summary>
        private bool ExportCanExecute() => Resources != null && Resources.Count > 0;

        private void UpdateExecute()
        {
            UpdateReport();
        }

        private bool UpdateCanExecute()
        {
            return true;
        }

        private void ReplaceExecute()
        {
            ReplaceResource();
        }

        private bool ReplaceCanExecute()
        {
            // Enabled only while an entry is selected and at least one edit field differs from it.
            if (SelectedResource is null)
                return false;
            return IsCodeChanged || IsResourceNameChanged || IsDimensionChanged || IsKChanged || IsUnitPriceChanged;
        }

        private void PasteExecute()
        {
            // Pasting only changes the edit fields; nothing reaches the estimate until Replace
            // runs. No clipboard resource, or one of another type, is ignored silently. A
            // dimension the dimension service does not match with the Dimension field shows an
            // alert. The dimension itself is never pasted.
            TryExecute.ThisCode(() =>
            {
                if(ClipboardServices.ContainsData<ResourceModel>() == false)
                    return;
                ResourceModel clipboardResource = ClipboardServices.GetData<ResourceModel>();
                if (clipboardResource.ResourceType != _resourceType)
                    return;
                if (_dimensionService.CompareDimensions(clipboardResource.ResourceDimension, Dimension) == false)
                {
                    AlertDialog.Run("Грешка при вмъкване", "Ресурсът не може да бъде вмъкнат тъй, като дименсиите не съвпадат.");
                    return;
                }
                Code = clipboardResource.Code;
                ResourceName = clipboardResource.ResourceName;
                K = clipboardResource.K;
                UnitPrice = clipboardResource.UnitPrice;
            });
        }

        /// <summary>
        /// Same checks as PasteExecute, but the current K stays.
        /// </summary>
        private void PasteWithoutKExecute()
        {
            TryExecute.ThisCode(() =>
            {
                if (ClipboardServices.ContainsData<ResourceModel>() == false)
                    return;
                ResourceModel clipboardResource = ClipboardServices.GetData<ResourceModel>();
                if (clipboardResource.ResourceType != _resourceType)
                    return;
                if (_dimensionService.CompareDimensions(clipboardResource.ResourceDimension, Dimension) == false)
                {
                    AlertDialog.Run("Грешка при вмъкване", "Ресурсът не може да бъде вмъкнат тъй, като дименсиите не съвпадат.");
                    return;
                }
                Code = clipboardResource.Code;
                ResourceName = clipboardResource.ResourceName;
                UnitPrice = clipboardResource.UnitPrice;
            });
        }
        /// <summary>
        /// Same checks as PasteExecute, but only UnitPrice is taken, keeping code, name and K.
        /// </summary>
        private void PastePriceExecute()
        {
            TryExecute.ThisCode(() =>
            {
                if (ClipboardServices.ContainsData<ResourceModel>() == false)
                    return;
                ResourceModel clipboardResource = ClipboardServices.GetData<ResourceModel>();
                if (clipboardResource.ResourceType != _resourceType)
                    return;
                if (_dimensionService.CompareDimensions(clipboardResource.ResourceDimension, Dimension) == false)
                {
                    AlertDialog.Run("Грешка при вмъкване", "Ресурсът не може да бъде вмъкнат тъй, като дименсиите не съвпадат.");
                    return;
                }
                UnitPrice = clipboardResource.UnitPrice;
            });
        }

        /// <summary>
        /// Requeries every command that has a can-execute delegate; called after each selection
        /// change.
        /// </summary>
        public void RaisAllCommands()
        {
            CopyCommand.RaiseCanExecuteChanged();
            ExportCommand.RaiseCanExecuteChanged();
            UpdateCommand.RaiseCanExecuteChanged();
            ReplaceCommand.RaiseCanExecuteChanged();
        }
    }
}
