using System;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.Tps.Windows.Forms;

namespace DRAVEVIO.Robotics.Tps.Controls
{
	/// <summary>
	/// A panel where the operator enters a filter text for the names of the data instances.
	/// </summary>
	internal class TpsCtrlFilterPanel : TpsControl
	{
		private TpsResourceManager _tpsRM = null;
		private TpsLabel _lblFilter = null;
		private TextBox _txtFilter = null;
		private DRAVEVIO.Robotics.Tps.Windows.Forms.Button _btnFilter = null;
		private bool _enableViewTab = false;

		/// <summary>
		/// Raised when the Filter button is pressed.
		/// </summary>
		public event EventHandler FilterButtonClick;

		public TpsCtrlFilterPanel()
		{
			try
			{
				_tpsRM = new TpsResourceManager();
				InitializeComponent();
				ABBinit();
				this.Name = "PrgDataFilterPnl";
			}
			catch (GeneralException ge)
			{
				ExceptionHelp.ReThrowException(this, "TpsCtrlFilterPanel", ge);
			}
			catch (Exception e)
			{
				ExceptionHelp.GenerateException(this, "TpsCtrlFilterPanel", e);
			}
		}

		/// <summary>
		/// Get or set the filter text.
		/// </summary>
		public string FilterString
		{
			get { return _txtFilter.Text; }
			set { _txtFilter.Text = value; }
		}

		/// <summary>
		/// Get or set if the panel offers its view tab.
		/// </summary>
		public bool EnableViewTab
		{
			get { return _enableViewTab; }
			set { _enableViewTab = value; }
		}

		/// <summary>
		/// The name filter of the filter text: names that begin with it; all names when it is empty.
		/// </summary>
		public Regex CreateRegExp()
		{
			Regex regex = null;
			try
			{
				// The trimmed text is escaped and anchored, so it is matched literally as a prefix
				// without case: "ab" matches "AB_1" but not "xab". Empty text gives "^", which
				// matches every name.
				regex = new Regex("^" + Regex.Escape(_txtFilter.Text.Trim()), RegexOptions.IgnoreCase);
			}
			catch (Exception e)
			{
				ExceptionHelp.GenerateException(this, "CreateRegExp", e);
			}
			return regex;
		}

		private void _onFilterClick(object sender, EventArgs e)
		{
			try
			{
				// With no subscriber a click does nothing.
				if (FilterButtonClick != null)
				{
					FilterButtonClick(this, EventArgs.Empty);
				}
			}
			catch (Exception ex)
			{
				ExceptionHelp.HandleException(this, "_onFilterClick", ex);
			}
		}

		protected override void OnPaint(PaintEventArgs pe)
		{
			try
			{
				// DrawRectangle covers width + 1 pixels, so Width - 1 and Height - 1 keep the
				// right and bottom edges visible. The border is drawn before base.OnPaint.
				pe.Graphics.DrawRectangle(Pens.Black, 0, 0, Width - 1, Height - 1);
				base.OnPaint(pe);
			}
			catch (Exception e)
			{
				ExceptionHelp.HandleException(this, "OnPaint", e);
			}
		}

		/// <summary>
		/// The fixed layout is 300 x 100. The fields run from 8 to 292, leaving an 8 px margin.
		/// </summary>
		private void InitializeComponent()
		{
			_lblFilter = new TpsLabel();
			_lblFilter.Text = _tpsRM.GetString("FILTPNL_TXT_FILTER");
			_lblFilter.Font = TpsFont.Font10b;
			_lblFilter.Bounds = new Rectangle(8, 8, 284, 18);
			_txtFilter = new TextBox();
			_txtFilter.Font = TpsFont.Font11;
			_txtFilter.Bounds = new Rectangle(8, 30, 284, 24);
			_btnFilter = new DRAVEVIO.Robotics.Tps.Windows.Forms.Button();
			_btnFilter.Text = _tpsRM.GetString("FILTPNL_TXT_FILTERBTN");
			_btnFilter.Bounds = new Rectangle(192, 62, 100, 30);
			_btnFilter.Click += new EventHandler(_onFilterClick);
			Controls.Add(_lblFilter);
			Controls.Add(_txtFilter);
			Controls.Add(_btnFilter);
			Size = new Size(300, 100);
			BackColor = Color.WhiteSmoke;
		}

		private void ABBinit()
		{
			_txtFilter.Name = "PrgDataFilterPnlTxt";
			_btnFilter.Name = "PrgDataFilterPnlBtn";
		}
	}
}
