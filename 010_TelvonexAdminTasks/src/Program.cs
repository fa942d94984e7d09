/*
 * Command-line entry point that dispatches on the first argument to one admin task. The tasks are
 * updating logger settings, switching a usage-data registry flag, publishing or unpublishing
 * through DownloadManager, emptying a folder, and copying Secure Entry log files. The exit code
 * carries the outcome: 1 for missing arguments or a failed publish or unpublish, 2 for any
 * exception thrown during dispatch, and 0 otherwise. Exit code 0 also covers /ul and /cpse, which
 * simply return from Main. Failures are reported through AdminTasksHelper's remote log, which is
 * cleared at start.
 */
using Telvonex.LoggerRegistryConfig;
using Telvonex.OptimizerCommon;
using Telvonex.OptimizerCommon.Util;
using System;
using System.IO;
using System.Linq;

namespace Telvonex.AdminTasks
{
    public class Program
    {
        public static string OptimizerInstallerFile => @"MineNo.exe";

        public static void Main(string[] args)
        {
            AdminTasksHelper.ClearRemoteLog();

            if (args.Length == 0)
            {
                Console.WriteLine("Usage");
                Console.WriteLine("AdminTasks /ul <key>|<enable(0/1)>|<logFilePath> [<key>|...]...");
                Console.WriteLine("AdminTasks /uuds <general/device> <enable(0/1)>");
                Console.WriteLine("AdminTasks /publish");
                Console.WriteLine("AdminTasks /clearfolder <folder>");
                Console.WriteLine("AdminTasks /cpse <destination-dir>");
                AdminTasksHelper.WriteRemoteLog("No arguments");
                Environment.Exit(1);
                return;
            }

            try
            {
                if (args[0] == "/ul")
                {
                    // Each argument after /ul is one setting of the form key|enable|path. An
                    // argument that does not split into exactly three parts is skipped without a
                    // message: "Core|1|C:\logs\core.log" enables logging to that file, while
                    // "Core|1" is ignored.
                    for (int i = 1; i < args.Length; i++)
                    {
                        string[] keyEnable = args[i].Split(new char[] { '|' });
                        if (keyEnable.Length == 3)
                        {
                            // Only "1" enables; "0", "true" or any other text disables.
                            bool enable = keyEnable[1] == "1";
                            UpdateLogSettings(keyEnable[0], enable, keyEnable[2]);
                        }
                    }
                }
                else if (args[0] == "/uuds")
                {
                    if (args.Length < 3)
                    {
                        AdminTasksHelper.WriteRemoteLog("Missing arguments for /uuds (Update usage data setting)");
                        Environment.Exit(1);
                    }

                    IRegistryService reg = new RegistryService("SOFTWARE\\Telvonex Communications\\TELVONEX Optimizer for Milestone XProtect");
                    // The test here is the reverse of /ul: anything other than "0" enables, so
                    // "yes" turns collection on.
                    bool enable = args[2] != "0";
                    
                    // Any second argument other than "device", including "general", writes the
                    // UsageDataCollection value.
                    if (args[1] == "device")
                        reg.WriteBool("DeviceDataCollection", enable, false);
                    else
                        reg.WriteBool("UsageDataCollection", enable, false);
                }
                else if (args[0] == "/publish")
                {
                    DownloadManager downloadManager = new DownloadManager();
                    if (!downloadManager.Publish(out string error))
                    {
                        AdminTasksHelper.WriteRemoteLog("DownloadManager.Publish returned an error. " + error);
                        Environment.Exit(1);
                    }
                    Environment.Exit(0);
                }
                else if (args[0] == "/clearfolder")
                {
                    if (args.Length < 2)
                    {
                        AdminTasksHelper.WriteRemoteLog("Missing arguments for /clearfolder");
                        Environment.Exit(1);
                    }

                    var clearFolder = new DirectoryInfo(args[1]);
                    // A missing folder is not an error. Only files directly inside the folder are
                    // deleted; subfolders and their files remain.
                    if (clearFolder.Exists)
                    {
                        foreach (var file in clearFolder.GetFiles())
                        {
                            File.Delete(file.FullName);
                        }
                    }
                    Environment.Exit(0);
                }
                else if (args[0] == "/unpublish")
                {
                    DownloadManager downloadManager = new DownloadManager();
                    if (!downloadManager.UnPublish(out string error))
                    {
                        AdminTasksHelper.WriteRemoteLog("Error UnPublish " + error);
                        Environment.Exit(1);
                    }
                    Environment.Exit(0);
                }
                else if (args[0] == "/cpse")    //cpse = CoPySecureEntryLogs
                {
                    string srcDir = Definitions.SecureEntryDataDir;
                    // ElementAtOrDefault yields null when no destination is given.
                    // Directory.Exists(null) returns false, so that case also throws below and
                    // ends with exit code 2.
                    string dstDir = args.ElementAtOrDefault(1);

                    if (!Directory.Exists(srcDir))
                        throw new InvalidDataException("Secure Entry data dir doesn't exist");

                    if (!Directory.Exists(dstDir))
                        throw new InvalidDataException("No valid destination directory: " + dstDir);

                    string[] filesToCopy = { "SecureEntry.err", "SecureEntry.log", "SecureEntry.warn" };

                    // Missing source files are skipped. File.Copy without overwrite throws
                    // IOException when the destination already holds a file of that name, which
                    // stops the loop and exits with code 2.
                    foreach (var f in filesToCopy)
                    {
                        var src = Path.Combine(srcDir, f);
                        if (File.Exists(src))
                        {
                            var dst = Path.Combine(dstDir, f);
                            File.Copy(src, dst, false);
                        }
                    }
                }
                else
                    throw new InvalidDataException("Unrecognized command: " + args[0]);
            }
            catch(Exception ex)
            {
                // Every exception from a command ends here, including the InvalidDataException for
                // an unrecognized command or a bad /cpse directory, and the exception
                // DownloadManager's constructor throws when its interface is missing.
                AdminTasksHelper.WriteRemoteLog(ex.Message + ex.StackTrace);
                Environment.Exit(2);
            }
        }

        /// <summary>
        /// Initialises the logger for the key, then replaces its settings. When disabling, the
        /// previously configured log file is kept and the given path is ignored:
        /// "Core|0|D:\new.log" turns logging off and leaves the file name unchanged.
        /// </summary>
        private static void UpdateLogSettings(string key, bool enable, string logFilePath)
        {
            Log.Init(key, key);
            Log.Settings = new LogSettings(enable ? logFilePath : Log.Settings.LogFile, enable);
        }
    }
}
