using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using DRADANIX.DebugLogging;
using Microsoft.ApplicationBlocks.ExceptionManagement;

namespace LogFileViewer.Models
{
    /// <summary>
    /// The tools whose logs can be viewed: the command-line log folder as a fixed, non-editable
    /// first entry, followed by the entries the user has saved. The saved entries and the last
    /// selection are kept in the user's application data folder.
    /// </summary>
    public class ToolSelector : INotifyPropertyChanged
    {
        private ToolEntry _currentSelection;

        public ToolSelector()
        {
            var local = new ToolEntry("Local", CommandLineOptions.Options.LogDirectory);
            local.Editable.Value = false;
            Tools = new ObservableCollection<ToolEntry> { local };
            _currentSelection = local;

            try
            {
                if (File.Exists(StorageFilename))
                {
                    // The first line names the last selection; each further line is "name<TAB>directory".
                    var lines = File.ReadAllLines(StorageFilename);
                    foreach (var line in lines.Skip(1))
                    {
                        var bits = line.Split('\t');
                        if (bits.Length == 2) Tools.Add(new ToolEntry(bits[0], bits[1]));
                    }
                    // The command-line folder is used whenever it exists, so the last selection only
                    // applies where it does not.
                    if (lines.Length > 0 && !Directory.Exists(local.DirectoryName.Value))
                        _currentSelection = Tools.FirstOrDefault(t => t.ToolName.Value == lines[0]) ?? local;
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.Publish(ex);
            }
        }

        /// <summary>
        /// All entries, the fixed command-line one first.
        /// </summary>
        public ObservableCollection<ToolEntry> Tools { get; private set; }

        /// <summary>
        /// Setting a different entry saves it as the last selection and raises SelectionChanged.
        /// </summary>
        public ToolEntry CurrentSelection
        {
            get { return _currentSelection; }
            set
            {
                if (_currentSelection != value)
                {
                    _currentSelection = value;
                    Log.AddEntry("Tool Selector", "Selected tool '{0}'", value);
                    Save();
                    OnSelectionChanged();
                }
            }
        }

        public event EventHandler<ToolSelectorEventArgs> SelectionChanged;

        /// <summary>
        /// Raised when entries are added, edited or removed.
        /// </summary>
        public event EventHandler ToolsChanged;

        public event PropertyChangedEventHandler PropertyChanged;

        public void Add(string name, string directory)
        {
            Tools.Add(new ToolEntry(name, directory));
            OnToolsChanged();
        }

        /// <summary>
        /// Renames and re-points an editable entry, and returns false for one that is not. When it
        /// is the current selection, the new folder is reloaded through SelectionChanged.
        /// </summary>
        public bool Update(ToolEntry entry, string name, string directory)
        {
            if (!entry.Editable.Value) return false;
            entry.ToolName.Value = name;
            entry.DirectoryName.Value = directory;
            OnToolsChanged();
            if (entry == _currentSelection) OnSelectionChanged();
            return true;
        }

        /// <summary>
        /// Removes an editable entry, and returns false for one that is not. Removing the current
        /// selection selects the command-line entry.
        /// </summary>
        public bool Remove(ToolEntry entry)
        {
            if (!entry.Editable.Value) return false;
            // A list bound to the selection clears it while the entry is removed.
            bool current = entry == _currentSelection;
            Tools.Remove(entry);
            OnToolsChanged();
            if (current) CurrentSelection = Tools[0];
            return true;
        }

        private static string StorageFilename
        {
            get { return SerialiserFactory.GetUserFilename("Tools.dat"); }
        }

        private void Save()
        {
            try
            {
                SerialiserFactory.WriteLines(StorageFilename, new[] { _currentSelection == null ? string.Empty : _currentSelection.ToolName.Value }
                    .Concat(Tools.Where(t => t.Editable.Value).Select(t => t.ToolName.Value + "\t" + t.DirectoryName.Value)));
            }
            catch (Exception ex)
            {
                ExceptionManager.Publish(ex);
            }
        }

        private void OnToolsChanged()
        {
            Save();
            if (ToolsChanged != null) ToolsChanged(this, EventArgs.Empty);
        }

        private void OnSelectionChanged()
        {
            PropertyChanged.NotifyPropertyChanged(this, "CurrentSelection");
            if (SelectionChanged != null) SelectionChanged(this, new ToolSelectorEventArgs(_currentSelection));
        }
    }
}
