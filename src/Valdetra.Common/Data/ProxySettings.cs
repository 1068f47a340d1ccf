// Proxy server settings, stored as Json inside the encrypted licence settings.
namespace Valdetra.Common.Data
{
    public class ProxySettings
    {
        public bool UseProxyServer { get; set; }

        public string Host { get; set; }

        public int Port { get; set; }

        public string Domain { get; set; }

        public string User { get; set; }

        public string Password { get; set; }

        public bool IsHostSet => !string.IsNullOrEmpty(Host);

        public bool IsUserCredentialsSet => !string.IsNullOrEmpty(User);
    }
}
