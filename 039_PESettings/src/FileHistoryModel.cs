/*
 * Keeps a most-recently-used list of file paths, newest first, capped at Limit. Push drops any
 * existing entry for the path, ignoring case, inserts a new entry at the front dated today and
 * trims the oldest entries past the cap. Limit is excluded from XML, so after loading it is the
 * constructor's 10 until Settings.Load assigns the edit setting.
 */
namespace PESettings
{
    using PECore;
    using System;
    using System.Collections.ObjectModel;
    using System.Xml.Serialization;

    [Serializable]
    public class FileHistoryModel : ModelBase
    {
        private ObservableCollection<FileModel> history;

        private int limit;

        public ObservableCollection<FileModel> History
        {
            get
            {
                return history;
            }
            set
            {
                // A null value is replaced by an empty collection so Push, Remove and Trim never
                // meet a null list.
                SetProperty(ref history, value ?? new ObservableCollection<FileModel>(), nameof(History));
            }
        }

        [XmlIgnore]
        public int Limit
        {
            get
            {
                return limit;
            }
            set
            {
                // Zero or negative limits are ignored and the previous limit stays.
                if (value <= 0) return;
                limit = value;
                // Trimming at once means lowering the limit drops the oldest entries immediately.
                Trim();
            }
        }


        public FileHistoryModel()
        {
            history = new ObservableCollection<FileModel>();
            limit = 10;
        }

        public void Push(string path)
        {
            if (string.IsNullOrEmpty(path)) return;

            Remove(path);

            var item = new FileModel
            {
                FullPath = path,
                LastUsed = DateTime.Today.ToString("yyyy-MM-dd"),
            };

            // Example with limit 3: on [d, b, a], Push("A") removes a, ignoring case, and inserts
            // A to give [A, d, b]; Push("e") on [d, b, a] gives [e, d, b, a], then Trim cuts a.
            History.Insert(0, item);

            Trim();

            // Raised by hand because inserting into the collection does not replace the History
            // reference.
            OnPropertyChanged(nameof(History));
        }

        public void Remove(string path)
        {
            if (string.IsNullOrEmpty(path)) return;

            // Walks backwards so RemoveAt does not shift an unvisited item into the current index.
            for (int i = History.Count - 1; i >= 0; i--)
            {
                if (string.Equals(History[i].FullPath, path, StringComparison.OrdinalIgnoreCase))
                {
                    History.RemoveAt(i);
                }
            }
        }

        private void Trim()
        {
            while (History.Count > limit)
                History.RemoveAt(History.Count - 1);
        }

        public override object Clone()
        {
            var filehistory = new FileHistoryModel();
            // Set on the field, not Limit, so no Trim runs on the empty copy.
            filehistory.limit = limit;
            foreach (var item in History)
            {
                filehistory.History.Add((FileModel)item.Clone());
            }

            return filehistory;
        }
    }
}
