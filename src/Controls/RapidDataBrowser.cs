using System;
using System.Collections;
using System.Text.RegularExpressions;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Dcl.Rapid;

namespace DRAVEVIO.Robotics.Tps.Controls
{
	/// <summary>
	/// Finds the data types and the data instances of a scope, and reads the values of instances.
	/// </summary>
	public class RapidDataBrowser : IDisposable
	{
		/// <summary>
		/// Set to null by Dispose; every method goes through it, so a call after Dispose fails
		/// inside its try block.
		/// </summary>
		private ScopeBrowser _scopeBrowser = null;

		public RapidDataBrowser()
		{
			try
			{
				_scopeBrowser = new ScopeBrowser();
			}
			catch (GeneralException ge)
			{
				ExceptionHelp.ReThrowException(this, "RapidDataBrowser", ge);
			}
			catch (Exception e)
			{
				ExceptionHelp.GenerateException(this, "RapidDataBrowser", e);
			}
		}

		#region Public methods

		/// <summary>
		/// Get all data types visible in the scope.
		/// </summary>
		/// <param name="scopeUrl">Url of the scope.</param>
		/// <returns>The data types, sorted by name.</returns>
		public SymbolInfo[] GetDataTypes(string scopeUrl)
		{
			SymbolInfo[] types = null;
			try
			{
				SearchPropertiesLimited sp;
				SearchPropertiesLimited.ResetSearchProperties(out sp);
				sp.Types = SymbolType.Record | SymbolType.Atomic;
				RobSymbolDynamic[] found = _scopeBrowser.Rapid.SearchSymbolsAndGetProperties(sp, string.Empty, string.Empty, scopeUrl);
				// The names sit in their own array because Array.Sort below takes separate keys
				// and items.
				types = new SymbolInfo[found.Length];
				string[] names = new string[found.Length];
				for (int i = 0; i < found.Length; i++)
				{
					types[i] = new SymbolInfo(found[i].Name, found[i].Url, found[i].Type);
					names[i] = found[i].Name;
				}
				// Sorts types by name without case and without culture, so "Num" and "num" sort
				// next to each other on every controller.
				Array.Sort(names, types, StringComparer.OrdinalIgnoreCase);
			}
			catch (GeneralException ge)
			{
				ExceptionHelp.ReThrowException(this, "GetDataTypes", ge);
			}
			catch (Exception e)
			{
				ExceptionHelp.GenerateException(this, "GetDataTypes", e);
			}
			// Still null when the search or the sort threw and the catch helper returned.
			return types;
		}

		/// <summary>
		/// Get the data types that the data instances of the scope are of.
		/// </summary>
		/// <param name="scopeUrl">Url of the scope.</param>
		/// <returns>The used data types, sorted by name.</returns>
		public SymbolInfo[] GetUsedDataTypes(string scopeUrl)
		{
			ArrayList used = new ArrayList();
			try
			{
				ArrayList usedNames = new ArrayList();
				// An empty type url and a null filter ask for every instance of the scope.
				foreach (RapidDataInfo info in _getScopeData(scopeUrl, string.Empty, null))
				{
					// Lowercased here and at the comparison below, so a type is matched to its
					// instances without case.
					usedNames.Add(info.DataType.ToLowerInvariant());
				}
				// Walking GetDataTypes keeps its order, so the result is sorted by name too. A
				// used type that GetDataTypes does not return is dropped.
				foreach (SymbolInfo type in GetDataTypes(scopeUrl))
				{
					if (usedNames.Contains(type.Name.ToLowerInvariant()))
					{
						used.Add(type);
					}
				}
			}
			catch (GeneralException ge)
			{
				ExceptionHelp.ReThrowException(this, "GetUsedDataTypes", ge);
			}
			catch (Exception e)
			{
				ExceptionHelp.GenerateException(this, "GetUsedDataTypes", e);
			}
			// If a catch helper returns, this holds whatever was added before the failure.
			return (SymbolInfo[])used.ToArray(typeof(SymbolInfo));
		}

		/// <summary>
		/// Get the data instances of a data type declared in the scope whose names match the filter.
		/// </summary>
		/// <param name="scopeUrl">Url of the scope (a module, routine, or RAPID for the installed data).</param>
		/// <param name="dataType">The data type.</param>
		/// <param name="recursive">True to include the data of the blocks inside the scope.</param>
		/// <param name="method">Search method.</param>
		/// <param name="filter">The name filter; null for all.</param>
		public RapidDataInfoCollection GetRapidData(string scopeUrl, SymbolInfo dataType, bool recursive, SymbolSearchMethod method, Regex filter)
		{
			RapidDataInfoCollection col = null;
			try
			{
				// dataType must not be null. It is dereferenced inside the try, and col then stays
				// null.
				col = _search(scopeUrl, dataType.SymbolUrl, recursive, method, filter);
			}
			catch (GeneralException ge)
			{
				ExceptionHelp.ReThrowException(this, "GetRapidData", ge);
			}
			catch (Exception e)
			{
				ExceptionHelp.GenerateException(this, "GetRapidData", e);
			}
			return col;
		}

		/// <summary>
		/// Get the data instances of a data type, given by name, declared in the scope.
		/// </summary>
		/// <param name="scopeUrl">Url of the scope.</param>
		/// <param name="dataTypeName">Name of the data type.</param>
		/// <param name="recursive">True to include the data of the blocks inside the scope.</param>
		/// <param name="builtin">True to look for the data type among the built-in types too.</param>
		/// <param name="method">Search method.</param>
		public RapidDataInfoCollection GetRapidData(string scopeUrl, string dataTypeName, bool recursive, bool builtin, SymbolSearchMethod method)
		{
			// Starts empty, so an unknown type name gives an empty collection, not null.
			RapidDataInfoCollection col = new RapidDataInfoCollection();
			try
			{
				SearchPropertiesLimited sp;
				SearchPropertiesLimited.ResetSearchProperties(out sp);
				sp.Types = SymbolType.Record | SymbolType.Atomic;
				sp.Builtin = builtin;
				// The name goes in as a pattern, so it is escaped to be matched literally. If
				// several types match, only the first is searched.
				RobSymbolDynamic[] types = _scopeBrowser.Rapid.SearchSymbolsAndGetProperties(sp, string.Empty, Regex.Escape(dataTypeName), scopeUrl);
				if (types.Length > 0)
				{
					col = _search(scopeUrl, types[0].Url, recursive, method, null);
				}
			}
			catch (GeneralException ge)
			{
				ExceptionHelp.ReThrowException(this, "GetRapidData", ge);
			}
			catch (Exception e)
			{
				ExceptionHelp.GenerateException(this, "GetRapidData", e);
			}
			return col;
		}

		/// <summary>
		/// Get the data instances of a data type visible at the program pointer of the scope's task:
		/// the data of its routine and module, the global data of the other modules and the installed data.
		/// </summary>
		/// <param name="scopeUrl">Url of the task.</param>
		/// <param name="dataTypeUrl">Url of the data type; empty for all.</param>
		/// <param name="filter">The name filter; null for all.</param>
		public RapidDataInfoCollection GetRapidDataInCurrentContext(string scopeUrl, string dataTypeUrl, Regex filter)
		{
			// Order of the result: the routine's data, then the module data, then the installed
			// data.
			RapidDataInfoCollection col = new RapidDataInfoCollection();
			try
			{
				TaskInfo taskInfo = TaskInfo.CreateFromUrl(scopeUrl);
				string moduleUrl = string.Empty;
				// The task is held only long enough to read the program pointer.
				using (Task task = new Task(taskInfo))
				{
					ProgramPointer pp = task.ProgramPointer;
					// Without a program pointer no routine data is added and moduleUrl stays
					// empty, so only the global data of the modules follows.
					if (pp != null)
					{
						col.AddRange(_search(pp.Routine.SymbolUrl, dataTypeUrl, false, SymbolSearchMethod.BaseAndAlias, filter));
						// The module is the routine url cut at its last '/', e.g.
						// "RAPID/T_ROB1/Module1/main" gives "RAPID/T_ROB1/Module1".
						moduleUrl = pp.Routine.SymbolUrl.Substring(0, pp.Routine.SymbolUrl.LastIndexOf('/'));
					}
				}
				// Drops any prefix before "RAPID", e.g. "ctrl/RAPID/T_ROB1" gives "RAPID/T_ROB1".
				// A url without "RAPID" makes Substring throw.
				string taskUrl = taskInfo.Url.Substring(taskInfo.Url.IndexOf("RAPID"));
				foreach (ScopeInfo module in _scopeBrowser.GetModules(new ScopeInfo(taskInfo.Name, taskUrl, ScopeInfo.ScopeInfoType.Task)))
				{
					foreach (RapidDataInfo info in _search(module.Url, dataTypeUrl, false, SymbolSearchMethod.BaseAndAlias, filter))
					{
						// Local data is visible only in the program pointer's own module. The
						// comparison is exact, so both urls must have the same form.
						if (module.Url == moduleUrl || !info.IsLocal)
						{
							col.Add(info);
						}
					}
				}
				// The installed data is searched at the RAPID root and added last.
				col.AddRange(_search("RAPID", dataTypeUrl, false, SymbolSearchMethod.BaseAndAlias, filter));
			}
			catch (GeneralException ge)
			{
				ExceptionHelp.ReThrowException(this, "GetRapidDataInCurrentContext", ge);
			}
			catch (Exception e)
			{
				ExceptionHelp.GenerateException(this, "GetRapidDataInCurrentContext", e);
			}
			return col;
		}

		/// <summary>
		/// Read the current value of a data instance.
		/// </summary>
		/// <param name="info">The data instance.</param>
		/// <returns>The value as RAPID text.</returns>
		public string ReadCurrentValue(RapidDataInfo info)
		{
			string value = string.Empty;
			try
			{
				using (RapidData rd = new RapidData(info))
				{
					value = rd.Read(RapidData.ValueType.Current);
				}
			}
			catch (GeneralException ge)
			{
				ExceptionHelp.ReThrowException(this, "ReadCurrentValue", ge);
			}
			catch (Exception e)
			{
				ExceptionHelp.GenerateException(this, "ReadCurrentValue", e);
			}
			return value;
		}

		public void Dispose()
		{
			try
			{
				if (_scopeBrowser != null)
				{
					_scopeBrowser.Dispose();
				}
				_scopeBrowser = null;
			}
			catch (Exception e)
			{
				ExceptionHelp.GenerateException(this, "Dispose", e);
			}
		}

		#endregion

		#region Private methods

		/// <summary>
		/// The data instances of the scope, as the instance list shows them: of each module for a task,
		/// at the program pointer for the current execution (a task url with the controller's prefix).
		/// </summary>
		private RapidDataInfoCollection _getScopeData(string scopeUrl, string dataTypeUrl, Regex filter)
		{
			RapidDataInfoCollection col = new RapidDataInfoCollection();
			RobSymbolDynamic scope = _scopeBrowser.Rapid.GetRobSymbolDynamic(scopeUrl);
			// "RAPID" after position 0 means a prefixed task url, i.e. the current execution. This
			// test must come before the plain task branch, since both match a task.
			if (scope.Type == SymbolType.Task && scopeUrl.IndexOf("RAPID") > 0)
			{
				col = GetRapidDataInCurrentContext(scopeUrl, dataTypeUrl, filter);
			}
			else if (scope.Type == SymbolType.Task)
			{
				// A plain task lists every module's data, local ones included, without the
				// installed data.
				foreach (ScopeInfo module in _scopeBrowser.GetModules(new ScopeInfo(scope.Name, scope.Url, ScopeInfo.ScopeInfoType.Task)))
				{
					col.AddRange(_search(module.Url, dataTypeUrl, false, SymbolSearchMethod.BaseAndAlias, filter));
				}
			}
			else
			{
				// Any other scope lists only its own block, not the blocks inside it.
				col = _search(scopeUrl, dataTypeUrl, false, SymbolSearchMethod.BaseAndAlias, filter);
			}
			return col;
		}

		private RapidDataInfoCollection _search(string blockUrl, string dataTypeUrl, bool recursive, SymbolSearchMethod method, Regex filter)
		{
			SearchPropertiesLimited sp;
			SearchPropertiesLimited.ResetSearchProperties(out sp);
			// Only VAR, PERS and CONST instances count as data.
			sp.Types = SymbolType.Variable | SymbolType.Persistent | SymbolType.Constant;
			sp.Recursive = recursive;
			sp.Method = method;
			sp.Builtin = false;
			sp.Installed = false;
			RapidDataInfoCollection col = new RapidDataInfoCollection();
			foreach (RobSymbolDynamic sym in _scopeBrowser.Rapid.SearchSymbolsAndGetProperties(sp, dataTypeUrl, string.Empty, blockUrl))
			{
				// The filter is applied here to the name; null lets every instance through.
				if (filter == null || filter.IsMatch(sym.Name))
				{
					col.Add(RapidDataInfo.CreateFromUrl(sym.Url));
				}
			}
			return col;
		}

		#endregion
	}
}
