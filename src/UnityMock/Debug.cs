/*
 * Mirrors UnityEngine.Debug drawing, breaking and logging behind [Conditional] attributes. A call
 * survives only where at least one listed symbol is defined when the caller is compiled, and
 * removed calls do not evaluate their arguments either. Drawing and Log need DEBUG_LEVEL_LOG,
 * warnings also accept DEBUG_LEVEL_WARN, and errors and breaks also accept DEBUG_LEVEL_ERROR.
 * UNITY_EDITOR or DEVELOPMENT_BUILD keep every call.
 */
using System.Diagnostics;

namespace UnityMock {

	public static class Debug {

		/// <summary>
		/// Drawing calls are kept only at the LOG level, in the editor or in development builds.
		/// </summary>
		[Conditional("DEBUG_LEVEL_LOG")]
		[Conditional("UNITY_EDITOR")]
		[Conditional("DEVELOPMENT_BUILD")]
		public static void DrawLine(UnityEngine.Vector3 start, UnityEngine.Vector3 end, UnityEngine.Color color, float duration) {
			UnityEngine.Debug.DrawLine(start, end, color, duration);
		}

		[Conditional("DEBUG_LEVEL_LOG")]
		[Conditional("UNITY_EDITOR")]
		[Conditional("DEVELOPMENT_BUILD")]
		public static void DrawLine(UnityEngine.Vector3 start, UnityEngine.Vector3 end, UnityEngine.Color color) {
			UnityEngine.Debug.DrawLine(start, end, color);
		}

		[Conditional("DEBUG_LEVEL_LOG")]
		[Conditional("UNITY_EDITOR")]
		[Conditional("DEVELOPMENT_BUILD")]
		public static void DrawLine(UnityEngine.Vector3 start, UnityEngine.Vector3 end) {
			UnityEngine.Debug.DrawLine(start, end);
		}

		[Conditional("DEBUG_LEVEL_LOG")]
		[Conditional("UNITY_EDITOR")]
		[Conditional("DEVELOPMENT_BUILD")]
		public static void DrawRay(UnityEngine.Vector3 start, UnityEngine.Vector3 dir, UnityEngine.Color color) {
			UnityEngine.Debug.DrawRay(start, dir, color);
		}

		[Conditional("DEBUG_LEVEL_LOG")]
		[Conditional("UNITY_EDITOR")]
		[Conditional("DEVELOPMENT_BUILD")]
		public static void DrawRay(UnityEngine.Vector3 start, UnityEngine.Vector3 dir) {
			UnityEngine.Debug.DrawRay(start, dir);
		}

		[Conditional("DEBUG_LEVEL_LOG")]
		[Conditional("UNITY_EDITOR")]
		[Conditional("DEVELOPMENT_BUILD")]
		public static void DrawRay(UnityEngine.Vector3 start, UnityEngine.Vector3 dir, UnityEngine.Color color, float duration) {
			UnityEngine.Debug.DrawRay(start, dir, color, duration);
		}

		/// <summary>
		/// Pausing is kept at any of the three levels.
		/// </summary>
		[Conditional("DEBUG_LEVEL_LOG")]
		[Conditional("DEBUG_LEVEL_WARN")]
		[Conditional("DEBUG_LEVEL_ERROR")]
		[Conditional("UNITY_EDITOR")]
		[Conditional("DEVELOPMENT_BUILD")]
		public static void Break() {
			UnityEngine.Debug.Break();
		}

		[Conditional("DEBUG_LEVEL_LOG")]
		[Conditional("DEBUG_LEVEL_WARN")]
		[Conditional("DEBUG_LEVEL_ERROR")]
		[Conditional("UNITY_EDITOR")]
		[Conditional("DEVELOPMENT_BUILD")]
		public static void DebugBreak() {
			UnityEngine.Debug.DebugBreak();
		}

		[Conditional("DEBUG_LEVEL_LOG")]
		[Conditional("UNITY_EDITOR")]
		[Conditional("DEVELOPMENT_BUILD")]
		public static void Log(object message) {
			UnityEngine.Debug.Log(message);
		}

		[Conditional("DEBUG_LEVEL_LOG")]
		[Conditional("UNITY_EDITOR")]
		[Conditional("DEVELOPMENT_BUILD")]
		public static void Log(object message, UnityEngine.Object context) {
			UnityEngine.Debug.Log(message, context);
		}

		/// <summary>
		/// Errors are kept at every level, so an ERROR-only build still logs them.
		/// </summary>
		[Conditional("DEBUG_LEVEL_LOG")]
		[Conditional("DEBUG_LEVEL_WARN")]
		[Conditional("DEBUG_LEVEL_ERROR")]
		[Conditional("UNITY_EDITOR")]
		[Conditional("DEVELOPMENT_BUILD")]
		public static void LogError(object message) {
			UnityEngine.Debug.LogError(message);
		}

		[Conditional("DEBUG_LEVEL_LOG")]
		[Conditional("DEBUG_LEVEL_WARN")]
		[Conditional("DEBUG_LEVEL_ERROR")]
		[Conditional("UNITY_EDITOR")]
		[Conditional("DEVELOPMENT_BUILD")]
		public static void LogError(object message, UnityEngine.Object context) {
			UnityEngine.Debug.LogError(message, context);
		}

		/// <summary>
		/// Without DEBUG_LEVEL_ERROR listed here, an ERROR-only build drops warnings.
		/// </summary>
		[Conditional("DEBUG_LEVEL_LOG")]
		[Conditional("DEBUG_LEVEL_WARN")]
		[Conditional("UNITY_EDITOR")]
		[Conditional("DEVELOPMENT_BUILD")]
		public static void LogWarning(object message) {
			UnityEngine.Debug.LogWarning(message);
		}

		[Conditional("DEBUG_LEVEL_LOG")]
		[Conditional("DEBUG_LEVEL_WARN")]
		[Conditional("UNITY_EDITOR")]
		[Conditional("DEVELOPMENT_BUILD")]
		public static void LogWarning(object message, UnityEngine.Object context) {
			UnityEngine.Debug.LogWarning(message, context);
		}

		/// <summary>
		/// This returns false for every symbol set; a property cannot carry [Conditional], so it is
		/// always compiled.
		/// </summary>
		public static bool isDebugBuild {
			get { return false; }
		}
	}
}
