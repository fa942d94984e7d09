/*
 * Checks a file location, returning false and an error message when the check fails.
 */
namespace Telvonex.OptimizerCommon.Util
{
    public interface IFileValidationService
    {
        bool IsValid(string fileLocation, out string error);
        bool IsOptimizerSetup(string fileLocation, out string error);
    }
}
