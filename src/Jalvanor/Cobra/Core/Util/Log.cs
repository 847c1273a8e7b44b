/*
 * Routes log messages to DebugConsole; Info output is dropped unless Debug is true, while
 * warnings, errors and exceptions always pass through.
 */
using System;

namespace JalvaNor.Cobra.Core.Util {
	public static class Log {

		public static bool Debug = false;
		
		public static void Info(object msg) {
			if(Debug) {
				DebugConsole.Log(msg);
			}
		}
		
		public static void Warning(object msg) {
			DebugConsole.LogWarning(msg);
		}
		
		public static void Error(object msg) {
			DebugConsole.LogError(msg);
		}
		
		public static void Exception(Exception e) {
			DebugConsole.LogException(e);
		}
	}
}
