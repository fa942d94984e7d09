/*
 * Reports the drive root and the free bytes of the drive that holds the application data
 * directory.
 */
using Telvonex.BodyWornCamera;
using System.IO;
using System.Linq;

namespace Telvonex.BodyWornCameraService.Util
{
    class DiskHelper
    {
        public static string GetApplicationDataDiskLabel()
        {
            return Path.GetPathRoot(Constants.ApplicationDataDirectory);
        }

        public static long GetFreeDiskSpaceOnApplicationDataDisk()
        {
            var drives = DriveInfo.GetDrives();
            // Drives are matched by Name against that root, such as C:\, and First throws if no
            // drive matches.
            return drives.First(d => d.Name == GetApplicationDataDiskLabel()).TotalFreeSpace;
        }
    }
}
