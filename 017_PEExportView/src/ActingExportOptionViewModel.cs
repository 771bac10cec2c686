/*
 * One checkable row of the act export dialog. Only MustExport raises change notifications; the
 * other properties are set once in an object initializer when the row is created.
 */
using PECore;
using PEModel;

namespace PEExportView
{
    public class ActingExportOptionViewModel : ViewModelBase
    {
        public bool MustExport { get { return _mustExport; } set { SetProperty(ref _mustExport, value); } }
        public ActModel Act { get; set; }
        public ResourceType? ResourceType { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }

        private bool _mustExport;
    }
}
