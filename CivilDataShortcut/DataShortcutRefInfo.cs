/*
 * Carries reference data that DataShortcut.RefInfo fills from one shortcut's model id and
 * reference ODMAID.
 */
namespace CivilDataShortcut
{
    public class DataShortcutRefInfo
    {
        public int MasterModelID { get; set; }
        public int ModelID { get; set; }
        public string ReferenceODMAID { get; set; }
        /// <summary>
        /// RefInfo sets this from the same model id as MasterModelID, cast to unsigned.
        /// </summary>
        public ulong RefElmID { get; set; }
    }
}
