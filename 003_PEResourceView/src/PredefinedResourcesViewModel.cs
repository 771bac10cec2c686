/*
 * Drives the predefined-resources dialog. It holds the shared PredefinedResources lists, filters
 * them by a lowercased search text and tracks one selection per resource kind. The Add and Copy
 * commands turn the current selection into an estimate resource. The constructor fills the lists
 * from the encrypted files and defaults to work. Changing PredefinedResourceType refreshes the
 * title and the visible grid, while changing the search text refreshes only the current type's
 * list and selects its first match. Changes to the selection and to EstimatingModel.SelectedRow
 * re-query the commands' CanExecute, since Add also depends on the selected estimate row.
 */
using PETheme;
using PEModel;
using PECore;
using System;
using System.Collections.Generic;
using System.Linq;
using PEDataBaseModel;
using PECommon;
using System.ComponentModel;
using System.Windows;

namespace PEResourceView
{
    /// <summary>
    /// Предствя ViewModel на View PredefinedResources.
    /// </summary>
    public class PredefinedResourcesViewModel : ViewModelBase
    {
        /// <summary>
        /// Главният набор с данни.
        /// </summary>
        private EstimatingModel _estimatingModel;
        /// <summary>
        /// Системните записи.
        /// </summary>
        private PredefinedResources _predefinedResources;
        /// <summary>
        /// Разновидности на Ресурсите.
        /// </summary>
        public PredefinedResourceType _predefinedResourceType;
        /// <summary>
        /// Търсеният текст.
        /// </summary>
        private string _searchCriteria;
        /// <summary>
        /// Избраният Труд на Потребителя.
        /// </summary>
        private PredefinedWork _selectedWork;
        /// <summary>
        /// Избраният Материал на Потребителя.
        /// </summary>
        private PredefinedMaterial _selectedMaterial;
        /// <summary>
        /// Избраният Механизация на Потребителя.
        /// </summary>
        private PredefinedMechanization _selectedMechanization;


        /// <summary>
        /// Представя главният набор с данни, върху които потребителя работи.
        /// </summary>
        public EstimatingModel EstimatingModel
        {
            get => _estimatingModel;
            set => SetProperty(ref _estimatingModel, value);
        }

        /// <summary>
        /// Представя системните записи.
        /// </summary>
        public PredefinedResources PredefinedResources
        {
            get => _predefinedResources;
            set => SetProperty(ref _predefinedResources, value);
        }

        /// <summary>
        /// Определя типа на ресурса.
        /// </summary>
        public PredefinedResourceType PredefinedResourceType
        {
            get => _predefinedResourceType;
            set => SetProperty(ref _predefinedResourceType, value, UpdateResourceType);
        }

        /// <summary>
        /// Превя текуший Заглавието на екрана.
        /// </summary>
        public string Title
        {
            // Any type other than Material or Mechanization gets the work title.
            get => PredefinedResourceType switch
            {
                PredefinedResourceType.Material => "Ресурси тип 'Материали'",
                PredefinedResourceType.Mechanization => "Ресурси тип 'Механизация'",
                _ => "Ресурси тип 'Труд'"
            };
        }

        /// <summary>
        /// Видимостите при избиране на работа.
        /// </summary>
        public System.Windows.Visibility WorkGridVisibility
        {
            // Each grid is visible only when the type equals its own kind, so for the three known
            // kinds exactly one of the grids sharing the same cell is shown and the others
            // collapse.
            get => PredefinedResourceType == PredefinedResourceType.Work ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Видимостите при избиране на материали.
        /// </summary>
        public System.Windows.Visibility MaterialGridVisibility
        {
            get => PredefinedResourceType == PredefinedResourceType.Material ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Видимостите при избиране на механизация.
        /// </summary>
        public System.Windows.Visibility MechanizationGridVisibility
        {
            get => PredefinedResourceType == PredefinedResourceType.Mechanization ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Представя търсения текст от потребителя.
        /// </summary>
        public string SearchCriteria
        {
            get => _searchCriteria;
            // The text is lowercased on the way in, so the filters only have to lowercase the
            // codes and names: typing "PIPE" stores "pipe", which matches the name "Steel Pipe".
            // UpdateSearch then refreshes the list.
            set => SetProperty(ref _searchCriteria, value.ToLower(), UpdateSearch);
        }

        /// <summary>
        /// Проверява дали текстовото поле е празно.
        /// </summary>
        public bool IsSearchCriteriaEmpty => string.IsNullOrEmpty(SearchCriteria);

        /// <summary>
        /// Базата с данни за Труд.
        /// </summary>
        public IEnumerable<PredefinedWork> WorkBase => string.IsNullOrEmpty(SearchCriteria) ? PredefinedResources.WorkBase :
            PredefinedResources.WorkBase.Where(w => w.Code.ToLower().Contains(SearchCriteria) ||
            w.Name.ToLower().Contains(SearchCriteria));

        /// <summary>
        /// Базата с данни за Материал.
        /// </summary>
        public IEnumerable<PredefinedMaterial> MaterialBase => string.IsNullOrEmpty(SearchCriteria) ? PredefinedResources.MaterialBase :
            PredefinedResources.MaterialBase.Where(m => m.Code.ToLower().Contains(SearchCriteria) ||
            m.Name.ToLower().Contains(SearchCriteria));

        /// <summary>
        /// Базата с данни за Механизация.
        /// </summary>
        public IEnumerable<PredefinedMechanization> MechanizationBase => string.IsNullOrEmpty(SearchCriteria) ? PredefinedResources.MechanizationBase :
            PredefinedResources.MechanizationBase.Where(m => m.Code.ToLower().Contains(SearchCriteria) ||
            m.Name.ToLower().Contains(SearchCriteria));

        /// <summary>
        /// Представя текущо избраният Труд
        /// </summary>
        public PredefinedWork SelectedWork
        {
            get => _selectedWork;
            // Setting any selection re-queries both commands, because Add and Copy each become
            // available once one of the three selections is non-null.
            set => SetProperty(ref _selectedWork, value, RaiseAllCommands);
        }

        /// <summary>
        /// Представя текущо избраният Материал
        /// </summary>
        public PredefinedMaterial SelectedMaterial
        {
            get => _selectedMaterial;
            set => SetProperty(ref _selectedMaterial, value, RaiseAllCommands);
        }

        /// <summary>
        /// Представя текущо избраният Механизация
        /// </summary>
        public PredefinedMechanization SelectedMechanization
        {
            get => _selectedMechanization;
            set => SetProperty(ref _selectedMechanization, value, RaiseAllCommands);
        }

        /// <summary>
        /// Дподава ресурсите
        /// </summary>
        public HomeCommand AddResourceCommand { get; set; }

        /// <summary>
        /// Копира ресурсите.
        /// </summary>
        public HomeCommand CopyResourceCommand { get; set; }

        /// <summary>
        /// Настройва полетата на командите.
        /// </summary>
        public PredefinedResourcesViewModel(EstimatingModel estimatingModel, PredefinedResources predefinedResources)
        {
            EstimatingModel = estimatingModel;
            // The subscription lets Add react when the estimate's selected row changes outside
            // this dialog.
            EstimatingModel.PropertyChanged += OnEstimatingModelPropertyChanged;

            PredefinedResources = predefinedResources;

            //Инициализира командите.
            AddResourceCommand= new HomeCommand(AddResourceExecute, AddResourceCanExecute);
            CopyResourceCommand= new HomeCommand(CopyResourceExecute, CopyResourceCanExecute);

            // Work is the default, and the view's constructor sets the requested type right after
            // this.
            PredefinedResourceType = PredefinedResourceType.Work;//По подразбиране да се зареди.

            // The files are loaded into the PredefinedResources object passed in, clearing what it
            // held, so anything else holding that object sees the new lists. This call is not
            // inside TryExecute, so a missing or unreadable file throws out of the constructor.
            LoadPredefinedResourcesHelper.LoadFromCryptFiles(PredefinedResources,
                PEResourceContent.ResourceContent.WorkDataBasePath,
                PEResourceContent.ResourceContent.MaterialDataBasePath,
                PEResourceContent.ResourceContent.MechanizationDataBasePath);
        }

        /// <summary>
        /// Обработва евента за промяна на данните в "EstimatingModel"
        /// </summary>
        private void OnEstimatingModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            //Ако се промени "SelectedRow" Проверява дали новият ред е "RowWork".
            if (e.PropertyName == nameof(EstimatingModel.SelectedRow))
            {
                // Only Add depends on the selected row, so only Add is re-queried; Copy is
                // unaffected.
                AddResourceCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Командата Добави е изпълнена, добавя ред с нова работа.
        /// </summary>
        private void AddResourceExecute()
        {
            TryExecute.ThisCode(() =>
            {
                // Only the selection that matches the current type is used, even if the other
                // kinds still hold an earlier selection. Converting work also takes the estimate's
                // RecommendedHourPrice, while material and mechanization need no second argument.
                // The new resource is appended to the selected row's analysis.
                switch (PredefinedResourceType)
                {
                    case PredefinedResourceType.Work:
                        var tempRow = PredefinedResourcesHelper.ToResource(SelectedWork, EstimatingModel.RecommendedHourPrice);
                        EstimatingModel.SelectedRow.RowAnalisys.Resources.Add(tempRow);//Добавя работата в реда.
                        break;
                    case PredefinedResourceType.Material:
                        var tempMaterial = PredefinedResourcesHelper.ToResource(SelectedMaterial);
                        EstimatingModel.SelectedRow.RowAnalisys.Resources.Add(tempMaterial);//Добавя материала в реда.
                        break;
                    case PredefinedResourceType.Mechanization:
                        var tempMechainzation = PredefinedResourcesHelper.ToResource(SelectedMechanization);
                        EstimatingModel.SelectedRow.RowAnalisys.Resources.Add(tempMechainzation);//Добавя механизацията в реда.
                        break;
                }
            });
        }

        /// <summary>
        /// Командата Добави може да се извика само, когато е избран "RowWork".
        /// </summary>
        private bool AddResourceCanExecute()
        {
            // Add needs a selected row that satisfies SelectedRowIsRowModel, because the resource
            // goes into that row's analysis, and it also needs a selection of any kind.
            return EstimatingModel.ConditionsExtension.SelectedRowIsRowModel &&
                (SelectedWork != null || SelectedMaterial != null || SelectedMechanization != null);
        }

        /// <summary>
        /// Командата Копирай е изпълнена.
        /// </summary>
        private void CopyResourceExecute()
        {
            //Вместо събитието за копиране на текст се използва ClipboardServices за да съхранява данни, които не могат лесно да се конвертират в текст.
            TryExecute.ThisCode(() =>
            {
                // Each case builds a fresh resource from the selection in the same way Add does,
                // and places a CloneThis copy of it on the clipboard.
                switch (PredefinedResourceType)
                {
                    case PredefinedResourceType.Work:
                        ClipboardServices.SetData(PredefinedResourcesHelper.ToResource(SelectedWork,
                            EstimatingModel.RecommendedHourPrice).CloneThis());
                        break;
                    case PredefinedResourceType.Material:
                        ClipboardServices.SetData(PredefinedResourcesHelper.ToResource(SelectedMaterial).CloneThis());
                        break;
                    case PredefinedResourceType.Mechanization:
                        ClipboardServices.SetData(PredefinedResourcesHelper.ToResource(SelectedMechanization).CloneThis());
                        break;
                }
            });
        }

        /// <summary>
        /// Командата Копирай може да се извика само, когато е избран "RowWork".
        /// </summary>
        private bool CopyResourceCanExecute()
        {
            // Copy does not look at the estimate row, so it is available with no row selected as
            // long as something is chosen in any grid.
            return SelectedWork != null || SelectedMaterial != null || SelectedMechanization != null;
        }

        /// <summary>
        /// Обновава видмистта на гридовете при промяна.
        /// </summary>
        private void UpdateResourceType()
        {
            // Title and the three visibility properties are computed getters with no backing
            // field, so the bindings re-read them only when these notifications are raised after a
            // type switch.
            OnPropertysChanged(
                nameof(Title),
                nameof(WorkGridVisibility),
                nameof(MaterialGridVisibility),
                nameof(MechanizationGridVisibility));
        }

        /// <summary>
        /// Ръководи търсенето.
        /// </summary>
        private void UpdateSearch()
        {
            TryExecute.ThisCode(() => 
            {
                // Each list property is recomputed on every read. With an empty search it returns
                // the whole collection; otherwise it returns a deferred Where that matches the
                // text anywhere in the code or the name. Only the current type's list is
                // re-announced and given a new selection, and the other lists are left as they
                // are.
                if (PredefinedResourceType == PredefinedResourceType.Work)
                {
                    OnPropertyChanged(nameof(WorkBase));
                    // The first match is selected automatically, so Add or Copy can be used
                    // straight after typing. When nothing matches, FirstOrDefault gives null.
                    SelectedWork = WorkBase.FirstOrDefault();
                }

                if (PredefinedResourceType == PredefinedResourceType.Material)
                {
                    OnPropertyChanged(nameof(MaterialBase));
                    SelectedMaterial = MaterialBase.FirstOrDefault();
                }

                if (PredefinedResourceType == PredefinedResourceType.Mechanization)
                {
                    OnPropertyChanged(nameof(MechanizationBase));
                    SelectedMechanization = MechanizationBase.FirstOrDefault();
                }

                // IsSearchCriteriaEmpty is computed from the text, so its binding needs this
                // explicit notification.
                OnPropertyChanged(nameof(IsSearchCriteriaEmpty));
                // Both commands are re-queried once more at the end, after the list and the
                // selection have changed.
                RaiseAllCommands();
            });
           
        }

        /// <summary>
        /// Подава исканите на всички команди, в случай, че параметрите се променят.
        /// </summary>
        private void RaiseAllCommands()
        {
            AddResourceCommand.RaiseCanExecuteChanged();
            CopyResourceCommand.RaiseCanExecuteChanged();
        }
    }
}
