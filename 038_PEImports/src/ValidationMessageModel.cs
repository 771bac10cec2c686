/*
 * Holds one validation result: its severity and a message text that starts as an empty string
 * rather than null.
 */
using PECore;

namespace PEImports
{
    public class ValidationMessageModel
    {
        private ValidationType _errorType;
        private string _message = string.Empty;

        public ValidationType ErrorType
        {
            get { return _errorType; }
            set { _errorType = value; }
        }

        public string Message
        {
            get { return _message; }
            set { _message = value; }
        }
    }
}
