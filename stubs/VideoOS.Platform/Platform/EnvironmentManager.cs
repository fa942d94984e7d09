// Stand-in for the VMS SDK (VideoOS.*), the host that is not served: only the members the project calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using VideoOS.Platform.Messaging;
using VideoOS.Platform.StandIn;

namespace VideoOS.Platform
{
    /// <summary>The process's view of the site it is logged in to, and its message bus.</summary>
    public class EnvironmentManager
    {
        private readonly List<Registration> receivers = new List<Registration>();

        private EnvironmentManager()
        {
        }

        public static EnvironmentManager Instance { get; } = new EnvironmentManager();

        public EnvironmentType EnvironmentType { get; set; } = EnvironmentType.Standalone;

        public bool SmartClientInOfflineMode { get; set; }

        public bool ApplicationLoggedOn { get; internal set; }

        public string EnvironmentProduct => "VMS SDK " + VmsSite.ProductVersion;

        public FQID MasterSite => VmsSite.Current?.ManagementServerFqid;

        public FQID CurrentSite => MasterSite;

        public LicenseInformation SystemLicense => new LicenseInformation(VmsSite.Current == null ? 0 : (int)ServerType.Corporate);

        /// <summary>The site items this process is logged in to (the master site).</summary>
        public List<Item> GetSiteItems()
        {
            var site = VmsSite.Current;
            return site == null ? new List<Item>() : new List<Item> { new Item(site.ManagementServerFqid, site.ManagementServerId.ServerHostname) };
        }

        /// <summary>The site that a server or device of the given FQID belongs to, or null.</summary>
        public Item GetSiteItem(FQID fqid)
        {
            var site = VmsSite.Current;
            if (site == null || fqid?.ServerId == null
                || !(fqid.ServerId.Equals(site.ManagementServerId) || fqid.ServerId.Equals(site.RecordingServerId)))
            {
                return null;
            }

            return GetSiteItems()[0];
        }

        public object RegisterReceiver(MessageReceiver messageReceiver, MessageIdFilter messageIdFilter)
        {
            var registration = new Registration(messageReceiver, messageIdFilter);
            lock (receivers)
            {
                receivers.Add(registration);
            }

            return registration;
        }

        public void UnRegisterReceiver(object registration)
        {
            lock (receivers)
            {
                receivers.Remove(registration as Registration);
            }
        }

        /// <summary>Delivers the message at once, on this thread, to every receiver registered for its id.</summary>
        public void SendMessage(Message message)
        {
            List<Registration> targets;
            lock (receivers)
            {
                targets = receivers.Where(r => r.Filter == null || r.Filter.MessageId == message.MessageId).ToList();
            }

            foreach (var target in targets)
            {
                target.Receiver(message, null, null);
            }
        }

        public void PostMessage(Message message)
        {
            PostMessage(message, null, null);
        }

        public void PostMessage(Message message, FQID destination)
        {
            PostMessage(message, destination, null);
        }

        /// <summary>
        /// Delivers the message to every receiver registered for its id and returns their answers; a
        /// driver command goes to the recording server's driver of the destination device.
        /// </summary>
        public System.Collections.ObjectModel.Collection<object> SendMessage(Message message, FQID destination = null, FQID sender = null)
        {
            if (message.MessageId == MessageId.Control.DriverCommand)
            {
                DriverHost.Execute(message, destination);
            }

            List<Registration> targets;
            lock (receivers)
            {
                targets = receivers.Where(r => r.Filter == null || r.Filter.MessageId == message.MessageId).ToList();
            }

            return new System.Collections.ObjectModel.Collection<object>(targets.Select(t => t.Receiver(message, destination, sender)).Where(r => r != null).ToList());
        }

        /// <summary>Delivers the message, on another thread, to every receiver registered for its id (a driver command to the device's driver).</summary>
        public void PostMessage(Message message, FQID destination, FQID sender)
        {
            if (message.MessageId == MessageId.Control.DriverCommand)
            {
                Task.Run(() => DriverHost.Execute(message, destination));
            }

            List<Registration> targets;
            lock (receivers)
            {
                targets = receivers.Where(r => r.Filter == null || r.Filter.MessageId == message.MessageId).ToList();
            }

            foreach (var target in targets)
            {
                Task.Run(() => target.Receiver(message, destination, sender));
            }
        }

        private class Registration
        {
            public Registration(MessageReceiver receiver, MessageIdFilter filter)
            {
                Receiver = receiver;
                Filter = filter;
            }

            public MessageReceiver Receiver { get; }
            public MessageIdFilter Filter { get; }
        }
    }
}
