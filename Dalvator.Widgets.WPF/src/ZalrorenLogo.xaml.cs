using System.Windows.Controls;

namespace Dalvator.Widgets.WPF
{
    /// <summary>
    /// Interaction logic for ZalrorenLogo.xaml
    /// </summary>
    public partial class ZalrorenLogo : Image
    {
        public ZalrorenLogo()
        {
            InitializeComponent();
        }
    }
}
