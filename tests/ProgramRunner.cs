/*
 * Runs a built executable under mono with quoted arguments and extra environment variables. It
 * returns the exit code together with standard output followed by standard error. The assembly
 * attribute makes xunit run the test collections one after another.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Telvonex.Tests
{
    /// <summary>
    /// Starts a built program as a user does (mono Program.exe args) and gives its exit code and output.
    /// </summary>
    internal static class ProgramRunner
    {
        public static (int ExitCode, string Output) Run(string exe, IDictionary<string, string> environment, params string[] args)
        {
            // Quote doubles backslashes and escapes quotes inside each argument, the executable
            // path included, e.g. C:\a b becomes "C:\\a b".
            var info = new ProcessStartInfo("mono", Quote(exe) + " " + string.Join(" ", args.Select(Quote)))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            // This is set before the caller's variables, so an entry of the same name in
            // environment replaces it; a null environment adds nothing.
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            foreach (var pair in environment ?? new Dictionary<string, string>())
            {
                info.EnvironmentVariables[pair.Key] = pair.Value;
            }

            using (var process = Process.Start(info))
            {
                // Standard output is read to its end before standard error, so the two are
                // concatenated in that order and not interleaved.
                var output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
                Assert.True(process.WaitForExit(60000), "timed out: " + exe);
                return (process.ExitCode, output);
            }
        }

        private static string Quote(string arg) => "\"" + arg.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";

        /// <summary>
        /// Each call creates a new, randomly named folder under the temp folder's telvonex-tests
        /// subfolder, and nothing here deletes it.
        /// </summary>
        public static string TempFolder()
        {
            var path = Path.Combine(Path.GetTempPath(), "telvonex-tests", Path.GetRandomFileName());
            Directory.CreateDirectory(path);
            return path;
        }
    }
}
