/*
 * Holds the descriptive header of a database: name, code, description, author, revision and a long
 * description. FullName joins the first three, and each of their setters also raises FullName so
 * bound views refresh the combined text. ToString produces a labelled listing. Clone copies every
 * field through the setters.
 */
using PECore;

namespace PEDataBaseModel
{
    public class InfoModel : ModelBase
    {
        private string name;
        public string Name
        {
            get { return name; }
            set
            {
                SetProperty(ref name, value);
                OnPropertyChanged(nameof(FullName));
            }
        }
        private string code;
        public string Code
        {
            get { return code; }
            set
            {
                SetProperty(ref code, value);
                OnPropertyChanged(nameof(FullName));
            }
        }
        private string description;
        public string Descriotion
        {
            get { return description; }
            set
            {
                SetProperty(ref description, value);
                OnPropertyChanged(nameof(FullName));
            }
        }
        private string author;
        public string Author
        {
            get { return author; }
            set
            { SetProperty(ref author, value); }
        }
        private string revision;
        public string Revision
        {
            get { return revision; }
            set
            { SetProperty(ref revision, value); }
        }
        private string longDescription;
        public string LongDescription
        {
            get { return longDescription; }
            set
            { SetProperty(ref longDescription, value); }
        }

        /// <summary>
        /// Built on each read as name, space, code, colon, description. With Name "A", Code "B1"
        /// and Descriotion "C" it yields "A B1: C". String concatenation turns null parts into
        /// empty text.
        /// </summary>
        public string FullName
        {
            get { return Name + " " + Code + ": " + Descriotion; }
        }

        public InfoModel()
        {
        }

        /// <summary>
        /// Reads the backing fields and ends every value line with a newline. The long description
        /// starts on its own line, and two newlines close the block.
        /// </summary>
        public override string ToString()
        {
            string res = "";
            res += "Информация";
            res += "==========";
            res += $"Име: {name}\n";
            res += $"Код: {code}\n";
            res += $"Описание: {description}\n";
            res += $"Автор: {author}\n";
            res += $"Ревизия: {revision}\n";
            res += $"Дълго описание:\n {longDescription}\n\n";

            return res;
        }

        public override object Clone()
        {
            return new InfoModel()
            {
                Name = this.Name,
                Code = this.Code,
                Descriotion = this.Descriotion,
                Author = this.Author,
                Revision = this.Revision,
                LongDescription = this.LongDescription
            };
        }
    }
}
