/*
 * Event data carrying a log message and its LogType; the one-argument constructor chains to the
 * two-argument one with LogType.Debug.
 */
using BELNEREN.Core.Enums;
using System;

namespace BELNEREN.Core.Events
{
	public class LogEventArgs : EventArgs
	{
		public string Message { get; set; } = null;

		public LogType Type { get; set; } = LogType.Debug;

		public LogEventArgs(string msg, LogType type)
		{
			this.Message = msg;
			this.Type = type;
		}

		public LogEventArgs(string msg) : this(msg, LogType.Debug) { }
	}
}
