// Stand-in for the VMS SDK (VideoOS.*), the host that is not served: remote retrieval, only the members the project calls.
using System;
using System.Threading;

namespace VideoOS.Platform.SDK.RemoteRetrievalTasks
{
    /// <summary>
    /// One retrieval of a device's recording between two times, run by the recording server in the
    /// background: Inactive until it starts, InProgress while it pulls data, then Finished or Error.
    /// </summary>
    public class RetrievalTask
    {
        private readonly CancellationTokenSource cancellation = new CancellationTokenSource();
        private readonly Action<RetrievalTask> cleanup;
        private volatile TaskState state = TaskState.Inactive;
        private volatile int percentCompleted;

        internal RetrievalTask(Guid deviceId, string deviceName, Action<RetrievalTask> cleanup)
        {
            DeviceId = deviceId;
            DeviceName = deviceName;
            CreationTime = DateTime.Now;
            this.cleanup = cleanup;
        }

        public Guid DeviceId { get; }

        public string DeviceName { get; }

        public DateTime CreationTime { get; }

        public TaskState State
        {
            get { return state; }
            internal set { state = value; }
        }

        public int PercentCompleted
        {
            get { return percentCompleted; }
            internal set { percentCompleted = value; }
        }

        internal CancellationToken Cancellation => cancellation.Token;

        /// <summary>Stops the retrieval; a task that has not finished ends in Error.</summary>
        public void Stop()
        {
            cancellation.Cancel();
            if (state == TaskState.Inactive)
            {
                state = TaskState.Error;
            }
        }

        /// <summary>The state is kept current by the task itself.</summary>
        public void Refresh()
        {
        }

        /// <summary>Removes the task from the recording server's list.</summary>
        public void Cleanup()
        {
            cleanup(this);
        }
    }
}
