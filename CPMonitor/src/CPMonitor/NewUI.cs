using System;
using System.IO;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using Microsoft.Win32;
using DWORD = System.UInt32;

namespace CPMonitor
{
	/// <summary>
	/// Primary UI for the CPMonitor application.
	/// This object implements a Form, that is a UI container.  It contains 
	/// a context menu, the main menu, and the tab control which holds all the 
	///	graphs the user creates.
	/// </summary>
    public class NewUI : System.Windows.Forms.Form
	{
		/// <summary>
		/// This is the delegate called when an encdec event is raised
		/// </summary>
		public delegate void EncDecEventHandler(byte eventType, DWORD dw1, DWORD dw2,  DWORD dw3,  DWORD dw4, DWORD dw5, DWORD dw6);

		/// <summary>
		/// This is the delegate called when the protection status of the COPP's is raised
		/// </summary>
		public delegate void COPPConnectorDelegate(DWORD type, DWORD status);

		/// <summary>
		/// This is a delagate used by the methods that are allowed to request a new CaptureTabControl object
		/// </summary>
		private delegate void AddTabDelegate(DWORD id);

		/// <summary>
		/// This object holds the logic that handles events and calls the appropriate method
		/// </summary>
		private EncDecEventHandler _encDecEventHandler = null;

		/// <summary>
		/// This object holds the data used by the event monitor
		/// </summary>
		private EventMonitor _eventMonitor = null; //necessary to hold the information being passed by EncDecEvents
		/// <summary>
		/// This object holds the data used by the cci monitor
		/// </summary>
		private CCIMonitor _cciMonitor = null;
		/// <summary>
		/// This object holds the data used by the render cci monitor
		/// </summary>
		private CCIMonitor _renderCCIMon = null;
		/// <summary>
		/// This object holds the status for any COPP control connectors
		/// </summary>
		private COPPStatus _coppStatus = null;

		/// <summary>
		/// This object displays the render-side protection status
		/// </summary>
		private RenderSideMonitor _renderSideMonitor = null;

		/// <summary>
		/// This object contains all the methods for loading and saving the settings
		/// </summary>
		private CPSettings _settings = null;


		/// <summary>
		/// This is a collection of all the CaptureTabControls in use
		/// </summary>
		private Hashtable _tabCollection = new Hashtable();

		/// <summary>
		/// This is a counter used for the name of the individual CaptureTabControls
		/// </summary>
		private int _graphPageCount = 0;

		/// <summary>
		/// Designer components container
		/// </summary>
		private System.ComponentModel.Container components = null;

		//Encdec dll functions
		[DllImport("CPMonitorEvents.dll")]
		private static extern Int32 StartEncDecEvents(EncDecEventHandler e);

		/// <summary>
		/// Must be given the same delegate instance that was passed to StartEncDecEvents.
		/// </summary>
		[DllImport("CPMonitorEvents.dll")]
		private static extern uint StopEncDecEvents(EncDecEventHandler e);

		/// <summary>
		/// Must run after AddCOPPTab, because the callback is bound to _coppStatus and would throw
		/// if it were still null.
		/// </summary>
		[DllImport("CPMonitorEvents.dll")]
		private static extern uint GetCOPPConnectorStatus(COPPConnectorDelegate e);


		/// <summary>
		/// This method is the constructor for the app.  Here any initialization is performed
		/// </summary>
		public NewUI()
		{
			InitializeComponent();

			//Load the settings from file
			_settings = new CPSettings();
			_settings.Load();

			//Create and display a render-side monitor
			_renderSideMonitor = new RenderSideMonitor();
			_renderSideMonitor.Location = new System.Drawing.Point(256, 6);
			// The panel sits to the right of the 248-pixel-wide tab control, so the two do not
			// overlap.
			this.Controls.Add(_renderSideMonitor);

			//Create the COPP monitor (which will stay around for the life of the application
			AddCOPPTab();
			
			//Subscribe to Events
			_encDecEventHandler = new EncDecEventHandler(this.EncDecEventProc);
			// The delegate is kept in a field so the garbage collector cannot collect it while the
			// native library still holds the callback; it stays referenced until StopEncDecEvents
			// runs in Dispose.
			long Result = StartEncDecEvents(_encDecEventHandler);
			if (Result < 0)
			{
				string message = "";
				// A negative result is an HRESULT failure. These two codes get the
				// registration-repair instructions; any other failure gets the generic restart
				// message.
				if ((Result == unchecked((int)0x80040154)) || (Result == unchecked((int)0x80004002)))
				{
					//Special-case this specific Dcom Activation issue
					message = "Event system startup error!  The ehMonitor service is not registered properly.\r\n";
					message += "To fix, do the following, and restart CPMonitor:\r\n";
					message += "net stop ehmonitor\r\n";
					message += "ehmonitor.exe /unregserver\r\n";
					message += "ehmonitor.exe /service\r\n";
					message += "\r\nError: ";
					if (Result == unchecked((int)0x80040154))
						message += "REGDB_E_CLASSNOTREG";
					else
						message += "E_NOINTERFACE";
					// The cast to uint prints the HRESULT as unsigned hex, so the text shows
					// 80040154 rather than a negative decimal.
					message += string.Format(" (0x{0})", ((uint)Result).ToString("x"));
				}
				else
				{
					message = string.Format("Event system startup error: 0x{0}\r\n", ((uint)Result).ToString("x"));
					message += string.Format("Please restart CPMonitor, MCE, and the ehMonitor service.");
				}
				MessageBox.Show(message);
			}

			//Query whether a COPP connector exists, and what its status is
			GetCOPPConnectorStatus(new COPPConnectorDelegate(_coppStatus.SetCOPPStatus));

		}

		/// <summary>
		/// This method is a misnomer...  It's a semi destructor. It's called when the 
		/// app closes, and is responsible for unsubscribing from events, removing
		/// COPP Control Connectors from the filter graphs (via removing the HKLM values)
		/// and closing all the tabs.
		/// </summary>
		/// <param name="disposing">True to dispose the designer components</param>
		protected override void Dispose( bool disposing )
		{
			//Unsubscribe from events first, so no callback reaches a closed tab or monitor
			if (_encDecEventHandler != null)
			{
				StopEncDecEvents(this._encDecEventHandler);
				_encDecEventHandler = null;
			}

			//Remove focus so dispose won't throw
			this.Hide();

			//Close the event monitor
			if(_eventMonitor != null)
			{
				_eventMonitor.Hide();
				_eventMonitor.Close();
			}

			//Close the CCI monitor
			if(_cciMonitor != null)
			{
				_cciMonitor.Hide();
				_cciMonitor.Close();
			}

			//Close the render CCI monitor
			if (_renderCCIMon != null)
			{
				_renderCCIMon.Hide();
				_renderCCIMon.Close();
			}

			//Close the tabs
			foreach(CaptureTabControl tabControl in _tabCollection.Values)
				tabControl.CloseTab();

			//Close the COPP tab
			_coppStatus.CloseTab();

			//Save the settings to file
			_settings.Save();

			//Remove all of the COPPConnectors we created
			RegistryKey rk = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Media Center\Service\Content Security", true); 
			// OpenSubKey returns null when the key is absent or cannot be opened; cleanup is then
			// skipped.
			if (rk != null)
			{
				// Deleting with throwOnMissing set to false lets shutdown go on when a value or
				// subkey does not exist.
				rk.DeleteValue("COPPControl", false);
				foreach (object id in _tabCollection.Keys)
				{
					DWORD val = (DWORD)id;
					// Subkey names are graph ids in lowercase hex without a prefix, for example id
					// 26 gives "1a".
					rk.DeleteSubKey(val.ToString("x"), false);
				}
				rk.Close();
			}

			//Dispose the designer components
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				} 
			}
			// A callback already under way when events were stopped can still arrive;
			// EncDecEventProc swallows ObjectDisposedException for that case.
			base.Dispose( disposing );
		}

		#region WindowsFormDesigner
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.MenuItem menuItem1;
		private System.Windows.Forms.MenuItem menuItem3;
		private System.Windows.Forms.MenuItem menuItem4;
		private System.Windows.Forms.TabControl TabControl;
		private System.Windows.Forms.MenuItem ShowLisence_menuItem;
		private System.Windows.Forms.MenuItem Exit_MenuItem;
		private System.Windows.Forms.MenuItem CCIMonitor_MenuItem;
		private System.Windows.Forms.MenuItem Test_AddTab_MenuItem;
		private System.Windows.Forms.MenuItem menuItem2;
		private System.Windows.Forms.MenuItem ViewEventMonitor_menuItem;
		private System.Windows.Forms.MenuItem menuItem5;
		private System.Windows.Forms.ContextMenu contextMenu1;
		private System.Windows.Forms.MenuItem RemoveTab_contextMenuItem;

		/// <summary>
		/// This method is the Form Designer's initialization layout
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(NewUI));
			this.TabControl = new System.Windows.Forms.TabControl();
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.menuItem1 = new System.Windows.Forms.MenuItem();
			this.Exit_MenuItem = new System.Windows.Forms.MenuItem();
			this.menuItem4 = new System.Windows.Forms.MenuItem();
			this.CCIMonitor_MenuItem = new System.Windows.Forms.MenuItem();
			this.menuItem5 = new System.Windows.Forms.MenuItem();
			this.ShowLisence_menuItem = new System.Windows.Forms.MenuItem();
			this.ViewEventMonitor_menuItem = new System.Windows.Forms.MenuItem();
			this.menuItem3 = new System.Windows.Forms.MenuItem();
			this.Test_AddTab_MenuItem = new System.Windows.Forms.MenuItem();
			this.menuItem2 = new System.Windows.Forms.MenuItem();
			this.contextMenu1 = new System.Windows.Forms.ContextMenu();
			this.RemoveTab_contextMenuItem = new System.Windows.Forms.MenuItem();
			this.SuspendLayout();
			// 
			// TabControl
			// 
			this.TabControl.ContextMenu = this.contextMenu1;
			this.TabControl.Location = new System.Drawing.Point(0, 8);
			this.TabControl.Name = "TabControl";
			this.TabControl.SelectedIndex = 0;
			this.TabControl.Size = new System.Drawing.Size(248, 584);
			this.TabControl.TabIndex = 0;
			// 
			// mainMenu1
			// 
			this.mainMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					  this.menuItem1,
																					  this.menuItem4,
																					  this.menuItem3});
			// 
			// menuItem1
			// 
			this.menuItem1.Index = 0;
			this.menuItem1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					  this.Exit_MenuItem});
			this.menuItem1.Text = "&File";
			// 
			// Exit_MenuItem
			// 
			this.Exit_MenuItem.Index = 0;
			this.Exit_MenuItem.Text = "E&xit";
			this.Exit_MenuItem.Click += new System.EventHandler(this.Exit_MenuItem_Click);
			// 
			// menuItem4
			// 
			this.menuItem4.Index = 1;
			this.menuItem4.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					  this.CCIMonitor_MenuItem,
																					  this.menuItem5,
																					  this.ShowLisence_menuItem,
																					  this.ViewEventMonitor_menuItem});
			this.menuItem4.Text = "View";
			// 
			// CCIMonitor_MenuItem
			// 
			this.CCIMonitor_MenuItem.Index = 0;
			this.CCIMonitor_MenuItem.Text = "Capture-side CCI Monitor";
			this.CCIMonitor_MenuItem.Click += new System.EventHandler(this.CCIMonitor_MenuItem_Click);
			// 
			// menuItem5
			// 
			this.menuItem5.Index = 1;
			this.menuItem5.Text = "Render-side CCI Monitor";
			this.menuItem5.Click += new System.EventHandler(this.menuItem5_Click);
			// 
			// ShowLisence_menuItem
			// 
			this.ShowLisence_menuItem.Checked = true;
			this.ShowLisence_menuItem.Index = 2;
			this.ShowLisence_menuItem.Text = "Show Lisence";
			this.ShowLisence_menuItem.Click += new System.EventHandler(this.ShowLisence_menuItem_Click);
			// 
			// ViewEventMonitor_menuItem
			// 
			this.ViewEventMonitor_menuItem.Index = 3;
			this.ViewEventMonitor_menuItem.Text = "Event Monitor";
			this.ViewEventMonitor_menuItem.Click += new System.EventHandler(this.ViewEventMonitor_menuItem_Click);
			// 
			// menuItem3
			// 
			this.menuItem3.Index = 2;
			this.menuItem3.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					  this.Test_AddTab_MenuItem,
																					  this.menuItem2});
			this.menuItem3.Text = "Help";
			// 
			// Test_AddTab_MenuItem
			// 
			this.Test_AddTab_MenuItem.Index = 0;
			this.Test_AddTab_MenuItem.Text = "Add Analog Tab";
			this.Test_AddTab_MenuItem.Click += new System.EventHandler(this.Test_AddTab_MenuItem_Click);
			// 
			// menuItem2
			// 
			this.menuItem2.Index = 1;
			this.menuItem2.Text = "Add UDCR Tab";
			this.menuItem2.Click += new System.EventHandler(this.menuItem2_Click);
			// 
			// contextMenu1
			// 
			this.contextMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																						 this.RemoveTab_contextMenuItem});
			// 
			// RemoveTab_contextMenuItem
			// 
			this.RemoveTab_contextMenuItem.Index = 0;
			this.RemoveTab_contextMenuItem.Text = "Remove Tab";
			this.RemoveTab_contextMenuItem.Click += new System.EventHandler(this.RemoveTab_contextMenuItem_Click);
			// 
			// NewUI
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(488, 595);
			this.Controls.Add(this.TabControl);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Menu = this.mainMenu1;
			this.Name = "NewUI";
			this.Text = "CPMonitor";
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// This is the Click Event for when the context menu is clicked - it removes the Tab we're on
		/// </summary>
		/// <param name="sender">The context menu</param>
		/// <param name="e">Unused</param>
		private void RemoveTab_contextMenuItem_Click(object sender, System.EventArgs e)
		{
			//Find the CaptureTabControl for this tabpage, if one exists
			Control.ControlCollection tabChildren = TabControl.SelectedTab.Controls;
			// Only the first CaptureTabControl on the page is removed. A page holding COPPStatus
			// is never removed, because the method returns before the page-removal line.
			foreach (Control tabChild in tabChildren)
			{
				if (tabChild is CaptureTabControl)
				{
					RemoveCaptureTabControl((CaptureTabControl)tabChild);
					// Removing from the collection being enumerated is allowed here only because
					// the loop breaks right after.
					TabControl.SelectedTab.Controls.Remove(tabChild);
					break;
				}
				else if (tabChild is COPPStatus)
					return;
			}
			//Remove the tab from the list
			TabControl.Controls.Remove(TabControl.SelectedTab);
		}

		/// <summary>
		/// This method handles the Click events for creating the Capture-Side CCI Monitor
		/// </summary>
		/// <param name="sender">Unused</param>
		/// <param name="e">Unused</param>
		private void CCIMonitor_MenuItem_Click(object sender, System.EventArgs e)
		{
			// A closed monitor reports Visible as false, so a new instance is created instead of
			// reusing the closed one.
			if ((_cciMonitor == null) || (_cciMonitor.Visible == false))
			{
				_cciMonitor = new CCIMonitor();
				_cciMonitor.Show();
			}
			else
			{
				_cciMonitor.BringToFront();
				_cciMonitor.Focus();
			}
		}

		/// <summary>
		/// This method handles the Click events for exiting the app
		/// </summary>
		/// <param name="sender">Unused</param>
		/// <param name="e">Unused</param>
		private void Exit_MenuItem_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}

		/// <summary>
		/// This method handles the event where the user wants to hide/show the license - it resizes
		/// all the UIs to accommodate the change
		/// </summary>
		/// <param name="sender">Unused</param>
		/// <param name="e">Unused</param>
		private void ShowLisence_menuItem_Click(object sender, System.EventArgs e)
		{
			if (ShowLisence_menuItem.Checked)
			{
				//Hide Lisences
				ShowLisence_menuItem.Checked = false;
				// The two sets of sizes differ by 250 pixels in height. Keep the tab control and
				// form heights in step when changing either one.
				this.TabControl.Height = 334;
				this.Height = 397;
				this.Width = 474;
				_renderSideMonitor.ShowLicense = false;
				foreach (CaptureTabControl tabControl in _tabCollection.Values)
					tabControl.ShowLicense = false;
			}
			else
			{
				//Show Lisences
				ShowLisence_menuItem.Checked = true;
				this.TabControl.Height = 584;
				this.Height = 647;
				this.Width = 494;
				_renderSideMonitor.ShowLicense = true;
				foreach (CaptureTabControl tabControl in _tabCollection.Values)
					tabControl.ShowLicense = true;
			}
		}

		/// <summary>
		/// This Click method adds a new tab to the UI
		/// </summary>
		/// <param name="sender">Unused</param>
		/// <param name="e">Unused</param>
		private void Test_AddTab_MenuItem_Click(object sender, System.EventArgs e)
		{
			// Id 0 is used for the analog test tab and id 1 for the UDCR test tab. The synthesized
			// type-0 event passes this same id in dw2, so its data is routed to the new tab.
			object [] args = {(uint)0};
            //this does the same thing as AddTab(0), but does it at the same interface
			this.Invoke(new AddTabDelegate(this.AddTab), args);
			//Synthesize event to turn non-CCID on
			EncDecEventProc(0, 0, 0, 0, 0, 0, 0);
		}

		/// <summary>
		/// This Click method adds a new tab to the UI
		/// </summary>
		/// <param name="sender">Unused</param>
		/// <param name="e">Unused</param>
		private void menuItem2_Click(object sender, System.EventArgs e)
		{
			object [] args = {(uint)(1)};
			this.Invoke(new AddTabDelegate(this.AddTab), args);
			EncDecEventProc(0, 0, 1, 0, 0, 0, 0);
		}

		/// <summary>
		/// This method is used to create a new tab, whether from the menu, an event, or anywhere.
		/// It runs in the same interface as scan timer methods.
		/// </summary>
		private void InvokeAddTab(DWORD id)
		{
			//Invoking until tab collection contains id
			//  or 10 attempts are made
			Exception eInvoke = null;
			// Invoke throws InvalidOperationException while the window handle does not exist yet.
			// The loop retries up to 10 times, 250 ms apart, so it waits about 2.5 seconds in
			// total.
			for (int i = 0; i < 10; i++)
			{
				//Break when termination criterion is met
				if ((_tabCollection.ContainsKey(id)) && (_tabCollection[id] != null))
					return;

				//Otherwise, try again
				try
				{
					object [] args = {id};
					this.Invoke(new AddTabDelegate(this.AddTab), args);
				}
				catch (InvalidOperationException e)
				{
					//not ready yet - wait and try again
					eInvoke = e;
					// If every attempt throws, eInvoke holds the last exception and is rethrown
					// below.
					System.Threading.Thread.Sleep(250);
				}
			}

			//If we've maxed out our attempts without a tab, rethrow the exception
			if (!(_tabCollection.ContainsKey(id) && _tabCollection[id] != null))
				throw eInvoke;
		}

		/// <summary>
		/// This method is used to create a new tab, whether from the menu, an event, or anywhere.
		/// </summary>
		private void AddTab(DWORD id)
		{
			//Don't add the tab if we already have one for this graph
			if (_tabCollection.ContainsKey(id))
			{
				// A null entry is treated as stale and is replaced.
				if (_tabCollection[id] != null)
					return;
				else
					_tabCollection.Remove(id);
			}

			//Make sure no one else come in here
			System.Threading.Monitor.Enter(this);

			//We do not have one for this graph, so add it
			CaptureTabControl myControl = new CaptureTabControl();
			myControl.Location = new System.Drawing.Point(0, 1);
			// Keys are boxed uint values. Lookups must use uint, not int, or they will not match.
			_tabCollection.Add(id, myControl);

			//Create a new tabpage to hold our CaptureTabControl control
			TabPage tabControl = new TabPage();
			tabControl.Controls.Add(myControl);
			myControl.ContainerTab = tabControl;
			// The index counts every tab created and is never reused, so removing a tab leaves a
			// gap in the numbering.
			myControl.GraphIndex = ++_graphPageCount;
			myControl.GraphId = id;

			//Add the tab to the list
			TabControl.Controls.Add(tabControl);
			// Adding a tab makes it the selected page, so a new graph takes focus.
			TabControl.SelectedTab = tabControl;

			// Monitor.Exit is not in a finally block, so an exception after Enter leaves the lock
			// held.
			System.Threading.Monitor.Exit(this);
		}

		/// <summary>
		/// This method removes the given CaptureTabControl from the list of CaptureTabControls
		/// </summary>
		/// <param name="tabControl">The CaptureTabControl to remove</param>
		private void RemoveCaptureTabControl(CaptureTabControl tabControl)
		{
			if (tabControl != null)
			{
				ICollection keys = _tabCollection.Keys;
				// Casting each key to DWORD assumes that every key was added as a uint.
				foreach (DWORD id in keys)
				{
					if (_tabCollection[id] == tabControl)
					{
						_tabCollection.Remove(id);
						// The loop breaks right after Remove, since changing the Hashtable
						// invalidates the enumerator.
						tabControl.Dispose();
						break;
					}
				}
			}
		}

		/// <summary>
		/// This method adds the tab to the UI that is used to display the status of any COPP control connectors
		/// </summary>
		private void AddCOPPTab()
		{
			//Create a new COPPStatus object
			_coppStatus = new COPPStatus();
			_coppStatus.Location = new System.Drawing.Point(0, 0);

			//Actually add the tab and set its settings
			TabPage coppTabControl = new TabPage();
			coppTabControl.Text = "COPP Status";
			coppTabControl.Controls.Add(_coppStatus);
			// These accessibility names identify the COPP page separately from the graph tabs.
			coppTabControl.AccessibleDescription = "COPP Tab";
			coppTabControl.AccessibleName = "COPPTab";
			coppTabControl.AccessibleRole = AccessibleRole.PageTab;
			TabControl.Controls.Add(coppTabControl);
		}



		/// <summary>
		/// This method determines what type of encdec event has occured, and then passes the data to the most
		/// appropriate method to handle it.
		/// 
		/// This method mainly relies on the fact the CCIDDLL raises the same events for analog and digital content,
		///	but just passes 0 for the items that aren't the same.
		/// </summary>
		private void EncDecEventProc(byte eventType, DWORD dw1, DWORD dw2,  DWORD dw3,  DWORD dw4, DWORD dw5, DWORD dw6)
		{
			//If the event monitor is visible, display any new event
			if (_eventMonitor != null && _eventMonitor.Visible)
				_eventMonitor.BeginInvoke(new EncDecEventHandler(_eventMonitor.DisplayEvent), eventType, dw1, dw2, dw3, dw4, dw5, dw6);

			// This method may run on the native callback thread. Cross-thread UI calls can throw
			// InvalidOperationException, which is dropped silently below.
			try
			{
				switch ((EventInfoEnum)eventType)
				{
					case EventInfoEnum.BlockStatusEvent:
					{
						//Forward all block events to the render-side monitor
						if (_renderSideMonitor != null)
							_renderSideMonitor.BlockStatusEvent(dw1);
						break;
					}

					case EventInfoEnum.CITEvent:
					{
						//Forward all CIT events to the render-side monitor
						if (_renderSideMonitor != null)
							_renderSideMonitor.CITEvent(dw1);
						break;
					}

					case EventInfoEnum.COPPStatusEvent:
					{
						//Forward all COPP events to the right method
						if (_renderSideMonitor != null)
							_renderSideMonitor.COPPStatusEvent(dw1, dw2, dw3);
						if (_coppStatus != null)
							_coppStatus.COPPStatusEvent(dw1, dw2, dw3, dw4, dw5);
						break;
					}

					case EventInfoEnum.COPPProtLevelsEvent:
					{
						//Forward all COPPLevel messages to the right method
						if (_coppStatus != null)
							_coppStatus.COPPProtectionLevels(dw1);
						break;
					}

					case EventInfoEnum.COPPFailureEvent:
					{
						//Forward all COPPFailure messages to the right method
						if (_coppStatus != null)
							_coppStatus.COPPFailureEvent(dw1, dw2);
						break;
					}

					case EventInfoEnum.CPDataEvent:
					{
						// A type-0 event with dw2 equal to 8 and dw3 through dw5 all zero is
						// ignored and creates no tab.
						if (dw2 == 8 && dw3 == 0 && dw4 == 0 && dw5 == 0) 
						{
							//Undocumented message?  type 0, DW2=8, not sure what it means
							return;
						}

						//Try to add a tab for this graph
						InvokeAddTab(dw2);

						//Forward all CCI to the right CaptureTabControl
						if ((_tabCollection != null) && (_tabCollection[dw2] != null))
							((CaptureTabControl)_tabCollection[dw2]).CPDataEvent(dw1, dw3, dw4);

						//Forward all CCI to this window if it is visible
						if ((_cciMonitor != null) && (_cciMonitor.Visible))
							_cciMonitor.DwordEvent(dw1);
					
						break;
					}

					case EventInfoEnum.OPLEvent:
					{
						//Forward all OPLEvents to every CaptureTabControl

						//don't forward events without this information
						if (dw1 == 1 && dw2 != 0)
							return;

						//Pass OPLEvents to the render-side monitor
						if (_renderSideMonitor != null)
							_renderSideMonitor.OPLEvent(dw1, dw2, dw3, dw4, dw5, dw6);
						// OPL events are broadcast to every capture tab, since they carry no graph
						// id.
						foreach (CaptureTabControl cpUi in _tabCollection.Values)
							cpUi.OPLEvent(dw1, dw2, dw3, dw4, dw5, dw6);
						break;
					}

					case EventInfoEnum.CPDataRenderEvent:
					{
						//Forward all render-side CCI to the render-side monitors
						if (_renderSideMonitor != null)
							_renderSideMonitor.CPDataEvent(dw1);

						//Forward all render-side CCI to this window if it is visible
						if((_renderCCIMon != null) && (_renderCCIMon.Visible))
							_renderCCIMon.DwordEvent(dw1);

						break;
					}

					case EventInfoEnum.RatingsEvent:
					{
						//Ignore the empty ratings event
						if (dw1 == 255 && dw2 == 0 && dw3 == 0 && dw4 == 0 && dw5 == 0 && dw6 == 0)
							return;

						// A nonzero dw2 marks a capture-side rating routed by the graph id in dw3;
						// a zero dw2 goes to the render side.
						if (dw2 != 0)
						{
							//Try to add a tab for this graph
							InvokeAddTab(dw3);

							//Forward all dw2 !0 ratings events to the right CaptureTabControl
							if ((_tabCollection != null) && (_tabCollection[dw3] != null))
							{
								((CaptureTabControl)_tabCollection[dw3]).RatingsEvent(dw1);
							}
						}
						else
						{
							//Forward all dw2 ==0 ratings events to the render-side monitor
							if (_renderSideMonitor != null)
								_renderSideMonitor.RatingsEvent(dw1);
						}
						break;
					}

					case EventInfoEnum.ResolutionEvent:
					{
						//Forward all video resolution events to the render-side monitor
						if (_renderSideMonitor != null)
							_renderSideMonitor.ResolutionEvent(dw1, dw2, dw3);
						break;
					}

					default:
						break;
				}
			}
			catch (ObjectDisposedException) { }
			catch (Exception eInvoke)
			{
				//If we're here, something bad happened - probably a cross interface call

				//Terminate silently if this is one of the problematic calls
				if (eInvoke is InvalidOperationException)
					return;

				MessageBox.Show("Caught exception: " + eInvoke.ToString());
			}
		}

		/// <summary>
		/// This Click event method creates an event monitor, which shows all encdec events raised during the application run
		/// </summary>
		/// <param name="sender">Unused</param>
		/// <param name="e">Unused</param>
		private void ViewEventMonitor_menuItem_Click(object sender, System.EventArgs e)
		{
			//Create a new if none exists, otherwise show the existing one
			if ((_eventMonitor == null) || (_eventMonitor.Visible == false))
				_eventMonitor = new EventMonitor();
			// Show and BringToFront run in both branches, so an existing visible monitor is raised
			// instead of duplicated.
			_eventMonitor.Show();
			_eventMonitor.BringToFront();
		}

		/// <summary>
		/// This Click method creates a render-side CCI Monitor form
		/// </summary>
		/// <param name="sender">Unused</param>
		/// <param name="e">Unused</param>
		private void menuItem5_Click(object sender, System.EventArgs e)
		{
			//Create a new if none exists, otherwise show the existing one
			if ((_renderCCIMon == null) || (_renderCCIMon.Visible == false))
			{
				// The false argument selects the render-side variant of the CCI monitor.
				_renderCCIMon = new CCIMonitor(false);
				_renderCCIMon.Show();
			}
			else
			{
				_renderCCIMon.BringToFront();
				_renderCCIMon.Focus();
			}
		}
	}
}
