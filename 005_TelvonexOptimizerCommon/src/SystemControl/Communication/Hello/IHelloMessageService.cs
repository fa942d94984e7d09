/*
 * Builds and parses platform hello messages. Requests carry a module type and version, responses
 * add a status, and requests and responses each have their own message id.
 */
using System;
using VideoOS.Platform.Messaging;
using Telvonex.ApplicationTracking;
using Telvonex.OptimizerCommon.SystemControl;

namespace Telvonex.OptimizerCommon.SystemControl.Communication.Hello
{
    internal interface IHelloMessageService
    {
        string RequestMessageId { get; }

        string ResponseMessageId { get; }

        Message CreateRequest(ModuleType moduleType, Version moduleVersion);

        Message CreateResponse(ModuleType moduleType, Version moduleVersion, string status);

        HelloMessageData ParseMessage(Message message);
    }
}
