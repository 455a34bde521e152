using System.Linq;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Tps.Calibration;
using DRAVEVIO.Robotics.Tps.Controls;
using Xunit;

namespace Tests
{
	/// <summary>
	/// Define a tool or work object, modify position.
	/// </summary>
	public class PositionTests
	{
		private const string Types = "PrgDataDataTypesLV", Instances = "PrgDataDataInsLV", Bar = "PrgDataDataInsCmdBar";
		private const string Here = "[[600,50,400],[0,0,1,0],[0,0,0,0],[9E9,9E9,9E9,9E9,9E9,9E9]]";

		[Fact]
		public void DefineEndsInTheDefinedTool()
		{
			using (Session s = new Session())
			{
				const string Defined = "[TRUE,[[0,0,120],[1,0,0,0]],[1,[0,0,50],[1,0,0,0],0,0,0]]";
				s.Tap(Types, "tooldata");
				s.Tap(Instances, "gripper", 1);
				s.Command(Bar, "Edit", "Define");
				Assert.NotNull(s.Dialog<TpsCtrlToolCalib>());
				s.Find<TextBox>("CalibValueTxt").Text = Defined;
				s.Click("OK");
				Assert.Null(s.Dialog<TpsCtrlToolCalib>());
				Assert.Equal(new[] { "gripper" }, s.Column(Instances, 0));
				Assert.Equal(Defined, s.Column(Instances, 1)[0]);
			}
		}

		[Fact]
		public void DefineOfAToolOfAnotherTaskSaysItsUnitIsNotActive()
		{
			using (Session s = new Session())
			{
				s.Tap(Types, "tooldata");
				s.Click("PrgDataScpListBtn");
				s.Find<ComboBox>("PrgDataScpListTskCbox").SelectedIndex = 1;
				s.Click("PrgDataScpListBtn");
				s.Tap(Instances, "welder", 1);
				s.Command(Bar, "Edit", "Define");
				Assert.Equal(new[] { "The tool welder belongs to a mechanical unit that is not active." }, s.Messages);
				Assert.Null(s.Dialog<TpsCtrlToolCalib>());
			}
		}

		[Fact]
		public void ModifyPositionWritesTheRobotsPosition()
		{
			string main = Session.Main.Replace("VAR num loops := 0;", "VAR jointtarget jStart;");
			using (Session s = new Session("T_ROB1/MainModule.mod", main, "controller.cfg", "robtarget=" + Here + "\njointtarget=[[1,2,3,4,5,6],[9E9,9E9,9E9,9E9,9E9,9E9]]"))
			{
				s.Tap(Types, "robtarget");
				s.Tap(Instances, "pPick", 1);
				s.Command(Bar, "Edit", "Modify Position");
				s.Find<CheckBox>("").Checked = true;
				s.Click("Modify");
				Assert.Null(s.Dialog<TpsCtrlModPos>());
				Assert.Equal(Here, s.Column(Instances, 1)[0]);
				s.Click("PrgDataScpListBtn");
				s.Find<ComboBox>("PrgDataScpListRtnCbox").SelectedIndex = 1;
				s.Find<ComboBox>("PrgDataScpListRtnCbox").SelectedIndex = 0;
				s.Click("PrgDataScpListBtn");
				s.Command(Bar, "View Data Types");
				s.Tap(Types, "jointtarget");
				s.Tap(Instances, "jStart", 1);
				s.Command(Bar, "Edit", "Modify Position");
				Assert.Null(s.Dialog<TpsCtrlModPos>());
				Assert.Equal("[[1,2,3,4,5,6],[9E9,9E9,9E9,9E9,9E9,9E9]]", s.Column(Instances, 1)[0]);
			}
		}
	}
}
