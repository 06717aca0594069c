using System;
using System.Xml;
using System.IO;

namespace CivilDataShortcut
{
    public class DataShortcut
    {
        public DataShortcutProject Project { get; private set; }

        internal DataShortcut(DataShortcutType type, DataShortcutProject prj, int modelId)
        {
            Type = type;
            ModelId = modelId;
            Project = prj;
        }

        internal DataShortcut(DataShortcutType type, DataShortcutProject prj)
        {
            Type = type;
            Project = prj;
        }

        public string XmlFilename { get; private set; }

        /// <summary>
        /// Load information from xml file.
        /// </summary>
        /// <param name="xmlFile"></param>
        public void Load(string xmlFile)
        {
            XmlFilename = xmlFile;

            //from file name
            int index = XmlFilename.LastIndexOf("_");
            int lastDot = XmlFilename.LastIndexOf(".");
            // The GUID is the part of the file name after the last underscore, up to the last dot
            // if there is one, so "x_<32 hex>.xml" yields those 32 characters; an underscore
            // inside the folder path also counts, and any text that is not a valid GUID throws.
            if (-1 != index)
            {
                // Without a dot this takes exactly 32 characters after the underscore and throws
                // if fewer remain.
                string strGuid = XmlFilename.Substring(index + 1, 32);
                if (-1 != lastDot)
                {
                    strGuid = XmlFilename.Substring(index + 1, lastDot - index - 1);
                }

                Guid = new Guid(strGuid);
            }

            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(XmlFilename);

            XmlNode nodeShortcut = xmlDoc.SelectSingleNode("ProjectInfo/Shortcuts/Shortcut");
            if (nodeShortcut != null)
            {
                // Any shortcut node must have Criteria/Object with a name attribute, or this
                // throws a null reference.
                Name = nodeShortcut.SelectSingleNode("Criteria/Object").Attributes["name"].Value;

                XmlNode dwgNode = nodeShortcut.SelectSingleNode("DwgRelPath");
                if (dwgNode != null)
                {
                    DWGRelPath = dwgNode.Attributes["path"].Value;
                }

                XmlNode fileNode = nodeShortcut.SelectSingleNode("Criteria/File");
                if (fileNode != null)
                {
                    Filename = fileNode.Attributes["name"].Value;

                    // ModelId stays at its earlier value (0 for the two-argument constructor) when
                    // the File node has no ModelId attribute.
                    foreach (XmlAttribute attribute in fileNode.Attributes)
                    {
                        if (attribute.Name == "ModelId")
                        {
                            ModelId = int.Parse(attribute.Value);
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Save information to xml file
        /// </summary>
        public void Save()
        {
            XmlDocument xmlDoc = new XmlDocument();
            // Save edits the existing record in place, so Load or Clone must have set XmlFilename
            // first.
            xmlDoc.Load(XmlFilename);

            XmlNode nodeShortcut = xmlDoc.SelectSingleNode("ProjectInfo/Shortcuts/Shortcut");
            if (nodeShortcut != null)
            {
                // The shortcut name attribute is written as "file:name", joining Filename and Name
                // with a colon.
                nodeShortcut.Attributes["name"].Value = Filename + ":" + Name;

                XmlNode dwgNode = nodeShortcut.SelectSingleNode("DwgRelPath");
                if (dwgNode != null)
                {
                    dwgNode.Attributes["path"].Value = DWGRelPath;
                }

                XmlNode fileNode = nodeShortcut.SelectSingleNode("Criteria/File");
                if (fileNode != null)
                {
                    fileNode.Attributes["name"].Value = Filename;

                    bool getModelId = false;
                    foreach (XmlAttribute attribute in fileNode.Attributes)
                    {
                        if (attribute.Name == "ModelId")
                        {
                            attribute.Value = ModelId.ToString();
                            getModelId = true;
                            break;
                        }
                    }

                    // A missing ModelId attribute is added only when ModelId is non-zero, so a
                    // zero id never creates one.
                    if (0 != ModelId && !getModelId)
                    {
                        ((XmlElement)fileNode).SetAttribute("ModelId", ModelId.ToString());
                    }
                }
            }

            xmlDoc.Save(XmlFilename);
        }

        /// <summary>
        /// This is the the reference id by which shortcut reference to the design file.
        /// </summary>
        public int ModelId { get; internal set; }

        /// <summary>
        /// This will return unique ID for each name of shortcut.
        /// </summary>
        public Guid Guid { get; private set; }

        /// <summary>
        /// Null or empty values are not kept, so every read retries both lookups below.
        /// </summary>
        public string _referenceODMAID;

        /// <summary>
        /// This is the the reference id by which shortcut reference to the design file with a string type.
        /// </summary>
        public string ReferenceODMAID
        {
            get
            {
                // The lookup by model id within the project comes first; the lookup by file name
                // runs only if it returns nothing.
                if (string.IsNullOrEmpty(_referenceODMAID))
                {
                    _referenceODMAID = WDManager.Dms.GetOdmaidByReferenceId(Project.ODMAID, (ulong)ModelId);
                }

                if (string.IsNullOrEmpty(_referenceODMAID))
                {
                    _referenceODMAID = WDManager.Dms.GetOdmaidByFilename(Filename);
                }

                return _referenceODMAID;
            }
            set
            {
                _referenceODMAID = value;
            }
        }

        /// <summary>
        /// Type of the shortcut.
        /// </summary>
        public DataShortcutType Type { get; internal set; }

        /// <summary>
        /// File name of the reference file
        /// </summary>
        public string Filename { get; set; }

        /// <summary>
        /// Relative path of DWG File. 
        /// This is important to get the drawing context. 
        /// As we should know the path of where drawing exists.
        /// For some cases, some references are stored in Survey folder, 
        /// so we recommend you get this path first.
        /// </summary>
        public string DWGRelPath { get; set; }


        /// <summary>
        /// Name of the shortcut
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Query whether the shortcut has been deleted.
        /// </summary>
        public bool IsDeleted
        {
            get
            {
                // Throws when Filename is null, as after Load of a record without a Criteria/File
                // node.
                return Filename.Contains("dms_deleted.");
            }
        }

        /// <summary>
        /// This is normally used in the properties while add an annotation in the civil1.2
        /// </summary>
        public DataShortcutRefInfo RefInfo
        {
            get
            {
                DataShortcutRefInfo refInfo = new DataShortcutRefInfo();
                refInfo.MasterModelID = ModelId;
                // The cast keeps the low 32 bits, so a negative ModelId such as -1 becomes
                // 4294967295.
                refInfo.RefElmID = (uint)ModelId;
                // Reading ReferenceODMAID here may query the document management system.
                refInfo.ReferenceODMAID = ReferenceODMAID;

                return refInfo;
            }
        }

        /// <summary>
        /// Export the document to a local file system and set the new filename brought by the new shortcut
        /// </summary>
        /// <returns></returns>
        internal bool ExportRelatedDocument()
        {
            System.Windows.Forms.SaveFileDialog saveFileDlg = new System.Windows.Forms.SaveFileDialog();
            saveFileDlg.FileName = Filename;

            // Cancelling the dialog returns false and leaves Filename unchanged.
            if (System.Windows.Forms.DialogResult.OK != saveFileDlg.ShowDialog())
            {
                return false;
            }

            // Filename changes only after a successful copy-out, so a failed export keeps the old
            // name.
            if (WDManager.Dms.CopyOutDocument(ReferenceODMAID, saveFileDlg.FileName))
            {
                Filename = saveFileDlg.FileName;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Clone a new shortcut
        /// </summary>
        /// <param name="newDsp">The new data
        /// shortcut project that the cloned shortcut belongs to</param>
        /// <returns></returns>
        public DataShortcut Clone(DataShortcutProject newDsp)
        {
            DataShortcut newShortcut = new DataShortcut(Type, newDsp);
            newShortcut.DWGRelPath = DWGRelPath;
            newShortcut.Filename = Filename;
            newShortcut.Guid = Guid;
            newShortcut.Name = Name;
            newShortcut.ModelId = ModelId;
            newShortcut.XmlFilename = XmlFilename;
            // The record path moves by replacing the old project folder text with the new one, so
            // the new path is right only when Project.Folder occurs in XmlFilename; if not, the
            // path is unchanged and the copy below targets the same file.
            newShortcut.XmlFilename = newShortcut.XmlFilename.Replace(Project.Folder, newDsp.Folder);

            // The target folder must exist before File.Copy, which overwrites an existing record.
            Directory.CreateDirectory(Path.GetDirectoryName(newShortcut.XmlFilename));
            File.Copy(XmlFilename, newShortcut.XmlFilename, true);

            // The cached ReferenceODMAID is not copied, so the clone looks it up again against its
            // new project.
            return newShortcut;
        }
    }
}
