using System;
using VideoOS.Platform;

namespace Telvonex.OptimizerCommon.Util
{
    public delegate Device DeviceDetailsEventHandler(object sender, EventArgs e);

    public enum DeviceType
    {
        Generic,
        Radar,
        Speaker,
        Camera,
        Output
    }
}
