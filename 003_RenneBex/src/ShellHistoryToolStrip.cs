using System.Windows.Forms;
using System.Drawing;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Diagnostics;
using System.Reflection;
using Log = System.Diagnostics.Debug;

namespace RenneBex
{
	/// <summary>
	/// The ShellHistoryToolstrip menu provides a convenient way to navigate 
	/// just like you would do using the explorer.
	/// Simply drop the ShellHistoryToolStrip on a ToolStrip container and 
	/// connect it to a ShellControlConnector, off you go!
	/// Customize your forward and back button in the properties editor 
	/// like you would do with any other button in your project.
	/// You can easily add more ToolStripItems to the menu if you desire.
	/// </summary>
	[ToolboxBitmap(typeof(global::ModuleRoot), "RenneBex.Resources.ShellHistoryToolStrip.png")]
	[ToolboxItem(true), 
	Description(  "The ShellHistoryToolstrip menu provides a convenient way to navigate " +
	"just like you would do using the explorer." +
	"Simply drop the ShellHistoryToolStrip on a ToolStrip container and " +
	"connect it to a ShellControlConnector, off you go!" +
	"Customize your forward and back button in the properties editor " +
	"like you would do with any other button in your project." +
	"You can easily add more ToolStripItems to the menu if you desire.")]
	public class ShellHistoryToolStrip : ToolStrip, IShellControl, IShellControlConnectorTarget, ISupportInitialize, ISupportInitializeNotification
	{
		#region Fields

		ShellControlConnector m_ShellControlConnector;
		/// <summary>
		/// Caps each drop-down list separately, so up to nine back and nine forward entries by
		/// default.
		/// </summary>
		private int m_HistoryMaxLength = 9;
		private readonly ShellBrowser m_ShellBrowser = new ShellBrowser();
		private ToolStripSplitButton m_HistoryBackButton;
		private ToolStripSplitButton m_HistoryForwardButton;
		private EventHandler m_HistoryButtonClicked;
		private EventHandler m_DropDownOpening;
		private bool m_DropDownOpened;
		private bool m_Initialized;
		private EventHandler m_Initialized_EventHandler;
		#endregion

		#region Construction
		public ShellHistoryToolStrip()
		{
			m_HistoryButtonClicked = new EventHandler(OnHistoryButtonClicked);
			m_DropDownOpening = new EventHandler(OnDropDownOpening);

			m_HistoryBackButton = new ToolStripSplitButton(string.Empty);
			m_HistoryBackButton.Image = Resources.GetHistoryArrowLeftImage();
			m_HistoryBackButton.ImageScaling = ToolStripItemImageScaling.SizeToFit;
			m_HistoryBackButton.ImageTransparentColor = Color.Magenta;

			m_HistoryForwardButton = new ToolStripSplitButton(string.Empty);
			m_HistoryForwardButton.Image = Resources.GetHistoryArrowRightImage();
			m_HistoryForwardButton.ImageScaling = ToolStripItemImageScaling.SizeToFit;
			m_HistoryForwardButton.ImageTransparentColor = Color.Magenta;

			AttachEventsHandlers(m_HistoryBackButton);
			AttachEventsHandlers(m_HistoryForwardButton);
			Items.Add(m_HistoryBackButton);
			Items.Add(m_HistoryForwardButton);
		}

		#endregion 

		#region Properties

		#region Public
		/// <summary>
		/// Gets the version.
		/// </summary>
		/// <value>The version.</value>
		[Category("ShellBrowser"),
		Description("The current version of the ShellBrowser."),
		Browsable(true), EditorBrowsable(EditorBrowsableState.Always)]
		public string Version
		{
			get
			{
				return Assembly.GetExecutingAssembly().GetName().Version.ToString();
			}
		}

		/// <summary>
		/// <b>ShellControlConnector</b> holds the <see cref="ShellControlConnector" /> component.
		/// </summary>
		[Category("ShellBrowser"),
		Description("Connects this control to a ShellControlConnector component, which allows to synchronize several shell controls."),
		DefaultValue(null)]
		public ShellControlConnector ShellControlConnector
		{
			get { return m_ShellControlConnector; }
			set
			{
				// At design time the connector is not assigned at all.
				if (m_ShellBrowser.CheckDesignTimeUsage(DesignMode)) return;

				// Deregisters from the old connector before registering with the new one, so the
				// toolbar never stays registered with two connectors.
				if (null != m_ShellControlConnector)
				{
					m_ShellControlConnector.DeregisterShellControl(this);
				}

				m_ShellControlConnector = value;
				if (null != m_ShellControlConnector)
				{
					m_ShellControlConnector.RegisterShellControl(this);
				}
			}
		}


		/// <summary>
		/// <b>HistoryMaxLength</b> property of the <see cref="ShellHistoryToolStrip" />component.
		/// </summary>
		[Category("ShellBrowser"),
		Description("Set the maximum length of the displayed history list. This List is obtained from the registered ShellControlConnector."),
		DefaultValue(9)]
		public int HistoryMaxLength
		{
			get { return m_HistoryMaxLength; }
			set
			{
				if (m_HistoryMaxLength != value)
				{
					m_HistoryMaxLength = value;
					RefreshHistoryMenus();
				}
			}
		}



		/// <summary>
		/// The <b>HistoryBackButton</b> property sets the Back-button.
		/// </summary>
		[Category("ShellBrowser"),
		Description("The Back button of the ShellHistoryToolStrip customize it as you wish"),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public ToolStripSplitButton HistoryBackButton
		{
			get
			{
				return m_HistoryBackButton;
			}

			set
			{
				// The old button's handlers are removed so it stops driving navigation once
				// replaced.
				if (null != m_HistoryBackButton)
				{
					Items.Remove(m_HistoryBackButton);
					DetachEventsHandlers(m_HistoryBackButton);
					m_HistoryBackButton = null;
				}
				if (null != value)
				{
					m_HistoryBackButton = value;
					AttachEventsHandlers(m_HistoryBackButton);
					// Inserted at index 0, so a replaced back button moves ahead of any items
					// added since.
					Items.Insert(0, m_HistoryBackButton);
				}
			}
		}

		/// <summary>
		/// The <b>HistoryForwardButton</b> property sets the Forward-button.
		/// </summary>
		[Category("ShellBrowser"),
		Description("The Forward button of the ShellHistoryToolStrip customize it as you wish."),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public ToolStripSplitButton HistoryForwardButton
		{
			get
			{
				return m_HistoryForwardButton;
			}

			set
			{
				if (null != m_HistoryForwardButton)
				{
					Items.Remove(m_HistoryForwardButton);
					DetachEventsHandlers(m_HistoryForwardButton);
					m_HistoryForwardButton = null;
				}
				if (null != value)
				{
					m_HistoryForwardButton = value;
					AttachEventsHandlers(m_HistoryForwardButton);
					// Also inserted at index 0, which puts a replaced forward button before the
					// back button.
					Items.Insert(0, m_HistoryForwardButton);
				}
			}
		}
		#endregion 

		#endregion 

		#region Methods

		#region Protected
		/// <summary>
		/// Attaches the events handlers.
		/// </summary>
		/// <param name="p_HistoryButton">The history button.</param>
		private void AttachEventsHandlers(ToolStripSplitButton p_HistoryButton)
		{
			p_HistoryButton.Click += m_HistoryButtonClicked;
			p_HistoryButton.DropDownOpening += m_DropDownOpening;
		}

		/// <summary>
		/// Detaches the events handlers.
		/// </summary>
		/// <param name="p_HistoryButton">The history button.</param>
		private void DetachEventsHandlers(ToolStripSplitButton p_HistoryButton)
		{
			p_HistoryButton.Click -= m_HistoryButtonClicked;
			p_HistoryButton.DropDownOpening -= m_DropDownOpening;
		}

		/// <summary>
		/// Folders the changed.
		/// </summary>
		/// <param name="p_Sender">The object that send the event</param>
		/// <param name="p_EventArgs">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		protected void FolderChanged(object p_Sender, EventArgs p_EventArgs)
		{
		}
		#endregion 

		#region Internal
		/// <summary>
		/// Fills the history lists
		/// </summary>
		internal void RefreshHistoryMenus()
		{
			// Without a connector the drop-downs keep their previous items and the enabled state
			// is left unchanged.
			if (m_ShellControlConnector == null) return;


			// -----------------------------------
			// Back button drop down items update
			// -----------------------------------
			int cursor = m_ShellControlConnector.HistoryCursor - 1;
			ShellItem l_ShellItem = m_ShellControlConnector.GetHistoryElement(cursor);

			m_HistoryBackButton.DropDown.Items.Clear(); // Clear DropDown buttons

			int listLength = m_HistoryMaxLength;

			// Go back in the history list 
			while ((l_ShellItem != null) && ((int)(listLength--) > 0))
			{
				m_HistoryBackButton.DropDown.Items.Add(
					l_ShellItem.Caption,
					l_ShellItem.SystemImage,
					new EventHandler(OnBackListItemClicked));

				cursor--;
				l_ShellItem = m_ShellControlConnector.GetHistoryElement(cursor);
			}

			// ----------------------------------
			// Forward button drop down items update
			// ----------------------------------
			cursor = m_ShellControlConnector.HistoryCursor + 1;
			l_ShellItem = m_ShellControlConnector.GetHistoryElement(cursor);

			m_HistoryForwardButton.DropDown.Items.Clear(); // Clear DropDown buttons

			listLength = m_HistoryMaxLength;

			// Go forward in the history list 
			while ((l_ShellItem != null) && ((int)(listLength--) > 0))
			{
				m_HistoryForwardButton.DropDown.Items.Add(
					l_ShellItem.Caption,
					l_ShellItem.SystemImage,
					new EventHandler(OnForwardListItemClicked));

				cursor++;
				l_ShellItem = m_ShellControlConnector.GetHistoryElement(cursor);
			}

			// Update UI enabling
			m_HistoryForwardButton.Enabled = m_ShellControlConnector.IsMovePossible(1);
			m_HistoryBackButton.Enabled = m_ShellControlConnector.IsMovePossible(-1);
		}

		/// <summary>
		/// Called when [drop down opening].
		/// </summary>
		/// <param name="p_Sender">The p_ sender.</param>
		/// <param name="p_EventArgs">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		private void OnDropDownOpening(object p_Sender, EventArgs p_EventArgs)
		{
			// Records that the arrow was used, so the Click that follows is not taken as a
			// one-step move.
			m_DropDownOpened = true;
		}

		/// <summary>
		/// Called when [history button clicked].Default is forward/back button click
		/// </summary>
		/// <param name="p_Sender">The p_ sender.</param>
		/// <param name="p_EventArgs">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		private void OnHistoryButtonClicked(object p_Sender, EventArgs p_EventArgs)
		{
			if (m_ShellControlConnector == null) return;

			// A Click that comes straight after opening the drop-down is swallowed and the flag is
			// reset, so only this one Click is skipped.
			if (m_DropDownOpened)
			{
				m_DropDownOpened = false;

				return;
			}


			// A sender that is neither button leaves the step at 0.
			int step = 0;

			if (p_Sender == m_HistoryBackButton) step = -1;
			if (p_Sender == m_HistoryForwardButton) step = 1;

			if (m_ShellControlConnector.IsMovePossible(step))
			{
				m_ShellControlConnector.MoveInHistory(step);
				// The menus are rebuilt because the cursor has moved and both lists shift.
				RefreshHistoryMenus();
			}
		}

		/// <summary>
		/// Called when an item of the forward list is clicked.
		/// </summary>
		/// <param name="p_Sender">The p_ sender.</param>
		/// <param name="p_EventArgs">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		private void OnForwardListItemClicked(object p_Sender, EventArgs p_EventArgs)
		{
			int selItemIndex;
			ToolStripItem testTSItem = p_Sender as ToolStripItem;

			if (testTSItem != null)
			{
				// Drop-down index 0 is one step forward, so index 2 moves three entries ahead.
				selItemIndex = m_HistoryForwardButton.DropDown.Items.IndexOf(testTSItem);
				m_ShellControlConnector.MoveInHistory(selItemIndex + 1);

				RefreshHistoryMenus();
			}
		}

		/// <summary>
		/// Called when an item of the back list is clicked.
		/// </summary>
		/// <param name="p_Sender">The p_ sender.</param>
		/// <param name="p_EventArgs">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		private void OnBackListItemClicked(object p_Sender, EventArgs p_EventArgs)
		{
			int selItemIndex;
			ToolStripItem testTSItem = p_Sender as ToolStripItem;

			if (testTSItem != null)
			{
				selItemIndex = m_HistoryBackButton.DropDown.Items.IndexOf(testTSItem);
				// Drop-down index 0 is one step back, so index 2 moves by -3.
				m_ShellControlConnector.MoveInHistory((-1 * selItemIndex) - 1);

				RefreshHistoryMenus();
			}
		}
		#endregion 

		#region IShellControl Members

		/// <summary>
		/// Updates UI when received a message from the connector.
		/// </summary>
		/// <param name="p_ItemIdList">The p_ ITEM id list.</param>
		public void FolderChanged(ItemIdList p_ItemIdList)
		{
			// Called by the connector on every folder change, including moves started from this
			// toolbar, so the menus may be rebuilt twice for one click.
			RefreshHistoryMenus();
		}

		public	void Refresh(RefreshLevel pLevel)
		{

		}
		public	void Refresh(RefreshLevel pLevel, ItemIdList pItemIdList)
		{

		}
		public	void FullRefresh()
		{

		}
		public	void SmartRefresh()
		{

		}

		public	void SelectedFileChange(ItemIdList p_ItemIdList)
		{

		}

		public	bool GoUp()
		{
			return false;
		}
		#endregion 

		#region ISupportInitialize Members

		/// <summary>
		/// Signals the object that initialization is starting.
		/// </summary>
		public void BeginInit()
		{
		}

		/// <summary>
		/// Signals the object that initialization is complete.
		/// </summary>
		public void EndInit()
		{
			// Initialized fires on every EndInit call, not only the first.
			m_Initialized = true;
			if (m_Initialized_EventHandler != null)
				m_Initialized_EventHandler(this, new EventArgs());
		}


		/// <summary>
		/// Occurs when the initialization of a form or component is complete.
		/// </summary>
		public event EventHandler Initialized
		{
			add
			{
				EventHandler tmp;
				EventHandler tmp2 = m_Initialized_EventHandler;
				do
				{
					tmp = tmp2;
					// A lock-free add: the combined delegate is stored only if the field still
					// holds the value read, and the loop retries otherwise.
					tmp2 = System.Threading.Interlocked.CompareExchange(ref m_Initialized_EventHandler, tmp + value, tmp2);
				} while ((object)tmp != (object)tmp2);
			}
			remove
			{
				EventHandler tmp;
				EventHandler tmp2 = m_Initialized_EventHandler;
				do
				{
					tmp = tmp2;
					// Same retry pattern for removal, so a concurrent add or remove is never lost.
					tmp2 = System.Threading.Interlocked.CompareExchange(ref m_Initialized_EventHandler, tmp - value, tmp2);
				} while ((object)tmp != (object)tmp2);

			}
		}

		/// <summary>
		/// Gets a value indicating whether this instance is initialized.
		/// </summary>
		/// <value>
		/// 	<c>true</c> if this instance is initialized; otherwise, <c>false</c>.
		/// </value>
		[Browsable(false)]
		public bool IsInitialized
		{
			get { return m_Initialized; }
		}
		#endregion
		#endregion
	}
}
