// Stand-in for the CAD host program's API, only what the plug-in calls: it is not the host. The
// settings: system variable X from the environment variable ACAD_X (ACAD_MENUNAME: the main
// customization file without ".cuix"); ACAD_USERCONFIG: the user configuration file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Input;
using System.Xml;

namespace Autodesk.AutoCAD.Runtime
{
    public interface IExtensionApplication
    {
        void Initialize();
        void Terminate();
    }

    public class CommandMethodAttribute : Attribute
    {
        public CommandMethodAttribute(string globalName)
        {
            GlobalName = globalName;
        }

        public string GlobalName { get; private set; }
    }
}

namespace Autodesk.Windows
{
    public static class ComponentManager
    {
        public static readonly ApplicationMenu ApplicationMenu = new ApplicationMenu();
    }

    public class ApplicationMenu
    {
        public event EventHandler<EventArgs> Opening;

        public ICommand CommandHandler { get; set; }

        internal void Open()
        {
            if (Opening != null)
            {
                Opening(this, EventArgs.Empty);
            }
        }
    }
}

namespace Autodesk.AutoCAD.ApplicationServices
{
    public static class Application
    {
        /// <summary>
        /// The menu groups the host loaded: the main customization file's partials.
        /// </summary>
        public static readonly MenuGroups MenuGroups = new MenuGroups();
        public static readonly SheetSetManager SheetSetManager = new SheetSetManager();

        /// <summary>
        /// The notice that the host is about to quit.
        /// </summary>
        public static event EventHandler QuitWillStart;

        internal static void Quit()
        {
            if (QuitWillStart != null)
            {
                QuitWillStart(null, EventArgs.Empty);
            }
        }
    }

    public class MenuGroups
    {
        internal readonly List<MenuGroup> m_Groups = new List<MenuGroup>();

        public int Count
        {
            get { return m_Groups.Count; }
        }

        public MenuGroup this[int index]
        {
            get { return m_Groups[index]; }
        }
    }

    public class MenuGroup
    {
        public string MenuFilename { get; internal set; }

        public void Unload()
        {
            Application.MenuGroups.m_Groups.Remove(this);
            Console.WriteLine("Menu group unloaded: " + MenuFilename);
        }
    }

    public interface IConfigurationSection
    {
        void WriteProperty(string name, object value);
    }

    /// <summary>
    /// The user configuration: a file of name=value lines.
    /// </summary>
    public class UserConfigurationManager : IConfigurationSection
    {
        public IConfigurationSection OpenGlobalSection()
        {
            return this;
        }

        public void WriteProperty(string name, object value)
        {
            string file = Environment.GetEnvironmentVariable("ACAD_USERCONFIG");
            IEnumerable<string> lines = File.Exists(file) ? File.ReadAllLines(file) : new string[0];
            File.WriteAllLines(file, lines.Where(line => !line.StartsWith(name + "=")).Concat(new[] { name + "=" + value }));
        }
    }

    /// <summary>
    /// The host's sheet set manager; a sheet set file holds the sheet set's name.
    /// </summary>
    public class SheetSetManager
    {
        private readonly List<SheetSetDatabase> m_Databases = new List<SheetSetDatabase>();

        public event Action<SheetSetDatabase> DatabaseOpened;

        public void Open(string file)
        {
            SheetSetDatabase database = new SheetSetDatabase(file);
            m_Databases.Add(database);
            Console.WriteLine("Sheet set opened: " + database.FileName);
            if (DatabaseOpened != null)
            {
                DatabaseOpened(database);
            }
        }

        public void Close(SheetSetDatabase database)
        {
            if (m_Databases.Remove(database))
            {
                Console.WriteLine("Sheet set closed: " + database.FileName);
            }
        }
    }

    public class SheetSetDatabase
    {
        private readonly SheetSet m_SheetSet;

        internal SheetSetDatabase(string file)
        {
            FileName = Path.GetFullPath(file);
            m_SheetSet = new SheetSet(File.ReadAllText(file).Trim());
        }

        public string FileName { get; private set; }

        public SheetSet GetSheetSet()
        {
            return m_SheetSet;
        }
    }

    public class SheetSet
    {
        private readonly string m_Name;

        internal SheetSet(string name)
        {
            m_Name = name;
        }

        public string GetName()
        {
            return m_Name;
        }
    }
}

namespace Autodesk.AutoCAD.ApplicationServices.Core
{
    public static class Application
    {
        public static readonly UserConfigurationManager UserConfigurationManager = new UserConfigurationManager();

        /// <summary>
        /// Every value here is a string read from the environment, or null when it is unset,
        /// whereas AutoCAD returns each system variable in its own type, such as a short for
        /// integer variables.
        /// </summary>
        public static object GetSystemVariable(string name)
        {
            return Environment.GetEnvironmentVariable("ACAD_" + name);
        }
    }
}

namespace Autodesk.AutoCAD.Customization
{
    /// <summary>
    /// A customization file, kept as plain XML: Partial elements (a partial file each) and
    /// Workspace elements under the root.
    /// </summary>
    public class CustomizationSection
    {
        private readonly XmlDocument m_Xml = new XmlDocument();
        private readonly string m_File;

        public CustomizationSection(string file)
        {
            m_File = file;
            m_Xml.Load(file);
            PartialCuiFiles = m_Xml.SelectNodes("/*/Partial").Cast<XmlNode>().Select(node => node.InnerText).ToList();
            Workspaces = m_Xml.SelectNodes("/*/Workspace").Cast<XmlNode>().Select(node => new Workspace(this)).ToList();
        }

        public List<string> PartialCuiFiles { get; private set; }

        public List<Workspace> Workspaces { get; private set; }

        public void Save()
        {
            foreach (XmlNode node in m_Xml.SelectNodes("/*/Partial"))
            {
                m_Xml.DocumentElement.RemoveChild(node);
            }

            foreach (string file in PartialCuiFiles)
            {
                m_Xml.DocumentElement.AppendChild(m_Xml.CreateElement("Partial")).InnerText = file;
            }

            m_Xml.Save(m_File);
        }
    }

    public class Workspace
    {
        internal Workspace(CustomizationSection section)
        {
            CustomizationSection = section;
        }

        public CustomizationSection CustomizationSection { get; private set; }
    }
}

namespace Autodesk.AutoCAD.Windows
{
    [Flags]
    public enum PaletteSetStyles
    {
        UsePaletteNameAsTitleForSingle = 1,
        ShowPropertiesMenu = 2,
        ShowAutoHideButton = 4,
        ShowCloseButton = 8
    }

    public class PalettePersistEventArgs : EventArgs
    {
    }

    public delegate void PalettePersistEventHandler(object sender, PalettePersistEventArgs e);

    /// <summary>
    /// A palette set: a window that tells the host's command line when it is shown, with its
    /// controls' list rows, or hidden.
    /// </summary>
    public class PaletteSet : Form
    {
        internal static readonly List<PaletteSet> s_PaletteSets = new List<PaletteSet>();

        /// <summary>
        /// The tool id is ignored and the name only becomes the window title; in AutoCAD the tool
        /// id is the key under which the palette set's saved state is kept.
        /// </summary>
        public PaletteSet(string name, Guid toolId)
        {
            Text = name;
            s_PaletteSets.Add(this);
        }

        public event PalettePersistEventHandler Save;

        public PaletteSetStyles Style { get; set; }

        /// <summary>
        /// The name is ignored and the control is placed straight into the window; AutoCAD's
        /// PaletteSet.Add makes a palette tab with that name to hold the control.
        /// </summary>
        public void Add(string name, Control control)
        {
            Controls.Add(control);
        }

        internal void RaiseSave()
        {
            if (Save != null)
            {
                Save(this, new PalettePersistEventArgs());
            }
        }

        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
            Console.WriteLine("Palette " + Name + (Visible ? " shown" : " hidden"));
            if (Visible)
            {
                WriteRows(this);
            }
        }

        private static void WriteRows(Control parent)
        {
            foreach (Control control in parent.Controls)
            {
                if (control is ListBox)
                {
                    foreach (object row in ((ListBox)control).Items)
                    {
                        Console.WriteLine("  " + row);
                    }
                }

                WriteRows(control);
            }
        }
    }
}
