// Stand-in for the VMS SDK (VideoOS.*), the host that is not served: only the members the project calls.
using System;

namespace VideoOS.Platform
{
    public static class Kind
    {
        public static readonly Guid Server = new Guid("9f9b3c59-55c1-4a0d-8c5b-8c6f4e1b0001");
        public static readonly Guid Camera = new Guid("5135ba21-f1dc-4321-806a-6ce2017343c0");
        public static readonly Guid Hardware = new Guid("9f9b3c59-55c1-4a0d-8c5b-8c6f4e1b0002");
        public static readonly Guid Speaker = new Guid("8a5c1e5e-7a2b-4c6f-9a0e-2d5a8f6b0003");
        public static readonly Guid Microphone = new Guid("8a5c1e5e-7a2b-4c6f-9a0e-2d5a8f6b0004");
        public static readonly Guid Metadata = new Guid("8a5c1e5e-7a2b-4c6f-9a0e-2d5a8f6b0005");
        public static readonly Guid Output = new Guid("8a5c1e5e-7a2b-4c6f-9a0e-2d5a8f6b0006");
        public static readonly Guid Input = new Guid("8a5c1e5e-7a2b-4c6f-9a0e-2d5a8f6b0007");
        public static readonly Guid CameraFolder = new Guid("8a5c1e5e-7a2b-4c6f-9a0e-2d5a8f6b0016");
        public static readonly Guid MicrophoneFolder = new Guid("8a5c1e5e-7a2b-4c6f-9a0e-2d5a8f6b0017");
        public static readonly Guid SpeakerFolder = new Guid("8a5c1e5e-7a2b-4c6f-9a0e-2d5a8f6b0018");
        public static readonly Guid MetadataFolder = new Guid("8a5c1e5e-7a2b-4c6f-9a0e-2d5a8f6b0019");
        public static readonly Guid InputEvent = new Guid("8a5c1e5e-7a2b-4c6f-9a0e-2d5a8f6b0020");
        public static readonly Guid InputEventFolder = new Guid("8a5c1e5e-7a2b-4c6f-9a0e-2d5a8f6b0021");
        public static readonly Guid OutputFolder = new Guid("8a5c1e5e-7a2b-4c6f-9a0e-2d5a8f6b0022");
        public static readonly Guid HardwareDeviceEvent = new Guid("8a5c1e5e-7a2b-4c6f-9a0e-2d5a8f6b0023");
        public static readonly Guid HardwareDeviceEventFolder = new Guid("8a5c1e5e-7a2b-4c6f-9a0e-2d5a8f6b0024");
        public static readonly Guid RecordingServer = new Guid("8a5c1e5e-7a2b-4c6f-9a0e-2d5a8f6b0025");
        public static readonly Guid RecordingServerFolder = new Guid("8a5c1e5e-7a2b-4c6f-9a0e-2d5a8f6b0026");
        public static readonly Guid HardwareFolder = new Guid("8a5c1e5e-7a2b-4c6f-9a0e-2d5a8f6b0027");
    }
}
