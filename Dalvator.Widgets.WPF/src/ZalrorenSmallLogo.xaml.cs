using System.Windows.Controls;

namespace Dalvator.Widgets.WPF
{
    /// <summary>
    /// Interaction logic for ZalrorenSmallLogo.xaml
    /// </summary>
    public partial class ZalrorenSmallLogo : Image
    {
        public ZalrorenSmallLogo()
        {
            InitializeComponent();
        }
    }
}
