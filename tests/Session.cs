/*
 * Builds a test fixture around a pendant form: it writes module files into a fresh temporary
 * folder, points the DCL_CONTROLLER_DIR environment variable at that folder, shows the form and
 * loads the RapidData view assembly into it. The helpers then act as a user would. They find
 * visible controls, select list items, walk command-bar menus, press buttons and answer message
 * boxes. Each action ends with a short message-loop pump so the UI can settle. Dispose closes open
 * message boxes, disposes the form and deletes the folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Pendant;
using DRAVEVIO.Robotics.Taf.Base;
using DRAVEVIO.Robotics.Tps.Views;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using Xunit;
using ListView = DRAVEVIO.Robotics.Tps.Windows.Forms.ListView;
using MenuItem = DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem;
using Menu = DRAVEVIO.Robotics.Tps.Windows.Forms.Menu;
using Button = System.Windows.Forms.Button;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
	/// <summary>
	/// The pendant with the view loaded as Pendant.exe loads it, on a program folder of the test's own.
	/// </summary>
	public sealed class Session : IDisposable
	{
		public const string Main = "MODULE MainModule\n  VAR num counter := 3;\n  VAR num regs{3} := [1,2,3];\n  LOCAL VAR bool done := FALSE;\n" +
			"  TASK PERS tooldata gripper := [TRUE,[[0,0,100],[1,0,0,0]],[1,[0,0,50],[1,0,0,0],0,0,0]];\n" +
			"  VAR robtarget pPick := [[400,100,300],[0,0,1,0],[0,0,0,0],[9E9,9E9,9E9,9E9,9E9,9E9]];\n" +
			"  PROC main()\n    VAR num loops := 0;\n  ENDPROC\n  PROC pick()\n    VAR num grip := 1;\n  ENDPROC\nENDMODULE\n";
		public const string Lib = "MODULE Lib(SYSMODULE, READONLY)\n  PERS num libVersion := 2;\nENDMODULE\n";
		public const string Other = "MODULE Other\n  VAR num speed := 100;\n  PERS tooldata welder := [TRUE,[[0,0,200],[1,0,0,0]],[2,[0,0,80],[1,0,0,0],0,0,0]];\nENDMODULE\n";

		/// <summary>
		/// A GUID in "N" format makes each session's folder name unique, so sessions never share
		/// files.
		/// </summary>
		public readonly string Folder = Path.Combine(Path.GetTempPath(), "prgdata-" + Guid.NewGuid().ToString("N"));
		public readonly PendantForm Form = new PendantForm();

		/// <summary>Files as "task/file", text pairs; the default: two tasks.</summary>
		public Session(params string[] files)
		{
			// With no arguments the default layout is used: two modules in task T_ROB1 and one in
			// T_ROB2.
			if (files.Length == 0)
			{
				files = new[] { "T_ROB1/MainModule.mod", Main, "T_ROB1/Lib.sys", Lib, "T_ROB2/Other.mod", Other };
			}
			// Arguments are read as path/text pairs, so an odd count throws
			// IndexOutOfRangeException at the last path.
			for (int i = 0; i < files.Length; i += 2)
			{
				Write(files[i], files[i + 1]);
			}
			// The variable is process-wide and is set before the view is loaded, so anything
			// reading it during load sees this session's folder.
			Environment.SetEnvironmentVariable("DCL_CONTROLLER_DIR", Folder);
			Form.Show();
			Form.LoadView(typeof(TpsViewRapidData).Assembly.Location);
			Pump();
		}

		public void Write(string file, string text)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(Folder, file)));
			File.WriteAllText(Path.Combine(Folder, file), text);
		}

		public GTPUMasterDialog View => Form.View;

		/// <summary>
		/// Searches every descendant of the form, not just direct children, and throws
		/// InvalidOperationException when no visible control has that name.
		/// </summary>
		public T Find<T>(string name) where T : Control => All(Form).OfType<T>().First(c => c.Name == name && c.Visible);

		/// <summary>
		/// Recursive pre-order walk: each control comes before its own descendants.
		/// </summary>
		private static Control[] All(Control c) => c.Controls.Cast<Control>().SelectMany(k => new[] { k }.Concat(All(k))).ToArray();

		/// <summary>
		/// Looks only at direct children of the form and returns null when there is none of that
		/// type.
		/// </summary>
		public T Dialog<T>() where T : GTPUMasterDialog => Form.Controls.OfType<T>().FirstOrDefault();

		public string[] Column(string listName, int column) =>
			Find<ListView>(listName).Items.Cast<System.Windows.Forms.ListViewItem>().Select(i => i.SubItems[column].Text).ToArray();

		public System.Windows.Forms.ListViewItem Row(string listName, string name) =>
			Find<ListView>(listName).Items.Cast<System.Windows.Forms.ListViewItem>().First(i => i.Text == name);

		/// <summary>The texts of the open message boxes.</summary>
		public string[] Messages => Application.OpenForms.OfType<GTPUMessageBox>().Select(m => m.Controls[1].Text).ToArray();

		/// <summary>Presses the button of the open message box.</summary>
		public void Answer(string button)
		{
			GTPUMessageBox box = Application.OpenForms.OfType<GTPUMessageBox>().First();
			box.Controls.OfType<Button>().First(b => b.Text == button).PerformClick();
			Pump();
		}

		/// <summary>Taps the item of the list as often as asked.</summary>
		public void Tap(string listName, string item, int taps = 2)
		{
			ListView list = Find<ListView>(listName);
			for (int i = 0; i < taps; i++)
			{
				// The item is reselected on every tap before OnClick is raised through reflection,
				// so the default of two taps acts as a double tap on the same item.
				list.Items.Cast<System.Windows.Forms.ListViewItem>().First(it => it.Text == item).Selected = true;
				Invoke(list, "OnClick", EventArgs.Empty);
			}
			Pump();
		}

		/// <summary>Taps the command (text path such as "Edit", "Delete") of the command bar.</summary>
		public void Command(string barName, params string[] path)
		{
			Menu menu = Find<CommandBar>(barName).Menu;
			MenuItem item = null;
			foreach (string text in path)
			{
				if (item != null)
				{
					// Each item along the path gets OnPopUp before its children are searched, as
					// opening a submenu would. For example, ("Edit", "Delete") pops up Edit, then
					// clicks Delete.
					Invoke(item, "OnPopUp");
				}
				// "Filter" also matches any item that carries an image, whatever its text.
				item = menu.MenuItems.Cast<MenuItem>().First(m => m.Text == text || m.Image != null && text == "Filter");
				menu = item;
			}
			Invoke(item, "OnClick");
			Pump();
		}

		public Menu MenuItem(string barName, params string[] path)
		{
			Menu menu = Find<CommandBar>(barName).Menu;
			foreach (string text in path)
			{
				// Unlike Command, raises no OnPopUp, so the items are returned as they currently
				// stand.
				menu = menu.MenuItems.Cast<MenuItem>().First(m => m.Text == text);
			}
			return menu;
		}

		/// <summary>Presses the button of the given name, or text, on the screen.</summary>
		public void Click(string button)
		{
			All(Form).OfType<Button>().First(b => (b.Name == button || b.Text == button) && b.Visible).PerformClick();
			Pump();
		}

		public void Activate()
		{
			((ITacActivation)View).Activate();
			Pump();
		}

		public void Deactivate()
		{
			((ITacActivation)View).Deactivate();
			Pump();
		}

		public static object Invoke(object target, string method, params object[] args)
		{
			for (Type t = target.GetType(); t != null; t = t.BaseType)
			{
				// DeclaredOnly at each level of the base-type walk finds inherited non-public
				// methods. Parameter types come from the arguments' runtime types, so every
				// argument must be non-null.
				MethodInfo m = t.GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly, null, args.Select(a => a.GetType()).ToArray(), null);
				if (m != null)
				{
					return m.Invoke(target, args);
				}
			}
			throw new MissingMethodException(target.GetType().Name, method);
		}

		/// <summary>Lets the window handle what is pending, until the condition holds (a few seconds at most).</summary>
		public static void Pump(Func<bool> until = null)
		{
			// Without a condition it pumps for about 0.1 s. With one it stops once the condition
			// holds, or after 5 s without throwing.
			DateTime end = DateTime.Now.AddSeconds(until == null ? 0.1 : 5);
			do
			{
				Application.DoEvents();
				System.Threading.Thread.Sleep(10);
			}
			while (DateTime.Now < end && (until == null || !until()));
		}

		public void Dispose()
		{
			// ToArray takes a copy first, because closing a form changes Application.OpenForms
			// while it is being enumerated.
			foreach (Form f in Application.OpenForms.OfType<GTPUMessageBox>().ToArray())
			{
				f.Close();
			}
			if (!Form.IsDisposed)
			{
				Form.Dispose();
			}
			Directory.Delete(Folder, true);
		}
	}
}
