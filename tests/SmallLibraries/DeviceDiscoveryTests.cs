/*
 * Exercises mDNS device discovery end to end over loopback, and tests the parser and the device
 * cache on their own. Announcement builds a DNS response with a PTR answer for a service type plus
 * SRV, TXT and A records for one instance. Send multicasts that packet from a loopback-bound
 * socket. AnnounceUntilReported repeats it until the OnDeviceInfo handler wired by
 * LoopbackDiscovery has queued a device in the shared BlockingCollection. Each discovery test
 * starts GetDevicesAsync or RefreshDeviceAsync before announcing, because a report only comes
 * while it runs, and cancels its token afterwards. The last two tests call BonjourParser and
 * DiscoveredDeviceCache directly, with no network.
 */
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Makaretu.Dns;
using Telvonex.DeviceDiscovery.Bonjour;
using Telvonex.DeviceDiscovery.Bonjour.DeviceCache;
using Telvonex.DeviceDiscovery.Bonjour.Discovery.MDNS.Parser;
using Telvonex.DeviceDiscovery.Bonjour.Protocol;
using Telvonex.DeviceDiscovery.Bonjour.Utils;
using Xunit;

namespace Telvonex.Tests.SmallLibraries
{
    /// <summary>
    /// Discovery runs on the loopback interface only; the tests announce a device over mDNS there.
    /// </summary>
    public class DeviceDiscoveryTests
    {
        /// <summary>
        /// Every record carries the same TTL, so passing TimeSpan.Zero turns the whole packet into
        /// a goodbye. The instance name is the fixed label "Camera 7" joined to the service type,
        /// e.g. "Camera 7._http._tcp.local", and that label comes back as NiceName and
        /// InstanceName. Only the service type and port vary, so an http and an https announcement
        /// describe one host with one MAC.
        /// </summary>
        internal static byte[] Announcement(string serviceType, int port, TimeSpan timeToLive)
        {
            var instance = "Camera 7." + serviceType;
            // QR = true makes this a response rather than a query; the parser test shows that a
            // message with only a question parses to null.
            var message = new Message { QR = true, AA = true };
            message.Answers.Add(new PTRRecord { Name = serviceType, DomainName = instance, TTL = timeToLive });
            message.AdditionalRecords.Add(new SRVRecord { Name = instance, Target = "cam-7.local", Port = (ushort)port, TTL = timeToLive });
            // The MAC in this TXT string is reported as the device Id, and the parser test reads
            // it under the key "MacAddress" although it is written here as "macaddress".
            message.AdditionalRecords.Add(new TXTRecord { Name = instance, Strings = { "macaddress=00408C1A2B3C" }, TTL = timeToLive });
            message.AdditionalRecords.Add(new ARecord { Name = "cam-7.local", Address = IPAddress.Loopback, TTL = timeToLive });
            return message.ToByteArray();
        }

        internal static void Send(byte[] packet)
        {
            // Port 0 lets the OS choose a free source port, and the client is disposed after each
            // packet.
            using (var udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                // Makes the multicast leave through the loopback interface, the only one
                // LoopbackDiscovery listens on; otherwise the system's default multicast interface
                // would be used.
                udp.Client.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastInterface, IPAddress.Loopback.GetAddressBytes());
                udp.Send(packet, packet.Length, new IPEndPoint(IPAddress.Parse("224.0.0.251"), 5353));
            }
        }

        /// <summary>
        /// Announces every 200 ms until discovery reports the device (at most 10 s).
        /// </summary>
        private static DeviceInfo AnnounceUntilReported(BlockingCollection<DeviceInfo> reported, byte[] packet)
        {
            // 50 rounds of one send plus at most a 200 ms wait give the 10 s bound; resending
            // covers an announcement that arrives before discovery is listening.
            for (var i = 0; i < 50; i++)
            {
                Send(packet);
                // TryTake removes what it returns, so each call consumes exactly one queued
                // report.
                if (reported.TryTake(out var device, 200)) return device;
            }
            throw new TimeoutException("device not reported");
        }

        private static (DiscoverDevices, BlockingCollection<DeviceInfo>) LoopbackDiscovery()
        {
            var discovery = new DiscoverDevices(new IPAddressHelper(nic => nic.NetworkInterfaceType == NetworkInterfaceType.Loopback), new DiscoveryProtocolProvider());
            var reported = new BlockingCollection<DeviceInfo>();
            // The event can be raised on a discovery thread; the BlockingCollection hands the
            // device to the waiting test thread.
            discovery.OnDeviceInfo += (sender, e) => reported.Add(e.Device);
            return (discovery, reported);
        }

        [Fact]
        public async Task DiscoversAnAnnouncedDeviceAndMergesItsAnnouncements()
        {
            var (discovery, reported) = LoopbackDiscovery();
            using (var cts = new CancellationTokenSource(TimeSpan.FromSeconds(30)))
            {
                // Not awaited: the task runs until cancellation, and the announcements must be
                // sent while it is listening.
                var discovering = discovery.GetDevicesAsync(cts.Token);

                var device = AnnounceUntilReported(reported, Announcement("_http._tcp.local", 80, TimeSpan.FromMinutes(2)));
                Assert.Equal("Camera 7", device.NiceName);
                Assert.Equal("00408C1A2B3C", device.Id);
                Assert.Equal(IPAddress.Loopback, device.IpV4Address);
                Assert.Equal(IPAddress.Loopback, device.IpV4NetworkInterfaceAddress);
                // Only the http service has been announced so far, so HttpsPort is still 0.
                Assert.Equal((80, 0), (device.HttpPort, device.HttpsPort));

                // The https announcement for the same MAC merges into the known device and is
                // reported again: HttpPort keeps 80 from the first one and HttpsPort takes 443.
                device = AnnounceUntilReported(reported, Announcement("_https._tcp.local", 443, TimeSpan.FromMinutes(2)));
                Assert.Equal((80, 443), (device.HttpPort, device.HttpsPort));

                cts.Cancel();
                // Task.WhenAny returns whichever task ends first, so this checks that cancelling
                // ends GetDevicesAsync within 5 s.
                Assert.Same(discovering, await Task.WhenAny(discovering, Task.Delay(5000)));
            }
        }

        [Fact]
        public async Task GoodbyeExpiresTheDeviceSoItsNextAnnouncementIsNew()
        {
            var (discovery, reported) = LoopbackDiscovery();
            using (var cts = new CancellationTokenSource(TimeSpan.FromSeconds(30)))
            {
                var discovering = discovery.GetDevicesAsync(cts.Token);
                var announcement = Announcement("_http._tcp.local", 80, TimeSpan.FromMinutes(2));
                AnnounceUntilReported(reported, announcement);

                // A zero-TTL copy of the announcement is the mDNS goodbye that expires the device;
                // it is sent once, with no wait for a report.
                Send(Announcement("_http._tcp.local", 80, TimeSpan.Zero));

                // The unchanged two-minute announcement is expected to be reported once more after
                // the goodbye.
                Assert.Equal("Camera 7", AnnounceUntilReported(reported, announcement).NiceName);
                cts.Cancel();
                await Task.WhenAny(discovering, Task.Delay(5000));
            }
        }

        [Fact]
        public async Task RefreshEndsWhenTheDeviceIsReportedAnew()
        {
            var (discovery, reported) = LoopbackDiscovery();
            // Kept so that both discovery and refresh receive the identical packet.
            var announcement = Announcement("_http._tcp.local", 80, TimeSpan.FromMinutes(2));
            DeviceInfo device;
            using (var cts = new CancellationTokenSource(TimeSpan.FromSeconds(30)))
            {
                var discovering = discovery.GetDevicesAsync(cts.Token);
                device = AnnounceUntilReported(reported, announcement);
                // Stops GetDevicesAsync before refreshing, so the next report comes from
                // RefreshDeviceAsync.
                cts.Cancel();
                await Task.WhenAny(discovering, Task.Delay(5000));
            }

            using (var cts = new CancellationTokenSource(TimeSpan.FromSeconds(30)))
            {
                // The refresh is expected to finish on its own once the device with this Id is
                // reported, not through the token; the last assertion checks that the token, whose
                // 30 s timeout had not yet fired, was never cancelled.
                var refreshing = discovery.RefreshDeviceAsync(device, cts.Token);

                Assert.Equal(device.Id, AnnounceUntilReported(reported, announcement).Id);
                Assert.Same(refreshing, await Task.WhenAny(refreshing, Task.Delay(5000)));
                Assert.False(cts.IsCancellationRequested);
            }
        }

        [Fact]
        public void ParsesAnAnnouncementIntoDeviceData()
        {
            var parser = new BonjourParser();

            // Parsed directly from bytes with no socket; the 120 s TTL of the records comes back
            // as TimeToLive.
            var data = parser.Parse(Announcement("_https._tcp.local", 443, TimeSpan.FromSeconds(120)));

            // InstanceName is the label before the service type, HostName is the SRV target and
            // Port is the SRV port.
            Assert.Equal(("Camera 7", "_https._tcp.local", "cam-7.local", 443), (data.InstanceName, data.ServiceType, data.HostName, data.Port));
            Assert.Equal(new[] { IPAddress.Loopback }, data.Addresses);
            Assert.Equal("00408C1A2B3C", data.Properties["MacAddress"]);
            Assert.Equal(TimeSpan.FromSeconds(120), data.TimeToLive);
            var query = new Message();
            query.Questions.Add(new Question { Name = "_http._tcp.local", Type = DnsType.PTR });
            // A query that carries only a PTR question and no answers yields null, not empty
            // device data.
            Assert.Null(parser.Parse(query.ToByteArray()));
        }

        [Fact]
        public void CacheKeepsEarlierValuesThatALaterAnnouncementLacks()
        {
            // The first AddOrUpdate stores the full device under its MAC id and sets isNew to
            // true.
            var cache = new DiscoveredDeviceCache();
            cache.AddOrUpdate(new DiscoveryId("00408C1A2B3C"), new DiscoveryDevice
            {
                Id = "00408C1A2B3C", VapixApiType = VapixApiType.ApiDiscovery, SerialNumber = "B8A44F0001", DomainName = "cam-7.local",
                HttpPort = 80, Ipv4Address = IPAddress.Loopback, IpV4networkInterfaceAddress = IPAddress.Loopback,
            }, out var isNew);
            // Same device (MAC in other case) on the same interface; a MAC-like serial does not replace the serial.
            var later = new DiscoveryDevice { Id = "00408c1a2b3c", VapixApiType = VapixApiType.HttpApi, SerialNumber = "00408C1A2B3C", IpV4networkInterfaceAddress = IPAddress.Loopback };

            // The lower-case id finds the stored upper-case entry, so ids compare without regard
            // to case; this call returns false with isNew false. Afterwards later holds the stored
            // API type and serial instead of its own HttpApi and MAC-like serial, and it gains the
            // domain name, HttpPort and IPv4 address it lacked. That is why the assertions read
            // these values from later.
            Assert.False(cache.AddOrUpdate(new DiscoveryId("00408c1a2b3c"), later, out var isNewAgain));
            Assert.Equal((true, false), (isNew, isNewAgain));
            Assert.Equal((VapixApiType.ApiDiscovery, "B8A44F0001", "cam-7.local", 80, IPAddress.Loopback),
                (later.VapixApiType, later.SerialNumber, later.DomainName, later.HttpPort, later.Ipv4Address));
            // Both calls address one entry, so the cache holds a single device.
            Assert.Single(cache.GetDevices());
        }
    }
}
