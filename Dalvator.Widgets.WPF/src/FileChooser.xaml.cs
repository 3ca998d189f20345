using System.IO;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;

namespace Dalvator.Widgets.WPF
{
    /// <summary>
    /// Interaction logic for FileChooser.xaml
    /// </summary>
    public partial class FileChooser : UserControl
    {
        #region Events

        public delegate void FileSelectedHandler(string path);

        /// <summary>
        /// Raised with the full path after a file is chosen in the dialog; Text already shows the
        /// file name by then.
        /// </summary>
        public event FileSelectedHandler FileSelected;

        #endregion

        #region Properties

        public string Text
        {
            get { return TxtFile.Text; }
            set
            {
                TxtFile.Text = value;
                TxtWatermark.Visibility = string.IsNullOrEmpty(value) ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public string Watermark
        {
            get { return TxtWatermark.Text; }
            set { TxtWatermark.Text = value; }
        }

        public string ButtonCaption
        {
            get { return (string)BtnBrowse.Content; }
            set { BtnBrowse.Content = value; }
        }

        public string FileDialogFilter { get; set; }

        public string FileDialogInitialDirectory { get; set; }

        #endregion

        public FileChooser()
        {
            InitializeComponent();
        }

        private void BtnBrowse_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new OpenFileDialog
            {
                Filter = FileDialogFilter,
                InitialDirectory = FileDialogInitialDirectory
            };
            if (dlg.ShowDialog() == true)
            {
                Text = Path.GetFileName(dlg.FileName);
                FileSelected?.Invoke(dlg.FileName);
            }
        }
    }
}
