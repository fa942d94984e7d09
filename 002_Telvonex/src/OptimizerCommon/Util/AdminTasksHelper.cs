/*
 * Runs AdminTasks.exe as a hidden, elevated child process for work that needs administrator
 * rights, and manages a log file in the common application data folder. Each task method builds a
 * command-line switch and a timeout and passes them to RunCommand. RunCommand uses either the copy
 * beside this assembly or the copy in the folder named by the SSCM InstalledPath registry value.
 * When a run exits with a non-zero code, the error message includes the text of that log file.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.ComponentModel;
using Microsoft.Win32;
using System.Security.AccessControl;
using System.Security.Principal;

namespace Telvonex.OptimizerCommon.Util
{
    [Localizable(false)]
    class AdminTasksHelper
    {
        /// <summary>
        /// Resolves the executable next to this assembly. CodeBase is a file URI, so the path is
        /// taken from UriBuilder and unescaped (turning %20 back into spaces) before the directory
        /// is joined with the file name.
        /// </summary>
        public static FileInfo AdminTasksExecutable
        {
            get
            {
                var codeBasePath = new UriBuilder(System.Reflection.Assembly.GetExecutingAssembly().CodeBase);
                return new FileInfo(Path.GetDirectoryName(Uri.UnescapeDataString(codeBasePath.Path)) + @"\AdminTasks.exe");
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
                var programDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                return new FileInfo(programDataFolder + @"\Telvonex Communications\TELVONEX Optimizer\AdminTask.log");
            }
        }


        /// <summary>
        /// For ("device", true) this builds "/uuds device 1" and allows 10 seconds.
        /// </summary>
        public static bool UpdateUsageDataSetting(string type, bool enable)
        {
            return RunCommand(string.Format("/uuds {0} {1}", type, (enable) ? 1 : 0), TimeSpan.FromSeconds(10));
        }


        /// <summary>
        /// Publishing and unpublishing run the download manager's copy with a 30-second limit.
        /// </summary>
        public static bool PublishOptimizer()
        {
            return RunCommand("/publish", TimeSpan.FromSeconds(30), true);
        }


        public static bool UnPublishOptimizer()
        {
            return RunCommand("/unpublish", TimeSpan.FromSeconds(30), true);
        }


        public static bool ClearPublishFolder(string folder)
        {
            // Trailing backslashes and quotes are stripped so the folder can be wrapped in quotes
            // as one argument, so C:\pub\ becomes "C:\pub".
            return RunCommand("/clearfolder" + string.Format(" \"{0}\"", folder.TrimEnd('\\').Replace("\"", string.Empty)), TimeSpan.FromSeconds(30));
        }


        public static void ClearRemoteLog()
        {
            if (RemoteLogFile.Exists)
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

            // WriteAllText replaces any earlier content rather than appending.
            File.WriteAllText(RemoteLogFile.FullName, text);
        }


        private static string ReadRemoteLog()
        {
            if (!RemoteLogFile.Exists)
            {
                return string.Empty;
            }

            return File.ReadAllText(RemoteLogFile.FullName);
        }


        /// <summary>
        /// Returns true on exit code 0, and false only when the elevation prompt is declined. A
        /// missing executable, a timeout or a non-zero exit code throws.
        /// </summary>
        private static bool RunCommand(string arguments, TimeSpan timeout, bool isDownloadsManager = false)
        {
            FileInfo file;
            if (isDownloadsManager)
            {
                file = AdminTasksDownloadManagerExecutable;
            }
            else
            {
                file = AdminTasksExecutable;
            }

            if (!file.Exists)
            {
                throw new Exception("AdminTasks.exe not found");
            }


            try
            {
                Telvonex.LoggerRegistryConfig.Log.Debug(file.FullName + " " + arguments);
                // The runas verb asks Windows to start the process elevated.
                using (Process process = Process.Start(new ProcessStartInfo
                {
                    WindowStyle = ProcessWindowStyle.Hidden,
                    Verb = "runas",
                    FileName = file.FullName,
                    Arguments = arguments
                }))
                {
                    // A 10-second timeout becomes 10000 ms. On expiry the process is killed, any
                    // failure to kill is ignored, and a TimeoutException is raised.
                    if (!process.WaitForExit((int)timeout.TotalMilliseconds))
                    {
                        try
                        {
                            process.Kill();
                        }
                        catch (Exception)
                        {
                        }

                        throw new TimeoutException(string.Format("AdminTasks did not finish within {0}", timeout));
                    }

                    if (process.ExitCode != 0)
                    {
                        throw new Exception(string.Format("Error, exitcode: {0} {1}", process.ExitCode, ReadRemoteLog()));
                    }

                    return true;
                }
            }
            catch (Exception ex)
            {
                // Native error 1223 is treated as the user cancelling. Every other exception,
                // including those thrown above, is rethrown.
                if (ex is Win32Exception && ((Win32Exception)ex).NativeErrorCode == 1223)
                {
                    Telvonex.LoggerRegistryConfig.Log.Debug("AdminTasks was aborted by user");
                    return false; //user aborted the task
                }

                throw;
            }
        }


        private static string GetDownloadManagerFolder()
        {
            return (string)Registry.GetValue(
                    Registry.LocalMachine.Name + "\\" + @"SOFTWARE\WOW6432Node\VideoOS\SSCM",
                    "InstalledPath",
                    null);
        }
    }
}
