// Stand-in for the pendant's services (host): Tps.Resources (texts and images) and Tps.Settings
// (the system settings file FPSystemSettings.xml beside Pendant.exe).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Xml.Linq;

namespace DRAVEVIO.Robotics.Tps.Resources
{
	/// <summary>
	/// The texts of the assembly that creates it: its embedded KEY=text file "Texts.txt".
	/// </summary>
	public class TpsResourceManager
	{
		private static readonly Dictionary<Assembly, Dictionary<string, string>> _cache = new Dictionary<Assembly, Dictionary<string, string>>();
		private readonly Dictionary<string, string> _texts;

		[MethodImpl(MethodImplOptions.NoInlining)]
		public TpsResourceManager()
		{
			Assembly assembly = Assembly.GetCallingAssembly();
			lock (_cache)
			{
				if (!_cache.TryGetValue(assembly, out _texts))
				{
					_texts = new Dictionary<string, string>();
					Stream stream = assembly.GetManifestResourceStream("Texts.txt");
					if (stream != null)
					{
						using (StreamReader reader = new StreamReader(stream))
						{
							string line;
							while ((line = reader.ReadLine()) != null)
							{
								int eq = line.IndexOf('=');
								if (eq > 0)
								{
									_texts[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Replace("\\n", "\n");
								}
							}
						}
					}
					_cache[assembly] = _texts;
				}
			}
		}

		/// <summary>The text of key; the key itself when there is none.</summary>
		public string GetString(string key)
		{
			string text;
			return _texts.TryGetValue(key, out text) ? text : key;
		}

		/// <summary>A blank placeholder: the stand-in has no art.</summary>
		public Image GetImage(string name)
		{
			Bitmap image = new Bitmap(16, 16);
			image.Tag = Path.GetFileNameWithoutExtension(name);
			return image;
		}
	}
}

namespace DRAVEVIO.Robotics.Tps.Settings
{
	public enum UASViewLevelTypes
	{
		Basic,
		BasicAndAdvanced
	}

	/// <summary>
	/// The pendant's system settings, read from FPSystemSettings.xml beside Pendant.exe.
	/// </summary>
	public class TpsFPSystemSettings
	{
		internal static string FileName
		{
			get { return Path.Combine(Path.GetDirectoryName(new Uri(typeof(TpsFPSystemSettings).Assembly.CodeBase).LocalPath), "FPSystemSettings.xml"); }
		}

		public TpsFPSystemSettings(string name)
		{
		}

		/// <summary>The attribute of the element; empty when there is none.</summary>
		public string GetProperty(string element, string attribute)
		{
			XElement e = XDocument.Load(FileName).Root.Element(element);
			XAttribute a = e == null ? null : e.Attribute(attribute);
			return a == null ? string.Empty : a.Value;
		}
	}
}
