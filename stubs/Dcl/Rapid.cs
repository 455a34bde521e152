// Stand-in for the robot controller's RAPID API (device, Dcl.Rapid): symbols, searches, tasks.
using System;
using System.Collections.Generic;
using System.Linq;

namespace DRAVEVIO.Robotics.Dcl.Rapid
{
	[Flags]
	public enum SymbolType
	{
		Undefined = 0,
		Constant = 0x1,
		Variable = 0x2,
		Persistent = 0x4,
		Function = 0x8,
		Procedure = 0x10,
		Trap = 0x20,
		Module = 0x40,
		Task = 0x80,
		Record = 0x100,
		Atomic = 0x200,
		Global = 0x1000,
		Local = 0x2000,
		ImportedInCurrentModule = 0x4000,
		PersistentVar = Persistent,
	}

	public enum SymbolSearchMethod { Off, BaseOnly, BaseAndAlias }

	[Flags]
	public enum SymbolSearchOutput { Nothing = 0, Url = 1, Name = 2, Type = 4, NumberOfChildren = 8 }

	[Flags]
	public enum SymbolSearchBlockType { BlockOutside = 1, BlockInBlock = 2, BlockTrap = 4 }

	/// <summary>
	/// What a symbol search looks for.
	/// </summary>
	public struct SearchPropertiesLimited
	{
		public SymbolSearchMethod Method;
		public int Line, Column, StackFrame;
		public bool Recursive, OnlyUsed, AliasEqualToBase, EqualInReferenceContext, ReadOnly, ReadWrite, LoopVariable;
		public bool Builtin, Installed, LocalVisibility, GlobalVisibility;
		public SymbolSearchOutput Output;
		public SymbolType Types;

		public static void ResetSearchProperties(out SearchPropertiesLimited sp)
		{
			sp = new SearchPropertiesLimited();
			sp.Method = SymbolSearchMethod.BaseAndAlias;
			sp.Recursive = sp.EqualInReferenceContext = sp.ReadOnly = sp.ReadWrite = true;
			sp.Builtin = sp.Installed = sp.LocalVisibility = sp.GlobalVisibility = true;
			sp.Output = SymbolSearchOutput.Url | SymbolSearchOutput.Name | SymbolSearchOutput.Type;
		}
	}

	/// <summary>
	/// A symbol as a search finds it.
	/// </summary>
	public class RobSymbolDynamic
	{
		internal RobSymbolDynamic(RapidNode node)
		{
			Node = node;
		}

		internal RapidNode Node { get; }
		public string Name { get { return Node.Name; } }
		public string Url { get { return Node.Url; } }
		public SymbolType Type { get { return Node.Kind; } }
	}

	/// <summary>
	/// Name, URL and type of a symbol.
	/// </summary>
	public class SymbolInfo
	{
		public SymbolInfo(string name, string url, SymbolType type)
		{
			Name = name;
			Url = url;
			Type = type;
		}

		public string Name { get; protected set; }
		public string Url { get; protected set; }
		public SymbolType Type { get; protected set; }

		/// <summary>The URL from RAPID on.</summary>
		public string SymbolUrl
		{
			get { return Url.Substring(Math.Max(0, Url.IndexOf("RAPID", StringComparison.Ordinal))); }
		}
	}

	public class ModuleInfo : SymbolInfo
	{
		private readonly string _attributes;

		public ModuleInfo(RobSymbolDynamic symbol) : base(symbol.Name, symbol.Url, symbol.Type)
		{
			_attributes = "," + symbol.Node.Attributes.Replace(" ", string.Empty) + ",";
		}

		public static ModuleInfo CreateFromUrl(string url)
		{
			return new ModuleInfo(new RobSymbolDynamic(RapidProgram.ResolveUp(url, SymbolType.Module)));
		}

		public bool IsReadOnly { get { return _attributes.Contains(",READONLY,"); } }
		public bool IsViewOnly { get { return _attributes.Contains(",VIEWONLY,"); } }
		public bool IsNoView { get { return _attributes.Contains(",NOVIEW,"); } }
		public bool IsEncoded { get { return _attributes.Contains(",ENCODED,"); } }
	}

	public class RoutineInfo : SymbolInfo
	{
		private RoutineInfo(RapidNode node) : base(node.Name, node.Url, node.Kind)
		{
		}

		/// <summary>The routine of the URL; null when the URL names no routine.</summary>
		public static RoutineInfo CreateFromUrl(string url)
		{
			RapidNode node = RapidProgram.TryResolve(url);
			node = node == null ? null : node.Up(RapidProgram.Routine);
			return node == null ? null : new RoutineInfo(node);
		}
	}

	public class TaskInfo
	{
		public TaskInfo(string name)
		{
			Name = RapidProgram.Resolve("RAPID/" + name).Name;
		}

		public static TaskInfo CreateFromUrl(string url)
		{
			return new TaskInfo(RapidProgram.ResolveUp(url, SymbolType.Task).Name);
		}

		public string Name { get; }

		public string Url
		{
			get { return DclBase.ControllerUrl + "/RAPID/" + Name; }
		}
	}

	public class ProgramPointer
	{
		internal ProgramPointer(RoutineInfo routine)
		{
			Routine = routine;
		}

		public RoutineInfo Routine { get; }
	}

	/// <summary>
	/// A RAPID task: its program pointer and its program changes.
	/// </summary>
	public class Task : IDisposable
	{
		private static readonly List<Task> _live = new List<Task>();

		public class ProgramArgs : EventArgs
		{
		}

		public delegate void ProgramChangeHandler(object sender, ProgramArgs e);

		public event ProgramChangeHandler ProgramChange;

		public Task(TaskInfo info)
		{
			Info = info;
			lock (_live)
			{
				_live.Add(this);
			}
		}

		public TaskInfo Info { get; }

		/// <summary>The program pointer stands at the task's routine main when there is one.</summary>
		public ProgramPointer ProgramPointer
		{
			get
			{
				RapidNode main = RapidProgram.Resolve(Info.Url).Descendants().FirstOrDefault(n => n.Kind == SymbolType.Procedure && string.Equals(n.Name, "main", StringComparison.OrdinalIgnoreCase));
				return main == null ? null : new ProgramPointer(RoutineInfo.CreateFromUrl(main.Url));
			}
		}

		internal static void RaiseProgramChange(string taskName)
		{
			Task[] tasks;
			lock (_live)
			{
				tasks = _live.Where(t => t.Info.Name == taskName).ToArray();
			}
			foreach (Task t in tasks)
			{
				t.ProgramChange?.Invoke(t, new ProgramArgs());
			}
		}

		public void Dispose()
		{
			lock (_live)
			{
				_live.Remove(this);
			}
		}
	}

	/// <summary>
	/// The RAPID program memory of the controller.
	/// </summary>
	public class Rapid : IDisposable
	{
		public TaskInfo[] Tasks
		{
			get { return RapidProgram.Root.Children.Where(n => n.Kind == SymbolType.Task).Select(n => new TaskInfo(n.Name)).ToArray(); }
		}

		/// <summary>The symbol of the URL; a GeneralException when there is none.</summary>
		public RobSymbolDynamic GetRobSymbolDynamic(string url)
		{
			return new RobSymbolDynamic(RapidProgram.Resolve(url));
		}

		public bool RobSymbolExist(string url)
		{
			return RapidProgram.TryResolve(url) != null;
		}

		public RobSymbolDynamic[] SearchSymbolsAndGetProperties(SearchPropertiesLimited sp, string dataTypeUrl, string namePattern, string blockUrl)
		{
			return RapidProgram.Search(sp, dataTypeUrl, namePattern, blockUrl).Select(n => new RobSymbolDynamic(n)).ToArray();
		}

		public int SearchSymbolsNOfItems(SearchPropertiesLimited sp, string dataTypeUrl, string blockUrl, string namePattern, SymbolSearchBlockType blockType)
		{
			return RapidProgram.Search(sp, dataTypeUrl, namePattern, blockUrl).Count;
		}

		public void Dispose()
		{
		}
	}
}
