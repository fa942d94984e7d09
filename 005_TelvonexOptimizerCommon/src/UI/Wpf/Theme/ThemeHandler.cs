/*
 * Follows the client's theme for the WPF controls. Theme is read from the client each time it is
 * asked; when the client tells of a theme change, every registered ThemedResource is switched to
 * the new theme and ThemeChanged is raised.
 */
using System;
using System.Collections.Generic;
using VideoOS.Platform;
using VideoOS.Platform.Client;
using VideoOS.Platform.Messaging;

namespace Telvonex.OptimizerCommon.UI.Wpf.Theme
{
    /// <summary>
    /// A single, lazily created instance registers its receiver for the client's theme change
    /// message once, in the constructor. Registered resources are kept in a list guarded by a lock.
    /// Registering applies the current theme at once. On a theme change, the list is copied under
    /// the lock and each resource in the copy is applied outside it, so handlers can register or
    /// unregister without breaking the loop. Exceptions raised during a change go to the tracker
    /// instead of back to the messaging caller.
    /// </summary>
    public class ThemeHandler : IThemeHandler
    {
        private static readonly Lazy<ThemeHandler> instance = new Lazy<ThemeHandler>(() => new ThemeHandler());
        private readonly List<ThemedResource> resources = new List<ThemedResource>();

        private ThemeHandler()
        {
            EnvironmentManager.Instance.RegisterReceiver(ThemeChangedIndicationReceiver, new MessageIdFilter(MessageId.SmartClient.ThemeChangedIndication));
        }

        public static ThemeHandler Instance => instance.Value;

        public event EventHandler ThemeChanged;

        /// <summary>
        /// Read from the client on every access. Any theme type other than Dark counts as Light.
        /// </summary>
        public ThemeHint Theme => ClientControl.Instance.Theme.ThemeType == ThemeType.Dark ? ThemeHint.Dark : ThemeHint.Light;

        public void RegisterThemedResource(ThemedResource resource)
        {
            lock (resources)
            {
                resources.Add(resource);
            }

            // Applied outside the lock, once the resource is already in the list.
            resource.Apply(Theme);
        }

        public void UnregisterThemedResource(ThemedResource resource)
        {
            lock (resources)
            {
                resources.Remove(resource);
            }
        }

        private object ThemeChangedIndicationReceiver(Message message, FQID destination, FQID sender)
        {
            try
            {
                List<ThemedResource> current;
                lock (resources)
                {
                    current = new List<ThemedResource>(resources);
                }

                foreach (var resource in current)
                {
                    // Theme is read again for each resource.
                    resource.Apply(Theme);
                }

                // Raised only after every copied resource has been switched.
                ThemeChanged?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                Tracker.Instance.TrackException(ex);
            }

            return null;
        }
    }
}
