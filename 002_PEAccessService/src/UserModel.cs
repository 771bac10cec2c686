/*
 * Plain holder for the account fields that AccessService.GetUser cuts from the server reply; every
 * field starts empty rather than null, so a model left unfilled by a short reply still formats as
 * blank text.
 */
namespace PEAccessService
{
    public class UserModel
    {
        private string _id = string.Empty;
        private string _firstName = string.Empty;
        private string _lastName = string.Empty;
        private string _group = string.Empty;

        public string Id
        {
            get { return _id; }
            set { _id = value; }
        }

        public string FirstName
        {
            get { return _firstName; }
            set { _firstName = value; }
        }

        public string LastName
        {
            get { return _lastName; }
            set { _lastName = value; }
        }

        public string Group
        {
            get { return _group; }
            set { _group = value; }
        }
    }
}
