namespace Telvonex.BodyWornCamera.Extensions
{
    /// <summary>
    /// Extension methods of the library (SourceId imports this namespace).
    /// </summary>
    internal static class StringExtensions
    {
    }
}
