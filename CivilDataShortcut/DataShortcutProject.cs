using System;
using System.Collections.Generic;
using System.IO;

namespace CivilDataShortcut
{
    /// <summary>
    /// A data shortcut project: the folder that holds the _Shortcuts folder, and its id in the DMS.
    /// </summary>
    public class DataShortcutProject
    {
        /// <summary>
        /// Opens the project, loading each record (*.xml) of the _Shortcuts subfolders that name a
        /// DataShortcutType.
        /// </summary>
        public DataShortcutProject(string folder, string odmaId)
        {
            Folder = folder;
            ODMAID = odmaId;
            Shortcuts = new List<DataShortcut>();

            string shortcutsFolder = Path.Combine(Folder, "_Shortcuts");
            if (!Directory.Exists(shortcutsFolder))
            {
                return;
            }

            foreach (string typeFolder in Directory.GetDirectories(shortcutsFolder))
            {
                DataShortcutType type;
                if (!Enum.TryParse(Path.GetFileName(typeFolder), true, out type))
                {
                    continue;
                }

                foreach (string xmlFile in Directory.GetFiles(typeFolder, "*.xml"))
                {
                    DataShortcut shortcut = new DataShortcut(type, this);
                    shortcut.Load(xmlFile);
                    Shortcuts.Add(shortcut);
                }
            }
        }

        /// <summary>
        /// The folder that holds the project's _Shortcuts folder.
        /// </summary>
        public string Folder { get; private set; }

        /// <summary>
        /// The project's id in the DMS.
        /// </summary>
        public string ODMAID { get; private set; }

        public List<DataShortcut> Shortcuts { get; private set; }

        /// <summary>
        /// Copies each shortcut into the target project: its record is cloned there, its related
        /// document exported from the DMS to the file the user picks, and the record saved.
        /// </summary>
        public void CopyTo(DataShortcutProject target)
        {
            foreach (DataShortcut shortcut in Shortcuts)
            {
                DataShortcut newShortcut = shortcut.Clone(target);
                newShortcut.ExportRelatedDocument();
                newShortcut.Save();
                target.Shortcuts.Add(newShortcut);
            }
        }
    }
}
