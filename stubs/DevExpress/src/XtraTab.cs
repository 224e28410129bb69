// Stand-in for the called members of DevExpress.XtraTab: a tab control over System.Windows.Forms.TabControl.
using System.Windows.Forms;

namespace DevExpress.XtraTab
{
    public delegate void TabPageChangedEventHandler(object sender, TabPageChangedEventArgs e);

    /// <summary>
    /// Only Page is carried here; DevExpress also gives PrevPage.
    /// </summary>
    public class TabPageChangedEventArgs
    {
        public TabPageChangedEventArgs(XtraTabPage page)
        {
            Page = page;
        }

        public XtraTabPage Page { get; }
    }

    public class XtraTabPage : TabPage
    {
        /// <summary>A disabled page greys its controls and cannot be selected.</summary>
        public bool PageEnabled { get => Enabled; set => Enabled = value; }

        public XtraTabControl TabControl => Parent as XtraTabControl;
    }

    public class XtraTabControl : TabControl
    {
        public event TabPageChangedEventHandler SelectedPageChanged;

        protected override void OnSelecting(TabControlCancelEventArgs e)
        {
            if (e.TabPage is XtraTabPage page && !page.PageEnabled)
                e.Cancel = true;
            base.OnSelecting(e);
        }

        protected override void OnSelectedIndexChanged(System.EventArgs e)
        {
            base.OnSelectedIndexChanged(e);
            SelectedPageChanged?.Invoke(this, new TabPageChangedEventArgs(SelectedTab as XtraTabPage));
        }
    }
}
