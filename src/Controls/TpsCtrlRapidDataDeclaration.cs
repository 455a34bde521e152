using System;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Dcl.Rapid;
using TpsComboBox = DRAVEVIO.Robotics.Tps.Windows.Forms.ComboBox;

namespace DRAVEVIO.Robotics.Tps.Controls
{
	/// <summary>
	/// Base of the dialogs that declare a data instance: its name, storage type (VAR, PERS, CONST) and scope (global, local, task).
	/// </summary>
	public class TpsCtrlRapidDataDeclaration : TpsCtrlRapidDataDialog
	{
		/// <summary>
		/// Same order as the storage combo's items, so one index serves both.
		/// </summary>
		private static readonly SymbolType[] _storageTypes = { SymbolType.Variable, SymbolType.Persistent, SymbolType.Constant };
		protected TextBox _txtName = null;
		protected TpsComboBox _comboStorage = null;
		protected TpsComboBox _comboScope = null;
		protected Label _lblType = null;
		protected Label _lblModule = null;
		protected RapidDataInfo _rdInfo = null;

		public TpsCtrlRapidDataDeclaration()
		{
			try
			{
				InitializeComponent();
			}
			catch (GeneralException ge)
			{
				ExceptionHelp.ReThrowException(this, "TpsCtrlRapidDataDeclaration", ge);
			}
			catch (Exception e)
			{
				ExceptionHelp.GenerateException(this, "TpsCtrlRapidDataDeclaration", e);
			}
		}

		/// <summary>
		/// The declared instance.
		/// </summary>
		public RapidDataInfo RapidDataInfo
		{
			get { return _rdInfo; }
		}

		/// <summary>
		/// Show a declaration in the fields.
		/// </summary>
		protected void _showDeclaration(string name, SymbolType storageType, bool local, bool taskLocal, string dataType, string module)
		{
			_txtName.Text = name;
			// A storage type that is not in the list gives -1 and falls back to VAR.
			_comboStorage.SelectedIndex = Math.Max(0, Array.IndexOf(_storageTypes, storageType));
			// Scope combo indexes are 0 global, 1 local, 2 task. Local wins over taskLocal when
			// both are set.
			_comboScope.SelectedIndex = local ? 1 : taskLocal ? 2 : 0;
			_lblType.Text = dataType;
			_lblModule.Text = module;
			// Reset so a result from an earlier use of the dialog is not reported.
			DialogResult = DialogResult.None;
		}

		/// <summary>
		/// Declare the instance of the fields with the value (the data type's default when null) next to a declaration of the block.
		/// </summary>
		protected RapidDataInfo _declare(string dataType, string blockUrl, int[] dims, string value, TextPos pos)
		{
			return _declare(_txtName.Text, _storageTypes[_comboStorage.SelectedIndex], _comboScope.SelectedIndex == 1, _comboScope.SelectedIndex == 2, dataType, blockUrl, dims, value, pos);
		}

		/// <summary>
		/// Declare an instance as given with the value (the data type's default when null) next to a declaration of the block.
		/// </summary>
		protected static RapidDataInfo _declare(string name, SymbolType storageType, bool local, bool taskLocal, string dataType, string blockUrl, int[] dims, string value, TextPos pos)
		{
			// The array constructor takes no name, so the name is set afterwards for both kinds.
			using (RapidData rd = dims.Length > 0 ? new RapidArrayData(dataType, blockUrl, dims, pos) : new RapidData(dataType, blockUrl, name, pos))
			{
				rd.Name = name;
				rd.SymbolType = storageType;
				rd.Local = local;
				// Shared is the opposite of declared in task.
				rd.Shared = !taskLocal;
				// The declaration is set up first. A null value writes back the new instance's own
				// current value, the type's default.
				rd.Write(value ?? rd.Read(RapidData.ValueType.Current), RapidData.ValueType.Current);
				// Read before the using block disposes rd.
				return rd.RapidDataInfo;
			}
		}

		/// <summary>
		/// Apply the fields; true when the dialog may close.
		/// </summary>
		protected virtual bool _apply()
		{
			// The base class always lets the dialog close.
			return true;
		}

		private void _onOkClick(object sender, EventArgs e)
		{
			try
			{
				// When _apply returns false the dialog stays open, and _apply has already shown
				// why.
				if (_apply())
				{
					_close(DialogResult.OK);
				}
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

		private void InitializeComponent()
		{
			_addLabel(_tpsRM.GetString("VIEWRDA_TXT_NAMEH"), 10, 20, 150);
			_txtName = _addTextBox(170, 18, 300);
			_addLabel(_tpsRM.GetString("VIEWRDA_TXT_STORAGEH"), 10, 60, 150);
			_comboStorage = _addComboBox(new string[] { "VAR", "PERS", "CONST" }, 170, 58, 300);
			_addLabel(_tpsRM.GetString("VIEWRDA_TXT_SCOPEDECLH"), 10, 100, 150);
			_comboScope = _addComboBox(new string[] { _tpsRM.GetString("VIEWRDA_TXT_GLOBAL"), _tpsRM.GetString("VIEWRDA_TXT_LOCAL"), _tpsRM.GetString("VIEWRDA_TXT_DECINTASK") }, 170, 98, 300);
			_addLabel(_tpsRM.GetString("VIEWRDA_TXT_DATATYPEH"), 10, 140, 150);
			_lblType = _addLabel(string.Empty, 170, 140, 450);
			_addLabel(_tpsRM.GetString("VIEWRDA_TXT_DECINMODH"), 10, 170, 150);
			_lblModule = _addLabel(string.Empty, 170, 170, 450);
			_addButton(_tpsRM.GetString("COMMON_TXT_CANCEL"), new EventHandler(_onCancelClick));
			_addButton(_tpsRM.GetString("COMMON_TXT_OK"), new EventHandler(_onOkClick));
			_txtName.Name = "PrgDataDeclNameTxt";
			_comboStorage.Name = "PrgDataDeclStorageCbox";
			_comboScope.Name = "PrgDataDeclScopeCbox";
		}
	}
}
