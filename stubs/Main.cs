// Stand-in for the teach pendant (host): a 640x480 window that loads the view named by the
// TacStartPanelInfo attribute of TpsViewRapidData.dll, installs it with its site, shows it,
// and activates / deactivates it with the window.
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Taf.Base;
using DRAVEVIO.Robotics.Tps.Settings;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using DRAVEVIO.Robotics.WinCore.TPAppFwk.Base;
using DRAVEVIO.Robotics.WinCore.TPAppFwkRuntime;

namespace DRAVEVIO.Robotics.Pendant
{
	/// <summary>
	/// The pendant's window and the site of the view in it.
	/// </summary>
	public class PendantForm : Form, ITafSite
	{
		private FileSystemWatcher _settingsWatch;
		private DateTime _settingsTime;

		public PendantForm()
		{
			Text = "Pendant";
			ClientSize = new Size(640, 480);
			FormBorderStyle = FormBorderStyle.FixedSingle;
			BackColor = Color.DimGray;
		}

		/// <summary>The view that the pendant shows.</summary>
		public GTPUMasterDialog View { get; private set; }

		/// <summary>
		/// Creates the class named by the TacStartPanelInfo attribute of the assembly, installs it and shows it.
		/// </summary>
		public void LoadView(string assemblyFile)
		{
			Assembly assembly = Assembly.LoadFrom(assemblyFile);
			TacStartPanelInfoAttribute info = assembly.GetTypes()
				.SelectMany(t => t.GetCustomAttributes(typeof(TacStartPanelInfoAttribute), false))
				.Cast<TacStartPanelInfoAttribute>().First();
			View = (GTPUMasterDialog)assembly.CreateInstance(info.ClassName);
			((ITacSetup)View).Install(this, null);
			View.ShowMe(this);
			Activated += delegate { ((ITacActivation)View).Activate(); };
			Deactivate += delegate { ((ITacActivation)View).Deactivate(); };
			_settingsWatch = new FileSystemWatcher(Path.GetDirectoryName(TpsFPSystemSettings.FileName), Path.GetFileName(TpsFPSystemSettings.FileName));
			_settingsTime = File.GetLastWriteTimeUtc(TpsFPSystemSettings.FileName);
			_settingsWatch.Changed += _onSettingsChanged;
			_settingsWatch.EnableRaisingEvents = true;
		}

		/// <summary>Publishes XML_FILE_CHANGED once a change of the settings file.</summary>
		private void _onSettingsChanged(object sender, FileSystemEventArgs e)
		{
			lock (_settingsWatch)
			{
				DateTime time = File.GetLastWriteTimeUtc(TpsFPSystemSettings.FileName);
				if (time == _settingsTime)
				{
					return;
				}
				_settingsTime = time;
			}
			TafReflector.Publish("XML_FILE_CHANGED");
		}

		void ITafSite.GetContainerContext(object control, out TacContainerContext context)
		{
			context = new TacContainerContext { Control = control };
		}

		/// <summary>Closes the view, and with it the pendant.</summary>
		void ITafSite.CloseTPAppControl(ref TacContainerContext context)
		{
			((Control)context.Control).Dispose();
			Close();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && _settingsWatch != null)
			{
				_settingsWatch.Dispose();
			}
			base.Dispose(disposing);
		}

		[STAThread]
		public static void Main()
		{
			Application.EnableVisualStyles();
			PendantForm form = new PendantForm();
			form.Load += delegate { form.LoadView(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TpsViewRapidData.dll")); };
			Application.Run(form);
		}
	}
}
