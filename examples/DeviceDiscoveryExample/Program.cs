/*
 * Runs a DiscoverDevices search in the background while Main builds mDNS responses by hand and
 * sends them to the loopback multicast group, so the discovery has something to hear without a
 * real device. Announcements are spaced half a second apart. Main then cancels the token and waits
 * for the discovery task, so every device event is printed before the process exits. The order of
 * the announcements covers a first sighting, a second service on the same device, a repeat, an
 * expiry and a rediscovery.
 */
using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using Makaretu.Dns;
using Telvonex.DeviceDiscovery.Bonjour;
using Telvonex.DeviceDiscovery.Bonjour.Protocol;
using Telvonex.DeviceDiscovery.Bonjour.Utils;

// Discovers devices over mDNS on the loopback interface only, while a device announced by this example
// on the loopback says hello (HTTP, then HTTPS) and goodbye.
class Program
{
    static void Announce(string serviceType, int port, TimeSpan timeToLive)
    {
        var instance = "Example camera." + serviceType;
        // QR marks the message as a response and AA as authoritative. The PTR answer points the
        // service type at the instance, and the additional records give that instance's port, TXT
        // data and the host's address, all with the same time to live.
        var message = new Message { QR = true, AA = true };
        message.Answers.Add(new PTRRecord { Name = serviceType, DomainName = instance, TTL = timeToLive });
        message.AdditionalRecords.Add(new SRVRecord { Name = instance, Target = "example-camera.local", Port = (ushort)port, TTL = timeToLive });
        message.AdditionalRecords.Add(new TXTRecord { Name = instance, Strings = { "macaddress=00408C000001" }, TTL = timeToLive });
        message.AdditionalRecords.Add(new ARecord { Name = "example-camera.local", Address = IPAddress.Loopback, TTL = timeToLive });
        var packet = message.ToByteArray();
        Console.WriteLine("announcing {0} port {1}, ttl {2} s", serviceType, port, timeToLive.TotalSeconds);
        using (var udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
        {
            udp.Client.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastInterface, IPAddress.Loopback.GetAddressBytes());
            udp.Send(packet, packet.Length, new IPEndPoint(IPAddress.Parse("224.0.0.251"), 5353));
        }
    }

    static void Main()
    {
        var discovery = new DiscoverDevices(new IPAddressHelper(nic => nic.NetworkInterfaceType == NetworkInterfaceType.Loopback), new DiscoveryProtocolProvider());
        discovery.OnDeviceInfo += (sender, e) => Console.WriteLine("device: {0} ({1}) at {2}, http {3}, https {4}, found on {5}",
            e.Device.NiceName, e.Device.MacAddress, e.Device.IpV4Address, e.Device.HttpPort, e.Device.HttpsPort, e.Device.IpV4NetworkInterfaceAddress);

        using (var cts = new CancellationTokenSource())
        {
            var discovering = discovery.GetDevicesAsync(cts.Token);
            Thread.Sleep(500);
            Announce("_http._tcp.local", 80, TimeSpan.FromMinutes(2));
            Thread.Sleep(500);
            Announce("_https._tcp.local", 443, TimeSpan.FromMinutes(2));
            Thread.Sleep(500);
            Announce("_http._tcp.local", 80, TimeSpan.FromMinutes(2)); // nothing new: not reported
            Thread.Sleep(500);
            Announce("_http._tcp.local", 80, TimeSpan.Zero);           // goodbye: the device expires
            Thread.Sleep(500);
            Announce("_http._tcp.local", 80, TimeSpan.FromMinutes(2)); // new again: reported
            Thread.Sleep(500);
            cts.Cancel();
            // Waiting after Cancel lets the discovery loop finish before the
            // CancellationTokenSource is disposed.
            discovering.Wait();
        }
    }
}
