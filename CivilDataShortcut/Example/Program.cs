using System;

namespace CivilDataShortcut.Example
{
    /// <summary>
    /// Lists a data shortcut project's shortcuts; given a second folder, copies the project there.
    /// Usage: Example.exe folder odmaId [targetFolder [targetOdmaId]]
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            DataShortcutProject project = new DataShortcutProject(args[0], args[1]);
            foreach (DataShortcut shortcut in project.Shortcuts)
            {
                Console.WriteLine("{0}\t{1}\t{2}\t{3}\t{4}\tdeleted={5}\t{6}", shortcut.Type, shortcut.Name,
                    shortcut.Filename, shortcut.ModelId, shortcut.Guid, shortcut.IsDeleted, shortcut.ReferenceODMAID);
            }

            if (args.Length > 2)
            {
                DataShortcutProject target = new DataShortcutProject(args[2], args.Length > 3 ? args[3] : "");
                project.CopyTo(target);
                foreach (DataShortcut shortcut in target.Shortcuts)
                {
                    Console.WriteLine("Copied {0}: document {1}", shortcut.XmlFilename, shortcut.Filename);
                }
            }
        }
    }
}
