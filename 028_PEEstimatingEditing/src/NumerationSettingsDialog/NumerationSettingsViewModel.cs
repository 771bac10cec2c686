/*
 * Edits the ordered list of codes in a numeration model and shows a preview of a sample item
 * number formatted by that numeration. The preview is recomputed on every read, so the view model
 * only has to raise a change notice for CodePreview when the numeration or a code's properties
 * change. The current selection decides which list commands are enabled, and Add, Delete and the
 * Move commands change the passed-in model directly.
 */
namespace PEEstimatingEditing.NumerationSettingsDialog
{
    using System;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using PECore;
    using PEModel;

    public class NumerationSettingsViewModel : ViewModelBase, IDisposable
    {
        private NumerationModel _numeration;
        public NumerationModel Numeration
        {
            get => this._numeration;
            private set
            {
                this.SetProperty(ref this._numeration, value);
                // CodePreview depends on the numeration, so it is announced whenever the model is
                // replaced.
                OnPropertyChanged(nameof(CodePreview));
            }
        }

        private CodeModel _selectedCode;
        public CodeModel SelectedCode
        {
            get => this._selectedCode;
            set
            {
                this.SetProperty(ref this._selectedCode, value);
                // RaiseCommands runs even when the value is unchanged. The move commands depend on
                // this because they reassign the same code after moving it, and its new position
                // must re-enable or disable Up and Down.
                this.RaiseCommands();
            }
        }

        /// <summary>
        /// The sample string is not changed here. The getter formats it with the current numeration
        /// on every read, so the preview follows the latest settings.
        /// </summary>
        private string _codePreview = "2.3.1.4.5";
        public string CodePreview
        {
            get => NumerationHelper.SafeConvertCode(this._codePreview, this._numeration);
            private set => this.SetProperty(ref this._codePreview, value);
        }

        public HomeCommand AddCodeCommand { get; set; }
        public HomeCommand DeleteCodeCommand { get; set; }
        public HomeCommand MoveUpCodeCommand { get; set; }
        public HomeCommand MoveDownCodeCommand { get; set; }
        public HomeCommand AcceptCommand { get; set; }
        public HomeCommand CancelCommand { get; set; }

        public Action AcceptAction { get; set; }
        public Action CancelAction { get; set; }

        public NumerationSettingsViewModel(NumerationModel numeration)
        {
            this.Numeration = numeration;

            this.AddCodeCommand = new HomeCommand(this.AddCodeExecute);
            // Add is always enabled; Delete and the moves get CanExecute checks tied to the
            // selection.
            this.DeleteCodeCommand = new HomeCommand(this.DeleteCodeExecute, this.DeleteCodeCanExecute);
            this.MoveUpCodeCommand = new HomeCommand(this.MoveUpCodeExecute, this.MoveUpCodeCanExecute);
            this.MoveDownCodeCommand = new HomeCommand(this.MoveDownCodeExecute, this.MoveDownCodeCanExecute);

            this.AcceptCommand = new HomeCommand(this.AcceptExecute);
            this.CancelCommand = new HomeCommand(this.CancelExecute);

            // Subscribe to changes so the preview refreshes when the codes or the numeration change
            this.Numeration.Codes.CollectionChanged += this.OnCodesChanged;
            this.Numeration.PropertyChanged += this.OnCodePreviewChanged;

            // This covers only the codes present now; codes added later are picked up in
            // OnCodesChanged.
            this.InitCodesSubscriptions();
        }

        /// <summary>
        /// Keeps per-code subscriptions in step with the collection. A Move event lists the same
        /// code as both old and new, so its handler is removed and added again and stays attached
        /// once.
        /// </summary>
        private void OnCodesChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Re-subscribe for any newly added code models
            if (e.OldItems != null)
            {
                foreach (INotifyPropertyChanged item in e.OldItems)
                    item.PropertyChanged -= this.OnCodePreviewChanged;
            }
            if (e.NewItems != null)
            {
                foreach (INotifyPropertyChanged item in e.NewItems)
                    item.PropertyChanged += this.OnCodePreviewChanged;
            }
        }

        /// <summary>
        /// Any property change on the numeration or on a code re-announces CodePreview, so the
        /// bound text reads it again.
        /// </summary>
        private void OnCodePreviewChanged(object sender, PropertyChangedEventArgs e)
        {
            this.OnPropertyChanged(nameof(this.CodePreview));
        }

        private void AddCodeExecute()
        {
            TryExecute.ThisCode(() =>
            {
                // The new code is appended at the end and selected, which enables Delete and Up.
                CodeModel newCode = NumerationFactory.CreateDefaultCode();
                this.Numeration.Codes.Add(newCode);
                this.SelectedCode = newCode;
            });
        }

        private void DeleteCodeExecute()
        {
            TryExecute.ThisCode(() =>
            {
                // The index is taken before removal so a neighbour can be selected. With codes A,
                // B, C, deleting B at index 1 leaves a count of 2, which is greater than 1, so C
                // is selected. Deleting C at index 2 leaves a count of 2, which is not greater
                // than 2, so B is selected. Deleting the only code clears the selection.
                int index = this.Numeration.Codes.IndexOf(this.SelectedCode);
                this.Numeration.Codes.Remove(this.SelectedCode);

                if (this.Numeration.Codes.Count == 0)
                    this.SelectedCode = null;
                else if (this.Numeration.Codes.Count > index)
                    this.SelectedCode = this.Numeration.Codes[index];
                else if (this.Numeration.Codes.Count <= index)
                    this.SelectedCode = this.Numeration.Codes[index - 1];
            });
        }

        private bool DeleteCodeCanExecute()
        {
            return this.SelectedCode != null;
        }

        private void MoveUpCodeExecute()
        {
            TryExecute.ThisCode(() =>
            {
                int index = this.Numeration.Codes.IndexOf(this.SelectedCode);
                // MoveUpCodeCanExecute requires an index of at least 1, so newIndex is never
                // negative; for example, index 2 moves to 1.
                int newIndex = index - 1;
                this.Numeration.Codes.Move(index, newIndex);
                this.SelectedCode = this.Numeration.Codes[newIndex];
            });
        }

        private bool MoveUpCodeCanExecute()
        {
            return this.SelectedCode != null &&
                   this.Numeration.Codes.IndexOf(this.SelectedCode) - 1 >= 0;
        }

        private void MoveDownCodeExecute()
        {
            TryExecute.ThisCode(() =>
            {
                int index = this.Numeration.Codes.IndexOf(this.SelectedCode);
                // MoveDownCodeCanExecute requires a following code to exist, so newIndex stays
                // inside the list.
                int newIndex = index + 1;
                this.Numeration.Codes.Move(index, newIndex);
                this.SelectedCode = this.Numeration.Codes[newIndex];
            });
        }

        private bool MoveDownCodeCanExecute()
        {
            // With 3 codes and the last one selected at index 2, the check is 3 > 3, which is
            // false, so Down is disabled.
            return this.SelectedCode != null &&
                   this.Numeration.Codes.Count > this.Numeration.Codes.IndexOf(this.SelectedCode) + 1;
        }

        private void AcceptExecute()
        {
            TryExecute.ThisCode(() =>
            {
                if (this.AcceptAction != null)
                    this.AcceptAction();
            });
        }

        private void CancelExecute()
        {
            TryExecute.ThisCode(() =>
            {
                if (this.CancelAction != null)
                    this.CancelAction();
            });
        }

        /// <summary>
        /// Called from the SelectedCode setter, because command buttons query CanExecute again only
        /// when CanExecuteChanged is raised.
        /// </summary>
        private void RaiseCommands()
        {
            this.DeleteCodeCommand.RaiseCanExecuteChanged();
            this.MoveUpCodeCommand.RaiseCanExecuteChanged();
            this.MoveDownCodeCommand.RaiseCanExecuteChanged();
        }

        private void InitCodesSubscriptions()
        {
            // Null entries are skipped.
            foreach (CodeModel code in this.Numeration.Codes)
            {
                if (code != null)
                    code.PropertyChanged += this.OnCodePreviewChanged;
            }
        }

        /// <summary>
        /// Removes the per-code handlers attached by InitCodesSubscriptions and OnCodesChanged, so
        /// the codes stop holding delegates that point to this view model.
        /// </summary>
        public void Dispose()
        {
            if (this.Numeration != null && this.Numeration.Codes != null && this.Numeration.Codes.Count > 0)
            {
                foreach (CodeModel code in this.Numeration.Codes)
                {
                    if (code != null)
                        code.PropertyChanged -= this.OnCodePreviewChanged;
                }
            }
        }
    }
}
