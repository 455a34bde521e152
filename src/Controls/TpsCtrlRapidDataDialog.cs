using System;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Dcl.Rapid;
using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using TpsComboBox = DRAVEVIO.Robotics.Tps.Windows.Forms.ComboBox;

namespace DRAVEVIO.Robotics.Tps.Controls
{
	/// <summary>
	/// Base of the view's data dialogs: labels, fields and a row of buttons on the main panel.
	/// </summary>
	public class TpsCtrlRapidDataDialog : GTPUMasterDialog
	{
		/// <summary>
		/// A letter followed by at most 31 letters, digits or underscores, 32 characters in all.
		/// "p10" passes; "10p" and "_a" do not.
		/// </summary>
		private static readonly Regex _rapidName = new Regex(@"^[A-Za-z][A-Za-z0-9_]{0,31}$");
		protected TpsResourceManager _tpsRM = null;
		private int _buttonLeft;

		public TpsCtrlRapidDataDialog()
		{
			try
			{
				_tpsRM = new TpsResourceManager();
				// Right edge of the button row. Each _addButton steps 130 left first, so buttons
				// land at 500, 370, and so on, 120 wide with a 10 px gap.
				_buttonLeft = 630;
			}
			catch (Exception e)
			{
				ExceptionHelp.GenerateException(this, "TpsCtrlRapidDataDialog", e);
			}
		}

		#region Helpers

		protected TpsLabel _addLabel(string text, int left, int top, int width)
		{
			TpsLabel label = new TpsLabel();
			label.Text = text;
			label.Font = TpsFont.Font11;
			// Labels are always 22 px high.
			label.Bounds = new Rectangle(left, top, width, 22);
			MainPanel.Controls.Add(label);
			return label;
		}

		/// <summary>
		/// The name of an array element: name{i} or name{i,j}.
		/// </summary>
		protected static string _elementName(string name, int[] indexes)
		{
			string[] texts = new string[indexes.Length];
			for (int i = 0; i < indexes.Length; i++)
			{
				texts[i] = indexes[i].ToString();
			}
			// "{{" and "}}" are literal braces, e.g. "reg" with {2,3} gives "reg{2,3}".
			return string.Format("{0}{{{1}}}", name, string.Join(",", texts));
		}

		protected TextBox _addTextBox(int left, int top, int width)
		{
			TextBox textBox = new TextBox();
			textBox.Font = TpsFont.Font11;
			textBox.Bounds = new Rectangle(left, top, width, 24);
			MainPanel.Controls.Add(textBox);
			return textBox;
		}

		protected TpsComboBox _addComboBox(string[] items, int left, int top, int width)
		{
			TpsComboBox comboBox = new TpsComboBox();
			comboBox.Font = TpsFont.Font11;
			comboBox.Bounds = new Rectangle(left, top, width, 24);
			comboBox.Items.AddRange(items);
			// Index 0 is selected so a value is always chosen. items must not be empty, or this
			// throws.
			comboBox.SelectedIndex = 0;
			MainPanel.Controls.Add(comboBox);
			return comboBox;
		}

		/// <summary>
		/// Add a button to the row at the bottom, from right to left.
		/// </summary>
		protected DRAVEVIO.Robotics.Tps.Windows.Forms.Button _addButton(string text, EventHandler click)
		{
			DRAVEVIO.Robotics.Tps.Windows.Forms.Button button = new DRAVEVIO.Robotics.Tps.Windows.Forms.Button();
			button.Text = text;
			_buttonLeft -= 130;
			// Uses MainPanel.Height at the time of the call, 45 px above the bottom.
			button.Bounds = new Rectangle(_buttonLeft, MainPanel.Height - 45, 120, 36);
			button.Click += click;
			MainPanel.Controls.Add(button);
			return button;
		}

		/// <summary>
		/// Close the dialog with the result.
		/// </summary>
		protected void _close(DialogResult result)
		{
			// Set before CloseMe so the result is already in place when the dialog closes.
			DialogResult = result;
			CloseMe();
		}

		protected void _onCancelClick(object sender, EventArgs e)
		{
			try
			{
				_close(DialogResult.Cancel);
			}
			catch (Exception ex)
			{
				ExceptionHelp.HandleException(this, "_onCancelClick", ex);
			}
		}

		protected void _showError(string text, string caption)
		{
			GTPUMessageBox.Show(this, null, text, caption, MessageBoxIcon.Error, MessageBoxButtons.OK);
		}

		/// <summary>
		/// True when name is a RAPID name that is free in the block; else a message says why not.
		/// </summary>
		protected bool _checkName(string name, string blockUrl)
		{
			// The syntax is checked first, so an invalid name never reaches the controller.
			if (!_rapidName.IsMatch(name))
			{
				_showError(_tpsRM.GetString("VIEWRDA_TXT_INVCOPYNAME"), _tpsRM.GetString("VIEWRDA_TXT_INVCOPYCAP"));
				return false;
			}
			using (Rapid rapid = new Rapid())
			{
				// Only the block itself is checked, through the url blockUrl + "/" + name.
				if (rapid.RobSymbolExist(blockUrl + "/" + name))
				{
					_showError(string.Format(_tpsRM.GetString("VIEWRDA_TXT_INSTEXIST"), name), _tpsRM.GetString("VIEWRDA_TXT_INVCOPYCAP"));
					return false;
				}
			}
			return true;
		}

		#endregion
	}
}
