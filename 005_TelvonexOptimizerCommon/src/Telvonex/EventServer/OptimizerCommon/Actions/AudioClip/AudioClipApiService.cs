/*
 * Lists and plays media clips on a device through its CGI endpoints via an IDeviceDriver.
 * GetAudioClipsAsync sends the list request to param.cgi, cuts the plain-text reply into
 * three-line groups and turns each group into an AudioClip through CreateAudioClip, and
 * GetAudioClipByNameAsync filters that list. Playing sends the clip's Index to mediaclip.cgi, so
 * the number parsed from the listing links the two calls.
 */
namespace Telvonex.EventServer.OptimizerCommon.Actions.AudioClip
{
  using System;
  using System.Collections.Generic;
  using System.IO;
  using System.Linq;
  using System.Text.RegularExpressions;
  using System.Threading;
  using System.Threading.Tasks;
  using Telvonex.LoggerRegistryConfig;
  using Telvonex.OptimizerCommon.Network;
  using Telvonex.OptimizerCommon.Services.SpeakerManager;
  using VideoOS.Platform;

  /// <summary>
  /// Service class for fetching the audio clips from the device.
  /// </summary>
  public class AudioClipApiService : IAudioClipApiService
  {
    [System.ComponentModel.Localizable(false)]
    private readonly string mediaclipCgiPath = "telvonex-cgi/mediaclip.cgi";

    [System.ComponentModel.Localizable(false)]
    private readonly string paramCgiPath = "telvonex-cgi/param.cgi";

    [System.ComponentModel.Localizable(false)]
    private readonly string playClipPath = "action=play&clip={0}";

    [System.ComponentModel.Localizable(false)]
    private readonly string listClipsPath = "action=list&group=MediaClip";

    /// <summary>
    /// Group 1 is the clip number after M and group 2 is the rest of the Name line; the dots are
    /// unescaped, so they match any character.
    /// </summary>
    private static Regex numberNameRegex = new Regex("root.MediaClip.M([\\d]+).Name=(.+)", RegexOptions.Multiline | RegexOptions.Compiled);
    /// <summary>
    /// Only whether this matches is used, to tell a group that has a Location but no Name.
    /// </summary>
    private static Regex locationRegex = new Regex("root.MediaClip.M[\\d]+.Location=(.+)", RegexOptions.Multiline | RegexOptions.Compiled);

    /// <inheritdoc/>
    public async Task<List<AudioClip>> GetAudioClipsAsync(IDeviceDriver driver)
    {
      var audioClips = new List<AudioClip>();
      var clips = await this.GetAudioClipsFromDeviceAsync(driver);
      var lines = clips.Split('\n');
      // Starts at index 1 and steps by three, so the first line is skipped; e.g. 7 lines give
      // groups 1–3 and 4–6, and an empty reply (one element) gives no groups.
      for (var i = 1; i < lines.Length - 2; i += 3)
      {
        var m = new[] { lines[i], lines[i + 1], lines[i + 2] };

        // The joined text feeds the regexes, and the raw lines are passed along for the location
        // fallback.
        var clip = this.CreateAudioClip(string.Join(Environment.NewLine, m), m);

        // Keeps only the first clip for each name, so a later clip with the same name and another
        // index is dropped.
        if (!audioClips.Any(c =>
        {
          return c.Name == clip.Name;
        }))
        {
          audioClips.Add(clip);
        }
      }

      return audioClips;
    }

    /// <inheritdoc/>
    public async Task<AudioClip> GetAudioClipByNameAsync(IDeviceDriver driver, string clipName)
    {
      var audioClipName = clipName;
      var clips = await this.GetAudioClipsAsync(driver);
      // Returns null when no clip matches; the comparison is ordinal and case-sensitive, and each
      // call reads the whole list from the device again.
      return clips.FirstOrDefault(c =>
      {
        return c.Name == audioClipName;
      });
    }

    /// <inheritdoc />
    public async Task<bool> ExecutePlayAudioClipAsync(IDeviceDriver deviceDriver, FQID speaker, AudioClip audioClip)
    {
      if (deviceDriver == null)
      {
        throw new Exception("No device driver");
      }

      // The send is started but not awaited inside the lambda and its failures are only logged, so
      // true comes back without waiting for the device.
      await System.Threading.Tasks.Task.Run(() => { deviceDriver.SendGetCommandAsync(this.mediaclipCgiPath, string.Format(this.playClipPath, audioClip.Index)).LogError(string.Format("Failed to play clip on {0}", speaker.ObjectId)); });

      return true;
    }

    private async Task<string> GetAudioClipsFromDeviceAsync(IDeviceDriver driver, CancellationToken ct = default)
    {
      if (driver == null)
      {
        throw new Exception("No device driver");
      }

      var clips = await driver.SendGetCommandAsync(this.paramCgiPath, this.listClipsPath, ct);

      // A null or empty reply becomes an empty string, which the caller turns into an empty list.
      return string.IsNullOrEmpty(clips) ? string.Empty : clips;
    }

    private AudioClip CreateAudioClip(string input, string[] clipLines)
    {
      var nameAndNumber = numberNameRegex.Match(input);
      var location = locationRegex.Match(input);

      // A group with neither a Name nor a Location line throws.
      if (!nameAndNumber.Success && !location.Success)
      {
        throw new Exception(AudioErrors.EmptyMediaClipBug);
      }

      if (!nameAndNumber.Success && location.Success)
      {
        // With only a Location, the file name of the group's second line, without its extension,
        // is appended to the text and Name is matched again.
        input += Path.GetFileNameWithoutExtension(clipLines[1]);
        nameAndNumber = numberNameRegex.Match(input);
      }

      // If Name still fails to match, group 1 is empty and this throws.
      if (!int.TryParse(nameAndNumber.Groups[1].Value, out var number))
      {
        throw new Exception("Failed to parse media clip number");
      }

      return new AudioClip(nameAndNumber.Groups[2].Value, number);
    }
  }
}
