/*
 * Shows a data instance's current value, or one array element's when Indexes is set before Init,
 * in a text box for the operator to change. OK writes the text back through RapidData and reads
 * the stored value into NewValueAsString before closing with OK. A value the controller refuses
 * shows an error and leaves the dialog open.
 */
using System;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Dcl.Rapid;

namespace DRAVEVIO.Robotics.Tps.Controls
{
	/// <summary>
	/// Dialog where the operator changes the value of a data instance, or of one element of an array.
	/// </summary>
	public class TpsCtrlRapidDataEditValue : TpsCtrlRapidDataDialog
	{
		private RapidDataInfo _rdInfo = null;
		/// <summary>
		/// Null means the whole instance; Init clears it for a non-array instance, so set Indexes
		/// before calling Init.
		/// </summary>
		private int[] _indexes = null;
		private string _newValue = string.Empty;
		private Label _lblName = null;
		private Label _lblType = null;
		private TextBox _txtValue = null;

		public TpsCtrlRapidDataEditValue()
		{
			try
			{
				InitializeComponent();
				// Naming the text box must come after InitializeComponent creates it, or the field
				// would still be null.
				ABBinit();
				this.Name = "PrgDataEditValue";
			}
			catch (GeneralException ge)
			{
				ExceptionHelp.ReThrowException(this, "TpsCtrlRapidDataEditValue", ge);
			}
			catch (Exception e)
			{
				ExceptionHelp.GenerateException(this, "TpsCtrlRapidDataEditValue", e);
			}
		}

		#region Properties

		/// <summary>
		/// Get or set the indexes of the array element to change; none for the whole instance.
		/// </summary>
		public int[] Indexes
		{
			get { return _indexes; }
			set { _indexes = value; }
		}

		/// <summary>
		/// The value that was written, as RAPID text.
		/// </summary>
		public string NewValueAsString
		{
			get { return _newValue; }
		}

		#endregion

		/// <summary>
		/// Show the instance (the element given by Indexes for an array) and its current value.
		/// </summary>
		public void Init(RapidDataInfo rdInfo)
		{
			try
			{
				_rdInfo = rdInfo;
				if (!rdInfo.IsArray)
				{
					// Dropping the indexes here sends both Init and _onOkClick down the
					// whole-value path for a non-array instance.
					_indexes = null;
				}
				string name = rdInfo.Name;
				using (RapidData rd = new RapidData(rdInfo))
				{
					if (_indexes != null)
					{
						name = _elementName(rdInfo.Name, _indexes);
						_txtValue.Text = rd.ReadElement(_indexes);
					}
					else
					{
						_txtValue.Text = rd.Read(RapidData.ValueType.Current);
					}
				}
				this.Text = string.Format(_tpsRM.GetString("VIEWRDA_TXT_EDITVALUETITLE"), name);
				_lblName.Text = name;
				_lblType.Text = rdInfo.DataType;
				DialogResult = DialogResult.None;
			}
			catch (GeneralException ge)
			{
				ExceptionHelp.ReThrowException(this, "Init", ge);
			}
			catch (Exception e)
			{
				ExceptionHelp.GenerateException(this, "Init", e);
			}
		}

		private void _onOkClick(object sender, EventArgs e)
		{
			try
			{
				using (RapidData rd = new RapidData(_rdInfo))
				{
					if (_indexes != null)
					{
						rd.WriteElement(_indexes, _txtValue.Text);
						// Reading back after the write makes NewValueAsString hold the value as
						// stored, which may differ in form from the typed text.
						_newValue = rd.ReadElement(_indexes);
					}
					else
					{
						rd.Write(_txtValue.Text, RapidData.ValueType.Current);
						_newValue = rd.Read(RapidData.ValueType.Current);
					}
				}
				_close(DialogResult.OK);
			}
			catch (GeneralException)
			{
				_showError(string.Format(_tpsRM.GetString("VIEWRDA_TXT_INVALIDVALUE"), _txtValue.Text, _rdInfo.DataType),
					_tpsRM.GetString("VIEWRDA_TXT_INVALIDVALUETITLE"));
			}
			catch (Exception ex)
			{
				ExceptionHelp.HandleException(this, "_onOkClick", ex);
			}
		}

		private void InitializeComponent()
		{
			_addLabel(_tpsRM.GetString("VIEWRDA_TXT_NAMEH"), 10, 20, 120);
			_lblName = _addLabel(string.Empty, 140, 20, 480);
			_addLabel(_tpsRM.GetString("VIEWRDA_TXT_DATATYPEH"), 10, 50, 120);
			_lblType = _addLabel(string.Empty, 140, 50, 480);
			_addLabel(_tpsRM.GetString("VIEWRDA_TXT_VALUEH"), 10, 80, 120);
			_txtValue = _addTextBox(10, 105, 610);
			_addButton(_tpsRM.GetString("COMMON_TXT_CANCEL"), new EventHandler(_onCancelClick));
			_addButton(_tpsRM.GetString("COMMON_TXT_OK"), new EventHandler(_onOkClick));
		}

		private void ABBinit()
		{
			_txtValue.Name = "PrgDataEditValueTxt";
		}
	}
}
