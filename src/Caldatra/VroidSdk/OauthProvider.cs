/*
 * Static factories: a Client is built from a config plus an HTTP driver, or from a synchronization
 * context wrapped in an HttpClientDriver, and a DesktopConfig is built from a credential JSON
 * string.
 */
using System.Threading;
using Caldatra.VroidSdk.Networking.Drivers;
using Caldatra.VroidSdk.Oauth;
using Caldatra.VroidSdk.Unity.Environments;

namespace Caldatra.VroidSdk
{
    public sealed class OauthProvider
    {
        public static Client CreateOauthClient(ISdkConfig config, IHttpConnectionDriver driver)
        {
            return new Client(config, driver);
        }

        public static Client CreateOauthClient(ISdkConfig config, SynchronizationContext context)
        {
            return CreateOauthClient(config, new HttpClientDriver(context));
        }

        public static ISdkConfig LoadConfigFromCredential(string json)
        {
            return new DesktopConfig(json);
        }
    }
}
