// Stand-in for the VMS SDK (VideoOS.*), the host that is not served: only the members the project calls (grown for the body-worn service, 006).
using System.Collections.Generic;

namespace VideoOS.Platform.ConfigurationItems
{
    public class CameraFolder : DeviceFolder<Camera>
    {
        internal CameraFolder(string path)
            : base(path, "Camera", i => new Camera(i))
        {
        }

        public List<Camera> Cameras => Items;
    }
}
