/*
 * Settings window code-behind; the constructor only calls InitializeComponent to build the
 * controls declared in XAML.
 */
using System.IO.Ports;
using System.Windows;
using System.Windows.Controls;

namespace GT1050
{
    /// <summary>
    /// Settings.xaml 的交互逻辑
    /// </summary>
    public partial class Settings : Window
    {
        public Settings()
        {
            InitializeComponent();
        }
    }
}
