using System;
using System.Threading;

namespace UpgradeTasks
{
    /// <summary>
    /// One installer step: the action to run and the text the task window shows while it runs.
    /// </summary>
    internal class ActionDefinition
    {
        public ActionDefinition(Action<CancellationToken> action, string description)
        {
            Action = action;
            Description = description;
        }

        public Action<CancellationToken> Action { get; }

        public string Description { get; }
    }
}
