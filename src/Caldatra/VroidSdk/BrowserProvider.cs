/*
 * Chooses the login browser from the config: a DefaultBrowser for manual login, otherwise a
 * DesktopBrowser given the client's state and the configured redirect URI.
 */
using Caldatra.VroidSdk.Browser;
using Caldatra.VroidSdk.Oauth;

namespace Caldatra.VroidSdk
{
    internal sealed class BrowserProvider
    {
        public static IManualCodeRegistrable Create(Client client, ISdkConfig config)
        {
            if (config.IsManualLogin)
            {
                return new DefaultBrowser();
            }
            else
            {
                return new DesktopBrowser(client.State, config.RedirectUri);
            }
        }
    }
}
