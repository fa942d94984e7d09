/*
 * Supplies the Configuration API with the login token cached for one server address and accepts
 * any token presented for validation.
 */
using VideoOS.ConfigurationAPI;
using VideoOS.Platform.Login;

namespace Telvonex.OptimizerCommon.Administration.MipSdk
{
  public class ClientTokenHelper : TokenHelper
  {
    string _serverAddress;

    public ClientTokenHelper(string serverAddress)
    {
      _serverAddress = serverAddress;
    }

    public override string GetToken()
    {
      var loginSettings = LoginSettingsCache.GetLoginSettings(_serverAddress);
      if (loginSettings != null)
        return loginSettings.Token;
      // An empty token is returned when no login settings are cached for the address.
      return "";
    }

    public override bool ValidateToken(string token)
    {
      return true;
    }
  }
}
