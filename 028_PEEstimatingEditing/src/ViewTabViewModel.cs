/*
 * Holds the state and commands behind the ribbon view tab: which table is shown, how deep estimate
 * rows are expanded, which open windows can be activated or closed, which analysis, notes and
 * result panels are visible, and which sub program is active. It reads rows and tables from the
 * EstimatingModel it is built with and listens to that model's property changes to refresh command
 * availability and the table list. Several read-only flags are derived from panel and mode fields,
 * so their change notifications are raised from the setters they depend on. The view calls
 * UpdateOpenWindows to pull a fresh window list from OpenWindowsService.
 */
using PECommon.Services;
using PECore;
using PEModel;
using PESettings;
using PETableService;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace PEEstimatingEditing
{
  public class ViewTabViewModel : ViewModelBase
  {
    private EstimatingModel            _estimatingModel;
    private TableBase?                 _selectedTable;
    private bool                       _isTableFilterEnabled;
    private bool                       _isAnalysBarExpanded;
    private bool                       _isTotalResultExpanded;
    private bool                       _isUnitResultExpanded;
    private bool                       _isTimeResultExpanded;
    private bool                       _isAnalysBarFilterEnabled;
    private bool                       _isNotesBarExpanded;
    private SubProgramType             _selectedSubProgram;
    /// <summary>
    /// Panel flags saved when leaving estimating mode and put back on return; only
    /// SwitchSubProgramExecute writes them.
    /// </summary>
    private bool                       _storedIsAnalysBarExpanded;
    private bool                       _storedIsNotesBarExpanded;
    private bool                       _storedIsTotalResultExpanded;
    private bool                       _storedIsUnitResultExpanded;
    private bool                       _storedIsTimeResultExpanded;

    /// <summary>
    /// Stays null until UpdateOpenWindows first runs, which is why IsWindowsCollectionNotEmpty
    /// checks for null.
    /// </summary>
    private ObservableCollection<OpenWindowViewModel>? _openWindows;

    public EstimatingModel              EstimatingModel               { get { return _estimatingModel; } set { SetProperty(ref _estimatingModel, value); } }
    public EditModel                    EditSettings                  { get { return Settings.EditSettings; } }
    public HomeCommand                  ReturnStandardTable           { get; set; }
    public HomeCommand<string>          ExpandToLavelCommand          { get; set; }
    public HomeCommand                  ExpandSelectedCloneCommand    { get; set; }
    public HomeCommand                  CollapseSelectedCloneCommand  { get; set; }
    public HomeCommand<OpenWindowViewModel?> OpenWindowCommand        { get; set; }
    public HomeCommand                  CloseAllWindowsCommand        { get; set; }
    public HomeCommand                  ShowHideAnalysisCommand       { get; set; }
    public HomeCommand<string>          SwitchSubProgramCommand       { get; set; }


    /// <summary>
    /// Not cached: every read asks TableService again, so raising a change for this property makes
    /// bindings fetch a fresh collection, as done after CustomResourcesModel changes and in
    /// ReturnStandardTableExecute.
    /// </summary>
    public ObservableCollection<TableBase> AllTables
    {
      get
      {
        return TableService.GetTables(_estimatingModel);
      }
    }    

    public TableBase? SelectedTable  
    {     
      get
      {
        return _selectedTable;
      }           
      set 
      {        
        // Passes SetPropertyIf the condition that the new table is non-null and visible; with an
        // empty table list the constructor supplies null here.
        SetPropertyIf(value != null && value.IsVisible, ref _selectedTable, value);
      }
    }

    public bool IsTableFilterEnabled  
    {     
      get
      {
        return _isTableFilterEnabled;
      }           
      set 
      {        
        SetProperty(ref _isTableFilterEnabled, value);
      }
    }

    public bool IsAnalysBarExpanded  
    {     
      get
      {
        return _isAnalysBarExpanded;
      }           
      set 
      {        
        // Analysis and notes bars are kept mutually exclusive: turning one on turns the other off,
        // while turning one off leaves the other as it is.
        if (SetProperty(ref _isAnalysBarExpanded, value) && value == true)
        {
          IsNotesBarExpanded = false;
        }
      }
    }

    public bool IsTotalResultExpanded  
    {     
      get
      {
        return _isTotalResultExpanded;
      }           
      set 
      {        
        // Each result flag also raises IsAllResultPannelsHide, which is derived from all three,
        // together with the name SelectedResultPanel.
        SetProperty(ref _isTotalResultExpanded, value, () => OnPropertysChanged(nameof(IsAllResultPannelsHide), "SelectedResultPanel"));
      }
    }

    public bool IsUnitResultExpanded  
    {     
      get
      {
        return _isUnitResultExpanded;
      }           
      set 
      {        
        SetProperty(ref _isUnitResultExpanded, value, () => OnPropertysChanged(nameof(IsAllResultPannelsHide), "SelectedResultPanel"));
      }
    }

    public bool IsTimeResultExpanded  
    {     
      get
      {
        return _isTimeResultExpanded;
      }           
      set 
      {        
        SetProperty(ref _isTimeResultExpanded, value, () => OnPropertysChanged(nameof(IsAllResultPannelsHide), "SelectedResultPanel"));
      }
    }

    public bool IsAllResultPannelsHide  
    {     
      get
      {
        // True when at least one of the three result panels is expanded, false only when all three
        // are collapsed.
        return IsTotalResultExpanded || IsUnitResultExpanded || IsTimeResultExpanded;
      }           
    }

    public bool IsAnalysBarFilterEnabled  
    {     
      get
      {
        return _isAnalysBarFilterEnabled;
      }           
      set 
      {        
        SetProperty(ref _isAnalysBarFilterEnabled, value);
      }
    }

    public bool IsNotesBarExpanded  
    {     
      get
      {
        return _isNotesBarExpanded;
      }           
      set 
      {        
        if (SetProperty(ref _isNotesBarExpanded, value) && value == true)
        {
          IsAnalysBarExpanded = false;
        }
      }
    }

    public SubProgramType SelectedSubProgram  
    {     
      get
      {
        return _selectedSubProgram;
      }           
      set 
      {        
        // The three mode flags are computed from this value, so their notifications are raised
        // together with it.
        SetProperty(ref _selectedSubProgram, value, () => OnPropertysChanged(nameof(IsEstimatingMode), nameof(IsActingMode), nameof(IsSchedulingMode)));
      }
    }

    public bool IsEstimatingMode  
    {     
      get
      {
        return SelectedSubProgram == SubProgramType.Estimating; 
      }             
    }

    public bool IsActingMode  
    {     
      get
      {
        return SelectedSubProgram == SubProgramType.Acting; 
      }             
    }

    public bool IsSchedulingMode  
    {     
      get
      {
        return SelectedSubProgram == SubProgramType.Scheduling; 
      }             
    }

    public ObservableCollection<OpenWindowViewModel>? OpenWindows
    {
      get
      {
        return _openWindows;
      }
      set
      {
        SetProperty(ref _openWindows, value, () => OnPropertyChanged(nameof(IsWindowsCollectionNotEmpty)));
      }
    }

    public bool IsWindowsCollectionNotEmpty  
    {
      get
      {
        return OpenWindows != null && OpenWindows.Count() > 0;
      }
    }

    public ViewTabViewModel(EstimatingModel estimatingModel)
    {
      EstimatingModel               = estimatingModel;
      // The handler keeps the expand and collapse commands and the table list in step with the
      // model.
      EstimatingModel.PropertyChanged += OnEstimatingModelPropertyChanged;

      ReturnStandardTable           = new HomeCommand(ReturnStandardTableExecute, ReturnStandardTableCanExecute);
      ExpandToLavelCommand          = new HomeCommand<string>(ExpandToLavelExecute, ExpandToLavelCanExecute);
      ExpandSelectedCloneCommand    = new HomeCommand(ExpandSelectedCloneExecute, ExpandSelectedCloneCanExecute);
      CollapseSelectedCloneCommand  = new HomeCommand(CollapseSelectedCloneExecute, CollapseSelectedCloneCanExecute);
      OpenWindowCommand             = new HomeCommand<OpenWindowViewModel?>(OpenWindowExecute, OpenWindowCanExecute);
      CloseAllWindowsCommand        = new HomeCommand(CloseAllWindowsExecute);
      ShowHideAnalysisCommand       = new HomeCommand(ShowHideAnalysisExecute);
      SwitchSubProgramCommand       = new HomeCommand<string>(SwitchSubProgramExecute);

      // Initial state: first table selected, total and unit results open, time results, analysis
      // bar and filters off; the notes bar keeps its default of false.
      SelectedTable                 = AllTables.FirstOrDefault();
      IsTableFilterEnabled          = false;
      IsAnalysBarExpanded           = false;
      IsTotalResultExpanded         = true;
      IsUnitResultExpanded          = true;
      IsTimeResultExpanded          = false;
      IsAnalysBarFilterEnabled      = false;
    }

    private void OnEstimatingModelPropertyChanged(object? sender, PropertyChangedEventArgs eventArgs)
    {
      // A new selected row changes whether expand or collapse applies, so both commands re-query
      // CanExecute.
      if (eventArgs.PropertyName == nameof(EstimatingModel.SelectedRow))
      {
        RaiseExpandCommands();
      }

      if (eventArgs.PropertyName == nameof(EstimatingModel.CustomResourcesModel))
      {
        OnPropertyChanged(nameof(AllTables));
      }
    }

    private void ReturnStandardTableExecute()
    {
      // Picks the first table returned by TableService, then re-raises AllTables so lists bound to
      // it re-read the collection.
      SelectedTable = AllTables.FirstOrDefault();
      OnPropertyChanged(nameof(AllTables));
    }

    private bool ReturnStandardTableCanExecute()
    {
      return AllTables.Any();
    }

    /// <summary>
    /// Sets every clone row at every depth: clones above the parsed level are expanded, deeper ones
    /// collapsed. For "2", top-level clones get IsExpanded true, ExpandTo with 1 expands their
    /// child clones, ExpandTo with 0 collapses grandchildren, and negative levels keep collapsing
    /// below that. "0" or a negative number collapses everything; text that is not an integer
    /// leaves rows unchanged.
    /// </summary>
    private void ExpandToLavelExecute(string stringLavel)
    {
      int lavel = 0;

      if (!(int.TryParse(stringLavel, out lavel)))
      {
        return;
      }

      // Only CloneModel rows are descended into; children of other row types are never visited.
      foreach (RowBase row in _estimatingModel.Rows)
      {
        if (row is CloneModel clone)
        {
          clone.IsExpanded = lavel > 0;
          ExpandTo(clone, lavel - 1);
        }
      }
    }

    private bool ExpandToLavelCanExecute(string lavel)
    {
      return true;
    }

    private void ExpandSelectedCloneExecute()
    {      
      // Guarded by the CanExecute below, which requires the selected row to be a collapsed clone;
      // afterwards both commands re-query so Expand disables and Collapse enables.
      _estimatingModel.SelectedRow.IsExpanded = true;
      RaiseExpandCommands();
    }

    private bool ExpandSelectedCloneCanExecute()
    {
      return _estimatingModel.ConditionsExtension.SelectedRowIsCloneModel && !_estimatingModel.SelectedRow.IsExpanded;
    }

    private void CollapseSelectedCloneExecute()
    {
      _estimatingModel.SelectedRow.IsExpanded = false;
      RaiseExpandCommands();
    }

    private bool CollapseSelectedCloneCanExecute()
    {
      return _estimatingModel.ConditionsExtension.SelectedRowIsCloneModel && _estimatingModel.SelectedRow.IsExpanded;
    }
    
    /// <summary>
    /// Activation is tried by header first; the name is used only when that returns false and the
    /// name is not empty.
    /// </summary>
    private void OpenWindowExecute(OpenWindowViewModel? openWindow)
    {
      if(!OpenWindowsService.ActivateByHeader(openWindow.Header))
      {
        if (!String.IsNullOrEmpty(openWindow.Name))
        {
          OpenWindowsService.ActivateByName(openWindow.Name);
        }
      }
    }

    private bool OpenWindowCanExecute(OpenWindowViewModel? openWindow)
    {
      return openWindow != null;
    }    

    private void CloseAllWindowsExecute()
    {
      // Raised so bindings re-evaluate whether any windows are listed after the close.
      OpenWindowsService.CloseAllWindows();
      OnPropertyChanged(nameof(IsWindowsCollectionNotEmpty));
    }

    private void ShowHideAnalysisExecute()
    {
      IsAnalysBarExpanded = !IsAnalysBarExpanded;
    }

    /// <summary>
    /// Maps "acting" and "scheduling" to their modes and any other string to estimating. Leaving
    /// estimating saves the five panel flags and hides the panels before the mode changes;
    /// returning to estimating restores them after the mode changes. A switch between acting and
    /// scheduling touches no panels, and choosing the current mode does nothing.
    /// </summary>
    private void SwitchSubProgramExecute(string subProgram)
    {
      var selectedSubProgram = SubProgramType.Estimating;
      if(subProgram == "acting")
      {
        selectedSubProgram = SubProgramType.Acting;
      }

      if (subProgram == "scheduling")
      {
        selectedSubProgram = SubProgramType.Scheduling;
      }

      if (selectedSubProgram == SelectedSubProgram)
      {
        return;
      }

      if (SelectedSubProgram == SubProgramType.Estimating)
      {
        _storedIsAnalysBarExpanded    = IsAnalysBarExpanded;
        _storedIsNotesBarExpanded     = IsNotesBarExpanded;
        _storedIsTotalResultExpanded  = IsTotalResultExpanded;
        _storedIsUnitResultExpanded   = IsUnitResultExpanded;
        _storedIsTimeResultExpanded   = IsTimeResultExpanded;
        
        IsAnalysBarExpanded           = false;
        IsNotesBarExpanded            = false;
        IsTotalResultExpanded         = false;
        IsUnitResultExpanded          = false;
        IsTimeResultExpanded          = false;
      }

      SelectedSubProgram = selectedSubProgram;

      if (selectedSubProgram == SubProgramType.Estimating)
      {
        // The saved analysis and notes flags come from the mutually exclusive setters, so at most
        // one is true and restoring one does not switch the other off.
        IsAnalysBarExpanded   = _storedIsAnalysBarExpanded;
        IsNotesBarExpanded    = _storedIsNotesBarExpanded;
        IsTotalResultExpanded = _storedIsTotalResultExpanded;
        IsUnitResultExpanded  = _storedIsUnitResultExpanded;
        IsTimeResultExpanded  = _storedIsTimeResultExpanded;
      }
    }

    private void RaiseExpandCommands()
    {
      ExpandSelectedCloneCommand.RaiseCanExecuteChanged();
      CollapseSelectedCloneCommand.RaiseCanExecuteChanged();
    }

    public void UpdateOpenWindows()
    {
      // Replaces the collection with the service's current list; IsWindowsCollectionNotEmpty is
      // raised here as well, independent of whether the setter's callback fires.
      OpenWindows = OpenWindowsService.GetOpenWindows();

      OnPropertyChanged(nameof(IsWindowsCollectionNotEmpty));
    }

    /// <summary>
    /// Recursive helper for ExpandToLavelExecute: lavel counts the levels still to expand below
    /// row, so it reaches zero one level under the last expanded one and goes negative below that.
    /// </summary>
    private void ExpandTo(RowBase row, int lavel)
    {
      foreach (RowBase r in row.Items)
      {
        if (r is CloneModel clone)
        {
          clone.IsExpanded = lavel > 0;
          ExpandTo(clone, lavel - 1);
        }
      }
    }
  }
}
