using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace LogFileViewer.Models
{
    /// <summary>
    /// Most recently used strings, newest first, at most the capacity given. Load and Save take a
    /// bare file name in the per-user settings folder, one entry a line.
    /// </summary>
    public class MRUCollection : ObservableCollection<string>
    {
        private readonly int _capacity;

        public MRUCollection(int capacity)
        {
            _capacity = capacity;
        }

        /// <summary>
        /// Puts the item first. An item already in the list is moved rather than repeated, and the
        /// oldest items beyond the capacity are dropped. Null and empty items are not kept.
        /// </summary>
        public new void Add(string item)
        {
            if (string.IsNullOrEmpty(item)) return;

            int index = IndexOf(item);
            if (index > 0) Move(index, 0);
            else if (index < 0) Insert(0, item);

            while (Count > _capacity) RemoveAt(Count - 1);
        }

        /// <summary>
        /// Replaces the entries with those stored in the file. A missing file leaves the list
        /// empty.
        /// </summary>
        public void Load(string fileName)
        {
            Clear();
            foreach (string[] f in SerialiserFactory.ReadRecords(SerialiserFactory.GetUserFilename(fileName), 1).Take(_capacity))
                if (!Contains(f[0])) base.Add(f[0]);
        }

        public void Save(string fileName)
        {
            SerialiserFactory.WriteLines(SerialiserFactory.GetUserFilename(fileName), this);
        }
    }
}
