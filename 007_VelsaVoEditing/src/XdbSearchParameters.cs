/*
 * Holds the search dialog's option flags, which its checkboxes bind to, and turns them into an
 * XdbSearchOptions through ToOptions. By default the search covers code and name, while unit,
 * note, resources and case matching start off.
 */
using PECore;
using VelsaVo.Editing;

namespace VelsaVoEditing
{
    /// <summary>
    /// Опциите за търсене в редовете на БДКСС - в кода, името, мярката, забележката и ресурсите
    /// </summary>
    public class XdbSearchParameters : PECore.ViewModelBase
    {
        /// <summary>
        /// Code and name start checked, so a fresh search covers them without the user ticking
        /// anything.
        /// </summary>
        private bool _inCode = true;

        public bool InCode
        {
            get { return _inCode; }
            set { SetProperty(ref _inCode, value); }
        }

        private bool _inName = true;

        public bool InName
        {
            get { return _inName; }
            set { SetProperty(ref _inName, value); }
        }

        private bool _inUnit;

        public bool InUnit
        {
            get { return _inUnit; }
            set { SetProperty(ref _inUnit, value); }
        }

        private bool _inNote;

        public bool InNote
        {
            get { return _inNote; }
            set { SetProperty(ref _inNote, value); }
        }

        private bool _inResources;

        public bool InResources
        {
            get { return _inResources; }
            set { SetProperty(ref _inResources, value); }
        }

        /// <summary>
        /// Off by default, so searches ignore letter case unless this is ticked.
        /// </summary>
        private bool _matchCase;

        public bool MatchCase
        {
            get { return _matchCase; }
            set { SetProperty(ref _matchCase, value); }
        }

        //опциите за търсене (XdbSearchOptions) според отметнатото
        public XdbSearchOptions ToOptions()
        {
            // Each call builds a new options object from the current flag values, so later
            // checkbox changes do not alter options already handed out.
            return new XdbSearchOptions
            {
                InCode = InCode,
                InName = InName,
                InUnit = InUnit,
                InNote = InNote,
                InResources = InResources,
                MatchCase = MatchCase
            };
        }
    }
}
