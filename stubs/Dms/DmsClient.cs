// Stand-in for the document management system (DMS) and its client library, which can't be had
// here. The DMS is the folder that the DMS_FOLDER setting names: its documents' files beside one
// index file, index.txt, a document a line, tab-separated: its ODMA id, its file and, where a
// project refers to it, the project's ODMA id and the reference id.
using System;
using System.IO;
using System.Linq;

namespace Dms
{
    /// <summary>
    /// The DMS client: finds documents in the DMS folder's index and copies them out.
    /// </summary>
    public class DmsClient
    {
        private string Folder
        {
            get { return Environment.GetEnvironmentVariable("DMS_FOLDER") ?? ""; }
        }

        /// <summary>
        /// DMS support is on when the DMS folder is there.
        /// </summary>
        public bool IsEnabled
        {
            get { return Directory.Exists(Folder); }
        }

        /// <summary>
        /// Where the DMS client is installed, from the DMS_INSTALL_PATH setting.
        /// </summary>
        public string InstallPath
        {
            get { return Environment.GetEnvironmentVariable("DMS_INSTALL_PATH"); }
        }

        /// <summary>
        /// The columns of the first document of the index that matches, or null.
        /// </summary>
        private string[] Find(Func<string[], bool> match)
        {
            string index = Path.Combine(Folder, "index.txt");
            if (!IsEnabled || !File.Exists(index))
            {
                return null;
            }

            return File.ReadAllLines(index).Select(line => line.Split('\t'))
                .FirstOrDefault(columns => columns.Length > 1 && match(columns));
        }

        /// <summary>
        /// The ODMA id of the first document of the index that matches, or an empty string.
        /// </summary>
        private string FindOdmaid(Func<string[], bool> match)
        {
            string[] document = Find(match);
            return document == null ? "" : document[0];
        }

        public string GetOdmaidByReferenceId(string projectOdmaId, ulong referenceId)
        {
            return FindOdmaid(columns => columns.Length > 3 && columns[2] == projectOdmaId && columns[3] == referenceId.ToString());
        }

        public string GetOdmaidByFilename(string filename)
        {
            return FindOdmaid(columns => columns[1] == Path.GetFileName(filename));
        }

        public string GetOdmaidByPath(string path)
        {
            return FindOdmaid(columns => Path.GetFullPath(Path.Combine(Folder, columns[1])) == Path.GetFullPath(path));
        }

        /// <summary>
        /// The path of the document's file in the DMS folder, or null when the DMS does not hold it.
        /// </summary>
        public string GetDocumentPath(string odmaId)
        {
            string[] document = Find(columns => columns[0] == odmaId);
            return document == null ? null : Path.Combine(Folder, document[1]);
        }

        public bool CopyOutDocument(string odmaId, string targetPath)
        {
            string path = GetDocumentPath(odmaId);
            if (path == null)
            {
                return false;
            }

            File.Copy(path, targetPath, true);
            return true;
        }
    }
}
