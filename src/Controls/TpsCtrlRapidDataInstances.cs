/*
 * Shows the instances of one data type within a chosen scope in a list view. Values are read
 * lazily, only for rows on screen, and command-bar and edit-menu choices become public events for
 * the hosting view. ShowMe, the DataType setter, RefreshDataInstances, refresh and activation all
 * end in ShowInstances. ShowInstances queries the data browser, fills the list sorted, and calls
 * GetVisibleValues to read up to eight rows from the top visible one. The menus are built once in
 * the constructor from the user's grants and view level; UpdateCmdBar rebuilds them when
 * XML_FILE_CHANGED is reflected. The host must set Scope and State and give the control a parent
 * before it is shown.
 */
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Dcl.Rapid;
using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.Tps.Settings;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using DRAVEVIO.Robotics.WinCore.TPAppFwkRuntime;
using DRAVEVIO.Robotics.Taf.Base;

using System;
using System.Drawing;
using System.Windows.Forms;

using ListView = DRAVEVIO.Robotics.Tps.Windows.Forms.ListView;
using ListViewItem = DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem;
using MenuItem = DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem;
using MainMenu = DRAVEVIO.Robotics.Tps.Windows.Forms.MainMenu;
using ColumnHeader = DRAVEVIO.Robotics.Tps.Windows.Forms.ColumnHeader;

namespace DRAVEVIO.Robotics.Tps.Controls
{
    /// <summary>
    /// Summary description for TpsCtrlRapidDataInstances.
    /// </summary>
    public class TpsCtrlRapidDataInstances : TpsControl, ITacActivation
    {
		/// <summary>
		/// Position of the edit menu in the command bar. Construction adds the filter, add, edit,
		/// refresh and view-types buttons in that order in every grant branch. So index 0 is the
		/// filter toggle, 1 the add button and 2 the edit menu, and ShowInstances, ShowMe, the
		/// click handlers and UpdateCmdBar address them by index.
		/// </summary>
		private const int EDITMENUPOSITION = 2;
        /// <summary>
        /// Number of rows taken to fill one screen. ShowInstances paints early when the row count
        /// reaches it, and GetVisibleValues reads from the top item through the top index plus this
        /// value, which is up to eight rows.
        /// </summary>
        private const int _NO_LV_ROWS = 7;
        /// <summary>
        /// HResult compared after CreateFromUrl fails while listing system scope. An exception
        /// carrying it is ignored and the loop moves to the next task; any other code is rethrown.
        /// </summary>
        private const int _HR_TASK_NOT_FOUND = -1073442816;
        /// <summary>
        /// HResult from ReadCurrentValue that GetVisibleValues answers with a warning box, at most
        /// once per pass, before writing N/A into the value column.
        /// </summary>
        private const int _HR_BUFFER_OVERFLOW = -1073445865;

        #region TpsCtrlRapidDataInstances Variables

        /// <summary>
        /// Edit submenu at EDITMENUPOSITION. Its children depend on grants and view level.
        /// ShowInstances appends or removes the modify-position item, together with the separator
        /// placed before it, according to the data type.
        /// </summary>
        private MenuItem _editMenu;
        private MenuItem _miDelete;
        private MenuItem _miChangeDecl;
        private MenuItem _miChangeVal;
        private MenuItem _miCopy;
        private MenuItem _miDefine;
        private MenuItem _miModPos;

        /// <summary>
        /// Mode set by the host through State. The delete, change, copy, define and add handlers
        /// act only in Normal; edit value is refused only in ManualFullSpeed; modify position does
        /// not check it.
        /// </summary>
        private InternalState _internalState = InternalState.Normal;

        /// <summary>
        /// Type name whose instances are listed. The SymbolInfo overloads of ShowMe set it to the
        /// symbol's name. The values robtarget, jointtarget and dnum change the edit menu and the
        /// column widths.
        /// </summary>
        private string _dataType = string.Empty;
        /// <summary>
        /// Process adaption for the current type, or null. When set, it formats the value column
        /// instead of a plain controller read. It is disposed before each replacement in
        /// ShowInstances and again in Dispose.
        /// </summary>
        private TpsProcessAdaptions _procAdaptBase;
        /// <summary>
        /// Stays null when its construction failed in the constructor; no process adaption is then
        /// ever loaded and values are read plainly.
        /// </summary>
        private ProcessAdaptionsHelper _procAdapHlp;

        private TpsResourceManager _tpsRM = null;

        /// <summary>
        /// Data browser used for every instance query and value read; either passed in by the
        /// caller or created by the constructor.
        /// </summary>
        private RapidDataBrowser _rdBrowser = null;
        private ScopeBrowser _scopeBrowser = null;
        private Color _borderColor = Color.Black;
        private int _borderWidth = 1;
        private CommandBar _cmdBar = null;

        private ListView _listView = null;
        private System.Windows.Forms.Label _lblRegExp = null;

        /// <summary>
        /// Instance the host reads after an event. The click handlers copy the selected row's Tag
        /// into it just before raising their event.
        /// </summary>
        private RapidDataInfo _selectedRdInstance = null;
        /// <summary>
        /// Text of the row activated most recently. A second activation of the same text is the
        /// confirm step that publishes the instance. It is reset to empty on every reload.
        /// </summary>
        private string _lastClickedItem = string.Empty;

        /// <summary>
        /// Scope being listed; it must be set before ShowInstances runs, because its Type and Url
        /// are read directly.
        /// </summary>
        private ScopeInfo _curScope = null;
        /// <summary>
        /// Symbol of the data type, set by the SymbolInfo overloads of ShowMe. When non-null,
        /// searches go by symbol and apply the filter panel's regular expression; otherwise they go
        /// by _dataType with no filter. TypeExistsInScope replaces it with the resolved symbol.
        /// </summary>
        private SymbolInfo _symbolInfo = null;

        private System.Drawing.SolidBrush _brush;

        /// <summary>
        /// True only when the constructor created _rdBrowser itself; Dispose frees the browser just
        /// in that case and leaves a caller's browser alone.
        /// </summary>
        private bool _browserCreatedLocally = false;
        /// <summary>
        /// View level text from system settings. It is compared against the names of
        /// UASViewLevelTypes.Basic and BasicAndAdvanced to decide whether ungranted commands are
        /// shown (answering with an access-denied box) or hidden.
        /// </summary>
        private string _uasViewLevel = string.Empty;

        /// <summary>
        /// The _frStr fields cache localized texts loaded once by _getFrequentStrings. They are
        /// reused for every row built by CreateListItem and for the scope column header.
        /// </summary>
        private string _frStrALL = string.Empty;
        private string _frStrTask = string.Empty;
        private string _frStrModule = string.Empty;
        private string _frStrArray = string.Empty;
        private string _frStrLocal = string.Empty;
        private string _frStrGlobal = string.Empty;
        private string _frStrStack = string.Empty;
        private string _filterText = string.Empty;

        /// <summary>
        /// The filter panel lives in the parent's control collection, not this control's:
        /// _positionControls adds it to Parent and _onViewDataTypesClick takes it out again.
        /// </summary>
        internal TpsCtrlFilterPanel _filterPnl = null;

        private Controller _dclController = null;
        /// <summary>
        /// A null grant means the right is not held. The menu building in _createCmdbarAndlistview
        /// and UpdateCmdBar wires ungranted commands to uas_click instead of their real handlers.
        /// </summary>
        private Controller.Grant _grantRAPIDEDIT = null;
        private Controller.Grant _grantMOD = null;
        private Controller.Grant _grantMODPOS = null;
        private TpsFPSystemSettings _fpSystemSetting = null;

        /// <summary>
        /// This is the end of variable declaration
        /// </summary>

        #endregion

        #region TpsCtrlRapidDataInstances Events

        public event System.EventHandler OnFilterTextChanged;
        /// <summary>
        /// OkClick is raised when the user leaves for the data type view. The delete, change,
        /// duplicate, define and modify-position events are raised after _selectedRdInstance is set
        /// from the selected row; AddClick needs no row.
        /// </summary>
        public event System.EventHandler OkClick;
        public event System.EventHandler AddClick;
        public event System.EventHandler DeleteClick;
        public event System.EventHandler ChangeClick;
        public event System.EventHandler DublicateClick;
        public event System.EventHandler DefineClick;
        /// <summary>
        /// Raised by the SelectedRapidDataIntance setter, which the two-step activation and edit
        /// value paths use.
        /// </summary>
        public event System.EventHandler SelectedRapidDataInstanceChanged;
        public event System.EventHandler ModifyPositionClick;

        /// <summary>
        /// This is the end of event declaration.
        /// </summary>

        #endregion

        #region TpsCtrlRapidDataInstances Constructor

        public TpsCtrlRapidDataInstances(RapidDataBrowser dclData, Controller dclController, TpsFPSystemSettings fpSystemSetting)
        {
            // The order of steps matters here. Grants and view level are read before
            // _createCmdbarAndlistview because they decide which menu items exist and which
            // handlers they get. The frequent strings are loaded before any row can be built.
            // Failures go to ExceptionHelp: general exceptions are rethrown and others are
            // wrapped.
            try
            {
                _tpsRM = new TpsResourceManager();
                _brush = new System.Drawing.SolidBrush(Color.Black);
                _fpSystemSetting = fpSystemSetting;
                _dclController = dclController;

                // Get UAS rights.
                _grantRAPIDEDIT = _dclController.CheckUASRights(UASGrant.RapidEdit);
                // Each CheckUASRights result is kept as is; null is treated everywhere in this
                // class as "not granted".
                _grantMOD = _dclController.CheckUASRights(UASGrant.MOD);
                _grantMODPOS = _dclController.CheckUASRights(UASGrant.ProgramPointerModify);
                // Read once here and read again by UpdateCmdBar whenever the subscribed category
                // is reflected, so the menus can follow a changed setting.
                _uasViewLevel = fpSystemSetting.GetProperty("UASViewLevel", "level");
                // Subscribing to XML_FILE_CHANGED routes settings-file changes to UpdateCmdBar,
                // which reapplies the view level to the command bar.
                TafReflector.SubscribeCategory(this,
                    new TafReflectorEventHandler(UpdateCmdBar), new string[] { "XML_FILE_CHANGED" });

                // Without a browser from the caller, one is created here and flagged so that
                // Dispose frees it.
                if (dclData == null)
                {
                    _rdBrowser = new RapidDataBrowser();
                    _browserCreatedLocally = true;
                }
                else
                {
                    _rdBrowser = dclData;
                }
           
                // A failure to build the adaption helper is only traced; the null helper then
                // turns off process adaptions for the life of this control.
                try
                {
                    _procAdapHlp = new ProcessAdaptionsHelper();
                }
                catch (Exception ae)
                {
                    ExceptionHelp.TraceHandledSystemExceptions(this, "TpsCtrlRapidDataInstances", ae);
                    _procAdapHlp = null;
                }

                _scopeBrowser = new ScopeBrowser();

                // Localized texts must be ready before the command bar and rows are created.
                _getFrequentStrings();

                InitializeComponent();
                // The command bar and list view come first; the filter panel follows, and
                // ShowInstances later calls _filterPnl.CreateRegExp, so both must exist before any
                // load.
                _createCmdbarAndlistview();
                _createFilterPanel();
                ABBinit();
                // Fixed control name, set after the child controls are named by the step above it.
                this.Name = "PrgDataDataIns";
            }
            catch (DRAVEVIO.Robotics.GeneralException gex)
            {
            ExceptionHelp.ReThrowException(this, "TpsCtrlRapidDataInstances", gex);
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "TpsCtrlRapidDataInstances", ex);
            }
        }

        #endregion

        #region TpsCtrlRapidDataInstances Properties

        /// <summary>
        /// Indicates to the mainform that it should activate special buttons,
        /// flags and similar stuff depending of the state of this control
        /// </summary>
        public InternalState State
        {
            get
            {
                return _internalState;
            }
            set
            {
                _internalState = value;
            }
        }

        /// <summary>
        /// The setter raises OnFilterTextChanged on every assignment, even when the text is
        /// unchanged; the filter button handler sets it just before reloading.
        /// </summary>
        public string FilterText 
        { 
            set
            {
                    _filterText = value;
                    if (OnFilterTextChanged != null)
                    {
                    OnFilterTextChanged(this, new EventArgs());
                    }
            }
            get
            {
                return _filterText;
            }
        }

        /// <summary>
        /// True when CheckUASRights returned a MOD grant; a null grant means the right is missing.
        /// </summary>
        public bool EditValueGranted
        {
            get
            {
                return (_grantMOD != null);
            }
        }

        /// <summary>
        /// Assigning here raises SelectedRapidDataInstanceChanged. The click handlers instead write
        /// the backing field directly and raise their own events.
        /// </summary>
        public RapidDataInfo SelectedRapidDataIntance
        {
            set
            {
                try
                {
                    _selectedRdInstance = value;
                    if (SelectedRapidDataInstanceChanged != null)
                    {
                        SelectedRapidDataInstanceChanged(this, new EventArgs());
                    }
                }
                catch (Exception ex)
                {
                    ExceptionHelp.GenerateException(this, "set SelectedRapidDataIntance", ex);
                }
            }
            get
            {
                return _selectedRdInstance;
            }
        }

        /// <summary>
        /// Assigning a type reloads at once with updateAll true, which drops the previous selection
        /// instead of restoring it.
        /// </summary>
        public string DataType
        {
            set
            {
                try
                {
                    _dataType = value;
                    _loadRapidDataInstances();
                }
                catch (DRAVEVIO.Robotics.GeneralException gex)
                {
                    ExceptionHelp.ReThrowException(this, "set DataType", gex);
                }
                catch (Exception ex)
                {
                    ExceptionHelp.GenerateException(this, "set DataType", ex);
                }
            }
            get
            {
                return _dataType;
            }
        }

        /// <summary>
        /// Unlike DataType, assigning a scope does not reload; the new scope takes effect on the
        /// next ShowInstances.
        /// </summary>
        public ScopeInfo Scope
        {
            set
            {
                try
                {
                    _curScope = value;
                }
                catch (DRAVEVIO.Robotics.GeneralException gex)
                {
                    ExceptionHelp.ReThrowException(this, "set Scope", gex);
                }
                catch (Exception ex)
                {
                    ExceptionHelp.GenerateException(this, "set Scope", ex);
                }
            }
            get
            {
                return _curScope;
            }
        }
        /// <summary>
        /// Returns the index of the symbol with a certain name or -1 if none
        /// found.
        /// </summary>
        /// <param name="name">the name of the symbol </param>
        /// <param name="rsds">the array in which to look</param>
        /// <returns>the index of the symbol or -1</returns>
        private int IndexOfName(string name, RobSymbolDynamic[] rsds)
        {
            int ind = -1;
            try
            {
                // Linear scan with exact, case-sensitive string comparison; the first match wins.
                // Example: names {a, num1, num1} searched for num1 give 1, and a missing name
                // gives -1.
                for (int i = 0; ind == -1 && i < rsds.Length; ++i)
                {
                    if (rsds[i].Name == name)
                    {
                        ind = i;
                        break;
                    }
                }
            }
            catch (Exception exc)
            {
                ExceptionHelp.GenerateException(this, "NameContained", exc);
            }
            return ind;
        }
        #endregion

        #region TpsCtrlRapidDataInstances Methods
        /// <summary>
        /// Appends a separator and then the modify-position item, disabled until the edit menu pops
        /// up. The Contains check keeps repeated loads from adding a second copy.
        /// </summary>
        private void _addModPosButton()
        {
            try
            {
                if (!_editMenu.MenuItems.Contains(_miModPos))
                {
                    _editMenu.MenuItems.Add(new MenuItem("-"));
                    _editMenu.MenuItems.Add(_miModPos);
                    _miModPos.Enabled = false;
                }
            }
            catch (DRAVEVIO.Robotics.GeneralException gex)
            {
                ExceptionHelp.ReThrowException(this, "_addModPosButton", gex);
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "_addModPosButton", ex);
            }
        }

        /// <summary>
        /// Relies on the layout that _addModPosButton creates, with the separator directly before
        /// the modify-position item. The entry at the item's index minus one goes first, then the
        /// item. Example: with the item at index 7, index 6 (the separator) is removed, then the
        /// item.
        /// </summary>
        private void _removeModPosButton()
        {
            try
            {
                if (_editMenu.MenuItems.Contains(_miModPos))
                {
                    _editMenu.MenuItems.RemoveAt(_editMenu.MenuItems.IndexOf(_miModPos) - 1);
                    _editMenu.MenuItems.Remove(_miModPos);
                }
            }
            catch (DRAVEVIO.Robotics.GeneralException gex)
            {
                ExceptionHelp.ReThrowException(this, "_removeModPosButton", gex);
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "_removeModPosButton", ex);
            }
        }

        /// <summary>
        /// Matches by CompleteUrl rather than by name, since one name can appear in several tasks
        /// or modules. On a match it scrolls to the row, selects it and records its text as last
        /// clicked, so the next activation of that row publishes it.
        /// </summary>
        private bool SelectInstance(
            ListViewItem item, RapidDataInfo info)
        {
            bool res = false;
            if ( ((RapidDataInfo)item.Tag).CompleteUrl == info.CompleteUrl )
            {
                _listView.EnsureVisible( item.Index );
                _listView.SelectedIndex = item.Index;
                _lastClickedItem = item.Text;
                res = true;
            }
            return res;
        }

        /// <summary>
        /// Returns false for null info or when no row matches; stops at the first matching row.
        /// </summary>
        private bool SelectInstance(RapidDataInfo info)
        {
            bool ret = false;

            if (info != null)
            {
                // search for the selected rd symbol in the items
                foreach( ListViewItem item in _listView.Items )
                {
                    if( SelectInstance(item, info) )
                    {
                        ret = true;
                        break;
                    }
                }
            }
            return ret;
        }

        private void _loadRapidDataInstances()
        {
            // A full reload: updateAll true means the current selection is not carried over.
            ShowInstances(true);
        }

        /// <summary>
        /// Method called internally to update the listview's items and
        /// visible values
        /// </summary>
        private void ShowInstances(bool updateAll)
        {
            // Rebuilds the list in this order: adjust the modify-position item, remember the
            // selection when updateAll is false, clear the rows, query the instances for the
            // scope, and sort and add them. It paints early once the first screen is filled, then
            // restores the selection and reads the visible values. The wait cursor is reset in
            // finally even when a step fails.
            try
            {
                System.Windows.Forms.Cursor.Current = Cursors.WaitCursor;

                // also add the Modify Position button if of special type
                if ((_dataType == "robtarget" || _dataType == "jointtarget"))
                {
                    // For target types the item appears when the MODPOS grant exists. Without the
                    // grant it still appears at Basic view level, wired to the access-denied box,
                    // and is removed at other levels. Every other type removes it.
                    if (_grantMODPOS == null)
                    {
                        if (_uasViewLevel.Equals(UASViewLevelTypes.Basic.ToString()))
                        {
                            _addModPosButton();
                        }
                        else
                        {
                            _removeModPosButton();
                        }
                    }
                    else
                    {
                        _addModPosButton();
                    }
                }
                else
                {
                    _removeModPosButton();
                }

                RapidDataInfo selInfo = null;
                // With updateAll false the selected row's instance is remembered, so the same
                // instance can be selected again after the rows are rebuilt.
                if (!updateAll && _listView.SelectedItem != null)
                {
                    selInfo = _listView.SelectedItem.Tag as RapidDataInfo;
                }

                _listView.Items.Clear();

                // In system scope, column 2 shows the task a row belongs to; in other scopes it
                // shows the module.
                bool isSystem = (_curScope.Type == ScopeInfo.ScopeInfoType.System);

                // reset last user selection
                _lastClickedItem = string.Empty;

                // disable the add button if in RAPID context
                if (_curScope.Url.EndsWith("/RAPID"))
                {
                    // Command-bar item 1 is the add button. It is disabled when the scope URL ends
                    // with "/RAPID" and re-enabled for every other scope; the same test turns off
                    // the edit commands in _onContextMenuPopup.
                    MenuItem addMenuItem = _cmdBar.Menu.MenuItems[1];
                    addMenuItem.Enabled = false;
                }
                else
                {
                    // else ensure it's enabled
                    MenuItem addMenuItem = _cmdBar.Menu.MenuItems[1];
                    addMenuItem.Enabled = true;
                }
                _cmdBar.Invalidate();

                // Layout is suspended while rows are added. It is resumed briefly for the early
                // paint and for good at the end.
                _listView.SuspendLayout();

                RapidDataInfoCollection rdCol = null;

                // if Task scope, get all instances from all modules AND installed!
                if (_curScope.Type == ScopeInfo.ScopeInfoType.Task)
                {
                    // Task scope gathers the instances of every module of the task into one
                    // collection, module by module. The filter expression is applied only on the
                    // symbol path.
                    rdCol = new RapidDataInfoCollection(0);

                    // get all modules
                    ScopeInfoCollection modinfo = _scopeBrowser.GetModules(_curScope);
                    foreach (ScopeInfo module in modinfo)
                    {
                        RapidDataInfoCollection coll = new RapidDataInfoCollection();

                        // With a known symbol the search goes by symbol and honours the filter;
                        // otherwise it goes by type name with no filter.
                        if (_symbolInfo != null)
                        {
                            coll = _rdBrowser.GetRapidData(module.Url, _symbolInfo,
                                false, SymbolSearchMethod.BaseAndAlias, _filterPnl.CreateRegExp());
                        }
                        else
                        {
                            // get all the rapid data types
                            coll = _rdBrowser.GetRapidData(module.Url,
                                _dataType, false, true, SymbolSearchMethod.BaseAndAlias);
                        }
                        rdCol.AddRange( coll );
                    }
                }
                else
                {
                    // otherwise only get the module instances
                    // get all rapid data types
                    if (_symbolInfo != null)
                    {
                        // Execution scope with a symbol asks for the data visible in the current
                        // execution context; other scopes search the scope URL directly.
                        if (_curScope.Type == ScopeInfo.ScopeInfoType.Execution)
                        {
                            rdCol = _rdBrowser.GetRapidDataInCurrentContext(_curScope.Url,
                                _symbolInfo.SymbolUrl, _filterPnl.CreateRegExp());
                        }
                        else
                        {
                            rdCol = _rdBrowser.GetRapidData(_curScope.Url,
                                _symbolInfo, false, SymbolSearchMethod.BaseAndAlias, _filterPnl.CreateRegExp());
                        }
                    }
                    else
                    {
                        rdCol = _rdBrowser.GetRapidData(_curScope.Url,
                            _dataType, false, true, SymbolSearchMethod.BaseAndAlias);
                    }
                }

                // Load the process adaption for the data type, if any
                if (_procAdapHlp != null)
                {
                    // Dispose the previously loaded ProcessAdaption
                    if (_procAdaptBase != null)
                    {
                        // The previous adaption is released before a new one is fetched, so at
                        // most one is held at a time.
                        IDisposable id = _procAdaptBase as IDisposable;
                        if (id != null) id.Dispose();
                    }
                    if (_procAdapHlp.ContainsType(_dataType))
                    {
                        // Only types the helper knows get an adaption. With an empty result, no
                        // active scope is set on it.
                        _procAdaptBase = _procAdapHlp.GetProcessAdaptionHandle(_dataType);
                        // Set the first instance's active Scope only
                        if (_procAdaptBase != null && rdCol.Count > 0)
                        {
                            _procAdaptBase.SetActiveScope(rdCol[0].TaskName, _dataType);
                        }
                    }
                    else
                    {
                        _procAdaptBase = null;
                    }
                }

                // Format for a per-task URL built from task, module and instance name. Example:
                // task TASK1, module Mod1 and name p10 give /RAPID/TASK1/Mod1/p10.
                string completeUrl = "/RAPID/{0}/{1}/{2}";

                // set the header appropriately
                if (isSystem)
                {
                    // Header text follows the scope kind, matching what CreateListItem writes into
                    // that column.
                    _listView.Columns[2].Text = _frStrTask;
                }
                else
                {
                    _listView.Columns[2].Text = _frStrModule;
                }

                if (rdCol != null)
                {
                    // Sorted before adding, so rows appear in the collection's own order and the
                    // early paint shows the first rows of that order.
                    rdCol.Sort();
                    foreach (RapidDataInfo nfo in rdCol)
                    {
                        if (isSystem == true)
                        {
                            // check if installed (module name blank)
                            if (nfo.ModuleName == string.Empty)
                            {
                                // An empty module name marks an installed instance; it is listed
                                // once, with the "all" text in the scope column.
                                AddItem(nfo, _frStrALL);
                            }
                            // else not installed so add for every task
                            else
                            {
                                // Otherwise the instance is listed once for each task from
                                // GetTasks, each rebuilt from its own URL, so one module instance
                                // can give several rows.
                                foreach (ScopeInfo task in _scopeBrowser.GetTasks())
                                {
                                    string fullUrl = string.Format(
                                        completeUrl, task.Name, nfo.ModuleName, nfo.Name);
                                    try
                                    {
                                        RapidDataInfo rdi = RapidDataInfo.CreateFromUrl(fullUrl);
                                        AddItem(rdi, task.Name);
                                    }
                                    catch (GeneralException e)
                                    {
                                        if (e.HResult != _HR_TASK_NOT_FOUND)
                                        {
                                            ExceptionHelp.ReThrowException(this,
                                                "_loadRapidDataInstances", e,
                                                "CreateFromUrl failed.");
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            AddItem(nfo, nfo.ModuleName);
                        }

                        // no. Lv rows = 7, making sure we don't have to wait for more
                        if (_listView.Items.Count == _NO_LV_ROWS)
                        {
                            // When the row count reaches _NO_LV_ROWS, and either nothing needs
                            // restoring or the restore just succeeded, values are read and the
                            // view is painted while later rows still load. If the remembered
                            // instance is further down, this early paint is skipped.
                            if (selInfo == null || SelectInstance(selInfo))
                            {
                                // get the values
                                GetVisibleValues();
                                _listView.ResumeLayout();
                                // paint the current view
                                _listView.Refresh();
                                _listView.SuspendLayout();
                            }
                        }
                    }

                    // restore the previous selection if not done yet
                    if (_listView.SelectedItem == null)
                    {
                        // If nothing was selected during the early step, the remembered instance
                        // is looked up across all rows; SelectInstance returns at once for null.
                        SelectInstance(selInfo);
                    }
                    // The final read covers whatever rows are visible now; rows already filled by
                    // the early paint keep their text.
                    GetVisibleValues();
                }

                _listView.ResumeLayout();
                _listView.Invalidate();
                _cmdBar.Invalidate();
            }
            catch (DRAVEVIO.Robotics.GeneralException gex)
            {
                ExceptionHelp.ReThrowException(this, "ShowInstances", gex);
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "ShowInstances", ex);
            }
            finally
            {
                System.Windows.Forms.Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        /// gets the values of all visible listview items
        /// </summary>
        private void GetVisibleValues()
        {
            // Set after the first buffer-overflow box, so one pass warns at most once however many
            // values overflow.
            bool getOverflowErrorOnce = false;
            
            try
            {
                // first determine which items shall get their value
                if (_listView.Items.Count == 0)
                {
                    return;
                }

                // The read window starts at the list's top visible item.
                int startIndex = -1;
                if (_listView.TopItem != null)
                {
                    startIndex = _listView.TopItem.Index;
                }

                int numItems = 0;
                // The window holds the top item plus _NO_LV_ROWS more, clipped to the last row.
                // Example: top index 10 with 30 rows gives 10..17; top index 10 with 15 rows gives
                // 18 > 15, so 10..14.
                if (startIndex + _NO_LV_ROWS + 1 > _listView.Items.Count)
                {
                    numItems = _listView.Items.Count - 1;
                }
                else
                {
                    numItems = startIndex + _NO_LV_ROWS;
                }

                // Only rows whose value column is still empty are read, so read values act as a
                // cache until the next reload clears the list.
                for (int i = startIndex; i <= numItems; ++i)
                {
                    if (_listView.Items[i].Tag is RapidDataInfo)
                    {
                        RapidDataInfo rdi = (RapidDataInfo)_listView.Items[i].Tag;
                        if (_listView.Items[i].SubItems[1].Text == string.Empty)
                        {
                            // The process adaption formats the value when present. Otherwise value
                            // types are read from the controller, and other types get N/A. Array
                            // rows already hold the array text, so the empty-text test skips them.
                            if (_procAdaptBase != null)
                            {
                                _listView.Items[i].SubItems[1].Text = _procAdaptBase.FilterValueString(rdi);
                            }
                            else if (rdi.IsValueType)
                            {
                                try
                                {
                                    _listView.Items[i].SubItems[1].Text = _rdBrowser.ReadCurrentValue(rdi);
                                }
                                catch (GeneralException e)
                                {
                                    if (e.HResult == _HR_BUFFER_OVERFLOW && !getOverflowErrorOnce)
                                    {
                                        // The box is owned by the grandparent control. Every
                                        // failed read still shows N/A and is traced, whether or
                                        // not the box appeared.
                                        GTPUMessageBox.Show(this.Parent.Parent,
                                            null,
                                            _tpsRM.GetString("VIEWRDA_TXT_BUFFEROVERFLOW"),
                                            _tpsRM.GetString("VIEWRDA_TXT_BUFFEROVERFLOWTITLE"),
                                            MessageBoxIcon.Exclamation, MessageBoxButtons.OK);
                                        getOverflowErrorOnce = true;
                                    }
                                    _listView.Items[i].SubItems[1].Text = "N/A";
                                    ExceptionHelp.TraceHandledSystemExceptions(this, "GetVisibleValues", e);
                                }
                            }
                            else
                            {
                                // Non-value types get N/A, so they are not read again on later
                                // passes.
                                _listView.Items[i].SubItems[1].Text = "N/A";
                            }
                        }
                    }
                }
            }
            catch (GeneralException gex)
            {
                ExceptionHelp.ReThrowException(this, "GetVisibleValues", gex);
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "GetVisibleValues", ex);
            }
        }

        /// <summary>
        /// Appends one row; selection and value reading happen in the callers.
        /// </summary>
        private void AddItem(RapidDataInfo info, string scope)
        {
            // add the listview item to be able to display it
            _listView.Items.Add(CreateListItem(info, scope));
        }

        /// <summary>
        /// Row layout is name, value, scope text and declaration kind, with the RapidDataInfo in
        /// Tag. The handlers cast Tag back, so every row carries one. The value starts empty for
        /// non-arrays so that GetVisibleValues fills it later.
        /// </summary>
        private ListViewItem CreateListItem(RapidDataInfo rdi, string scopeDefined)
        {
            ListViewItem resultItem = null;
            try
            {
                resultItem = new ListViewItem(rdi.Name);
                if (rdi.IsArray == false)
                {
                    if (_procAdaptBase != null)
                    {
                        resultItem.SubItems.Add(string.Empty); // value to be retrieved
                    }
                    else
                    {
                        resultItem.SubItems.Add(string.Empty);
                    }
                }
                else
                {
                    resultItem.SubItems.Add(_frStrArray);
                }
                resultItem.SubItems.Add(scopeDefined);

                string declScope;

                // overrides for "task", since decl is not per task
                if (rdi.IsTaskLocal)
                {
                    declScope = _frStrTask;
                }
                else
                {
                    if (rdi.IsLocal)
                        declScope = _frStrLocal;
                    else if (rdi.IsStacked)
                        declScope = _frStrStack;
                    else 
                        declScope = _frStrGlobal;
                }
                resultItem.SubItems.Add(declScope);
                // Tag holds the instance that the selection and click handlers cast back.
                resultItem.Tag = rdi;
            }
            catch (GeneralException gex)
            {
                ExceptionHelp.ReThrowException(this, "CreateListItem", gex);
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "CreateListItem", ex);
            }
            return resultItem;
        }

        /// <summary>
        /// Chooses the message from the _internalState field, not from its argument; in Normal
        /// nothing is shown. Only the auto-mode box gets an owner; the others pass null.
        /// </summary>
        private void showReadOnlyMessageBox(InternalState state)
        {
            try
            {
                if (_internalState == InternalState.ReadOnlyAuto)
                {
                    GTPUMessageBox.Show(this.Parent,
                        null,
                        _tpsRM.GetString("COMMON_TXT_INAUTO"),
                        _tpsRM.GetString("COMMON_TXT_INAUTOTITLE"),
                        MessageBoxIcon.Exclamation, MessageBoxButtons.OK);
                }
                else if (_internalState == InternalState.ReadOnlySystemFailure)
                {
                    GTPUMessageBox.Show(null,
                        null,
                        _tpsRM.GetString("COMMON_TXT_INSYSTEMFAILURE"),
                        _tpsRM.GetString("COMMON_TXT_INSYSTEMFAILURETITLE"),
                        MessageBoxIcon.Exclamation, MessageBoxButtons.OK);
                }
                else if (_internalState == InternalState.ManualFullSpeed)
                {
                    GTPUMessageBox.Show(null,
                        null,
                        _tpsRM.GetString("COMMON_TXT_INMANAULFULLSPEED"),
                        _tpsRM.GetString("COMMON_TXT_INMANAULFULLSPEEDTITLE"),
                        MessageBoxIcon.Exclamation, MessageBoxButtons.OK);
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "showReadOnlyMessageBox", ex);
            }
        }

        #endregion

        #region TpsCtrlRapidDataInstances Public Methods
        /// <summary>
        /// Returns true if the type of this instance is defined in the current Rsd.
        /// </summary>
        /// <param name="scopeInfo">the scope to search for the type in</param>
        /// <returns>true if the type of this instance is defined in the current Rsd</returns>
        public bool TypeExistsInScope(ScopeInfo scopeInfo)
        {
            // Wrapper that discards the resolved URL. Like the two-argument form, it replaces
            // _symbolInfo on success.
            bool result = false;      // we don't know
            string urlToDataType = string.Empty;
            try
            {
                result = TypeExistsInScope(scopeInfo, out urlToDataType);
            }
            catch (GeneralException gex)
            {
                ExceptionHelp.ReThrowException(this, "TypeExistsInScope", gex);
            }
            catch (Exception exc)
            {
                ExceptionHelp.GenerateException(this, "TypeExistsInScope", exc);
            }
            return result;
        }

        /// <summary>
        /// Sets _symbolInfo
        /// </summary>
        /// <param name="scopeInfo">the scope to which _symbolInfo.SymbolUrl should translate into</param>
        /// <returns>true if the scope was found</returns>
        public bool TypeExistsInScope(ScopeInfo scopeInfo, out string urlToDataType)
        {
            urlToDataType = string.Empty;
            int ind = -1;

            // following code assumes that the only one direct kind of reference in RAPID is
            // of the form "module\symbol" where module may be a nested sequence of names
            try
            {
                // The search covers imported, global and local symbols, recursively, used or not.
                // _symbolInfo must already be set, because its Name is the search key.
                SearchPropertiesLimited sp;
                SearchPropertiesLimited.ResetSearchProperties(out sp);
                sp.Recursive = true;
                sp.OnlyUsed = false;
                sp.Method = SymbolSearchMethod.BaseOnly;
                sp.Types = SymbolType.ImportedInCurrentModule | SymbolType.Global | SymbolType.Local;

                // the taskurl or rapid url
                string url = scopeInfo.TaskUrl;
                // A TaskUrl containing "RAPID" is cut to begin there and searched by base name
                // first; for example, ctrl/RAPID/TASK1 becomes RAPID/TASK1. A URL without it gets
                // "/RAPID" appended and is searched with aliases from the start.
                int rap = url.IndexOf("RAPID");

                if (rap != -1)
                {
                    url = url.Substring(rap);
                }
                else
                {
                    url = url + "/RAPID";
                    sp.Method = SymbolSearchMethod.BaseAndAlias;
                }

                RobSymbolDynamic[] rsds = _scopeBrowser.Rapid.SearchSymbolsAndGetProperties(
                    sp, string.Empty, _symbolInfo.Name, url);

                ind = IndexOfName(_symbolInfo.Name, rsds);
                if (ind != -1)
                {
                    // On a hit _symbolInfo is rebuilt from the found name, URL and type, so later
                    // loads search with the resolved symbol.
                    _symbolInfo = new SymbolInfo(rsds[ind].Name, rsds[ind].Url, rsds[ind].Type);
                }
                // second chance
                if (ind == -1)
                {
                    // double-check with BaseAndAlias, so that complete list contained
                    sp.Method = SymbolSearchMethod.BaseAndAlias;

                    // Second pass with aliases included, so a type reachable only through an alias
                    // can still be found.
                    rsds = _scopeBrowser.Rapid.SearchSymbolsAndGetProperties(
                        sp, string.Empty, _symbolInfo.Name, url);
                    ind = IndexOfName(_symbolInfo.Name, rsds);

                    if (ind != -1)
                    {
                        _symbolInfo = new SymbolInfo(rsds[ind].Name, rsds[ind].Url, rsds[ind].Type);
                    }

                }

                // urlToDataType stays empty unless a match was found, which agrees with the
                // returned flag.
                if (ind != -1)
                {
                    urlToDataType = _symbolInfo.SymbolUrl;
                }
            }
            catch (GeneralException gex)
            {
                ExceptionHelp.ReThrowException(this, "TypeExistsInScope", gex);
            }
            catch (Exception exc)
            {
                ExceptionHelp.GenerateException(this, "TypeExistsInScope", exc);
            }
            return (ind != -1);
        }

        /// <summary>
        /// Method called to update the SelectedItems value
        /// </summary>
        /// <param name="newInstanceValue">the new instance value after being modified</param>
        public void UpdateSelectedInstance(string newInstanceValue)
        {
            try
            {
                // When a process adaption handles the type, the passed value is not used: the row
                // text comes from the adaption's formatting of the selected instance. Otherwise
                // the given string is shown. A selected row is required either way.
                if (_procAdapHlp != null)
                {
                    if (_procAdapHlp.ContainsType(_dataType))
                    {
                        _listView.SelectedItem.SubItems[1].Text = _procAdaptBase.FilterValueString((RapidDataInfo)_listView.SelectedItem.Tag);
                    }
                    else
                    {
                        _listView.SelectedItem.SubItems[1].Text = newInstanceValue;
                    }
                }
                else
                {
                    _listView.SelectedItem.SubItems[1].Text = newInstanceValue;
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "UpdateSelectedInstance", ex);
            }
        }

        /// <summary>
        /// Overloaded method for the ShowMe(..) kind of method used when we
        /// are displaying the control embedded in viewRapidData TPU. The
        /// dataType, scope and procedure information are provided in this
        /// method.
        /// </summary>
        /// <param name="dataType">the data type to display</param>
        /// <param name="scope">the scope holding the rapid data instances</param>
        /// <param name="parent">the parent of this instance control</param>
        public void ShowMe(string dataType, ScopeInfo scope, System.Windows.Forms.Control parent)
        {
            try
            {
                // Type and scope are set through the fields, not the DataType setter, so no full
                // reload happens. ShowInstances(false) keeps the current selection, and the
                // controls are laid out afterwards.
                _dataType = dataType;
                _curScope = scope;

                ShowInstances(false);
                _positionControls();
            }
            catch (GeneralException gex)
            {
                ExceptionHelp.ReThrowException(this, "ShowMe", gex);
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "ShowMe", ex);
            }
        }

        /// <summary>
        /// Overloaded method for the ShowMe(..) kind of method used when we
        /// are displaying the control embedded in viewRapidData TPU. The
        /// dataType, scope and procedure information are provided in this
        /// method as well as a string which indicates which item in the
        /// listview that shall be selected.
        /// </summary>
        /// <param name="selectedItem">the initial selected item in the listview</param>
        /// <param name="dataType">the data type to display</param>
        /// <param name="scope">the scope holding the rapid data instances</param>
        /// <param name="parent">the parent of this instance control</param>
        public void ShowMe(string selectedItem, string dataType, ScopeInfo scope, System.Windows.Forms.Control parent)
        {
            try
            {
                // Full reload, then the first row whose name equals selectedItem is selected.
                // Matching is by display name, so when one name occurs in several modules the
                // first sorted row wins.
                _dataType = dataType;
                _curScope = scope;

                // add the correct items
                _loadRapidDataInstances();

                // search for the selected item in the items
                foreach( ListViewItem item in _listView.Items)
                {
                    if ( item.Text == selectedItem)
                    {
                        // ensure visibility
                        _listView.EnsureVisible( item.Index );
                        // select the item
                        _listView.SelectedIndex = item.Index;

                        // enable the edit menu
                        _cmdBar.Menu.MenuItems[EDITMENUPOSITION].Enabled = true;
                        // The edit menu is enabled without an activation click, so edit commands
                        // work on the preselected row straight away.
                        _cmdBar.Invalidate();

                        // remember for the edit value button, to show
                        // datainstance page on that instance
                        _lastClickedItem = item.Text;
                        break;
                    }
                }
                // Layout happens after loading on this path, unlike the SymbolInfo overloads,
                // which lay out first.
                _positionControls();
            }
            catch (GeneralException gex)
            {
                ExceptionHelp.ReThrowException(this, "ShowMe", gex);
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "ShowMe", ex);
            }
        }

        public void ShowMe(SymbolInfo symbolInfo, ScopeInfo scope, System.Windows.Forms.Control parent)
        {
            try
            {
                // Same as the four-argument form with filterFirst false: load at once.
                ShowMe(symbolInfo, scope, parent, false);
            }
            catch (GeneralException gex)
            {
                ExceptionHelp.ReThrowException(this, "ShowMe", gex);
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "ShowMe", ex);
            }
        }

        public void ShowMe(SymbolInfo symbolInfo, ScopeInfo scope, System.Windows.Forms.Control parent, bool filterFirst)
        {
            try
            {
                // The symbol's name doubles as the type name, so the robtarget, jointtarget and
                // dnum checks also work on this path.
                _symbolInfo = symbolInfo;
                _dataType = symbolInfo.Name;
                _curScope = scope;
                _positionControls();

                // Filter text is cleared and the filter toggle released, so the hidden panel and
                // its button agree before loading.
                _filterPnl.FilterString = string.Empty;
                _cmdBar.Menu.MenuItems[0].Pressed = false;
                _filterPnl.SendToBack();
                _filterPnl.Hide();

                // With filterFirst the list stays empty until the user applies a filter, which
                // then loads through _filterPnl_FilterButtonClick.
                if (filterFirst)
                {
                    _listView.Items.Clear();
                    _listView.Invalidate();
                }
                else
                {
                    // add the correct items
                    _loadRapidDataInstances();
                }
            }
            catch (GeneralException gex)
            {
                ExceptionHelp.ReThrowException(this, "ShowMe", gex);
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "ShowMe", ex);
            }
        }

        /// <summary>
        /// Called from main UI when the tpu is activated and has
        /// mainUserMode user level. Makes view no modifying actions.
        /// </summary>
        public void DisplayNoGrantMessage()
        {
            try
            {
                // Shows the same access-denied box that ungranted commands show.
                uas_click(this, System.EventArgs.Empty);
            }
            catch (GeneralException gex)
            {
                ExceptionHelp.ReThrowException(this, "DisplayNoGrantMessage", gex);
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "DisplayNoGrantMessage", ex);
            }
        }

        /// <summary>
        /// Helper method used for getting the number of instances
        /// of a special RAPID type
        /// </summary>
        /// <param name="dataTypeUrl">the url to the type</param>
        /// <param name="scopeUrl">the url to the scope</param>
        /// <returns>the number of instances or 0</returns>
        public int GetNumberOfInstances(string dataTypeUrl, string scopeUrl)
        {
            int items = 0;
            try
            {
                // Searches variables, persistents and constants of any visibility, builtin and
                // installed included, and asks only for a count (Output Nothing).
                SearchPropertiesLimited sp = new SearchPropertiesLimited();
                sp.Method = SymbolSearchMethod.BaseAndAlias;
                sp.Line = 0;
                sp.Column = 0;
                sp.StackFrame = 0;
                sp.Recursive = true;
                sp.OnlyUsed = false;
                sp.AliasEqualToBase = false;
                sp.EqualInReferenceContext = true;
                sp.ReadOnly = true;
                sp.ReadWrite = true;
                sp.LoopVariable = false;
                sp.Builtin = true;
                sp.Installed = true;
                sp.LocalVisibility = true;
                sp.GlobalVisibility = true;
                sp.Output = SymbolSearchOutput.Nothing;
                sp.Types = SymbolType.Variable | SymbolType.Persistent | SymbolType.Constant;

                string url = scopeUrl;
                // When the scope URL contains the controller URL it is cut to start at "RAPID";
                // the cut form only decides the block type below.
                if (url.IndexOf(DclBase.ControllerUrl) != -1)
                {
                    int ind = url.IndexOf("RAPID");
                    if (ind != -1)
                    {
                        url = scopeUrl.Substring(ind);
                    }
                }

                // Path parts decide the search blocks. Example: "RAPID" (1 part) gives outside
                // only, "RAPID/TASK1/Mod1" (3) gives outside and in-block, and
                // "RAPID/TASK1/Mod1/main" (4) adds trap blocks.
                string[] components = url.Split('/');
                SymbolSearchBlockType blockType = SymbolSearchBlockType.BlockOutside | SymbolSearchBlockType.BlockInBlock;

                if (components.Length < 2)
                {
                    blockType = SymbolSearchBlockType.BlockOutside;
                }
                else if (components.Length > 3)
                {
                    blockType = blockType | SymbolSearchBlockType.BlockTrap;
                }

                // A fresh Rapid object is used for each call and disposed by the using block.
                using (Rapid rapid = new Rapid())
                {
                    items = rapid.SearchSymbolsNOfItems(sp,
                        dataTypeUrl, scopeUrl, string.Empty, blockType);
                }
            }
            catch (GeneralException gex)
            {
                ExceptionHelp.ReThrowException(this, "GetNumberOfInstances", gex);
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "GetNumberOfInstances", ex);
            }
            return items;
        }

        /// <summary>
        /// Helper method for viewrapiddata and viewruntimedata to
        /// bring the filter panel to front and hide listview etc
        /// </summary>
        public void BringFilterPanelToFront()
        {
            try
            {
                // Clears the rows so only the filter panel is in focus until a filter is applied.
                this.BringToFront();
                _listView.Items.Clear();
                _listView.Invalidate();

                _filterPnl.FilterString = string.Empty;

                // this assures that the "show filter panel" (default)
                // will be hidden when the tpu exits
                _cmdBar.Menu.MenuItems[0].Pressed = true;
                // Show and BringToFront together put the panel above the list, since it sits in
                // the parent's control collection.
                _filterPnl.Show();
                _filterPnl.BringToFront();
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "BringFilterPanelToFront", e);
            }
        }

        /// <summary>
        /// This method can be called by outside u/i to update contents
        /// of the control
        /// </summary>
        public void RefreshDataInstances()
        {
            try
            {
                // The filter text is cleared before a full reload, which also drops the selection.
                _filterPnl.FilterString = string.Empty;
                _loadRapidDataInstances();
            }
            catch (GeneralException gex)
            {
                ExceptionHelp.ReThrowException(this, "RefreshDataInstances", gex);
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "RefreshDataInstances", ex);
            }
        }
        #endregion

        #region TafMenuItem events

        private void _onModPos_Click(object sender, System.EventArgs e)
        {
            try
            {
                // Unlike the other edit handlers this one does not check State. It is wired only
                // when the MODPOS grant exists; without the grant the item goes to uas_click.
                _selectedRdInstance = (RapidDataInfo)_listView.SelectedItem.Tag;

                if (ModifyPositionClick != null)
                {
                    ModifyPositionClick(this, new EventArgs());
                }
            }
            catch (System.Exception exc)
            {
                ExceptionHelp.HandleException(this, "_onModPos_Click", exc);
            }
        }

        private void _onFilterButtonClick(object sender, EventArgs e)
        {
        }

        private void _onDefineClick(object sender, EventArgs e)
        {
            try
            {
                // Outside Normal mode the user gets the read-only box and no event is raised.
                // Otherwise the selected row's instance is published through _selectedRdInstance
                // before DefineClick fires.
                if (_internalState != InternalState.Normal)
                {
                    showReadOnlyMessageBox(_internalState);
                }
                else
                {
                    _selectedRdInstance = (RapidDataInfo)_listView.SelectedItem.Tag;

                    if (DefineClick != null)
                    {
                        DefineClick(this, new EventArgs());
                    }
                }
            }
            catch (System.Exception exc)
            {
                ExceptionHelp.HandleException(this, "_onDefineClick", exc);
            }
        }

        private void _onDublicateClick(object sender, EventArgs e)
        {
            try
            {
                // Same guard and order as define: refuse outside Normal, else record the selected
                // row and raise DublicateClick.
                if (_internalState != InternalState.Normal)
                {
                    showReadOnlyMessageBox(_internalState);
                }
                else
                {
                    _selectedRdInstance = (RapidDataInfo)_listView.SelectedItem.Tag;

                    if (DublicateClick != null)
                    {
                        DublicateClick(this, new EventArgs());
                    }
                }
            }
            catch (System.Exception exc)
            {
                ExceptionHelp.HandleException(this, "_onDublicateClick", exc);
            }
        }

        private void _onChangeClick(object sender, EventArgs e)
        {
            try
            {
                // Same guard and order: refuse outside Normal, else record the selected row and
                // raise ChangeClick.
                if (_internalState != InternalState.Normal)
                {
                    showReadOnlyMessageBox(_internalState);
                }
                else
                {
                    _selectedRdInstance = (RapidDataInfo)_listView.SelectedItem.Tag;

                    if (ChangeClick != null)
                    {
                        ChangeClick(this, new EventArgs());
                    }
                }
            }
            catch (System.Exception exc)
            {
                ExceptionHelp.HandleException(this, "_onChangeClick", exc);
            }
        }

        private void _onDeleteClick(object sender, EventArgs e)
        {
            try
            {
                // Same guard and order: refuse outside Normal, else record the selected row and
                // raise DeleteClick; the host does the deletion.
                if (_internalState != InternalState.Normal)
                {
                    showReadOnlyMessageBox(_internalState);
                }
                else
                {
                    _selectedRdInstance = (RapidDataInfo)_listView.SelectedItem.Tag;

                    if (DeleteClick != null)
                    {
                        DeleteClick(this, new EventArgs());
                    }
                }
            }
            catch (System.Exception exc)
            {
                ExceptionHelp.HandleException(this, "_onDeleteClick", exc);
            }
        }

        private void _onEditValueClick(object sender, EventArgs ce)
        {
            try
            {
                // Only ManualFullSpeed blocks value editing; auto and system-failure modes still
                // pass.
                if (_internalState == InternalState.ManualFullSpeed)
                {// it is only allowed as operator to change values in var program
                    showReadOnlyMessageBox(InternalState.ManualFullSpeed);
                }
                else // we are allowed to change values
                {
                    ListViewItem lItem = _listView.SelectedItem;

                    // The row must be the one activated last. Example: activating p10 sets
                    // _lastClickedItem to p10; edit value on p10 then publishes it through the
                    // setter and its event, while a fresh list with no activation does nothing.
                    if (_lastClickedItem != string.Empty &&
                        lItem.Text == _lastClickedItem)
                    {
                        SelectedRapidDataIntance = (RapidDataInfo)lItem.Tag;
                    }
                }
            }
            catch (System.Exception exc)
            {
                ExceptionHelp.HandleException(this, "_onEditValueClick", exc);
            }
        }

        private void _onViewDataTypesClick(object sender, EventArgs ce)
        {
            try
            {
                // The filter panel was added to the parent by _positionControls and is taken out
                // before leaving, so it does not stay on the next view.
                if (this.Parent.Controls.Contains(_filterPnl))
                {
                    this.Parent.Controls.Remove(_filterPnl);
                }

                if (OkClick != null)
                {
                    OkClick(this, new EventArgs());
                }
            }
            catch (System.Exception exc)
            {
                ExceptionHelp.HandleException(this, "_onViewDataTypesClick", exc);
            }
            finally
            {
                // The edit menu is disabled even if a handler failed, so it stays off until a row
                // is activated again.
                _cmdBar.Menu.MenuItems[EDITMENUPOSITION].Enabled = false;
            }
        }

        private void _filterPnl_FilterButtonClick(object sender, EventArgs e)
        {
            try
            {
                // FilterText raises its own event first; the reload then picks up the panel's
                // expression through CreateRegExp.
                FilterText = _filterPnl.FilterString;
                // update the listview
                _loadRapidDataInstances();
            }
            catch (System.Exception exc)
            {
                ExceptionHelp.HandleException(this, "_filterPnl_FilterButtonClick", exc);
            }
        }

        private void _onFilterClick(object sender, EventArgs e)
        {
            try
            {
                // The toggle's Pressed state, already flipped by the click, decides whether the
                // panel is shown or hidden.
                if (((MenuItem)sender).Pressed)
                {
                    _filterPnl.Show();
                    _filterPnl.BringToFront();
                }
                else
                {
                    _filterPnl.SendToBack();
                    _filterPnl.Hide();
                }
            }
            catch (System.Exception exc)
            {
                ExceptionHelp.HandleException(this, "_onFilterClick", exc);
            }
        }

        private void uas_click(object sender, EventArgs ce)
        {
            try
            {
                // The owner is Parent.Parent, so the control must sit two levels deep whenever an
                // ungranted command is used.
                GTPUMessageBox.Show(this.Parent.Parent,
                    null,
                    _tpsRM.GetString("VIEWUAS_TXT_ACCDENIEDMSG"),
                    _tpsRM.GetString("VIEWUAS_TXT_ACCDENIED"),
                    System.Windows.Forms.MessageBoxIcon.Asterisk,
                    System.Windows.Forms.MessageBoxButtons.OK);
            }
            catch (System.Exception exc)
            {
                ExceptionHelp.HandleException(this, "uas_click", exc);
            }
        }

        private void _onAddClick(object sender, EventArgs ce)
        {
            try
            {
                // Adding is refused outside Normal mode; no row is needed, so nothing is recorded
                // before AddClick.
                if (_internalState != InternalState.Normal)
                {
                    showReadOnlyMessageBox(_internalState);
                    return;
                }
                
                if (AddClick != null)
                {
                    AddClick(this, new EventArgs());
                }
            }
            catch (System.Exception exc)
            {
                ExceptionHelp.HandleException(this, "_onAddClick", exc);
            }
        }

        private void _onRefreshClick(object sender, EventArgs ce)
        {
            try
            {
                // Keeps the selection, since updateAll is false.
                ShowInstances(false);
            }
            catch (System.Exception exc)
            {
                ExceptionHelp.HandleException(this, "_onRefreshClick", exc);
            }
        }

        private void _onListViewItemClick(object sender, EventArgs e)
        {
            try
            {
                // Two-step activation. The first activation of a row enables the edit menu and
                // remembers its text; activating the same row again publishes its instance through
                // SelectedRapidDataIntance. Example: p10 then p20 only moves the memory to p20,
                // while p20 again raises the event.
                ListViewItem lItem = ((ListView)sender).SelectedItem;

                if (_lastClickedItem != string.Empty &&
                    lItem.Text == _lastClickedItem)
                {
                    _lastClickedItem = lItem.Text;

                    SelectedRapidDataIntance = (RapidDataInfo)lItem.Tag;
                }
                else
                {
                    // enable the edit menu
                    _cmdBar.Menu.MenuItems[EDITMENUPOSITION].Enabled = true;
                    _cmdBar.Invalidate();

                    _lastClickedItem = lItem.Text;

                }
            }
            catch (System.Exception exc)
            {
                ExceptionHelp.HandleException(this, "_onListViewItemClick", exc);
            }
        }

        private void _onContextMenuPopup(object sender, EventArgs e)
        {
            try 
            {
                // iterate menu for customization
                RapidDataInfo rdi = (RapidDataInfo)_listView.SelectedItem.Tag;

                // Under a scope ending with "/RAPID" every edit command is turned off, including
                // modify position when present.
                if (_curScope.Url.EndsWith("/RAPID"))
                {
                    _miDelete.Enabled = false;
                    _miChangeDecl.Enabled = false;
                    _miChangeVal.Enabled = false;
                    _miCopy.Enabled = false;
                    _miDefine.Enabled = false;

                    if (_editMenu.MenuItems.Contains(_miModPos))
                        _miModPos.Enabled = false;
                }
                else
                {
                    // Fetch the properties for this instance's module
                    ModuleInfo modInfo = new ModuleInfo(_scopeBrowser.Rapid.GetRobSymbolDynamic(rdi.ModuleUrl));

                    // Each command is offered only when the instance's module is not read-only,
                    // view-only, encoded or no-view; the module properties are read freshly on
                    // every popup.
                    _miDelete.Enabled = (modInfo.IsReadOnly == false &&
                                         modInfo.IsViewOnly == false &&
                                         modInfo.IsEncoded == false &&
                                         modInfo.IsNoView == false);

                    _miChangeDecl.Enabled = (modInfo.IsReadOnly == false &&
                                             modInfo.IsViewOnly == false &&
                                             modInfo.IsEncoded == false &&
                                             modInfo.IsNoView == false);

                    _miChangeVal.Enabled = (modInfo.IsReadOnly == false &&
                                            modInfo.IsViewOnly == false &&
                                            modInfo.IsEncoded == false &&
                                            modInfo.IsNoView == false);

                    _miCopy.Enabled = (modInfo.IsReadOnly == false &&
                                       modInfo.IsViewOnly == false &&
                                       modInfo.IsEncoded == false &&
                                       modInfo.IsNoView == false);

                    // Define is offered only for single (non-array) tooldata or wobjdata instances
                    // in an editable module.
                    _miDefine.Enabled = ((rdi.DataType == "tooldata" ||
                                          rdi.DataType == "wobjdata") &&
                                         rdi.IsArray == false &&
                                         modInfo.IsReadOnly == false &&
                                         modInfo.IsViewOnly == false &&
                                         modInfo.IsEncoded == false &&
                                         modInfo.IsNoView == false);

                    // Modify position is only touched when ShowInstances put it in the menu, and
                    // then only enabled for single robtarget or jointtarget instances.
                    if (_editMenu.MenuItems.Contains(_miModPos))
                    {
                        _miModPos.Enabled = ((rdi.DataType == "robtarget" ||
                                              rdi.DataType == "jointtarget") &&
                                             rdi.IsArray == false &&
                                             modInfo.IsReadOnly == false &&
                                             modInfo.IsViewOnly == false &&
                                             modInfo.IsEncoded == false &&
                                             modInfo.IsNoView == false);
                    }
                }
            }
            catch (System.Exception exc)
            {
                ExceptionHelp.HandleException(this, "_onContextMenuPopup", exc);
            }
        }

        private void _onListViewScopeChange(object sender, EventArgs e)
        {
            try
            {
                // Scrolling reveals new rows; only those with an empty value column are read.
                GetVisibleValues();
            }
            catch (System.Exception exc)
            {
                ExceptionHelp.HandleException(this, "_onListViewScopeChange", exc);
            }
        }
        #endregion

        #region TafMenuItem helper functions

        private void _getFrequentStrings()
        {
            try
            {
                // Texts used for row cells and the scope column header; loaded once, since every
                // row reuses them.
                _frStrALL = _tpsRM.GetString("VIEWRDA_TXT_DECINALL");
                _frStrArray = _tpsRM.GetString("VIEWRDA_TXT_ARRAY");
                _frStrGlobal = _tpsRM.GetString("VIEWRDA_TXT_GLOBAL");
                _frStrLocal = _tpsRM.GetString("VIEWRDA_TXT_LOCAL");
                _frStrModule = _tpsRM.GetString("VIEWRDA_TXT_DECINMODH");
                _frStrTask = _tpsRM.GetString("VIEWRDA_TXT_DECINTASK");
                _frStrStack = _tpsRM.GetString("VIEWRDA_TXT_STACK");
            }
            catch (DRAVEVIO.Robotics.GeneralException gex)
            {
                ExceptionHelp.ReThrowException(this, "_getFrequentStrings", gex);
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "_getFrequentStrings", ex);
            }
        }

        private void _positionControls()
        {
            try
            {
                // place buttons at the bottom of control
                _cmdBar.Size = new Size(this.Width, 43);
                // The 43-pixel command bar sits 2 pixels above the bottom edge, and the list fills
                // the space above it.
                _cmdBar.Location = new Point(0, this.Height - _cmdBar.Height - 2);

                // The panel is placed at the parent's bottom right just above the bar height and
                // added to the parent, so Parent must be set before this runs.
                _filterPnl.Location = new Point(this.Width - _filterPnl.Width - 1, this.Parent.Height - _filterPnl.Height - 43);
                this.Parent.Controls.Add(_filterPnl);

                // set width of all commandbar menu items
                int buttonWidth = _cmdBar.Width / _cmdBar.Menu.MenuItems.Count;
                // Each command-bar button gets an equal share. Example: 640 pixels over 5 buttons
                // gives 128 each.
                foreach (MenuItem menu in _cmdBar.Menu.MenuItems)
                {
                    menu.Width = buttonWidth;
                }

                _listView.Size = new Size(this.Width, this.Height - _cmdBar.Height - 2);
                _listView.Location = new Point(0, 0);

                // update column header widths
                int colwidth = (_listView.Width - 100) / 3;
                // Every column gets the same width, 100 pixels less than the list width divided by
                // three. Example: width 640 gives 180.
                foreach (ColumnHeader ch in _listView.Columns)
                {
                    ch.Width = colwidth;
                }

                // For dnum, 20 pixels move from the scope column to the value column. Example: 180
                // becomes 200 and 160.
                if (_dataType == "dnum" && _listView.Columns.Count > 2)
                {
                    _listView.Columns[1].Width = colwidth + 20;
                    _listView.Columns[2].Width = colwidth - 20;
                }
            }
            catch (Exception exc)
            {
                ExceptionHelp.GenerateException(this, "_positionControls", exc);
            }
        }

        private void _createCmdbarAndlistview()
        {
            try
            {
                // Buttons are appended below in the fixed order that EDITMENUPOSITION and the
                // index-1 add button depend on.
                _cmdBar = new CommandBar();
                _cmdBar.Menu = new MainMenu();

                // create the listview
                this._listView = new DRAVEVIO.Robotics.Tps.Windows.Forms.ListView();

                _miModPos = new MenuItem();
                _miModPos.Text = _tpsRM.GetString("VIEWRCO_TXT_CMDMODPOS");

                // The modify-position handler is chosen once, from the grant; ShowInstances only
                // decides whether the item is in the menu.
                if (_grantMODPOS == null)
                {
                    _miModPos.Click += new EventHandler(uas_click);
                }
                else
                {
                    _miModPos.Click += new EventHandler(_onModPos_Click);
                }

                MenuItem filterMenuItem = new MenuItem();
                filterMenuItem.Image = _tpsRM.GetImage("Filter32.png");
                filterMenuItem.ImageSelected = _tpsRM.GetImage("Filter32.png");
                filterMenuItem.Enabled = true;
                filterMenuItem.Toggle = true;
                // The filter toggle is added first, so it is always command-bar item 0.
                filterMenuItem.Click += new EventHandler(_onFilterClick);
                // Add the menu item to the command bar
                _cmdBar.Menu.MenuItems.Add(filterMenuItem);

                // This is the add button; its click handler depends on the grant branch below.
                MenuItem updateMenuItem = new MenuItem(string.Empty);
                updateMenuItem.Text = _tpsRM.GetString("VIEWRDA_TXT_CMDADD");
                updateMenuItem.Enabled = true;

                MenuItem refreshMenuItem = new MenuItem(string.Empty);
                refreshMenuItem.Text = _tpsRM.GetString("COMMON_TXT_REFRESH");
                refreshMenuItem.Enabled = true;
                refreshMenuItem.Click += new EventHandler(_onRefreshClick);

                // the edit menu
                _editMenu = new MenuItem(string.Empty);
                _editMenu.Text = _tpsRM.GetString("VIEWRDA_TXT_DATATITLE");
                // The edit menu starts disabled until a row is activated or preselected.
                _editMenu.Enabled = false;

                // Set the view data types menu item
                MenuItem viewDataTypesMenuItem = new MenuItem(string.Empty);
                viewDataTypesMenuItem.Text = _tpsRM.GetString("VIEWRDA_TXT_CMDVIEWDATATYP");
                viewDataTypesMenuItem.Click += new EventHandler(_onViewDataTypesClick);

                _miDelete = new MenuItem();
                _miDelete.Text = _tpsRM.GetString("VIEWRDA_TXT_CMDDEL");
                _miDelete.Enabled = true;

                _miChangeDecl = new MenuItem();
                _miChangeDecl.Text = _tpsRM.GetString("VIEWRDA_TXT_CMDCHANGEDECL");
                _miChangeDecl.Enabled = true;

                _miChangeVal = new MenuItem();
                _miChangeVal.Text = _tpsRM.GetString("VIEWRDA_TXT_CMDCHANGE");
                _miChangeVal.Enabled = true;

                _miCopy = new MenuItem();
                _miCopy.Enabled = true;
                _miCopy.Text = _tpsRM.GetString("VIEWRDA_TXT_CMDDUP");

                MenuItem editSeparator = new MenuItem("-");

                _miDefine = new MenuItem();
                _miDefine.Text = _tpsRM.GetString("VIEWRDA_TXT_CMDDEF");
                _miDefine.Enabled = true;
                
                // hook up handler
                _editMenu.PopUp += new EventHandler(_onContextMenuPopup);

                // Three layouts. Without the edit grant at Basic level, every command shows but
                // opens the access-denied box. Without the grant at other levels, add is blank and
                // editing is limited to change value when MOD is granted. With the grant, all
                // commands get their real handlers.
                if (_grantRAPIDEDIT == null)
                {
                    if (_uasViewLevel.Equals(UASViewLevelTypes.Basic.ToString()))
                    {
                        updateMenuItem.Click += new EventHandler(uas_click);
                        _cmdBar.Menu.MenuItems.Add(updateMenuItem);
                        _cmdBar.Menu.MenuItems.Add(_editMenu);
                        _cmdBar.Menu.MenuItems.Add(refreshMenuItem);
                        _cmdBar.Menu.MenuItems.Add(viewDataTypesMenuItem);

                        _editMenu.MenuItems.Add(_miDelete);
                        _editMenu.MenuItems.Add(_miChangeDecl);
                        if (_grantMOD == null)
                        {
                            if (_uasViewLevel.Equals(UASViewLevelTypes.Basic.ToString()))
                            {
                                _editMenu.MenuItems.Add(_miChangeVal);
                                // Removing before adding keeps one subscription even if this runs
                                // more than once, since delegates to the same method and target
                                // compare equal.
                                _miChangeVal.Click -= new EventHandler(uas_click);
                                _miChangeVal.Click += new EventHandler(uas_click);
                            }
                        }
                        else
                        {
                            _editMenu.MenuItems.Add(_miChangeVal);
                            _miChangeVal.Click += new EventHandler(_onEditValueClick);
                        }
                        _editMenu.MenuItems.Add(_miCopy);
                        _editMenu.MenuItems.Add(editSeparator);
                        _editMenu.MenuItems.Add(_miDefine);
                        _miDelete.Click -= new EventHandler(uas_click);
                        _miDelete.Click += new EventHandler(uas_click);
                        _miChangeDecl.Click -= new EventHandler(uas_click);
                        _miChangeDecl.Click += new EventHandler(uas_click);
                        _miCopy.Click -= new EventHandler(uas_click);
                        _miCopy.Click += new EventHandler(uas_click);
                        _miDefine.Click -= new EventHandler(uas_click);
                        _miDefine.Click += new EventHandler(uas_click);
                        _listView.ItemActivate += new EventHandler(_onListViewItemClick);
                    }
                    else
                    {
                        // The add button stays as a blank placeholder, keeping the edit menu at
                        // index 2; if the edit menu ends up empty its text is blanked too.
                        updateMenuItem.Text = string.Empty;
                        _cmdBar.Menu.MenuItems.Add(updateMenuItem);
                        if (_grantMOD == null)
                        {
                            if (_uasViewLevel.Equals(UASViewLevelTypes.Basic.ToString()))
                            {
                                _editMenu.MenuItems.Add(_miChangeVal);
                                _miChangeVal.Click -= new EventHandler(uas_click);
                                _miChangeVal.Click += new EventHandler(uas_click);
                            }
                        }
                        else
                        {
                            _editMenu.MenuItems.Add(_miChangeVal);
                            _miChangeVal.Click += new EventHandler(_onEditValueClick);
                        }
                        if (_editMenu.MenuItems.Count == 0)
                        {
                            _editMenu.Text = "";
                        }
                        _cmdBar.Menu.MenuItems.Add(_editMenu);
                        _cmdBar.Menu.MenuItems.Add(refreshMenuItem);
                        _cmdBar.Menu.MenuItems.Add(viewDataTypesMenuItem);
                        _listView.ItemActivate += new EventHandler(_onListViewItemClick);
                    }
                }
                else
                {
                    // Edit grant held: change value still depends on MOD, and below Basic level it
                    // is left out when MOD is missing.
                    _editMenu.MenuItems.Add(_miDelete);
                    _editMenu.MenuItems.Add(_miChangeDecl);
                    if (_grantMOD == null)
                    {
                        if (_uasViewLevel.Equals(UASViewLevelTypes.Basic.ToString()))
                        {
                            _editMenu.MenuItems.Add(_miChangeVal);
                            _miChangeVal.Click += new EventHandler(uas_click);
                        }
                    }
                    else
                    {
                        _editMenu.MenuItems.Add(_miChangeVal);
                        _miChangeVal.Click += new EventHandler(_onEditValueClick);
                    }
                    _editMenu.MenuItems.Add(_miCopy);
                    _editMenu.MenuItems.Add(editSeparator);
                    _editMenu.MenuItems.Add(_miDefine);

                    _miDelete.Click += new EventHandler(_onDeleteClick);
                    _miChangeDecl.Click += new EventHandler(_onChangeClick);
                    _miCopy.Click += new EventHandler(_onDublicateClick);
                    _miDefine.Click += new EventHandler(_onDefineClick);
                    updateMenuItem.Click += new EventHandler(_onAddClick);

                    _cmdBar.Menu.MenuItems.Add(updateMenuItem);
                    _cmdBar.Menu.MenuItems.Add(_editMenu);
                    _cmdBar.Menu.MenuItems.Add(refreshMenuItem);
                    _cmdBar.Menu.MenuItems.Add(viewDataTypesMenuItem);
                    _listView.ItemActivate += new EventHandler(_onListViewItemClick);
                }

                // add the components to the control
                this.Controls.Add(_cmdBar);

                // configure the listview
                _listView.View = System.Windows.Forms.View.Details;
                _listView.ForeColor = System.Drawing.Color.Green;
                _listView.ItemHeigth = 32;
                this._listView.ShowNumberOfItems = true;
                this._listView.ShowSelection = true;
                // The list's width is not final yet, so these widths are provisional;
                // _positionControls recomputes them from the real size.
                int colwidth = (_listView.Width - 100) / 3;
                _listView.Columns.Add(_tpsRM.GetString("VIEWRDA_TXT_NAMEH"), colwidth, HorizontalAlignment.Left);
                _listView.Columns.Add(_tpsRM.GetString("VIEWRDA_TXT_VALUEH"), colwidth, HorizontalAlignment.Left);
                _listView.Columns.Add(_tpsRM.GetString("VIEWRDA_TXT_DECINMODH"), colwidth, HorizontalAlignment.Left);
                // The fourth column holds the declaration kind that CreateListItem writes.
                _listView.Columns.Add(string.Empty, 100, HorizontalAlignment.Left);

                // Scrolling triggers GetVisibleValues, so values are read only as rows come into
                // view.
                _listView.ScopeChange += new EventHandler(_onListViewScopeChange);

                this.Controls.Add(this._listView);

            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "_createCmdbarAndlistview", ex);
            }
        }

        private void _createFilterPanel()
        {
            try
            {
                // init filter panel
                _filterPnl = new TpsCtrlFilterPanel();
                // The panel starts hidden and behind, with no view tab; it is shown by the filter
                // toggle or BringFilterPanelToFront.
                _filterPnl.SendToBack();
                _filterPnl.Hide();
                _filterPnl.EnableViewTab = false;
                _filterPnl.FilterString = string.Empty;

                _filterPnl.FilterButtonClick += new EventHandler(_filterPnl_FilterButtonClick);
            }
            catch (GeneralException gex)
            {
                ExceptionHelp.ReThrowException(this, "_createFilterPanel", gex);
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "_createFilterPanel", ex);
            }
        }

        private void _drawBorder(PaintEventArgs pe)
        {
            try
            {
                // Four filled strips of _borderWidth pixels draw the frame inside the control's
                // bounds. Example: 640×400 with width 1 gives top (0,0,640,1), right
                // (639,0,1,400), bottom (0,399,640,1) and left (0,0,1,400).
                _brush.Color = _borderColor;

                // top line
                pe.Graphics.FillRectangle(
                    _brush,
                    0, 0,
                    this.Width, _borderWidth);
                // right line
                pe.Graphics.FillRectangle(
                    _brush,
                    Width - _borderWidth, 0,
                    _borderWidth, Height);
                // bottom line
                pe.Graphics.FillRectangle(
                    _brush,
                    0, Height - _borderWidth,
                    Width, _borderWidth);
                // left line
                pe.Graphics.FillRectangle(
                    _brush,
                    0, 0,
                    _borderWidth, Height);
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "_drawBorder", ex);
            }
        }
        #endregion

        #region ITacActivation members

        void ITacActivation.Activate()
        {
            try
            {
                // Activation reloads while keeping the selection, so values changed elsewhere
                // appear when the view returns.
                ShowInstances(false);
            }
            catch (GeneralException gex)
            {
                ExceptionHelp.ReThrowException(this, "ITacActivation.Activate", gex);
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "ITacActivation.Activate", ex);
            }
        }

        void ITacActivation.Deactivate()
        {
            // No need to do anything here.
        }

        #endregion

        #region TpsCtrlRapidDataInstances Overrides
        protected override void OnPaint(PaintEventArgs pe)
        {
            try
            {
                // The border is drawn before base painting.
                _drawBorder(pe);
                base.OnPaint(pe);
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "OnPaint", ex);
            }
        }


        protected override void Dispose(bool disposing)
        {
            try
            {
                // The IsDisposed check keeps a second Dispose call from releasing the same
                // resources again.
                if (this.IsDisposed == false)
                {
                    if (disposing == true)
                    {
                        _scopeBrowser.Dispose();

                        _brush.Dispose();

                        if (_cmdBar != null)
                        {
                            _cmdBar.Dispose();
                        }
                        _cmdBar = null;

                        if (_listView != null)
                        {
                            _listView.Dispose();
                        }
                        _listView = null;

                        if (_lblRegExp != null)
                        {
                            _lblRegExp.Dispose();
                        }
                        _lblRegExp = null;

                        if (_filterPnl != null)
                        {
                            _filterPnl.Dispose();
                        }
                        _filterPnl = null;

                        // The browser is released only when this control created it; one passed in
                        // by the caller remains the caller's.
                        if (_browserCreatedLocally == true)
                        {
                            _rdBrowser.Dispose();
                            _rdBrowser = null;
                        }

                        // The process adaption is released through IDisposable when it supports
                        // it.
                        if (_procAdaptBase != null)
                        {
                            IDisposable id = _procAdaptBase as IDisposable;
                            if (id != null) id.Dispose();
                        }
                    }
                    base.Dispose(disposing);
                }
            }
            catch (Exception exc)
            {
                ExceptionHelp.GenerateException(this, "Dispose", exc);
            }
        }
        #endregion

        #region Initialize - component
        private void InitializeComponent()
        {
        }

        private void ABBinit()
        {
            // Fixed names for the child controls, set after they exist.
            _listView.Name = "PrgDataDataInsLV";
            _cmdBar.Name = "PrgDataDataInsCmdBar";
        }
        #endregion

        #region Update the UAS level

        /// <summary>
        /// This method will update the UAS level of the command bar.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="msg">The message.</param>
        private void UpdateCmdBar(object sender, TafReflectionMessage msg)
        {
            try
            {
                if (_fpSystemSetting != null)
                {
                    // Rereads the view level so the changed setting decides the menus rebuilt
                    // below.
                    _uasViewLevel = _fpSystemSetting.GetProperty("UASViewLevel", "level");
                }

                // We need to check both UAS level and grant.
                if (_grantRAPIDEDIT == null &&
                        UASViewLevelTypes.BasicAndAdvanced.ToString().Equals(_uasViewLevel))
                {
                    // At BasicAndAdvanced level without the edit grant, the add button and edit
                    // menu are blanked and emptied, matching the hidden layout built at
                    // construction.
                    _cmdBar.Menu.MenuItems[1].Text = string.Empty;
                    _cmdBar.Menu.MenuItems[1].Click -= uas_click;
                    _cmdBar.Menu.MenuItems[EDITMENUPOSITION].Text = string.Empty;
                    _cmdBar.Menu.MenuItems[EDITMENUPOSITION].MenuItems.Clear();
                }
                if (_grantRAPIDEDIT == null &&
                        UASViewLevelTypes.Basic.ToString().Equals(_uasViewLevel))
                {
                    // At Basic level without the edit grant, the add text and edit submenu are
                    // rebuilt, with each command wired to the access-denied box. The
                    // modify-position item is not added here; the next ShowInstances adds it when
                    // the type calls for it.
                    MenuItem editSeparator = new MenuItem("-");

                    _cmdBar.Menu.MenuItems[1].Text = _tpsRM.GetString("VIEWRDA_TXT_CMDADD");
                    _cmdBar.Menu.MenuItems[1].Click -= uas_click;
                    _cmdBar.Menu.MenuItems[1].Click += uas_click;
                    _cmdBar.Menu.MenuItems[EDITMENUPOSITION].MenuItems.Clear();
                    _cmdBar.Menu.MenuItems[EDITMENUPOSITION].Text = _tpsRM.GetString("VIEWRDA_TXT_DATATITLE");
                    _cmdBar.Menu.MenuItems[EDITMENUPOSITION].MenuItems.Add(this._miDelete);
                    _cmdBar.Menu.MenuItems[EDITMENUPOSITION].MenuItems.Add(this._miChangeDecl);
                    if (_grantMOD == null)
                    {
                        // Each -= before += keeps a single subscription when this handler runs
                        // repeatedly.
                        _miChangeVal.Click -= uas_click;
                        _miChangeVal.Click += uas_click;
                    }
                    else if (_grantMOD != null)
                    {
                        _miChangeVal.Click -= new EventHandler(_onEditValueClick);
                        _miChangeVal.Click += new EventHandler(_onEditValueClick);
                    }
                    _miDelete.Click -= uas_click;
                    _miDelete.Click += uas_click;
                    _miChangeDecl.Click -= uas_click;
                    _miChangeDecl.Click += uas_click;
                    _miCopy.Click -= uas_click;
                    _miCopy.Click += uas_click;
                    _miDefine.Click -= uas_click;
                    _miDefine.Click += uas_click;
                    _cmdBar.Menu.MenuItems[EDITMENUPOSITION].MenuItems.Add(this._miChangeVal);
                    _cmdBar.Menu.MenuItems[EDITMENUPOSITION].MenuItems.Add(this._miCopy);
                    _cmdBar.Menu.MenuItems[EDITMENUPOSITION].MenuItems.Add(editSeparator);
                    _cmdBar.Menu.MenuItems[EDITMENUPOSITION].MenuItems.Add(this._miDefine);
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "UpdateCmdBar", ex);
            }
        }
        #endregion
        /// <summary>
        /// Used to decide what particular mode the control is in
        /// </summary>
        public enum InternalState
        {
            /// <summary>
            /// Normal mode.
            /// </summary>
            Normal,
            /// <summary>
            /// Robot in auto - don't allow editing anything.
            /// </summary>
            ReadOnlyAuto,
            /// <summary>
            /// System is in system failure - don't allow editing anything.
            /// </summary>
            ReadOnlySystemFailure,
            /// <summary>
            /// Robot is in manual full speed mode. Don't allow to change anything other than var.
            /// </summary>
            ManualFullSpeed,
        };
    }
}
