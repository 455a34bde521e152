using System;
using DRAVEVIO.Robotics.Dcl.Rapid;

namespace DRAVEVIO.Robotics.Tps.Controls
{
	/// <summary>
	/// Dialog that changes the name, storage type and scope of an instance, keeping its value.
	/// </summary>
	public class TpsCtrlRapidDataEditDeclaration : TpsCtrlRapidDataDeclaration
	{
		public TpsCtrlRapidDataEditDeclaration()
		{
			this.Name = "PrgDataEditDecl";
		}

		/// <summary>
		/// Show the declaration of the instance.
		/// </summary>
		public void Init(RapidDataInfo rdInfo)
		{
			try
			{
				_rdInfo = rdInfo;
				this.Text = string.Format(_tpsRM.GetString("VIEWRDA_TXT_EDITDECLTITLE"), rdInfo.Name);
				_showDeclaration(rdInfo.Name, rdInfo.Type, rdInfo.IsLocal, rdInfo.IsTaskLocal, rdInfo.DataType, rdInfo.ModuleName);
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

		/// <summary>
		/// Declare the instance anew in its place with the fields and its value.
		/// </summary>
		protected override bool _apply()
		{
			// The block URL is SymbolUrl without its last segment. For example,
			// "/RAPID/T_ROB1/Module1/reg1" gives "/RAPID/T_ROB1/Module1".
			string blockUrl = _rdInfo.SymbolUrl.Substring(0, _rdInfo.SymbolUrl.LastIndexOf('/'));
			// The name is checked only when it differs from the current one ignoring case, so a
			// rename that only changes letter case skips the check.
			if (!string.Equals(_txtName.Text, _rdInfo.Name, StringComparison.OrdinalIgnoreCase) && !_checkName(_txtName.Text, blockUrl))
			{
				return false;
			}
			TextPos declPos, initPos;
			using (Module module = new Module(ModuleInfo.CreateFromUrl(_rdInfo.ModuleUrl)))
			{
				module.GetSymbolDeclaration(_rdInfo.Url, out declPos, out initPos);
			}
			using (RapidData rd = new RapidData(_rdInfo))
			{
				// The value and the position are taken before Delete, while the old declaration
				// still exists.
				string value = rd.Read(RapidData.ValueType.Current);
				TextPos pos = new TextPos(declPos.Line - 1, 0);
				rd.Delete();
				try
				{
					// _rdInfo is replaced only when _declare returns, so the catch below restores
					// from the old fields.
					_rdInfo = _declare(_rdInfo.DataType, blockUrl, _rdInfo.Dimensions, value, pos);
				}
				catch (GeneralException)
				{
					// the new declaration is refused: the instance stays as it was
					_declare(_rdInfo.Name, _rdInfo.Type, _rdInfo.IsLocal, _rdInfo.IsTaskLocal, _rdInfo.DataType, blockUrl, _rdInfo.Dimensions, value, pos);
					throw;
				}
			}
			return true;
		}
	}
}
