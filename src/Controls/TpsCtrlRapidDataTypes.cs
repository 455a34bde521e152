/*
 * Shows the RAPID data types of one scope in a list and lets the user switch between all types and
 * used types through a View submenu on a command bar. A chosen type is reported through
 * SelectedDataTypeChanged. The types come from a RapidDataBrowser. The control creates and later
 * disposes that browser itself only when none is passed in. It caches the all-types list per scope
 * but queries the used-types list on every fill. ScopeInfo carries the name, URL and kind of a
 * scope, ScopeInfoCollection is an ArrayList typed for it, and ScopeBrowser builds such
 * collections from a Rapid object shared by all instances through a static reference count. The
 * list is laid out and filled only in ShowMe or when Scope is set, so callers must call ShowMe
 * after construction.
 */
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Dcl.Rapid;
using DRAVEVIO.Robotics.Tps;
using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.Tps.Windows.Forms;

using System;
using System.Windows.Forms;
using System.Collections;
using System.ComponentModel;
using System.Drawing;

namespace DRAVEVIO.Robotics.Tps.Controls
{
	/// <summary>
	/// This control is used for displaying datatypes for RAPiD programs.
	/// </summary>
	internal class TpsCtrlRapidDataTypes : TpsControl
	{
		private TpsResourceManager			_tpsRM = null;
		private RapidDataBrowser			_rdBrowser = null;
		/// <summary>
		/// True only when the constructor created _rdBrowser itself; Dispose then disposes it,
		/// while a browser passed in is left for its owner to dispose.
		/// </summary>
		private bool _browserCreatedLocally=false;
		private CommandBar              	_cmdBar = null;
		private DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem _mitemAll = null;
		private DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem _mitemUsed = null;
		private DRAVEVIO.Robotics.Tps.Windows.Forms.ListView _listView = null;
		private System.Drawing.Color        _borderColor = System.Drawing.Color.Black;
		private int                         _borderWidth = 1;
		/// <summary>
		/// Index of the active view submenu entry: 0 shows all data types, 1 shows used ones. It
		/// starts at 1 to agree with _mitemUsed being checked at creation.
		/// </summary>
		private int                         _curMenuIndex = 1;
		private System.Drawing.SolidBrush   _brush = null;
		private SymbolInfo					_selectedDataType=null;
		private string _msg=null;
		private ScopeInfo _scopeInfo=null;
		/// <summary>
		/// Cache of all data types for the current scope; null means not yet fetched. The Scope
		/// setter clears it, while _usedDataTypes is replaced on every fetch.
		/// </summary>
		private SymbolInfo[]				_allDataTypes=null;
		private SymbolInfo[]				_usedDataTypes=null;
		/// <summary>
		/// Text of the item activated last; empty means none since the last fill. A selection needs
		/// a second activation of an item with this same text.
		/// </summary>
		private string						_lastClickedItem=string.Empty;
		public event System.EventHandler	SelectedDataTypeChanged;
		public event System.EventHandler	ViewAllOrUsedChanged;
		/// <summary>
		/// A null dclData makes the control create its own browser. The command bar and list view
		/// must exist before ABBinit, which sets names on both.
		/// </summary>
		public TpsCtrlRapidDataTypes(RapidDataBrowser dclData, ScopeInfo sInfo)
		{
			try
			{
				_tpsRM = new TpsResourceManager();
				_brush = new SolidBrush(System.Drawing.Color.Black);
				if(dclData == null)
				{
					_rdBrowser = new RapidDataBrowser();
					_browserCreatedLocally=true;
				}
				else
				{
					_rdBrowser = dclData;
				}
				_scopeInfo=sInfo;
				InitializeComponent();
				_createCmdbarAndlistview();
				ABBinit();
				// positioning and filling is done in the ShowMe-method
				this.Name = "PrgDataDataTypes";
			}
			catch(GeneralException ge)
			{
				ExceptionHelp.ReThrowException(this,"TpsCtrlRapidDataTypes", ge);
			}
			catch(Exception e)
			{
				ExceptionHelp.GenerateException(this,"TpsCtrlRapidDataTypes",e);
			}
		}

		/// <summary>
		/// Set scope (read: 'find datatypes in new scope').
		/// </summary>
		public ScopeInfo Scope
		{
			get
			{
				return _scopeInfo;
			}
			set
			{
				try
				{
					// Clearing the cache before refilling forces the all-types list to be fetched
					// again for the new scope; the used list is fetched anew anyway.
					_scopeInfo=value;
					_allDataTypes=null;
					_fillListview(_getDataTypeList(_curMenuIndex));
				}
				catch(GeneralException ge)
				{
					ExceptionHelp.ReThrowException(this,"set Scope", ge);
				}
				catch(Exception e)
				{
					ExceptionHelp.GenerateException(this,"set Scope",e);
				}
			}
		}

		/// <summary>
		/// The string that was pressed to force change of view.
		/// </summary>
		public string Message
		{
			get
			{
				return _msg;
			}
		}

		/// <summary>
		/// Get or set the selected datatype. When double-clicked in the listview,
		/// the datatype will be set and the value SelectedDataTypeChanged
		/// will receive true.
		/// </summary>
		public SymbolInfo SelectedDataType
		{
			get
			{
				return _selectedDataType;
			}
			set
			{
				try
				{
					_selectedDataType=value;
					// Raised on every set, including null and a value equal to the current one.
					if(SelectedDataTypeChanged!=null)SelectedDataTypeChanged(this,new EventArgs());
				}
				catch(Exception e)
				{
					ExceptionHelp.GenerateException(this,"set SelectedDataType",e);
				}
			}
		}
		
		/// <summary>
		/// Make the control visible.
		/// </summary>
		/// <param name="newParent">Set new parent control, from perspective of TpsAppHook.</param>
		public void ShowMe(System.Windows.Forms.Control newParent)
		{
			try
			{
				this.ShowMe(newParent,true);
			}
			catch(GeneralException ge)
			{
				ExceptionHelp.ReThrowException(this,"ShowMe", ge);
			}
			catch(Exception e)
			{
				ExceptionHelp.GenerateException(this, "ShowMe", e);
			}
		}

		/// <summary>
		/// Make control visible.
		/// </summary>
		/// <param name="newParent">Set new parent control, from perspective of TpsAppHook.</param>
		/// <param name="update">True if update should be performed when shown.</param>
		public void ShowMe(System.Windows.Forms.Control newParent, bool update)
		{
			try
			{
				// With update false nothing is repositioned or refilled, so the current layout and
				// items stay.
				if(update)
				{	
					this._positionControls();
					this._fillListview(this._getDataTypeList(_curMenuIndex));
				}				
			}
			catch(GeneralException ge)
			{
				ExceptionHelp.ReThrowException(this, "ShowMe", ge);
			}
			catch(Exception e)
			{
				ExceptionHelp.GenerateException(this, "ShowMe", e);
			}
		}
		#region Private methods

		private void _OnListViewItemClick(object sender, EventArgs e)
		{
			try
			{
				// The first activation only records the item's text and enables Show data; a
				// second activation of an item with the same text sets SelectedDataType from the
				// item's Tag. Example: activate "num", which records it; activate "num" again,
				// which selects it; activating "pos" instead only records "pos".
				if(_lastClickedItem!=string.Empty&&((DRAVEVIO.Robotics.Tps.Windows.Forms.ListView)sender).SelectedItem.Text==_lastClickedItem)
				{
					_lastClickedItem=((DRAVEVIO.Robotics.Tps.Windows.Forms.ListView)sender).SelectedItem.Text;
					this.SelectedDataType=(SymbolInfo)((DRAVEVIO.Robotics.Tps.Windows.Forms.ListView)sender).SelectedItem.Tag;
				}
				else
				{
					// Index 3 is the Show data item, added fourth in _createCmdbarAndlistview.
					_cmdBar.Menu.MenuItems[3].Enabled=true;
					_cmdBar.Invalidate();
					this._lastClickedItem=((DRAVEVIO.Robotics.Tps.Windows.Forms.ListView)sender).SelectedItem.Text;
				}
			}
			catch(Exception exc)
			{
				ExceptionHelp.HandleException(this,"_OnListViewItemClick",exc);
			}
		}
		private void _OnShowDataClick(object sender, EventArgs e)
		{
			try
			{
				// Selects only when an item was activated since the last fill and the current
				// selection still has that text; otherwise the click does nothing.
				if(_lastClickedItem!=string.Empty&&_listView.SelectedItem.Text==_lastClickedItem)
				{
					this.SelectedDataType=(SymbolInfo)_listView.SelectedItem.Tag;
				}
			}
			catch(Exception exc)
			{
				ExceptionHelp.HandleException(this,"_OnShowDataClick",exc);
			}
		}
		// handler for mitemall and mitemused
		private void _OnMenuItemPressed(object sender, EventArgs ce)
		{
			try
			{
				// Index is the position within the View submenu: _mitemAll was added first (0) and
				// _mitemUsed second (1), matching the meaning _getDataTypeList gives the index.
				_curMenuIndex=((DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem)sender).Index;

				switch(_curMenuIndex)
				{
					case 0:
						_mitemAll.Checked=true;
						_mitemUsed.Checked=false;
						break;
					case 1:
						_mitemUsed.Checked=true;
						_mitemAll.Checked=false;
						break;
				}

				_fillListview(_getDataTypeList(_curMenuIndex));
				// Message hands the pressed entry's text to ViewAllOrUsedChanged handlers; the
				// selection is cleared afterwards, so SelectedDataTypeChanged fires with null.
				_msg=((DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem)sender).Text;
				if(ViewAllOrUsedChanged!=null)ViewAllOrUsedChanged(this,new EventArgs());
				this.SelectedDataType=null;
			}
			catch(Exception e)
			{
				ExceptionHelp.HandleException(this,"_OnMenuItemPressed",e);
			}
		}
		/// <summary>
		/// Returns null when no scope is set, which _fillListview treats as an empty list. Index 0
		/// returns the cached all-types list, fetching it only on first use per scope; any other
		/// index queries the browser for used types on every call.
		/// </summary>
		private SymbolInfo[] _getDataTypeList(int menuIndex)
		{
			SymbolInfo[] ret=null;
			try
			{
				if(_scopeInfo!=null)
				{
					if(menuIndex==0)
					{
						if(_allDataTypes==null)
						{
							_allDataTypes=_rdBrowser.GetDataTypes(_scopeInfo.Url);
						}
						ret=_allDataTypes;
					}
					else
					{
						_usedDataTypes=_rdBrowser.GetUsedDataTypes(_scopeInfo.Url);
						ret=_usedDataTypes;
					}
				}
				
			}
			catch(GeneralException tafe)
			{
				ExceptionHelp.ReThrowException(this,"_getDataTypeList",tafe);
			}
			catch(Exception e)
			{
				ExceptionHelp.GenerateException(this, "_getDataTypeList", e);
			}
			return ret;
		}
		/// <summary>
		/// Resets the activation state and disables Show data, because an earlier activation does
		/// not apply to the new items. Each item carries its SymbolInfo in Tag so the handlers can
		/// get it back. Layout is suspended while items are added and sorted.
		/// </summary>
		private void _fillListview(SymbolInfo[] dataTypes)
		{
			try
			{
				_listView.Items.Clear();
				this._lastClickedItem=string.Empty;
				_cmdBar.Menu.MenuItems[3].Enabled=false;
				_cmdBar.Invalidate();
				_listView.SuspendLayout();
				if(dataTypes!=null)
				{
					foreach(SymbolInfo symInfo in dataTypes)
					{
						DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem i=new DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem(symInfo.Name);
						i.Tag=symInfo;
						_listView.Items.Add(i);
					}
				}
				_listView.Sort();
				_listView.ResumeLayout();
			}
			catch(Exception e)
			{
				ExceptionHelp.GenerateException(this, "_fillListview", e);
			}		
		}
		private void _positionControls()
		{
			try
			{
				int temp;								
				
				// The bar has a fixed height of 43 and sits 2 pixels above the bottom edge; for a
				// control 390 high its top is at y=345.
				_cmdBar.Size=new System.Drawing.Size(this.Width,43);
				_cmdBar.Location=new System.Drawing.Point(0,this.Height-_cmdBar.Height-2);

				// Each top-level menu item gets an equal share of the width by integer division;
				// with the five items built in _createCmdbarAndlistview and width 640, each is
				// 128.
				temp=_cmdBar.Width/_cmdBar.Menu.MenuItems.Count;
				foreach(DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem mi in _cmdBar.Menu.MenuItems)
				{
					mi.Width=temp;
				}	
							
				// position listview just above command bar
				_listView.Size=new System.Drawing.Size(this.Width,this.Height-_cmdBar.Height-2);
				_listView.Location=new System.Drawing.Point(0,0);
				
				// set length of columns
				temp=_listView.Width/3;
				// Each of the three columns gets a third of the list width, for example 213 of
				// 640, replacing the widths given at creation.
				foreach(DRAVEVIO.Robotics.Tps.Windows.Forms.ColumnHeader ch in _listView.Columns)
				{
					ch.Width=temp;
				}
			}
			catch(Exception e)
			{
				ExceptionHelp.GenerateException(this, "_positionControls", e);
			}		
		}
		/// <summary>
		/// Builds five top-level command bar items: three empty placeholders, Show data (disabled
		/// until an item is activated) and the View submenu with all and used entries. The
		/// positions matter, because handlers reach Show data as index 3 and the submenu order
		/// gives _OnMenuItemPressed indexes 0 and 1.
		/// </summary>
		private void _createCmdbarAndlistview()
		{
			try
			{
				// create commandbar
				_cmdBar = new CommandBar();
				_cmdBar.Menu=new DRAVEVIO.Robotics.Tps.Windows.Forms.MainMenu();

                DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem mi = new DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem(string.Empty);
				_cmdBar.Menu.MenuItems.Add(mi);
				mi = new DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem(string.Empty);
				_cmdBar.Menu.MenuItems.Add(mi);
				mi = new DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem(string.Empty);
				_cmdBar.Menu.MenuItems.Add(mi);								
				mi = new DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem(string.Empty);
				mi.Text=_tpsRM.GetString("VIEWRDA_TXT_CMDSHOWDATA");
				mi.Click+=new EventHandler(_OnShowDataClick);
				mi.Enabled=false;
				_cmdBar.Menu.MenuItems.Add(mi);
				
				// create submenu
				mi=new DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem(string.Empty);
				mi.Text=_tpsRM.GetString("VIEWRDA_TXT_CMDVIEW");		
				
				_mitemAll = new DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem(_tpsRM.GetString("VIEWRDA_TXT_ALLDATATYPES"));
				_mitemAll.Click+=new EventHandler(this._OnMenuItemPressed);
				mi.MenuItems.Add(_mitemAll);
				
				_mitemUsed = new DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem(_tpsRM.GetString("VIEWRDA_TXT_USEDDATATYPES"));
				// Used starts checked to match _curMenuIndex of 1, and _msg gets its text so
				// Message has a value before any menu press.
				_mitemUsed.Checked=true;
				_mitemUsed.Click+=new EventHandler(this._OnMenuItemPressed);
				mi.MenuItems.Add(_mitemUsed);

				// main menu
				_msg=_mitemUsed.Text;
				_cmdBar.Menu.MenuItems.Add(mi);

				this.Controls.Add(_cmdBar);

				// create listview
				_listView=new DRAVEVIO.Robotics.Tps.Windows.Forms.ListView();
				_listView.View=System.Windows.Forms.View.SmallIcon;
				_listView.ForeColor=System.Drawing.Color.Green;
				_listView.ItemHeigth=30;
				_listView.ShowNumberOfItems=true;
				_listView.ShowSelection=true;
				_listView.SelectionEnabledOverScrollbuttons=true;				
				
				// add columns
				_listView.Columns.Add(_tpsRM.GetString("VIEWRDA_TXT_USEDDATATYPES"), _listView.Width, HorizontalAlignment.Left);
				_listView.Columns.Add(string.Empty, _listView.Width, HorizontalAlignment.Left);
				_listView.Columns.Add(string.Empty, _listView.Width, HorizontalAlignment.Left);

				// Activation goes through the two-step selection in _OnListViewItemClick.
				_listView.ItemActivate+=new EventHandler(_OnListViewItemClick);
				
				this.Controls.Add(_listView);
			}
			catch(Exception e)
			{
				ExceptionHelp.GenerateException(this, "_createCmdbarAndlistview", e);
			}
		}
		/// <summary>
		/// Paints four strips of _borderWidth pixels along the edges with the shared brush. The
		/// right and bottom strips start at Width-_borderWidth and Height-_borderWidth so they stay
		/// inside the control; at width 640 and border 1 the right strip is at x=639.
		/// </summary>
		private void _drawBorder(PaintEventArgs pe)
		{
			try
			{
				_brush.Color=_borderColor;
				pe.Graphics.FillRectangle(_brush, 0,0,this.Width,_borderWidth); //top
				pe.Graphics.FillRectangle(_brush, this.Width-_borderWidth,0,_borderWidth,this.Height); //right
				pe.Graphics.FillRectangle(_brush, 0,this.Height-_borderWidth,this.Width,_borderWidth); //bottom
				pe.Graphics.FillRectangle(_brush, 0,0,_borderWidth,this.Height); //left
			}
			catch(Exception e)
			{
				ExceptionHelp.GenerateException(this, "_drawBorder", e);
			}
		}
		protected override void OnPaint(System.Windows.Forms.PaintEventArgs pe)
		{
			try
			{
				// The border is drawn before base.OnPaint runs.
				_drawBorder(pe);
				
				base.OnPaint(pe);
			}
			catch(Exception e)
			{
				ExceptionHelp.HandleException(this, "OnPaint", e);
			}
		}

		/// <summary>
		/// The IsDisposed check keeps a repeated call from disposing the children twice. The
		/// browser is disposed only when this control created it.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			try
			{
				// Since the Dispose method can be called multiple times we need
				// to make sure that we do not do the cleanup multiple times.
				if (!this.IsDisposed)
				{
					if (disposing)
					{
						// Dispose all our contained objects.
						if (_cmdBar != null)
						{
							_cmdBar.Dispose();
						}
						if (_listView != null)
						{
							_listView.Dispose();
						}
						if(_brush != null)
						{	
							_brush.Dispose();
						}

						if ( _browserCreatedLocally )
						{
							// Dispose the locally created browser
							if ( _rdBrowser != null )
							{
								_rdBrowser.Dispose();
							}

							_rdBrowser = null;
						}
					}

					// The call to the base class should remain after the code
					// calling the owned objects Dispose method.
					base.Dispose(disposing);
				}
			}
			catch(Exception e)
			{
				ExceptionHelp.GenerateException(this, "Dispose", e);
			}		
		}

		private void InitializeComponent()
		{
		}

		/// <summary>
		/// Dereferences both fields, so it must run after _createCmdbarAndlistview.
		/// </summary>
		private void ABBinit()
		{
			_listView.Name = "PrgDataDataTypesLV";
			_cmdBar.Name = "PrgDataDataTypesCmdBar";
		}
		#endregion Private methods
	}

	/// <summary>
	/// Task, module, routine or system information.
	/// </summary>
	public class ScopeInfo : IComparable
	{
		/// <summary>
		/// ScopeBrowser uses the kind to decide what to return: only Task yields modules, and only
		/// Module or Task yields routines.
		/// </summary>
		public enum ScopeInfoType
		{
			Unknown,
			Task,
			Module,
			Routine,
			System,
			Execution
		};
		private string _name;
		private string _url;
		private ScopeInfoType _type;
		public ScopeInfo(string name, string url, ScopeInfoType infoType)
		{
			_name=name;
			_url=url;
			_type=infoType;
		}

		/// <summary>
		/// Name of task, module, routine or system.
		/// </summary>
		public string Name
		{
			get
			{
				return _name;
			}
			set
			{
				_name=value;
			}
		}

		/// <summary>
		/// URL of task, module, routine or system.
		/// </summary>
		public string Url
		{
			get
			{
				return _url;
			}
			set
			{
				_url=value;
			}
		}
		
		/// <summary>
		/// The type (task, module, routine or system) that was selected.
		/// </summary>
		public ScopeInfoType Type
		{
			get
			{
				return _type;
			}
			set
			{
				_type=value;
			}
		}

		/// <summary>
		/// Get the task url.
		/// </summary>
		public string TaskUrl
		{
			// Keeps the first two slash-separated segments of Url, for example
			// "RAPID/T_ROB1/Module1/main" becomes "RAPID/T_ROB1". A URL without a slash is
			// returned whole; if splitting fails, the exception goes to ExceptionHelp and an empty
			// string is returned should that call return.
			get
			{
				try
				{
					string[] parts=_url.Split('/');
					if(parts.Length>=2)
					{
						return string.Format("{0}/{1}",parts[0],parts[1]);
					}
					return parts[0];
				}
				catch(Exception e)
				{
					ExceptionHelp.GenerateException(this,"TaskUrl",e);
				}
				return string.Empty;
			}
		}

		public override string ToString()
		{
			return _name;
		}

		#region implementing IComparable

		/// <summary>
		/// Orders scopes by Name using string.CompareTo; an argument that is not a ScopeInfo throws
		/// ArgumentException.
		/// </summary>
		int IComparable.CompareTo(object o)
		{
			if(o is ScopeInfo)
			{
				ScopeInfo sc=(ScopeInfo)o;
				return _name.CompareTo(sc.Name);
			}
			throw new ArgumentException("Object isn't of type ScopeInfo");
		}

		#endregion implementing IComparable
	}

	#region ScopeInfoCollection
	/// <summary>
	/// A collection of ScopeInfo items.
	/// </summary>
	internal class ScopeInfoCollection:ArrayList
	{
        public ScopeInfoCollection()
        {

        }
        /// <summary>
        /// Hides the ArrayList indexer and casts on read, so an element that is not a ScopeInfo
        /// (AddRange accepts any objects) throws InvalidCastException here.
        /// </summary>
        public new ScopeInfo this[int index]
        {
            get
            {
                return (ScopeInfo)base[index];
            }
            set
            {
                base[index] = value;
            }
        }

        /// <summary>
        /// Add ScopeInfo element.
        /// </summary>
        /// <param name="scopeinfo">ScopeInfo element.</param>
        public int Add(ScopeInfo scopeinfo)
		{
			// Returns the index from ArrayList.Add, or -1 after a failure if ExceptionHelp
			// returns.
			try
			{
				return base.Add(scopeinfo);
			}
			catch(Exception e)
			{
				ExceptionHelp.GenerateException(this,"Add",e);
			}
			return -1;
		}
	}
	#endregion ScopeInfoCollection


	/// <summary>
	/// Helps out other browsers by retrieving tasks, modules and routines.
	/// </summary>
	internal class ScopeBrowser: IDisposable
	{
		/// <summary>
		/// Static fields are shared by every ScopeBrowser: one Rapid object, created by the first
		/// instance and disposed when the count drops below 1.
		/// </summary>
		private static Rapid _rapid = null;
		private static string _systemUrl;
		private static int _refCnt = 0; // ref count
		private SearchPropertiesLimited _searchProperties;

		/// <summary>
		/// Create new ScopeBrowser instance.
		/// </summary>
		public ScopeBrowser()
		{
			try
			{
				// Only the first instance, with count below 1, creates Rapid. Example: two
				// constructions give count 2; one Dispose leaves 1 and keeps Rapid; the next drops
				// it to 0 and disposes it; a later construction creates a new one.
				if(_refCnt<1)
				{
					_rapid=new Rapid();
					_systemUrl=DclBase.ControllerUrl+"/RAPID";
					_refCnt=0;
				}
				_refCnt++;
			}
			catch(GeneralException ge)
			{
				ExceptionHelp.ReThrowException(this,"ScopeBrowser", ge);
			}
			catch(Exception e)
			{
				ExceptionHelp.GenerateException(this, "ScopeBrowser", e);
			}
		}

		/// <summary>
		/// Get a reference to the RAPiD object.
		/// </summary>
		internal Rapid Rapid
		{
			get
			{
				return _rapid;
			}
		}

		/// <summary>
		/// Get the default scope (the first task).
		/// </summary>
		public ScopeInfo DefaultScope
		{
			get
			{
				try
				{
					// Takes the first task; on an empty collection the index throws, the exception
					// goes to ExceptionHelp, and null is returned if that call returns.
					return this.GetTasks()[0];
				}
				catch(GeneralException ge)
				{
					ExceptionHelp.ReThrowException(this,"DefaultScope", ge);
				}
				catch(Exception e)
				{
					ExceptionHelp.GenerateException(this, "DefaultScope", e);
				}
				return null;
			}
		}

		/// <summary>
		/// Check if a passed scope is valid.
		/// </summary>
		/// <param name="scopeInfo"></param>
		/// <returns></returns>
		public bool IsScopeValid(ScopeInfo scopeInfo)
		{
			try
			{
				string[] strArr;
			
				// Cuts Url to start at "RAPID". A single segment such as "RAPID" is not looked up
				// and counts as valid; longer paths such as "RAPID/T_ROB1/Module1" are looked up.
				// Any exception, including a URL without "RAPID", makes the method return false.
				string tmpUrl=scopeInfo.Url.Substring(scopeInfo.Url.IndexOf("RAPID"));
				strArr=tmpUrl.Split('/');
				if(strArr.Length>1)_rapid.GetRobSymbolDynamic(tmpUrl);
			}
			catch(Exception e)
			{
				ExceptionHelp.TraceHandledSystemExceptions(this,"IsScopeValid",e);
				return false;
			}
			return true;
		}

		public void Dispose()
		{
			try
			{
				_refCnt--;
				if(_refCnt<1)
				{
					_rapid.Dispose();
				}
			}
			catch(Exception e)
			{
				ExceptionHelp.GenerateException(this,"IDisposable.Dispose",e);
			}
		}

		/// <summary>
		/// Get all routines that are in all tasks in the controller (RAPiD).
		/// </summary>
		/// <returns></returns>
		public ScopeInfoCollection GetRoutines()
		{
			// Concatenates the routines of each task, which in turn collects them module by
			// module.
			ScopeInfoCollection routines=null;
			try
			{
				routines=new ScopeInfoCollection();
				ScopeInfoCollection scopes=GetTasks();
				foreach (ScopeInfo info in scopes)
				{
					routines.AddRange(GetRoutines(info));
				}
			}
			catch(GeneralException ge)
			{
				ExceptionHelp.ReThrowException(this,"GetRoutines",ge);
			}
			catch(Exception e)
			{
				ExceptionHelp.GenerateException(this, "GetRoutines", e);
			}
			return routines;
		}

		/// <summary>
		/// Get all routines that are in the scope.
		/// </summary>
		/// <param name="scope"></param>
		/// <returns></returns>
		public ScopeInfoCollection GetRoutines(ScopeInfo scope)
		{

			ScopeInfoCollection routines=null;
			try
			{
				routines = new ScopeInfoCollection();
				// only groups of routines (module) or the whole task can contain routines
				if(scope.Type == ScopeInfo.ScopeInfoType.Module)
				{
					// Starts from the baseline properties, then searches only directly under the
					// module URL for procedures, traps and functions. Results are filtered to
					// those three types again, and each becomes a Routine ScopeInfo; scopes that
					// are neither Module nor Task give an empty collection.
					resetSearchProperties();
					_searchProperties.Types=SymbolType.Procedure | SymbolType.Trap |
						SymbolType.Function;
					_searchProperties.Recursive = false;
					
					RobSymbolDynamic[] routineProps=_rapid.SearchSymbolsAndGetProperties(_searchProperties, String.Empty, String.Empty, scope.Url);
					foreach (RobSymbolDynamic prop in routineProps)
					{
						if(prop.Type==SymbolType.Procedure
							|| prop.Type==SymbolType.Function 
							|| prop.Type==SymbolType.Trap)
							routines.Add(new ScopeInfo(prop.Name,prop.Url,ScopeInfo.ScopeInfoType.Routine));
					}
				}
				else if(scope.Type==ScopeInfo.ScopeInfoType.Task)
				{
					// A task yields its routines by collecting them module by module.
					foreach (ScopeInfo info in GetModules(scope))
					{
                        routines.AddRange(GetRoutines(info));
					}
				}
			}
			catch(GeneralException ge)
			{
				ExceptionHelp.ReThrowException(this,"GetRoutines",ge);
			}
			catch(Exception e)
			{
				ExceptionHelp.GenerateException(this, "GetRoutines", e);
			}
			return routines;
		}

		/// <summary>
		/// Get all modules that are in all tasks.
		/// </summary>
		/// <returns></returns>
		public ScopeInfoCollection GetModules()
		{
			ScopeInfoCollection modules = null;
			try
			{
				modules = new ScopeInfoCollection();

				ScopeInfoCollection tasks=GetTasks();
				foreach (ScopeInfo task in tasks)
				{
					modules.AddRange(GetModules(task));
				}
			}
			catch(GeneralException ge)
			{
				ExceptionHelp.ReThrowException(this,"GetModules",ge);
			}
			catch(Exception e)
			{
				ExceptionHelp.GenerateException(this, "GetModules", e);
			}
			return modules;
		}
		/// <summary>
		/// Get all modules in scope.
		/// </summary>
		/// <param name="scope"></param>
		/// <returns></returns>
		public ScopeInfoCollection GetModules(ScopeInfo scope)
		{
			ScopeInfoCollection modules = null;
			try
			{
				modules = new ScopeInfoCollection();
				// only tasks can have modules
				if(scope.Type == ScopeInfo.ScopeInfoType.Task)
				{
					resetSearchProperties();
					_searchProperties.Types=SymbolType.Module;
					_searchProperties.Recursive = false;
					// A non-recursive search at the task URL, filtered to modules, each becoming a
					// Module ScopeInfo.
					RobSymbolDynamic[] moduleProps=_rapid.SearchSymbolsAndGetProperties(_searchProperties, String.Empty, String.Empty, scope.Url);
					foreach (RobSymbolDynamic prop in moduleProps)
					{
						if(prop.Type==SymbolType.Module)modules.Add(new ScopeInfo(prop.Name,prop.Url,ScopeInfo.ScopeInfoType.Module));
					}
				}
			}
			catch(GeneralException ge)
			{
				ExceptionHelp.ReThrowException(this,"GetModules",ge);
			}
			catch(Exception e)
			{
				ExceptionHelp.GenerateException(this, "GetModules", e);
			}
			return modules;
		}
		/// <summary>
		/// Get all tasks.
		/// </summary>
		/// <returns></returns>
		public ScopeInfoCollection GetTasks()
		{
			ScopeInfoCollection tasks = null;
			try
			{
				tasks = new ScopeInfoCollection();
				TaskInfo[] rapTasks=_rapid.Tasks;
				foreach (TaskInfo task in rapTasks)
				{
					// Task URLs are trimmed to start at "RAPID", so "<prefix>/RAPID/T_ROB1"
					// becomes "RAPID/T_ROB1", the form that IsScopeValid and TaskUrl split on.
					tasks.Add(new ScopeInfo(task.Name,task.Url.Substring(task.Url.IndexOf("RAPID")),ScopeInfo.ScopeInfoType.Task));
				}
			}
			catch(GeneralException ge)
			{
				ExceptionHelp.ReThrowException(this,"GetTasks",ge);
			}
			catch(Exception e)
			{
				ExceptionHelp.GenerateException(this, "GetTasks", e);
			}
			return tasks;
		}
		/// <summary>
		/// Restores a baseline before each search because _searchProperties is reused: recursive,
		/// all visibilities, built-in and installed symbols, read-only and read-write. The output
		/// asks for URL, name, type and child count, and callers then override Types and Recursive.
		/// </summary>
		private void resetSearchProperties()
		{
			_searchProperties.Method=SymbolSearchMethod.Off;
			_searchProperties.Line=0;
			_searchProperties.Column=0;
			_searchProperties.StackFrame=0;
			_searchProperties.Recursive = true;
			_searchProperties.OnlyUsed = false;
			_searchProperties.AliasEqualToBase = false;
			_searchProperties.EqualInReferenceContext = true;
			_searchProperties.ReadOnly = true;
			_searchProperties.ReadWrite = true;
			_searchProperties.LoopVariable = false;
			_searchProperties.Builtin = true;
			_searchProperties.Installed = true;
			_searchProperties.LocalVisibility = true;
			_searchProperties.GlobalVisibility = true;
			_searchProperties.Output = SymbolSearchOutput.Url | SymbolSearchOutput.Name |
				SymbolSearchOutput.Type | SymbolSearchOutput.NumberOfChildren;
		}
	}
}
