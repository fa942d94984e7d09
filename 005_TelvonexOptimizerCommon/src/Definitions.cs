namespace Telvonex.OptimizerCommon
{
  using System;
  using System.Collections.Generic;

  public class Definitions
  {
    [System.ComponentModel.Localizable(false)]
    public const string TelvonexCompanyName = "Telvonex Communications AB";

    /// <summary>
    /// Gets application data directory for current user.
    /// </summary>
    [System.ComponentModel.Localizable(false)]
    public static string ApplicationDataPath
    {
      get
      {
        return Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) +
                                                        @"\Telvonex Communications\TELVONEX Optimizer for Milestone XProtect\";
      }
    }

    /// <summary>
    /// Gets application data directory for TELVONEX Secure Entry data.
    /// </summary>
    [System.ComponentModel.Localizable(false)]
    public static string SecureEntryDataDir
    {
      get
      {
        return Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) +
                                                                    @"\Telvonex Communications\TELVONEX Optimizer Secure Entry\";
      }
    }

    /// <summary>
    /// Gets event server For data Dir.
    /// </summary>
    [System.ComponentModel.Localizable(false)]
    public static string EventServerSecureEntryAppData
    {
      get
      {
        return Environment.GetFolderPath(Environment.SpecialFolder.Windows) + @"\ServiceProfiles\NetworkService\" +
          @"AppData\Local\Telvonex Communications\TELVONEX Optimizer for Milestone XProtect\SecureEntry";
      }
    }

    /// <summary>
    /// Gets full path to MipSdkExtensions exe.
    /// </summary>
    [System.ComponentModel.Localizable(false)]
    public static string MipSdkExtensionsExe
    {
      get
      {
        return Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + @"\Telvonex Communications\TELVONEX Optimizer\MIP SDK Extensions\Telvonex.MipSdkExtensions.exe";
      }
    }

    /// <summary>
    /// Gets Browser cache path.
    /// </summary>
    [System.ComponentModel.Localizable(false)]
    public static string RootBrowserCache
    {
      get
      {
        return Definitions.ApplicationDataPath + "CefCache\\";
      }
    }

    /// <summary>
    /// Gets the Telvonex shared node id.
    /// </summary>
    [System.ComponentModel.Localizable(false)]
    public static Guid TelvonexSharedNodeId
    {
      get
      {
        return new Guid("AA440477-7402-480D-ABE6-F7E9F4D9A41A");
      }
    }

    [System.ComponentModel.Localizable(false)]
    public static Guid CameraAssistantPluginId
    {
      get
      {
        return new Guid("19870450-440c-4be7-8e19-53f4bd544693");
      }
    }

    /// <summary>
    /// Gets the license plate workspace plugin node id.
    /// </summary>
    [System.ComponentModel.Localizable(false)]
    public static Guid LpTabWorkSpacePluginId
    {
      get
      {
        return new Guid("67FA9F33-C336-404D-981C-3C8C058C9DEE");
      }
    }

    /// <summary>
    /// Gets Common Telvonex node name in properties.
    /// </summary>
    [System.ComponentModel.Localizable(false)]
    public static string CommonTelvonexNode
    {
      get
      {
        return "TELVONEX Optimizer";
      }
    }

    /// <summary>
    /// Gets the Optimizer product Family name.
    /// </summary>
    [System.ComponentModel.Localizable(false)]
    public static string TelvonexProductName
    {
      get
      {
        return "TELVONEX Optimizer";
      }
    }

    /// <summary>
    /// Gets the Secure Entry Product family name.
    /// </summary>
    [System.ComponentModel.Localizable(false)]
    public static string TelvonexSecureEntryProductName
    {
      get
      {
        return "TELVONEX Secure Entry";
      }
    }

    [System.ComponentModel.Localizable(false)]
    public static string OptimizerInstallerFile
    {
      get
      {
        return "MineNo.exe";
      }
    }

    [System.ComponentModel.Localizable(false)]
    public static string OptimizerInstallerPage
    {
      get
      {
        return "index.htm";
      }
    }

    [System.ComponentModel.Localizable(false)]
    public static string OptimizerProgramx86Folder
    {
      get
      {
        return Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86) +
                                                            @"\Telvonex Communications\TELVONEX Optimizer\";
      }
    }

    [System.ComponentModel.Localizable(false)]
    public static string OptimizerPublishFolder
    {
      get { return OptimizerProgramx86Folder + @"PublishWebPage\"; }
    }

    /// <summary>
    /// Gets all support language codes.
    /// </summary>
    [System.ComponentModel.Localizable(false)]
    public static List<string> SupportedLanguageCodes
    {
      get { return new List<string> { "en", "fr", "it", "de", "es" }; }
    }
  }
}
