/*
 * Editable copies that the layer and material dialogs put into their grids: every value is a plain
 * property the grid binds to by name, and the dialogs build the document's lists from them again
 * on Save. A layer row tells the grid when a value changes, because its check boxes write straight
 * through; the material dialog refreshes its grid itself after changing rows in code.
 */
using System.ComponentModel;

namespace PEDetailView
{
    /// <summary>Ред в таблицата със слоевете.</summary>
    public sealed class LayerRow : INotifyPropertyChanged
    {
        private string _id;
        private string _name;
        private bool _visible = true;
        private bool _locked;
        private bool _print = true;
        private string _count;

        public string Id { get { return _id; } set { _id = value; Raise("Id"); } }
        public string Name { get { return _name; } set { _name = value; Raise("Name"); } }
        public bool Visible { get { return _visible; } set { _visible = value; Raise("Visible"); } }
        public bool Locked { get { return _locked; } set { _locked = value; Raise("Locked"); } }
        public bool Print { get { return _print; } set { _print = value; Raise("Print"); } }
        public string Count { get { return _count; } set { _count = value; Raise("Count"); } }

        public event PropertyChangedEventHandler PropertyChanged;

        private void Raise(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(name));
        }
    }

    /// <summary>Ред в таблицата с материалите - стойностите като текст.</summary>
    public sealed class MaterialRow
    {
        public string Id { get; set; }
        public string Number { get; set; }
        public string Name { get; set; }
        public string Category { get; set; }
        public string Description { get; set; }
        public string Fill { get; set; }
        public string Pattern { get; set; }
        public string PatternColor { get; set; }
        public string PatternScale { get; set; }
        public string Weight { get; set; }
        public string Thickness { get; set; }
    }
}
