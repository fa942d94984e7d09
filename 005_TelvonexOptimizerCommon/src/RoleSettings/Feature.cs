/*
 * Immutable value holding a feature's id, display text and whether it is permanent, all set once
 * in the constructor.
 */
using Telvonex.OptimizerCommon.Properties;

namespace Telvonex.OptimizerCommon.RoleSettings
{
    public class Feature
    {
        public Feature(string id, string text, bool isPermanent)
        {
            Id = id;
            Text = text;
            IsPermanent = isPermanent;
        }

        public string Id { get; }
        public string Text { get; }
        public bool IsPermanent { get; }
    }
}
