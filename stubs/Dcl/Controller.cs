// Stand-in for the robot controller (device, Dcl): operating mode, state, user grants and the
// robot's position, from controller.cfg (key=value) in DCL_CONTROLLER_DIR, watched for changes
// as the program's module files are.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using DRAVEVIO.Robotics.Dcl.Rapid;

namespace DRAVEVIO.Robotics.Dcl
{
	public static class DclBase
	{
		/// <summary>The prefix of the controller's URLs.</summary>
		public static string ControllerUrl
		{
			get { return "/ctrl"; }
		}
	}

	public static class DclConsole
	{
		public static void WriteLine(string text)
		{
			Console.Error.WriteLine(text);
		}
	}

	public enum ReturnCodeRobAPI
	{
		UninitError = -1073442814,
	}

	public enum UASGrant
	{
		RapidEdit,
		MOD,
		ProgramPointerModify,
	}

	/// <summary>
	/// The robot controller.
	/// </summary>
	public class Controller : IDisposable
	{
		private static readonly List<Controller> _live = new List<Controller>();
		private static Timer _watch;
		private static DateTime _cfgTime;
		private static string _cfgFile;
		private static Dictionary<string, string> _cfg = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

		public enum StateType { Init, MotorsOff, MotorsOn, GuardStop, EmergencyStop, SystemFailure }
		public enum OperatingModeType { Auto, Manual, ManualFullSpeed }

		/// <summary>A right the user has.</summary>
		public class Grant
		{
		}

		public class StateTypeArgs : EventArgs
		{
			public StateTypeArgs(StateType state)
			{
				State = state;
			}

			public StateType State { get; }
		}

		public class OperatingModeTypeArgs : EventArgs
		{
			public OperatingModeTypeArgs(OperatingModeType mode)
			{
				OperatingMode = mode;
			}

			public OperatingModeType OperatingMode { get; }
		}

		public delegate void StateChangeHandler(object sender, StateTypeArgs e);
		public delegate void OperatingModeChangeHandler(object sender, OperatingModeTypeArgs e);

		public event StateChangeHandler StateChange;
		public event OperatingModeChangeHandler OperatingModeChange;

		public Controller()
		{
			_onTick();
			lock (_live)
			{
				if (_watch == null)
				{
					_watch = new Timer(delegate { _onTick(); }, null, 300, 300);
				}
				_live.Add(this);
			}
		}

		private static string _file
		{
			get { return Path.Combine(RapidProgram.Folder, "controller.cfg"); }
		}

		/// <summary>Reads controller.cfg when it has changed since it was read last; true when it had.</summary>
		private static bool _reload()
		{
			DateTime time = File.Exists(_file) ? File.GetLastWriteTimeUtc(_file) : DateTime.MinValue;
			if (time == _cfgTime && _file == _cfgFile)
			{
				return false;
			}
			_cfgTime = time;
			_cfgFile = _file;
			Dictionary<string, string> cfg = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			if (time != DateTime.MinValue)
			{
				foreach (string line in File.ReadAllLines(_file))
				{
					int eq = line.IndexOf('=');
					if (eq > 0)
					{
						cfg[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
					}
				}
			}
			_cfg = cfg;
			return true;
		}

		private static void _onTick()
		{
			Controller[] live;
			OperatingModeType mode;
			StateType state;
			RapidProgram.Reload();
			lock (_live)
			{
				mode = _mode;
				state = _state;
				if (!_reload())
				{
					return;
				}
				live = _live.ToArray();
			}
			foreach (Controller c in live)
			{
				if (_mode != mode)
				{
					c.OperatingModeChange?.Invoke(c, new OperatingModeTypeArgs(_mode));
				}
				if (_state != state)
				{
					c.StateChange?.Invoke(c, new StateTypeArgs(_state));
				}
			}
		}

		private static string _get(string key, string standard)
		{
			string value;
			return _cfg.TryGetValue(key, out value) ? value : standard;
		}

		private static OperatingModeType _mode
		{
			get { return (OperatingModeType)Enum.Parse(typeof(OperatingModeType), _get("OperatingMode", "Manual"), true); }
		}

		private static StateType _state
		{
			get { return (StateType)Enum.Parse(typeof(StateType), _get("State", "MotorsOn"), true); }
		}

		public OperatingModeType OperatingMode
		{
			get { return _mode; }
		}

		public StateType State
		{
			get { return _state; }
		}

		/// <summary>The grant; null when controller.cfg lists it under Denied.</summary>
		public Grant CheckUASRights(UASGrant grant)
		{
			bool denied = _get("Denied", string.Empty).Split(',').Any(d => string.Equals(d.Trim(), grant.ToString(), StringComparison.OrdinalIgnoreCase));
			return denied ? null : new Grant();
		}

		/// <summary>The robot's current position as a literal of the data type (robtarget or jointtarget).</summary>
		public string GetCurrentPosition(string dataType)
		{
			return _get(dataType, RapidProgram.DefaultValue(dataType, new int[0]));
		}

		public void Dispose()
		{
			lock (_live)
			{
				_live.Remove(this);
			}
		}
	}
}
