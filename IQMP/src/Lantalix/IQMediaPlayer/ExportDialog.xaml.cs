/*
 * Runs a WPF export popup that writes a project's source media, a chosen recording, or every
 * recording to a file or folder. The constructor builds the single OK button, fills the texts,
 * then sets visibility and the default location from the recording and the export-all flag. Radio
 * clicks and the export click pass through ApplyExtension, so a single-file target ends in .wav,
 * or .iqa when video is chosen. Export reads the controls on the UI thread and runs an Exporter
 * call on a worker thread. Progress and the final status go back through the Dispatcher, and the
 * shared _busy flag blocks a second export or closing in between.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Lantalix.Media;
using Lantalix.Util;
using Lantalix.Util.Logging;
using Dalvator.Widgets.WPF;
using MsgBox = System.Windows.Forms.MessageBox;
using RadioButton = System.Windows.Controls.RadioButton;

namespace Lantalix.IQMediaPlayer
{
    /// <summary>
    /// Interaction logic for ExportDialog.xaml
    /// </summary>
    public partial class ExportDialog : Popup
    {
        private readonly MediaProject _project;
        private Dalvator.Widgets.WPF.PopupButton _ok;
        private readonly Recording _recording;
        private readonly VideoOverlayPosition _overlayPosition;
        private readonly bool _showSourceOnMainWindow;
        /// <summary>
        /// True when no recording file is present and not exporting all; then the export uses only
        /// the first recording's file as source.
        /// </summary>
        private bool _showRec;
        /// <summary>
        /// Set by SetBusy; checked by the close handler and the export click.
        /// </summary>
        private bool _busy;
        private bool _showAll;
        /// <summary>
        /// Read only in exporter_StatusChanged, where the error level hides the third progress
        /// field.
        /// </summary>
        private Severity _logLevel;
        public Severity LogLevel
        {
            get { return _logLevel; }
            set { _logLevel = value; }
        }

        /// <summary>
        /// With exportAllRecordings true, the location is a folder and the recording parameter is
        /// not read.
        /// </summary>
        public ExportDialog(MediaProject project, Recording recording, VideoOverlayPosition videoOverlayPosition, bool showSourceOnMainWindow, bool exportAllRecordings=false)
        {
            _project = project;
            _recording = recording;
            _overlayPosition = videoOverlayPosition;
            _showSourceOnMainWindow = showSourceOnMainWindow;
            _showAll = exportAllRecordings;

            InitializeComponent();

            // The button is created in code and passed to SetButtons; SetTexts sets its text, so
            // it must exist before SetTexts runs.
            _ok = new PopupButton();
            _ok.Click += BtnExport_Click;
            SetButtons(new List<PopupButton>() {_ok});

            SetTexts();
            InitializeControls();
        }

        private void ExportDialog_OnClosing(object sender, CancelEventArgs e)
        {
            // Closing during an export is refused until the worker's dispatched SetBusy(false)
            // runs.
            if (_busy)
            {
                e.Cancel = true;
            }
        }
        private void SetTexts()
        {
            this.Title = Properties.Resources.Export;

            lblSource.Text = Properties.Resources.ExportDlgSourceLabel;
            lblRecording.Text = Properties.Resources.ExportDlgRecordingLabel;
            lblNoRec.Text = Properties.Resources.NoRecordingSelected;
            lblLocation.Text = Properties.Resources.ExportDlgLocationLabel;

            rbAudioOnly.Content = Properties.Resources.ExportDlgAudioOnly;
            rbAudioAndVideo.Content = Properties.Resources.ExportDlgAudioAndVideo;
            rbNone.Content = Properties.Resources.ExportDlgNone;

            rbAudioOnlyREC.Content = Properties.Resources.ExportDlgAudioOnly;
            rbAudioAndVideoREC.Content = Properties.Resources.ExportDlgAudioAndVideo;

            lblBrowse.Text = Properties.Resources.Browse;
            _ok.Content = Properties.Resources.ExportDlgBtn;
            _ok.ButtonType = PopupButton.PopupButtonType.Ok;
        }
        private void InitializeControls()
        {
            // A null recording also counts as having no file, through the null-conditional.
            _showRec = string.IsNullOrEmpty(_recording?.RecordingFile) && !_showAll;

            lblHeaderProject.Visibility = _showAll ? Visibility.Visible : Visibility.Collapsed;

            gridSource.Visibility = _showAll || _showRec ? Visibility.Collapsed : Visibility.Visible;
            lblNoRec.Visibility = _showRec ? Visibility.Visible : Visibility.Collapsed;
            rbAudioOnlyREC.Visibility = _showRec ? Visibility.Collapsed : Visibility.Visible;
            // Hidden keeps the radio's layout space, unlike the Collapsed state used for the
            // others.
            rbAudioAndVideoREC.Visibility = _showRec ? Visibility.Hidden : Visibility.Visible;
            rbNone.Visibility = _showRec ? Visibility.Collapsed : Visibility.Visible;

            // Source video is offered only for a video source; recording video only for student
            // video.
            rbAudioAndVideo.IsEnabled = _project.Metadata.MediaType == RecordingMetadata.RecordingMediaType.SourceVideoStudentAudio ||
                                        _project.Metadata.MediaType == RecordingMetadata.RecordingMediaType.SourceVideoStudentVideo;
            rbAudioAndVideoREC.IsEnabled = _project.Metadata.MediaType == RecordingMetadata.RecordingMediaType.SourceAudioStudentVideo ||
                                           _project.Metadata.MediaType == RecordingMetadata.RecordingMediaType.SourceVideoStudentVideo;

            lblStatus.Text = "";
            // For a project file at C:\P\proj.iqp this gives C:\P.
            txtLocation.Text = Path.GetDirectoryName(_project.ProjectFilePath);

            if (!_showAll)
            {
                // Single-file mode appends a file name to the project folder; ApplyExtension below
                // sets the final extension.
                txtLocation.Text += Properties.Resources.PathSplitToken + _project.Name + ".wav";
            }
            ApplyExtension();

            // Only this mode has a recording with a file, so only here are its name, duration and
            // chosen mark read.
            if (!_showRec && !_showAll)
            {
                // Without a student name the text is built from the recording's position,
                // otherwise from the Export and student prefixes and the name.
                txtStudent.Text = string.IsNullOrEmpty(_recording.StudentName) ? string.Format(Properties.Resources.ExportDlgRecNr, Properties.Resources.ExportRecording, _recording.Position) : Properties.Resources.Export + Properties.Resources.ExportDlgStudent + _recording.StudentName;
                txtDuration.Text = Util.FormatDuration(_recording.VersionMetaData.GetTotalDuration());

                chkChosen.Visibility = _recording.Chosen ? Visibility.Visible : Visibility.Hidden;
            }
        }
        private void btnBrowse_Click(object sender, MouseButtonEventArgs e)
        {
            if (_showAll)
            {
                using (var fbd = new FolderBrowserDialog())
                {
                    fbd.Description = Properties.Resources.ExportDlgSelectLocation;
                    fbd.SelectedPath = Path.GetDirectoryName(_project.ProjectFilePath);
                    fbd.ShowNewFolderButton = true;

                    if (fbd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        txtLocation.Text = fbd.SelectedPath;
                    }
                }
            }
            else
            {
                using (var fbd = new SaveFileDialog())
                {
                    var hasVideo = rbAudioAndVideo.IsChecked.Value || rbAudioAndVideoREC.IsChecked.Value;
                    fbd.Filter = hasVideo ? "WAV and MP3 (*.wav, *.mp3)|*.wav;*.mp3|WAV (*.wav)|*.wav|MP3 (*.mp3)|*.mp3" : "WAV (*.wav)|*.wav";
                    // The suggested extension is the one ApplyExtension applies: .iqa with video, .wav
                    // without.
                    fbd.FileName = _project.Name + (hasVideo ? ".iqa" : ".wav");
                    fbd.InitialDirectory = Path.GetDirectoryName(_project.ProjectFilePath);

                    if (fbd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        // The picked name is kept as typed until a radio click or the export click
                        // reapplies the extension rule.
                        txtLocation.Text = fbd.FileName;
                    }
                }
            }
        }

        private void radiobutton_Click(object sender, RoutedEventArgs e)
        {
            ApplyExtension();
        }
        private void ApplyExtension()
        {
            if (!_showAll)
            {
                // Either video radio gives .iqa, otherwise .wav; for example C:\P\proj.wav becomes
                // C:\P\proj.iqa. Folder paths in export-all mode are left alone.
                txtLocation.Text = Path.ChangeExtension(txtLocation.Text, !rbAudioAndVideo.IsChecked.Value && !rbAudioAndVideoREC.IsChecked.Value ? ".wav" : ".iqa");
            }
        }
        private void BtnExport_Click(object sender, RoutedEventArgs e)
        {
            // Guards against a second click before the worker clears the busy state.
            if (_busy)
                return;

            // Reapplies the extension rule in case the location was typed or browsed with another
            // extension, before the path is read and checked for overwriting.
            ApplyExtension();
            var targetDir = txtLocation.Text;
            // All control values are read here on the UI thread, because the worker thread below
            // may not touch WPF controls.
            var showvideoSourceOnMain = rbAudioAndVideo.IsChecked.Value;
            var showvideoRecOnMain = rbAudioAndVideoREC.IsChecked.Value;
            // The "none" radio picks the non-merging export paths below.
            var overlaySource = rbNone.IsChecked.Value;

            if (!_showAll)
            {

                // The overwrite check applies only to a single file; export-all writes into a
                // folder without asking.
                if (File.Exists(targetDir))
                {
                    if (ZalrorenMessageBox.Show(Owner, string.Format(Properties.Resources.OverwriteMsg, Path.GetFileName(targetDir)), Properties.Resources.Attention, ZalrorenMessageBoxButton.YesNo,
                            ZalrorenMessageBoxImage.Question, 320d) == ZalrorenMessageBoxResult.No)
                    {
                        return;
                    }
                }
            }

            // Set before the worker starts so the dialog is disabled for the whole export.
            SetBusy(true);

            var exporter = new Exporter();
            // Progress arrives on the exporter's thread and is marshalled to the UI in
            // exporter_StatusChanged.
            exporter.StatusChanged += exporter_StatusChanged;
            exporter.VideoOverlayPosition = _overlayPosition;
            exporter.ShowSourceOnMainWindow = _showSourceOnMainWindow;

            // The task is waited on from this extra thread, so the blocking Wait never stalls the
            // UI thread.
            var thread = new System.Threading.Thread(() =>
            {
                Task<bool> exportJob = null;

                // The first matching branch wins: no recording exports the source alone,
                // export-all exports or merges all recordings, and otherwise the chosen recording
                // is exported alone or merged with the first recording's file.
                if (_showRec)
                    exportJob = System.Threading.Tasks.Task<bool>.Factory.StartNew(() => exporter.ExportSource(_project.Recordings[0].RecordingFile, targetDir, showvideoSourceOnMain));
                else if (_showAll && overlaySource)
                    exportJob = System.Threading.Tasks.Task<bool>.Factory.StartNew(() => exporter.ExportAllRecordings(_project, targetDir, showvideoRecOnMain));
                else if (_showAll)
                    exportJob = System.Threading.Tasks.Task<bool>.Factory.StartNew(() => exporter.MergeAllRecordings(_project, targetDir, showvideoSourceOnMain, showvideoRecOnMain));
                else if (overlaySource)
                    exportJob = System.Threading.Tasks.Task<bool>.Factory.StartNew(() => exporter.ExportFile(_recording.RecordingFile, targetDir, _recording.VersionMetaData, _project.Metadata, showvideoRecOnMain));
                else
                    exportJob = System.Threading.Tasks.Task<bool>.Factory.StartNew(() => exporter.MergeFiles(_project.Recordings[0].RecordingFile, _recording.RecordingFile, targetDir, _recording.VersionMetaData, _project.Metadata, showvideoSourceOnMain, showvideoRecOnMain));

                string line = "";
                try
                {
                    exportJob.Wait();
                }
                catch (AggregateException ex)
                {
                    // A thrown export counts as failed, so the busy state below is still cleared.
                    LoggerService.Logger.Log(Category.GUI, ex, "Export failed", true);
                }
                // Success needs both normal completion and a true result; a faulted task fails
                // here after being logged above.
                if (exportJob.Status == TaskStatus.RanToCompletion && exportJob.Result)
                {
                    line = $"{Properties.Resources.ExportDlgSuccess}\n{targetDir}";
                    LoggerService.Logger.Log(Category.GUI, line, Severity.verbose, true);

                    // Runs from the worker thread, as it uses only the file system and a process
                    // start.
                    ShowInExplorer(targetDir);
                }
                else
                {
                    line = $"{Properties.Resources.ExportDlgFailed}";
                    LoggerService.Logger.Log(Category.GUI, line, Severity.error, true);
                }

                // ReSharper disable once PossibleNullReferenceException
                this.Dispatcher.BeginInvoke((Action)(() =>
                {
                    lblStatus.Text = line;
                    SetBusy(false);
                }), null);
            });
            thread.Start();
        }

        private void exporter_StatusChanged(object sender, string progress)
        {
            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                // For example "2|5|x" formats the progress text with 2 and 5; messages with any
                // other field count are ignored.
                var info = progress.Split(new char[] { '|' });
                if (info.Length == 3)
                {
                    var line = $"{string.Format(Properties.Resources.ExportDlgProgress, info[0], info[1])}";

                    // The third field is shown unless LogLevel is error.
                    if (LogLevel != Severity.error)
                        line = $"{line} ({info[2]})";

                    lblStatus.Text = line;
                }
            }));
        }

        private void SetBusy(bool busy)
        {
            _busy = busy;
            // Disabling the whole popup also disables its controls and the OK button.
            IsEnabled = !busy;

            // OverrideCursor applies the wait cursor application-wide; null restores normal
            // cursors.
            Mouse.OverrideCursor = busy ? System.Windows.Input.Cursors.Wait : null;
            txtStudent.Foreground = busy ? new SolidColorBrush(Color.FromRgb(169, 171, 171)) : Brushes.Black;
        }
        private void lblStatus_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (lblStatus.Text.Length > 0)
            {
                // Only a success status holds a path, written as the success text, a newline, then
                // the target.
                if (lblStatus.Text.IndexOf(Properties.Resources.ExportDlgSuccess) >= 0)
                {
                    // Stripping the success text and newline leaves the path written by the
                    // export, e.g. C:\P\proj.iqa.
                    ShowInExplorer(lblStatus.Text.Replace(Properties.Resources.ExportDlgSuccess, "").Replace("\n", "").Trim());
                }
            }
        }
        private void ShowInExplorer(string filePath)
        {
            // A folder target from export-all fails File.Exists, so nothing is opened for it.
            if (System.IO.File.Exists(filePath))
            {
                // The /select switch opens the containing folder with the file highlighted; the
                // quotes keep paths with spaces whole.
                System.Diagnostics.Process.Start("explorer", string.Format("/e,/select, \"{0}\"", filePath));
            }
        }
    }

}
