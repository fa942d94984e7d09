namespace Telvonex.EventServer.OptimizerCommon.Actions.AudioClip
{
  using System.Collections.Generic;
  using System.Threading.Tasks;
  using Telvonex.OptimizerCommon.Network;
  using VideoOS.Platform;

  /// <summary>
  /// Fetches the audio clips stored on a device and plays them.
  /// </summary>
  public interface IAudioClipApiService
  {
    /// <summary>
    /// Lists the audio clips of the device.
    /// </summary>
    Task<List<AudioClip>> GetAudioClipsAsync(IDeviceDriver driver);

    /// <summary>
    /// Gets the audio clip of the device with the given name, or null.
    /// </summary>
    Task<AudioClip> GetAudioClipByNameAsync(IDeviceDriver driver, string clipName);

    /// <summary>
    /// Plays the audio clip on the speaker; true when the device accepted it.
    /// </summary>
    Task<bool> ExecutePlayAudioClipAsync(IDeviceDriver deviceDriver, FQID speaker, AudioClip audioClip);
  }
}
