// Stand-in for the engine's Application, Debug (to the console), Screen, Cursor and SystemInfo: plain state.
using System;
using System.IO;

namespace UnityEngine {
	//--------------------------------------------------
	// Application
	//--------------------------------------------------
	public enum NetworkReachability {
		NotReachable = 0,
		ReachableViaCarrierDataNetwork = 1,
		ReachableViaLocalAreaNetwork = 2,
	}

	public static class Application {
		/// <summary>
		/// Always true, where Unity returns false in the Editor outside Play mode.
		/// </summary>
		public static bool isPlaying { get { return true; } }
		public static bool isEditor { get { return false; } }
		/// <summary>
		/// Only stored: each frame here advances time by a fixed 1/60 s, while Unity paces its
		/// frames to this value.
		/// </summary>
		public static int targetFrameRate { get; set; } = -1;
		/// <summary>Loopback play on this machine: the local network is reachable.</summary>
		public static NetworkReachability internetReachability { get { return NetworkReachability.ReachableViaLocalAreaNetwork; } }

		/// <summary>GAME_STREAMING_PATH, default "&lt;current dir&gt;/StreamingAssets".</summary>
		public static string streamingAssetsPath {
			get { return Environment.GetEnvironmentVariable("GAME_STREAMING_PATH") ?? Path.Combine(Directory.GetCurrentDirectory(), "StreamingAssets"); }
		}

		/// <summary>GAME_PERSISTENT_PATH, default "&lt;current dir&gt;/save"; created on first use.</summary>
		public static string persistentDataPath {
			get {
				string path = Environment.GetEnvironmentVariable("GAME_PERSISTENT_PATH") ?? Path.Combine(Directory.GetCurrentDirectory(), "save");
				Directory.CreateDirectory(path);
				return path;
			}
		}

		/// <summary>Ends the run after this frame (OnApplicationQuit is sent).</summary>
		public static void Quit() { EngineRuntime.s_quit = true; }

		/// <summary>
		/// Does nothing, where Unity opens the URL with the system's default handler.
		/// </summary>
		public static void OpenURL(string url) { }

		internal static void resetState() {
			targetFrameRate = -1;
			Cursor.visible = true;
		}
	}

	//--------------------------------------------------
	// Debug
	//--------------------------------------------------
	public enum LogType {
		Error = 0,
		Assert = 1,
		Warning = 2,
		Log = 3,
		Exception = 4,
	}

	/// <summary>Writes log lines to the console: "[Log] ...", "[Warning] ...", "[Error] ...".</summary>
	public class Logger {
		public void Log(LogType logType, object message) {
			string tag = logType == LogType.Log ? "[Log] " : logType == LogType.Warning ? "[Warning] " : "[Error] ";
			Console.Out.WriteLine(tag + message);
		}

		public void Log(LogType logType, object message, Object context) { Log(logType, message); }

		public void LogException(Exception exception) { Log(LogType.Exception, exception); }
	}

	public static class Debug {
		public static Logger logger { get; } = new Logger();

		public static void Log(object message) { logger.Log(LogType.Log, message); }
		public static void LogWarning(object message) { logger.Log(LogType.Warning, message); }
		public static void LogError(object message) { logger.Log(LogType.Error, message); }
		public static void LogException(Exception exception) { logger.LogException(exception); }
		public static void LogWarningFormat(string format, params object[] args) { logger.Log(LogType.Warning, string.Format(format, args)); }

		public static void AssertFormat(bool condition, string format, params object[] args) {
			if(!condition) logger.Log(LogType.Assert, "Assertion failed: " + string.Format(format, args));
		}
	}

	//--------------------------------------------------
	// Screen
	//--------------------------------------------------
	public struct Resolution {
		public int width { get; set; }
		public int height { get; set; }
	}

	/// <summary>The window: 1920x1080 full screen until set.</summary>
	public static class Screen {
		public static int width { get; private set; } = 1920;
		public static int height { get; private set; } = 1080;
		public static bool fullScreen { get; set; } = true;
		/// <summary>
		/// Fixed at 1920x1080 even after SetResolution, unlike Unity, which reports the display's
		/// actual mode.
		/// </summary>
		public static Resolution currentResolution { get { return new Resolution { width = 1920, height = 1080 }; } }

		public static void SetResolution(int width, int height, bool fullscreen) {
			Screen.width = width;
			Screen.height = height;
			fullScreen = fullscreen;
		}

		internal static void resetState() { SetResolution(1920, 1080, true); }
	}

	public static class Cursor {
		public static bool visible { get; set; } = true;
	}

	public static class SystemInfo {
		/// <summary>
		/// Always true for any format, unlike Unity, which asks the graphics device.
		/// </summary>
		public static bool SupportsRenderTextureFormat(RenderTextureFormat format) { return true; }
	}
}
