/*
 * A menu item that keeps a shell column id next to its displayed title. The id is assigned after
 * construction through ShColumnID.
 */
using System.Windows.Forms;


namespace RenneBex
{
    internal class HeaderMenuItem : ToolStripMenuItem
    {
        private SHCOLUMNID m_ShColumnID;


        public HeaderMenuItem(string title)
            : base(title)
        {
        }


        public SHCOLUMNID ShColumnID
        {
            get
            {
                return m_ShColumnID;
            }
            set
            {
                m_ShColumnID = value;
            }
        }
    }
}
