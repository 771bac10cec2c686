/*
 * Backs the estimating information tab: the validations of the estimate and their clearing,
 * recalculation, the results window, the comparison with another file, the variants, clearing K,
 * sorting the resources of every analysis, and the dialogs for the estimate information, the
 * company profile, the recommended hour price, the custom resource types, the formulas, the
 * numeration and the dimensions. Every command that changes the estimate ends in DeepUpdate and one
 * undo step.
 */
using Microsoft.Win32;
using PECommon.Helpers;
using PECommon.Services;
using PEComparersService;
using PECore;
using PEDimesionService;
using PEEstimatingEditing.FormulasDefinitionsDialog;
using PEModel;
using PEValidationService;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;

namespace PEEstimatingEditing
{
    public class EstimatingInformationViewModel : ViewModelBase
    {
        private readonly DimensionService _dimensionService;

        public EstimatingModel EstimatingModel { get; private set; }

        /// <summary>
        /// The validations offered one by one in the tab; the split button itself runs them all.
        /// </summary>
        public ValidationIterator ValidationIterator { get; private set; }

        /// <summary>Подредбите, по които се сортират ресурсите във всички анализи; null е разделител.</summary>
        public ObservableCollection<ResourceComparer> Comparers { get; private set; }

        /// <summary>null пуска всички активни проверки, иначе само подадената.</summary>
        public HomeCommand<BaseValidation> RunValidationCommand { get; set; }
        public HomeCommand ClearValidationCommand { get; set; }
        public HomeCommand RecalculateCommand { get; set; }
        public HomeCommand ShowResultCommand { get; set; }
        public HomeCommand CompareWithFileCommand { get; set; }
        public HomeCommand ShowVariantsCommand { get; set; }
        public HomeCommand ClearKCommand { get; set; }
        public HomeCommand<ResourceComparer> SortResourcesCommand { get; set; }
        public HomeCommand EstimatingInfoCommand { get; set; }
        public HomeCommand CompanyProfileCommand { get; set; }
        public HomeCommand RecommendedHourPriceCommand { get; set; }
        public HomeCommand ApplyRecommendedHourPriceCommand { get; set; }
        public HomeCommand CustomResourceTypesCommand { get; set; }
        public HomeCommand FormulasCommand { get; set; }
        public HomeCommand NumerationCommand { get; set; }
        public HomeCommand DimensionsCommand { get; set; }
        public HomeCommand FixRowDimensionsCommand { get; set; }
        public HomeCommand FixResourceDimensionsCommand { get; set; }

        public EstimatingInformationViewModel(EstimatingModel estimatingModel, DimensionService dimensionService, ValidationIterator validationIterator)
        {
            EstimatingModel = estimatingModel;
            _dimensionService = dimensionService;
            ValidationIterator = validationIterator;
            Comparers = ComparersService.GetResourceComparers();

            RunValidationCommand = new HomeCommand<BaseValidation>(validation => ValidationIterator.Validate(EstimatingModel, validation));
            ClearValidationCommand = new HomeCommand(() => ValidationIterator.ClearValidations(EstimatingModel));
            RecalculateCommand = new HomeCommand(() => EstimatingModel.DeepUpdate());
            ShowResultCommand = new HomeCommand(() => new EstimatingResultView { DataContext = EstimatingModel }.ShowDialog());
            CompareWithFileCommand = new HomeCommand(CompareWithFileExecute);
            ShowVariantsCommand = new HomeCommand(() => new VariantsView(EstimatingModel).ShowDialog());
            ClearKCommand = new HomeCommand(ClearKExecute);
            SortResourcesCommand = new HomeCommand<ResourceComparer>(SortResourcesExecute);
            EstimatingInfoCommand = new HomeCommand(EstimatingInfoExecute);
            CompanyProfileCommand = new HomeCommand(() => new CompanyProfileView().ShowDialog());
            RecommendedHourPriceCommand = new HomeCommand(RecommendedHourPriceExecute);
            ApplyRecommendedHourPriceCommand = new HomeCommand(() => ChangeEstimate(() => EstimatingModel.SetDefaultWorkRateToModel()));
            CustomResourceTypesCommand = new HomeCommand(CustomResourceTypesExecute);
            FormulasCommand = new HomeCommand(FormulasExecute);
            NumerationCommand = new HomeCommand(NumerationExecute);
            DimensionsCommand = new HomeCommand(() => new DimensionsSettingsDialog.DimensionsSettingsDialog(_dimensionService).ShowDialog());
            FixRowDimensionsCommand = new HomeCommand(FixRowDimensionsExecute);
            FixResourceDimensionsCommand = new HomeCommand(FixResourceDimensionsExecute);
        }

        /// <summary>Прилага промяната, преизчислява сметката и я записва като стъпка за отмяна.</summary>
        private void ChangeEstimate(System.Action change)
        {
            TryExecute.ThisCode(() =>
            {
                change();
                EstimatingModel.DeepUpdate();
                UndoRedoExtension.AddChange();
            });
        }

        private void CompareWithFileExecute()
        {
            var dialog = new OpenFileDialog
            {
                Title = "Сравнение с файл",
                Filter = "Сметки (*.pe7;*.pe5)|*.pe7;*.pe5"
            };
            if (dialog.ShowDialog() != true)
                return;

            EstimatingModel other = null;
            TryExecute.ThisCode(() =>
            {
                other = XMLSerializingService.DeSerializeObject<EstimatingModel>(dialog.FileName);
                if (other != null)
                    other.DeepUpdate();
            });
            if (other == null)
            {
                DialogService.Alert("Файлът не може да бъде прочетен:\n" + dialog.FileName, "Сравнение с файл", 400);
                return;
            }

            new CompareEstimatingView(EstimatingComparer.Compare(EstimatingModel, other), Path.GetFileName(dialog.FileName)).ShowDialog();
        }

        private void ClearKExecute()
        {
            ChangeEstimate(() => EstimatingIteratorHelper.Iterate(EstimatingModel, (RowBase row) =>
            {
                if (row is RowModel)
                    row.RowAnalisys.SetDefaultK();
            }));
        }

        /// <summary>Подрежда ресурсите на всеки анализ в сметката по избраната подредба.</summary>
        private void SortResourcesExecute(ResourceComparer resourceComparer)
        {
            if (resourceComparer == null)
                return;

            ChangeEstimate(() => EstimatingIteratorHelper.Iterate(EstimatingModel, (RowBase row) =>
            {
                if (row is RowModel && row.RowAnalisys != null && row.RowAnalisys.Resources != null)
                {
                    var newOrder = row.RowAnalisys.Resources.ToList();
                    newOrder.Sort(resourceComparer);
                    row.RowAnalisys.Resources = new ObservableCollection<ResourceModel>(newOrder);
                }
            }));
        }

        private void EstimatingInfoExecute()
        {
            // The dialog edits a copy, which replaces the estimate's information only on accept.
            var view = new EstimatingInfoView(EstimatingModel.InfoModel.CloneThis());
            if (view.ShowDialog() == true)
            {
                EstimatingModel.InfoModel = view.Info;
                EstimatingModel.IsModelChanged = true;
                UndoRedoExtension.AddChange();
            }
        }

        private void RecommendedHourPriceExecute()
        {
            var dialog = new RecommendedHourPriceDialog.RecommendedHourPriceDialog(EstimatingModel.RecommendedHourPrice);
            if (dialog.ShowDialog() == true)
            {
                EstimatingModel.RecommendedHourPrice = dialog.RecommendedHourPrice;
                UndoRedoExtension.AddChange();
            }
        }

        private void CustomResourceTypesExecute()
        {
            var view = new CustomResourceTypesView(EstimatingModel.CustomResourcesModel.CloneThis());
            if (view.ShowDialog() == true)
                ChangeEstimate(() => EstimatingModel.CustomResourcesModel = view.CustomResources);
        }

        private void FormulasExecute()
        {
            FormulasDefinitionsModel formulas = FormulasDefinitionsView.Run(EstimatingModel.Formulas);
            if (formulas != null)
                ChangeEstimate(() => EstimatingModel.Formulas = formulas);
        }

        private void NumerationExecute()
        {
            // The dialog edits the model it is given in place, so it gets a copy and the estimate
            // takes it only on accept.
            var dialog = new NumerationSettingsDialog.NumerationSettingsDialog(EstimatingModel.NumerationModel.CloneThis());
            if (dialog.ShowDialog() == true)
                ChangeEstimate(() => EstimatingModel.NumerationModel = dialog.Numeration);
        }

        /// <summary>Уеднаквява мерните единици на всички позиции според избраната дефиниция.</summary>
        private void FixRowDimensionsExecute()
        {
            ChangeEstimate(() => EstimatingIteratorHelper.Iterate(EstimatingModel, (RowBase row) =>
            {
                if (!(row is CloneModel) && _dimensionService.IsValidDimension(row.RowDimension))
                    row.RowDimension = _dimensionService.GetUserDimensionCode(row.RowDimension);
            }));
        }

        /// <summary>Уеднаквява мерните единици на всички ресурси според избраната дефиниция.</summary>
        private void FixResourceDimensionsExecute()
        {
            ChangeEstimate(() => EstimatingIteratorHelper.Iterate(EstimatingModel, (ResourceModel resource) =>
            {
                if (_dimensionService.IsValidDimension(resource.ResourceDimension))
                    resource.ResourceDimension = _dimensionService.GetUserDimensionCode(resource.ResourceDimension);
            }));
        }
    }
}
