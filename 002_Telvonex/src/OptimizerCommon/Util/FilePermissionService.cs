/*
 * Grants full control on a directory to either the Everyone group or the built-in Users group by
 * adding an allow rule to the directory's existing access control list.
 */
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;

namespace Telvonex.OptimizerCommon.Util
{
    public class FilePermissionService
    {
        public static void SetFullControlForEveryone(string path)
        {
            SetFullControl(path, WellKnownSidType.WorldSid);
        }

        public static void SetFullControlForLocalUserGroup(string path)
        {
            SetFullControl(path, WellKnownSidType.BuiltinUsersSid);
        }

        private static void SetFullControl(string path, WellKnownSidType wellKnownSidType)
        {
            var directoryInfo = new DirectoryInfo(path);
            var directorySecurity = directoryInfo.GetAccessControl();
            // Container and object inheritance with no propagation flags make the rule cover the
            // folder, its subfolders and its files. Nothing changes until SetAccessControl writes
            // the modified security back.
            var rule = new FileSystemAccessRule(
                new SecurityIdentifier(wellKnownSidType, null),
                FileSystemRights.FullControl,
                InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                PropagationFlags.None,
                AccessControlType.Allow);

            directorySecurity.AddAccessRule(rule);
            directoryInfo.SetAccessControl(directorySecurity);
        }
    }
}
