/*
 * Switches the main window between the estimate and the secondary documents, such as databases,
 * quantities, schedule, acts, detail and scripts, inside one frame. Each document is created once,
 * registered with FileSystemViewModel, and supplies a SecondaryMode with its tabs, view, status
 * view, key bindings and undo and redo commands. EnterSecondaryMode hides the estimate, saves its
 * bindings on the first switch away, and swaps in the mode's. LeaveSecondaryMode puts them back
 * and shows the current subprogram again. Both keep _activeSecondaryMode, which the main file
 * reads for script targets and the transfer bar.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using PEAccessService;
using PEActingView;
using PEAnalysisPanel;
using PECommon.Services;
using PEFiles;
using PEDataBaseModel;
using PEDataBaseView;
using PEModel;
using EldaDor;
using EldaDorView;
using PESettingsView;
using SysaRioView;
using PETheme.Controls;
using VelsaVo;
using VelsaVoEditing;

namespace ProjectEstimator.MainView
{
    public partial class MainView
    {
        private void CreateDataBaseDocument()
        {
            _dataBaseDocument = new DataBaseDocument(this);
            FileSystemViewModel.RegisterSecondaryDocument(_dataBaseDocument);
            // The manager's publish dialog hook points at this document's method.
            DataBaseManagerViewModel.RunPublishDialog = _dataBaseDocument.RunPublishDialog;

            // A second watch on the Backstage flag, used to reload user databases when it closes.
            DependencyPropertyDescriptor
                .FromProperty(Ribbon.IsBackstageOpenProperty, typeof(Ribbon))
                .AddValueChanged(this.ribbonView, OnBackstageOpenChanged);
        }

        /// <summary>
        /// При затваряне на Backstage презарежда потребителските бази, ако има чакащи промени.
        /// </summary>
        void OnBackstageOpenChanged(object sender, EventArgs e)
        {
            ApplyWindowBackground();

            // It acts only when the Backstage closes with pending changes. The flag is cleared
            // before reloading, so one batch of changes causes one reload.
            if (this.ribbonView.IsBackstageOpen || !DataBaseManagerViewModel.HasPendingChanges)
                return;

            DataBaseManagerViewModel.HasPendingChanges = false;
            if (this.DataBaseTabViewModel != null)
                this.DataBaseTabViewModel.BeginReloadUserDataBases();
        }

        /// <summary>
        /// Runs in the constructor before CreatePluginHost, so script contexts and reveals can find
        /// these documents.
        /// </summary>
        private void CreateSecondaryDocuments()
        {
            _quantitiesDocument = new QuantitiesDocument(this);
            _scheduleDocument = new ScheduleDocument(this);
            FileSystemViewModel.RegisterSecondaryDocument(_quantitiesDocument);
            FileSystemViewModel.RegisterSecondaryDocument(_scheduleDocument);
            CreateDataBaseDocument();
            _actsDocument = new ActsDocument(this);
            FileSystemViewModel.RegisterSecondaryDocument(_actsDocument);
            _detailDocument = new DetailDocument(this);
            FileSystemViewModel.RegisterSecondaryDocument(_detailDocument);
            _scriptsDocument = new ScriptsDocument(this);
            FileSystemViewModel.RegisterSecondaryDocument(_scriptsDocument);

            // The New page gets every document so it can start any of them.
            NewBackstage.SetDocuments(_dataBaseDocument, _quantitiesDocument, _scheduleDocument,
                _scriptsDocument, _actsDocument, _detailDocument);
        }

        /// <summary>
        /// One main-window frame for secondary programs. The estimate ribbon is put aside only -
        /// its tabs, input bindings, ribbon title and undo/redo are exchanged, never recreated.
        /// </summary>
        internal void EnterSecondaryMode(SecondaryMode mode)
        {
            // Tabs are inserted once at the front of the ribbon; later entries only change their
            // visibility.
            if (!mode.AreTabsInserted)
            {
                mode.AreTabsInserted = true;
                for (int i = 0; i < mode.Tabs.Count; i++)
                    this.ribbonView.Items.Insert(i, mode.Tabs[i]);
            }

            // Прозорците на скриптовете на сметката се затварят.
            OnScriptSourceClosed(EstimateScriptKey);
            OnScriptSourceClosed(EstimateScheduleScriptKey);

            // Клавишите, заглавието и Undo/Redo на сметката се запомнят при първото влизане.
            if (_activeSecondaryMode == null)
            {
                _estimateInputBindings = new List<InputBinding>();
                foreach (InputBinding binding in this.InputBindings)
                    _estimateInputBindings.Add(binding);

                _estimateTitleBinding = BindingOperations.GetBindingBase(this.ribbonView, Ribbon.TitleProperty);
                _estimateUndoBinding = BindingOperations.GetBindingBase(this.UndoButton, Button.CommandProperty);
                _estimateRedoBinding = BindingOperations.GetBindingBase(this.RedoButton, Button.CommandProperty);
            }
            else if (_activeSecondaryMode != mode)
            {
                // Moving from one secondary mode to another hides the old mode's tabs.
                foreach (RibbonTab tab in _activeSecondaryMode.Tabs)
                    tab.Visibility = Visibility.Collapsed;
            }
            _activeSecondaryMode = mode;

            this.InputBindings.Clear();
            foreach (InputBinding binding in _estimateInputBindings)
            {
                // Клавишите за файл важат навсякъде; Ctrl+Z/Y само при сметката.
                if (IsFileCommand(binding.Command))
                    this.InputBindings.Add(binding);
            }
            if (mode.InputBindings != null)
            {
                foreach (InputBinding binding in mode.InputBindings)
                    this.InputBindings.Add(binding);
            }

            this.UndoButton.Command = mode.UndoCommand;
            this.RedoButton.Command = mode.RedoCommand;
            SetEstimateViewVisibility(Visibility.Collapsed);

            this.SecondaryDocumentHost.Content = mode.View;
            this.SecondaryStatusHost.Content = mode.StatusView;
            foreach (RibbonTab tab in mode.Tabs)
                tab.Visibility = Visibility.Visible;
            this.SecondaryDocumentHost.Visibility = Visibility.Visible;
            this.SecondaryStatusBar.Visibility = Visibility.Visible;
            UpdateTitleSearchVisibility();

            // The mode is expected to bring at least one tab, which is selected.
            this.ribbonView.SelectedItem = mode.Tabs[0];

            if (mode.SetLicense != null)
                mode.SetLicense(UserHelper.IsPE4Active);

            UpdateTransferBar();
        }

        internal void LeaveSecondaryMode(SecondaryMode mode)
        {
            // A call for a mode that is not active does nothing, so a late leave from a closed
            // document cannot undo a newer switch.
            if (mode == null || _activeSecondaryMode != mode)
                return;
            _activeSecondaryMode = null;

            this.InputBindings.Clear();
            foreach (InputBinding binding in _estimateInputBindings)
                this.InputBindings.Add(binding);

            // Restore rebinds a saved binding, or clears the property when none was saved, which
            // replaces any title set by SetSecondaryTitle.
            Restore(this.ribbonView, Ribbon.TitleProperty, _estimateTitleBinding);
            Restore(this.UndoButton, Button.CommandProperty, _estimateUndoBinding);
            Restore(this.RedoButton, Button.CommandProperty, _estimateRedoBinding);

            foreach (RibbonTab tab in mode.Tabs)
                tab.Visibility = Visibility.Collapsed;
            this.SecondaryDocumentHost.Visibility = Visibility.Collapsed;
            this.SecondaryStatusBar.Visibility = Visibility.Collapsed;
            UpdateTitleSearchVisibility();
            SetEstimateViewVisibility(Visibility.Visible);
            // Завръщащата се сметка отваря текущия си подпрограмен изглед -
            // по-късна негова смяна минава през ViewStateViewModel.PropertyChanged.
            ApplySubProgram(ViewStateViewModel.SelectedSubProgram);
        }

        internal void SetSecondaryTitle(SecondaryMode mode, string title)
        {
            // Only the active mode can change the title.
            if (mode != null && _activeSecondaryMode == mode)
                this.ribbonView.Title = title;
        }

        internal void SelectSecondaryTab(SecondaryMode mode, RibbonTab tab)
        {
            if (mode != null && _activeSecondaryMode == mode && tab != null)
                this.ribbonView.SelectedItem = tab;
        }

        private void SetEstimateViewVisibility(Visibility visibility)
        {
            this.MainDocking.Visibility = visibility;
            this.EstimateStatusBar.Visibility = visibility;
            // Showing the estimate leaves the tabs alone, because ApplySubProgram picks which of
            // them are visible.
            if (visibility == Visibility.Visible)
                return;

            this.RowsTab.Visibility = visibility;
            this.ResourcesTab.Visibility = visibility;
            this.EstimatingInformationTab.Visibility = visibility;
            this.AdditionalValuesTab.Visibility = visibility;
            this.ExportTab.Visibility = visibility;
            this.DataBaseTab.Visibility = visibility;
            this.ViewTab.Visibility = visibility;
            this.HelpTab.Visibility = visibility;
            this.ActsTab.Visibility = visibility;
            this.ActingExportTab.Visibility = visibility;
            this.ActingHelpTab.Visibility = visibility;
            this.ScheduleTab.Visibility = visibility;
            this.ScheduleCalculationsTab.Visibility = visibility;
            this.ScheduleViewTab.Visibility = visibility;
            this.ScheduleHelpTab.Visibility = visibility;
            ApplyScriptsTabsVisibility();
        }

        private bool IsFileCommand(ICommand command)
        {
            // Commands are compared by reference with the file view model's commands.
            return command == FileSystemViewModel.NewFileCommand
                || command == FileSystemViewModel.SaveCommand
                || command == FileSystemViewModel.OpenFileCommand;
        }

        private static void Restore(DependencyObject target, DependencyProperty property, BindingBase binding)
        {
            if (binding != null)
                BindingOperations.SetBinding(target, property, binding);
            else
                target.ClearValue(property);
        }
    }
}
