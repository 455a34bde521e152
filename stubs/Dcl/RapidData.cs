// Stand-in for the robot controller's RAPID data API (device, Dcl.Rapid): data instances, their
// values and their declarations.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace DRAVEVIO.Robotics.Dcl.Rapid
{
	/// <summary>
	/// A data instance of the program, as it was declared when the info was made.
	/// </summary>
	public class RapidDataInfo : SymbolInfo, IComparable
	{
		private readonly RapidNode _task, _module, _routine;

		internal RapidDataInfo(RapidNode node) : base(node.Name, node.Url, node.Kind)
		{
			DataType = node.DataType;
			Dimensions = node.Dims;
			IsLocal = node.Local;
			IsTaskLocal = node.TaskLocal;
			_task = node.Up(SymbolType.Task);
			_module = node.Up(SymbolType.Module);
			_routine = node.Up(RapidProgram.Routine);
		}

		public static RapidDataInfo CreateFromUrl(string url)
		{
			return new RapidDataInfo(RapidProgram.Resolve(url));
		}

		public string DataType { get; }
		public int[] Dimensions { get; }
		public bool IsArray { get { return Dimensions.Length > 0; } }
		public bool IsLocal { get; }
		public bool IsTaskLocal { get; }
		/// <summary>Routine data.</summary>
		public bool IsStacked { get { return _routine != null; } }
		public bool IsValueType { get { return true; } }
		public string CompleteUrl { get { return DclBase.ControllerUrl + "/" + SymbolUrl; } }
		public string TaskName { get { return _task == null ? string.Empty : _task.Name; } }
		public string ModuleName { get { return _module == null ? string.Empty : _module.Name; } }
		public string TaskUrl { get { return _task == null ? string.Empty : _task.Url; } }
		public string ModuleUrl { get { return _module == null ? string.Empty : _module.Url; } }
		public string RoutineUrl { get { return _routine == null ? string.Empty : _routine.Url; } }

		int IComparable.CompareTo(object obj)
		{
			RapidDataInfo other = (RapidDataInfo)obj;
			int c = string.Compare(Name, other.Name, StringComparison.OrdinalIgnoreCase);
			return c != 0 ? c : string.CompareOrdinal(Url, other.Url);
		}
	}

	public class RapidDataInfoCollection : List<RapidDataInfo>
	{
		public RapidDataInfoCollection()
		{
		}

		public RapidDataInfoCollection(int capacity) : base(capacity)
		{
		}
	}

	/// <summary>
	/// A place in a module's text: here the index of a declaration in its block.
	/// </summary>
	public struct TextPos
	{
		public static readonly TextPos Empty = new TextPos(-1, -1);

		public TextPos(int line, int column)
		{
			Line = line;
			Column = column;
		}

		public int Line { get; }
		public int Column { get; }
	}

	/// <summary>
	/// A module of the program.
	/// </summary>
	public class Module : IDisposable
	{
		private readonly RapidNode _module;

		public Module(ModuleInfo info)
		{
			_module = RapidProgram.Resolve(info.Url);
		}

		public void GetSymbolDeclaration(string url, out TextPos declaration, out TextPos initialization)
		{
			RapidNode node = RapidProgram.Resolve(url);
			declaration = initialization = new TextPos(node.Parent.Children.IndexOf(node), 0);
		}

		public void Dispose()
		{
		}
	}

	/// <summary>
	/// A data instance: a declared one, or a new one that writing declares.
	/// </summary>
	public class RapidData : IDisposable
	{
		private static readonly Regex _rapidName = new Regex(@"^[A-Za-z][A-Za-z0-9_]{0,31}$");
		private RapidNode _node;
		private readonly TextPos _declPos = TextPos.Empty;
		protected int[] _dims = new int[0];

		public enum ValueType { Current, Initialized }

		public RapidData(RapidDataInfo info)
		{
			_node = RapidProgram.Resolve(info.Url);
			Name = _node.Name;
			DataType = _node.DataType;
			ParentUrl = _node.Parent.Url;
			Local = _node.Local;
			Shared = !_node.TaskLocal;
			SymbolType = _node.Kind;
			_dims = _node.Dims;
		}

		/// <summary>A data not yet declared, next to declPos in the block parentUrl; an empty name gets a free one.</summary>
		public RapidData(string dataType, string parentUrl, string name, TextPos declPos)
		{
			DataType = dataType;
			ParentUrl = parentUrl;
			SymbolType = SymbolType.Variable;
			Shared = true;
			_declPos = declPos;
			Name = name;
			RapidNode parent = RapidProgram.Resolve(parentUrl);
			for (int n = 1; string.IsNullOrEmpty(Name); n++)
			{
				Name = parent.Child(dataType + n) == null ? dataType + n : null;
			}
		}

		public string Name { get; set; }
		public string DataType { get; }
		public string ParentUrl { get; set; }
		public bool Local { get; set; }
		/// <summary>False for a TASK PERS.</summary>
		public bool Shared { get; set; }
		public SymbolType SymbolType { get; set; }

		public string ModuleUrl
		{
			get { return RapidProgram.ResolveUp(ParentUrl, SymbolType.Module).Url; }
		}

		public RapidDataInfo RapidDataInfo
		{
			get { return new RapidDataInfo(_node ?? RapidProgram.Resolve(ParentUrl + "/" + Name)); }
		}

		/// <summary>The value as RAPID text; the data type's default for a data not yet declared.</summary>
		public string Read(ValueType valueType)
		{
			lock (RapidProgram.Lock)
			{
				return _node == null ? RapidProgram.DefaultValue(DataType, _dims) : _node.Value;
			}
		}

		/// <summary>The value of one array element (indexes from 1).</summary>
		public string ReadElement(int[] indexes)
		{
			lock (RapidProgram.Lock)
			{
				return RapidProgram.Format(_element(RapidProgram.Parse(Read(ValueType.Current)), indexes));
			}
		}

		/// <summary>Writes the value, checked against the data type; declares a data not yet declared.</summary>
		public void Write(string value, ValueType valueType)
		{
			lock (RapidProgram.Lock)
			{
				value = RapidProgram.Check(value, DataType, _dims);
				if (_node != null)
				{
					_node.Value = value;
					return;
				}
				RapidNode parent = RapidProgram.Resolve(ParentUrl);
				if (!_rapidName.IsMatch(Name ?? string.Empty) || parent.Child(Name) != null || RapidProgram.IsDataType(Name))
				{
					throw new GeneralException(string.Format("'{0}' is no free RAPID name in {1}.", Name, ParentUrl), RapidProgram.HR_VALUE, null);
				}
				_node = new RapidNode
				{
					Name = Name, Kind = SymbolType, Parent = parent, DataType = DataType, Dims = _dims, Value = value,
					Local = Local, TaskLocal = SymbolType == SymbolType.Persistent && !Shared,
				};
				int at = _declPos.Column >= 0 ? _declPos.Line + 1 : parent.Children.FindIndex(c => (c.Kind & RapidProgram.Routine) != 0);
				parent.Children.Insert(at < 0 ? parent.Children.Count : at, _node);
			}
			RapidProgram.Changed(_node);
		}

		/// <summary>Writes one array element (indexes from 1), checked against the data type.</summary>
		public void WriteElement(int[] indexes, string value)
		{
			lock (RapidProgram.Lock)
			{
				object tree = RapidProgram.Parse(_node.Value);
				List<object> row = (List<object>)_element(tree, indexes.Take(indexes.Length - 1).ToArray());
				row[indexes[indexes.Length - 1] - 1] = RapidProgram.Parse(RapidProgram.Check(value, DataType, new int[0]));
				_node.Value = RapidProgram.Format(tree);
			}
		}

		/// <summary>Removes the declaration.</summary>
		public void Delete()
		{
			lock (RapidProgram.Lock)
			{
				_node.Parent.Children.Remove(_node);
			}
			RapidProgram.Changed(_node);
			_node = null;
		}

		private static object _element(object tree, int[] indexes)
		{
			foreach (int i in indexes)
			{
				List<object> list = tree as List<object>;
				if (list == null || i < 1 || i > list.Count)
				{
					throw new GeneralException("Array index out of bounds.", RapidProgram.HR_VALUE, null);
				}
				tree = list[i - 1];
			}
			return tree;
		}

		public void Dispose()
		{
		}
	}

	/// <summary>
	/// An array data not yet declared.
	/// </summary>
	public class RapidArrayData : RapidData
	{
		public RapidArrayData(string dataType, string parentUrl, int[] dimensions, TextPos declPos)
			: base(dataType, parentUrl, string.Empty, declPos)
		{
			_dims = dimensions;
		}
	}
}
