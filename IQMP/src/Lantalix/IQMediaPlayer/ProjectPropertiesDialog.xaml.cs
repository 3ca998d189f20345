using Lantalix.Media;
using Lantalix.Util.Logging;
using System.Windows;

namespace Lantalix.IQMediaPlayer
{
    /// <summary>
    /// Interaction logic for ProjectPropertiesDialog.xaml
    /// </summary>
    public partial class ProjectPropertiesDialog : Dalvator.Widgets.WPF.Popup
    {
        bool isWeb = false;
        bool isLocked = false;

        /// <summary>
        /// Opens the dialog for a project and, when readOnly is true, disables editing and hides
        /// Cancel; callers read the chosen values from the public properties afterwards.
        /// </summary>
        public ProjectPropertiesDialog(MediaProject project, bool readOnly = false)
        {
            InitializeComponent();
            SetTexts();

            // Must run before ApplySettings, which calls EnablePauseControl and reads isLocked to
            // decide whether the pause checkbox may be enabled.
            LockControls(readOnly);

            ApplySettings(project);
            HideCancelButton(readOnly);
        }

        private void SetTexts()
        {
            SetOkString(Properties.Resources.OK);
            SetCancelString(Properties.Resources.Cancel);
            Title = Properties.Resources.ProjectSettings;
            lblName.Text = Properties.Resources.ProjectName;
            lblSource.Text = Properties.Resources.SourceFile;
            lblType.Text = Properties.Resources.WillBeUsed;
            rbSimultaneous.Content = IQMP.FormLoader.ReplacePath(19595) + Properties.Resources.ForSim;
            rbConsecutive.Content = IQMP.FormLoader.ReplacePath(19595) + Properties.Resources.ForConsec;
            chkUseWebcam.Content = Properties.Resources.UseWebcam;
            chkPauseOnSegments.Content = Properties.Resources.PauseOnSegments;
        }

        private void LockControls(bool enabled)
        {
            isLocked = enabled;
            txtProjectName.IsEnabled = !isLocked;
            txtSource.IsEnabled = !isLocked;

            rbSimultaneous.IsEnabled = !isLocked;
            rbConsecutive.IsEnabled = !isLocked;
            chkUseWebcam.IsEnabled = !isLocked;

            // Only darkens the name box; unlocking again does not restore its foreground.
            if (isLocked == true)
            {
                txtProjectName.Foreground = System.Windows.Media.Brushes.DarkGray;
            }
        }

        private void ApplySettings(MediaProject settings)
        {
            txtProjectName.Text = settings.Name;
            txtSource.Text = settings.Metadata.FileName;
            // Any type other than Consecutive selects the simultaneous radio button, so exactly
            // one of the pair is checked.
            rbSimultaneous.IsChecked = (settings.Metadata.TypeOfInterpreting != RecordingMetadata.InterpretingType.Consecutive);
            rbConsecutive.IsChecked = (settings.Metadata.TypeOfInterpreting == RecordingMetadata.InterpretingType.Consecutive);

            // The single and unknown types are only logged; isWeb stays false and the webcam box
            // keeps its unset state, so MediaType later reports an audio source for them.
            switch (settings.Metadata.MediaType)
            {
                case RecordingMetadata.RecordingMediaType.none:
                case RecordingMetadata.RecordingMediaType.SingleAudio:
                case RecordingMetadata.RecordingMediaType.SingleVideo:
                    LoggerService.Logger.Log(Category.GUI, IQMP.FormLoader.ReplacePath(19604) + settings.Metadata.MediaType.ToString(), Severity.error);
                    break;
                case RecordingMetadata.RecordingMediaType.SourceAudioStudentAudio:
                    isWeb = false;
                    chkUseWebcam.IsChecked = false;
                    break;
                case RecordingMetadata.RecordingMediaType.SourceVideoStudentAudio:
                    isWeb = true;
                    chkUseWebcam.IsChecked = false;
                    break;
                case RecordingMetadata.RecordingMediaType.SourceAudioStudentVideo:
                    isWeb = false;
                    chkUseWebcam.IsChecked = true;
                    break;
                case RecordingMetadata.RecordingMediaType.SourceVideoStudentVideo:
                    isWeb = true;
                    chkUseWebcam.IsChecked = true;
                    break;
            }

            chkPauseOnSegments.IsChecked = settings.Metadata.PauseOnSegments;
            // Pausing on segments applies only to consecutive interpreting, so the checkbox is
            // enabled only when that radio button is checked.
            EnablePauseControl(rbConsecutive.IsChecked == true);
        }

        public RecordingMetadata.InterpretingType TypeOfInterpreting
        {
            get
            {
                // Reads .Value directly; the radio button is set to true or false in
                // ApplySettings, so it is never null here.
                if (rbConsecutive.IsChecked.Value == false)
                    return RecordingMetadata.InterpretingType.Simultaneous;
                return RecordingMetadata.InterpretingType.Consecutive;
            }
        }
        /// <summary>
        /// Gets the type of web- or webcam used (type of recordings).
        /// </summary>
        /// <value>
        /// The type of media: SourceAudioStudentAudio, SourceAudioStudentVideo,
        /// SourceVideoStudentAudio or SourceVideoStudentVideo
        /// </value>
        public RecordingMetadata.RecordingMediaType MediaType
        {
            get
            {
                RecordingMetadata.RecordingMediaType recordingMediaType;
                // isWeb (a video source) comes from the project and cannot be changed in the
                // dialog; only the webcam checkbox toggles the student's media, e.g.
                // SourceVideoStudentAudio plus a ticked box gives SourceVideoStudentVideo.
                if (isWeb == false)
                {
                    if (chkUseWebcam.IsChecked.Value == false)
                    {
                        recordingMediaType = RecordingMetadata.RecordingMediaType.SourceAudioStudentAudio;
                    }
                    else
                    {
                        recordingMediaType = RecordingMetadata.RecordingMediaType.SourceAudioStudentVideo;
                    }
                }
                else
                {
                    if (chkUseWebcam.IsChecked.Value == false)
                    {
                        recordingMediaType = RecordingMetadata.RecordingMediaType.SourceVideoStudentAudio;
                    }
                    else
                    {
                        recordingMediaType = RecordingMetadata.RecordingMediaType.SourceVideoStudentVideo;
                    }
                }
                return recordingMediaType;
            }
        }
        /// <summary>
        /// Gets the name of the project.
        /// </summary>
        /// <value>
        /// The project name as entered in the dialog.
        /// </value>
        public string ProjectName
        {
            get
            {
                return txtProjectName.Text;
            }
        }
        /// <summary>
        /// Gets a value indicating whether playback pauses on segments.
        /// </summary>
        /// <value>
        /// <c>true</c> if playback pauses on segments; otherwise, <c>false</c>.
        /// </value>
        public bool PauseOnSegments
        {
            get
            {
                // The checked value is returned even when the checkbox is disabled, so a
                // simultaneous project keeps its earlier setting.
                return chkPauseOnSegments.IsChecked.Value;
            }
        }

        private void EnablePauseControl(bool enabled)
        {
            // A locked dialog always keeps the checkbox disabled, whatever the interpreting type.
            chkPauseOnSegments.IsEnabled = (enabled == true && isLocked == false) ? true : false;
        }

        private void rbSimConsec_Click(object sender, RoutedEventArgs e)
        {
            // Both radio buttons share this handler; the sender's name tells which was clicked,
            // and only the consecutive one enables pausing.
            EnablePauseControl((sender as System.Windows.Controls.RadioButton).Name.Equals("rbConsecutive"));
        }
    }
}
