namespace Telvonex.OptimizerCommon.Metadata
{
    /// <summary>
    /// XML namespaces of the ONVIF metadata schema.
    /// </summary>
    public static class OnvifNamespaces
    {
        public const string Tt = "http://www.onvif.org/ver10/schema";
    }
}
