/*
 * Serializable descriptive header for an estimate, with five free-text fields that each raise
 * change notification through SetProperty when set. Update re-announces all five at once, and
 * Clone copies them into a new instance; strings are immutable, so the copy is independent.
 */
using PECore;

#pragma warning disable 1591
namespace PEModel4
{
    [System.Serializable]
    public class InfoModel : ModelBase
    {
        #region members
        private string title;
        private string type;
        private string description;
        private string investor;
        private string author;

        #endregion

        //------------------------------------------------------

        #region properties
        public string Title
        {
            get { return title; }
            set { SetProperty(ref title, value); }
        }

        public string Type
        {
            get { return type; }
            set { SetProperty(ref type, value); }
        }

        public string Description
        {
            get { return description; }
            set { SetProperty(ref description, value); }
        }

        public string Investor
        {
            get { return investor; }
            set { SetProperty(ref investor, value); }
        }

        public string Author
        {
            get { return author; }
            set { SetProperty(ref author, value); }
        }
        #endregion

        //----------------------------------------------
        #region methods

        public void Update()
        {
            // Passes all five property names to OnPropertysChanged without assigning anything, so
            // listeners can reread every field in one call.
            OnPropertysChanged("Title",
                                    "Type",
                                    "Description",
                                    "Investor",
                                    "Author");
        }

        public override object Clone()
        {
            return new InfoModel()
            {
                Title = this.Title,
                Type = this.Type,
                Description = this.Description,
                Investor = this.Investor,
                Author = this.Author
            };
        }

        public InfoModel CloneThis()
        {
            // Typed shortcut over Clone, which here always builds an InfoModel.
            return this.Clone() as InfoModel;
        }
        #endregion
    }
}
