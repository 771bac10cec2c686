namespace PECore
{
    /// <summary>
    /// Modal class for StatusBar messages
    /// </summary>
    public class StatusBarMessageModel
    {
        private string _message;
        private int _min = 0;
        private int _max = 0;
        private int _current = 0;

        /// <summary>
        /// Progressbar message
        /// </summary>
        public string Message
        {
            get
            {
                return _message;
            }
            set
            {
                _message = value;
            }
        }

        /// <summary>
        /// Progressbar current value
        /// </summary>
        public int Current
        {
            get
            {
                return _current;
            }
            set
            {
                _current = value;
            }
        }

        /// <summary>
        /// Progressbar min value
        /// </summary>
        public int Minimum
        {
            get
            {
                return _min;
            }
            set
            {
                _min = value;
            }
        }

        /// <summary>
        /// Progressbar max value
        /// </summary>
        public int Maximum
        {
            get
            {
                return _max;
            }
            set
            {
                _max = value;
            }
        }

        /// <summary>
        /// Construct
        /// </summary>
        public StatusBarMessageModel()
        {
            this.Message = string.Empty;
        }

        /// <summary>
        /// Construct
        /// </summary>
        /// <param name="message"></param>
        /// <param name="min"></param>
        /// <param name="max"></param>
        /// <param name="current"></param>
        public StatusBarMessageModel(string message, int min = 0, int max = 0, int current = 0)
        {
            this._message = message;
            this._min = min;
            this._max = max;
            this._current = current;
        }
    }
}
