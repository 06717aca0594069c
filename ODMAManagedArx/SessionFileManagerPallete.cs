/*
 * Provides the sfm and dmssessionfilemanager commands, which show or hide a palette hosting the
 * session file manager control, and records the palette's visibility in AutoCAD's global user
 * configuration when the palette set is saved.
 */
using System;
using System.Windows.Forms;
using Autodesk.AutoCAD.ApplicationServices.Core;
using SessionFileMgr;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Windows;
using Autodesk.AutoCAD.ApplicationServices;

namespace ODMAManagedArx
{
    public class SessionFileManagerPallete
    {
        /// <summary>
        /// Created on first use and reused afterwards, so the control is added only once.
        /// </summary>
        public static PaletteSet ps;

        //main command AutoCAD initiations
        [CommandMethod("dmssessionfilemanager")]
        public static void dmssessionfilemanager()
        {
            Sfm();
        }

        [CommandMethod("sfm")]
        public static void Sfm()
        {
            // Does nothing at all when the DMS is disabled.
            if (!odmaClient.GetDmsEnabled())
            {
                return;
            }

            if (ps == null)
            {
                // The fixed Guid identifies this palette set to AutoCAD across sessions.
                ps = new PaletteSet("dmssessionfilemanager", new Guid("1C38113B-4180-4d8d-9869-0B1B7FF21E2A"));
                ps.Save += new PalettePersistEventHandler(ps_Save);
                ps.Style = PaletteSetStyles.UsePaletteNameAsTitleForSingle |
                           PaletteSetStyles.ShowPropertiesMenu |
                           PaletteSetStyles.ShowAutoHideButton |
                           PaletteSetStyles.ShowCloseButton;
                ps.MinimumSize = new System.Drawing.Size(300, 300);
                ps.Name = SFMFactory.getSFMnet().GetName();
                // The session file manager object is itself a Windows Forms control; its Text
                // becomes the palette's tab name.
                Control c = (Control)SFMFactory.getSFMnet();
                c.Dock = DockStyle.Fill;
                ps.Add(c.Text, c);
            }
            // Each call flips visibility, so running the command again hides an open palette.
            ps.Visible = !ps.Visible;
        }
        private static void ps_Save(object sender, PalettePersistEventArgs e)
        {
            IConfigurationSection section = Autodesk.AutoCAD.ApplicationServices.Core.Application.UserConfigurationManager.OpenGlobalSection();
            // Stores the current visibility under the property name defined on ExtApp.
            section.WriteProperty(ExtApp.s_sShowSFMPropperty, ps.Visible);
        }

        static SessionFileManagerPallete Instance = new SessionFileManagerPallete();
    }
} 
