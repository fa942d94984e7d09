/*
 * Records remote ICE candidates and later reports which candidate type a given address and port
 * belong to. Addresses are compared in a normalized text form, so the IPv4, IPv4-mapped IPv6 and
 * scoped IPv6 spellings of one host match.
 */
using System.Net;
using System.Net.Sockets;

using SIPSorcery.Net;
using System.Collections.Generic;
using System.Linq;

namespace Telvonex.BodyWornCamera.WebRTC.WebRTCClientHandler.Stats.Ice
{
    internal class IceCandidateData
    {
        public IceCandidateData(IPAddress address, ushort port, RTCIceCandidateType type)
        {
            Address = address;
            Port = port;
            Type = type;
        }

        public IPAddress Address { get; }
        public ushort Port { get; }
        public RTCIceCandidateType Type { get; }
    }

    internal class RemoteIceCandidates
    {
        private readonly List<IceCandidateData> iceCandidates;

        public RemoteIceCandidates()
        {
            iceCandidates = new List<IceCandidateData>();
        }

        /// <summary>
        /// IPAddress.Parse needs a literal IP in the candidate address and throws otherwise.
        /// Repeated candidates are stored again.
        /// </summary>
        public void AddIceCandidate(RTCIceCandidate iceData)
        {
            iceCandidates.Add(
                new IceCandidateData(IPAddress.Parse(iceData.address), iceData.port, iceData.type));
        }

        /// <summary>
        /// An exact address-and-port match wins first. Otherwise, if every candidate at that
        /// address has the same type, that type is returned: two host candidates at one address on
        /// other ports still give host. Mixed types, or no candidate at all, give Unknown.
        /// </summary>
        public string GetType(IPAddress address, ushort port)
        {
            var typeData = iceCandidates.FirstOrDefault(c =>
                NormalizeIpAddress(c.Address) == NormalizeIpAddress(address) &&
                c.Port == port);

            if (typeData != null)
            {
                return typeData.Type.ToString();
            }

            var candidateList = iceCandidates.Where(c =>
                NormalizeIpAddress(c.Address) == NormalizeIpAddress(address)).ToList();

            if (candidateList != null && candidateList.Count > 0 && candidateList.All(c => c.Type == candidateList[0].Type))
            {
                return candidateList[0].Type.ToString();
            }

            return "Unknown";
        }

        private string NormalizeIpAddress(IPAddress ip)
        {
            if (ip.IsIPv4MappedToIPv6)
            {
                return ip.MapToIPv4().ToString();
            }

            if (ip.AddressFamily == AddressFamily.InterNetworkV6)
            {
                return ip.MapToIPv6().ToString().Split('%')[0];
            }

            return ip.MapToIPv4().ToString();
        }
    }
}
