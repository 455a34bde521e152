// Stand-in for the pendant's dialogs (host, Tps.Windows.Forms): the full-screen master dialog,
// the modeless message box and the on-screen keyboard (AlphaPad).
using System;
using System.ComponentModel;
using System.Linq;
using System.Drawing;
using System.Text.RegularExpressions;
using WinForms = System.Windows.Forms;

namespace DRAVEVIO.Robotics.Tps.Windows.Forms
{
	/// <summary>
	/// A full-screen pendant dialog: a title bar with the dialog's Text over its MainPanel.
	/// </summary>
	public class GTPUMasterDialog : TpsControl
	{
		private const int _TITLEHEIGHT = 24;
		private readonly WinForms.Panel _mainPanel;

		public event EventHandler Closed;

		public GTPUMasterDialog()
		{
			_mainPanel = new WinForms.Panel();
			_mainPanel.Location = new Point(0, _TITLEHEIGHT);
			_mainPanel.Size = new Size(640, 390 - _TITLEHEIGHT);
			_mainPanel.Anchor = WinForms.AnchorStyles.Top | WinForms.AnchorStyles.Left | WinForms.AnchorStyles.Right | WinForms.AnchorStyles.Bottom;
			Size = new Size(640, 390);
			BackColor = WinForms.Control.DefaultBackColor;
			Controls.Add(_mainPanel);
		}

		public WinForms.Panel MainPanel
		{
			get { return _mainPanel; }
		}

		public Image Icon { get; set; }

		public WinForms.DialogResult DialogResult { get; set; }

		/// <summary>
		/// Shows the dialog over the view area of the pendant window that holds parent.
		/// </summary>
		public virtual void ShowMe(WinForms.Control parent)
		{
			WinForms.Control host = parent.FindForm() ?? parent;
			Location = Point.Empty;
			host.Controls.Add(this);
			Show();
			BringToFront();
		}

		/// <summary>
		/// Takes the dialog off the screen and raises Closed.
		/// </summary>
		protected void CloseMe()
		{
			Hide();
			if (Parent != null)
			{
				Parent.Controls.Remove(this);
			}
			Closed?.Invoke(this, EventArgs.Empty);
		}

		protected override void OnTextChanged(EventArgs e)
		{
			base.OnTextChanged(e);
			Invalidate();
		}

		protected override void OnPaint(WinForms.PaintEventArgs e)
		{
			e.Graphics.FillRectangle(Brushes.SteelBlue, 0, 0, Width, _TITLEHEIGHT);
			e.Graphics.DrawString(Text, TpsFont.Font12b, Brushes.White, 4, 4);
			base.OnPaint(e);
		}
	}

	public class MessageBoxEventArgs : EventArgs
	{
		public MessageBoxEventArgs(string buttonText)
		{
			ButtonText = buttonText;
		}

		/// <summary>The text of the button that was pressed.</summary>
		public string ButtonText { get; }
	}

	public delegate void MessageBoxEventHandler(object sender, MessageBoxEventArgs e);

	/// <summary>
	/// The pendant's modeless message box: the handler, when given, gets the pressed button's text.
	/// </summary>
	public class GTPUMessageBox : WinForms.Form
	{
		protected override bool ShowWithoutActivation
		{
			get { return true; }
		}

		private GTPUMessageBox(string text, string caption, string[] buttons, MessageBoxEventHandler handler)
		{
			Text = caption;
			FormBorderStyle = WinForms.FormBorderStyle.FixedSingle;
			ControlBox = false;
			ShowInTaskbar = false;
			StartPosition = WinForms.FormStartPosition.Manual;
			ClientSize = new Size(420, 160);
			BackColor = Color.White;
			WinForms.Label title = new WinForms.Label();
			title.Text = caption;
			title.Font = TpsFont.Font12b;
			title.ForeColor = Color.White;
			title.BackColor = Color.SteelBlue;
			title.Bounds = new Rectangle(0, 0, 420, 24);
			Controls.Add(title);
			WinForms.Label label = new WinForms.Label();
			label.Text = text;
			label.Font = TpsFont.Font11;
			label.Bounds = new Rectangle(10, 30, 400, 80);
			Controls.Add(label);
			int left = ClientSize.Width - 10;
			for (int i = buttons.Length - 1; i >= 0; i--)
			{
				WinForms.Button button = new WinForms.Button();
				button.Text = buttons[i];
				button.Bounds = new Rectangle(left - 100, 120, 100, 30);
				left -= 110;
				button.Click += delegate
				{
					Close();
					handler?.Invoke(this, new MessageBoxEventArgs(button.Text));
				};
				Controls.Add(button);
			}
		}

		public static void Show(WinForms.Control parent, MessageBoxEventHandler handler, string text, string caption, WinForms.MessageBoxIcon icon, WinForms.MessageBoxButtons buttons)
		{
			string[] texts = Regex.Matches(buttons.ToString(), "OK|[A-Z][a-z]+").Cast<Match>().Select(m => m.Value).ToArray();
			Show(parent, handler, text, caption, icon, texts);
		}

		public static void Show(WinForms.Control parent, MessageBoxEventHandler handler, string text, string caption, WinForms.MessageBoxIcon icon, string[] buttons)
		{
			GTPUMessageBox box = new GTPUMessageBox(text, caption, buttons ?? new string[] { "OK" }, handler);
			WinForms.Form owner = WinForms.Application.OpenForms.Count > 0 ? WinForms.Application.OpenForms[0] : null;
			if (owner != null)
			{
				box.Location = new Point(owner.Left + (owner.Width - box.Width) / 2, owner.Top + (owner.Height - box.Height) / 2);
			}
			box.Show(owner);
		}
	}

	/// <summary>
	/// The on-screen keyboard: edits a text; Closing may cancel the closing.
	/// </summary>
	public class AlphaPad : GTPUMasterDialog
	{
		private readonly WinForms.TextBox _textBox;

		public event CancelEventHandler Closing;

		public AlphaPad()
		{
			_textBox = new WinForms.TextBox();
			_textBox.Bounds = new Rectangle(20, 40, 600, 30);
			_textBox.Font = TpsFont.Font12b;
			MainPanel.Controls.Add(_textBox);
			_addButton("OK", WinForms.DialogResult.OK, 400);
			_addButton("Cancel", WinForms.DialogResult.Cancel, 520);
		}

		public string SelectedText
		{
			get { return _textBox.Text; }
			set { _textBox.Text = value; }
		}

		private void _addButton(string text, WinForms.DialogResult result, int left)
		{
			WinForms.Button button = new WinForms.Button();
			button.Text = text;
			button.Bounds = new Rectangle(left, 100, 100, 30);
			button.Click += delegate
			{
				DialogResult = result;
				CancelEventArgs args = new CancelEventArgs();
				Closing?.Invoke(this, args);
				if (!args.Cancel)
				{
					CloseMe();
				}
			};
			MainPanel.Controls.Add(button);
		}
	}
}
