namespace Telvonex.DeviceDiscovery.Bonjour.DeviceCache {
  using System;
  using System.Collections.Generic;
  using System.Net;
  using System.Text.RegularExpressions;

  /// <summary>
  /// Extended device class to hold a collection of cached announcements.
  /// </summary>
  internal class CachedDevice {
    private List<CachedAnnouncement> cachedAnnouncements;
    public CachedDevice(DiscoveryId discoveryId) {
      this.DiscoveryId = discoveryId;
      this.cachedAnnouncements = new List<CachedAnnouncement>();
    }

    public DiscoveryId DiscoveryId { get; }

    /// <summary>
    /// Gets the number of cached announcements.
    /// </summary>
    public int NumberOfCachedAnnouncements {
      get { return this.cachedAnnouncements.Count; }
    }

    /// <summary>
    /// Gets the <see cref="CachedAnnouncement"/>s of this device.
    /// </summary>
    public IList<CachedAnnouncement> CachedAnnouncements {
      get { return cachedAnnouncements; }
    }

    /// <summary>
    /// Add a new cached announcement to this device or updates it if it already exists
    /// </summary>
    /// <param name="newAnnouncement">Announcement to add or update</param>
    /// <returns>Returns <paramref name="true"/> if the new announcement contains updated info</returns>
    public bool AddOrUpdate(CachedAnnouncement newAnnouncement) {
      var isUpdated = false;
      var oldAnnouncement = this.cachedAnnouncements.Find(a => a.Equals(newAnnouncement));
      if (oldAnnouncement != null) {
        // Remove old
        this.cachedAnnouncements.Remove(oldAnnouncement);

        // Update info
        isUpdated = UpdateDiscoveryInfo(newAnnouncement, oldAnnouncement);
      }

      // Add or Update
      this.cachedAnnouncements.Add(newAnnouncement);
      return isUpdated;
    }

    public CachedDevice GetCachedDevices() {
      return new CachedDevice(this.DiscoveryId);
    }

    // This methods updates fields that may be missing from the latest announcement with values from an
    // an earlier announcement.
    private static bool UpdateDiscoveryInfo(CachedAnnouncement newAnnouncement, CachedAnnouncement oldAnnouncement) {
      var newInfo = newAnnouncement.Device;
      var oldInfo = oldAnnouncement.Device;

      bool isUpdated = false;

      if (newInfo == null || oldInfo == null) {
        return false;
      }

      // Take the highest vapix API version
      if (oldAnnouncement.Device.VapixApiType >= newInfo.VapixApiType) {
        newInfo.VapixApiType = oldAnnouncement.Device.VapixApiType;
      } else {
        isUpdated = true;
      }

      // Add missing values.

      if (newInfo.Id != oldAnnouncement.Device.Id) {
        newInfo.Id = oldAnnouncement.Device.Id;
      }

      newInfo.IpV4networkInterfaceAddress = UpdateIpAddress(newInfo.IpV4networkInterfaceAddress, oldAnnouncement.Device.IpV4networkInterfaceAddress, ref isUpdated);
      newInfo.IpV6networkInterfaceAddress = UpdateIpAddress(newInfo.IpV6networkInterfaceAddress, oldAnnouncement.Device.IpV6networkInterfaceAddress, ref isUpdated);
      newInfo.Ipv4Address = UpdateIpAddress(newInfo.Ipv4Address, oldAnnouncement.Device.Ipv4Address, ref isUpdated);
      newInfo.Ipv4LinkLocalAddress = UpdateIpAddress(newInfo.Ipv4LinkLocalAddress, oldAnnouncement.Device.Ipv4LinkLocalAddress, ref isUpdated);
      newInfo.Ipv6Address = UpdateIpAddress(newInfo.Ipv6Address, oldAnnouncement.Device.Ipv6Address, ref isUpdated);
      newInfo.Ipv6LinkLocalAddress = UpdateIpAddress(newInfo.Ipv6LinkLocalAddress, oldAnnouncement.Device.Ipv6LinkLocalAddress, ref isUpdated);

      if (newInfo.DomainName == string.Empty) {
        newInfo.DomainName = oldAnnouncement.Device.DomainName;
      }
      else if (!newInfo.DomainName.Equals(oldAnnouncement.Device.DomainName)) {
        isUpdated = true;
      }

      if (newInfo.HttpPort != oldAnnouncement.Device.HttpPort) {
        if (newInfo.HttpPort != 0) {
          isUpdated = true;
        }
        else {
          newInfo.HttpPort = oldAnnouncement.Device.HttpPort;
        }
      }

      if (newInfo.HttpsPort != oldAnnouncement.Device.HttpsPort) {
        if (newInfo.HttpsPort != 0) {
          isUpdated = true;
        }
        else {
          newInfo.HttpsPort = oldAnnouncement.Device.HttpsPort;
        }
      }

      newInfo.SerialNumber = UpdateSerial(oldAnnouncement.Device.SerialNumber, newInfo.SerialNumber, ref isUpdated);
      return isUpdated;
    }

    private static string UpdateSerial(string oldSerialNumber, string newSerialNumber, ref bool isUpdated) {
      if (newSerialNumber == string.Empty) {
        // Add missing serial number.
        return oldSerialNumber;
      }

      if (!newSerialNumber.Equals(oldSerialNumber) && !IsMacAddressFormat(newSerialNumber)) {
        // New announcement contains newer serial number.
        isUpdated = true;
        return newSerialNumber;
      }

      // Keep using the serial number in the old announcement.
      return oldSerialNumber;
    }

    private static bool IsMacAddressFormat(string value) {
      if (string.IsNullOrWhiteSpace(value)) {
        return false;
      }
      Regex expression = new Regex("^[0-9A-Fa-f]{12}$");
      return expression.IsMatch(value);
    }

    private static IPAddress UpdateIpAddress(IPAddress newAddress, IPAddress oldAddress, ref bool isUpdated) {
      if (newAddress == null) {
        return oldAddress;
      }

      if (!Equals(newAddress, oldAddress)) {
        isUpdated = true;
      }

      return newAddress;
    }
  }
}
