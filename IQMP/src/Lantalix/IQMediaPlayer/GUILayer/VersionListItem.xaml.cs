using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Lantalix.ITF;
using Lantalix.Media;

namespace Lantalix.IQMediaPlayer.GUILayer
{
    /// <summary>
    /// One entry of the VersionsPanel: a recorded version, or, while Recording is null, the
    /// new-version item that waits for a recording.
    /// </summary>
    public partial class VersionListItem : UserControl
    {
        /// <summary>
        /// Raised with the item's index in the panel rather than the sender.
        /// </summary>
        public delegate void VersionItemHandler(int index);
        public event VersionItemHandler Clicked;
        public event VersionItemHandler ChosenChanged;
        public event VersionItemHandler MenuButtonClicked;

        private int _index;
        private bool _recording;

        public VersionListItem(VersionsPanel panel, int index)
        {
            InitializeComponent();
            menuButton.ToolTip = Properties.Resources.More + "...";
            _index = index;
            // The panel pushes Collapsed only to the items it already holds, so a new item takes
            // the panel's state here.
            Collapsed = panel.Collapsed;
            UpdateView();
        }

        public int Index
        {
            get { return _index; }
            set
            {
                _index = value;
                UpdateView();
            }
        }

        public static readonly DependencyProperty RecordingProperty =
            DependencyProperty.Register("Recording", typeof(Recording), typeof(VersionListItem), new PropertyMetadata(recordingChanged));
        public Recording Recording
        {
            get { return (Recording)GetValue(RecordingProperty); }
            set { SetValue(RecordingProperty, value); }
        }
        private static void recordingChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            (o as VersionListItem)?.UpdateView();
        }

        public bool IsNewVersion
        {
            get { return Recording == null; }
        }

        public static readonly DependencyProperty IsSelectedProperty =
            DependencyProperty.Register("IsSelected", typeof(bool), typeof(VersionListItem), new PropertyMetadata(isSelectedChanged));
        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }
        private static void isSelectedChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            if (o is VersionListItem item)
            {
                bool selected = (bool)e.NewValue;
                item.positionBorder.Background = (Brush)item.FindResource(selected ? "pressedPositionBrush" : "positionBrush");
                item.contentBorder.Background = selected ? (Brush)item.FindResource("pressedBackgroundBrush") : Brushes.White;
                item.titleText.FontWeight = selected ? FontWeights.Bold : FontWeights.Normal;
            }
        }

        /// <summary>
        /// Only an editable item offers its menu (optimize volume, export, delete).
        /// </summary>
        public static readonly DependencyProperty IsEditableProperty =
            DependencyProperty.Register("IsEditable", typeof(bool), typeof(VersionListItem), new PropertyMetadata(isEditableChanged));
        public bool IsEditable
        {
            get { return (bool)GetValue(IsEditableProperty); }
            set { SetValue(IsEditableProperty, value); }
        }
        private static void isEditableChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            (o as VersionListItem)?.UpdateView();
        }

        /// <summary>
        /// A collapsed item shows only its number, to fit the narrow panel.
        /// </summary>
        public static readonly DependencyProperty CollapsedProperty =
            DependencyProperty.Register("Collapsed", typeof(bool), typeof(VersionListItem), new PropertyMetadata(collapsedChanged));
        public bool Collapsed
        {
            get { return (bool)GetValue(CollapsedProperty); }
            set { SetValue(CollapsedProperty, value); }
        }
        private static void collapsedChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            if (o is VersionListItem item)
                item.contentBorder.Visibility = (bool)e.NewValue ? Visibility.Collapsed : Visibility.Visible;
        }

        public void SetRecordingState(ExerciseStatus status)
        {
            _recording = status == ExerciseStatus.started_recording;
            UpdateView();
        }

        private void UpdateView()
        {
            Recording recording = Recording;
            positionText.Text = (_index + 1).ToString();
            // Only the new-version item shows the recording state; it ends when the item gets its
            // recording.
            recordingMark.Visibility = _recording && recording == null ? Visibility.Visible : Visibility.Collapsed;
            menuButton.Visibility = IsEditable ? Visibility.Visible : Visibility.Collapsed;
            if (recording == null)
            {
                titleText.Text = _recording ? Properties.Resources.InProgress : Properties.Resources.ReadyToRecord;
                durationText.Text = "";
            }
            else
            {
                titleText.Text = recording.StudentName;
                durationText.Text = recording.VersionMetaData != null ? Util.FormatDuration(recording.VersionMetaData.GetTotalDuration()) : "";
            }
            // Only a version with metadata can be chosen.
            chkChosen.Visibility = recording?.VersionMetaData != null ? Visibility.Visible : Visibility.Hidden;
        }

        private void grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Clicked?.Invoke(_index);
            e.Handled = true;
        }

        private void chkChosen_Click(object sender, RoutedEventArgs e)
        {
            ChosenChanged?.Invoke(_index);
        }

        private void btnMenu_Click(object sender, RoutedEventArgs e)
        {
            MenuButtonClicked?.Invoke(_index);
        }
    }
}
