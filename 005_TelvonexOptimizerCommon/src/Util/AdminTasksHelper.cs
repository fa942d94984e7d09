/*
 * Runs an elevated helper program, AdminTasks.exe, with one command-line switch per operation and
 * returns true on success. Most commands use the copy beside the executing assembly. Publish and
 * unpublish use the copy in the folder named by a registry install path. RunCommand waits for a
 * per-command timeout and kills the process if it runs over. A non-zero exit code becomes an
 * exception carrying the text of a log file under the common application data folder. A declined
 * elevation prompt returns false instead of throwing.
 */
using Telvonex.LoggerRegistryConfig;
using Microsoft.Win32;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace Telvonex.OptimizerCommon.Util
{
    [Localizable(false)]
    public class AdminTasksHelper
    {
        public static FileInfo AdminTasksExecutable
        {
            get
            {
                // CodeBase is a file URI. Taking its path and unescaping it turns sequences such
                // as %20 back into spaces before the folder part is cut off.
                return new FileInfo(Path.GetDirectoryName(Uri.UnescapeDataString(new UriBuilder(Assembly.GetExecutingAssembly().CodeBase).Path)) + @"\AdminTasks.exe");
            }
        }

        public static FileInfo AdminTasksDownloadManagerExecutable
        {
            get
            {
                return new FileInfo(GetDownloadManagerFolder() + @"\AdminTasks.exe");
            }
        }

        private static FileInfo RemoteLogFile
        {
            get
            {
                return new FileInfo(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData)
                    + @"\Telvonex Communications\TELVONEX Optimizer\AdminTask.log");
            }
        }

        public static bool UpdateUsageDataSetting(string type, bool enable)
        {
            // For example, type X with enable true gives the arguments /uuds X 1.
            return RunCommand($"/uuds {type} {(enable ? "1" : "0")}", TimeSpan.FromSeconds(10));
        }

        public static bool PublishOptimizer()
        {
            return RunCommand(@"/publish", TimeSpan.FromSeconds(60), true);
        }

        public static bool UnPublishOptimizer()
        {
            return RunCommand(@"/unpublish", TimeSpan.FromSeconds(60), true);
        }

        public static bool ClearPublishFolder(string folder)
        {
            // Double quotes inside the folder are removed and trailing backslashes are trimmed,
            // because a backslash right before the closing quote would escape it. For example,
            // C:\Pub\ becomes /clearfolder "C:\Pub".
            return RunCommand(@"/clearfolder" + $@" ""{folder.Replace("\"", string.Empty).TrimEnd('\\')}""", TimeSpan.FromSeconds(30));
        }

        public static void ClearRemoteLog()
        {
            if (File.Exists(RemoteLogFile.FullName))
            {
                File.Delete(RemoteLogFile.FullName);
            }
        }

        public static void WriteRemoteLog(string text)
        {
            Console.WriteLine(text);

            if (!RemoteLogFile.Directory.Exists)
            {
                Directory.CreateDirectory(RemoteLogFile.DirectoryName);
            }

            // Overwrites the whole file rather than appending, so only the last text written is
            // kept for ReadRemoteLog.
            File.WriteAllText(RemoteLogFile.FullName, text);
        }

        public static bool CopySecureEntryFiles(DirectoryInfo destinationDir)
        {
            return RunCommand($@"/cpse """ + destinationDir.FullName.TrimEnd('\\') + @"""", TimeSpan.FromSeconds(60));
        }

        private static string ReadRemoteLog()
        {
            if (!RemoteLogFile.Exists)
            {
                return string.Empty;
            }

            return File.ReadAllText(RemoteLogFile.FullName);
        }

        private static bool RunCommand(string arguments, TimeSpan timeout, bool isDownloadsManager = false)
        {
            FileInfo adminTasksProgram;

            if (isDownloadsManager)
            {
                adminTasksProgram = AdminTasksDownloadManagerExecutable;
            }
            else
            {
                adminTasksProgram = AdminTasksExecutable;
            }

            // A missing executable raises an exception rather than returning false; false is kept
            // for a declined prompt.
            if (!adminTasksProgram.Exists)
            {
                throw new Exception("AdminTasks.exe not found");
            }

            try
            {
                Log.Debug($"{adminTasksProgram.FullName} {arguments}");

                // The runas verb asks Windows to run the program elevated, which can show a prompt
                // the user may decline.
                using (var adTasksProcess = Process.Start(new ProcessStartInfo
                {
                    WindowStyle = ProcessWindowStyle.Hidden,
                    Verb = "runas",
                    FileName = adminTasksProgram.FullName,
                    Arguments = arguments,
                }))
                {
                    if (!adTasksProcess.WaitForExit((int)timeout.TotalMilliseconds))
                    {
                        try
                        {
                            // Kill failures are ignored because the process may exit between the
                            // wait and the kill. The timeout exception is thrown either way.
                            adTasksProcess.Kill();
                        }
                        catch (Win32Exception)
                        {
                        }
                        catch (InvalidOperationException)
                        {
                        }

                        throw new TimeoutException($"The operation didn't complete within the set timeout period: {timeout.TotalSeconds}");
                    }

                    if (adTasksProcess.ExitCode != 0)
                    {
                        throw new Exception($"Error, exitcode: {adTasksProcess.ExitCode} {ReadRemoteLog()}");
                    }

                    return true;
                }
            }
            catch (Exception ex)
            {
                // Native error 1223 is logged as a user abort and returns false. Every other
                // failure, including the timeout and exit-code exceptions above, is rethrown.
                if (ex is Win32Exception win32Exception && win32Exception.NativeErrorCode == 1223)
                {
                    // User abort.
                    Log.Debug("AdminTasks was aborted by user");
                    return false;
                }
                else
                {
                    throw;
                }
            }
        }

        static string GetDownloadManagerFolder()
        {
            // Checks the key under SOFTWARE first, then the one under WOW6432Node. If neither
            // holds the value the result is null.
            var downloadManagerFolder = (string)Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\VideoOS\SSCM", "InstalledPath", null);

            if (downloadManagerFolder == null)
            {
                return (string)Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\VideoOS\SSCM", "InstalledPath", null);
            }
            else
            {
                return downloadManagerFolder;
            }
        }
    }
}
