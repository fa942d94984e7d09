/*
 * Wraps VMS remote retrieval tasks: start a session, retrieve a device's footage for a time span,
 * and clean up old tasks.
 */
using System;
using System.Threading.Tasks;
using VideoOS.Platform.SDK.RemoteRetrievalTasks;

namespace Telvonex.BodyWornCameraService.Transfer
{
    internal interface ITaskManagerService
    {
        void StartRetrieveSession();
        RetrievalTask Retrieve(Guid deviceId, DateTime start, DateTime end);
        Task CleanupOldTasksAsync();
    }
}
