using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;

namespace Tests
{
    /// <summary>
    /// A copy of the demo solution with a server folder of its own, and runs of the program as its
    /// README starts it (the Visual Studio host stand-in with the package) in a process of its
    /// own. Each demo has its own home folder, so that options kept in the registry stay its own.
    /// </summary>
    public class Demo
    {
        public readonly string Dir;
        public readonly string Server;
        private readonly string _home;

        public Demo()
        {
            string source = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(source, "demo")))
                source = Path.GetDirectoryName(source);
            source = Path.Combine(source, "demo");
            string root = Path.Combine(Path.GetTempPath(), "sscm-demo-" + Guid.NewGuid().ToString("N"));
            Dir = Path.Combine(root, "Demo");
            Server = Path.Combine(root, "server");
            _home = Path.Combine(root, "home");
            foreach (string file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
            {
                string copy = Path.Combine(Dir, file.Substring(source.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }
            Directory.CreateDirectory(Server);
            Directory.CreateDirectory(_home);
        }

        /// <summary>
        /// A demo whose solution a first run has added to source control, with these lines in the
        /// server's settings.
        /// </summary>
        public static Demo Added(params string[] settings)
        {
            Demo demo = new Demo();
            foreach (string setting in settings)
                demo.Setting(setting);
            demo.Run("ExecAdd", "solution");
            return demo;
        }

        public string FilePath(string item) { return Path.Combine(Dir, item); }

        /// <summary>
        /// A file's record on the server, for a solution added to source control.
        /// </summary>
        public string Record(string item) { return Path.Combine(Server, "repo/Mainline/Mainline/Demo", item); }

        public void Setting(string line) { File.AppendAllText(Path.Combine(Server, "settings"), line + "\n"); }

        public bool IsReadOnly(string item) { return (File.GetAttributes(FilePath(item)) & FileAttributes.ReadOnly) != 0; }

        public string Run(params string[] steps)
        {
            // Mono opens the X display before the host does anything, and under load that can
            // fail; nothing has run then, so the run is started again.
            string output = RunOnce(steps);
            return output.Contains("Could not open display") ? RunOnce(steps) : output;
        }

        private string RunOnce(string[] steps)
        {
            ProcessStartInfo start = new ProcessStartInfo("mono",
                "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "VSHost.exe") + "\" \"" +
                Path.Combine(Dir, "Demo.sln") + "\"" + (steps.Length > 0 ? " \"" + string.Join("\" \"", steps) + "\"" : ""));
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            start.RedirectStandardInput = true;
            start.RedirectStandardError = true;
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            start.EnvironmentVariables["SSCM_SERVER_ROOT"] = Server;
            start.EnvironmentVariables["HOME"] = _home;
            using (Process host = Process.Start(start))
            {
                host.StandardInput.Close();
                Task<string> error = host.StandardError.ReadToEndAsync();
                string output = host.StandardOutput.ReadToEnd();
                host.WaitForExit();
                // A failing run says why.
                return host.ExitCode == 0 ? output : output + error.Result + "[exit code " + host.ExitCode + "]\n";
            }
        }
    }
}
