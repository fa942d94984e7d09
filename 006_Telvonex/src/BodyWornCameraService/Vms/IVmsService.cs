/*
 * Login state plus async login and logout for the VMS connection.
 */
using System.Threading.Tasks;

namespace Telvonex.BodyWornCameraService.Vms
{
    internal interface IVmsService
    {
        bool IsLoggedIn { get; }
        Task LoginAsync();
        Task LogoutAsync();
    }
}
