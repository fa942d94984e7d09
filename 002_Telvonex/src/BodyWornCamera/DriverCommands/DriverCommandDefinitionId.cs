namespace Telvonex.BodyWornCamera.DriverCommands
{
    /// <summary>
    /// Describes the different live session identifiers.
    /// </summary>
    public class DriverCommandDefinitionId
    {
        /// <summary>
        /// Identifier for live session.
        /// </summary>
        public static readonly string LiveSessionId = "DefineLiveSessionInfo";

        /// <summary>
        /// Identifier for live metadata.
        /// </summary>
        public static readonly string LiveMetadataId = "DefineLiveMetadataCommandDefinitionInfo";
    }
}
