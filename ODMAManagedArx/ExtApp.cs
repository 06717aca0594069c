/*
 * Loads this AutoCAD extension, resolves its satellite and session-file-manager assemblies, and
 * tidies the menu and sheet-set state around it. Initialize runs in a fixed order: it registers
 * the assembly resolver, sets the resource culture that the resolver reads, unloads stray menu
 * groups, and then creates the sheet set manager. The constructor wraps the application menu's
 * command handler on each menu opening, and Terminate undoes that hook and shuts the sheet set
 * manager down. sessionFileManager registers an ODMA sheet set document with the session file
 * manager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.Customization;
using Autodesk.Windows;
using Autodesk.AutoCAD.ApplicationServices;
using System.IO;
using System.Reflection;
using System.Runtime;
using System.Resources;
using System.Globalization;
using SessionFileMgr;

namespace ODMAManagedArx
{
    class ExtApp : IExtensionApplication
    {
        public const string s_sShowSFMPropperty = "showsessionfilemanager";
        private const string SessionFileManagerModuleName = "sessionfilemgr";
        private const string ResourcesFileID = "resources";
        private const string DLLExtension = ".dll";
        private const string NeutralLanguage = "en";
        /// <summary>
        /// Kept in a field so Terminate can unsubscribe the same delegate instance it added.
        /// </summary>
        private EventHandler<EventArgs> m_pMenuOpeningHandler;
        /// <summary>
        /// The wrapper installed as the menu's command handler, which Terminate asks to restore the
        /// handler it wrapped.
        /// </summary>
        private MenuCommandHandler m_MenuHandler;

        public ExtApp()
        {
            // hook up menu open event
            m_pMenuOpeningHandler = AppMenuOpening;
            // Only the subscription happens here; the handler swap waits until the menu first
            // opens.
            ComponentManager.ApplicationMenu.Opening += m_pMenuOpeningHandler;
        }

        void AppMenuOpening(object sender, EventArgs e)
        {
            // Both checks must hold to skip. If another component has since replaced our handler,
            // a new wrapper is built around whatever handler is current.
            if (m_MenuHandler != null && ComponentManager.ApplicationMenu.CommandHandler is MenuCommandHandler) // already our command handler ?
            {
                return;
            }

            m_MenuHandler = new MenuCommandHandler(ComponentManager.ApplicationMenu.CommandHandler);
            ComponentManager.ApplicationMenu.CommandHandler = m_MenuHandler;
        }

        public void UnloadMenuIfWrong()
        {
            try
            {
                string PathName;
                PathName = odmaClient.GetAppDataFolder();
                PathName = System.IO.Path.Combine(PathName, "AutoCAD");
                PathName = System.IO.Path.Combine(PathName, "support");
                string
                    neutralLanguagePath = System.IO.Path.Combine(PathName, odmaClient.GetLocale());

                // MenuGroups is reached through late-bound reflection, so Count, Item,
                // MenuFilename and Unload are looked up by name at run time.
                int nCount = (int)Autodesk.AutoCAD.ApplicationServices.Application.MenuGroups.GetType().InvokeMember(
                    "Count",
                    BindingFlags.GetProperty,
                    null,
                    Autodesk.AutoCAD.ApplicationServices.Application.MenuGroups,
                    null);

                for (int i = 0; i < nCount; ++i)
                {
                    object menuGroup = Autodesk.AutoCAD.ApplicationServices.Application.MenuGroups.GetType().InvokeMember(
                        "Item",
                        BindingFlags.GetProperty,
                        null,
                        Autodesk.AutoCAD.ApplicationServices.Application.MenuGroups,
                        new object[] { i });

                    string menuGroupPath = menuGroup.GetType().InvokeMember(
                        "MenuFilename",
                        BindingFlags.GetProperty,
                        null,
                        menuGroup,
                        null).ToString();

                    // Comparison is case-insensitive through ToLower. A menu under support itself
                    // or under another language folder is unloaded, while one under
                    // support\<locale> is kept; with locale "de", support\fr\x.cuix goes and
                    // support\de\x.cuix stays.
                    if (menuGroupPath.ToLower().StartsWith(PathName.ToLower())
                        && !menuGroupPath.ToLower().StartsWith(neutralLanguagePath.ToLower()))
                    {
                        menuGroup.GetType().InvokeMember(
                            "Unload",
                            BindingFlags.InvokeMethod,
                            null,
                            menuGroup,
                            null);
                        odmaClient.writeLogMessage(odmaClient.LOGGER_SEVERITY.LOG_DEBUG,
                            "Unloading " + menuGroupPath);

                        // The main customization file is named by the MENUNAME system variable
                        // plus ".cuix".
                        CustomizationSection current_Cus_Section = new CustomizationSection(
                            (Autodesk.AutoCAD.ApplicationServices.Core.Application.GetSystemVariable("MENUNAME")).ToString() + ".cuix");

                        //check if the menu file is in the active partials
                        if (!current_Cus_Section.PartialCuiFiles.Contains(menuGroupPath))
                            break;

                        //remove the filepath from the partials
                        current_Cus_Section.PartialCuiFiles.Remove(menuGroupPath);

                        foreach (Workspace workspace in current_Cus_Section.Workspaces)
                        {
                            // Saving each workspace's section keeps the removal of the partial
                            // file.
                            workspace.CustomizationSection.Save();
                        }
                        break;
                    }
                }
            }
            catch (System.Exception e)
            {
                // just log and continue
                odmaClient.writeLogMessage(odmaClient.LOGGER_SEVERITY.LOG_DEBUG, "UnloadMenuIfWrong exception:" + e.Message);
            }
        }

        protected static void AddAssemblyResolveHandler()
        {
            // The same resolver serves both normal and reflection-only loads.
            AppDomain.CurrentDomain.ReflectionOnlyAssemblyResolve += new ResolveEventHandler(CurrentDomain_AssemblyResolve);
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(CurrentDomain_AssemblyResolve);
        }

        /// <summary>
        /// Returns the assembly to load, or null to let the runtime report its usual load failure.
        /// Only names starting with "sessionfilemgr" or with this assembly's own name are handled;
        /// every other request returns null at once.
        /// </summary>
        protected static Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            Assembly result = null; //the assembly that would resolve the failed assembly load request
            string resultAssemblyPath = ""; //the fully qualified path to the assembly (result variable)
            string lowerAssemblyName = args.Name.ToLower(); //cache the assembly name

            if (lowerAssemblyName.StartsWith(SessionFileManagerModuleName) || lowerAssemblyName.StartsWith(typeof(ExtApp).Assembly.GetName().Name.ToLower()))
            {
                // Reads the culture that Initialize assigns, so resource lookups follow the
                // Windows culture reported by the ODMA client. A culture "de-DE" gives the folder
                // name "de-de".
                string iso2code = Resources.Culture.Name.ToLower(); //like en,us,ru
                // Takes the simple name before the first comma of the display name and adds
                // ".dll". For example, "SessionFileMgr.resources, Version=…, Culture=de" gives
                // "SessionFileMgr.resources.dll".
                String assemblyFileName = args.Name.Substring(0, lowerAssemblyName.IndexOf(',')) + DLLExtension;

                if (lowerAssemblyName.StartsWith(SessionFileManagerModuleName))
                {
                    //session file manager load - it is mandatory
                    StringBuilder installPath = new StringBuilder(255);
                    // The install folder comes from the ODMA client through a 255-character
                    // buffer.
                    odmaClient.getInstallPath(installPath);
                    if (lowerAssemblyName.Contains(ResourcesFileID))
                    {
                        //ok client need session file manager resources - check if we have something
                        if (NeutralLanguage != iso2code)
                        {
                            // Only cultures other than exactly "en" get a satellite path. For "en"
                            // the path stays empty and null is returned, so neutral resources come
                            // from the main binary. A culture such as "en-us" is still looked up
                            // in its own folder.
                            resultAssemblyPath = Path.Combine(installPath.ToString(), iso2code); //we need f.e. c:\Session File Manager 2010\en subdirectory
                            resultAssemblyPath = Path.Combine(resultAssemblyPath, assemblyFileName);
                        }
                    }
                    else
                    {
                        resultAssemblyPath = Path.Combine(installPath.ToString(), assemblyFileName); //we need f.e. c:\Session File Manager 2010\SessionFileMgr.dll
                    }
                }
                else if (lowerAssemblyName.Contains(ResourcesFileID))
                {
                    //we need resources - check if we can find them
                    //first things first - do not load neutral language (seems neutral language should be part of the main binary)
                    if (NeutralLanguage != iso2code)
                    {
                        //where this module located?
                        String installDir = Path.GetDirectoryName(typeof(ExtApp).Assembly.CodeBase);
                        // Strips the file URI prefix that remains from CodeBase, so the combined
                        // result is a plain file path.
                        installDir = installDir.Replace("file:\\", "");
                        resultAssemblyPath = Path.Combine(installDir, iso2code); //we need f.e. c:\Session File Manager 2010\en subdirectory
                        resultAssemblyPath = Path.Combine(resultAssemblyPath, assemblyFileName);
                    }
                }
            }

            if (!string.IsNullOrEmpty(resultAssemblyPath))
            {
                // A missing file or a failed load is logged rather than thrown, and null is
                // returned in either case.
                if (File.Exists(resultAssemblyPath))
                {
                    try
                    {
                        odmaClient.writeLogMessage(odmaClient.LOGGER_SEVERITY.LOG_DEBUG, "Resolving assembly, loading from " + resultAssemblyPath);
                        result = Assembly.LoadFrom(resultAssemblyPath);
                    }
                    catch (System.Exception e)
                    {
                        odmaClient.writeLogMessage(odmaClient.LOGGER_SEVERITY.LOG_DEBUG, "Failed resolving managed part module because of " + e.ToString());
                    }
                }
                else
                {
                    odmaClient.writeLogMessage(odmaClient.LOGGER_SEVERITY.LOG_DEBUG, "Failed resolving managed part module because file " + resultAssemblyPath + " is not found");
                }
            }

            return result;
        }

        #region IExtensionApplication Members

        /// <summary>
        /// Exceptions are logged and swallowed, so a failure here does not stop AutoCAD from
        /// loading the module.
        /// </summary>
        public void Initialize()
        {
            try
            {
                // Registered first so that later steps touching session-file-manager or satellite
                // assemblies can be resolved.
                AddAssemblyResolveHandler();

                //resources part
                CultureInfo ci = new CultureInfo(odmaClient.GetWinCultureCode());
                // Must be set before the resolver needs it, since satellite lookups read
                // Resources.Culture.
                Resources.Culture = ci;

                UnloadMenuIfWrong();
                new SheetSetMgr();
                odmaClient.writeLogMessage(odmaClient.LOGGER_SEVERITY.LOG_DEBUG, "ODMA Managed Arx is loaded");
                // The returned section is discarded.
                Autodesk.AutoCAD.ApplicationServices.Core.Application.UserConfigurationManager.OpenGlobalSection();
            }
            catch (System.Exception e)
            {
                // just log and continue
                odmaClient.writeLogMessage(odmaClient.LOGGER_SEVERITY.LOG_DEBUG, "ARX initialisation exception:" + e.Message);
            }
        }
        public void Terminate()
        {
            try
            {
                odmaClient.writeLogMessage(odmaClient.LOGGER_SEVERITY.LOG_DEBUG, "ODMA Managed Arx is terminating");

                // remove menu open event handler
                if (m_pMenuOpeningHandler != null)
                {
                    // Removes the handler through the saved delegate so the menu no longer calls
                    // into this module.
                    ComponentManager.ApplicationMenu.Opening -= m_pMenuOpeningHandler;
                }

                // return initial command handler
                if (m_MenuHandler != null)
                {
                    m_MenuHandler.ReturnInitialHandler();
                }

                // remove WM_QUIT hook
                if (SheetSetMgr.Instance != null)
                {
                    // Sheet set cleanup runs only if a manager instance exists, in this order:
                    // unhook WM_QUIT, close databases, then dispose.
                    odmaClient.RemoveWM_Quit();

                    // close all DST to avoid locking files
                    SheetSetMgr.Instance.CloseAllDatabases();

                    // proper dispose of sheet set manager's resources
                    SheetSetMgr.Instance.Dispose();
                }

                // 'Force' garbage collect, as Terminate seems to happen much faster 
                // than the app domain shutdown
                GC.Collect();
            }
            catch (System.Exception e)
            {
                // just log and continue
                odmaClient.writeLogMessage(odmaClient.LOGGER_SEVERITY.LOG_DEBUG, "ARX terminating exception:" + e.Message);
            }
        }

        #endregion
    }

    class sessionFileManager
    {
        /// <summary>
        /// Registers the document only when the ODMA lookup returns DMS_ERROR_OK with a non-empty
        /// ID and path, and when the session file manager knows that ID under "ODMA" (a non-empty
        /// Guid). Any exception is logged at error severity.
        /// </summary>
        public static void addDocument(SheetSetDBDescriptor descr)
        {
            try
            {
               SessionFileMgr.ISessionFileMgr sessionFileManager = SessionFileMgr.SFMFactory.getSFMnet();

               StringBuilder szId = new StringBuilder(255);
               StringBuilder szPath = new StringBuilder(255);
               if(odmaClient.documentGetIDAndPath(descr.dbDocumentID, szId, szId.Capacity, szPath, szPath.Capacity) == (int)odmaClient.odDocumentErrorCode.DMS_ERROR_OK && szId.Length > 0 && szPath.Length > 0)
               {
                   // Looks up the ODMA document ID in the session file manager; Guid.Empty means
                   // it is not known there.
                   System.Guid nDocId = sessionFileManager.GetDocumentId("ODMA", szId.ToString());
                   if (nDocId != System.Guid.Empty)
                   {
                       string sheetName = descr.Database.GetSheetSet().GetName();

                       // nDocId is passed by reference, and the second registration ("ACAD", "0")
                       // receives whatever value the first call leaves in it.
                       sessionFileManager.AddManagedDocument(ref nDocId, "DST", sheetName);
                       sessionFileManager.AddManagedDocument(ref nDocId, "ACAD", "0");
                   }
               }
            }
            catch (System.Exception e)
            {
                odmaClient.writeLogMessage(odmaClient.LOGGER_SEVERITY.LOG_ERROR, "Add DST document to SFM exception:" + e.Message);
            }
        }
    }
}
