// Stand-in for the pendant's calibration application (host, Tps.Calibration): plain dialogs that
// name the instance and close with OK / Cancel. The stand-in's one robot belongs to the first task.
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

		public TpsCtrlCalibDialog()
		{
			_label.Bounds = new Rectangle(20, 20, 600, 30);
			MainPanel.Controls.Add(_label);
			_addButton("OK", DialogResult.OK, 400);
			_addButton("Cancel", DialogResult.Cancel, 520);
		}

		public void Init(RapidDataInfo info)
		{
			Text = GetType().Name;
			_label.Text = info.DataType + " " + info.Name;
		}

		private void _addButton(string text, DialogResult result, int left)
		{
			System.Windows.Forms.Button button = new System.Windows.Forms.Button();
			button.Text = text;
			button.Bounds = new Rectangle(left, 300, 100, 30);
			button.Click += delegate
			{
				DialogResult = result;
				CloseMe();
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
