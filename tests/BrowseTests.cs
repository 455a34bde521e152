using System;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Tests
{
	/// <summary>
	/// Open, all / used types, scope, instances, filter, activation.
	/// </summary>
	public class BrowseTests
	{
		private const string Types = "PrgDataDataTypesLV", Instances = "PrgDataDataInsLV", InsBar = "PrgDataDataInsCmdBar";

		[Fact]
		public void OpenShowsTheUsedTypesOfTheFirstTask()
		{
			using (Session s = new Session())
			{
				Assert.Equal("Program Data - Used data types", s.View.Text);
				Assert.Equal(new[] { "bool", "num", "robtarget", "tooldata" }, s.Column(Types, 0));
			}
		}

		[Fact]
		public void OpenWithoutTaskSaysSoAndClosesTheView()
		{
			using (Session s = new Session("readme.txt", "no task"))
			{
				Assert.Equal(new[] { "There is no task in the controller. Program Data will be closed." }, s.Messages);
				s.Answer("OK");
				Assert.True(s.View.IsDisposed);
				Assert.True(s.Form.IsDisposed);
			}
		}

		[Fact]
		public void OpenInSystemFailureSaysSo()
		{
			using (Session s = new Session("controller.cfg", "State=SystemFailure", "T_ROB1/MainModule.mod", Session.Main))
			{
				Assert.Contains("system failure", s.Messages.Single());
			}
		}

		[Fact]
		public void ViewMenuSwitchesBetweenAllAndUsedTypes()
		{
			using (Session s = new Session())
			{
				s.Command("PrgDataDataTypesCmdBar", "View", "All data types");
				Assert.Equal("Program Data - All data types", s.View.Text);
				Assert.Contains("zonedata", s.Column(Types, 0));
				s.Command("PrgDataDataTypesCmdBar", "View", "Used data types");
				Assert.DoesNotContain("zonedata", s.Column(Types, 0));
			}
		}

		[Fact]
		public void ChangeScopeFollowsTheScopeList()
		{
			string lib = Session.Lib.Replace("ENDMODULE", "  LOCAL VAR num libLocal := 1;\nENDMODULE");
			using (Session s = new Session("T_ROB1/MainModule.mod", Session.Main, "T_ROB1/Lib.sys", lib, "T_ROB2/Other.mod", Session.Other))
			{
				s.Tap(Types, "num");
				s.Click("PrgDataScpListBtn");
				RadioButton[] radios = s.Find<Control>("PrgDataScpList").Controls.OfType<RadioButton>().ToArray();
				Session.Invoke(radios.First(r => r.Text == "Built-in data only"), "OnClick", EventArgs.Empty);
				Assert.Equal("RAPID", s.Find<Label>("PrgDataScpLbl").Text);
				Assert.Equal(new[] { "loaddata", "tooldata", "wobjdata" }, s.Column(Types, 0));
				Session.Invoke(radios.First(r => r.Text == "Current execution"), "OnClick", EventArgs.Empty);
				Assert.Equal("RAPID/T_ROB1/MainModule/main", s.Find<Label>("PrgDataScpLbl").Text);
				Assert.Equal(new[] { "counter", "libVersion", "loops", "regs" }, s.Column(Instances, 0));
				ComboBox tasks = s.Find<ComboBox>("PrgDataScpListTskCbox");
				tasks.SelectedIndex = 1;
				Session.Pump();
				Assert.Equal("RAPID/T_ROB2", s.Find<Label>("PrgDataScpLbl").Text);
				Assert.Equal(new[] { "speed" }, s.Column(Instances, 0));
				tasks.SelectedIndex = 0;
				s.Find<ComboBox>("PrgDataScpListModCbox").SelectedItem = s.Find<ComboBox>("PrgDataScpListModCbox").Items.Cast<object>().First(m => m.ToString() == "MainModule");
				Session.Pump();
				Assert.Equal(new[] { "counter", "regs" }, s.Column(Instances, 0));
				s.Find<ComboBox>("PrgDataScpListRtnCbox").SelectedIndex = 1;
				Session.Pump();
				Assert.Equal("RAPID/T_ROB1/MainModule/pick", s.Find<Label>("PrgDataScpLbl").Text);
				Assert.Equal(new[] { "grip" }, s.Column(Instances, 0));
				Assert.Equal(new[] { "Stack" }, s.Column(Instances, 3));
			}
		}

		[Fact]
		public void ShowDataListsTheInstancesWithValuesAndDeclarations()
		{
			using (Session s = new Session("T_ROB1/MainModule.mod", Session.Main.Replace("VAR num counter", "LOCAL VAR num counter").Replace("VAR num regs", "TASK PERS num regs")))
			{
				s.Tap(Types, "num");
				Assert.Equal("Data Type: num", s.View.Text);
				Assert.Equal(new[] { "counter", "regs" }, s.Column(Instances, 0));
				Assert.Equal(new[] { "3", "<Array>" }, s.Column(Instances, 1));
				Assert.Equal(new[] { "MainModule", "MainModule" }, s.Column(Instances, 2));
				Assert.Equal(new[] { "Local", "Task" }, s.Column(Instances, 3));
				new DRAVEVIO.Robotics.Dcl.Rapid.RapidData(DRAVEVIO.Robotics.Dcl.Rapid.RapidDataInfo.CreateFromUrl("RAPID/T_ROB1/MainModule/counter"))
					.Write("8", DRAVEVIO.Robotics.Dcl.Rapid.RapidData.ValueType.Current);
				s.Command(InsBar, "Refresh");
				Assert.Equal("8", s.Column(Instances, 1)[0]);
				s.Command(InsBar, "View Data Types");
				Assert.Equal("Program Data - Used data types", s.View.Text);
			}
		}

		[Fact]
		public void ScrollingLoadsTheValuesThatComeIntoView()
		{
			string decls = string.Concat(Enumerable.Range(10, 20).Select(i => "VAR num n" + i + " := " + i + ";\n"));
			using (Session s = new Session("T_ROB1/M.mod", "MODULE M\n" + decls + "ENDMODULE\n"))
			{
				s.Tap(Types, "num");
				Assert.Equal("", s.Column(Instances, 1)[19]);
				s.Find<DRAVEVIO.Robotics.Tps.Windows.Forms.ListView>(Instances).EnsureVisible(19);
				Session.Pump(() => s.Column(Instances, 1)[19] != "");
				Assert.Equal("29", s.Column(Instances, 1)[19]);
			}
		}

		[Fact]
		public void ManyInstancesAskForAFilterFirst()
		{
			string decls = string.Concat(Enumerable.Range(1, 501).Select(i => "VAR num n" + i + ";\n"));
			using (Session s = new Session("T_ROB1/Big.mod", "MODULE Big\n" + decls + "ENDMODULE\n"))
			{
				s.Tap(Types, "num");
				Assert.Contains("501", s.Messages.Single());
				s.Answer("Filter");
				Assert.Empty(s.Column(Instances, 0));
				s.Find<TextBox>("PrgDataFilterPnlTxt").Text = "n50";
				s.Click("PrgDataFilterPnlBtn");
				Assert.Equal(new[] { "n50", "n500", "n501" }, s.Column(Instances, 0));
			}
		}

		[Fact]
		public void FilterShowsTheNamesThatBeginWithTheText()
		{
			using (Session s = new Session())
			{
				s.Tap(Types, "num");
				s.Command(InsBar, "Filter");
				s.Find<TextBox>("PrgDataFilterPnlTxt").Text = "R";
				s.Click("PrgDataFilterPnlBtn");
				Assert.Equal(new[] { "regs" }, s.Column(Instances, 0));
				s.Find<TextBox>("PrgDataFilterPnlTxt").Text = "";
				s.Click("PrgDataFilterPnlBtn");
				Assert.Equal(new[] { "counter", "libVersion", "regs" }, s.Column(Instances, 0));
			}
		}

		[Fact]
		public void ActivationPicksUpProgramChangesAndChecksTheScope()
		{
			using (Session s = new Session())
			{
				s.Tap(Types, "num");
				s.Deactivate();
				new DRAVEVIO.Robotics.Dcl.Rapid.RapidData("num", "RAPID/T_ROB1/MainModule", "added", DRAVEVIO.Robotics.Dcl.Rapid.TextPos.Empty)
					.Write("5", DRAVEVIO.Robotics.Dcl.Rapid.RapidData.ValueType.Current);
				s.Activate();
				Assert.Contains("added", s.Column(Instances, 0));
				s.Click("PrgDataScpListBtn");
				s.Find<ComboBox>("PrgDataScpListModCbox").SelectedIndex = 1;
				s.Click("PrgDataScpListBtn");
				s.Deactivate();
				System.IO.File.Delete(System.IO.Path.Combine(s.Folder, "T_ROB1/MainModule.mod"));
				Session.Pump(() => !new DRAVEVIO.Robotics.Dcl.Rapid.Rapid().RobSymbolExist("RAPID/T_ROB1/MainModule"));
				s.Activate();
				Assert.Contains("does not exist", s.Messages.Single());
				s.Answer("OK");
				Assert.Equal("RAPID/T_ROB1", s.Find<Label>("PrgDataScpLbl").Text);
			}
		}
	}
}
