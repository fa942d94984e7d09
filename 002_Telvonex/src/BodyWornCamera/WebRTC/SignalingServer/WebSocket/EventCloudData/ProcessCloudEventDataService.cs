/*
 * Turns a cloud event JSON string into EventData, but only for enabled devices whose events come
 * from source "target", and remembers session details so that later peer events can carry them.
 * TryGetEventData deserializes the string and hands it to TryProcessTargetEventData, which checks
 * the source and looks the subject up in the device store. TryExtractEventData then updates the
 * session dictionary before choosing how to build the result. Session entries are keyed by event
 * subject; a StreamStarted adds or replaces one and a StreamStopped removes it. A Connected or
 * Disconnected event is reported only while its subject has a stored session.
 */
using System;
using System.Collections.Concurrent;
using Telvonex.BodyWornCamera.ItemStore;
using Telvonex.BodyWornCamera.Persistance;
using Telvonex.BodyWornCamera.WebRTC.SignalingServer.WebSocket.JsonParsing.CloudEvents.Receive;
using Newtonsoft.Json;
using EventType = Telvonex.BodyWornCamera.WebRTC.SignalingServer.WebSocket.JsonParsing.CloudEvents.Receive.EventType;

namespace Telvonex.BodyWornCamera.WebRTC.SignalingServer.WebSocket.EventCloudData
{
	internal class ProcessCloudEventDataService
	{
		private readonly IItemStore<BodyWornDevice> bodyWornDeviceStore;
		/// <summary>
		/// Keyed by event subject. Entries are written only on StreamStarted and removed only on
		/// StreamStopped.
		/// </summary>
		private readonly ConcurrentDictionary<string, SessionData> sessionDataDictionary = new ConcurrentDictionary<string, SessionData>();
		
		public ProcessCloudEventDataService()
		{
			bodyWornDeviceStore = new BodyWornDeviceStore();
		}
		public bool TryGetEventData(string data, out EventData eventData)
		{
			var eventDataParsedJson = JsonConvert.DeserializeObject<CloudEvent>(data);
			return TryProcessTargetEventData(eventDataParsedJson, out eventData);
		}

		private bool TryProcessTargetEventData(CloudEvent eventData, out EventData data)
		{
			// All three conditions must hold for the event to be processed. Any other source, an
			// unknown subject or a disabled device yields false with null data.
			if (eventData.Source.Equals("target") && bodyWornDeviceStore.FindItem(eventData.Subject, out var bodyWornDevice) && bodyWornDevice.IsEnabled)
			{
				return TryExtractEventData(eventData, out data);
			}
			else
			{
				data = null;
				return false;
			}
		}

		private bool TryExtractEventData(CloudEvent cloudEvent, out EventData data)
		{
			// This runs before the switch, so a StreamStarted event has stored its session by the
			// time it is returned. A StreamStopped entry is removed first, so peer events for that
			// subject that arrive afterwards are dropped.
			UpdateSessionData(cloudEvent);
			switch (cloudEvent.ObjectType)
			{
				case EventType.Resumed:
				case EventType.StreamStarted:
				case EventType.StreamStopped:
				case EventType.Positioning:
					data = GetSessionEventData(cloudEvent);
					return true;

				case EventType.Connected:
				case EventType.Disconnected:
					// Peer events carry no session details of their own. They take the session id
					// and bearer from the last StreamStarted, and without one the event is
					// discarded.
					if (sessionDataDictionary.TryGetValue(cloudEvent.Subject, out var sessionData))
					{
						data = GetPeerEventData(cloudEvent, sessionData);
						return true;
					}
                    break;

                default:
					break;
			}
			data = null;
			return false;
		}

		private void UpdateSessionData(CloudEvent cloudEvent)
		{
            if (cloudEvent.ObjectType == EventType.StreamStarted)
			{
				sessionDataDictionary[cloudEvent.Subject] = new SessionData(
					cloudEvent.Data.SessionId,
					cloudEvent.Data.BearerId,
					cloudEvent.Data.BearerName
				);
			}
            else if (cloudEvent.ObjectType == EventType.StreamStopped)
			{
				sessionDataDictionary.TryRemove(cloudEvent.Subject, out _);
			}
		}

		/// <summary>
		/// Session id and bearer fields come from the stored SessionData, not from the peer event
		/// itself.
		/// </summary>
		private EventData GetPeerEventData(CloudEvent cloudEvent, SessionData sessionData)
		{
			return new EventData(GetEventType(cloudEvent.ObjectType), cloudEvent.Subject, sessionData.SessionId, sessionData.BearerId, sessionData.BearerName);
		}

		/// <summary>
		/// Session events pass the event's own Data object through unchanged.
		/// </summary>
		private EventData GetSessionEventData(CloudEvent cloudEvent)
		{
			return new EventData(GetEventType(cloudEvent.ObjectType), cloudEvent.Subject, cloudEvent.Data);
		}

		/// <summary>
		/// Maps the incoming event kind onto the live stream kind reported to callers. For example,
		/// Resumed becomes StreamResume.
		/// </summary>
		private LiveStreamEventType GetEventType(EventType objectType)
		{
			switch (objectType)
			{
				case EventType.StreamStarted:
					return LiveStreamEventType.StreamStart;

				case EventType.StreamStopped:
					return LiveStreamEventType.StreamStop;

				case EventType.Resumed:
					return LiveStreamEventType.StreamResume;

				case EventType.Connected:
					return LiveStreamEventType.PeerConnected;

				case EventType.Disconnected:
					return LiveStreamEventType.PeerDisconnected;

				case EventType.Positioning:
					return LiveStreamEventType.Positioning;
                default:
                    return LiveStreamEventType.Unknown;
            }
		}
	}
}
