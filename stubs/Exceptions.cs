// Stand-in for the pendant's exception and trace helpers (host): GeneralException, ExceptionHelp, NetTrace.
using System;

namespace DRAVEVIO.Robotics
{
	/// <summary>
	/// The exception that the pendant and the controller API throw.
	/// </summary>
	public class GeneralException : Exception
	{
		public GeneralException(string message, int hResult, Exception inner) : base(message, inner)
		{
			HResult = hResult;
		}
	}

	/// <summary>
	/// Wraps, throws on and traces exceptions.
	/// </summary>
	public static class ExceptionHelp
	{
		public static void GenerateException(object sender, string method, Exception e)
		{
			throw new GeneralException(string.Format("{0}.{1}: {2}", sender.GetType().Name, method, e.Message), e.HResult, e);
		}

		public static void ReThrowException(object sender, string method, GeneralException e)
		{
			throw e;
		}

		public static void ReThrowException(object sender, string method, GeneralException e, string message)
		{
			Console.Error.WriteLine("{0}.{1}: {2}", sender.GetType().Name, method, message);
			throw e;
		}

		public static void HandleException(object sender, string method, Exception e)
		{
			Console.Error.WriteLine("{0}.{1}: {2}", sender.GetType().Name, method, e);
		}

		public static void TraceHandledSystemExceptions(object sender, string method, Exception e)
		{
			HandleException(sender, method, e);
		}

		public static void TraceUnhandledSystemExceptions(object sender, string method, Exception e)
		{
			HandleException(sender, method, e);
		}
	}

	/// <summary>
	/// Debug trace of the pendant.
	/// </summary>
	public static class NetTrace
	{
		public static void DebugWrite(string text)
		{
			Console.Error.Write(text);
		}
	}
}
