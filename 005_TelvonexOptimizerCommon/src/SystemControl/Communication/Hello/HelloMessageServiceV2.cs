/*
 * Builds and decodes v2 hello messages. These use the same keys as v1 but carry every value as a
 * string, so ModuleType travels as its decimal number. Both services implement
 * IHelloMessageService, so the message ids and the payload format are chosen together, and each
 * parser accepts only its own list type.
 */
using System.ComponentModel;
using System;
using System.Collections.Generic;
using VideoOS.Platform.Messaging;

namespace Telvonex.OptimizerCommon.SystemControl.Communication.Hello
{
    [Localizable(false)]
    internal class HelloMessageServiceV2 : IHelloMessageService
    {
        public string RequestMessageId => OptimizerMessages.HelloRequestV2;
        public string ResponseMessageId => OptimizerMessages.HelloResponseV2;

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

        /// <summary>
        /// For example, a module type with value 3 and version 2.1 become "3" and "2.1"; a null
        /// status stays null.
        /// </summary>
        private object CreateMessageData(ModuleType moduleType, Version moduleVersion, string status = null)
        {
            return new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("ModuleType", ((int)moduleType).ToString()),
                new KeyValuePair<string, string>("ModuleVersion", moduleVersion.ToString()),
                new KeyValuePair<string, string>("Status", status)
            };
        }

        private HelloMessageData ParseMessageData(object data)
        {
            // Throws for the v1 list of object values, so v1 and v2 payloads cannot be read by
            // each other's parser.
            if (!(data is List<KeyValuePair<string, string>> dict))
            {
                throw new Exception("Message data does not contain a property list");
            }

            ModuleType moduleType = ModuleType.Unknown;
            Version moduleVersion = null;
            string status = null;

            foreach (var entry in dict)
            {
                switch (entry.Key)
                {
                    case "ModuleType":
                        // int.Parse throws FormatException on a non-numeric string and
                        // ArgumentNullException on null.
                        moduleType = (ModuleType)int.Parse(entry.Value);
                        break;

                    case "ModuleVersion":
                        // A missing or malformed version leaves moduleVersion null.
                        Version.TryParse(entry.Value, out moduleVersion);
                        break;

                    case "Status":
                        status = entry.Value;
                        break;
                }
            }

            return new HelloMessageData(moduleType, moduleVersion, status);
        }
    }

    
}
