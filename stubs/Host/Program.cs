// Stand-in for the CAD host program: it is not the host. Given the plug-in's assembly, it loads it,
// creates its IExtensionApplication and calls Initialize, then runs the commands typed on standard
// input, one a line: a CommandMethod name; MENU <command>; OPENSHEETSET <file>; QUIT.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Input;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Customization;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Windows;
using Autodesk.Windows;

namespace Host
{
    public static class Program
    {
        private static readonly Dictionary<string, MethodInfo> s_Commands = new Dictionary<string, MethodInfo>(StringComparer.OrdinalIgnoreCase);
        private static IExtensionApplication s_App;

        [STAThread]
        public static void Main(string[] args)
        {
            Load(args[0]);
            string line;
            while ((line = Console.ReadLine()) != null && Execute(line))
            {
            }

            Quit();
        }

        /// <summary>
        /// Loads the menu groups of the main customization file and the plug-in, and initializes it.
        /// </summary>
        public static void Load(string pluginPath)
        {
            string menuFile = Autodesk.AutoCAD.ApplicationServices.Core.Application.GetSystemVariable("MENUNAME") + ".cuix";
            if (File.Exists(menuFile))
            {
                Application.MenuGroups.m_Groups.AddRange(new CustomizationSection(menuFile).PartialCuiFiles.Select(file => new MenuGroup { MenuFilename = file }));
            }

            ComponentManager.ApplicationMenu.CommandHandler = new TypedCommand();
            foreach (Type type in Assembly.LoadFrom(pluginPath).GetTypes())
            {
                foreach (MethodInfo method in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    CommandMethodAttribute command = method.GetCustomAttribute<CommandMethodAttribute>();
                    if (command != null)
                    {
                        s_Commands[command.GlobalName] = method;
                    }
                }

                if (typeof(IExtensionApplication).IsAssignableFrom(type))
                {
                    s_App = (IExtensionApplication)Activator.CreateInstance(type, true);
                }
            }

            s_App.Initialize();
        }

        /// <summary>
        /// Runs one typed command; false for QUIT.
        /// </summary>
        public static bool Execute(string line)
        {
            string[] words = line.Trim().Split(new[] { ' ' }, 2);
            string argument = words.Length > 1 ? words[1] : "";
            MethodInfo method;
            if (words[0].Equals("QUIT", StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
            else if (words[0].Equals("MENU", StringComparison.OrdinalIgnoreCase))
            {
                ComponentManager.ApplicationMenu.Open();
                ComponentManager.ApplicationMenu.CommandHandler.Execute(argument);
            }
            else if (words[0].Equals("OPENSHEETSET", StringComparison.OrdinalIgnoreCase))
            {
                Application.SheetSetManager.Open(argument);
            }
            else if (s_Commands.TryGetValue(words[0], out method))
            {
                try
                {
                    method.Invoke(null, null);
                }
                catch (Exception e)
                {
                    Console.WriteLine("Command " + words[0] + " failed: " + (e.InnerException ?? e).Message);
                }
            }
            else if (words[0] != "")
            {
                Console.WriteLine("Unknown command: " + words[0]);
            }

            System.Windows.Forms.Application.DoEvents();
            return true;
        }

        /// <summary>
        /// Has the palette sets save their state, gives the quit notice and terminates the plug-in.
        /// </summary>
        public static void Quit()
        {
            foreach (PaletteSet paletteSet in PaletteSet.s_PaletteSets)
            {
                paletteSet.RaiseSave();
            }

            Application.Quit();
            s_App.Terminate();
        }

        /// <summary>
        /// The application menu's initial command handler: runs a command as if typed.
        /// </summary>
        private class TypedCommand : ICommand
        {
            public event EventHandler CanExecuteChanged
            {
                add { }
                remove { }
            }

            public bool CanExecute(object parameter)
            {
                return true;
            }

            public void Execute(object parameter)
            {
                Program.Execute((string)parameter);
            }
        }
    }
}
