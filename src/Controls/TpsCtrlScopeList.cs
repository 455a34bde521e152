/*
 * A scope picker that sits below a scope panel and lets the user choose the data scope: built-in
 * data only, the current execution scope, or a task, module or routine from three cascading combo
 * boxes. The constructor sizes the control from the panel's geometry, builds its child controls
 * and adds itself to the panel's parent. ShowMe must run before the control is used: it validates
 * the scope, lays out the children, fills the combos, syncs radios and selections, and only then
 * subscribes to combo events, which CloseMe removes again. Combo selections and radio clicks both
 * replace the shared _curScope and raise ScopeChanged so listeners can read Scope.
 */
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using System;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Taf.Base;
using TpsComboBox = DRAVEVIO.Robotics.Tps.Windows.Forms.ComboBox;

namespace DRAVEVIO.Robotics.Tps.Controls
{
    internal class TpsCtrlScopeList : TpsControl, ITacActivation
    {
        #region Members

        /// <summary>
        /// Thickness in pixels of the frame painted by _drawBorder; layout offsets and label widths
        /// also subtract it so children stay inside the frame.
        /// </summary>
        private int _borderWidth = 1;
        private Color _borderColor = Color.Black;
        private Font _textFont = TpsFont.Font12b;
        private Color _textColor = Color.Black;
        private TpsResourceManager _tpsRM;
        private Control _scopePanel;
        /// <summary>
        /// The scope currently chosen; it starts as the panel's Scope and is replaced by combo
        /// selections, radio clicks, or the browser's default when ShowMe finds it invalid.
        /// </summary>
        private ScopeInfo _curScope;
        TpsComboBox _comboTasks;
        TpsComboBox _comboModules;
        TpsComboBox _comboRoutines;
        RadioButton _rdSystem;
        RadioButton _rdTasks;
        RadioButton _rdModules;
        RadioButton _rdRoutines;
        RadioButton _rdExecution;
        TpsLabel _lblPath;
        Label _lblNote;
        /// <summary>
        /// Supplies the task, module and routine lists and the validity check used by ShowMe;
        /// disposed together with this control.
        /// </summary>
        ScopeBrowser _scopeBrowser;
        /// <summary>
        /// One brush shared by the drawing methods, which set its Color before each use instead of
        /// creating a new brush per paint.
        /// </summary>
        SolidBrush _brush;
        string _stListAllDataInstances;
        #endregion

        #region Interface

        /// <summary>
        /// Read by listeners after ScopeChanged fires, since the event carries no arguments.
        /// </summary>
        public ScopeInfo Scope
        {
            get
            {
                return _curScope;
            }
        }

        /// <summary>
        /// Raised with null EventArgs after a combo selection, after a radio click that changes the
        /// scope URL, and when ShowMe swaps an invalid scope for the default.
        /// </summary>
        public event EventHandler ScopeChanged;

        #endregion

        /// <summary>
        /// Constructor that constructs the scope list user control and positions it below the scope panel.
        /// </summary>
        public TpsCtrlScopeList(TpsCtrlScopePanel panel)
          : base()
        {
            // The order matters: _scopePanel must be set before _sizeAndPosition reads its
            // geometry, sizing must come before _createAndAddControls because child sizes derive
            // from this.Width, and the combos must exist before they are named. A GeneralException
            // is passed on through ReThrowException; any other exception goes to
            // GenerateException.
            try
            {
                _tpsRM = new TpsResourceManager();
                _brush = new SolidBrush(Color.Black);
                _scopeBrowser = new ScopeBrowser();

                _scopePanel = panel;
                _curScope = panel.Scope;
                _stListAllDataInstances = _tpsRM.GetString("VIEWRDA_TXT_LISTALL");

                _sizeAndPosition();
                InitializeComponent();
                _createAndAddControls();
                // Added to the panel's parent rather than to the panel, so the Left and Top
                // computed from the panel's position are in the same coordinates.
                _scopePanel.Parent.Controls.Add(this);

                ABBinit();
                this.Name = "PrgDataScpList";
            }
            catch (GeneralException e)
            {
                ExceptionHelp.ReThrowException(this, "TpsCtrlScopeList", e);
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "TpsCtrlScopeList", e);
            }
        }

        #region ITacActivation Members

        // Below is the empty implementation of the ITacActivation methods Activate and Deactivate.
        void ITacActivation.Activate()
        { }

        void ITacActivation.Deactivate()
        { }

        #endregion

        #region Private methods

        /// <summary>
        /// Takes the third '/'-separated segment: for "a/b/c/d" the result is "c". A URL with fewer
        /// than three segments, or a null URL, throws inside the try, is reported through
        /// GenerateException and yields an empty string.
        /// </summary>
        private string _getDeclaringModule(string url)
        {
            string[] tok;
            string sc;

            try
            {
                tok = url.Split('/');
                sc = tok[2];
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "_getDeclaringModule", e);
                return string.Empty;
            }
            return sc;
        }

        /// <summary>
        /// Takes the second '/'-separated segment: "a/b/c" gives "b". With no '/' at all there is
        /// only one token, so an empty string is returned without an exception.
        /// </summary>
        private string _getDeclaringTask(string url)
        {
            string[] tok;

            try
            {
                tok = url.Split('/');
                if (tok.Length > 1)
                {
                    return tok[1];
                }
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "_getDeclaringTask", e);
            }
            return string.Empty;
        }

        /// <summary>
        /// Moves the combo selections to match _curScope; System and Execution scopes leave the
        /// combos as _fillCombos left them. ShowMe calls this after _fillCombos, so the combos
        /// already hold items, and before _addSubscriptions, so these programmatic selections do
        /// not run _OnComboSelIndexChanged.
        /// </summary>
        private void _setActiveScopeAsSelectedIndex()
        {
            try
            {
                if (_curScope.Type == ScopeInfo.ScopeInfoType.Task)
                {
                    // A new task means the modules and routines below it must be reloaded, so both
                    // dependent combos are refilled after the selection.
                    _comboTasks.SelectedIndex = _getIndexOfScopeInfo(_comboTasks, _curScope.ToString());

                    _fillComboModules();
                    _fillComboRoutines();
                }
                else if (_curScope.Type == ScopeInfo.ScopeInfoType.Module)
                {
                    _comboModules.SelectedIndex = _getIndexOfScopeInfo(_comboModules, _curScope.ToString());

                    _fillComboRoutines();
                }
                else if (_curScope.Type == ScopeInfo.ScopeInfoType.Routine)
                {
                    // For a routine, the module combo (loaded for the task chosen in _fillCombos)
                    // is first set to the entry whose text equals the URL's third segment, then
                    // the routines of that module are loaded so the routine itself can be found by
                    // text.
                    _comboModules.SelectedIndex = _getIndexOfScopeInfo(_comboModules, _getDeclaringModule(_curScope.Url));
                    _fillComboRoutines();
                    _comboRoutines.SelectedIndex = _getIndexOfScopeInfo(_comboRoutines, _curScope.ToString());
                }
            }
            catch (GeneralException e)
            {
                ExceptionHelp.ReThrowException(this, "_setActiveScopeAsSelectedIndex", e);
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "_setActiveScopeAsSelectedIndex", e);
            }
        }

        /// <summary>
        /// Linear search by display text, returning the first match. An empty combo or no match
        /// gives -1, as does an exception, which is reported through GenerateException.
        /// </summary>
        private int _getIndexOfScopeInfo(TpsComboBox combo, string text)
        {
            int index = -1;

            try
            {
                for (int i = 0; i < combo.Items.Count; i++)
                {
                    if (text == combo.Items[i].ToString())
                    {
                        index = i;
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "_getIndexOfScopeInfo", e);
            }
            return index;
        }

        /// <summary>
        /// Checks exactly the radio whose type equals the scope's Type and unchecks the rest; each
        /// change raises CheckedChanged, so _onRadioCheckedChanged then enables only the matching
        /// combo.
        /// </summary>
        private void _updateRadios()
        {
            try
            {
                _rdSystem.Checked = (_curScope.Type == ScopeInfo.ScopeInfoType.System);
                _rdExecution.Checked = (_curScope.Type == ScopeInfo.ScopeInfoType.Execution);
                _rdTasks.Checked = (_curScope.Type == ScopeInfo.ScopeInfoType.Task);
                _rdModules.Checked = (_curScope.Type == ScopeInfo.ScopeInfoType.Module);
                _rdRoutines.Checked = (_curScope.Type == ScopeInfo.ScopeInfoType.Routine);
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "_updateRadios", e);
            }
        }

        /// <summary>
        /// Rebuilds the task list in the browser's order, selects the task named in
        /// _curScope.TaskUrl and loads that task's modules. Routines are not loaded here;
        /// _setActiveScopeAsSelectedIndex does that for task, module and routine scopes.
        /// </summary>
        private void _fillCombos()
        {
            try
            {
                _comboTasks.Items.Clear();
                _comboTasks.Sorted = false; //since we add items to the name/url object, not the url obj, we can not sort in the combo, since we will loose their url in the objs

                ArrayList tasks = _scopeBrowser.GetTasks();
                foreach (ScopeInfo item in tasks)
                {
                    _comboTasks.Items.Add(item);
                }

                string context;
                try
                {
                    // The task name is the second URL segment; when no combo entry has that text,
                    // or the lookup throws, the first task is selected instead.
                    context = _getDeclaringTask(_curScope.TaskUrl);
                    _comboTasks.SelectedIndex = _getIndexOfScopeInfo(_comboTasks, context);
                    if (_comboTasks.SelectedIndex == -1) _comboTasks.SelectedIndex = 0;
                }
                catch
                {
                    _comboTasks.SelectedIndex = 0;
                }

                _fillComboModules();
            }
            catch (GeneralException e)
            {
                ExceptionHelp.ReThrowException(this, "_fillCombos", e);
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "_fillCombos", e);
            }
        }

        /// <summary>
        /// Loads the modules of the task selected in _comboTasks, sorted with ArrayList.Sort (the
        /// items' own comparison), and selects the first. With no modules the combo is left empty
        /// with no selection, so a following _fillComboRoutines has no module to query.
        /// </summary>
        private void _fillComboModules()
        {
            try
            {
                _comboModules.Items.Clear();

                ScopeInfo scopeInfo = (ScopeInfo)_comboTasks.SelectedItem;
                ArrayList modules = _scopeBrowser.GetModules(scopeInfo);
                modules.Sort();
                foreach (ScopeInfo item in modules)
                {
                    _comboModules.Items.Add(item);
                }

                if (_comboModules.Items.Count > 0)
                {
                    _comboModules.SelectedIndex = 0;
                }
            }
            catch (GeneralException e)
            {
                ExceptionHelp.ReThrowException(this, "_fillComboModules", e);
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "_fillComboModules", e);
            }
        }

        /// <summary>
        /// Loads the routines of the module selected in _comboModules, sorted, and selects the
        /// first. The routines radio is enabled only when at least one routine exists, so a routine
        /// scope cannot be chosen from an empty list.
        /// </summary>
        private void _fillComboRoutines()
        {
            try
            {
                _comboRoutines.Items.Clear();
                ScopeInfo scopeInfo = (ScopeInfo)_comboModules.SelectedItem;
                ArrayList routines = _scopeBrowser.GetRoutines(scopeInfo);
                routines.Sort();
                foreach (ScopeInfo item in routines)
                {
                    _comboRoutines.Items.Add(item);
                }

                if (_comboRoutines.Items.Count > 0)
                {
                    _comboRoutines.SelectedIndex = 0;
                    _rdRoutines.Enabled = true;
                }
                else
                {
                    _rdRoutines.Enabled = false;
                }
            }
            catch (GeneralException e)
            {
                ExceptionHelp.ReThrowException(this, "_fillComboRoutines", e);
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "_fillComboRoutines", e);
            }
        }

        /// <summary>
        /// Attaches the same handler to all three combos. Each call adds one more copy, so it must
        /// be paired with _removeSubscriptions (through CloseMe) or the handler runs several times
        /// per change.
        /// </summary>
        private void _addSubscriptions()
        {
            try
            {
                _comboTasks.SelectedIndexChanged += new EventHandler(this._OnComboSelIndexChanged);
                _comboModules.SelectedIndexChanged += new EventHandler(this._OnComboSelIndexChanged);
                _comboRoutines.SelectedIndexChanged += new EventHandler(this._OnComboSelIndexChanged);
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "_addSubscriptions", e);
            }
        }

        /// <summary>
        /// Removal with new delegate instances works because delegates compare equal when target
        /// and method match.
        /// </summary>
        private void _removeSubscriptions()
        {
            try
            {
                _comboTasks.SelectedIndexChanged -= new EventHandler(this._OnComboSelIndexChanged);
                _comboModules.SelectedIndexChanged -= new EventHandler(this._OnComboSelIndexChanged);
                _comboRoutines.SelectedIndexChanged -= new EventHandler(this._OnComboSelIndexChanged);
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "_removeSubscriptions", e);
            }
        }

        /// <summary>
        /// Paints four strips along the edges with _borderWidth thickness; corners are covered
        /// twice. With width 1 the top strip is row 0 and the right strip is column Width - 1.
        /// </summary>
        private void _drawBorder(PaintEventArgs pe)
        {
            try
            {
                _brush.Color = _borderColor;
                pe.Graphics.FillRectangle(_brush, 0, 0, Width, _borderWidth); //top horizontal
                pe.Graphics.FillRectangle(_brush, Width - _borderWidth, 0, _borderWidth, Height); //right vertical
                pe.Graphics.FillRectangle(_brush, 0, Height - _borderWidth, Width, _borderWidth); //bottom horizontal
                pe.Graphics.FillRectangle(_brush, 0, 0, _borderWidth, Height); //left vertical
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "_drawBorder", e);
            }
        }

        /// <summary>
        /// Width is two thirds of the parent's width, height runs from the panel's bottom to the
        /// parent's bottom, and the right edge lines up with the panel's right edge. Example:
        /// parent 640 x 390, panel at top 0, left 0, 640 wide and 50 high gives size 426 x 340,
        /// Left 214, Top 50.
        /// </summary>
        private void _sizeAndPosition()
        {
            try
            {
                int parentHeight = _scopePanel.Parent.Height;
                int scopePanelBottom = _scopePanel.Top + _scopePanel.Height;
                int parentWidth = _scopePanel.Parent.Width;

                Size = new System.Drawing.Size(2 * parentWidth / 3, parentHeight - scopePanelBottom);
                Left = _scopePanel.Left + _scopePanel.Width - Width;
                Top = scopePanelBottom;
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "_sizeAndPosition", e);
            }
        }

        /// <summary>
        /// Stacks the three combos around the vertical middle, bottom-aligns each combo's radio
        /// with it, and spreads the system and execution radios through the space between the path
        /// label and the task combo.
        /// </summary>
        private void _positionControls(PaintEventArgs pe)
        {
            try
            {
                //layout
                int left = _borderWidth + 5;
                int top = _borderWidth + 2;

                _lblPath.Location = new Point(left, top);
                top += +_lblPath.Height + 10; //just below path line in display

                // The note is anchored to the bottom, 10 pixels above the inner edge of the frame,
                // independent of the items above it.
                _lblNote.Location = new Point(left, Height - _lblNote.Height - _borderWidth - 10);


                int midHeight = Height / 2; //middle of the height
                int comboMargin = 20; //separation between the combos

                _rdSystem.Left = left + 10;
                _rdExecution.Left = left + 10;

                _rdTasks.Left = left;
                _rdModules.Left = left;
                _rdRoutines.Left = left;
                // Combos start just right of the one-third-width radios. With Width 426: radios
                // are 142 wide, combos start at 6 + 142 = 148 and are 274 wide, ending at 422
                // inside the frame.
                left += _rdTasks.Width;

                // With Height 340 and combos 32 high: midHeight 170, so tasks at 128, modules at
                // 180, routines at 232, leaving 20-pixel gaps between them.
                _comboTasks.Location = new Point(left, midHeight - comboMargin / 2 - _comboTasks.Height);
                _comboModules.Location = new Point(left, midHeight + comboMargin / 2);
                _comboRoutines.Location = new Point(left, midHeight + 3 * comboMargin / 2 + _comboTasks.Height);

                // Divides the free space above the task combo into three equal gaps around two
                // radios; with the path label ending at 23, the task combo at 128 and radios 24
                // high, each gap is (128 - 23 - 48) / 3 = 19.
                int mult = (_comboTasks.Top - _lblPath.Bottom - 2 * _rdSystem.Height) / 3;
                _rdSystem.Top = _lblPath.Bottom + mult;
                _rdExecution.Top = _rdSystem.Bottom + mult;
                // Aligns the radio's bottom with its combo's bottom so the label sits level with
                // the combo's text.
                _rdTasks.Top = _comboTasks.Top + _comboTasks.Height - _rdTasks.Height;
                _rdModules.Top = _comboModules.Top + _comboModules.Height - _rdModules.Height;
                _rdRoutines.Top = _comboRoutines.Top + _comboRoutines.Height - _rdRoutines.Height;
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "_positionControls", e);
            }
        }

        private void _drawSomeText(PaintEventArgs pe)
        {
            try
            {
                //layout
                int left = _borderWidth + 5;
                int top = _borderWidth + 2;

                //Text 1
                pe.Graphics.MeasureString(_stListAllDataInstances, _textFont);

                _brush.Color = _textColor;
                pe.Graphics.DrawString(_stListAllDataInstances, _textFont, _brush, left, top);
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "_drawSomeText", e);
            }
        }

        /// <summary>
        /// Child sizes come from this.Width, so _sizeAndPosition must already have run. Every radio
        /// gets two handlers: Click changes the scope through _OnRadioClick, and CheckedChanged
        /// enables the matching combo through _onRadioCheckedChanged.
        /// </summary>
        private void _createAndAddControls()
        {
            try
            {
                _comboTasks = new TpsComboBox();
                _comboModules = new TpsComboBox();
                _comboRoutines = new TpsComboBox();

                _rdSystem = new RadioButton();
                _rdTasks = new RadioButton();
                _rdModules = new RadioButton();
                _rdRoutines = new RadioButton();
                _rdExecution = new RadioButton();
                _lblPath = new TpsLabel();
                _lblNote = new Label();

                //set sizes
                _comboTasks.Font = TpsFont.Font11;
                _comboTasks.Size = new Size(2 * this.Width / 3 - 10, 32);

                _comboModules.Font = TpsFont.Font11;
                _comboModules.Size = new Size(2 * this.Width / 3 - 10, 32);

                _comboRoutines.Font = TpsFont.Font11;
                _comboRoutines.Size = new Size(2 * this.Width / 3 - 10, 32);

                _rdSystem.Font = TpsFont.Font12b;
                _rdSystem.Text = _tpsRM.GetString("VIEWRDA_TXT_BUILTINONLY");
                _rdSystem.Width = this.Width;
                _rdSystem.Click += new EventHandler(this._OnRadioClick);
                _rdSystem.CheckedChanged += new EventHandler(this._onRadioCheckedChanged);

                _rdExecution.Font = TpsFont.Font12b;
                _rdExecution.Text = _tpsRM.GetString("VIEWRDA_TXT_CURRENTEXESCOPE");
                _rdExecution.Width = this.Width;
                _rdExecution.Click += new EventHandler(this._OnRadioClick);
                _rdExecution.CheckedChanged += new EventHandler(this._onRadioCheckedChanged);

                _rdTasks.Font = TpsFont.Font12b;
                _rdTasks.Text = _tpsRM.GetString("VIEWRDA_TXT_PRG");
                _rdTasks.Width = this.Width / 3;
                _rdTasks.Click += new EventHandler(this._OnRadioClick);
                _rdTasks.CheckedChanged += new EventHandler(this._onRadioCheckedChanged);

                _rdModules.Font = TpsFont.Font12b;
                _rdModules.Text = _tpsRM.GetString("VIEWRDA_TXT_MOD");
                _rdModules.Width = this.Width / 3;
                _rdModules.Click += new EventHandler(this._OnRadioClick);
                _rdModules.CheckedChanged += new EventHandler(this._onRadioCheckedChanged);

                _rdRoutines.Font = TpsFont.Font12b;
                _rdRoutines.Text = _tpsRM.GetString("VIEWRDA_TXT_ROUT");
                _rdRoutines.Width = this.Width / 3;
                _rdRoutines.Click += new EventHandler(this._OnRadioClick);
                _rdRoutines.CheckedChanged += new EventHandler(this._onRadioCheckedChanged);

                _lblPath.Font = TpsFont.Font12b;
                _lblPath.BackColor = Color.Transparent;
                // Leaves one border width plus 5 pixels of padding on each side: Width - 2 - 10
                // for a 1-pixel border.
                _lblPath.Width = Width - 2 * _borderWidth - 10;
                _lblPath.Height = 20;

                _lblNote.Font = TpsFont.Font10;
                _lblNote.BackColor = Color.Transparent;
                _lblNote.Width = Width - 2 * _borderWidth - 10;
                _lblNote.Height = 40;
                _lblNote.Text = _tpsRM.GetString("VIEWRDA_TXT_NOTEROUTSCOPE");

                //add controls
                Controls.Add(_comboTasks);
                Controls.Add(_comboModules);
                Controls.Add(_comboRoutines);

                Controls.Add(_rdSystem);
                Controls.Add(_rdExecution);
                Controls.Add(_rdTasks);
                Controls.Add(_rdModules);
                Controls.Add(_rdRoutines);
                Controls.Add(_lblPath);
                Controls.Add(_lblNote);
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "_createAndAddControls", e);
            }
        }

        #endregion

        #region Overridden methods

        /// <summary>
        /// The border is drawn before base.OnPaint, so anything drawn by Paint handlers appears on
        /// top of it; errors go to HandleException, as in the event handlers.
        /// </summary>
        protected override void OnPaint(PaintEventArgs pe)
        {
            try
            {
                _drawBorder(pe);
                base.OnPaint(pe);
            }
            catch (Exception e)
            {
                ExceptionHelp.HandleException(this, "OnPaint", e);
            }
        }

        /// <summary>
        /// The IsDisposed check turns a repeat call into a no-op. Managed parts (browser, brush,
        /// child controls) are released only when disposing is true; base.Dispose runs in both
        /// cases.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (!this.IsDisposed)
                {
                    if (disposing)
                    {
                        _scopeBrowser.Dispose();
                        _brush.Dispose();

                        foreach (Control control in Controls)
                        {
                            if (control != null)
                            {
                                control.Dispose();
                            }
                        }
                    }
                    base.Dispose(disposing);
                }
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "Dispose", e);
            }
        }

        #endregion

        #region Event handlers

        /// <summary>
        /// A combo is enabled only while its own radio is checked, so choosing System or Execution
        /// disables all three; Invalidate repaints them to show the new state.
        /// </summary>
        private void _onRadioCheckedChanged(object sender, EventArgs e)
        {
            try
            {
                _comboTasks.Enabled = _rdTasks.Checked;
                _comboModules.Enabled = _rdModules.Checked;
                _comboRoutines.Enabled = _rdRoutines.Checked;

                _comboTasks.Invalidate();
                _comboModules.Invalidate();
                _comboRoutines.Invalidate();
            }

            catch (Exception e1)
            {
                ExceptionHelp.HandleException(this, "_onRadioCheckedChanged", e1);
            }
        }

        /// <summary>
        /// Makes the chosen combo item the current scope. Because a combo is enabled only while its
        /// radio is checked, the radios already match the new type and are not updated here. While
        /// dependent combos are refilled their handler is detached, so selecting their first entry
        /// does not replace _curScope with a module or routine.
        /// </summary>
        private void _OnComboSelIndexChanged(object sender, EventArgs e)
        {
            try
            {
                _curScope = (ScopeInfo)((TpsComboBox)sender).SelectedItem;
                // The panel formats the URL for display; a null selected item throws here and is
                // caught by HandleException.
                _lblPath.Text = ((TpsCtrlScopePanel)_scopePanel).AdjustUrl4GuiDisplay(_curScope.Url);

                if (_curScope.Type == ScopeInfo.ScopeInfoType.Task) //task selected
                {
                    _comboModules.SelectedIndexChanged -= new EventHandler(this._OnComboSelIndexChanged);
                    _fillComboModules();
                    _comboModules.SelectedIndexChanged += new EventHandler(this._OnComboSelIndexChanged);
                    _comboRoutines.SelectedIndexChanged -= new EventHandler(this._OnComboSelIndexChanged);
                    _fillComboRoutines();
                    _comboRoutines.SelectedIndexChanged += new EventHandler(this._OnComboSelIndexChanged);
                }

                if (_curScope.Type == ScopeInfo.ScopeInfoType.Module) //module selected
                {
                    _comboRoutines.SelectedIndexChanged -= new EventHandler(this._OnComboSelIndexChanged);
                    _fillComboRoutines();
                    _comboRoutines.SelectedIndexChanged += new EventHandler(this._OnComboSelIndexChanged);
                }

                // Raised after any refill, so listeners reading Scope see the new scope and
                // consistent combos.
                if (ScopeChanged != null)
                {
                    ScopeChanged(this, null);
                }
            }
            catch (Exception e1)
            {
                ExceptionHelp.HandleException(this, "_OnComboSelIndexChanged", e1);
            }
        }

        /// <summary>
        /// Builds or picks the scope for the clicked radio and acts only if its URL differs from
        /// the old one; clicking the radio of the current scope changes nothing.
        /// </summary>
        private void _OnRadioClick(object sender, EventArgs e)
        {
            try
            {
                string oldUrl = _curScope.Url;

                if (sender.Equals(_rdSystem))
                {
                    // The system scope is not taken from a combo but built from the controller
                    // URL.
                    _curScope = new ScopeInfo("RAPID", string.Format("{0}/RAPID", DclBase.ControllerUrl), ScopeInfo.ScopeInfoType.System);
                }
                else if (sender.Equals(_rdExecution))
                {
                    // The execution scope joins the controller URL and the selected task's URL:
                    // controller "C" and task "T" give "C/T".
                    _curScope = new ScopeInfo("EXECUTION", string.Format("{0}/{1}", DclBase.ControllerUrl, ((ScopeInfo)_comboTasks.Items[_comboTasks.SelectedIndex]).Url), ScopeInfo.ScopeInfoType.Execution);
                }
                else if (sender.Equals(_rdTasks))
                {
                    _curScope = (ScopeInfo)_comboTasks.Items[_comboTasks.SelectedIndex];
                }
                else if (sender.Equals(_rdModules))
                {
                    _curScope = (ScopeInfo)_comboModules.Items[_comboModules.SelectedIndex];
                }
                else if (sender.Equals(_rdRoutines))
                {
                    _curScope = (ScopeInfo)_comboRoutines.Items[_comboRoutines.SelectedIndex];
                }
                if (oldUrl != _curScope.Url)
                {
                    _lblPath.Text = ((TpsCtrlScopePanel)_scopePanel).AdjustUrl4GuiDisplay(_curScope.Url);
                    if (ScopeChanged != null)
                    {
                        ScopeChanged(this, null);
                    }
                    // Runs after listeners are notified; it checks the radio matching the new
                    // type, which also updates which combo is enabled.
                    _updateRadios();
                }
            }
            catch (Exception e1)
            {
                ExceptionHelp.HandleException(this, "_OnRadioClick", e1);
            }
        }

        #endregion

        /// <summary>
        /// Only detaches the combo handlers; the control and its contents stay alive, and ShowMe
        /// attaches the handlers again.
        /// </summary>
        public void CloseMe()
        {
            try
            {
                _removeSubscriptions();
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "CloseMe", e);
            }
        }

        /// <summary>
        /// With update true the control is fully refreshed; with update false only the combo
        /// handlers are attached again, keeping the existing lists, selections and scope.
        /// </summary>
        public void ShowMe(Control newParent, bool update)
        {
            try
            {
                if (update)
                {
                    ShowMe(newParent);
                }
                else
                {
                    _addSubscriptions();
                }
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "ShowMe", e);
            }
        }

        /// <summary>
        /// An invalid scope is replaced by the browser's default first, so the following steps fill
        /// and select for a scope that exists. Subscriptions are added only after the combos are
        /// filled and selected, so none of these programmatic changes reaches
        /// _OnComboSelIndexChanged.
        /// </summary>
        public void ShowMe(Control newParent)
        {
            try
            {
                if (!_scopeBrowser.IsScopeValid(_curScope))
                {
                    _curScope = _scopeBrowser.DefaultScope;
                    if (ScopeChanged != null)
                    {
                        ScopeChanged(this, null);
                    }
                }

                // Layout needs only a PaintEventArgs; the temporary Graphics is released by the
                // using block right after.
                using (Graphics g = this.CreateGraphics())
                {
                    _positionControls(new PaintEventArgs(g, this.ClientRectangle));
                }
                _fillCombos();
                _updateRadios();
                _setActiveScopeAsSelectedIndex();
                _addSubscriptions();
                _lblPath.Text = ((TpsCtrlScopePanel)_scopePanel).AdjustUrl4GuiDisplay(_curScope.Url);
            }
            catch (GeneralException e)
            {
                ExceptionHelp.ReThrowException(this, "ShowMe", e);
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "ShowMe", e);
            }
        }

        private void InitializeComponent()
        {
        }

        #region ABBcons

        /// <summary>
        /// Gives the three combos fixed Name values; the combos must already exist, which is why
        /// the constructor calls this after _createAndAddControls.
        /// </summary>
        private void ABBinit()
        {
            _comboTasks.Name = "PrgDataScpListTskCbox";
            _comboModules.Name = "PrgDataScpListModCbox";
            _comboRoutines.Name = "PrgDataScpListRtnCbox";
        }

        #endregion
    }
}
