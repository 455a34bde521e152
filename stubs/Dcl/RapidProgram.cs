// Stand-in for the robot controller's program memory (device): reads the RAPID modules of the
// folder DCL_CONTROLLER_DIR (one sub-folder a task) and keeps their data as RAPID literal text;
// reads them again when a module file is added, changed or removed.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace DRAVEVIO.Robotics.Dcl.Rapid
{
	/// <summary>
	/// A symbol of the program: the root RAPID, a task, module, routine, data or data type.
	/// </summary>
	internal class RapidNode
	{
		public string Name;
		public SymbolType Kind;
		public RapidNode Parent;
		public readonly List<RapidNode> Children = new List<RapidNode>();
		public string Attributes = string.Empty;
		public string DataType;
		public int[] Dims = new int[0];
		public string Value;
		public bool Local, TaskLocal;

		public string Url
		{
			get { return Parent == null ? "RAPID" : Parent.Url + "/" + Name; }
		}

		/// <summary>This node or the nearest one above it of the kind.</summary>
		public RapidNode Up(SymbolType kind)
		{
			for (RapidNode n = this; n != null; n = n.Parent)
			{
				if ((n.Kind & kind) != 0)
				{
					return n;
				}
			}
			return null;
		}

		public RapidNode Child(string name)
		{
			return Children.Find(c => string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase));
		}

		public IEnumerable<RapidNode> Descendants()
		{
			foreach (RapidNode c in Children)
			{
				yield return c;
				foreach (RapidNode d in c.Descendants())
				{
					yield return d;
				}
			}
		}
	}

	/// <summary>
	/// The program memory: loading, look-ups, searches and value checks.
	/// </summary>
	internal static class RapidProgram
	{
		internal const int HR_NOT_FOUND = -1073442816;
		internal const int HR_VALUE = -1073442815;
		internal const SymbolType Data = SymbolType.Constant | SymbolType.Variable | SymbolType.Persistent;
		internal const SymbolType Routine = SymbolType.Procedure | SymbolType.Function | SymbolType.Trap;
		private const SymbolType _kinds = Data | Routine | SymbolType.Module | SymbolType.Task | SymbolType.Record | SymbolType.Atomic;

		// built-in data types: their components, none for an atomic type
		private static readonly Dictionary<string, string[]> _types = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase)
		{
			{ "num", null }, { "dnum", null }, { "bool", null }, { "string", null },
			{ "pos", new[] { "num", "num", "num" } },
			{ "orient", new[] { "num", "num", "num", "num" } },
			{ "pose", new[] { "pos", "orient" } },
			{ "confdata", new[] { "num", "num", "num", "num" } },
			{ "extjoint", new[] { "num", "num", "num", "num", "num", "num" } },
			{ "robjoint", new[] { "num", "num", "num", "num", "num", "num" } },
			{ "robtarget", new[] { "pos", "orient", "confdata", "extjoint" } },
			{ "jointtarget", new[] { "robjoint", "extjoint" } },
			{ "loaddata", new[] { "num", "pos", "orient", "num", "num", "num" } },
			{ "tooldata", new[] { "bool", "pose", "loaddata" } },
			{ "wobjdata", new[] { "bool", "bool", "string", "pose", "pose" } },
			{ "speeddata", new[] { "num", "num", "num", "num" } },
			{ "zonedata", new[] { "bool", "num", "num", "num", "num", "num", "num" } },
		};

		private static readonly Regex _module = new Regex(@"^\s*MODULE\s+(\w+)\s*(?:\(([^)]*)\))?", RegexOptions.IgnoreCase);
		private static readonly Regex _endModule = new Regex(@"^\s*ENDMODULE\b", RegexOptions.IgnoreCase);
		private static readonly Regex _routine = new Regex(@"^\s*(?:LOCAL\s+)?(PROC|TRAP|FUNC\s+\w+)\s+(\w+)", RegexOptions.IgnoreCase);
		private static readonly Regex _endRoutine = new Regex(@"^\s*END(PROC|FUNC|TRAP)\b", RegexOptions.IgnoreCase);
		/// <summary>
		/// A declaration is read only when its closing semicolon is on the same line, so one
		/// written over several lines is skipped, though RAPID lets a declaration span lines.
		/// </summary>
		private static readonly Regex _data = new Regex(@"^\s*(?:(LOCAL|TASK)\s+)?(VAR|PERS|CONST)\s+(\w+)\s+(\w+)\s*(?:\{([\d\s,]+)\})?\s*(?::=\s*(.*))?;", RegexOptions.IgnoreCase);

		private static RapidNode _root;
		private static string _folder;
		private static Dictionary<string, DateTime> _files = new Dictionary<string, DateTime>();
		internal static readonly object Lock = new object();

		/// <summary>The folder of the program: DCL_CONTROLLER_DIR.</summary>
		internal static string Folder
		{
			get { return Environment.GetEnvironmentVariable("DCL_CONTROLLER_DIR") ?? string.Empty; }
		}

		/// <summary>The root RAPID, loaded anew when DCL_CONTROLLER_DIR names another folder.</summary>
		internal static RapidNode Root
		{
			get
			{
				lock (Lock)
				{
					if (_root == null || _folder != Folder)
					{
						_folder = Folder;
						_root = _load(_folder);
					}
					return _root;
				}
			}
		}

		/// <summary>
		/// Reads the program again when a module file was added, changed or removed since it was read,
		/// and raises ProgramChange of the tasks of those files.
		/// </summary>
		internal static void Reload()
		{
			string[] tasks;
			lock (Lock)
			{
				if (_root == null || _folder != Folder)
				{
					return;
				}
				Dictionary<string, DateTime> files = _moduleFiles(_folder), loaded = _files;
				tasks = files.Keys.Union(loaded.Keys).Where(f => !files.ContainsKey(f) || !loaded.ContainsKey(f) || files[f] != loaded[f])
					.Select(f => Path.GetFileName(Path.GetDirectoryName(f))).Distinct().ToArray();
				if (tasks.Length > 0)
				{
					_root = _load(_folder);
				}
			}
			foreach (string task in tasks)
			{
				Task.RaiseProgramChange(task);
			}
		}

		/// <summary>The module files (*.mod, *.sys) of the tasks' folders and the times they were written.</summary>
		private static Dictionary<string, DateTime> _moduleFiles(string folder)
		{
			Dictionary<string, DateTime> files = new Dictionary<string, DateTime>();
			if (folder != string.Empty && Directory.Exists(folder))
			{
				foreach (string file in Directory.GetDirectories(folder).SelectMany(d => Directory.GetFiles(d)))
				{
					if (file.EndsWith(".mod", StringComparison.OrdinalIgnoreCase) || file.EndsWith(".sys", StringComparison.OrdinalIgnoreCase))
					{
						files[file] = File.GetLastWriteTimeUtc(file);
					}
				}
			}
			return files;
		}

		private static RapidNode _load(string folder)
		{
			RapidNode root = new RapidNode { Name = "RAPID" };
			_files = _moduleFiles(folder);
			foreach (string type in _types.Keys)
			{
				_add(root, new RapidNode { Name = type, Kind = _types[type] == null ? SymbolType.Atomic : SymbolType.Record });
			}
			_add(root, new RapidNode { Name = "tool0", Kind = SymbolType.Persistent, DataType = "tooldata", Value = "[TRUE,[[0,0,0],[1,0,0,0]],[0.001,[0,0,0.001],[1,0,0,0],0,0,0]]" });
			_add(root, new RapidNode { Name = "wobj0", Kind = SymbolType.Persistent, DataType = "wobjdata", Value = "[FALSE,TRUE,\"\",[[0,0,0],[1,0,0,0]],[[0,0,0],[1,0,0,0]]]" });
			_add(root, new RapidNode { Name = "load0", Kind = SymbolType.Persistent, DataType = "loaddata", Value = "[0.001,[0,0,0.001],[1,0,0,0],0,0,0]" });
			if (folder != string.Empty && Directory.Exists(folder))
			{
				foreach (string dir in Directory.GetDirectories(folder).OrderBy(d => d, StringComparer.Ordinal))
				{
					RapidNode task = _add(root, new RapidNode { Name = Path.GetFileName(dir), Kind = SymbolType.Task });
					foreach (string file in _files.Keys.Where(f => Path.GetDirectoryName(f) == dir).OrderBy(f => f, StringComparer.Ordinal))
					{
						_read(task, File.ReadAllLines(file));
					}
				}
			}
			return root;
		}

		private static RapidNode _add(RapidNode parent, RapidNode node)
		{
			node.Parent = parent;
			parent.Children.Add(node);
			return node;
		}

		private static void _read(RapidNode task, string[] lines)
		{
			RapidNode module = null, routine = null;
			foreach (string line in lines)
			{
				Match m;
				if ((m = _module.Match(line)).Success)
				{
					module = _add(task, new RapidNode { Name = m.Groups[1].Value, Kind = SymbolType.Module, Attributes = m.Groups[2].Value.ToUpperInvariant() });
				}
				else if (_endModule.IsMatch(line))
				{
					module = null;
				}
				else if (module != null && (m = _routine.Match(line)).Success)
				{
					string kind = m.Groups[1].Value.ToUpperInvariant();
					routine = _add(module, new RapidNode { Name = m.Groups[2].Value, Kind = kind == "PROC" ? SymbolType.Procedure : kind == "TRAP" ? SymbolType.Trap : SymbolType.Function });
				}
				else if (_endRoutine.IsMatch(line))
				{
					routine = null;
				}
				else if (module != null && (m = _data.Match(line)).Success)
				{
					string decl = m.Groups[2].Value.ToUpperInvariant();
					RapidNode data = new RapidNode
					{
						Name = m.Groups[4].Value,
						Kind = decl == "VAR" ? SymbolType.Variable : decl == "PERS" ? SymbolType.Persistent : SymbolType.Constant,
						DataType = m.Groups[3].Value,
						Local = m.Groups[1].Value.ToUpperInvariant() == "LOCAL",
						TaskLocal = m.Groups[1].Value.ToUpperInvariant() == "TASK",
						Dims = m.Groups[5].Success ? m.Groups[5].Value.Split(',').Select(d => int.Parse(d.Trim())).ToArray() : new int[0],
					};
					data.Value = m.Groups[6].Success ? m.Groups[6].Value.Trim() : DefaultValue(data.DataType, data.Dims);
					_add(routine ?? module, data);
				}
			}
		}

		/// <summary>The node of a URL: the part from RAPID on counts.</summary>
		internal static RapidNode Resolve(string url)
		{
			RapidNode node = TryResolve(url);
			if (node == null)
			{
				throw new GeneralException("Symbol not found: " + url, HR_NOT_FOUND, null);
			}
			return node;
		}

		/// <summary>The node of the kind that holds the URL's node.</summary>
		internal static RapidNode ResolveUp(string url, SymbolType kind)
		{
			RapidNode node = Resolve(url).Up(kind);
			if (node == null)
			{
				throw new GeneralException(string.Format("No {0} in {1}", kind, url), HR_NOT_FOUND, null);
			}
			return node;
		}

		internal static RapidNode TryResolve(string url)
		{
			int i = url == null ? -1 : url.IndexOf("RAPID", StringComparison.Ordinal);
			if (i < 0)
			{
				return null;
			}
			string[] parts = url.Substring(i).Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
			RapidNode node = Root;
			for (int p = 1; node != null && p < parts.Length; p++)
			{
				node = node.Child(parts[p]);
			}
			return node;
		}

		/// <summary>
		/// The symbols in the block (and below it when recursive; with the built-in ones when asked)
		/// of the kinds asked, of the data type when one is given, whose name matches the pattern.
		/// </summary>
		internal static List<RapidNode> Search(SearchPropertiesLimited sp, string dataTypeUrl, string namePattern, string blockUrl)
		{
			RapidNode block = Resolve(blockUrl);
			IEnumerable<RapidNode> found = sp.Recursive ? block.Descendants() : block.Children;
			if (block.Parent != null)
			{
				found = found.Concat(block.Up(SymbolType.Task) == null ? new RapidNode[0] :
					Root.Children.Where(n => sp.Builtin && (n.Kind & (SymbolType.Record | SymbolType.Atomic)) != 0 || sp.Installed && (n.Kind & Data) != 0));
			}
			SymbolType kinds = sp.Types & _kinds;
			string typeName = string.IsNullOrEmpty(dataTypeUrl) ? null : dataTypeUrl.Substring(dataTypeUrl.LastIndexOf('/') + 1);
			Regex name = string.IsNullOrEmpty(namePattern) ? null : new Regex("^(?:" + namePattern + ")$", RegexOptions.IgnoreCase);
			return found.Where(n => (kinds == 0 || (n.Kind & kinds) != 0)
				&& (typeName == null || string.Equals(n.DataType, typeName, StringComparison.OrdinalIgnoreCase))
				&& (name == null || name.IsMatch(n.Name))).ToList();
		}

		/// <summary>Raises ProgramChange of the task that holds the node.</summary>
		internal static void Changed(RapidNode node)
		{
			RapidNode task = node.Up(SymbolType.Task);
			if (task != null)
			{
				Task.RaiseProgramChange(task.Name);
			}
		}

		#region Values

		/// <summary>
		/// Only the types in _types count here, so this is false for other RAPID types such as
		/// byte, which a controller knows; data of such a type gets an empty default and Check
		/// refuses every value for it.
		/// </summary>
		internal static bool IsDataType(string name)
		{
			return _types.ContainsKey(name);
		}

		/// <summary>The default value of a data type (an array of it when dims are given).</summary>
		internal static string DefaultValue(string type, int[] dims)
		{
			if (dims.Length > 0)
			{
				string element = DefaultValue(type, dims.Skip(1).ToArray());
				return "[" + string.Join(",", Enumerable.Repeat(element, dims[0])) + "]";
			}
			string[] components;
			if (!_types.TryGetValue(type, out components))
			{
				return string.Empty;
			}
			if (components == null)
			{
				return type.ToLowerInvariant() == "bool" ? "FALSE" : type.ToLowerInvariant() == "string" ? "\"\"" : "0";
			}
			if (type.ToLowerInvariant() == "orient")
			{
				return "[1,0,0,0]";
			}
			return "[" + string.Join(",", components.Select(c => DefaultValue(c, new int[0]))) + "]";
		}

		/// <summary>
		/// The value as a tree: a string for an atomic value, a list for a record or an array; null when it is no RAPID literal.
		/// </summary>
		internal static object Parse(string text)
		{
			int i = 0;
			text = text ?? string.Empty;
			object value = _parse(text, ref i);
			_skipBlanks(text, ref i);
			return i == text.Length ? value : null;
		}

		private static void _skipBlanks(string s, ref int i)
		{
			while (i < s.Length && char.IsWhiteSpace(s[i]))
			{
				i++;
			}
		}

		private static object _parse(string s, ref int i)
		{
			_skipBlanks(s, ref i);
			if (i < s.Length && s[i] == '[')
			{
				List<object> list = new List<object>();
				i++;
				while (true)
				{
					object item = _parse(s, ref i);
					if (item == null)
					{
						return null;
					}
					list.Add(item);
					_skipBlanks(s, ref i);
					if (i < s.Length && s[i] == ',')
					{
						i++;
					}
					else if (i < s.Length && s[i] == ']')
					{
						i++;
						return list;
					}
					else
					{
						return null;
					}
				}
			}
			int start = i;
			if (i < s.Length && s[i] == '"')
			{
				i = s.IndexOf('"', i + 1);
				if (i < 0)
				{
					return null;
				}
				i++;
			}
			else
			{
				while (i < s.Length && s[i] != ',' && s[i] != ']' && s[i] != '[' && !char.IsWhiteSpace(s[i]))
				{
					i++;
				}
			}
			return i > start ? s.Substring(start, i - start) : null;
		}

		internal static string Format(object value)
		{
			List<object> list = value as List<object>;
			return list == null ? (string)value : "[" + string.Join(",", list.Select(Format)) + "]";
		}

		/// <summary>True when the value tree fits the data type (an array of it when dims are given).</summary>
		internal static bool Fits(object value, string type, int[] dims)
		{
			List<object> list = value as List<object>;
			if (dims.Length > 0)
			{
				return list != null && list.Count == dims[0] && list.All(v => Fits(v, type, dims.Skip(1).ToArray()));
			}
			string[] components;
			if (value == null || !_types.TryGetValue(type, out components))
			{
				return false;
			}
			if (components != null)
			{
				return list != null && list.Count == components.Length && list.Select((v, k) => Fits(v, components[k], dims)).All(ok => ok);
			}
			string atom = value as string;
			double number;
			switch (type.ToLowerInvariant())
			{
				case "bool":
					return atom != null && (atom.ToUpperInvariant() == "TRUE" || atom.ToUpperInvariant() == "FALSE");
				case "string":
					// A string is not held to the RAPID limit of 80 characters here, and a string
					// holding a doubled quote does not parse, though RAPID writes a quote inside a
					// string that way.
					return atom != null && atom.Length >= 2 && atom.StartsWith("\"") && atom.EndsWith("\"");
				default:
					// Anything double.TryParse takes counts as a number here, "NaN" and "Infinity"
					// among them, and a num is not held to its single-precision range, unlike on a
					// controller.
					return atom != null && double.TryParse(atom, NumberStyles.Float, CultureInfo.InvariantCulture, out number);
			}
		}

		/// <summary>Checks a value against the data type; a bad one is refused with a GeneralException.</summary>
		internal static string Check(string value, string type, int[] dims)
		{
			object tree = Parse(value);
			if (!Fits(tree, type, dims))
			{
				throw new GeneralException(string.Format("The value '{0}' is not a valid {1}.", value, type), HR_VALUE, null);
			}
			return Format(tree);
		}

		#endregion
	}
}
