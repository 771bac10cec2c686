/*
 * One editable row of the participants grid in the site-data dialog: a copy of a person's role,
 * name and note that is written back to the document only when the dialog is saved.
 */
namespace PEActsView
{
    /// <summary>Ред в таблицата с лицата - роля, име и бележка.</summary>
    public sealed class ActPersonRow
    {
        public string Role { get; set; }
        public string Name { get; set; }
        public string Note { get; set; }
    }
}
