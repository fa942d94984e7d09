/*
 * Contract of the component that decides each request: SwiftService reads the request, calls the
 * one method bound to its route, and writes the returned status and content or message back.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Telvonex.BodyWorn.Swift.SwiftInterfaces
{
    /// <summary>
    /// Receives the requests of the body-worn camera system, parsed by SwiftService, and answers
    /// them.
    /// </summary>
    public interface ISwiftCallBackHandler
    {
        ISwiftServerBindingConfiguration GetListenerHttpConfiguration();

        /// <summary>
        /// SwiftService serializes the result to JSON and always answers 200, so this method cannot
        /// choose the status code.
        /// </summary>
        Task<ISwiftConnectionFileInfo> GetConnectionFileAsync(IBodyWornRequestDto swiftMetadataDto, CancellationToken ct);

        /// <summary>
        /// Gets only the X-Auth-Key value, in AuthenticationDto.Password; the container and the
        /// object are empty.
        /// </summary>
        Task<ISwiftAuthenticationResponse> AuthenticationCallbackAsync(IBodyWornRequestDto swiftMetadataDto, CancellationToken ct);

        Task<ISwiftResponseDto> UserManagementCallbackAsync(IBodyWornRequestDto swiftMetadataDto, CancellationToken ct);

        Task<ISwiftResponseDto> DeviceManagementCallbackAsync(IBodyWornRequestDto swiftMetadataDto, CancellationToken ct);

        Task<ISwiftResponseDto> IsCameraAvailableAsync(IBodyWornRequestDto swiftMetadataDto, CancellationToken ct);

        Task<ISwiftResponseDto> AddContainerCallbackAsync(IBodyWornRequestDto swiftMetadataDto, CancellationToken ct);

        /// <summary>
        /// ObjectDto.RequestStream is the request's input stream itself; a time header that is
        /// absent arrives as DateTime.MinValue.
        /// </summary>
        Task<ISwiftResponseDto> UploadRecordingCallbackAsync(IBodyWornRequestDto swiftMetadataDto, CancellationToken ct);

        Task<ISwiftResponseDto> TreeDoneAsync(IBodyWornRequestDto swiftMetadataDto, CancellationToken ct);

        Task<ISwiftResponseDto> AddMetadataCallbackAsync(IBodyWornRequestDto swiftMetadataDto, CancellationToken ct);

        Task<ISwiftResponseDto> GetCapabilitiesCallbackAsync(IBodyWornRequestDto swiftMetadataDto, CancellationToken ct);
    }
}
