using System;
using DRAVEVIO.Robotics.Dcl.Rapid;

namespace DRAVEVIO.Robotics.Tps.Controls
{
	/// <summary>
	/// Dialog that declares a new instance of a data type in a module, with the type's default value.
	/// </summary>
	public class TpsCtrlRapidDataAdd : TpsCtrlRapidDataDeclaration
	{
		private string _dataType = string.Empty;
		private string _moduleUrl = string.Empty;

		public TpsCtrlRapidDataAdd()
		{
			this.Name = "PrgDataAdd";
		}

		/// <summary>
		/// The module where a new instance of the scope is declared: the scope's own module, or for a task
		/// its first module that is not read-only, view-only, encoded or no-view; empty when there is none.
		/// </summary>
		/// <param name="scopeUrl">Url of the scope.</param>
		public static string GetValidDeclaringModule(string scopeUrl)
		{
			// Stays empty for an undefined scope or when no module qualifies.
			string moduleUrl = string.Empty;
			using (ScopeBrowser scopeBrowser = new ScopeBrowser())
			{
				RobSymbolDynamic scope = scopeBrowser.Rapid.GetRobSymbolDynamic(scopeUrl);
				ScopeInfoCollection modules = new ScopeInfoCollection();
				// For a task, modules are tried in the order GetModules returns them, and the
				// first acceptable one wins.
				if (scope.Type == SymbolType.Task)
				{
					modules = scopeBrowser.GetModules(new ScopeInfo(scope.Name, scope.Url, ScopeInfo.ScopeInfoType.Task));
				}
				else if (scope.Type != SymbolType.Undefined)
				{
					ModuleInfo module = ModuleInfo.CreateFromUrl(scopeUrl);
					modules.Add(new ScopeInfo(module.Name, module.SymbolUrl, ScopeInfo.ScopeInfoType.Module));
				}
				foreach (ScopeInfo module in modules)
				{
					ModuleInfo modInfo = ModuleInfo.CreateFromUrl(module.Url);
					if (!modInfo.IsReadOnly && !modInfo.IsViewOnly && !modInfo.IsEncoded && !modInfo.IsNoView)
					{
						moduleUrl = modInfo.SymbolUrl;
						break;
					}
				}
			}
			return moduleUrl;
		}

		/// <summary>
		/// Propose a new instance of the data type in the module: the first free name "type"n, a global VAR.
		/// </summary>
		public void Init(string dataType, string declModuleUrl, string dataTypeUrl)
		{
			try
			{
				_dataType = dataType;
				_moduleUrl = declModuleUrl;
				// Cleared so a cancelled dialog reports no instance.
				_rdInfo = null;
				this.Text = string.Format(_tpsRM.GetString("VIEWRDA_TXT_NEWTITLE"), dataType);
				// Only the proposed name is taken from it; the fields start as a global VAR.
				using (RapidData rd = new RapidData(dataType, declModuleUrl, string.Empty, TextPos.Empty))
				{
					_showDeclaration(rd.Name, SymbolType.Variable, false, false, dataType, declModuleUrl.Substring(declModuleUrl.LastIndexOf('/') + 1));
				}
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

		protected override bool _apply()
		{
			// The name must be free in the declaring module, the block it is declared in.
			if (!_checkName(_txtName.Text, _moduleUrl))
			{
				return false;
			}
			// An empty dims array makes a single instance. A null value gives it the type's
			// default.
			_rdInfo = _declare(_dataType, _moduleUrl, new int[0], null, TextPos.Empty);
			return true;
		}
	}
}
