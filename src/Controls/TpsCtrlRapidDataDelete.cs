/*
 * Asks the operator to confirm deleting a data instance. On OK it removes the declaration through
 * RapidData.Delete and closes with OK. Cancel closes with Cancel through the base handler.
 */
using System;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Dcl.Rapid;

namespace DRAVEVIO.Robotics.Tps.Controls
{
	/// <summary>
	/// Dialog that asks whether to delete an instance, and removes its declaration.
	/// </summary>
	public class TpsCtrlRapidDataDelete : TpsCtrlRapidDataDialog
	{
		private RapidDataInfo _rdInfo = null;

		public TpsCtrlRapidDataDelete(RapidDataInfo rdInfo)
		{
			try
			{
				_rdInfo = rdInfo;
				this.Text = _tpsRM.GetString("VIEWRDA_TXT_CMDDEL");
				_addLabel(string.Format(_tpsRM.GetString("VIEWRDA_TXT_DELETEQUESTION"), rdInfo.Name), 10, 20, 610);
				// _addButton places buttons from right to left, so Cancel is rightmost and OK sits
				// to its left.
				_addButton(_tpsRM.GetString("COMMON_TXT_CANCEL"), new EventHandler(_onCancelClick));
				_addButton(_tpsRM.GetString("COMMON_TXT_OK"), new EventHandler(_onOkClick));
				this.Name = "PrgDataDelete";
			}
			catch (GeneralException ge)
			{
				ExceptionHelp.ReThrowException(this, "TpsCtrlRapidDataDelete", ge);
			}
			catch (Exception e)
			{
				ExceptionHelp.GenerateException(this, "TpsCtrlRapidDataDelete", e);
			}
		}

		private void _onOkClick(object sender, EventArgs e)
		{
			try
			{
				using (RapidData rd = new RapidData(_rdInfo))
				{
					rd.Delete();
				}
				// The dialog closes only after Delete succeeded. A GeneralException shows an error
				// box and leaves the dialog open.
				_close(DialogResult.OK);
			}
			catch (GeneralException ge)
			{
				_showError(ge.Message, _tpsRM.GetString("VIEWRDA_TXT_RDATAHANDLINGERRORTITLE"));
			}
			catch (Exception ex)
			{
				ExceptionHelp.HandleException(this, "_onOkClick", ex);
			}
		}
	}
}
