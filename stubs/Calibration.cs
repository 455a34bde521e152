// Stand-in for the pendant's calibration application (host, Tps.Calibration): plain dialogs that
// show the instance's value for the operator to enter the defined one, which OK writes to the
// instance; no calibration methods. The stand-in's one robot belongs to the first task.
using System;
using System.Drawing;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Dcl.Rapid;
using DRAVEVIO.Robotics.Tps.Windows.Forms;

namespace DRAVEVIO.Robotics.Tps.Calibration
{
	/// <summary>
	/// A calibration dialog for one instance.
	/// </summary>
	public class TpsCtrlCalibDialog : GTPUMasterDialog
	{
		private readonly Label _label = new Label();
		private readonly TextBox _value = new TextBox();
		private RapidDataInfo _info;

		public TpsCtrlCalibDialog()
		{
			_label.Bounds = new Rectangle(20, 20, 600, 30);
			_value.Bounds = new Rectangle(20, 60, 600, 30);
			_value.Name = "CalibValueTxt";
			MainPanel.Controls.Add(_label);
			MainPanel.Controls.Add(_value);
			_addButton("OK", DialogResult.OK, 400);
			_addButton("Cancel", DialogResult.Cancel, 520);
		}

		public void Init(RapidDataInfo info)
		{
			Text = GetType().Name;
			_label.Text = info.DataType + " " + info.Name;
			_info = info;
			_value.Text = new RapidData(info).Read(RapidData.ValueType.Current);
		}

		private void _addButton(string text, DialogResult result, int left)
		{
			System.Windows.Forms.Button button = new System.Windows.Forms.Button();
			button.Text = text;
			button.Bounds = new Rectangle(left, 300, 100, 30);
			button.Click += delegate
			{
				try
				{
					if (result == DialogResult.OK)
					{
						new RapidData(_info).Write(_value.Text, RapidData.ValueType.Current);
					}
					DialogResult = result;
					CloseMe();
				}
				catch (GeneralException ge)
				{
					GTPUMessageBox.Show(this, null, ge.Message, Text, MessageBoxIcon.Error, MessageBoxButtons.OK);
				}
			};
			MainPanel.Controls.Add(button);
		}
	}

	public class TpsCtrlToolCalib : TpsCtrlCalibDialog
	{
		/// <summary>True when the robot that the tool belongs to is active: the robot of the first task.</summary>
		public bool CorrectMechUnitActive(RapidDataInfo info)
		{
			using (Rapid rapid = new Rapid())
			{
				return rapid.Tasks.Length > 0 && string.Equals(rapid.Tasks[0].Name, info.TaskName, StringComparison.OrdinalIgnoreCase);
			}
		}
	}

	public class TpsCtrlWorkObjectCalib : TpsCtrlCalibDialog
	{
	}
}
