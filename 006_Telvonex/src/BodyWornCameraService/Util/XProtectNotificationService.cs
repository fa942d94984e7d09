/*
 * Raises new alarms on the VMS server for a given source item, under the event class fixed at
 * construction. SendAlarm builds an event source and header from the item, wraps them in an Alarm
 * in state New and sends it as a NewAlarmCommand message. No exception leaves SendAlarm:
 * communication errors are logged and any other failure is tracked.
 */
using System;
using Telvonex.ApplicationTracking;
using Telvonex.LoggerRegistryConfig;
using VideoOS.Platform;
using VideoOS.Platform.Data;
using VideoOS.Platform.Messaging;

namespace Telvonex.BodyWornCameraService.Util
{
    class XProtectNotificationService
    {
        readonly string eventClass;

        public XProtectNotificationService(string eventClass)
        {
            this.eventClass = eventClass;
        }

        public void SendAlarm(string title, Item sourceItem, DateTime time, string description = null, string id = null)
        {
            try
            {
                // A null source throws here only to reach the general catch below, so it is
                // tracked instead of being passed to the caller.
                if (sourceItem == null)
                    throw new ArgumentException("No source is set");

                var eventSource = CreateEventSource(sourceItem);
                var eventHeader = CreateEventHeader(id, eventSource, title, time);

                var alarm = new Alarm
                {
                    EventHeader = eventHeader,
                    State = (ushort) 1,
                    StateName = "New",
                    Description = description
                };

                EnvironmentManager.Instance.SendMessage(new Message(MessageId.Server.NewAlarmCommand)
                {
                    Data = alarm
                });
            }
            catch (CommunicationMIPException ex)
            {
                LoggerRegistryConfig.Log.Error("Could not create alarm: " + ex.Message);
            }
            catch (Exception e)
            {
                TrackerFactory.Instance.TrackError("Alarm Creation", e, "Message: "+ title);
            }
        }

        EventSource CreateEventSource(Item item)
        {
            return new EventSource
            {
                FQID = item.FQID,
                Name = item.Name
            };
        }

        /// <summary>
        /// The header name comes from the source item and the message from the alarm title, and the
        /// priority is fixed at 5, High.
        /// </summary>
        EventHeader CreateEventHeader(string id, EventSource eventSource, string message, DateTime time)
        {
            return new EventHeader()
            {
                ID = CreateGuidFromId(id),
                Class = eventClass,
                Type = "System Alarm",
                Timestamp = time,
                Message = message,
                Name = eventSource.Name,
                Source = eventSource,
                Priority = (ushort)5,
                PriorityName = "High"
            };
        }

        Guid CreateGuidFromId(string id)
        {
            // With no id, each alarm gets a fresh random GUID. A given id is turned into the GUID
            // by HashUtil.GetGuid.
            if (string.IsNullOrEmpty(id))
                return Guid.NewGuid();

            return Telvonex.OptimizerCommon.Util.HashUtil.GetGuid(id);
        }
    }
} 
