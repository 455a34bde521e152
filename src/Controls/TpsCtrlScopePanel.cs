/*
 * Shows the current program scope in a bordered strip with a header label, a scope label and a
 * button that toggles a TpsCtrlScopeList over the parent control. The constructor builds one Rapid
 * Task object per controller task and takes the first scope from the ScopeBrowser as the starting
 * scope. The first button click creates the list, subscribes to its ScopeChanged and to every
 * task's ProgramChange, and each later click alternates between showing and closing it. A program
 * change sets _update and marshals a reload that closes and reopens an open list. Label text
 * always goes through AdjustUrl4GuiDisplay, which reads _curScope, so _curScope is assigned before
 * the label text.
 */
using System;
using System.Windows.Forms;
using System.Drawing;      //needed for color
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.Taf.Base;
using DRAVEVIO.Robotics.Dcl;

namespace DRAVEVIO.Robotics.Tps.Controls
{
	/// <summary>
	/// This is a panel for navigating scope.
	/// </summary>
	internal class TpsCtrlScopePanel: TpsControl, ITacActivation
	{
		#region Private Data
		/// <summary>
		/// Button captions: the change-scope text while the list is closed, OK while it is open.
		/// </summary>
		private string	_stChangeScope, _stOK;
		private TpsResourceManager _tpsRM = null;
		private ScopeInfo _curScope = null;
		private int	_borderWidth = 1;
		private Color _borderColor = Color.Black;
		private DRAVEVIO.Robotics.Tps.Windows.Forms.Button _changeScopeButton;
		private ScopeBrowser _scopeBrowser = null;
		private SolidBrush _brush = null;
		// Static labels
		private TpsLabel _scopeHeaderLabel;
		// Changeable labels
		private TpsLabel _scopeLabel;
		// List of scopes
		private TpsCtrlScopeList _scopeList = null;
		// DCL task objects
		private DRAVEVIO.Robotics.Dcl.Rapid.Task[] _dclTasks = null;
		private EventHandler	_reloadRequestDelegate;
		/// <summary>
		/// _update starts true so the first ShowMe asks for fresh data. It is cleared after every
		/// show and set again by each program change.
		/// </summary>
		private bool _bScopeListOpen = false, _update = true;
        private int _noOfTasks;	

		// Control events
		public event EventHandler ScopeListShown;
		public event EventHandler ScopeListClosed;
		public event EventHandler ScopeChanged;
		#endregion

		#region Constructor
		/// <summary>
		/// Resource strings are loaded before InitializeComponent because it uses _stChangeScope
		/// for the button. Layout runs after it because layout needs the created controls and the
		/// 640x28 size.
		/// </summary>
		public TpsCtrlScopePanel()
		{
			try
			{
				_tpsRM = new TpsResourceManager();
				_brush = new SolidBrush(Color.Black);
				_reloadRequestDelegate = new EventHandler(_onReloadRequest);
				_stChangeScope = _tpsRM.GetString("VIEWRDA_TXT_SCOPECHANGE");
				_stOK = _tpsRM.GetString("COMMON_TXT_OK");
				InitializeComponent();
				_positionButtonAndLabels();
				_scopeBrowser = new ScopeBrowser();

				// Initiate tasks and register for notification
				using(DRAVEVIO.Robotics.Dcl.Rapid.Rapid rap = new DRAVEVIO.Robotics.Dcl.Rapid.Rapid())
				{
					DRAVEVIO.Robotics.Dcl.Rapid.TaskInfo[] tInfos = rap.Tasks;
					_noOfTasks = tInfos.Length;
					_dclTasks = new DRAVEVIO.Robotics.Dcl.Rapid.Task[tInfos.Length];
					for(int i=0;i<tInfos.Length;i++)
					{
						_dclTasks[i] = new DRAVEVIO.Robotics.Dcl.Rapid.Task(tInfos[i]);
					}

					if(tInfos.Length>0)
					{
						// _curScope is set before the label text because AdjustUrl4GuiDisplay
						// reads its Type.
						_curScope = _scopeBrowser.GetTasks()[0];
						this._scopeLabel.Text = AdjustUrl4GuiDisplay(_curScope.Url);
					}
					else
					{
						// With no tasks there is no scope and the label stays empty.
						_curScope = null;
						this._scopeLabel.Text = string.Empty;
					}
				}

				// Why isn't the name inherited?
				this.Name = "PrgDataScpListPan";				// don't translate
			}
			catch(GeneralException gex)
			{
				ExceptionHelp.ReThrowException( this,"TpsCtrlScopePanel",gex);
			}
			catch(System.Exception ex)
			{
				ExceptionHelp.GenerateException( this,"TpsCtrlScopePanel",ex);
			}
		}
		#endregion
		#region Methods
        /// <summary>
		/// Count number of tasks available
		/// </summary>
		public int NoOfTasks
		{
			get{return _noOfTasks;}
		}
		/// <summary>
		/// Get or set the current scope.
		/// </summary>
		public ScopeInfo Scope
		{
			get{return _curScope;}
			set
			{
				try
				{
					// Only a different URL, or the first scope when none is set, counts as a
					// change. Assigning the same scope again raises no event. The label is updated
					// before ScopeChanged fires.
					if(_curScope==null || _curScope.Url!=value.Url)
					{
						_curScope = value;
						this._scopeLabel.Text = AdjustUrl4GuiDisplay(_curScope.Url);
						if(ScopeChanged!=null)
							ScopeChanged(this,new EventArgs());
					}
				}
				catch(System.Exception ex)
				{
					ExceptionHelp.GenerateException( this,"set Scope",ex);
				}
			}
		}
		
		#region Delegates
		private void _onReloadRequest(object sender,EventArgs e)
		{
			try
			{
				// Recalculate toolpoint lists
				if(_scopeList!=null && _bScopeListOpen==true)
				{
					// Toggling twice closes and then reopens the list. Because a program change
					// set _update, the reopen passes true to ShowMe and the list reloads.
					_onBtnClick(null,null);
					_onBtnClick(null,null);
				}
			}
			catch(System.Exception ex)
			{
				ExceptionHelp.HandleException( this,"_onReloadRequest",ex);
			}
		}
		private void _onRapidProgramChange(object sender, DRAVEVIO.Robotics.Dcl.Rapid.Task.ProgramArgs e)
		{
			try
			{
				// The program has changed, the scope list must be refreshed
				_update = true;
				// Invoke runs the reload on the thread that owns the control. The two-element
				// array supplies a null sender and null args.
				this.Invoke(_reloadRequestDelegate, new object[2]);
			}
			catch(System.Exception ex)
			{
				ExceptionHelp.HandleException( this,"_onRapidProgramChange",ex);
			}
		}
		private void _onScopeChanged(object sender,EventArgs e)
		{
			try
			{
				// The old URL is kept so ScopeChanged fires only when the list chose a different
				// scope. The label is refreshed either way.
				string url = _curScope.Url;
				_curScope = ((TpsCtrlScopeList)sender).Scope;
				_scopeLabel.Text = AdjustUrl4GuiDisplay(_curScope.Url);
				if(url!=_curScope.Url && ScopeChanged!=null)
					ScopeChanged(this,new EventArgs());
			}
			catch(System.Exception ex)
			{
				ExceptionHelp.HandleException( this,"_onScopeChanged",ex);
			}
		}
		private void _onBtnClick(object sender,EventArgs e)
		{
			try
			{
				// The list is created lazily and stays non-null until Dispose, so the task
				// subscriptions below are made once.
				if(_scopeList==null)
				{
					_scopeList = new TpsCtrlScopeList(this);
					_scopeList.ScopeChanged += new EventHandler(_onScopeChanged);
					// listen to any changes in the program of task
					for (int i = 0; i < _dclTasks.Length; i++)
					{
						_dclTasks[i].ProgramChange += new DRAVEVIO.Robotics.Dcl.Rapid.Task.ProgramChangeHandler(this._onRapidProgramChange);
					}
				}
				if(!_bScopeListOpen)
				{
					// Showing hands over the pending reload flag and then clears it, so reopening
					// without a program change reuses the list's data.
					_scopeList.ShowMe(this.Parent, _update);
					_scopeList.BringToFront();
					_changeScopeButton.Text = _stOK;
					_update = false;
					_bScopeListOpen = true;
					if(ScopeListShown!=null)
						ScopeListShown(this,new EventArgs());
				}
				else
				{
					_scopeList.CloseMe();
					_scopeList.SendToBack();
					_changeScopeButton.Text = _stChangeScope;
					_bScopeListOpen = false;
					if(ScopeListClosed!=null)
						ScopeListClosed(this,new EventArgs());
				}
			}
			catch(System.Exception ex)
			{
				ExceptionHelp.HandleException( this,"_onBtnClick",ex);
			}
		}

		void DRAVEVIO.Robotics.Taf.Base.ITacActivation.Activate()
		{
			try
			{
				// Only execution scopes are refreshed, because their text follows the program
				// pointer.
				if(_curScope.Type == ScopeInfo.ScopeInfoType.Execution)
				{
					_scopeLabel.Text = AdjustUrl4GuiDisplay(_curScope.Url);
				}
			}
			catch(System.Exception ex)
			{
				ExceptionHelp.TraceUnhandledSystemExceptions(this,"Activate",ex);
			}
		}
		void DRAVEVIO.Robotics.Taf.Base.ITacActivation.Deactivate()
		{
			// Close the scope list if it is open
			if(_scopeList!=null && _bScopeListOpen)
			{
				_onBtnClick(null,null);
			}
		}
		#endregion
		#region Helpers
		/// <summary>
		/// Draw a border around the control
		/// </summary>
		/// <param name="pe"></param>
		private void _drawBorder(PaintEventArgs pe)
		{
			try
			{
				_brush.Color = _borderColor;
				// Each side is a strip _borderWidth thick. At 640x28 with width 1: top is 640x1 at
				// (0,0), right is 1x28 at (639,0), bottom is 640x1 at (0,27), left is 1x28 at
				// (0,0).
				pe.Graphics.FillRectangle(_brush,0,0,this.Width,_borderWidth);					// top
				pe.Graphics.FillRectangle(_brush,this.Width-_borderWidth,0,_borderWidth,this.Height);		// right
				pe.Graphics.FillRectangle(_brush,0,this.Height-_borderWidth,this.Width,_borderWidth);	// bottom
				pe.Graphics.FillRectangle(_brush,0,0,_borderWidth,this.Height);					// left
			}
			catch(System.Exception ex)
			{
				ExceptionHelp.GenerateException( this,"_drawBorder",ex);
			}
		}
		/// <summary>
		/// Adjust button and label size and location in runtime
		/// </summary>
		private void _positionButtonAndLabels()
		{
			try
			{
				// The button takes 20% of the width at full height on the right edge. For 640 wide
				// it is 128 wide at x=512.
				_changeScopeButton.Size = new Size(20*this.Width/100,this.Height);
				_changeScopeButton.Location = new Point(this.Width-_changeScopeButton.Width,0);
				using(Graphics g = this.CreateGraphics())
				{
					// The trailing space and the extra 20 px widen the header label past its text.
					SizeF s1 = g.MeasureString(_scopeHeaderLabel.Text + " ",_scopeHeaderLabel.Font);
					int width1 = (int)s1.Width+20;
					int height = (int)(s1.Height+2);
					// Both labels are bottom-aligned 3 px above the lower edge.
					int ypos = this.Height-height-3;
					_scopeHeaderLabel.Bounds = new Rectangle(_borderWidth+5,ypos,width1,height);
					// The scope label starts 20 px inside the header label and reaches the button.
					// Example: text measuring 60x14 gives header (6,9,80,16) with right edge 86,
					// and scope label x=66, width 512-86+20=446. InitializeComponent brings the
					// scope label to front because of this overlap.
					_scopeLabel.Bounds = new Rectangle(_scopeHeaderLabel.Right-20,ypos,_changeScopeButton.Left - _scopeHeaderLabel.Right+20,height);
				}
			}
			catch(System.Exception ex)
			{
				ExceptionHelp.GenerateException( this,"_positionButtonAndLabels",ex);
			}
		}
		/// <summary>
		/// Get interface for dcl info object.
		/// </summary>
		/// <param name="url"></param>
		/// <returns></returns>
		private Dcl.Rapid.Task _getTaskReference(string url)
		{
			Dcl.Rapid.Task dclTask = null;
			try
			{
				if(_dclTasks != null)
				{
					for (int i = 0; i < _dclTasks.Length; i++)
					{
						// Uses the first task whose Info.Url matches exactly. The result is null
						// when nothing matches or there are no tasks.
						if (_dclTasks[i].Info.Url == url)
						{
							dclTask = _dclTasks[i];
							break;
						}
					}
				}
			}
			catch(GeneralException gex)
			{
				ExceptionHelp.ReThrowException( this,"_getTaskReference",gex);
			}
			catch(System.Exception ex)
			{
				ExceptionHelp.GenerateException( this,"_getTaskReference",ex);
			}
			return dclTask;
		}

		/// <summary>
		/// Adjust the url only in execution mode and when task object is found. 
		/// Return url.Substring("RAPID") otherwise.
		/// </summary>
		/// <param name="url"></param>
		/// <returns></returns>
		public string AdjustUrl4GuiDisplay(string url)
		{
			string returnUrl = string.Empty;
			try
			{
				// For execution scopes the routine symbol URL at the task's program pointer is
				// shown. A missing task or pointer leaves returnUrl empty for the fallback.
				if(_curScope.Type==ScopeInfo.ScopeInfoType.Execution)
				{		
					DRAVEVIO.Robotics.Dcl.Rapid.Task dclTask = this._getTaskReference(url);
					
					if(dclTask != null)
					{
						Dcl.Rapid.ProgramPointer pp = dclTask.ProgramPointer;
						if(pp != null)
						{
							returnUrl = pp.Routine.SymbolUrl;
						}
					}
				}
				if(returnUrl==string.Empty)
				{
                    // The fallback keeps the URL from its first "RAPID" onward. For example,
                    // "ctrl/RAPID/T_ROB1" becomes "RAPID/T_ROB1".
                    returnUrl = url.Substring(url.IndexOf("RAPID"));	
				}

			}
			catch(System.Exception ex)
			{
				ExceptionHelp.GenerateException( this,"AdjustUrl4GuiDisplay",ex);
			}
			return returnUrl;
		}


		#endregion
		#region Drawing code
		/// <summary>
		/// Draw the borders in this user control
		/// </summary>
		/// <param name="pe"></param>
		protected override void OnPaint(PaintEventArgs pe)
		{
			try
			{
				// The border is drawn before the base class paints.
				_drawBorder(pe);
				base.OnPaint(pe);
			}
			catch(System.Exception ex)
			{
				ExceptionHelp.HandleException( this,"OnPaint",ex);
			}
		}
		#endregion

		#region Dispose
		protected override void Dispose( bool disposing )
		{
			try
			{
				// Once disposed, later calls do nothing, including the base call.
				if(!this.IsDisposed)
				{
					// Clean up any resources being used.
					if( disposing )
					{
						// Free the dcl task objects
						for (int i = 0; i < _dclTasks.Length; i++)
						{
							// Each task handler is removed before the task is disposed and its
							// slot cleared.
							_dclTasks[i].ProgramChange -= new DRAVEVIO.Robotics.Dcl.Rapid.Task.ProgramChangeHandler(this._onRapidProgramChange);
							// release the reference
							_dclTasks[i].Dispose();
							_dclTasks[i] = null;
						}
						// Free the scope browser tasks
						_scopeBrowser.Dispose();
						// First the 'large' component parts
						if(_brush!=null)
						{
							// Free other resources
							_brush.Dispose();
							_brush = null;
						}
						// Free the scope list if it was crated
						if(_scopeList!=null)
						{
							_scopeList.Dispose();
							_scopeList = null;
						}	
						// Change tp button
						if(_changeScopeButton!=null)
						{
							// The Click handler is detached before the button is disposed.
							this._changeScopeButton.Click -= new EventHandler(_onBtnClick);
							// Free other resources
							this._changeScopeButton.Dispose();
							_changeScopeButton = null;
						}
					}
					// signal the base class to continue with disposal
					base.Dispose( disposing );
				}
			}
			catch(System.Exception ex)
			{
				ExceptionHelp.GenerateException( this,"Dispose",ex);
			}
		}
		#endregion

		#region InitializeComponent
		/// <summary>
		/// Creates the button and both labels, names them and sets the fixed 640x28 size that
		/// _positionButtonAndLabels later divides up.
		/// </summary>
		private void InitializeComponent() 
		{
			try
			{
				_scopeHeaderLabel = new TpsLabel();
				_scopeLabel = new TpsLabel();
				_changeScopeButton = new DRAVEVIO.Robotics.Tps.Windows.Forms.Button();

				_changeScopeButton.Name = "PrgDataScpListBtn";	// don't translate
				_changeScopeButton.Text = _stChangeScope;
				_changeScopeButton.Click += new EventHandler(_onBtnClick);
				_scopeHeaderLabel.Name = "PrgDataScpHeaderLbl";	// don't translate
				_scopeHeaderLabel.Text = _tpsRM.GetString("VIEWRDA_TXT_SCOPEH");
				_scopeHeaderLabel.Font = TpsFont.Font10;
				_scopeLabel.Name = "PrgDataScpLbl";	// don't translate
				_scopeLabel.Font = TpsFont.Font10b;
				_changeScopeButton.Parent = this;
				_scopeHeaderLabel.Parent = this;
				_scopeLabel.Parent = this;
				this.Size = new Size(640,28);
				_scopeLabel.BringToFront();
			}
			catch(System.Exception ex)
			{
				ExceptionHelp.GenerateException( this,"InitializeComponent",ex);
			}
		}
		#endregion
		#endregion
	}	// class
}	// namespace
