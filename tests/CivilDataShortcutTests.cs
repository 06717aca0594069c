/*
 * Exercises DataShortcutProject and DataShortcut against a project folder and a DMS folder that
 * each test makes fresh in a new temporary folder. The constructor writes a DMS index with two
 * documents and a Surfaces record for EG, and points DMS_FOLDER at the DMS folder; Dispose deletes
 * the whole tree. DMS_FOLDER is a process-wide setting, so the assembly attribute turns off
 * parallel runs to keep one test's setup from redirecting another test's lookups. Tests write
 * records with Record, reopen them from disk through Open, and read saved XML back with FileNode.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using CivilDataShortcut;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Each test makes its own project folders and DMS folder (DMS_FOLDER) in a new temporary folder.
    /// </summary>
    public class CivilDataShortcutTests : IDisposable
    {
        private const string EgGuid = "0123456789abcdef0123456789abcdef";
        private readonly string m_Dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        private readonly string m_Prj;

        public CivilDataShortcutTests()
        {
            m_Prj = Path.Combine(m_Dir, "prj");
            Directory.CreateDirectory(Path.Combine(m_Dir, "dms"));
            File.WriteAllText(Path.Combine(m_Dir, "dms", "EG.dwg"), "surface");
            // D1 has only an id and a file, so only a file-name lookup can find it; D9 has the
            // four-column form, referred to by project P1 with reference id 42, which is what a
            // reference-id lookup matches.
            File.WriteAllText(Path.Combine(m_Dir, "dms", "index.txt"), "D1\tEG.dwg\nD9\tOther.dwg\tP1\t42\n");
            Environment.SetEnvironmentVariable("DMS_FOLDER", Path.Combine(m_Dir, "dms"));
            // The guid of the shortcut is the text after the underscore in the record's file name;
            // ModelId 42 is the same number as D9's reference id in the index.
            Record(RecordPath("Surfaces", "EG_" + EgGuid + ".xml"), "EG", "EG.dwg", " ModelId=\"42\"");
        }

        public void Dispose()
        {
            Directory.Delete(m_Dir, true);
        }

        private string RecordPath(string type, string fileName)
        {
            return Path.Combine(m_Prj, "_Shortcuts", type, fileName);
        }

        private static void Record(string path, string name, string file, string attributes)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // A minimal record: the Shortcut name attribute starts empty, DwgRelPath holds the
            // relative folder, and File carries the document name plus any extra attributes passed
            // in.
            File.WriteAllText(path, "<ProjectInfo><Shortcuts><Shortcut name=\"\"><DwgRelPath path=\"dwg\"/><Criteria><Object name=\""
                + name + "\"/><File name=\"" + file + "\"" + attributes + "/></Criteria></Shortcut></Shortcuts></ProjectInfo>");
        }

        private static XmlElement FileNode(string path)
        {
            XmlDocument xml = new XmlDocument();
            xml.Load(path);
            // The File element is where the tests expect Filename and ModelId to be stored.
            return (XmlElement)xml.SelectSingleNode("ProjectInfo/Shortcuts/Shortcut/Criteria/File");
        }

        private static Control Find(Control parent, Func<Control, bool> match)
        {
            foreach (Control control in parent.Controls)
            {
                // The search is depth-first: a control that matches wins over its children, the
                // first match in control order is returned, and null comes back when nothing
                // matches.
                Control found = match(control) ? control : Find(control, match);
                if (found != null)
                {
                    return found;
                }
            }

            return null;
        }

        private DataShortcut Open(string name, string odmaId = "P1")
        {
            // Each call reopens the project from disk, so assertions see what was saved rather
            // than an object held in memory; Single throws unless exactly one shortcut has that
            // name.
            return new DataShortcutProject(m_Prj, odmaId).Shortcuts.Single(s => s.Name == name);
        }

        [Fact]
        public void OpenProject_ReadsEachRecordWithTheTypeOfItsSubfolder()
        {
            Record(RecordPath("Alignments", "Road_fedcba9876543210fedcba9876543210.xml"), "Road", "Road.dwg", "");
            // Unknown names no DataShortcutType, so this record is skipped and the count stays at
            // 2.
            Record(RecordPath("Unknown", "X_fedcba9876543210fedcba9876543211.xml"), "X", "X.dwg", "");

            DataShortcutProject project = new DataShortcutProject(m_Prj, "P1");

            Assert.Equal(2, project.Shortcuts.Count);
            DataShortcut eg = project.Shortcuts.Single(s => s.Type == DataShortcutType.Surfaces);
            Assert.Equal(new[] { "EG", "dwg", "EG.dwg", "42", new Guid(EgGuid).ToString() },
                new[] { eg.Name, eg.DWGRelPath, eg.Filename, eg.ModelId.ToString(), eg.Guid.ToString() });
            Assert.Equal("Road", project.Shortcuts.Single(s => s.Type == DataShortcutType.Alignments).Name);
        }

        [Fact]
        public void Load_TakesTheGuidFromAFileNameWithoutADot()
        {
            // The path has no .xml extension, so the guid must be read from the text after the
            // underscore up to the end of the name.
            string path = Path.Combine(m_Dir, "EG_fedcba9876543210fedcba9876543210");
            Record(path, "EG", "EG.dwg", "");
            DataShortcut eg = Open("EG");

            eg.Load(path);

            Assert.Equal(new Guid("fedcba9876543210fedcba9876543210"), eg.Guid);
        }

        [Fact]
        public void Save_WritesTheEditsBackIntoTheRecord()
        {
            DataShortcut eg = Open("EG");
            eg.Filename = "New.dwg";
            eg.DWGRelPath = "elsewhere";

            eg.Save();

            DataShortcut saved = Open("EG");
            Assert.Equal("New.dwg", saved.Filename);
            Assert.Equal("elsewhere", saved.DWGRelPath);
            // After Save, the Shortcut element's name attribute is expected to be the file name, a
            // colon, then the object name.
            Assert.Equal("New.dwg:EG", FileNode(saved.XmlFilename).ParentNode.ParentNode.Attributes["name"].Value);
        }

        [Fact]
        public void ModelId_KeptWhenTheAttributeIsMissing_AndSavedOnlyWhenNonZero()
        {
            string roadPath = RecordPath("Alignments", "Road_fedcba9876543210fedcba9876543210.xml");
            Record(roadPath, "Road", "Road.dwg", "");
            // Road's record has no ModelId, and saving it with ModelId still at zero must not add
            // one.
            Open("Road").Save();
            Assert.False(FileNode(roadPath).HasAttribute("ModelId"));

            DataShortcut eg = Open("EG");
            // EG already holds ModelId 42, and Road's record lacks the attribute, so loading Road
            // leaves 42 in place; the following Save then writes 42 into Road's record.
            eg.Load(roadPath);
            Assert.Equal(42, eg.ModelId);
            eg.Save();
            Assert.Equal("42", FileNode(roadPath).GetAttribute("ModelId"));
        }

        [Fact]
        public void Clone_CopiesTheRecordUnderTheNewProjectFolder()
        {
            string prj2 = Path.Combine(m_Dir, "prj2");

            DataShortcut clone = Open("EG").Clone(new DataShortcutProject(prj2, "P2"));

            Assert.Equal(Path.Combine(prj2, "_Shortcuts", "Surfaces", "EG_" + EgGuid + ".xml"), clone.XmlFilename);
            Assert.Equal("EG.dwg", new DataShortcutProject(prj2, "P2").Shortcuts.Single().Filename);
        }

        [Fact]
        public void ReferenceODMAID_ByReferenceIdWithinTheProjectFirst_ElseByFileName()
        {
            // Under project P1, index line D9 (P1, 42) matches EG's reference id 42, so D9 is
            // chosen.
            DataShortcutRefInfo refInfo = Open("EG").RefInfo;
            Assert.Equal("D9", refInfo.ReferenceODMAID);
            Assert.Equal(42u, refInfo.RefElmID);
            Assert.Equal(42, refInfo.MasterModelID);

            // Under P2 no line carries that project, so the lookup falls back to the file name
            // EG.dwg, which is D1.
            Assert.Equal("D1", Open("EG", "P2").ReferenceODMAID);
        }

        [Fact]
        public void IsDeleted_WhenTheFileNameIsMarkedDeleted()
        {
            // A file name that starts with dms_deleted. marks the shortcut as deleted.
            Record(RecordPath("Surfaces", "Old_fedcba9876543210fedcba9876543210.xml"), "Old", "dms_deleted.EG.dwg", "");

            Assert.True(Open("Old").IsDeleted);
            Assert.False(Open("EG").IsDeleted);
        }

        [Fact]
        public void CopyTo_ExportsEachRelatedDocumentToTheFileThatTheUserPicks()
        {
            string target = Path.Combine(m_Dir, "picked.dwg");
            // CopyTo blocks in a modal save dialog. This Windows Forms timer ticks on the same
            // thread once the dialog's message loop runs; it replaces the file name box's text,
            // EG.dwg, with the target path and presses Save.
            Timer answer = new Timer { Interval = 500 };
            answer.Tick += (sender, e) =>
            {
                answer.Stop();
                // The save dialog is taken to be the last of the open forms.
                Form dialog = Application.OpenForms.Cast<Form>().Last();
                Find(dialog, c => c is ComboBox && c.Text == "EG.dwg").Text = target;
                ((Button)Find(dialog, c => c is Button && c.Text == "Save")).PerformClick();
            };
            answer.Start();
            DataShortcutProject prj2 = new DataShortcutProject(Path.Combine(m_Dir, "prj2"), "P2");

            new DataShortcutProject(m_Prj, "P1").CopyTo(prj2);

            // The exported copy must hold the DMS file's text, and the reopened target project's
            // record must name the picked path.
            Assert.Equal("surface", File.ReadAllText(target));
            Assert.Equal(target, new DataShortcutProject(prj2.Folder, "P2").Shortcuts.Single().Filename);
        }
    }
}
