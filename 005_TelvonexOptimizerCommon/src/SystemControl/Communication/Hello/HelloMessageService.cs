/*
 * Builds and decodes v1 hello request and response messages, whose payload is a list of key/value
 * pairs holding boxed values. CreateRequest and CreateResponse share CreateMessageData, and
 * ParseMessage reverses that format into a HelloMessageData. Requests carry a null status.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using VideoOS.Platform.Messaging;


namespace Telvonex.OptimizerCommon.SystemControl.Communication.Hello
{
    [Localizable(false)]
    internal class HelloMessageService : IHelloMessageService
    {
        public string RequestMessageId => OptimizerMessages.HelloRequest;
        public string ResponseMessageId => OptimizerMessages.HelloResponse;
        
        public Message CreateRequest(ModuleType moduleType, Version moduleVersion)
        {
            return new Message(RequestMessageId, CreateMessageData(moduleType, moduleVersion));
        }

        public Message CreateResponse(ModuleType moduleType, Version moduleVersion, string status)
        {
            return new Message(ResponseMessageId, CreateMessageData(moduleType, moduleVersion, status));
        }

        public HelloMessageData ParseMessage(Message message)
        {
            return ParseMessageData(message.Data);
        }

        private object CreateMessageData(ModuleType moduleType, Version moduleVersion, string status = null)
        {
            return new List<KeyValuePair<string, object>>
            {
                new KeyValuePair<string, object>("ModuleType", (int)moduleType),
                new KeyValuePair<string, object>("ModuleVersion", moduleVersion.ToString()),
                new KeyValuePair<string, object>("Status", status)
            };
        }
        
        /// <summary>
        /// Accepts only the exact list type that CreateMessageData produces and throws for anything
        /// else. Unknown keys are ignored. Missing keys leave ModuleType.Unknown, a null version
        /// and a null status.
        /// </summary>
        private HelloMessageData ParseMessageData(object data)
        {
            if (!(data is List<KeyValuePair<string, object>> dict))
            {
                throw new Exception("Message data does not contain a property list");
            }

            var moduleType = ModuleType.Unknown;
            Version moduleVersion = null;
            string status = null;

            foreach (var entry in dict)
            {
                switch (entry.Key)
                {
                    case "ModuleType":
                        // Expects the boxed int written by CreateMessageData; a value boxed as
                        // another type, such as a string, throws InvalidCastException.
                        moduleType = (ModuleType)entry.Value;
                        break;

                    case "ModuleVersion":
                        // An unparsable version leaves moduleVersion null instead of failing.
                        Version.TryParse((string) entry.Value, out moduleVersion);
                        break;

                    case "Status":
                        status = (string) entry.Value;
                        break;
                }
            }

            return new HelloMessageData(moduleType, moduleVersion, status);
        }
    }
}
