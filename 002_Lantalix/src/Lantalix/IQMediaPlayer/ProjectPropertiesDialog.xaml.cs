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
            propStoreLength.Text = Properties.Resources.ProjectName;
            valuesAvailable.Text = Properties.Resources.SourceFile;
            containerID.Text = Properties.Resources.WillBeUsed;
            lastLine.Content = IQMP.FormLoader.ReplacePath(19595) + Properties.Resources.ForSim;
            handlerToken.Content = IQMP.FormLoader.ReplacePath(19595) + Properties.Resources.ForConsec;
            handlerHeader.Content = Properties.Resources.UseWebcam;
            parentLine.Content = Properties.Resources.PauseOnSegments;
        }

        private void LockControls(bool enabled)
        {
            isLocked = enabled;
            fontPosition.IsEnabled = !isLocked;
            colorID.IsEnabled = !isLocked;

            lastLine.IsEnabled = !isLocked;
            handlerToken.IsEnabled = !isLocked;
            handlerHeader.IsEnabled = !isLocked;

            // Only darkens the name box; unlocking again does not restore its foreground.
            if (isLocked == true)
            {
                fontPosition.Foreground = System.Windows.Media.Brushes.DarkGray;
            }
        }

        private void ApplySettings(MediaProject settings)
        {
            fontPosition.Text = settings.Name;
            colorID.Text = settings.Metadata.FileName;
            // Any type other than Consecutive selects the simultaneous radio button, so exactly
            // one of the pair is checked.
            lastLine.IsChecked = (settings.Metadata.TypeOfInterpreting != RecordingMetadata.InterpretingType.Consecutive);
            handlerToken.IsChecked = (settings.Metadata.TypeOfInterpreting == RecordingMetadata.InterpretingType.Consecutive);

            // The DvCam and WAV types are only logged; isWeb stays false and the webcam box keeps
            // its unset state, so MediaType later reports WebImage or WebCam for them.
            switch (settings.Metadata.MediaType)
            {
                case RecordingMetadata.RecordingMediaType.DvCamMvx:
                case RecordingMetadata.RecordingMediaType.WavPcm:
                case RecordingMetadata.RecordingMediaType.DvCamRaw:
                    LoggerService.Logger.Log(Category.Error, IQMP.FormLoader.ReplacePath(19604) + settings.Metadata.MediaType.ToString());
                    break;
                case RecordingMetadata.RecordingMediaType.WebImage:
                    isWeb = false;
                    handlerHeader.IsChecked = false;
                    break;
                case RecordingMetadata.RecordingMediaType.Mp4WebImage:
                    isWeb = true;
                    handlerHeader.IsChecked = false;
                    break;
                case RecordingMetadata.RecordingMediaType.WebCam:
                    isWeb = false;
                    handlerHeader.IsChecked = true;
                    break;
                case RecordingMetadata.RecordingMediaType.Mp4WebCam:
                    isWeb = true;
                    handlerHeader.IsChecked = true;
                    break;
            }

            parentLine.IsChecked = settings.Metadata.PauseOnSegments;
            // Pausing on segments applies only to consecutive interpreting, so the checkbox is
            // enabled only when that radio button is checked.
            EnablePauseControl(handlerToken.IsChecked == true);
        }

        public RecordingMetadata.InterpretingType TypeOfInterpreting
        {
            get
            {
                // Reads .Value directly; the radio button is set to true or false in
                // ApplySettings, so it is never null here.
                if (handlerToken.IsChecked.Value == false)
                    return RecordingMetadata.InterpretingType.Simultaneous;
                return RecordingMetadata.InterpretingType.Consecutive;
            }
        }
        /// <summary>
        /// Gets the type of web- or webcam used (type of recordings).
        /// </summary>
        /// <value>
        /// The type of media. Can be WebImage, WebCam, Mp4WebImage or Mp4WebCam
        /// </value>
        public RecordingMetadata.RecordingMediaType MediaType
        {
            get
            {
                RecordingMetadata.RecordingMediaType recordingMediaType;
                // isWeb comes from the project and cannot be changed in the dialog; only the
                // webcam checkbox toggles between the image and camera variants, e.g. Mp4WebImage
                // plus a ticked box gives Mp4WebCam.
                if (isWeb == false)
                {
                    if (handlerHeader.IsChecked.Value == false)
                    {
                        recordingMediaType = RecordingMetadata.RecordingMediaType.WebImage;
                    }
                    else
                    {
                        recordingMediaType = RecordingMetadata.RecordingMediaType.WebCam;
                    }
                }
                else
                {
                    if (handlerHeader.IsChecked.Value == false)
                    {
                        recordingMediaType = RecordingMetadata.RecordingMediaType.Mp4WebImage;
                    }
                    else
                    {
                        recordingMediaType = RecordingMetadata.RecordingMediaType.Mp4WebCam;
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
                return fontPosition.Text;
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
                return parentLine.IsChecked.Value;
            }
        }

        private void EnablePauseControl(bool enabled)
        {
            // A locked dialog always keeps the checkbox disabled, whatever the interpreting type.
            parentLine.IsEnabled = (enabled == true && isLocked == false) ? true : false;
        }

        private void rbSimConsec_Click(object sender, RoutedEventArgs e)
        {
            // Both radio buttons share this handler; the sender's name tells which was clicked,
            // and only the consecutive one enables pausing.
            EnablePauseControl((sender as System.Windows.Controls.RadioButton).Name.Equals("handlerToken"));
        }
    }
}
