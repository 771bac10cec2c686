/*
 * Holds editor preferences: how many recently opened files to keep, how many undo steps to allow,
 * and whether the user may debug. The constructor sets 5, 10 and false, and Settings.Load later
 * uses NumberOfLastOpenedFiles as the limit of the file history.
 */
namespace PESettings
{
    using PECore;

    public class EditModel : ModelBase
    {
        private int numberOfLastOpenedFiles;

        private int numberOfUndoMoves;

        private int analisysTableMaxHeight;

        private bool canUserDebug;

        public int NumberOfLastOpenedFiles
        {
            get
            {
                return numberOfLastOpenedFiles;
            }
            set
            {
                SetProperty(ref numberOfLastOpenedFiles, value, nameof(NumberOfLastOpenedFiles));
            }
        }

        public int NumberOfUndoMoves
        {
            get
            {
                return numberOfUndoMoves;
            }
            set
            {
                SetProperty(ref numberOfUndoMoves, value, nameof(NumberOfUndoMoves));
            }
        }

        public bool CanUserDebug
        {
            get
            {
                return canUserDebug;
            }
            set
            {
                SetProperty(ref canUserDebug, value, nameof(CanUserDebug));
            }
        }

        /// <summary>
        /// Returns false whatever CanUserDebug holds.
        /// </summary>
        public bool IsDebugOptionsEnabled
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Defaults are set through the setters, so they apply to each new instance, including the
        /// one Clone creates before copying.
        /// </summary>
        public EditModel()
        {
            this.NumberOfLastOpenedFiles = 5;
            this.NumberOfUndoMoves = 10;
            this.CanUserDebug = false;
        }

        public override object Clone()
        {
            // Copies the three public values onto a freshly constructed model, overwriting its
            // constructor defaults.
            return new EditModel()
            {
                NumberOfLastOpenedFiles = this.NumberOfLastOpenedFiles,
                NumberOfUndoMoves = this.NumberOfUndoMoves,
                CanUserDebug = this.CanUserDebug
            };
        }
    }
}
