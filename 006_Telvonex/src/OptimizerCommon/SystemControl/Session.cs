/*
 * Holds one online endpoint, keyed by Id in Machine.SessionList. It prints as the user followed by
 * the session type in parentheses.
 */
using System;
using System.ComponentModel;

namespace Telvonex.OptimizerCommon.SystemControl
{
    [Localizable(false)]
    internal class Session
    {
        public string Id { get; }

        public string User { get; }

        public string Type { get; }

        public Session(string id, string user, string type)
        {
            Id = id;
            User = user;
            Type = type;
        }

        public override string ToString()
        {
            return User + " (" + Type + ")";
        }
    }
}
