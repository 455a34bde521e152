/*
 * Hosts a teach-pendant dialog for browsing and maintaining RAPID data. The user picks a scope in
 * the scope panel and then a data type, and the instance list for that type replaces the types
 * list in the same place. From the instance list, child dialogs edit values, edit declarations,
 * add, delete, duplicate, calibrate tool or work-object data, or modify positions. Each dialog's
 * Closed handler reloads the list and sets _activeControl back to it, and _activeControl decides
 * which child receives ITacActivation calls. Controller state and operating-mode events are
 * marshalled onto the UI thread and switch the instance list between editable and read-only
 * states. While the view is deactivated, a program-change subscription on the scope's task sets
 * _bUpdate.
 */
using System;
using System.Text;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Resources;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Dcl.Rapid;
using DRAVEVIO.Robotics.Tps.Controls;
using DRAVEVIO.Robotics.Taf.Base;

namespace DRAVEVIO.Robotics.Tps.Views
{  
	/// <summary>
    /// This is a callibration view where data instances can be modified / deleted / added / copied / changed.
	/// This viewer uses the RapidDataBrowser class.
	/// In addition a Task is kept in an internal variable to be able to listen
	/// for program changes.
	/// </summary>
    [TacStartPanelInfo("VIEWRDA_TXT_ABBMENU", "TpsViewRapidData.dll", "DRAVEVIO.Robotics.Tps.Views.TpsViewRapidData", ImagePath = "tpu-rapidData32.png", ItemTag = TacStartPanelItemTag.RapidData)]
    [Tac(TacContainerType.Dynamic, "VIEWRDA_TXT_TASKBAR", "tpu-rapidData16.png")]
    public class TpsViewRapidData : GTPUMasterDialog, DRAVEVIO.Robotics.Taf.Base.ITacActivation, DRAVEVIO.Robotics.Taf.Base.ITacSetup
    {
    	/// <summary>
		/// Filter question filter break point
		/// </summary>
		private const int _FILTERBREAKPOINT = 500;

		/// <summary>
		/// The known state values for the class.  The manual full speed state is only valid
		/// if the operating mode is Manual at the time of initialization.
		/// </summary>
		private enum InternalState
		{
			/// <summary>
			/// Editable state, used when the controller is in a manual mode other than
			/// ManualFullSpeed.
			/// </summary>
			Normal,
			Auto,
			ManualFullSpeed,
			/// <summary>
			/// Once set, only a change to Auto mode moves the view out of this state, because
			/// _dclController_OperatingModeChange skips inNormal while it holds.
			/// </summary>
			SystemFailure
		};

        /// <summary>
		/// The task needed in order to install a callback for program changed
		/// </summary>
		private Task _task;

		/// <summary>
		/// The internal state the class is in. 
		/// </summary>
		private InternalState _internalState;

		/// <summary>
		/// The controller of the system
		/// </summary>
		private Controller _dclController;

		/// <summary>
		/// The TPS system setting service
		/// </summary>
		private DRAVEVIO.Robotics.Tps.Settings.TpsFPSystemSettings _fpSystemSetting;

		/// <summary>
		/// The Resource Manager for the TPS
		/// </summary>
		private TpsResourceManager _tpsRM;

		/// <summary>
		/// A rapid data browser class
		/// </summary>
		private RapidDataBrowser _rdBrowser;

		/// <summary>
		/// A scope browser class
		/// </summary>
		private ScopeBrowser _scopeBrowser;

		/// <summary>
		/// Control that fasilitates scope selection.
		/// </summary>
		private TpsCtrlScopePanel _ctrlScopePanel;

		/// <summary>
		/// Control that fasilitates data Type viewing
		/// </summary>
		private TpsCtrlRapidDataTypes _ctrlRdTypes;

		/// <summary>
		/// Control that fasilitates data Instance viewing
		/// </summary>
		private TpsCtrlRapidDataInstances _ctrlRdInstances;

		/// <summary>
		/// Control that fasilitates editing of data Instance values
		/// </summary>
		private TpsCtrlRapidDataEditValue _ctrlRdEditvalue;

		/// <summary>
		/// Control that fasilitates editing of data Instance declarations
		/// </summary>
		private TpsCtrlRapidDataEditDeclaration _ctrlRdEditDeclaration;

		/// <summary>
		/// Control that fasilitates addition of data Instances
		/// </summary>
		private TpsCtrlRapidDataAdd _ctrlRdAddInstance;

		/// <summary>
		/// Control that fasilitates editing of arrayelements
		/// </summary>
		private TpsCtrlRapidDataArrayElements _ctrlRdArrayElements;

		/// <summary>
		/// The label of active filter
		/// </summary>
		private Label _lbActFilter;

		/// <summary>
		/// The label of looking for filter question
		/// </summary>
		private TpsLabel _lblRegExp;

		/// <summary>
		/// A boolean that tells us if data instances control is visible
		/// </summary>
		private bool _ctrlRdInstancesVisible;

		/// <summary>
		/// Used to store which control is due for an update.
		/// </summary>
		private Control _activeControl;

		/// <summary>
		/// The label explaining messages for the active controls.
		/// </summary>
		private Label _descLabel;
		
		/// <summary>
		/// The data being used when doing a dublicate instance
		/// </summary>
        private RapidData sourceData;
		
		/// <summary>
		/// The data being copy to when doing a dublicate instance
		/// </summary>
        private RapidData newRapidData;

        /// <summary>
        /// AlphaPad used when inserting name for dublicated data instance 
        /// </summary>
        private AlphaPad aPad;

        /// <summary>
        /// Captions of the filter question's two buttons; _onFilterQuestionClosed treats a press as
        /// "filter" only when its text equals element 1.
        /// </summary>
        private string[] _fQBtns;
        /// <summary>
        /// Format string for the filter question; {0} receives the instance count.
        /// </summary>
        private string _filterQuestion;
        private string _fQCaption;
        
        /// <summary>
        /// Passed to _ctrlRdTypes.ShowMe to choose whether the types list reloads; scope and
        /// program changes set it and Activate clears it.
        /// </summary>
        private bool _bUpdate;
        /// <summary>
        /// Checked in _onProgramChanged to skip setting _bUpdate; Deactivate and _onProgramChanged
        /// both reset it to false.
        /// </summary>
        private bool _bSetUpEvent;
        /// <summary>
        /// Becomes false for the rest of this view's life once the user ticks the check mark in a
        /// ModPos dialog.
        /// </summary>
        private bool _displayModPosWarning = true; // To prevent the Modpos warning to be displayed more than once

		/// <summary>
		/// default constructor. 
		///  
		/// </summary>
		public TpsViewRapidData() : base()
		{ 
			// Every failure in construction is routed through ExceptionHelp and tagged with this
			// view's name.
			try
			{   
				// Created first because the message boxes shown below need its strings.
				_tpsRM = new TpsResourceManager();
				// Sets the view size to 640 by 390 before any child control is placed.
				InitializeComponent();
				_dclController = new Controller();
				if (_dclController != null)
				{   
                    // In system failure no browsers or child controls are built and _activeControl
                    // stays null, so Activate does little beyond Refresh and RemoveTask.
                    if (_dclController.State == Controller.StateType.SystemFailure)
                    { 
						_internalState = InternalState.SystemFailure;
						GTPUMessageBox.Show(this, null, _tpsRM.GetString("COMMON_TXT_INSYSTEMFAILURE"),
							_tpsRM.GetString("COMMON_TXT_INSYSTEMFAILURETITLE"),
							MessageBoxIcon.Exclamation, null);
                    }
                    else
                    {
                        // This settings object is later handed to the instance list when
                        // _createTpsCtrlRapidDataIntances builds it.
                        _fpSystemSetting = new Robotics.Tps.Settings.TpsFPSystemSettings(string.Empty);
                        _rdBrowser = new RapidDataBrowser();
                        _scopeBrowser = new ScopeBrowser();
                        InitializeComponent();
                        // Needs _rdBrowser and _tpsRM to exist already, because the types control
                        // is built on the browser and the labels read resource strings.
                        _createControls();
                        // With no task the message box's handler, _closeViewRapidData, closes the
                        // view when the user answers. The controller events are not subscribed on
                        // this path.
                        if (_ctrlScopePanel.NoOfTasks < 1)
                        { 
                            GTPUMessageBox.Show(this, new MessageBoxEventHandler(_closeViewRapidData),
                                _tpsRM.GetString("VIEWRCO_TXT_NOTASKMSG"),
                                _tpsRM.GetString("COMMON_TXT_NOTASKCAP"),
                                MessageBoxIcon.Exclamation,
                                MessageBoxButtons.OK);
                        }
                        else
                        {             
                            // The order of these captions matters, because _onFilterQuestionClosed
                            // compares the answer with element 1.
                            _fQBtns = new string[2];
                            _fQBtns[0] = _tpsRM.GetString("VIEWRDA_TXT_FILTQUESTBTNALL");
                            _fQBtns[1] = _tpsRM.GetString("VIEWRDA_TXT_FILTQUESTBTNFILT");
                            _filterQuestion = _tpsRM.GetString("VIEWRDA_TXT_FILTERQUESTION");
                            _fQCaption = _tpsRM.GetString("VIEWRDA_TXT_FILTQUESTCAPT"); 
                            // Starts as Normal and is then overridden by the current mode.
                            // _ctrlRdInstances is still null at this point, so the state is
                            // carried over later by the switch in _createTpsCtrlRapidDataIntances.
                            _internalState = InternalState.Normal;
                            if (_dclController.OperatingMode == Controller.OperatingModeType.Auto)
                            {
                                _internalState = InternalState.Auto;
                                if (_ctrlRdInstances != null)
                                {
                                    _ctrlRdInstances.State = TpsCtrlRapidDataInstances.InternalState.ReadOnlyAuto;
                                }
                            }
                            if (_dclController.OperatingMode == Controller.OperatingModeType.ManualFullSpeed)
                            {
                                _internalState = InternalState.ManualFullSpeed;
                                if (_ctrlRdInstances != null)
                                {
                                    _ctrlRdInstances.State = TpsCtrlRapidDataInstances.InternalState.ManualFullSpeed;
                                }
                            }
                            // Subscribed only after the initial state is known. Dispose
                            // unsubscribes both handlers before disposing the controller.
                            _dclController.StateChange += new Controller.StateChangeHandler(_dclController_StateChange);
                            _dclController.OperatingModeChange +=new Controller.OperatingModeChangeHandler(_dclController_OperatingModeChange);
                        }
                    }
				}
				else
				{
					DclConsole.WriteLine("TpsViewRapidData: Dcl.Controller is null");
				}
                DclConsole.WriteLine("[TpsViewRapidData]: Constructor finsished");
             }
			catch (GeneralException e)
			{
                // Controller-layer GeneralExceptions go to ReThrowException and any other
                // exception goes to GenerateException.
                ExceptionHelp.ReThrowException(this, "TpsViewRapidData", e);
			}
			catch (Exception e)
			{
                ExceptionHelp.GenerateException(this, "TpsViewRapidData", e);
			}
		}

        /// <summary>
        /// Disposes all possible controls that can exist on this view because
        /// of that different system state is changed.
        /// </summary>
        private void disposeAllPossibleControlsBecauseOfSystemStateChange()
        {
            try
            {
                // Each member is disposed if set and then nulled. Later null checks, such as the
                // one in _onAddDataInstanceClick, therefore build a fresh dialog on the next use.
                if (_ctrlRdAddInstance != null)
                {
                    _ctrlRdAddInstance.Dispose();
                }
                _ctrlRdAddInstance = null;

                if (_ctrlRdEditvalue != null)
                {
                    _ctrlRdEditvalue.Dispose();
                }
                _ctrlRdEditvalue = null;

                if (_ctrlRdEditDeclaration != null)
                {
                    _ctrlRdEditDeclaration.Dispose();
                }
                _ctrlRdEditDeclaration = null;

                if (_ctrlRdArrayElements != null)
                {
                    _ctrlRdArrayElements.Dispose();
                }
                _ctrlRdArrayElements = null;

                // The duplication state (source, copy and AlphaPad) is released here too, so a
                // copy in progress is dropped when the system state changes.
                if (sourceData != null)
                { 
                    sourceData.Dispose();
                }
                sourceData = null;

                if (newRapidData != null)
                {
                    newRapidData.Dispose();
                }
                newRapidData = null;

                if (aPad != null)
                {
                    aPad.Dispose();
                }
                aPad = null;
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "Dispose", e);
            }

            
        }

		/// <summary>
		/// Only SystemFailure is acted on and other state values are ignored. Invoke runs
		/// inSystemFailure on the view's UI thread, because the handler touches controls.
		/// </summary>
		private void _dclController_StateChange(object sender, Controller.StateTypeArgs state)
		{
			try
			{
                if (state.State == Controller.StateType.SystemFailure)
				{
                    this.Invoke(new EventHandler(inSystemFailure));
				}
			}
			catch (Exception e)
			{
                ExceptionHelp.GenerateException(this, "_dclController_StateChange", e);
			}
		}

        /// <summary>
        /// Handles Filter filter events
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _onFilterButtonClick(object sender, EventArgs e)
        {
            // Copies the instance list's current filter string into the label at (380, 27) and
            // raises it above the other controls so it stays visible.
            try
            {                                       
                _lblRegExp.Text = _ctrlRdInstances._filterPnl.FilterString;
                _lblRegExp.Visible = true;
                _lblRegExp.BringToFront();               
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "_onDeleteDataInstanceClick", ex);
            }
        }
        
		/// <summary>
		/// Auto always leads to inAuto. Any other mode leads to inNormal unless the view is in
		/// SystemFailure, in which case nothing changes.
		/// </summary>
		private void _dclController_OperatingModeChange(object sender, Controller.OperatingModeTypeArgs mode)
		{
			try
			{
                if (mode.OperatingMode == Controller.OperatingModeType.Auto)
				{
					this.Invoke(new EventHandler(inAuto));
				}
                else if (_internalState != InternalState.SystemFailure)
				{
					this.Invoke(new EventHandler(inNormal));
				}
			}
			catch (Exception e)
			{
                ExceptionHelp.GenerateException(this, "_dclController_OperatingModeChange", e);
			}
		}

		private void inAuto(object sender, EventArgs e)
		{
			try
			{
                // Set before the cleanup so that an instance list created afterwards by
                // _createTpsCtrlRapidDataIntances also starts as ReadOnlyAuto.
                _internalState = InternalState.Auto;
                
                // Drops any open editing dialogs and duplication state, so nothing editable
                // remains while the list is read-only.
                disposeAllPossibleControlsBecauseOfSystemStateChange();
                if (_ctrlRdInstances != null)
                {
                    _ctrlRdInstances.State = TpsCtrlRapidDataInstances.InternalState.ReadOnlyAuto;
                }
                this.Refresh();
            }
			catch (Exception ex)
			{
                ExceptionHelp.HandleException(this, "inAuto", ex);
			}
		}

		private void inSystemFailure(object sender, EventArgs e)
		{
			try
			{
				// Set first so that _dclController_OperatingModeChange stops calling inNormal from
				// now on.
				_internalState = InternalState.SystemFailure;

                // Same cleanup as inAuto, after which the list is put in its read-only failure
                // state.
                disposeAllPossibleControlsBecauseOfSystemStateChange();
                if (_ctrlRdInstances != null)
                {
                    _ctrlRdInstances.State = TpsCtrlRapidDataInstances.InternalState.ReadOnlySystemFailure;
                }
                this.Refresh();
            }
			catch (Exception ex)
			{
				ExceptionHelp.HandleException(this, "inSystemFailure", ex);
			}
		}

		private void inNormal(object sender, EventArgs e)
		{
			try
			{
                // The new mode is read from the controller rather than from the event arguments,
                // which are not passed through Invoke. For example, a switch to ManualFullSpeed
                // ends in the ManualFullSpeed state and any other non-Auto mode ends in Normal.
                _internalState = InternalState.Normal;
                if (_dclController.OperatingMode == Controller.OperatingModeType.ManualFullSpeed)
                {
                    _internalState = InternalState.ManualFullSpeed;
                }
                if (_ctrlRdInstances != null)
                {
                    _ctrlRdInstances.State = _internalState == InternalState.ManualFullSpeed ?
                        TpsCtrlRapidDataInstances.InternalState.ManualFullSpeed : TpsCtrlRapidDataInstances.InternalState.Normal;
                }
                this.Refresh();
            }
			catch (Exception ex)
			{
                ExceptionHelp.HandleException(this, "inNormal", ex);
			}
		}

		/// <summary>
		/// This method is called when Closed event on _ctrlRdEditDeclaration is Raised.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void _onTpsCtrlRapidDataEditDeclaration_Closed(object sender, EventArgs e)
		{
			try
			{
				// The sender is the shared declaration dialog created in
				// _onChangeDataInstanceClick.
				TpsCtrlRapidDataEditDeclaration ctrl = sender as TpsCtrlRapidDataEditDeclaration;
				if(ctrl.DialogResult == DialogResult.OK)
				{
					// When the dialog reports a RapidDataInfo, the list reopens on that instance
					// name. Otherwise the list just reloads for the selected type.
					if (ctrl.RapidDataInfo != null)
					{
						_ctrlRdInstances.ShowMe( ctrl.RapidDataInfo.Name, _ctrlRdTypes.SelectedDataType.Name, _ctrlScopePanel.Scope, this);
					}
					else
					{  
						_ctrlRdInstances.ShowMe(_ctrlRdTypes.SelectedDataType.Name, _ctrlScopePanel.Scope, this);
					}
				}
				// Control returns to the instance list whether the dialog was confirmed or
				// cancelled.
				_activeControl = _ctrlRdInstances;
			}
			catch (Exception ex)
			{
				ExceptionHelp.HandleException(this, "_onTpsCtrlRapidDataEditDeclaration_Closed", ex);
			}

		}

		/// <summary>
		/// This method is called when Closed event on _ctrlRdEditvalue is Raised.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void _onTpsCtrlRapidDataEditValue_Closed(object sender, EventArgs e)
		{
			try
			{
				// The same edit dialog serves plain instances and array elements. The selected
				// instance's IsArray flag tells which control gets the new value and becomes
				// active again.
				if (((TpsCtrlRapidDataEditValue)sender).DialogResult == DialogResult.OK)
				{
					if (_ctrlRdInstances.SelectedRapidDataIntance.IsArray)
					{
						// Writes the confirmed text into the array element chosen in
						// _onSelectedArrayElementChanged.
						_ctrlRdArrayElements.UpdateSelectedElement(_ctrlRdEditvalue.NewValueAsString);
						_activeControl = _ctrlRdArrayElements;
					}
					else
					{
														
						_ctrlRdInstances.UpdateSelectedInstance(_ctrlRdEditvalue.NewValueAsString);
						_activeControl = _ctrlRdInstances;
					}
				}
				else
				{
					if (_ctrlRdInstances.SelectedRapidDataIntance.IsArray)
					{
						_activeControl = _ctrlRdArrayElements;
					}
					else
					{
						_activeControl = _ctrlRdInstances;
					}
				}
			}
			catch (Exception ex)
			{
				ExceptionHelp.HandleException(this, "_onTpsCtrlRapidDataEditValue_Closed", ex);
			}
		}

		/// <summary>
		/// This method is called when Closed event on _ctrlRdDelete is Raised.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void _onTpsCtrlRapidDataDeleteClosed(object sender, EventArgs e)
		{
			try
			{
				// The list is reloaded only after a confirmed delete, so the removed instance
				// disappears.
				if (((TpsCtrlRapidDataDelete)sender).DialogResult == DialogResult.OK)
				{
					_ctrlRdInstances.ShowMe(_ctrlRdTypes.SelectedDataType.Name, _ctrlScopePanel.Scope, this);
				}
				// A new delete dialog is built for each click in _onDeleteDataInstanceClick, so it
				// is disposed here once closed.
				_activeControl = _ctrlRdInstances;
				((TpsCtrlRapidDataDelete)sender).Dispose();
			}
			catch (Exception ex)
			{
				ExceptionHelp.HandleException(this, "_onTpsCtrlRapidDataDeleteClosed", ex);
			}
		}

		/// <summary>
		/// Handles delete sata instance event from control
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void _onDeleteDataInstanceClick(object sender, EventArgs e)
		{
			try
			{
                // Built around the currently selected instance. Its Closed handler reloads the
                // list and disposes it.
                TpsCtrlRapidDataDelete ctrl = new TpsCtrlRapidDataDelete(_ctrlRdInstances.SelectedRapidDataIntance);
                ctrl.Closed +=new EventHandler(_onTpsCtrlRapidDataDeleteClosed);
                ctrl.ShowMe(this);
			}
			catch (Exception ex)
			{
				ExceptionHelp.HandleException(this, "_onDeleteDataInstanceClick", ex);
			}
		}

		/// <summary>
		/// Handles Add data instance event from control
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void _onAddDataInstanceClick(object sender, EventArgs e)
		{
			// Declared outside the try so that both catch blocks can name the module in their
			// error messages.
			string declModuleUrl = string.Empty;
			try
			{
                // The add dialog is created once and reused, and its Closed handler is attached
                // only at creation so it never runs twice per close.
                if (_ctrlRdAddInstance == null)
                {  
			        _ctrlRdAddInstance = new TpsCtrlRapidDataAdd();
			        _ctrlRdAddInstance.Closed += new EventHandler(_onTpsCtrlRapidDataAddClosed);
                }
                // Make sure that the declaration module isn't write protected:
                declModuleUrl = TpsCtrlRapidDataAdd.GetValidDeclaringModule(_ctrlScopePanel.Scope.Url);
				// An empty result means no writable declaring module was found for the scope, so
				// the user gets an error instead of the dialog.
				if (declModuleUrl != string.Empty)
				{    
					// The dialog is given the selected type name, the target module URL and the
					// type's own URL.
					_ctrlRdAddInstance.Init(_ctrlRdTypes.SelectedDataType.Name, declModuleUrl, _ctrlRdTypes.SelectedDataType.Url);
					_ctrlRdAddInstance.ShowMe(this);
					_activeControl = _ctrlRdAddInstance;
				}
				else
				{
					GTPUMessageBox.Show(this, null, _tpsRM.GetString("VIEWRDA_TXT_RDATANOWRITEABLEMDL"),
								_tpsRM.GetString("VIEWRDA_TXT_RDATAHANDLINGERRORTITLE"),
								MessageBoxIcon.Error, MessageBoxButtons.OK);
				}
			}
			catch(GeneralException ge)
			{
                // The exception's HResult is compared as a ReturnCodeRobAPI value to choose
                // between the uncalibrated-mechanism message and the generic create-error message.
                ReturnCodeRobAPI hres = (ReturnCodeRobAPI)ge.HResult;
				if ( hres == ReturnCodeRobAPI.UninitError) // HRESULT_Robapi_NO_MECH_UNIT_SELECTED 
				{
					GTPUMessageBox.Show(this, null, _tpsRM.GetString("VIEWRDA_TXT_MECH_UNCALIB"),
						_tpsRM.GetString("VIEWRDA_TXT_RDATAHANDLINGERRORTITLE"),
						MessageBoxIcon.Error, MessageBoxButtons.OK);			
				}
				else
				{
					// The generic message is formatted with the type name and the module URL,
					// which may still be empty if GetValidDeclaringModule itself failed.
					GTPUMessageBox.Show(this, null, string.Format(_tpsRM.GetString("VIEWRDA_TXT_RDATACREATEERROR"), 
						_ctrlRdTypes.SelectedDataType.Name, declModuleUrl),
						_tpsRM.GetString("VIEWRDA_TXT_RDATAHANDLINGERRORTITLE"),
						MessageBoxIcon.Error, MessageBoxButtons.OK);	
				}
				_activeControl = _ctrlRdInstances;
			}
            catch (Exception ee)
			{
                // Any other failure is traced and reported with the same create-error message, and
                // focus returns to the instance list.
                ExceptionHelp.TraceHandledSystemExceptions(this, "_onAddDataInstanceClick", ee);
				GTPUMessageBox.Show(this, null, string.Format(_tpsRM.GetString("VIEWRDA_TXT_RDATACREATEERROR"),
					_ctrlRdTypes.SelectedDataType.Name, declModuleUrl),
					_tpsRM.GetString("VIEWRDA_TXT_RDATAHANDLINGERRORTITLE"),
					MessageBoxIcon.Error, MessageBoxButtons.OK);
				_activeControl = _ctrlRdInstances;
			}
		}

		/// <summary>
		/// This method is called when Closed event on _ctrlRdAddInstance is Raised.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void _onTpsCtrlRapidDataAddClosed(object sender, EventArgs e)
		{
			try
			{
				// Reads the reused field rather than the sender; both refer to the same dialog.
				if (_ctrlRdAddInstance.DialogResult == DialogResult.OK)
				{
					// Reopens the list positioned on the newly added instance's name.
					_ctrlRdInstances.ShowMe(_ctrlRdAddInstance.RapidDataInfo.Name, _ctrlRdTypes.SelectedDataType.Name, _ctrlScopePanel.Scope, this);
				}
				_activeControl = _ctrlRdInstances;
			}
			catch (Exception ex)
			{
				ExceptionHelp.HandleException(this, "_onTpsCtrlRapidDataAddClosed", ex);
			}
		}

		/// <summary>
		/// Handles Change data instance event from control
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void _onChangeDataInstanceClick(object sender, EventArgs e)
		{
			try
			{
				// Created once and reused; the Closed handler is attached only here.
				if (_ctrlRdEditDeclaration == null)
				{
					_ctrlRdEditDeclaration = new TpsCtrlRapidDataEditDeclaration();
					_ctrlRdEditDeclaration.Closed += new EventHandler(_onTpsCtrlRapidDataEditDeclaration_Closed);
				}
				// Init is called on every click so the reused dialog always shows the currently
				// selected instance.
				_ctrlRdEditDeclaration.Init(_ctrlRdInstances.SelectedRapidDataIntance);
				_ctrlRdEditDeclaration.ShowMe(this);
				_activeControl = _ctrlRdEditDeclaration;
			}
			catch (Exception ex)
			{
				ExceptionHelp.HandleException(this, "_onChangeDataInstanceClick", ex);
			}
		}

        /// <summary>
        /// Runs before the AlphaPad closes. Setting e.Cancel keeps the pad open so the user can
        /// correct the name.
        /// </summary>
        private void aPad_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                if (aPad.DialogResult == DialogResult.OK)
                {
                    // Finds the first run that starts with a letter and continues with word
                    // characters. The name is rejected when that match is not the whole text:
                    // "1abc" matches "abc" and is rejected, while "tool_2" matches whole and is
                    // accepted. Empty text passes this check.
                    Match m = Regex.Match(aPad.SelectedText, @"[a-zA-Z]+\w*");
                    if (m.Value != aPad.SelectedText && aPad.SelectedText != string.Empty)
                    {
                        GTPUMessageBox.Show(this, null, _tpsRM.GetString("VIEWRDA_TXT_INVCOPYNAME"),
                            _tpsRM.GetString("VIEWRDA_TXT_INVCOPYCAP"), MessageBoxIcon.Error, MessageBoxButtons.OK);
                        e.Cancel = true;
                    }
                    else
                    {
                        using (Rapid rapidSymbols = new Rapid())
                        {
                            // The new symbol's URL is built in the source's parent by keeping
                            // everything up to and including the last '/'. For example,
                            // "A/B/tool1" with the text "tool2" gives "A/B/tool2".
                            string symUrl = sourceData.RapidDataInfo.Url.Substring(0, sourceData.RapidDataInfo.Url.LastIndexOf('/') + 1) + aPad.SelectedText;
                            // A name already in use in that parent is refused and the pad stays
                            // open.
                            if (rapidSymbols.RobSymbolExist(symUrl))
                            {
                                GTPUMessageBox.Show(this, null, String.Format(_tpsRM.GetString("VIEWRDA_TXT_INSTEXIST"), aPad.SelectedText),
                                    _tpsRM.GetString("VIEWRDA_TXT_INVCOPYCAP"), MessageBoxIcon.Error, MessageBoxButtons.OK);
                                e.Cancel = true;
                            }
                        }
                    }     
                }             		 
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "aPad_Closing", ex);
            }
        }

        private void aPad_Closed(object sender, EventArgs e)
        {
            try
            {
                // Reached only after aPad_Closing has let the close through, so on OK the name has
                // already passed both checks.
                if (aPad.DialogResult == DialogResult.OK)
                {
                    // The name is stored before the pad is disposed and nulled.
                    // _createCopyInstance then opens the write dialog, whose Closed handler
                    // releases sourceData and newRapidData.
                    newRapidData.Name = aPad.SelectedText;
                    aPad.Dispose();
                    aPad = null;
                    _createCopyInstance();
                        
                }
                else
                {
                    // On cancel, all three copy objects are released and nulled, ending the
                    // duplication.
                    if (sourceData != null)
                    {
                        sourceData.Dispose();                           
                    }
                    sourceData = null;
                    if (newRapidData != null)
                    {
                        newRapidData.Dispose();
                    }
                    newRapidData = null;
                    if (aPad != null)
                    {
                        aPad.Dispose();
                    }
                    aPad = null;                   					
                } 
            }
            catch (GeneralException)
            {
                // A GeneralException here, including one coming out of _createCopyInstance,
                // releases the whole copy state without showing a message.
                if (sourceData != null)
                {
                    sourceData.Dispose();
                    sourceData = null;
                }
                if (newRapidData != null)
                {
                    newRapidData.Dispose();
                    newRapidData = null;
                }
                if (aPad != null)
                {
                    aPad.Dispose();
                }
                aPad = null;  
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "aPad_Closed", ex);
            }
        }

		/// <summary>
		/// Handles Dublicate data instance event from control
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void _onDublicateDataInstanceClick(object sender, EventArgs e)
		{
			try
			{
				// Wraps the selected instance; this object stays alive until the copy ends in
				// _onRdWRiteClosed, aPad_Closed or a state change.
				sourceData = new RapidData(_ctrlRdInstances.SelectedRapidDataIntance); 
				
				// Both positions start empty and are filled from the source module's declaration
				// of the symbol.
				TextPos declPos = TextPos.Empty;
				TextPos inilPos = TextPos.Empty;
 
				// The declaration text position is looked up in the module that declares the
				// source. The copy is created with declPos, so its declaration is placed at the
				// source's position.
				using (Module decl = new Module(ModuleInfo.CreateFromUrl(sourceData.ModuleUrl)))
				{ 
					// We already know that it is a data symbol, 
					// So there is no need for extra error checking.
					decl.GetSymbolDeclaration(sourceData.RapidDataInfo.Url, out declPos, out inilPos);    
				}
				
				if (sourceData.RapidDataInfo.IsArray)
				{
					// Array data keeps the source's dimensions so the copy has the same shape.
					newRapidData = new RapidArrayData(sourceData.RapidDataInfo.DataType, sourceData.ParentUrl, sourceData.RapidDataInfo.Dimensions, declPos);
				}
				else
				{
					// Created with an empty name; the name the new object reports is offered as
					// the AlphaPad's starting text below.
					newRapidData = new RapidData(sourceData.RapidDataInfo.DataType, sourceData.ParentUrl, string.Empty, declPos);
				}
				aPad = new AlphaPad();
				// The pad's title is formatted with the source instance's name.
				aPad.Text = String.Format(_tpsRM.GetString("WIEVRDA_TXT_COPYAPADCAPT"), sourceData.Name);
				aPad.SelectedText = newRapidData.Name;
                // Closing validates the typed name and Closed commits it, so the two handlers run
                // in that order for one duplication.
                aPad.Closing += new System.ComponentModel.CancelEventHandler(aPad_Closing);
				aPad.Closed += new System.EventHandler(aPad_Closed);
				aPad.ShowMe(this);				
			}
			catch (GeneralException)
			{
				// When construction fails, whatever was created is released so no half-built copy
				// is left behind.
				if (sourceData != null)
				{
					sourceData.Dispose();
					sourceData = null;
				}
                if (newRapidData != null)
                {
                    newRapidData.Dispose();
                    newRapidData = null;
                }
			}
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "_onDublicateDataInstanceClick", ex);
            }
		}

        private void _onRdWRiteClosed(object sender, EventArgs e)
        {
            try
            {
                // After a confirmed write, the list reopens on the copy's name.
                if (((TpsCtrlRapidDataWrite)sender).DialogResult == DialogResult.OK)
                {
                    _ctrlRdInstances.ShowMe(newRapidData.Name, _ctrlRdTypes.SelectedDataType.Name, _ctrlScopePanel.Scope, this);
                }
                // In every outcome the write dialog and both data objects are disposed and nulled,
                // which completes the duplication.
                _activeControl = _ctrlRdInstances;                    
                ((TpsCtrlRapidDataWrite)sender).Dispose();
                sourceData.Dispose();
                sourceData = null;
                newRapidData.Dispose();
                newRapidData = null;
            }
            catch (Exception ex)
            {
                    ExceptionHelp.HandleException(this, "_onRdWRiteClosed", ex);
            }
        }

		/// <summary>
		/// Method handles defining events from RAPID data instances control.
		/// It defines the tool orwobjdata accordingly to selected instance
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void _onDefineDataInstanceClick(object sender, EventArgs e)
		{
			try
			{
				// Only tooldata and wobjdata have calibration dialogs; any other type does
				// nothing.
				switch (_ctrlRdInstances.SelectedRapidDataIntance.DataType)
				{
					case "tooldata":
                        DRAVEVIO.Robotics.Tps.Calibration.TpsCtrlToolCalib toolcalib = new DRAVEVIO.Robotics.Tps.Calibration.TpsCtrlToolCalib();
						// Tool calibration opens only when the mechanical unit the tool needs is
						// active. Otherwise the dialog is disposed and the user is told which tool
						// could not be defined.
						if (toolcalib.CorrectMechUnitActive(_ctrlRdInstances.SelectedRapidDataIntance))
						{
							toolcalib.Closed += new EventHandler(_onRapidDataCalibClosed);
							toolcalib.Init(_ctrlRdInstances.SelectedRapidDataIntance);
							toolcalib.ShowMe(this);
							// The calibration dialog becomes the active control, so view
							// activation is forwarded to it until it closes.
							_activeControl = toolcalib;
						}
						else
						{
                            if (toolcalib != null)
                            {
                                toolcalib.Dispose();
                            }
                            toolcalib = null;
							GTPUMessageBox.Show(this, null, string.Format(_tpsRM.GetString("VIEWRDA_TXT_TOOLDEFACTMECH"), _ctrlRdInstances.SelectedRapidDataIntance.Name),
								_tpsRM.GetString("VIEWRDA_TXT_TOOLDEFACTMECHCAPT"), MessageBoxIcon.Error, MessageBoxButtons.OK);
						}
						break;
					case "wobjdata":
                        // Work-object calibration has no mechanical-unit check before it opens.
                        DRAVEVIO.Robotics.Tps.Calibration.TpsCtrlWorkObjectCalib wobjcalib = new DRAVEVIO.Robotics.Tps.Calibration.TpsCtrlWorkObjectCalib();
						wobjcalib.Closed += new EventHandler(_onRapidDataCalibClosed);
						wobjcalib.Init(_ctrlRdInstances.SelectedRapidDataIntance);
						wobjcalib.ShowMe(this);
						_activeControl = wobjcalib;
						break;
					default:
						break;
				}
			}
			catch (Exception ex)
			{
				ExceptionHelp.HandleException(this, "_onDefineDataInstanceClick", ex);
			}
		}
		
		/// <summary>
		/// Method that is called when calibration dialog is closed.
		/// This is independent of wich dialog closed.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void _onRapidDataCalibClosed(object sender, EventArgs e)
		{
			try
			{ 
                // Dialog is no longer needed so dispose it.
				(sender as GTPUMasterDialog).Dispose();
				// Reloads the list so that values changed by the calibration are shown.
				_ctrlRdInstances.ShowMe(_ctrlRdTypes.SelectedDataType.Name, _ctrlScopePanel.Scope, this);
				_activeControl = _ctrlRdInstances;
			}
			catch (Exception ex)
			{
				ExceptionHelp.HandleException(this, "_onRapidDataCalibClosing", ex);
			}
		}

        /// <summary>
        /// Method handles ModifyPosition event from RAPID data instances control.
        /// (via _ctrlRdInstances)
        /// It Modifies the target robtarget variable to the current position.
        /// </summary>
        /// <param name="sender">not used</param>
        /// <param name="e">not used</param>
        private void _onModifyPositionClick(object sender, EventArgs e)
        {
            // Declared outside the try so the catch can dispose a dialog that was built but failed
            // to start.
            TpsCtrlModPos ctrl = null; // The ModPos dialog
            try
            {
                RapidDataInfo instance = _ctrlRdInstances.SelectedRapidDataIntance;
                ctrl = new TpsCtrlModPos(instance.Url);
                // The instance's task, module and routine URLs are made absolute by prefixing the
                // controller URL, and the dialog's RAPID scope is set from them.
                ctrl.ActiveRapidScope(TaskInfo.CreateFromUrl(DclBase.ControllerUrl + "/" + instance.TaskUrl),
                    ModuleInfo.CreateFromUrl(DclBase.ControllerUrl + "/" + instance.ModuleUrl),
                    RoutineInfo.CreateFromUrl(DclBase.ControllerUrl + "/" + instance.RoutineUrl));
                ctrl.AllowDeactivatedTask = true; // We allow this view to modify positions in deactivated tasks
                ctrl.Closed += new EventHandler(_onModPosDlg_Closed);
                // The warning flag is passed so the dialog can skip its warning once the user has
                // asked for that.
                ctrl.ModPosOnSymbolUrl(this, _displayModPosWarning);
            }
            catch(Exception ex)
            {
                if (ctrl != null) { ctrl.Dispose(); }
                ctrl = null;
                ExceptionHelp.HandleException(this, "_onModifyPositionClick", ex);
            }
        }

        /// <summary>
        /// The ModPos dialog has been closed, so update the position and close the dialog.
        /// </summary>
        /// <param name="sender">The ModPos dialog.</param>
        /// <param name="e">not used</param>
        private void _onModPosDlg_Closed(object sender, EventArgs e)
        {
            TpsCtrlModPos ctrl = null; // The ModPos dialog
            try
            {
                ctrl = sender as TpsCtrlModPos;
                // The position's current value is read through the browser and pushed into the
                // list. This happens however the dialog closed.
                _ctrlRdInstances.UpdateSelectedInstance(_rdBrowser.ReadCurrentValue(_ctrlRdInstances.SelectedRapidDataIntance));
                // The flag can only go from true to false: the first time the check mark is set,
                // the warning is off for later ModPos calls.
                if (_displayModPosWarning)
                {
                    _displayModPosWarning = !ctrl.CheckMark;
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "_onModPosDlg_Closed", ex);
            }
            finally
            {
                // Disposed in finally so the dialog is released even when the refresh throws.
                if (ctrl != null) { ctrl.Dispose(); }
                ctrl = null;
            }
        }

		/// <summary>
		/// Handles viewDataTypes event from control
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void _onViewDataTypesClick(object sender, EventArgs e)
		{
			try
			{
				// The title shows the types control's message; the same text is set by
				// _ctrlRdTypes_ViewAllOrUsedChanged and _createControls.
				this.Text = $"{_tpsRM.GetString("VIEWRDA_TXT_TITLE")} - {_ctrlRdTypes.Message}";
				_descLabel.Text = _tpsRM.GetString("VIEWRDA_TXT_MSGSELDATATYPE");
				// The active-filter label is cleared because filters apply only to the instance
				// list.
				_lbActFilter.Text = string.Empty;
				// _bUpdate decides whether the types list reloads. A scope change or program
				// change since the last activation makes it true.
				_ctrlRdTypes.ShowMe(this, _bUpdate);
				_ctrlRdTypes.BringToFront();
				// Recording that the instance list is hidden changes later scope-change and
				// activation handling.
				_ctrlRdInstancesVisible = false;
				// When the scope panel was active it is deactivated before it loses that role.
				if (_activeControl == _ctrlScopePanel)
				{
					((ITacActivation)_ctrlScopePanel).Deactivate();
				}
				_activeControl = _ctrlRdTypes;
			}
			catch (Exception ex)
			{
				ExceptionHelp.HandleException(this, "_onViewDataTypesClick", ex);
			}
		}

		/// <summary>
		/// Handles editRapidData event from control
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void _onSelectedDataInstanceChanged(object sender, EventArgs e)
		{
			try
			{
				// Without edit permission the instance list shows its own no-grant message and no
				// dialog opens.
				if (_ctrlRdInstances.EditValueGranted)
				{
					if (_ctrlRdInstances.SelectedRapidDataIntance.IsArray)
					{
						// The array dialog is created once and reused.
						if (_ctrlRdArrayElements == null)
						{
							_ctrlRdArrayElements = new TpsCtrlRapidDataArrayElements();
						}
						// Both handlers are added each time the array dialog opens and removed
						// again in _onTpsCtrlRapidDataArrayElements_Closed.
						_ctrlRdArrayElements.SelectedArrayItemChanged += new EventHandler(this._onSelectedArrayElementChanged);
						_ctrlRdArrayElements.Closed += new EventHandler(_onTpsCtrlRapidDataArrayElements_Closed);
						// Init runs on every open so the reused dialog shows the current array.
						_ctrlRdArrayElements.Init(_ctrlRdInstances.SelectedRapidDataIntance);
						_ctrlRdArrayElements.ShowMe(this);
						if (_activeControl == _ctrlScopePanel)
						{
							((ITacActivation)_ctrlScopePanel).Deactivate();
						}
						_activeControl = _ctrlRdArrayElements;
					}
					else
					{
						// The value dialog is shared with array elements and created lazily by
						// _createTpsCtrlRapidDataEditValue.
						if (_ctrlRdEditvalue == null)
						{
							this._createTpsCtrlRapidDataEditValue();
						}
						_ctrlRdEditvalue.Init(_ctrlRdInstances.SelectedRapidDataIntance);
						_ctrlRdEditvalue.ShowMe(this);
						if (_activeControl == _ctrlScopePanel)
						{
							((ITacActivation)_ctrlScopePanel).Deactivate();
						}
						_activeControl = _ctrlRdEditvalue;
					}
				}
				else
				{
					_ctrlRdInstances.DisplayNoGrantMessage();
				}
			}
			catch (Exception ex)
			{
				ExceptionHelp.HandleException(this, "_onSelectedDataInstanceChanged", ex);
			}
		}

		/// <summary>
		/// handles SelectedArrayItemChanged on _ctrlRdArrayElements.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void _onSelectedArrayElementChanged(object sender, EventArgs e)
		{
			try
			{
				if (_ctrlRdEditvalue == null)
				{
					this._createTpsCtrlRapidDataEditValue();
				}
				// The chosen element's index is set on the shared value dialog and then Init is
				// called with the element's RapidDataInfo. On close,
				// _onTpsCtrlRapidDataEditValue_Closed routes the result back to the array control.
				_ctrlRdEditvalue.Indexes = _ctrlRdArrayElements.SelectedArrayItem.Element;
				_ctrlRdEditvalue.Init(_ctrlRdArrayElements.SelectedArrayItem.RapidDataInfo);
				_ctrlRdEditvalue.ShowMe(this);
				
				_activeControl = _ctrlRdEditvalue;
			}
			catch (Exception ex)
			{
				ExceptionHelp.HandleException(this, "_onSelectedArrayElementChanged", ex);
			}
		}

		/// <summary>
		/// handles Closed on _ctrlRdArrayElements.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void _onTpsCtrlRapidDataArrayElements_Closed(object sender, EventArgs e)
		{
			try
			{
				// Removing with a new delegate works because delegates compare equal by target and
				// method, which undoes the additions made in _onSelectedDataInstanceChanged.
				_ctrlRdArrayElements.SelectedArrayItemChanged -= new EventHandler(this._onSelectedArrayElementChanged);
				_ctrlRdArrayElements.Closed -= new EventHandler(_onTpsCtrlRapidDataArrayElements_Closed);
				
                _activeControl = _ctrlRdInstances;
            }
			catch (Exception ex)
			{
				ExceptionHelp.HandleException(this, "_onTpsCtrlRapidDataArrayElements_Closed", ex);
			}
		}

		/// <summary>
		/// Handles Scope change event from control
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void _onScopeChanged(object sender, EventArgs e)
		{
			try
			{
				if (_ctrlRdTypes != null)
				{
					// The types control always follows the new scope, even while it is hidden.
					_ctrlRdTypes.Scope = _ctrlScopePanel.Scope;
				}
				// The instance list is updated only while it is the visible list.
				if (_ctrlRdInstances != null && _ctrlRdInstancesVisible)
				{
					string parentUrl = string.Empty;
					// Also returns parentUrl, which is used below to count instances in the new
					// scope.
					bool typeExists = _ctrlRdInstances.TypeExistsInScope(_ctrlScopePanel.Scope, out parentUrl);
					// When the new scope is a different task that lacks this type, the view falls
					// back to the types list instead of showing an empty instance list.
					if (_ctrlScopePanel.Scope.Type == ScopeInfo.ScopeInfoType.Task && _ctrlRdInstances.Scope.TaskUrl != _ctrlScopePanel.Scope.TaskUrl && !typeExists)
					{
						_onViewDataTypesClick(this, EventArgs.Empty);
					}
					else
					{
						_ctrlRdInstances.Scope = _ctrlScopePanel.Scope;
						int numberOfInstances = 0;
						// The instances are counted only when a parent URL was found; otherwise
						// the count stays 0 and the list is refreshed directly.
						if (parentUrl != string.Empty)
						{
							numberOfInstances = _ctrlRdInstances.GetNumberOfInstances(parentUrl, _ctrlScopePanel.Scope.Url);
						}
						// More than _FILTERBREAKPOINT instances triggers the filter question: 501
						// asks first, while 500 refreshes at once.
						if (numberOfInstances > _FILTERBREAKPOINT)
						{
							this._launcFilterQuestion(numberOfInstances);
						}
						else
						{
							_ctrlRdInstances.RefreshDataInstances();
						}
					}
				}
				// Set so that the types list reloads the next time it is shown.
				_bUpdate = true;
			}
			catch (Exception ex)
			{
				ExceptionHelp.HandleException(this, "_onScopeChanged", ex);
			}
		}

		/// <summary>
		/// Handles Scope list shown event from control
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void _onScopeListShown(object sender, EventArgs e)
		{
			// The scope panel counts as active while its list is open, which makes other handlers
			// deactivate it when they take over.
			_activeControl = _ctrlScopePanel;
		}

		/// <summary>
		/// Handles Scope list closed event from control
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void _onScopeListClosed(object sender, EventArgs e)
		{
			try
			{
				// Returns focus to whichever list was showing before the scope list opened.
				if (_ctrlRdInstances != null && _ctrlRdInstancesVisible)
				{
					_activeControl = _ctrlRdInstances;
					_ctrlRdInstances.BringToFront();
				}
				else
				{
					_activeControl = _ctrlRdTypes;
					_ctrlRdTypes.BringToFront();
				}
			}
			catch (Exception ex)
			{
				ExceptionHelp.HandleException(this, "_onScopeListClosed", ex);
			}
		}
	
		/// <summary>
		/// Handles selectedRapidDataType event from control
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void _onSelectedDataTypeChanged(object sender, EventArgs e)
		{
			try
			{
				// With no type selected, only the prompt changes and the instance list is not
				// shown.
				if (_ctrlRdTypes.SelectedDataType == null)
				{
					_descLabel.Text = _tpsRM.GetString("VIEWRDA_TXT_MSGSELDATATYPE");
				}
				else
				{
					this.Text = string.Format(_tpsRM.GetString("VIEWRDA_TXT_SELECTEDTYPE"), _ctrlRdTypes.SelectedDataType.Name);
					_descLabel.Text = _tpsRM.GetString("VIEWRDA_TXT_MSGSELINSTANCE");
					_lbActFilter.Text = _tpsRM.GetString("FILTPNL_TXT_ACTFILTLBL");
					// The instance list is built on the first type selection and added to
					// MainPanel at the same place as the types list.
					if (_ctrlRdInstances == null)
					{
						_createTpsCtrlRapidDataIntances();
						MainPanel.Controls.Add(_ctrlRdInstances);
					}
					int numberOfInstances = 0;
					// A failed count is logged and treated as 0, so the list opens unfiltered
					// instead of the selection failing.
					try 
					{
						numberOfInstances = _ctrlRdInstances.GetNumberOfInstances(_ctrlRdTypes.SelectedDataType.SymbolUrl, _ctrlScopePanel.Scope.Url);
					}
					catch (GeneralException ge)
					{
						NetTrace.DebugWrite(String.Format("[TpsViewRapidData] _onSelectedDataTypeChanged: Call to GetNumberOfInstances failed. hRes = {0:x}\n", ge.HResult));
						NetTrace.DebugWrite(String.Format("[TpsViewRapidData] _onSelectedDataTypeChanged: SymbolUrl = {0}\n", _ctrlRdTypes.SelectedDataType.SymbolUrl));
						NetTrace.DebugWrite(String.Format("[TpsViewRapidData] _onSelectedDataTypeChanged: Scope.Url = {0}\n", _ctrlScopePanel.Scope.Url));
						numberOfInstances = 0;
						// ignore at this point, just open the instance view if we couldn't get the no of instances
					}
					// Above 500 instances, the user is asked whether to filter first, and showing
					// the list is deferred to _onFilterQuestionClosed.
					if (numberOfInstances > _FILTERBREAKPOINT)
					{
						this._launcFilterQuestion(numberOfInstances);	
					}
					else
					{
						// The whole type object is passed here, unlike the name-based ShowMe
						// overload used by the close handlers.
						_ctrlRdInstances.ShowMe(_ctrlRdTypes.SelectedDataType, _ctrlScopePanel.Scope, this);
						_ctrlRdInstances.BringToFront();
						_ctrlRdInstancesVisible = true;
						if (_activeControl == _ctrlScopePanel)
						{
							((ITacActivation)_ctrlScopePanel).Deactivate();
						}
						_activeControl = _ctrlRdInstances;
					}
				}
			}
			catch (Exception ex)
			{
				ExceptionHelp.HandleException(this, "_onSelectedDataTypeChanged", ex);
			}
		}
		
		private void _launcFilterQuestion(int numberOfInstances)
		{
			try
			{
				// The count is formatted into the question. The two captions become the buttons,
				// and the answer goes to _onFilterQuestionClosed.
				GTPUMessageBox.Show(this, new MessageBoxEventHandler(_onFilterQuestionClosed), string.Format(_filterQuestion, numberOfInstances.ToString()),
					_fQCaption, MessageBoxIcon.Question, _fQBtns);
			}
			catch (GeneralException e)
			{
                ExceptionHelp.ReThrowException(this, "_launcFilterQuestion", e);
			}
			catch (Exception e)
			{
                ExceptionHelp.GenerateException(this, "_launcFilterQuestion", e);
			}
		}
	
		private void _onFilterQuestionClosed(object sender, MessageBoxEventArgs me)
		{
			try
			{
				// Any answer other than the second caption, including the "all" button, means no
				// filter.
				bool filt = me.ButtonText == _fQBtns[1] ? true : false;
				if (_activeControl == _ctrlScopePanel)
				{
					((ITacActivation)_ctrlScopePanel).Deactivate();
				}
				// When the list is not yet showing, this is the deferred ShowMe from
				// _onSelectedDataTypeChanged, carrying the filter choice.
				if (!_ctrlRdInstancesVisible)
				{
					_ctrlRdInstances.ShowMe(_ctrlRdTypes.SelectedDataType, _ctrlScopePanel.Scope, this, filt);
				}
				if (filt)
				{
					// When filtering, the filter panel is brought up so the user can enter
					// criteria before the list fills.
					_ctrlRdInstances.BringFilterPanelToFront();
				}
				else
				{
					// When coming from _onSelectedDataTypeChanged the list is raised. When coming
					// from a scope change while the list was visible, it is refreshed in place.
					if (!_ctrlRdInstancesVisible)
					{
						_ctrlRdInstances.BringToFront();
					}
					else
					{
						this.Refresh();
						_ctrlRdInstances.RefreshDataInstances();
					}
				}
				// The list counts as visible and active in every branch.
				_ctrlRdInstancesVisible = true;
				_activeControl = _ctrlRdInstances;
			}
			catch (Exception ex)
			{
				ExceptionHelp.HandleException(this, "_onFilterQuestionClosed", ex);
			}
      
		}
	
	/// <summary>
	/// Callback method on program change
	/// </summary>
	/// <param name="sender"></param>
	/// <param name="e"></param>
		private void _onProgramChanged(object sender, Task.ProgramArgs e)
        {
            try
            {
                // Fires while the view is deactivated, through the task subscription made in
                // Deactivate.
                DclConsole.WriteLine("[TpsViewRapid]::_onProgramChanged()");
                // A program change means the cached types may be stale, so the types list is asked
                // to reload on its next ShowMe.
                if (!_bSetUpEvent)
                {
					_bUpdate = true;
                }
                _bSetUpEvent = false;
            }
            catch(Exception ex)
            {
                ExceptionHelp.HandleException(this, "_onProgramChanged", ex);
            }
        }
        
		/// <summary>
        /// Handles the scope not valid event from ScopeBrowser
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _onScopeNotValidAnswer(object sender, MessageBoxEventArgs e)
        {
            try
            {
                // Runs after the user acknowledges the invalid-scope message from Activate. The
                // scope falls back to the browser's default.
                _ctrlScopePanel.Scope = _scopeBrowser.DefaultScope;
                // any enabled control should be unloaded
                if (!_activeControl.Equals(_ctrlRdTypes))
                {
                    (_activeControl as TpsControl).SendToBack();
                }
                // The scope panel and the types list are brought up, and the types list becomes
                // the active control again.
                _ctrlScopePanel.BringToFront();
                _ctrlRdTypes.ShowMe(this, _bUpdate);
                _activeControl = _ctrlRdTypes;
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "_onScopeNotValidAnswer", ex);
            }
        }

        /// <summary>
        /// Handles the view all or used changed event of the data types control
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _ctrlRdTypes_ViewAllOrUsedChanged(object sender, EventArgs e)
        {
            try
            {
                // Refreshes the title when the types control switches between all and used types.
                this.Text = $"{_tpsRM.GetString("VIEWRDA_TXT_TITLE")} - {_ctrlRdTypes.Message}";
            }
            catch (Exception ex)
            { 
                ExceptionHelp.HandleException(this, "_ctrlRdTypes_ViewAllOrUsedChanged", ex);
            }
        }

        private void _createTpsCtrlRapidDataEditValue()
        {
            try
            {
                // The Closed handler is attached only here, once per dialog instance, because the
                // dialog is reused until a state change disposes it.
                _ctrlRdEditvalue = new TpsCtrlRapidDataEditValue();
                _ctrlRdEditvalue.Closed += new EventHandler(_onTpsCtrlRapidDataEditValue_Closed);
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "_createTpsCtrlRapidDataEditValue", ex);
            }
        }        

		private void _createTpsCtrlRapidDataIntances()
		{
			try
			{
				// Shares the view's browser, controller and settings with the list.
				_ctrlRdInstances = new TpsCtrlRapidDataInstances(_rdBrowser, _dclController, _fpSystemSetting);	
				_ctrlRdInstances.SelectedRapidDataInstanceChanged += new EventHandler(this._onSelectedDataInstanceChanged);
				_ctrlRdInstances.OkClick += new EventHandler(_onViewDataTypesClick);
				_ctrlRdInstances.AddClick += new EventHandler(_onAddDataInstanceClick);
				_ctrlRdInstances.DeleteClick += new EventHandler(_onDeleteDataInstanceClick);
				_ctrlRdInstances.ChangeClick += new EventHandler(_onChangeDataInstanceClick);
				_ctrlRdInstances.DublicateClick += new EventHandler(_onDublicateDataInstanceClick);
				_ctrlRdInstances.DefineClick += new EventHandler(_onDefineDataInstanceClick);
                _ctrlRdInstances.ModifyPositionClick += new EventHandler(_onModifyPositionClick);
                _ctrlRdInstances.OnFilterTextChanged += new EventHandler(_onFilterButtonClick);
                // Same size and location as the types list, so the two overlay each other and
                // BringToFront decides which one shows.
                _ctrlRdInstances.Size = new Size(640, 302);
				_ctrlRdInstances.Location = new Point(0, 65);
				// Maps the view's state onto the list's own state, so a list created after a mode
				// change starts read-only or editable as needed.
				switch (this._internalState)
				{
                    case InternalState.Auto:
                        _ctrlRdInstances.State = TpsCtrlRapidDataInstances.InternalState.ReadOnlyAuto;
                        break;
                    case InternalState.SystemFailure:
						_ctrlRdInstances.State = TpsCtrlRapidDataInstances.InternalState.ReadOnlySystemFailure;
						break;
					case InternalState.ManualFullSpeed:
						_ctrlRdInstances.State = TpsCtrlRapidDataInstances.InternalState.ManualFullSpeed;
						break;
					default:
						_ctrlRdInstances.State = TpsCtrlRapidDataInstances.InternalState.Normal;
						break;
				}
			}
			catch(GeneralException e)
			{
                ExceptionHelp.ReThrowException(this, "_createTpsCtrlRapidDataIntances", e);
			}
			catch(Exception e)
			{
                ExceptionHelp.GenerateException(this, "_createTpsCtrlRapidDataIntances", e);
			}
		}

		private void _createCopyInstance()
		{
			try
			{
				// The copy takes the source's parent, local, shared and symbol-type attributes
				// before any value is written.
				newRapidData.ParentUrl = sourceData.ParentUrl;
				newRapidData.Local = sourceData.Local;
				newRapidData.Shared = sourceData.Shared;
				newRapidData.SymbolType = sourceData.SymbolType;

				string value = string.Empty;
				// A persistent variable copies its initialised value, and every other symbol type
				// copies its current value.
				if (newRapidData.SymbolType == SymbolType.PersistentVar)
				{
					value = sourceData.Read(RapidData.ValueType.Initialized);
				}
				else
				{
					value = sourceData.Read(RapidData.ValueType.Current);
				}

				// The write dialog writes that text as the copy's current value, and
				// _onRdWRiteClosed finishes the duplication.
				TpsCtrlRapidDataWrite ctrlWrite = new TpsCtrlRapidDataWrite(newRapidData, value, RapidData.ValueType.Current);
				ctrlWrite.Closed += new EventHandler(_onRdWRiteClosed);
				ctrlWrite.ShowMe(this);
				// No control is active while the write dialog is open, so Activate skips
				// forwarding until _onRdWRiteClosed restores the list.
				_activeControl = null;	
			} 
			catch (GeneralException e)
			{
                ExceptionHelp.ReThrowException(this, "_createCopyInstance", e);
			}
			catch (Exception ex)
			{
				// On any other failure, the list is reloaded and regains focus before the error is
				// handled.
				_ctrlRdInstances.ShowMe(_ctrlRdTypes.SelectedDataType.Name, _ctrlScopePanel.Scope, this);
				_activeControl = _ctrlRdInstances;
				ExceptionHelp.HandleException(this, "_createCopyInstance", ex);
			}
			
		}

		private void _createControls()
		{
			try
			{
				// The scope panel is built first, because the types control is constructed with
				// the panel's current scope.
				_ctrlScopePanel = new TpsCtrlScopePanel();
				_ctrlScopePanel.ScopeChanged += new EventHandler(_onScopeChanged);
				_ctrlScopePanel.ScopeListClosed += new EventHandler(_onScopeListClosed);
				_ctrlScopePanel.ScopeListShown += new EventHandler(_onScopeListShown);
				// Layout: the scope panel sits at y 37, and both lists below it at y 65 with size
				// 640 by 302.
				_ctrlScopePanel.Location = new Point(0, 37);
				MainPanel.Controls.Add(_ctrlScopePanel);
				
				_ctrlRdTypes = new TpsCtrlRapidDataTypes(_rdBrowser, _ctrlScopePanel.Scope);	
				_ctrlRdTypes.SelectedDataTypeChanged += new EventHandler(this._onSelectedDataTypeChanged);
                _ctrlRdTypes.Size = new Size(640, 302);
				_ctrlRdTypes.Location = new Point(0, 65);
				// The types list is loaded at once, with reload forced true.
				_ctrlRdTypes.ShowMe(this, true);
				MainPanel.Controls.Add(_ctrlRdTypes);

				_lbActFilter = new Label();
				_lbActFilter.Size = new Size(100, 15);
				_lbActFilter.Location = new Point(280, 1);
				_lbActFilter.Font = TpsFont.Font10b;
				_lbActFilter.ForeColor = Color.Blue;
				_lbActFilter.Text = string.Empty;
				MainPanel.Controls.Add(_lbActFilter);
				_lbActFilter.BringToFront();

                // This label is added to the view's own Controls, not to MainPanel like the other
                // labels.
                _lblRegExp = new TpsLabel();
                _lblRegExp.Visible = true;
                _lblRegExp.Size = new Size(50, 15);
                _lblRegExp.Location = new Point(380, 27);                
                _lblRegExp.Font = TpsFont.Font10b;
                _lblRegExp.ForeColor = Color.Blue;
                _lblRegExp.Text = string.Empty;
                this.Controls.Add(_lblRegExp);
					
				// The types list is the first active control, so the first Activate is forwarded
				// to it.
				_activeControl = _ctrlRdTypes;

				_descLabel = new Label();
				_descLabel.Text = _tpsRM.GetString("VIEWRDA_TXT_MSGSELDATATYPE");
				_descLabel.Size = new Size(640, 15);
				_descLabel.Location = new Point(6, 15);
				_descLabel.Font = TpsFont.Font10b;
				MainPanel.Controls.Add(_descLabel);

                // Subscribed after the description label exists; the title is then set once by
                // hand for the initial state.
                _ctrlRdTypes.ViewAllOrUsedChanged += new EventHandler(_ctrlRdTypes_ViewAllOrUsedChanged);
				this.Text = $"{_tpsRM.GetString("VIEWRDA_TXT_TITLE")} - {_ctrlRdTypes.Message}";

                Icon = _tpsRM.GetImage("tpu-rapidData16.png");
                
				// Raised last so the scope panel sits above the lists added after it.
				_ctrlScopePanel.BringToFront();
			}
			catch (GeneralException e)
			{
                ExceptionHelp.ReThrowException(this, "_createControls", e);
			}
			catch (Exception e)
			{
                ExceptionHelp.GenerateException(this, "_createControls", e);
			}		
		}
		
		protected override void Dispose(bool disposing)
		{
			try
			{
				// The check prevents a second cleanup when Dispose is called again.
				if(!IsDisposed)
				{
					if(disposing)
					{
                        // The program-change subscription is dropped first, so no callback runs
                        // during teardown.
                        RemoveTask(ref _task);
                        if (_rdBrowser != null)
						{
							_rdBrowser.Dispose();
						}
						_rdBrowser = null;
						if (_scopeBrowser != null)
						{
							_scopeBrowser.Dispose();
						}
						_scopeBrowser = null;
						if (_ctrlScopePanel != null)
						{
							_ctrlScopePanel.Dispose();
						}
						_ctrlScopePanel = null; 
						if (_ctrlRdTypes != null)
						{
							_ctrlRdTypes.Dispose();
						}
						_ctrlRdTypes = null;
						if (_ctrlRdInstances != null)
						{
							_ctrlRdInstances.Dispose();
						}
						_ctrlRdInstances = null;
						if (_descLabel != null)
						{
							_descLabel.Dispose();
						}
						_descLabel = null;
                        // Also releases any open editing dialogs and duplication state.
                        disposeAllPossibleControlsBecauseOfSystemStateChange();
                        if (_dclController != null)
                        {
                            // Both controller handlers are unsubscribed before the controller is
                            // disposed, which pairs them with the constructor's subscriptions.
                            _dclController.StateChange -= new Controller.StateChangeHandler(_dclController_StateChange);
                            _dclController.OperatingModeChange -= new Controller.OperatingModeChangeHandler(_dclController_OperatingModeChange);
                            _dclController.Dispose();
                        }
                        if (_lblRegExp != null)
                        {
                            _lblRegExp.Dispose();
                        }
                        _lblRegExp = null;
                        if (_lbActFilter != null)
						{
							_lbActFilter.Dispose();
						}
						_lbActFilter = null;	
					}
                    base.Dispose(disposing);
				}
			}
			catch (Exception e)
			{
                ExceptionHelp.GenerateException(this, "Dispose", e);
			}
		}	

		/// <summary>
		/// Calls activate method on the currently active control
		/// </summary>
		void DRAVEVIO.Robotics.Taf.Base.ITacActivation.Activate()
		{
			try
			{
                // Refresh is called only when already on the UI thread; from another thread the
                // repaint is skipped.
                if (!InvokeRequired)
                {
                    Refresh();
                }
				if (_activeControl != null)
				{
					// Cleared here; a later scope change or program change sets it again.
					_bUpdate = false;
					// The remembered scope may have become invalid while the view was away, for
					// example after a program change.
					if (_scopeBrowser.IsScopeValid(_ctrlScopePanel.Scope))
					{
						// When the selected type no longer exists in the scope, the view returns
						// to the types list instead of reactivating an empty instance list.
						if (_ctrlRdInstances != null && _ctrlRdInstancesVisible && !_ctrlRdInstances.TypeExistsInScope(_ctrlScopePanel.Scope))
						{
							_onViewDataTypesClick(this, EventArgs.Empty);
						}
						else
						{   try
						    {  
                                // The wait cursor covers the child's activation and is restored in
                                // finally even if the activation throws.
                                Cursor.Current = Cursors.WaitCursor;
								(_activeControl as ITacActivation)?.Activate();
							} 
							finally
							{    
                                Cursor.Current = Cursors.Default;
							}
							((ITacActivation)_ctrlScopePanel)?.Activate();
						}
					}
					else
					{   
                        // The invalid-scope message names the scope URL, and its answer handler,
                        // _onScopeNotValidAnswer, resets the scope.
                        GTPUMessageBox.Show(_activeControl.Parent, this._onScopeNotValidAnswer,
							string.Format(_tpsRM.GetString("VIEWRDA_TXT_MSGSCOPEINVAL"),_ctrlScopePanel.Scope.Url),
							_tpsRM.GetString("VIEWRDA_TXT_TITLESCOPEINVAL"), 
							MessageBoxIcon.Information, MessageBoxButtons.OK);
					}
				}	
				// The program-change subscription is needed only while the view is deactivated, so
				// it is dropped on every activation.
				RemoveTask(ref _task);
			}
			catch (Exception ex)
			{
                ExceptionHelp.TraceHandledSystemExceptions(this, "ITacActivation.Activate", ex);
			}
		}

		void DRAVEVIO.Robotics.Taf.Base.ITacActivation.Deactivate()
		{
			try
			{
				// Deactivation is forwarded to the active child when it implements ITacActivation.
				if (_activeControl != null)
				{
					(_activeControl as ITacActivation)?.Deactivate();
				}
				if (_ctrlScopePanel != null && _ctrlScopePanel.Scope != null)
				{
					// The task name is taken from the scope URL: everything after the '/' before
					// "RAPID" is split on '/'. For example, "X/RAPID/T1/M" gives "RAPID", "T1",
					// "M", and "T1" is element 1.
					int x = _ctrlScopePanel.Scope.Url.IndexOf("/RAPID");
					string taskUrl = _ctrlScopePanel.Scope.Url.Substring(x + 1);
					string[] sepStr = taskUrl.Split('/');
					// URLs without a part after RAPID leave any existing subscription unchanged.
					if (sepStr.Length > 1)
					{
						// Any previous task subscription is removed before the new one is made, so
						// only one task is watched.
						RemoveTask(ref _task);
						_task = new Task(new TaskInfo(sepStr[1]));
						_bSetUpEvent = false;
						// From now on, program changes in that task set _bUpdate through
						// _onProgramChanged.
						_task.ProgramChange += new Task.ProgramChangeHandler(_onProgramChanged);
					}
				}
			}
			catch (Exception ex)
			{
                ExceptionHelp.TraceHandledSystemExceptions(this, "ITacActivation.Deactivate", ex);
			}
		}

        /// <summary>
        /// Taken by ref so the caller's field itself is nulled after the unsubscribe and dispose.
        /// </summary>
        private void RemoveTask(ref Task t)
        {
            if (t != null)
            {
                t.ProgramChange -= new Task.ProgramChangeHandler(_onProgramChanged);
                t.Dispose();
                t = null;
            }
        }

        /// <summary>
        /// Does nothing; the view's resources are released in Dispose.
        /// </summary>
        void ITacSetup.Uninstall()
		{  
		}

        /// <summary>
        /// Stores the framework site and init data. The site is later used by _closeViewRapidData
        /// to close the view.
        /// </summary>
        bool ITacSetup.Install(object tafSite, object initData)
        {
            _initData = initData;
            _itafSite = (DRAVEVIO.Robotics.WinCore.TPAppFwk.Base.ITafSite)tafSite;
            return true;
        }
        
		private void _closeViewRapidData(object sender, MessageBoxEventArgs me)
		{
			try
			{
				// Without a site the view cannot close itself and nothing happens.
				if (_itafSite != null)
				{
                    DRAVEVIO.Robotics.WinCore.TPAppFwk.Base.TacContainerContext containerContext;  
					// The container context for this view is fetched from the site and handed back
					// to close the control.
					_itafSite.GetContainerContext(this, out containerContext);
					_itafSite.CloseTPAppControl(ref containerContext);
				} 
			}
			catch (GeneralException e)
			{
                ExceptionHelp.ReThrowException(this, "_closeViewRapidData", e);
			}
			catch (Exception e)
			{
                ExceptionHelp.GenerateException(this, "_closeViewRapidData", e);
			}
		}
		
		#region Initialize data for de-serialization
		/// <summary>
		/// Only sets the view size; it is called from the constructor.
		/// </summary>
		private void InitializeComponent()
		{ 
			Size = new System.Drawing.Size(640, 390);
		}
	
        /// <summary>
        /// Set by ITacSetup.Install; null until the framework installs the view.
        /// </summary>
        private DRAVEVIO.Robotics.WinCore.TPAppFwk.Base.ITafSite _itafSite;
        /// <summary>
        /// Stored at install time and not read elsewhere in this class.
        /// </summary>
        private object _initData;
		#endregion
	}
}
