// Stand-in for the VMS SDK (VideoOS.*), the host that is not served: only the members the project calls.
using VideoOS.Platform.Messaging;

namespace VideoOS.Platform
{
    public delegate object MessageReceiver(Message message, FQID destination, FQID sender);
}
