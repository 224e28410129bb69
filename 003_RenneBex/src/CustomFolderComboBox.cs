using System;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;

namespace RenneBex
{
  //Needed for The Visual Studio ToolBox Icon 
  [ToolboxBitmap(typeof(ModuleRoot), "RenneBex.Resources.RenneBexCustomCombo16.gif"), Description("The CustomFolderComboBox is a simple component that allows to display folders and drives in a combo box with its associated icons. It is kept with basic functionality to allow for further extension by the programmer.")]
  public abstract class CustomFolderComboBox : CustomEditComboBox
  {
    #region private members
    /// <summary>
    /// Backing field for ShowFullPath; also passed to every item when it is drawn.
    /// </summary>
    private bool mShowFullPath;
    /// <summary>
    /// Holds the handlers registered to the ShowOptionChangedEvent
    /// </summary>
    private EventHandler<ShowOptionEventArgs> ShowOptionChangedHandler;
    #endregion

    #region constructor and destructor
    /// <summary>
    /// This is the standard constructor of the custom foler combobox
    /// </summary>
    protected CustomFolderComboBox()
    {
      // Add the draw item event handler
      DrawItem += new DrawItemEventHandler(CustomFolderComboDrawItemHandler);
    }
    #endregion

    #region public and private members
    /// <summary>
    /// This method is called each time an item in the combo box is drawn. It dispatches the drawing to the
    /// ShellComboItem at the given index. For an index outside the item range only the background is drawn.
    /// </summary>
    /// <param name="sender">The combo box that raised the event.</param>
    /// <param name="p_DrawItemEvent">The drawing information of the item to draw.</param>
    protected void CustomFolderComboDrawItemHandler(object sender, DrawItemEventArgs p_DrawItemEvent)
    {

      if (p_DrawItemEvent == null)
      {
        throw new ArgumentNullException("p_DrawItemEvent");
      }

      //just draw in case this is not the preselection item or so or if mustdraw is set
      if ((p_DrawItemEvent.Index >= 0) && (p_DrawItemEvent.Index < Items.Count))
      {

        // Items that are not ShellComboItem are skipped and left undrawn, with no background.
        ShellComboItem toDraw = Items[p_DrawItemEvent.Index] as ShellComboItem;

        //only shell combo items are able to draw themselves
        if (toDraw != null)
        {
          toDraw.DrawItem(this, p_DrawItemEvent, mShowFullPath);
        }
        // The background is drawn only for indexes outside the range, such as -1 for the edit
        // area.
        return;
      }
      //draw the background, we do not want to collide with the textbox 


      p_DrawItemEvent.DrawBackground();
    }

    /// <summary>
    /// This method can be used to update the internal display if
    /// properties have been changed.
    /// </summary>
    protected void UpdateOverlayTextBox()
    {
      ShellComboItem selItem = SelectedItem as ShellComboItem;
      if (selItem != null)
      {
        // While the user is editing, or when full paths are enabled, the path is shown so the text
        // can be edited and typed as a location; otherwise the caption is shown.
        if (OverlayTextBox.Focused || mShowFullPath)
        {
          // Items with an empty path fall back to their caption.
          if (selItem.PIDL.Path.Length > 0)
          {
            OverlayTextBox.Text = selItem.PIDL.Path;
          }
          else
          {
            OverlayTextBox.Text = selItem.Caption;
          }
        }
        else
        {
          OverlayTextBox.Text = selItem.Caption;
        }
      }

      // The refresh runs even when no ShellComboItem is selected.
      this.Refresh();

    }
    /// <summary>
    /// In case of showing, an item, the complete path to this item is set into the internal
    /// textbox overlay.
    /// </summary>
    [Category("ShellBrowser"), Description("If set to true, the full path of the selected item is shown in the combobox")]
    [DefaultValue(false)]
    public bool ShowFullPath
    {
      get { return mShowFullPath; }
      set
      {
        if (mShowFullPath == value)
        {
          return;
        }
        mShowFullPath = value;
        UpdateOverlayTextBox();
        // Sends false, meaning this change does not require a full refresh.
        OnShowOptionChanged(this, false);
      }
    }
    #endregion

    #region internal methods
    /// <summary>
    /// This technically internal method implements the ShowOption event to get
    /// rieported each time ShowFullPath has been changed. It receives a flag
    /// NeedFullRefresh to indicate a required full refresh.
    /// </summary>
    [Category("ShellBrowser"), Description("Register to this event to get informed about an optionchange of the Show{...} properties.")]
    public event EventHandler<ShowOptionEventArgs> ShowOptionChangedEvent
    {
      add
      {
        EventHandler<ShowOptionEventArgs> showOptionChange = this.ShowOptionChangedHandler, showOptionChange2;
        do
        {
          showOptionChange2 = showOptionChange;
          // Same lock-free compare-and-swap subscription as Initialized.
          showOptionChange = System.Threading.Interlocked.CompareExchange(ref this.ShowOptionChangedHandler, (EventHandler<ShowOptionEventArgs>)System.Delegate.Combine(showOptionChange2, value), showOptionChange2);
        }
        while (showOptionChange != showOptionChange2);
      }
      remove
      {
        EventHandler<ShowOptionEventArgs> showOptionChange = this.ShowOptionChangedHandler, showOptionChange2;
        do
        {
          showOptionChange2 = showOptionChange;
          showOptionChange = System.Threading.Interlocked.CompareExchange(ref this.ShowOptionChangedHandler, (EventHandler<ShowOptionEventArgs>)System.Delegate.Remove(showOptionChange2, value), showOptionChange2);
        }
        while (showOptionChange != showOptionChange2);
      }
    }
    /// <summary>
    /// Call this internal method if you want to rise the Show Option Changed event.
    /// </summary>
    protected void OnShowOptionChanged(object p_Sender, bool p_NeedFullRefresh)
    {
      if (ShowOptionChangedHandler != null)
      {
        // The p_Sender passed in is forwarded unchanged as the event sender.
        ShowOptionChangedHandler.Invoke(p_Sender, new ShowOptionEventArgs(p_NeedFullRefresh));
      }
    }

    #endregion
  }
  /// <summary>
  /// Carries whether listeners must fully refresh after a Show option change; the parameterless
  /// constructor defaults this to true.
  /// </summary>
  public class ShowOptionEventArgs : EventArgs
  {
    private readonly bool m_NeedFullRefresh;
    ///<summary>This one returns if ShowOptionChange forces a full refresh during upcoming update</summary>
    public bool NeedFullRefresh
    {
      get { return m_NeedFullRefresh; }
    }
    /// <summary>
    /// Default construtor w/o argument
    /// </summary>
    public ShowOptionEventArgs()
      : this(true)
    {
    }
    /// <summary>
    /// Constructor with Arguments for full refresh parameter
    /// </summary>
    /// <param name="p_NeedFullRefresh">true if the option change requires a full refresh.</param>
    public ShowOptionEventArgs(bool p_NeedFullRefresh)
    {
      m_NeedFullRefresh = p_NeedFullRefresh;
    }
  }
}
