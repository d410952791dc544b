using System;
using System.Diagnostics;
using System.IO;

namespace Tests
{
    /// <summary>
    /// Runs the program as its README starts it: the Visual Studio host stand-in with the package,
    /// on a copy of the demo solution, in a process of its own.
    /// </summary>
    public static class Host
    {
        public static string CopyDemo()
        {
            string source = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(source, "demo")))
                source = Path.GetDirectoryName(source);
            string target = Path.Combine(Path.GetTempPath(), "sscm-demo-" + Guid.NewGuid().ToString("N"));
            foreach (string file in Directory.GetFiles(Path.Combine(source, "demo"), "*", SearchOption.AllDirectories))
            {
                string copy = Path.Combine(target, file.Substring(Path.Combine(source, "demo").Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }
            return target;
        }

        public static string Run(string solutionDir, params string[] steps)
        {
            ProcessStartInfo start = new ProcessStartInfo("mono",
                "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "VSHost.exe") + "\" \"" +
                Path.Combine(solutionDir, "Demo.sln") + "\" " + string.Join(" ", steps));
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            start.RedirectStandardInput = true;
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (Process host = Process.Start(start))
            {
                host.StandardInput.Close();
                string output = host.StandardOutput.ReadToEnd();
                host.WaitForExit();
                return output;
            }
        }
    }
}
