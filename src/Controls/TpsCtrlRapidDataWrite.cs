using System;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Dcl.Rapid;

namespace DRAVEVIO.Robotics.Tps.Controls
{
	/// <summary>
	/// Writes a value to a data instance, declaring a new one; a refusal gives a message and closes with Cancel.
	/// </summary>
	public class TpsCtrlRapidDataWrite : TpsCtrlRapidDataDialog
	{
		private RapidData _rapidData = null;
		private string _value = string.Empty;
		private RapidData.ValueType _valueType;

		public TpsCtrlRapidDataWrite(RapidData rapidData, string value, RapidData.ValueType valueType)
		{
			_rapidData = rapidData;
			_value = value;
			_valueType = valueType;
			this.Name = "PrgDataWrite";
		}

		/// <summary>
		/// Write the value, then close.
		/// </summary>
		public override void ShowMe(Control parent)
		{
			try
			{
				this.Text = _rapidData.Name;
				base.ShowMe(parent);
				try
				{
					// The write runs as soon as the dialog is shown, so it closes by itself. Only
					// a GeneralException gives a message and Cancel; any other exception skips
					// CloseMe and goes to the outer handler.
					_rapidData.Write(_value, _valueType);
					DialogResult = DialogResult.OK;
				}
				catch (GeneralException ge)
				{
					_showError(ge.Message, _tpsRM.GetString("VIEWRDA_TXT_RDATAHANDLINGERRORTITLE"));
					DialogResult = DialogResult.Cancel;
				}
				CloseMe();
			}
			catch (Exception e)
			{
				ExceptionHelp.GenerateException(this, "ShowMe", e);
			}
		}
	}
}
