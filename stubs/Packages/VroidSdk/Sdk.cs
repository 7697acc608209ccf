// Stand-in for the VRoid Hub SDK's sign-in side: config, OAuth client, browsers, HTTP driver, file crypt.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text.Json;
using System.Threading;
using Caldatra.VroidSdk.Api.DataModel;
using Caldatra.VroidSdk.Browser;
using Caldatra.VroidSdk.IO;
using Caldatra.VroidSdk.Networking.Drivers;

namespace Caldatra.VroidSdk
{
    public interface ISdkConfig
    {
        bool IsManualLogin { get; }
        string RedirectUri { get; }
        string SymbolPrefix { get; }
        string BaseDirectoryName { get; }
    }
}

namespace Caldatra.VroidSdk.Oauth
{
    /// <summary>The sign-in service: the authorisation page of the hub folder shows a one-time code, which the user types in.</summary>
    public class Client
    {
        readonly ISdkConfig config;
        internal readonly IHttpConnectionDriver Driver;
        string issuedCode;
        internal string AccessToken;
        public string State { get; } = Guid.NewGuid().ToString("N");

        public Client(ISdkConfig config, IHttpConnectionDriver driver)
        {
            this.config = config;
            Driver = driver;
        }

        /// <summary>Opens the authorisation URL; the code given to the browser later signs in or fails.</summary>
        public void Login(IManualCodeRegistrable browser, Action<Account> onLogin, Action<Exception> onError)
        {
            // Unlike the SDK, which exchanges the authorisation code with the hub over the
            // network, this stub writes a random eight-digit code to a local file under the hub
            // folder and checks what is typed in against it in memory; the access token it sets is
            // a random string of its own.
            issuedCode = RandomNumberGenerator.GetInt32(10000000, 100000000).ToString();
            var page = Path.Combine(Hub.Folder, "oauth", "authorize");
            Directory.CreateDirectory(Path.GetDirectoryName(page));
            File.WriteAllText(page, issuedCode + "\n");
            ((DefaultBrowser)browser).Received = code => Driver.Request(() =>
            {
                if (issuedCode == null || code?.Trim() != issuedCode) { onError?.Invoke(new Exception("invalid_grant: the authorisation code was refused")); return; }
                issuedCode = null;
                AccessToken = Guid.NewGuid().ToString("N");
                onLogin?.Invoke(Hub.Account());
            });
            browser.OpenURL(new Uri(page).AbsoluteUri + "?response_type=code&redirect_uri=" + Uri.EscapeDataString(config.RedirectUri) + "&state=" + State);
        }

        public void Logout() { AccessToken = null; }
    }
}

namespace Caldatra.VroidSdk.Unity.Environments
{
    /// <summary>The credential JSON: application_id, redirect_uri, is_manual_login, symbol_prefix, base_directory_name.</summary>
    public class DesktopConfig : ISdkConfig
    {
        public DesktopConfig(string json)
        {
            var root = JsonDocument.Parse(json).RootElement;
            string Get(string key, string fallback) => root.TryGetProperty(key, out var v) ? v.ToString() : fallback;
            ApplicationId = Get("application_id", "");
            RedirectUri = Get("redirect_uri", "urn:ietf:wg:oauth:2.0:oob");
            IsManualLogin = Get("is_manual_login", "True") == "True";
            SymbolPrefix = Get("symbol_prefix", "vroidsdk");
            BaseDirectoryName = Get("base_directory_name", "vroid");
        }
        public string ApplicationId { get; }
        public bool IsManualLogin { get; }
        public string RedirectUri { get; }
        public string SymbolPrefix { get; }
        public string BaseDirectoryName { get; }
    }
}

namespace Caldatra.VroidSdk.Networking.Drivers
{
    public interface IHttpConnectionDriver
    {
        /// <summary>Runs a request against the hub; its answer reaches the caller's context.</summary>
        void Request(Action request);
    }

    public class HttpClientDriver : IHttpConnectionDriver
    {
        readonly SynchronizationContext context;
        public HttpClientDriver(SynchronizationContext context) { this.context = context; }
        /// <summary>
        /// Unlike an HTTP driver, this stub sends nothing over the network: the action is posted to
        /// the context when one was given, and otherwise runs at once on the calling thread.
        /// </summary>
        public void Request(Action request)
        {
            if (context != null) context.Post(_ => request(), null);
            else request();
        }
    }
}

namespace Caldatra.VroidSdk.Browser
{
    public interface IManualCodeRegistrable
    {
        void OpenURL(string url);
        void RegisterCode(string code);
    }

    public class DefaultBrowser : IManualCodeRegistrable
    {
        internal Action<string> Received;
        public void OpenURL(string url) { UnityEngine.Application.OpenURL(url); }
        public void RegisterCode(string code) { Received?.Invoke(code); }
    }

    /// <summary>The browser of the desktop; its redirect listener is not needed, as the code is typed in.</summary>
    public class DesktopBrowser : DefaultBrowser
    {
        public DesktopBrowser(string state, string redirectUri) { }
    }
}

namespace Caldatra.VroidSdk.Unity.Crypt
{
    /// <summary>AES with a key from the password; the IV leads the output.</summary>
    public class UnityFileCryptor
    {
        readonly byte[] key;
        public UnityFileCryptor(string password) { key = SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(password ?? "")); }

        public byte[] Encrypt(byte[] data)
        {
            using var aes = Aes.Create();
            aes.Key = key;
            var body = aes.EncryptCbc(data, aes.IV);
            var output = new byte[16 + body.Length];
            aes.IV.CopyTo(output, 0);
            body.CopyTo(output, 16);
            return output;
        }

        public byte[] Decrypt(byte[] data)
        {
            using var aes = Aes.Create();
            aes.Key = key;
            return aes.DecryptCbc(data.AsSpan(16), data.AsSpan(0, 16));
        }
    }
}
