// Stand-in for the pendant's application framework (host): Taf.Base, WinCore.TPAppFwk.Base and
// WinCore.TPAppFwkRuntime (the message reflector and the process adaptions).
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Dcl.Rapid;

namespace DRAVEVIO.Robotics.Taf.Base
{
	/// <summary>
	/// A view or control that the pendant activates and deactivates.
	/// </summary>
	public interface ITacActivation
	{
		void Activate();
		void Deactivate();
	}

	/// <summary>
	/// A view that the pendant installs.
	/// </summary>
	public interface ITacSetup
	{
		bool Install(object tafSite, object initData);
		void Uninstall();
	}

	public enum TacContainerType { Dynamic }

	public enum TacStartPanelItemTag { RapidData }

	/// <summary>
	/// Names the class that the pendant's start panel creates.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public class TacStartPanelInfoAttribute : Attribute
	{
		public TacStartPanelInfoAttribute(string textKey, string assembly, string className)
		{
			TextKey = textKey;
			Assembly = assembly;
			ClassName = className;
		}

		public string TextKey { get; }
		public string Assembly { get; }
		public string ClassName { get; }
		public string ImagePath { get; set; }
		public TacStartPanelItemTag ItemTag { get; set; }
	}

	/// <summary>
	/// How the pendant shows the view in its task bar.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public class TacAttribute : Attribute
	{
		public TacAttribute(TacContainerType containerType, string textKey, string image)
		{
		}
	}
}

namespace DRAVEVIO.Robotics.WinCore.TPAppFwk.Base
{
	/// <summary>
	/// The place of a view in the pendant.
	/// </summary>
	public struct TacContainerContext
	{
		public object Control;
	}

	/// <summary>
	/// The pendant as a view sees it.
	/// </summary>
	public interface ITafSite
	{
		void GetContainerContext(object control, out TacContainerContext context);
		void CloseTPAppControl(ref TacContainerContext context);
	}
}

namespace DRAVEVIO.Robotics.WinCore.TPAppFwkRuntime
{
	/// <summary>
	/// A message published through the reflector.
	/// </summary>
	public class TafReflectionMessage
	{
		public TafReflectionMessage(string category)
		{
			Category = category;
		}

		public string Category { get; }
	}

	public delegate void TafReflectorEventHandler(object sender, TafReflectionMessage msg);

	/// <summary>
	/// Delivers the pendant's messages to the subscribers of their category.
	/// </summary>
	public static class TafReflector
	{
		private static readonly List<Tuple<object, TafReflectorEventHandler, string[]>> _subscribers = new List<Tuple<object, TafReflectorEventHandler, string[]>>();

		public static void SubscribeCategory(object subscriber, TafReflectorEventHandler handler, string[] categories)
		{
			lock (_subscribers)
			{
				_subscribers.Add(Tuple.Create(subscriber, handler, categories));
			}
		}

		/// <summary>
		/// Called by the pendant: hands the message to each subscriber of its category, on the subscriber's thread.
		/// </summary>
		internal static void Publish(string category)
		{
			Tuple<object, TafReflectorEventHandler, string[]>[] subscribers;
			lock (_subscribers)
			{
				_subscribers.RemoveAll(s => s.Item1 is Control && ((Control)s.Item1).IsDisposed);
				subscribers = _subscribers.ToArray();
			}
			TafReflectionMessage msg = new TafReflectionMessage(category);
			foreach (var s in subscribers)
			{
				if (Array.IndexOf(s.Item3, category) < 0)
				{
					continue;
				}
				Control control = s.Item1 as Control;
				if (control != null && control.InvokeRequired)
				{
					control.BeginInvoke(s.Item2, s.Item1, msg);
				}
				else
				{
					s.Item2(s.Item1, msg);
				}
			}
		}
	}

	/// <summary>
	/// The process option's adaption of a data type's values.
	/// </summary>
	public abstract class TpsProcessAdaptions
	{
		public abstract void SetActiveScope(string taskName, string dataType);
		public abstract string FilterValueString(RapidDataInfo info);
	}

	/// <summary>
	/// The process adaptions installed on the pendant: no process option is installed here, so it holds none.
	/// </summary>
	public class ProcessAdaptionsHelper
	{
		public bool ContainsType(string dataType)
		{
			return false;
		}

		public TpsProcessAdaptions GetProcessAdaptionHandle(string dataType)
		{
			return null;
		}
	}
}
