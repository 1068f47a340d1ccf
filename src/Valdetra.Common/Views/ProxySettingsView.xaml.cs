// A dialog that edits the given proxy settings in place when the user presses OK.
namespace Valdetra.Common.Views
{
    using System.Windows;
    using Valdetra.Common.Data;

    public partial class ProxySettingsView : Window
    {
        private readonly ProxySettings proxySettings;

        public ProxySettingsView(ProxySettings proxySettings)
        {
            InitializeComponent();
            this.proxySettings = proxySettings;

            UseProxyServer.IsChecked = proxySettings.UseProxyServer;
            Host.Text = proxySettings.Host;
            Port.Text = proxySettings.Port.ToString();
            Domain.Text = proxySettings.Domain;
            User.Text = proxySettings.User;
            Password.Password = proxySettings.Password;
        }

        private void OkClick(object sender, RoutedEventArgs e)
        {
            proxySettings.UseProxyServer = UseProxyServer.IsChecked == true;
            proxySettings.Host = Host.Text;
            if (int.TryParse(Port.Text, out int port))
            {
                proxySettings.Port = port;
            }

            proxySettings.Domain = Domain.Text;
            proxySettings.User = User.Text;
            proxySettings.Password = Password.Password;

            DialogResult = true;
        }
    }
}
