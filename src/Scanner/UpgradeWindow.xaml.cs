using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace BririDor.Scanner
{
    public partial class UpgradeWindow : Window
    {
        public UpgradeWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The chosen part: memory, storage, gpu or cpu; null while nothing is chosen.
        /// </summary>
        public string Target => Choices.Children.OfType<RadioButton>().FirstOrDefault(r => r.IsChecked == true)?.Tag as string;

        private void Ok_Click(object sender, RoutedEventArgs e) => DialogResult = true;
    }
}
