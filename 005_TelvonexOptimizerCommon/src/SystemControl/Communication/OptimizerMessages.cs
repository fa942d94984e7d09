/*
 * Message ids put on outgoing Messages and matched by receivers, so sender and receiver must use
 * the exact same string. The v1 and v2 hello ids belong to HelloMessageService and
 * HelloMessageServiceV2, whose payload formats differ.
 */
using System.ComponentModel;

namespace Telvonex.OptimizerCommon.SystemControl.Communication
{
    [Localizable(false)]
    internal static class OptimizerMessages
    {
        public static readonly string HelloRequest = "Optimizer.Hello.v1";
        public static readonly string HelloRequestV2 = "Optimizer.Hello.v2";
        public static readonly string HelloResponse = "Optimizer.HelloResponse.v1";
        public static readonly string HelloResponseV2 = "Optimizer.HelloResponse.v2";
        public static readonly string DewarpLiveStarted = "MineNo.Dewarp.LiveStarted";

        public static readonly string VideoObjectQuery = "Optimizer.VideoObjectQuery.v1";
        public static readonly string DeviceDiscovery = "Optimizer.DeviceDiscovery.v1";

        public static readonly string OpenListManagerCommand = "Optimizer.OpenLpListManager.v1";
        public static readonly string OpenListManagerCommandV2 = "Optimizer.OpenLpListManager.v2";
    }
}
