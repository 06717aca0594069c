/*
 * Integration tests start Host.exe under mono with ODMAManagedArx.dll as its argument. Each test
 * pipes commands to the host's standard input, then checks what the host printed, the odma.log it
 * wrote under the app-data folder, and any files it rewrote. The constructor builds a fresh
 * temporary folder for each test and Dispose deletes it. The m_Settings entries become environment
 * variables that point the plug-in at that folder, and a test changes them before calling Run. One
 * test instead loads the plug-in inside this process through Host.Program and inspects the
 * application menu directly.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Input;
using Autodesk.Windows;
using ODMAManagedArx;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Each test has the host stand-in load the plug-in with its own folders and settings: a DMS
    /// holding plan.dst, the app-data folder, the main customization file and the user configuration.
    /// </summary>
    public class ODMAManagedArxTests : IDisposable
    {
        private static readonly string s_Bin = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar);
        /// <summary>
        /// Swaps one path segment to find the SessionFileMgr build folder, so .../tests/bin/Debug
        /// becomes .../stubs/SessionFileMgr/bin/Debug; this value is passed as DMS_INSTALL_PATH.
        /// </summary>
        private static readonly string s_SfmBin = s_Bin.Replace(Path.Combine("tests", "bin"), Path.Combine("stubs", "SessionFileMgr", "bin"));
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own folder; the "N"
        /// format gives 32 hex digits with no dashes.
        /// </summary>
        private readonly string m_Dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Copied into the environment of every host process that Run starts, so an edit to an
        /// entry affects only the runs that follow it.
        /// </summary>
        private readonly Dictionary<string, string> m_Settings;

        static ODMAManagedArxTests()
        {
            // Keeps this process connected to the X server, which would otherwise reset, refusing
            // connections for a moment, each time a host leaves it without clients.
            new System.Windows.Forms.Form().Dispose();
        }

        public ODMAManagedArxTests()
        {
            Directory.CreateDirectory(Path.Combine(m_Dir, "dms"));
            // The sheet-set test relies on this index entry to treat dms/plan.dst as held by the
            // DMS.
            File.WriteAllText(Path.Combine(m_Dir, "dms", "index.txt"), "S1\tplan.dst\n");
            File.WriteAllText(Path.Combine(m_Dir, "dms", "plan.dst"), "Plan Set");
            File.WriteAllText(Path.Combine(m_Dir, "main.cuix"), "<Customization/>");
            m_Settings = new Dictionary<string, string>
            {
                { "XDG_CONFIG_HOME", Path.Combine(m_Dir, "appdata") },
                { "DMS_FOLDER", Path.Combine(m_Dir, "dms") },
                { "DMS_INSTALL_PATH", s_SfmBin },
                { "ACAD_MENUNAME", Path.Combine(m_Dir, "main") },
                { "ACAD_USERCONFIG", Path.Combine(m_Dir, "user.cfg") },
                { "LANG", "en_US.UTF-8" }
            };
        }

        public void Dispose()
        {
            Directory.Delete(m_Dir, true);
        }

        private string Log
        {
            // Throws if the plug-in never created the log; it is read only after Run returns, when
            // the host has exited.
            get { return File.ReadAllText(Path.Combine(m_Dir, "appdata", "ODMA", "odma.log")); }
        }

        /// <summary>
        /// Runs the host with the plug-in on the typed commands; what it printed.
        /// </summary>
        private string Run(string commands)
        {
            // The working directory is the temporary folder, so relative paths in commands such as
            // dms/plan.dst resolve against it.
            ProcessStartInfo start = new ProcessStartInfo("mono", Path.Combine(s_Bin, "Host.exe") + " " + Path.Combine(s_Bin, "ODMAManagedArx.dll"))
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                WorkingDirectory = m_Dir
            };
            foreach (KeyValuePair<string, string> setting in m_Settings)
            {
                start.EnvironmentVariables[setting.Key] = setting.Value;
            }

            using (Process host = Process.Start(start))
            {
                host.StandardInput.Write(commands);
                // Closing input signals end-of-input after the last command. Reading all output
                // before WaitForExit keeps a full output pipe from blocking the host.
                host.StandardInput.Close();
                string output = host.StandardOutput.ReadToEnd();
                host.WaitForExit();
                return output;
            }
        }

        [Fact]
        public void Load_UnloadsTheWrongLocaleMenuGroupAndDropsItFromTheMainCustomizationFile()
        {
            string support = Path.Combine(m_Dir, "appdata", "AutoCAD", "support");
            string de = Path.Combine(support, "de", "de.cuix");
            string en = Path.Combine(support, "en", "en.cuix");
            File.WriteAllText(Path.Combine(m_Dir, "main.cuix"),
                "<Customization><Partial>" + de + "</Partial><Partial>" + en + "</Partial><Workspace/></Customization>");
            // Under a German locale, the en partial is the menu group for the wrong locale.
            m_Settings["LANG"] = "de_DE.UTF-8";

            Assert.Contains("Menu group unloaded: " + en, Run("QUIT"));

            string main = File.ReadAllText(Path.Combine(m_Dir, "main.cuix"));
            Assert.Contains(de, main);
            Assert.DoesNotContain(en, main);
            Assert.Contains("Unloading " + en, Log);
            Assert.Contains("ODMA Managed Arx is loaded", Log);
        }

        [Fact]
        public void SessionFileManager_IsLoadedFromTheDmsClientInstallPath()
        {
            Assert.Contains("Palette Session File Manager shown", Run("SFM\nQUIT"));
            Assert.Contains("Resolving assembly, loading from " + Path.Combine(s_SfmBin, "SessionFileMgr.dll"), Log);
        }

        [Fact]
        public void SessionFileManager_MissingFromTheInstallPath_IsLoggedAndNoPaletteShows()
        {
            m_Settings["DMS_INSTALL_PATH"] = m_Dir;

            // The temporary folder holds no SessionFileMgr.dll, so the lookup fails.
            Assert.DoesNotContain("Palette", Run("SFM\nQUIT"));
            Assert.Contains("file " + Path.Combine(m_Dir, "SessionFileMgr.dll") + " is not found", Log);
        }

        [Fact]
        public void Sfm_ShowsThenHidesThePalette_AndDoesNothingWithDmsSupportOff()
        {
            string output = Run("sfm\nDMSSESSIONFILEMANAGER\nQUIT");
            // Both the lowercase alias and the long command name toggle the palette: the first
            // call shows it and the second hides it.
            Assert.True(output.IndexOf("Palette Session File Manager shown") < output.IndexOf("Palette Session File Manager hidden"));

            // A folder that does not exist turns DMS support off.
            m_Settings["DMS_FOLDER"] = Path.Combine(m_Dir, "none");
            Assert.DoesNotContain("Palette", Run("SFM\nQUIT"));
        }

        [Fact]
        public void PaletteVisibility_IsWrittenToTheUserConfigurationAtQuit()
        {
            Run("SFM\nQUIT");

            Assert.Equal("showsessionfilemanager=True", File.ReadAllText(Path.Combine(m_Dir, "user.cfg")).Trim());
        }

        [Fact]
        public void MenuCommand_ReachesTheInitialHandler_WhichTerminatePutsBack()
        {
            // The plug-in runs inside this process here, so the settings go into this process's
            // own environment and stay set after the test.
            foreach (KeyValuePair<string, string> setting in m_Settings)
            {
                Environment.SetEnvironmentVariable(setting.Key, setting.Value);
            }

            Host.Program.Load(Path.Combine(s_Bin, "ODMAManagedArx.dll"));
            // Captured before any command runs, so the identity checks below can detect that the
            // handler was replaced and later restored.
            ICommand initialHandler = ComponentManager.ApplicationMenu.CommandHandler;

            Host.Program.Execute("MENU SFM");
            Assert.NotSame(initialHandler, ComponentManager.ApplicationMenu.CommandHandler);
            Assert.True(SessionFileManagerPallete.ps.Visible);

            Host.Program.Quit();
            Assert.Same(initialHandler, ComponentManager.ApplicationMenu.CommandHandler);
        }

        [Fact]
        public void SheetSet_IsRegisteredWithTheSessionFileManager_OnlyWhenTheDmsHoldsIt()
        {
            File.WriteAllText(Path.Combine(m_Dir, "loose.dst"), "Loose Set");

            // Keeps only the output lines indented by two spaces, which are the session file rows
            // that SFM prints.
            string[] rows = Run("OPENSHEETSET dms/plan.dst\nOPENSHEETSET loose.dst\nSFM\nQUIT")
                .Split('\n').Where(line => line.StartsWith("  ")).ToArray();

            // The DMS-held set is listed as DST with the title read from its file, while loose.dst
            // appears only as an ACAD row.
            Assert.Equal(2, rows.Length);
            Assert.StartsWith("  DST Plan Set ", rows[0]);
            Assert.StartsWith("  ACAD 0 ", rows[1]);
        }

        [Fact]
        public void Unload_ClosesTheOpenSheetSetsAndIsLogged()
        {
            Assert.Contains("Sheet set closed: " + Path.Combine(m_Dir, "dms", "plan.dst"), Run("OPENSHEETSET dms/plan.dst\nQUIT"));
            // The termination message must be the last entry in the log.
            Assert.EndsWith("ODMA Managed Arx is terminating", Log.Trim());
        }
    }
}
