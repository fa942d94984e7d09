/*
 * Immutable record of one connected endpoint session with id, user and type; ToString renders
 * "user (type)", and a null part shows as empty text.
 */
using System.ComponentModel;

namespace Telvonex.OptimizerCommon.SystemControl
{
    [Localizable(false)]
    public class Session
    {
        public Session(string id, string user, string type)
        {
            Id = id;
            User = user;
            Type = type;
        }

        public string Id { get; }

        public string User { get; }

        public string Type { get; }

        public override string ToString()
        {
            return User + " (" + Type + ")";
        }
    }
}
