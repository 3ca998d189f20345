/*
 * A footer control that shows one line of product information taken from the running application's
 * entry assembly. The constructor builds that text and stores it in FooterText before loading the
 * XAML. FooterText also raises PropertyChanged when it is set through its CLR setter.
 */
using JetBrains.Annotations;
using System.ComponentModel;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace Dalvator.Widgets.WPF
{
    /// <summary>
    /// Interaction logic for ZalrorenFooter.xaml
    /// </summary>
    public partial class ZalrorenFooter : UserControl, INotifyPropertyChanged
    {
        #region DEPENDENCY-PROPERTY

        public static readonly DependencyProperty FooterTextProperty =
                DependencyProperty.Register("FooterText", typeof(string), typeof(ZalrorenFooter));

        public string FooterText
        {
            get => (string)GetValue(FooterTextProperty);
            set
            {
                SetValue(FooterTextProperty, value);
                // Runs only through this setter; values applied directly with SetValue, as
                // bindings and styles do, raise no PropertyChanged.
                OnPropertyChanged();
            }
        }

        #endregion DEPENDENCY-PROPERTY

        public ZalrorenFooter()
        {
            var info = FileVersionInfo.GetVersionInfo(Assembly.GetEntryAssembly().Location);
            FooterText = info.ProductName + " v" + Assembly.GetEntryAssembly().GetName().Version.ToString(3) + " - Provided by " + info.CompanyName;
            InitializeComponent();
        }

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion INotifyPropertyChanged
    }
}
