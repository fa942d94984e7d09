/*
 * Recognises two exception types from the VideoOS.Platform library by their type names.
 */
namespace Telvonex.OptimizerCommon.Util.ErrorHandling
{
    /// <summary>
    /// Lists known exceptions that may be thrown by Milestone code
    /// </summary>
    [System.ComponentModel.Localizable(false)]
    public static class MilestoneExceptions
    {
        private const string RestApiResourceNotFoundException = "VideoOS.Platform.Proxy.RestApi.ConfigApiRelated.ResourceNotFoundException";
        private const string JsonHandlingTokenException = "VideoOS.Platform.JsonHandling.TokenException";

        public static bool IsKnownType(System.Exception ex)
        {
            // Matching is on the exact full type name, so subclasses of these exceptions, or other
            // exceptions wrapping them, are not recognised.
            string type = ex.GetType().ToString();

            if (type == JsonHandlingTokenException || type == RestApiResourceNotFoundException)
            {
                return true;
            }

            return false;
        }
    }
}
