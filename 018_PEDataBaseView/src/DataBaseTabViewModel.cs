/*
 * Holds the price-database groups and predefined resources for the database tab, and opens the
 * windows that show them. Loading builds the groups from the content path, applies licence-based
 * enabling, creates the predefined resources and then raises DataBaseLoaded. Reloading rebuilds
 * only the user groups on the existing model. The three commands open the index window, a book
 * window for one group, or a predefined-resources window. Their CanExecute state is refreshed
 * through the property setters whenever the loaded data changes, and a window that is already open
 * is activated by its header instead of being opened again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PEAccessService;
using DataBaseReader = PECommon.Helpers.DataBaseReader;
using PECommon.Services;
using PECore;
using EldaRia;
using PEModel;
using PEResourceView;

namespace PEDataBaseView;

public class DataBaseTabViewModel : ViewModelBase
{
	public delegate void LoadDataBaseEventHandler(object sender, EventArgs e);

	private EstimatingModel _estimatingModel;

	private PEDataBaseModel.GroupsModel _groupdatabase;

	private PEDataBaseModel.PredefinedResources _predefinedResources;

	private PEDimesionService.DimensionService _dimensionService;

	public EstimatingModel EstimatingModel
	{
		get
		{
			return _estimatingModel;
		}
		set
		{
			SetProperty(ref _estimatingModel, value, null, "EstimatingModel");
		}
	}

	public PEDataBaseModel.GroupsModel GroupsDataBase
	{
		get
		{
			return _groupdatabase;
		}
		set
		{
			// The null check on the command matters because the constructor assigns this property
			// before any command exists.
			if (SetProperty(ref _groupdatabase, value, null, "GroupsDataBase") && RunIndexsCommand != null)
			{
				RunIndexsCommand.RaiseCanExecuteChanged();
			}
		}
	}

	public PEDataBaseModel.PredefinedResources PredefinedResources
	{
		get
		{
			return _predefinedResources;
		}
		set
		{
			if (SetProperty(ref _predefinedResources, value, null, "PredefinedResources") && ShowPredefinedResourcesCommand != null)
			{
				ShowPredefinedResourcesCommand.RaiseCanExecuteChanged();
			}
		}
	}

	public event LoadDataBaseEventHandler DataBaseLoaded;

	public virtual void OnDataBaseLoaded(EventArgs e)
	{
		this.DataBaseLoaded?.Invoke(this, e);
	}

	public HomeCommand RunIndexsCommand { get; set; }

	public HomeCommand<PEDataBaseModel.GroupModel> RunDataBaseCommand { get; set; }

	public HomeCommand<string> ShowPredefinedResourcesCommand { get; set; }

	public DataBaseTabViewModel(EstimatingModel estimatingModel, PEDimesionService.DimensionService dimensionService)
	{
		EstimatingModel = estimatingModel;
		GroupsDataBase = null;
		PredefinedResources = null;
		_dimensionService = dimensionService;
		// The index command stays disabled until a groups model with an index database has been
		// loaded; assigning GroupsDataBase later re-evaluates it through the setter.
		RunIndexsCommand = new HomeCommand(RunIndexExecute, () => GroupsDataBase != null && GroupsDataBase.IndexDataBase != null);
		RunDataBaseCommand = new HomeCommand<PEDataBaseModel.GroupModel>(RunDataBaseExecute, RunDataBaseCanExecute);
		ShowPredefinedResourcesCommand = new HomeCommand<string>(ShowPredefinedResourcesExecute, ShowPredefinedResourcesCanExecute);
		// Every licence change re-runs the enabling pass over whatever groups are loaded at that
		// moment.
		UserHelper.LicenseChanged += ActivateDataBase;
	}

	private DataBaseReader.Constructor<PEDataBaseModel.GroupsModel, string> constructor = new DataBaseReader.Constructor<PEDataBaseModel.GroupsModel, string>();

	private DataBaseReader.GroupsBuilder builder = new DataBaseReader.GroupsBuilder();

	public void BeginLoadDataBases()
	{
		TryExecute.ThisCode(delegate
		{
			StartupTrace.Step("Фон: зареждане на базите с анализи - начало");
			PEDataBaseModel.GroupsModel groupsModel = constructor.Construct(builder, DataBaseContent.DataBaseContentPath);
			// GroupsDataBase must be assigned before ActivateDataBase, which returns early while
			// it is null, and PredefinedResources before OnDataBaseLoaded, so subscribers see both
			// in place.
			GroupsDataBase = groupsModel;
			ActivateDataBase();
			PredefinedResources = new PEDataBaseModel.PredefinedResources();
			OnDataBaseLoaded(EventArgs.Empty);
			StartupTrace.Step("Фон: базите с анализи са заредени");
		});
	}

	public void BeginReloadUserDataBases()
	{
		// Reloading needs an existing model to rebuild from, so before the first load this does
		// nothing.
		if (GroupsDataBase != null)
		{
			TryExecute.ThisCode(delegate
			{
				StartupTrace.Step("Фон: презареждане на потребителските бази - начало");
				// The rebuilt model is assigned back through the setter so command state
				// refreshes, and enabling is applied again to the groups it now holds.
				GroupsDataBase = builder.RebuildUserGroups(GroupsDataBase);
				ActivateDataBase();
				StartupTrace.Step("Фон: потребителските бази са презаредени");
			});
		}
	}

	/// <summary>
	/// Resets every group to disabled, then enables all of them only when UserHelper.IsPE4Active is
	/// true; there is no per-group choice, so the result is all on or all off.
	/// </summary>
	private void ActivateDataBase()
	{
		if (GroupsDataBase == null)
		{
			return;
		}
		foreach (PEDataBaseModel.GroupModel group in GroupsDataBase.GroupsList)
		{
			group.Enabled = false;
		}
		if (UserHelper.IsPE4Active)
		{
			foreach (PEDataBaseModel.GroupModel group in GroupsDataBase.GroupsList)
			{
				group.Enabled = true;
			}
		}
	}

	private void RaiseDataBase()
	{
		GroupsDataBase?.RaiseAll();
	}

	private void RunIndexExecute()
	{
		TryExecute.ThisCode(delegate
		{
			// The header matches the Title in IndexView.xaml, so a new window is created only when
			// the index data exists and no matching window was activated.
			if (GroupsDataBase != null && GroupsDataBase.IndexDataBase != null && !OpenWindowsService.ActivateByHeader("Индексна база данни"))
			{
				// The groups go in as a getter rather than a value, so the window reads whatever
				// model BeginReloadUserDataBases has assigned since it opened.
				new IndexView(EstimatingModel, () => GroupsDataBase, _dimensionService).Show();
			}
		});
	}

	public IndexViewModel CreateIndexViewModel()
	{
		return new IndexViewModel(EstimatingModel, () => GroupsDataBase, _dimensionService);
	}

	public void OpenIndex(string query, ICollection<string> unselectedGroupKeys, PEDataBaseModel.IndexedCMPModel select)
	{
		TryExecute.ThisCode(delegate
		{
			if (GroupsDataBase != null && GroupsDataBase.IndexDataBase != null)
			{
				// Reuses the first open IndexView whatever its header, restoring it from minimized
				// before activating, so the search goes into that window rather than a new one.
				IndexView indexView = System.Windows.Application.Current.Windows.OfType<IndexView>().FirstOrDefault();
				if (indexView == null)
				{
					indexView = new IndexView(EstimatingModel, () => GroupsDataBase, _dimensionService);
					indexView.Show();
				}
				else
				{
					if (indexView.WindowState == System.Windows.WindowState.Minimized)
					{
						indexView.WindowState = System.Windows.WindowState.Normal;
					}
					indexView.Activate();
				}
				indexView.ShowSearch(query, unselectedGroupKeys, select);
			}
		});
	}

	private void RunDataBaseExecute(PEDataBaseModel.GroupModel dataBaseModel)
	{
		TryExecute.ThisCode(delegate
		{
			// Book windows are looked up by the group code followed by a colon; when
			// ActivateByHeader reports a match, no new BookView is created.
			if (!OpenWindowsService.ActivateByHeader(dataBaseModel.Code + ":"))
			{
				new BookView(EstimatingModel, dataBaseModel, _dimensionService).Show();
			}
		});
	}

	private bool RunDataBaseCanExecute(PEDataBaseModel.GroupModel dataBaseModel)
	{
		if (dataBaseModel != null)
		{
			return dataBaseModel != null;
		}
		return false;
	}

	private void ShowPredefinedResourcesExecute(string predefinedResourceType)
	{
		TryExecute.ThisCode(delegate
		{
			// Enum.Parse throws on an unknown name, which the CanExecute check screens out; a
			// numeric string such as "1" also parses.
			PredefinedResourceType resourceType = (PredefinedResourceType)Enum.Parse(typeof(PredefinedResourceType), predefinedResourceType);
			// Any value other than Material or Mechanization, including Work, falls to the
			// labour header used for the open-window lookup.
			string headerText = resourceType switch
			{
				PredefinedResourceType.Material => "Ресурси тип 'Материали'", 
				PredefinedResourceType.Mechanization => "Ресурси тип 'Механизация'", 
				_ => "Ресурси тип 'Труд'", 
			};
			if (!OpenWindowsService.ActivateByHeader(headerText))
			{
				new PredefinedResourcesView(new PredefinedResourcesViewModel(EstimatingModel, PredefinedResources), resourceType).Show();
			}
		});
	}

	private bool ShowPredefinedResourcesCanExecute(string predefinedResourceType)
	{
		PredefinedResourceType result = PredefinedResourceType.Work;
		if (PredefinedResources == null)
		{
			return false;
		}
		// This TryParse overload is case-sensitive, so once PredefinedResources is loaded
		// "Material" enables the command while "material" disables it.
		return Enum.TryParse<PredefinedResourceType>(predefinedResourceType, out result);
	}
}
