using System;
using System.Globalization;
using System.IO;
using System.Text;
using Dms;

namespace ODMAManagedArx
{
    /// <summary>
    /// The plug-in's door to the DMS client: its log, the user's language, and what the DMS client
    /// knows (its install path, whether DMS support is on, the documents it holds).
    /// </summary>
    static class odmaClient
    {
        public enum LOGGER_SEVERITY
        {
            LOG_DEBUG,
            LOG_ERROR
        }

        public enum odDocumentErrorCode
        {
            DMS_ERROR_OK,
            DMS_ERROR_NOT_FOUND
        }

        private static readonly DmsClient m_Dms = new DmsClient();
        private static EventHandler m_QuitHandler;

        public static string GetAppDataFolder()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        }

        /// <summary>
        /// The user's language, like en or de.
        /// </summary>
        public static string GetLocale()
        {
            return CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
        }

        /// <summary>
        /// The culture of the user's language, like en or de.
        /// </summary>
        public static string GetWinCultureCode()
        {
            CultureInfo culture = CultureInfo.CurrentUICulture;
            return culture.IsNeutralCulture ? culture.Name : culture.Parent.Name;
        }

        /// <summary>
        /// Appends a line to the log, ODMA/odma.log in the user's app-data folder.
        /// </summary>
        public static void writeLogMessage(LOGGER_SEVERITY severity, string message)
        {
            string folder = Path.Combine(GetAppDataFolder(), "ODMA");
            Directory.CreateDirectory(folder);
            File.AppendAllText(Path.Combine(folder, "odma.log"), DateTime.Now.ToString("s") + " " + severity + " " + message + Environment.NewLine);
        }

        public static void getInstallPath(StringBuilder installPath)
        {
            installPath.Append(m_Dms.InstallPath);
        }

        public static bool GetDmsEnabled()
        {
            return m_Dms.IsEnabled;
        }

        /// <summary>
        /// The DMS id and path of the document in the file, when the DMS holds it.
        /// </summary>
        public static int documentGetIDAndPath(string file, StringBuilder id, int idSize, StringBuilder path, int pathSize)
        {
            string odmaId = m_Dms.GetOdmaidByPath(file);
            if (odmaId == "")
            {
                return (int)odDocumentErrorCode.DMS_ERROR_NOT_FOUND;
            }

            id.Append(odmaId);
            path.Append(m_Dms.GetDocumentPath(odmaId));
            return (int)odDocumentErrorCode.DMS_ERROR_OK;
        }

        /// <summary>
        /// Hooks the handler to the host's quit notice (WM_QUIT).
        /// </summary>
        public static void SetWM_Quit(EventHandler onQuit)
        {
            m_QuitHandler = onQuit;
            Autodesk.AutoCAD.ApplicationServices.Application.QuitWillStart += m_QuitHandler;
        }

        public static void RemoveWM_Quit()
        {
            Autodesk.AutoCAD.ApplicationServices.Application.QuitWillStart -= m_QuitHandler;
        }
    }
}
