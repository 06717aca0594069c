using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.ApplicationServices;

namespace ODMAManagedArx
{
    /// <summary>
    /// A sheet set database that the host opened; its document id is the database's file.
    /// </summary>
    class SheetSetDBDescriptor
    {
        public SheetSetDBDescriptor(SheetSetDatabase database)
        {
            Database = database;
            dbDocumentID = database.FileName;
        }

        public string dbDocumentID { get; private set; }

        public SheetSetDatabase Database { get; private set; }
    }

    /// <summary>
    /// Keeps the sheet set databases that the host opens, registers each with the session file
    /// manager, and closes them at the host's quit notice.
    /// </summary>
    class SheetSetMgr : IDisposable
    {
        private readonly List<SheetSetDBDescriptor> m_Databases = new List<SheetSetDBDescriptor>();

        public SheetSetMgr()
        {
            Instance = this;
            Application.SheetSetManager.DatabaseOpened += OnDatabaseOpened;
            odmaClient.SetWM_Quit(OnQuit);
        }

        public static SheetSetMgr Instance { get; private set; }

        private void OnDatabaseOpened(SheetSetDatabase database)
        {
            SheetSetDBDescriptor descr = new SheetSetDBDescriptor(database);
            m_Databases.Add(descr);
            sessionFileManager.addDocument(descr);
        }

        private void OnQuit(object sender, EventArgs e)
        {
            CloseAllDatabases();
        }

        public void CloseAllDatabases()
        {
            foreach (SheetSetDBDescriptor descr in m_Databases)
            {
                Application.SheetSetManager.Close(descr.Database);
            }

            m_Databases.Clear();
        }

        public void Dispose()
        {
            Application.SheetSetManager.DatabaseOpened -= OnDatabaseOpened;
            Instance = null;
        }
    }
}
