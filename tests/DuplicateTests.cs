using System.Linq;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using Xunit;

namespace Tests
{
	/// <summary>
	/// Duplicate an instance under a new name.
	/// </summary>
	public class DuplicateTests
	{
		private const string Types = "PrgDataDataTypesLV", Instances = "PrgDataDataInsLV", Bar = "PrgDataDataInsCmdBar";

		private static void Duplicate(Session s, string instance, string name)
		{
			s.Tap(Instances, instance, 1);
			s.Command(Bar, "Edit", "Duplicate");
			s.Dialog<AlphaPad>().SelectedText = name;
			s.Click("OK");
		}

		[Fact]
		public void DuplicateCopiesTheValueUnderTheNewName()
		{
			using (Session s = new Session())
			{
				s.Tap(Types, "num");
				Duplicate(s, "regs", "regsCopy");
				Assert.Equal(new[] { "counter", "libVersion", "regs", "regsCopy" }, s.Column(Instances, 0));
				s.Tap(Instances, "regsCopy");
				Assert.Equal(new[] { "1", "2", "3" }, s.Column("PrgDataArrayElementsLV", 1));
				s.Click("Close");
				s.Command(Bar, "View Data Types");
				s.Tap(Types, "robtarget");
				Duplicate(s, "pPick", "pCopy");
				Assert.Equal(new[] { "pCopy", "pPick" }, s.Column(Instances, 0));
				Assert.Equal(s.Column(Instances, 1)[1], s.Column(Instances, 1)[0]);
			}
		}

		[Fact]
		public void DuplicateRefusesAnInvalidOrTakenName()
		{
			using (Session s = new Session())
			{
				s.Tap(Types, "num");
				Duplicate(s, "counter", "1abc");
				Assert.Equal(new[] { "The name is not a valid RAPID name." }, s.Messages);
				s.Answer("OK");
				s.Dialog<AlphaPad>().SelectedText = "regs";
				s.Click("OK");
				Assert.Equal(new[] { "An instance named regs already exists." }, s.Messages);
				s.Answer("OK");
				Assert.NotNull(s.Dialog<AlphaPad>());
				Assert.Equal(new[] { "counter", "libVersion", "regs" }, s.Column(Instances, 0));
			}
		}
	}
}
