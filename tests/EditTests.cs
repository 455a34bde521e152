using System.Linq;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Dcl.Rapid;
using DRAVEVIO.Robotics.Tps.Controls;
using Xunit;

namespace Tests
{
	/// <summary>
	/// Change a value, and an array element.
	/// </summary>
	public class EditTests
	{
		private const string Types = "PrgDataDataTypesLV", Instances = "PrgDataDataInsLV";

		private static string Read(string url) => new RapidData(RapidDataInfo.CreateFromUrl(url)).Read(RapidData.ValueType.Current);

		[Fact]
		public void ChangeValueWritesTheValue()
		{
			using (Session s = new Session())
			{
				s.Tap(Types, "robtarget");
				s.Tap(Instances, "pPick");
				s.Find<TextBox>("PrgDataEditValueTxt").Text = "[[1, 2, 3],[1,0,0,0],[0,0,0,0],[9E9,9E9,9E9,9E9,9E9,9E9]]";
				s.Click("OK");
				Assert.Null(s.Dialog<TpsCtrlRapidDataEditValue>());
				Assert.Equal("[[1,2,3],[1,0,0,0],[0,0,0,0],[9E9,9E9,9E9,9E9,9E9,9E9]]", s.Column(Instances, 1)[0]);
				Assert.Equal(s.Column(Instances, 1)[0], Read("RAPID/T_ROB1/MainModule/pPick"));
			}
		}

		[Fact]
		public void ChangeArrayElementWritesTheElement()
		{
			using (Session s = new Session())
			{
				s.Tap(Types, "num");
				s.Tap(Instances, "regs");
				Assert.Equal(new[] { "regs{1}", "regs{2}", "regs{3}" }, s.Column("PrgDataArrayElementsLV", 0));
				s.Tap("PrgDataArrayElementsLV", "regs{2}", 1);
				Assert.Equal("2", s.Find<TextBox>("PrgDataEditValueTxt").Text);
				s.Find<TextBox>("PrgDataEditValueTxt").Text = "42";
				s.Click("OK");
				Assert.Equal(new[] { "1", "42", "3" }, s.Column("PrgDataArrayElementsLV", 1));
				Assert.Equal("[1,42,3]", Read("RAPID/T_ROB1/MainModule/regs"));
				s.Click("Close");
				Assert.Null(s.Dialog<TpsCtrlRapidDataArrayElements>());
			}
		}

		[Fact]
		public void RefusedValueKeepsTheDialogOpen()
		{
			using (Session s = new Session())
			{
				s.Tap(Types, "num");
				s.Tap(Instances, "counter");
				foreach (string bad in new[] { "abc", "" })
				{
					s.Find<TextBox>("PrgDataEditValueTxt").Text = bad;
					s.Click("OK");
					Assert.Equal("The value " + bad + " is not a valid num.", s.Messages.Single());
					s.Answer("OK");
					Assert.NotNull(s.Dialog<TpsCtrlRapidDataEditValue>());
				}
				Assert.Equal("3", Read("RAPID/T_ROB1/MainModule/counter"));
			}
		}
	}
}
