// Stand-in for the VMS Download Manager interface (SSCM.Interface), the VMS's own component that is
// not served on NuGet. It keeps each download page element as a folder
// <root>\<group>\<version>\<language> under the folder that the environment variable
// SSCM_DOWNLOAD_ROOT names; without that variable no Download Manager is installed here.
using System;
using System.Collections.Generic;
using System.IO;

namespace SSCM.Interface
{
    /// <summary>
    /// An add or remove stores its file change under a new command id and returns that id. Nothing
    /// is written or deleted until ActionDone receives the id, which runs the change once and drops
    /// it, so a second call with the same id reports an unknown command. StartSuppress does
    /// nothing, and an add ignores the icons, languages, parameters and visibility passed to it.
    /// </summary>
    public enum DownloadReturnCode : ushort
    {
        Ok = 0,
        FileOrDirectoryNotFound = 2,
        UnknownCommand = 3,
    }

    public class DownloadResult
    {
        public bool Success { get; set; }

        public ushort ErrorCode { get; set; }

        public string ErrorDescription { get; set; }

        public string Path { get; set; }

        public string CommandId { get; set; }
    }

    public interface ISSCM_1_0
    {
        DownloadResult StartAddElement(string file, string arguments, string displayName, string groupName, string version, string language,
            IDictionary<string, string> supportedLanguages, IDictionary<string, string> parameters, IDictionary<string, string> fileIcons, bool visible);

        DownloadResult StartRemoveElement(string file, string groupName, string version, string language);

        void StartSuppress();

        DownloadResult ActionDone(string commandId, string state);
    }

    public static class Factory
    {
        public const string RootVariable = "SSCM_DOWNLOAD_ROOT";

        public static ISSCM_1_0 Retrieve10Interface(string appName)
        {
            var root = Environment.GetEnvironmentVariable(RootVariable);
            return string.IsNullOrEmpty(root) ? null : new FolderDownloadManager(root);
        }
    }

    internal class FolderDownloadManager : ISSCM_1_0
    {
        private const string ElementFile = "element.txt";
        private readonly string root;
        private readonly Dictionary<string, Action> pending = new Dictionary<string, Action>();

        public FolderDownloadManager(string root)
        {
            this.root = root;
        }

        public DownloadResult StartAddElement(string file, string arguments, string displayName, string groupName, string version, string language,
            IDictionary<string, string> supportedLanguages, IDictionary<string, string> parameters, IDictionary<string, string> fileIcons, bool visible)
        {
            var folder = ElementFolder(groupName, version, language);
            var id = Start(() => File.WriteAllText(System.IO.Path.Combine(folder, ElementFile), file + Environment.NewLine + displayName));
            return new DownloadResult { Success = true, Path = folder, CommandId = id };
        }

        public DownloadResult StartRemoveElement(string file, string groupName, string version, string language)
        {
            var folder = ElementFolder(groupName, version, language);
            if (!File.Exists(System.IO.Path.Combine(folder, ElementFile)))
            {
                return new DownloadResult { ErrorCode = (ushort)DownloadReturnCode.FileOrDirectoryNotFound, ErrorDescription = "No such element: " + file };
            }

            return new DownloadResult { Success = true, Path = folder, CommandId = Start(() => Directory.Delete(folder, true)) };
        }

        public void StartSuppress()
        {
        }

        public DownloadResult ActionDone(string commandId, string state)
        {
            if (commandId == null || !pending.TryGetValue(commandId, out var action))
            {
                return new DownloadResult { ErrorCode = (ushort)DownloadReturnCode.UnknownCommand, ErrorDescription = "Unknown command: " + commandId };
            }

            pending.Remove(commandId);
            action();
            return new DownloadResult { Success = true };
        }

        private string ElementFolder(string groupName, string version, string language)
        {
            return System.IO.Path.Combine(root, groupName, version, language);
        }

        private string Start(Action commit)
        {
            var id = Guid.NewGuid().ToString();
            pending[id] = commit;
            return id;
        }
    }
}
