using System;
using System.Threading.Tasks;
using System.Windows;
using BririDor.Hardware.Windows.Presentation;
using BririDor.Hardware.Windows.Transfer;

namespace BririDor.Scanner
{
    /// <summary>
    /// Says what is sent, sends it on request, then shows the code to type on the phone.
    /// </summary>
    public partial class TransferWindow : Window
    {
        private readonly string _json;
        private readonly BririDorApiClient _api;
        private readonly string _target;

        internal TransferWindow(string json, BririDorApiClient api, TransferSession session, string target)
        {
            InitializeComponent();
            _json = json;
            _api = api;
            _target = target;
            Session = session;
            if (target != null)
            {
                Title = Heading.Text = "Bővítési ajánlat kérése";
                TargetText.Text = "Ehhez kérsz ajánlatot: " + TargetName(target) + ".";
                TargetText.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// The session the report went up in; null until a send succeeds, unless one was handed in.
        /// </summary>
        internal TransferSession Session { get; private set; }

        private async void Send_Click(object sender, RoutedEventArgs e) => await AcceptAsync();

        /// <summary>
        /// Sends the report (in a new session when there is none or it expired) and the upgrade
        /// target, if any. A failure is shown here and the button offers another try.
        /// </summary>
        public async Task AcceptAsync()
        {
            SendButton.IsEnabled = false;
            ErrorText.Visibility = Visibility.Collapsed;
            try
            {
                if (Session == null || Session.IsExpired)
                    Session = await _api.CreateSessionAsync(_json);
                if (_target != null)
                    await _api.RequestUpgradeAsync(Session, _target);

                CodeText.Text = Session.Code;
                ExpiresText.Text = "Érvényes eddig: " + Session.ExpiresAt.ToLocalTime().ToString("HH:mm", ReportFormatter.Hu);
                ResultPanel.Visibility = Visibility.Visible;
            }
            catch (Exception ex)
            {
                ErrorText.Text = "A küldés nem sikerült: " + ex.Message;
                ErrorText.Visibility = Visibility.Visible;
                SendButton.Content = "Újrapróbálás";
                SendButton.IsEnabled = true;
            }
        }

        private static string TargetName(string target) => target switch
        {
            "memory" => "memória",
            "storage" => "tárhely",
            "gpu" => "videokártya",
            "cpu" => "processzor",
            _ => target,
        };
    }
}
