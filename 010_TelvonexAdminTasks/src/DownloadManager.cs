/*
 * Publishes the optimizer's files as a single download element through the SSCM interface, and can
 * remove that element again. Publish first removes any earlier element through UnPublish. It then
 * starts an add and fills the folder the add returns with the publish-folder files plus a freshly
 * written version file. Finally it completes the add through Commit. UnPublish starts a remove and
 * also completes through Commit. Both public methods report failure by returning false, with the
 * interface's error text in their out parameter.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Telvonex.OptimizerCommon;
using SSCM.Interface;

namespace Telvonex.AdminTasks
{
    class DownloadManager
    {
        private const string AppName = "CameraAssistantExtension";
        private const string OptimizerDownloadFile = "index.htm";
        private const string DisplayName = "All Languages";
        private const string GroupName = "TELVONEX Optimizer";
        private const string Version = "(published version)";
        private const string DefaultLanguage = "en-US";
        private const string VersionFile = "ver.txt";

        /// <summary>
        /// Obtained once in the constructor and used by every call. It is never null after
        /// construction, because the constructor throws instead.
        /// </summary>
        private readonly ISSCM_1_0 downloadInterface;

        public DownloadManager()
        {
            this.downloadInterface = SSCM.Interface.Factory.Retrieve10Interface(AppName);
            if (this.downloadInterface == null)
            {
                throw new Exception("Missing dlls for publishing");
            }
        }

        /// <summary>
        /// Import all files into the download manager's index.htm
        /// </summary>
        public bool Publish(out string error)
        {
            error = string.Empty;

            IDictionary<string, string> supportedLanguages = null;
            IDictionary<string, string> parameters = null;
            IDictionary<string, string> fileIcons = null;

            // Removing first clears any element left by an earlier publish. UnPublish treats a
            // missing element as success, so a first-time publish continues.
            if (!UnPublish(out error))
                return false;

            var result = this.downloadInterface.StartAddElement(OptimizerDownloadFile, string.Empty, DisplayName, GroupName, Version, DefaultLanguage, supportedLanguages, parameters, fileIcons, true);
            if (!result.Success)
            {
                error = result.ErrorDescription;
                return false;
            }

            // result.Path is the folder whose contents become the element. It is created if
            // absent; otherwise only its top-level files are deleted and any subfolders stay.
            var workingPath = new DirectoryInfo(result.Path);

            if (!workingPath.Exists)
            {
                Directory.CreateDirectory(result.Path);
            }
            else // If the directory exists: Remove its files
            {
                foreach (var file in workingPath.GetFiles())
                {
                    File.Delete(file.FullName);
                }
            }

            var OptimizerPublishDir = new DirectoryInfo(OptimizerCommon.Definitions.OptimizerPublishFolder);
            foreach (var file in OptimizerPublishDir.GetFiles())
            {
                // The publish folder's own ver.txt is skipped because a new one is written below
                // from the installer's file version.
                if (file.Name != VersionFile)
                {
                    File.Copy(file.FullName, result.Path + "\\" + file.Name, true);
                }
            }

            // The installer file must be among the copied files. Otherwise GetVersionInfo throws
            // FileNotFoundException, which reaches the caller as an exception instead of a false
            // return.
            FileVersionInfo assemblyInfo = FileVersionInfo.GetVersionInfo(result.Path + "\\" + OptimizerCommon.Definitions.OptimizerInstallerFile);
            File.WriteAllText(result.Path + "\\ver.txt", assemblyInfo.FileVersion);
            return this.Commit(result.CommandId, out error);
        }

        public bool UnPublish(out string error)
        {
            error = string.Empty;

            var result = this.downloadInterface.StartRemoveElement(OptimizerDownloadFile, GroupName, Version, DefaultLanguage);
            if (!result.Success)
            {
                // A not-found code means nothing is published, which counts as success with an
                // empty error.
                if (result.ErrorCode == (ushort)DownloadReturnCode.FileOrDirectoryNotFound)
                    return true;

                error = result.ErrorDescription;
                return false;
            }

            return this.Commit(result.CommandId, out error);
        }

        private bool Commit(string commandId, out string error)
        {
            error = string.Empty;

            // The outcome of StartSuppress is not checked; only the ActionDone result decides the
            // return value.
            this.downloadInterface.StartSuppress();
            var result = this.downloadInterface.ActionDone(commandId, "ok");
            if (!result.Success)
            {
                error = result.ErrorDescription;
                return false;
            }
            return true;
        }
    }
}
