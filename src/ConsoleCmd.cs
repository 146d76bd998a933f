/*
 * Runs an executable without a window and returns its full standard output, or returns false when
 * the path is empty or the process doesn't start.
 */
using System.Diagnostics;

public static class ConsoleCmd {
	public static bool calc(out string output, string fullPath, string args) {
		output = string.Empty;
		if(string.IsNullOrEmpty(fullPath)) return false;
		using(var pc = new Process()) {
			pc.StartInfo.FileName = fullPath;
			pc.StartInfo.Arguments = args;
			pc.StartInfo.CreateNoWindow = true;
			pc.StartInfo.UseShellExecute = false;
			pc.StartInfo.RedirectStandardOutput = true;
			if(pc.Start() == false) return false;
			var sr = pc.StandardOutput;
			// Reading to the end before WaitForExit keeps a full output pipe from blocking the
			// child process.
			output = sr.ReadToEnd();
			pc.WaitForExit();
			pc.Close();
		}
		return true;
	}
}
