// Stand-in for the DMS client's session file manager module (SessionFileMgr.dll), which can't be
// had here: it keeps the session's managed documents and shows them in its control.
using System;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using Dms;

namespace SessionFileMgr
{
    public interface ISessionFileMgr
    {
        Guid GetDocumentId(string scheme, string id);
        void AddManagedDocument(ref Guid docId, string application, string info);
        string GetName();
    }

    public static class SFMFactory
    {
        private static SessionFileMgrControl s_SFM;

        /// <summary>
        /// The session file manager, also the control that shows it.
        /// </summary>
        public static ISessionFileMgr getSFMnet()
        {
            return s_SFM ?? (s_SFM = new SessionFileMgrControl());
        }
    }

    internal class SessionFileMgrControl : UserControl, ISessionFileMgr
    {
        private readonly DmsClient m_Dms = new DmsClient();
        private readonly ListBox m_Documents = new ListBox { Dock = DockStyle.Fill };

        public SessionFileMgrControl()
        {
            Text = GetName();
            Controls.Add(m_Documents);
        }

        /// <summary>
        /// A stable id for a document that the DMS holds; Guid.Empty for one it does not.
        /// </summary>
        public Guid GetDocumentId(string scheme, string id)
        {
            if (m_Dms.GetDocumentPath(id) == null)
            {
                return Guid.Empty;
            }

            using (MD5 md5 = MD5.Create())
            {
                return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(scheme + ":" + id)));
            }
        }

        public void AddManagedDocument(ref Guid docId, string application, string info)
        {
            m_Documents.Items.Add(application + " " + info + " " + docId);
        }

        public string GetName()
        {
            return "Session File Manager";
        }
    }
}
