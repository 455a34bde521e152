using System;
using System.IO;
using System.Linq;
using System.Reflection;
using DRAVEVIO.Robotics.WinCore.TPAppFwkRuntime;
using DRAVEVIO.Robotics.Tps.Controls;
using Xunit;

namespace Tests
{
	/// <summary>
	/// Operating mode, controller state and user authorization.
	/// </summary>
	public class ModeTests
	{
		private const string Types = "PrgDataDataTypesLV", Instances = "PrgDataDataInsLV", Bar = "PrgDataDataInsCmdBar";
		private const string AutoText = "The controller is in automatic mode. The data cannot be changed.";
		private const string FullSpeedText = "The controller is in manual full speed mode. The data cannot be changed.";
		private const string Denied = "You do not have the rights for this action.";

		private static Session Start(string cfg)
		{
			Session s = new Session("T_ROB1/MainModule.mod", Session.Main, "controller.cfg", cfg);
			s.Tap(Types, "num");
			s.Tap(Instances, "counter", 1);
			return s;
		}

		[Fact]
		public void AutoMakesTheViewReadOnly()
		{
			using (Session s = Start("OperatingMode=Auto"))
			{
				s.Command(Bar, "New...");
				Assert.Equal(new[] { AutoText }, s.Messages);
				s.Answer("OK");
				s.Command(Bar, "Edit", "Delete");
				Assert.Equal(new[] { AutoText }, s.Messages);
				Assert.Null(s.Dialog<TpsCtrlRapidDataDelete>());
			}
		}

		[Fact]
		public void ModeAndStateChangesTakeEffectAtOnce()
		{
			using (Session s = Start("OperatingMode=Manual"))
			{
				s.Command(Bar, "New...");
				Assert.NotNull(s.Dialog<TpsCtrlRapidDataAdd>());
				s.Write("controller.cfg", "OperatingMode=Auto");
				Session.Pump(() => s.Dialog<TpsCtrlRapidDataAdd>() == null);
				Assert.Null(s.Dialog<TpsCtrlRapidDataAdd>());
				s.Command(Bar, "Edit", "Change Declaration");
				Assert.Equal(new[] { AutoText }, s.Messages);
				s.Answer("OK");
				s.Write("controller.cfg", "OperatingMode=Manual\nState=SystemFailure");
				Session.Pump(() => false);
				s.Command(Bar, "New...");
				Assert.Equal(new[] { "The controller is in system failure state. The data cannot be changed." }, s.Messages);
			}
		}

		[Fact]
		public void LeavingAutoHoldsForInstancesShownLater()
		{
			using (Session s = new Session("T_ROB1/MainModule.mod", Session.Main, "controller.cfg", "OperatingMode=Auto"))
			{
				s.Write("controller.cfg", "OperatingMode=ManualFullSpeed");
				Session.Pump(() => false);
				s.Tap(Types, "num");
				s.Tap(Instances, "counter", 1);
				s.Command(Bar, "Edit", "Change Value");
				Assert.Equal(new[] { FullSpeedText }, s.Messages);
			}
		}

		[Fact]
		public void ManualFullSpeedRefusesChangingAValue()
		{
			using (Session s = Start("OperatingMode=ManualFullSpeed"))
			{
				s.Command(Bar, "Edit", "Change Value");
				Assert.Equal(new[] { FullSpeedText }, s.Messages);
				Assert.Null(s.Dialog<TpsCtrlRapidDataEditValue>());
			}
		}

		[Fact]
		public void MissingGrantsGiveAccessDenied()
		{
			using (Session s = Start("Denied=RapidEdit,MOD"))
			{
				s.Command(Bar, "New...");
				Assert.Equal(new[] { Denied }, s.Messages);
				s.Answer("OK");
				s.Tap(Instances, "counter", 1);
				Assert.Equal(new[] { Denied }, s.Messages);
				Assert.Null(s.Dialog<TpsCtrlRapidDataEditValue>());
			}
		}

		[Fact]
		public void ViewLevelSetsTheCommandBarAlsoWhileOpen()
		{
			string file = Path.Combine(Path.GetDirectoryName(new Uri(typeof(Session).Assembly.CodeBase).LocalPath), "FPSystemSettings.xml");
			string basic = File.ReadAllText(file);
			try
			{
				File.WriteAllText(file, basic.Replace("\"Basic\"", "\"BasicAndAdvanced\""));
				using (Session s = Start("Denied=RapidEdit"))
				{
					Assert.Equal("", s.MenuItem(Bar).MenuItems[1].Text);
					File.WriteAllText(file, basic);
					Session.Pump(() => s.MenuItem(Bar).MenuItems[1].Text != "");
					Assert.Equal("New...", s.MenuItem(Bar).MenuItems[1].Text);
					typeof(TafReflector).GetMethod("Publish", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { "XML_FILE_CHANGED" });
					s.Command(Bar, "New...");
					Assert.Equal(new[] { Denied }, s.Messages);
					s.Answer("OK");
					s.Command(Bar, "Edit", "Delete");
					Assert.Equal(new[] { Denied }, s.Messages);
					Assert.Null(s.Dialog<TpsCtrlRapidDataDelete>());
				}
			}
			finally
			{
				File.WriteAllText(file, basic);
			}
		}
	}
}
