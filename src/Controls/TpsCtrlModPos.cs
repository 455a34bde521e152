using System;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Dcl.Rapid;

namespace DRAVEVIO.Robotics.Tps.Controls
{
	/// <summary>
	/// Modifies the position of a robtarget or jointtarget instance to the robot's current position,
	/// after a question that can be turned off.
	/// </summary>
	public class TpsCtrlModPos : TpsCtrlRapidDataDialog
	{
		private string _symbolUrl = string.Empty;
		private CheckBox _chkNoWarning = null;
		private bool _allowDeactivatedTask = false;

		public TpsCtrlModPos(string symbolUrl)
		{
			try
			{
				_symbolUrl = symbolUrl;
				this.Text = _tpsRM.GetString("VIEWRCO_TXT_CMDMODPOS");
				// Only the name after the last '/' is shown, e.g. "RAPID/T_ROB1/Module1/p10" gives
				// "p10". A url without '/' is shown whole.
				_addLabel(string.Format(_tpsRM.GetString("VIEWRDA_TXT_MODPOSQUESTION"), symbolUrl.Substring(symbolUrl.LastIndexOf('/') + 1)), 10, 20, 610);
				_chkNoWarning = new CheckBox();
				_chkNoWarning.Text = _tpsRM.GetString("VIEWRDA_TXT_MODPOSNOWARNING");
				_chkNoWarning.Bounds = new System.Drawing.Rectangle(10, 60, 610, 24);
				MainPanel.Controls.Add(_chkNoWarning);
				// Buttons are placed right to left, so Cancel is rightmost and Modify sits left of
				// it.
				_addButton(_tpsRM.GetString("COMMON_TXT_CANCEL"), new EventHandler(_onCancelClick));
				_addButton(_tpsRM.GetString("VIEWRDA_TXT_MODIFY"), new EventHandler(_onModifyClick));
				this.Name = "PrgDataModPos";
			}
			catch (GeneralException ge)
			{
				ExceptionHelp.ReThrowException(this, "TpsCtrlModPos", ge);
			}
			catch (Exception e)
			{
				ExceptionHelp.GenerateException(this, "TpsCtrlModPos", e);
			}
		}

		/// <summary>
		/// True when the operator asked not to be warned again.
		/// </summary>
		public bool CheckMark
		{
			get { return _chkNoWarning.Checked; }
		}

		/// <summary>
		/// Get or set if positions of deactivated tasks may be modified.
		/// </summary>
		public bool AllowDeactivatedTask
		{
			get { return _allowDeactivatedTask; }
			set { _allowDeactivatedTask = value; }
		}

		/// <summary>
		/// Set the task, module and routine of the instance. The symbol url already names the instance
		/// to modify, so nothing more is kept of them.
		/// </summary>
		public void ActiveRapidScope(TaskInfo task, ModuleInfo module, RoutineInfo routine)
		{
		}

		/// <summary>
		/// Modify the position: after the question when displayWarning, else at once. Closed is raised when done.
		/// </summary>
		public void ModPosOnSymbolUrl(Control parent, bool displayWarning)
		{
			try
			{
				// With the question the write happens only on Modify. Without it, the position is
				// written at once and _close runs although the dialog was never shown.
				if (displayWarning)
				{
					ShowMe(parent);
				}
				else
				{
					_modify();
				}
			}
			catch (GeneralException ge)
			{
				// On the direct path errors go to the helpers. On the dialog path _onModifyClick
				// shows the message to the operator.
				ExceptionHelp.ReThrowException(this, "ModPosOnSymbolUrl", ge);
			}
			catch (Exception e)
			{
				ExceptionHelp.GenerateException(this, "ModPosOnSymbolUrl", e);
			}
		}

		private void _modify()
		{
			RapidDataInfo rdInfo = RapidDataInfo.CreateFromUrl(_symbolUrl);
			using (Controller controller = new Controller())
			using (RapidData rd = new RapidData(rdInfo))
			{
				// The instance's data type picks which current position is read, robtarget or
				// jointtarget. It is written as the current value.
				rd.Write(controller.GetCurrentPosition(rdInfo.DataType), RapidData.ValueType.Current);
			}
			// Reached only after the write succeeded, so on a failure the dialog stays open.
			_close(DialogResult.OK);
		}

		private void _onModifyClick(object sender, EventArgs e)
		{
			try
			{
				_modify();
			}
			catch (GeneralException ge)
			{
				_showError(ge.Message, _tpsRM.GetString("VIEWRDA_TXT_RDATAHANDLINGERRORTITLE"));
			}
			catch (Exception ex)
			{
				ExceptionHelp.HandleException(this, "_onModifyClick", ex);
			}
		}
	}
}
