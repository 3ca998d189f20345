/*
 * Drives the application's main window: it switches between registration, start, new-project,
 * join-class and the Prepare, Perform and Review working screens by toggling panel visibility.
 * User actions go to a Controller that holds the current project and to an embedded media player
 * that plays and records. Slow work such as loading, creating, saving and importing projects runs
 * on BackgroundWorker threads behind a shared wait panel, and the results are applied back on the
 * UI thread. License checks, registration pages and the remote communicator report through events
 * that are marshalled onto the dispatcher. A few shared flags (modified, closing, webcam request,
 * pending playback) keep ordered sequences in step, such as closing only after an active recording
 * has stopped.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;
using System.ComponentModel;
using System.IO;
using IQMP;
using Infralution.Licensing.WPF;
using Lantalix.Common;
using Lantalix.FFMpeg;
using Lantalix.IQMediaPlayer.Config;
using Lantalix.IQMediaPlayer.Communication;
using Lantalix.IQMediaPlayer.GUILayer;
using Lantalix.IQMediaPlayer.Licensing;
using Lantalix.Media;
using Lantalix.Util;
using Lantalix.Util.Logging;
using System.Windows.Media;
using LicenseManager = Lantalix.IQMediaPlayer.Licensing.LicenseManager;

namespace Lantalix.IQMediaPlayer
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        const string CMD_LINE_ARG_START = "interpreterQ Media Player";
        /// <summary>
        /// Standard Win32 message sent when the system asks for a window's maximized size,
        /// maximized position and tracking limits; WindowProc answers it through WmGetMinMaxInfo.
        /// </summary>
        const int WM_GETMINMAXINFO = 0x0024;
        /// <summary>
        /// Message value that WindowProc treats as a request to close this window; it sets
        /// _isClosing first, so ConfirmCloseProject closes without a save prompt and Window_Loaded
        /// and Window_SourceInitialized skip their work.
        /// </summary>
        const int WM_SHOWINSTANCE = 1129;
        /// <summary>
        /// WM_NCLBUTTONDOWN sent with HT_CAPTION makes Windows treat a press as a press on the
        /// title bar, which starts a window move; dalvatorHeader_MouseDown uses this pair so the
        /// custom header can drag the window.
        /// </summary>
        public const int WM_NCLBUTTONDOWN = 0xA1;
        public const int HT_CAPTION = 0x2;
        /// <summary>
        /// Win32 imports used only by the header drag: ReleaseCapture drops the mouse capture WPF
        /// holds during the press, so the synthesized non-client button-down can begin the system
        /// move loop.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        extern static IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);
        [DllImport("user32.dll")]
        static extern bool ReleaseCapture();

        /// <summary>
        /// Managed copy of the Win32 MINMAXINFO block; field order and the int-pair POINT layout
        /// must match the native struct exactly, because WmGetMinMaxInfo copies it to and from the
        /// message's lParam with Marshal.
        /// </summary>
        public struct MINMAXINFO
        {
            public POINT ptReserved;   //Microsoft Reserved
            public POINT ptMaxSize;     //Maximized windows Width & Height
            public POINT ptMaxPosition; //Maximized windows Position
            public POINT ptMinTrackSize;//Minimum window tracking size
            public POINT ptMaxTrackSize;//Maximum window tracking size

        }

        /// <summary>
        /// Two 32-bit ints in x, y order, matching the native POINT so that MINMAXINFO marshals
        /// with the right size and offsets.
        /// </summary>
        public struct POINT
        {
            /// <summary>x coordinate of point.</summary>
            public int x;
            /// <summary>y coordinate of point.</summary>
            public int y;
            /// <summary>Construct a point of coordinates (x,y).</summary>
            public POINT(int x, int y)
            {
                this.x = x;
                this.y = y;
            }
        }

        /// <summary>
        /// Screens the window can show. SetActiveWindow turns the value into panel visibility and
        /// player capabilities, and UpdateBreadcrumb maps Prepare to step 1, Perform and
        /// PerformPlayback to step 2 and Review to step 3; InitializePlayback uses Perform for an
        /// empty new-version slot and PerformPlayback for a recorded version.
        /// </summary>
        private enum AppScreen
        {
            RegistrationPage1 = 0,
            RegistrationPage2 = 1,
            StartScreen = 2,
            NewProject = 3,
            JoinClass = 4,
            Prepare = 5,
            Perform = 6,
            PerformPlayback = 7,
            Review = 8,
        }

        /// <summary>
        /// Snapshot of the new-project form, filled on the UI thread in
        /// NewProjectPage_StartProjectClicked and handed to createProjectAsync, so the worker
        /// thread never reads WPF controls.
        /// </summary>
        private class NewProjectSettings
        {
            public string ProjectName { get; set; }
            public string Source { get; set; }
            public bool UseWebcams { get; set; }
            public bool ConsecutiveInterpreting { get; set; }
            public bool PauseOnSegments { get; set; }
        }

        /// <summary>
        /// Native handle captured in Window_SourceInitialized; Window_Closing uses it to remove the
        /// WindowProc hook and skips that step while it is still zero.
        /// </summary>
        IntPtr windowHandle = IntPtr.Zero;
        private AppScreen currentScreen;
        private Controller controller;
        /// <summary>
        /// Selected entry in the review list; -1 selects the project itself rather than a
        /// recording, and the value is passed unchanged to mediaPlayer.InitializePlayback.
        /// </summary>
        private int currentRecordingIndex = -1;
        /// <summary>
        /// Arguments stored by Show and read later by BuildQueue and by the command-line tick;
        /// ShowProject may insert an entry into this same list.
        /// </summary>
        private List<string> cmdLineArgs = null;
        /// <summary>
        /// Single-shot two-second timer whose tick forces the name dialog if the current user still
        /// has no name; it is started after the license check, a license key entry or a completed
        /// registration.
        /// </summary>
        private DispatcherTimer disposeTimer = null;
        /// <summary>
        /// Fires once, 100 ms after WindowProc first sees a message other than WM_GETMINMAXINFO or
        /// WM_SHOWINSTANCE, and then processes the stored command line.
        /// </summary>
        private DispatcherTimer commandlineTimer = null;
        /// <summary>
        /// Set the first time WindowProc starts commandlineTimer, so later messages do not start it
        /// again.
        /// </summary>
        private volatile bool commandlineTimerStarted = false;
        /// <summary>
        /// Unsaved-changes flag read by SaveProject and ConfirmCloseProject; ModifyProject sets it
        /// and restyles the save button only when its value changes.
        /// </summary>
        private bool _projectModified = false;
        /// <summary>
        /// True while the user picks a version before feedback is sent; InitializePlayback then
        /// also makes each clicked version the chosen one.
        /// </summary>
        private bool _isSelectVersion = false;
        /// <summary>
        /// Set when the app is shut down from outside (WM_SHOWINSTANCE or a communicator command);
        /// it suppresses the save prompt, the Save As fallback, BeforeSaveDialog and recent-file
        /// updates.
        /// </summary>
        private volatile bool _isClosing = false;
        /// <summary>
        /// True while logged in to the communicator and the webcam has not been granted yet; only
        /// the grant reply in communicator_ReplyReceived clears it, and while it is set
        /// MediaPlayer_WebcamIsFree requests the webcam and reports it busy.
        /// </summary>
        private volatile bool _webcamRequestNeeded = false;
        /// <summary>
        /// Set by any license-key, free-activation or license-error path; ActivationResult resets
        /// it and, in that case, does not start the name check itself.
        /// </summary>
        private volatile bool _licenseInteraction = false;
        /// <summary>
        /// Mirrors the player's video post-processing state, written in
        /// mediaPlayer_ProcessingVideoRecording.
        /// </summary>
        private volatile bool _processingVideoRecording = false;
        /// <summary>
        /// Together with _pendingPlaybackIndex, defers playing a just-recorded version until video
        /// processing ends; see InitializePlayback and mediaPlayer_ProcessingVideoRecording.
        /// </summary>
        private volatile bool _playbackPending = false;
        /// <summary>
        /// Set by the communicator's delete command so that CloseProjectAndWindow runs
        /// DeleteProject once the exercise has stopped.
        /// </summary>
        private bool _isDeleteScheduled = false;
        /// <summary>
        /// Set by the communicator's feedback command so that CloseProjectAndWindow sends feedback,
        /// or first asks for a version, once the exercise has stopped.
        /// </summary>
        private bool _showFeedback = false;
        /// <summary>
        /// Help address from HelpConfig, filled asynchronously; until it arrives mnuHelp_Click does
        /// nothing.
        /// </summary>
        private string _helpurl = null;
        /// <summary>
        /// Sidebar index whose playback waits on video processing, or -1 when none;
        /// InitializePlayback ignores requests for exactly this index.
        /// </summary>
        private int _pendingPlaybackIndex = -1;

        /// <summary>
        /// Raised with the parameter of the communicator's connected-positions command;
        /// btnSettings_Click attaches the settings dialog only while that dialog is open.
        /// </summary>
        public delegate void InfoHandler(string info);
        public event InfoHandler ConnectedPosisReceived;

        /// <summary>
        /// Wires the window to the controller, the media player and the page controls, then shows
        /// the start screen. The timers exist before InitializeComponent, and ClearRecordings runs
        /// before any project is loaded so the review list and versions sidebar start collapsed.
        /// </summary>
        public MainWindow(Controller ctrl)
        {
            currentRecordingIndex = -1;

            commandlineTimer = new DispatcherTimer();
            commandlineTimer.Interval = TimeSpan.FromMilliseconds(100);
            commandlineTimer.Tick += new EventHandler(commandlineTimer_Tick);

            disposeTimer = new DispatcherTimer();
            disposeTimer.Interval = new TimeSpan(0, 0, 2);
            disposeTimer.Tick += new EventHandler(namecheckTimer_Tick);

            InitializeComponent();
            FillInStrings();
            ClearRecordings();
            Title = String.Format("IQMedia Player {0}.{1}",
                System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.Major,
                System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.Minor);

            controller = ctrl;
            // Controller errors may arrive on other threads; controller_OnError marshals them to the UI
            // thread.
            controller.OnError += new Controller.ErrorHandler(controller_OnError);
            controller.LanguageChanged += new Controller.LanguageChangeHandler(ctrl_LanguageChanged);

            // Apply settings to main media player
            mediaPlayer.InitializePlayers(controller.MediaConfiguration.UseFFME);
            // Player setup order: playback engine first (the FFME choice from the media
            // configuration), then parent and layout from the saved settings, then event hooks,
            // and the recorders last from the same configuration.
            mediaPlayer.SetParent(this);
            mediaPlayer.InitializeLayout(Properties.Settings.Default.VideoWindowLayout, Properties.Settings.Default.ShowSourceOnMainWindow);
            mediaPlayer.RecordingStopped += new EventHandler<List<RecordingSlice>>(mediaPlayer_RecordingStopped);
            mediaPlayer.ExerciseStatusChanged += new MediaPlayer3.StatusHandler(mediaPlayer_ExerciseStatusChanged);
            mediaPlayer.VersionConfirmed += new EventHandler(mediaPlayer_VersionConfirmed);
            mediaPlayer.SaveNeeded += new EventHandler<bool>(mediaPlayer_SaveNeeded);
            mediaPlayer.ProcessingVideoRecording += new EventHandler<bool>(mediaPlayer_ProcessingVideoRecording);
            mediaPlayer.MixChannels = false;
            mediaPlayer.InitializeRecorders(controller.MediaConfiguration);
            // Callback the player calls to ask whether the webcam may be used; the answer comes
            // from the communicator handshake in MediaPlayer_WebcamIsFree.
            mediaPlayer.WebcamIsFree = new MediaPlayer3.ValidationHandler(MediaPlayer_WebcamIsFree);

            usersettings.Initialize(ctrl);
            usersettings.EditNameRequested += new EventHandler(ChangeUserNameRequested);

            // Attach events.         
            zalrorenHeader.SettingsClicked += new EventHandler(btnSettings_Click);
            // Pages and header only raise events; the handlers in this window decide which screen
            // follows each action.
            zalrorenHeader.ProfileClicked += new EventHandler(btnProfile_Click);
            zalrorenHeader.HelpClicked += new EventHandler(btnHelp_Click);
            zalrorenHeader.MouseDown += new MouseButtonEventHandler(dalvatorHeader_MouseDown);
            StartPage.BrowseProjectClicked += new EventHandler(StartPage_BrowseProjectClicked);
            StartPage.OpenProjectClicked += new EventHandler(StartPage_OpenProjectClicked);
            StartPage.NewProjectClicked += new EventHandler(StartPage_NewProjectClicked);
            StartPage.JoinClassClicked += new EventHandler(StartPage_JoinClassClicked);
            StartPage.FileDropped += new DragEventHandler(StartPage_FileDropped);
            RegistrationPage1.CodeRequested += new EventHandler<string>(RegistrationPage1_CodeRequested);
            RegistrationPage2.RegistrationCancelled += new EventHandler(RegistrationPage2_RegistrationCancelled);
            RegistrationPage2.RegistrationCompleted += new EventHandler(RegistrationPage2_RegistrationCompleted);
            NewProjectPage.Initialize(this, controller.MediaConfiguration.UseFFME);
            NewProjectPage.BackClicked += new EventHandler(NewProjectPage_BackClicked);
            NewProjectPage.StartProjectClicked += new EventHandler(NewProjectPage_StartProjectClicked);
            JoinClassPage.BackClicked += new EventHandler(JoinClassPage_BackClicked);
            VersionsSidebar.NewRecordingClicked += new EventHandler(VersionsSidebar_NewRecordingClicked);
            // A version click goes straight to InitializePlayback with the sidebar index, so the
            // same method serves clicks, breadcrumb step 2 and programmatic selection.
            VersionsSidebar.VersionClicked += new VersionsPanel.VersionItemHandler(InitializePlayback);
            VersionsSidebar.VersionChosenChanged += new VersionsPanel.VersionItemHandler(VersionsSidebar_VersionChosenChanged);
            VersionsSidebar.VersionExportClicked += new VersionsPanel.VersionItemHandler(VersionsSidebar_VersionExportClicked);
            VersionsSidebar.VersionDeleteClicked += new VersionsPanel.VersionItemHandler(VersionsSidebar_VersionDeleteClicked);
            VersionsSidebar.VersionNormalizeClicked += new VersionsPanel.VersionItemHandler(VersionsSidebar_VersionNormalizeClicked);

            // Every launch starts on the start screen; a project named on the command line is
            // opened later by the command-line timer.
            SetActiveWindow(AppScreen.StartScreen);
        }

        /// <summary>
        /// Recordings[0] is not a version (ProjectToReview keeps it and removes the rest), so
        /// versions exist only when the list holds more than one entry; no project counts as zero
        /// entries.
        /// </summary>
        private bool recordingsExist
        {
            get { return (controller.CurrentProject?.Recordings.Count ?? 0) > 1; }
        }

        /// <summary>
        /// True when the current user's name equals the project's ModifiedBy; with no project the
        /// left side is null, so it is false unless the user name is also null.
        /// </summary>
        private bool iAmCreator
        {
            get { return controller.CurrentProject?.Metadata?.ModifiedBy == controller.CurrentUser.Name; }
        }

        /// <summary>
        /// Counts the project as the user's own recordings either when its ModifiedBy equals the
        /// FormLoader.ReplacePath(20142) value, or when the chosen or last version was last
        /// modified by the current user; SetCurrentProject uses it to decide between resuming
        /// recording and converting to review.
        /// </summary>
        private bool iMadeRecordings
        {
            get
            {
                if (controller.CurrentProject?.Metadata.ModifiedBy == FormLoader.ReplacePath(20142))
                    return true;
                return controller.CurrentProject?.GetChosenOrLastVersion()?.VersionMetaData?.ModifiedBy == controller.CurrentUser.Name;
            }
        }

        /// <summary>
        /// Stores the arguments before showing the window, because Window_Loaded (through
        /// BuildQueue) and the later command-line tick read them.
        /// </summary>
        public void Show(List<String> cmdLineArgs)
        {
            this.cmdLineArgs = cmdLineArgs;
            base.Show();
        }

        /// <summary>
        /// Returns at once if a close was already requested. Without a writable working directory
        /// the user is told and the window closes; otherwise saved window settings, the license
        /// check and the communicator subscription follow in that order.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (_isClosing)
                return;

            if (!controller.WorkingDirValid)
            {
                Error(Lantalix.IQMediaPlayer.Properties.Resources.NoWritePermissions);
                this.Close();
            }
            else
            {
                ApplySettings();
                BuildQueue();
                SubscribeToCommunicator();
            }

            // Update currentUserName with the retrieved username.
            if (mediaPlayer != null)
                mediaPlayer.CurrentUserName = controller.CurrentUser.Name;
        }

        /// <summary>
        /// Hooks WindowProc into the native message loop once a handle exists; WPF raises
        /// SourceInitialized before Loaded, so the maximize limits are in place before
        /// ApplySettings may maximize the window.
        /// </summary>
        private void Window_SourceInitialized(object sender, EventArgs e)
        {
            if (_isClosing)
                return;

            windowHandle = new WindowInteropHelper(this).Handle;
            HwndSource src = HwndSource.FromHwnd(windowHandle);
            src.AddHook(WindowProc);
        }
        /// <summary>
        /// Re-applies every localized caption after the controller switches language; FillInStrings
        /// also refreshes the project header and reloads the help topics.
        /// </summary>
        private void ctrl_LanguageChanged()
        {
            FillInStrings();
            zalrorenHeader.InitializeResources();
            StartPage.InitializeResources();
            NewProjectPage.InitializeResources();
            VersionsSidebar.InitializeResources();
            mediaPlayer.InitializeResources();
        }

        /// <summary>
        /// Message-box button captions are static, so setting them here affects every box. Menu
        /// items are found by names from FormLoader.ReplacePath, and the same names are reused in
        /// SetActiveWindow and UpdateLicenseFeatures to reach the same items.
        /// </summary>
        private void FillInStrings()
        {
            Dalvator.Widgets.WPF.ZalrorenMessageBox.YesCaption = Lantalix.IQMediaPlayer.Properties.Resources.Yes;
            Dalvator.Widgets.WPF.ZalrorenMessageBox.NoCaption = Lantalix.IQMediaPlayer.Properties.Resources.No;
            Dalvator.Widgets.WPF.ZalrorenMessageBox.OKCaption = Lantalix.IQMediaPlayer.Properties.Resources.OK;
            Dalvator.Widgets.WPF.ZalrorenMessageBox.CancelCaption = Lantalix.IQMediaPlayer.Properties.Resources.Cancel;

            btnPrev.ToolTip = Lantalix.IQMediaPlayer.Properties.Resources.PrevRecording;
            btnNext.ToolTip = Lantalix.IQMediaPlayer.Properties.Resources.NextRecording;

            btnSaveProject.Header = Lantalix.IQMediaPlayer.Properties.Resources.Save;
            btnMoreActions.ToolTip = Lantalix.IQMediaPlayer.Properties.Resources.More + FormLoader.ReplacePath(18749);

            tblRecordings.Text = Lantalix.IQMediaPlayer.Properties.Resources.Recordings.ToUpper();

            mnuContext.GetMenuItem(FormLoader.ReplacePath(20157)).Header = Lantalix.IQMediaPlayer.Properties.Resources.ProjectSettings;
            mnuContext.GetMenuItem(FormLoader.ReplacePath(20184)).Header = Lantalix.IQMediaPlayer.Properties.Resources.SaveAs + FormLoader.ReplacePath(18749);
            mnuContext.GetMenuItem(FormLoader.ReplacePath(20203)).Header = Lantalix.IQMediaPlayer.Properties.Resources.Export;
            mnuContext.GetMenuItem(FormLoader.ReplacePath(20228)).Header = Lantalix.IQMediaPlayer.Properties.Resources.Import;
            mnuContext.GetMenuItem(FormLoader.ReplacePath(20247)).Header = Lantalix.IQMediaPlayer.Properties.Resources.CloseProject;

            mnuRecordingContext.GetMenuItem(FormLoader.ReplacePath(20278)).Header = Lantalix.IQMediaPlayer.Properties.Resources.Export;
            mnuRecordingContext.GetMenuItem(FormLoader.ReplacePath(20315)).Header = Lantalix.IQMediaPlayer.Properties.Resources.Delete;

            mnuHelpPanel.GetMenuItem(FormLoader.ReplacePath(20352)).Header = Lantalix.IQMediaPlayer.Properties.Resources.AboutThisApplication;
            mnuHelpPanel.GetMenuItem(FormLoader.ReplacePath(20369)).Header = Lantalix.IQMediaPlayer.Properties.Resources.Help;
            mnuHelpPanel.GetMenuItem(FormLoader.ReplacePath(20384)).Header = Lantalix.IQMediaPlayer.Properties.Resources.KeyboardShortcutsMenu;
            mnuHelpPanel.GetMenuItem(FormLoader.ReplacePath(20425)).Header = Lantalix.IQMediaPlayer.Properties.Resources.Upgrade;

            // Breadcrumb steps are 1-based: 1 Prepare, 2 Perform, 3 Review, matching
            // breadCrumb_Clicked and UpdateBreadcrumb.
            breadCrumb.SetCaption(1, Lantalix.IQMediaPlayer.Properties.Resources.Prepare);
            breadCrumb.SetCaption(2, Lantalix.IQMediaPlayer.Properties.Resources.Perform);
            breadCrumb.SetCaption(3, Lantalix.IQMediaPlayer.Properties.Resources.Review);

            UpdateProjectInfo();
            RetrieveHelpTopics();
        }

        /// <summary>
        /// Loads help configuration off the UI thread; each call starts a new worker, so every
        /// language change triggers a fresh load.
        /// </summary>
        private void RetrieveHelpTopics()
        {
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += this.retrieveHelpTopics;
            worker.RunWorkerCompleted += this.helpTopicsRetrieved;
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// Any exception from HelpConfig.Load is swallowed and leaves e.Result null, which
        /// helpTopicsRetrieved treats as no help available.
        /// </summary>
        private void retrieveHelpTopics(object sender, DoWorkEventArgs e)
        {
            try
            {
                e.Result = HelpConfig.Load();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Applies the loaded URL and topics on the dispatcher; a null result leaves the previous
        /// help URL and topics in place.
        /// </summary>
        private void helpTopicsRetrieved(object sender, RunWorkerCompletedEventArgs e)
        {
            Dispatcher.Invoke(new Action(() =>
            {
                HelpConfig helpConfig = e.Result as HelpConfig;
                if (helpConfig != null)
                {
                    _helpurl = helpConfig.GlobalHelpUrl;
                    StartPage.InitializeHelpTopics(helpConfig.Topics);
                }
            }));
        }

        /// <summary>
        /// Restores window state from user settings. Size is applied only if it is at least
        /// MinWidth by MinHeight, and position only if both stored coordinates exceed -1, so a
        /// stored Left of -1 keeps the default placement; neither is applied when starting
        /// maximized.
        /// </summary>
        private void ApplySettings()
        {
            // Main window size and position
            WindowState = Properties.Settings.Default.StartupMaximized ? System.Windows.WindowState.Maximized : System.Windows.WindowState.Normal;
            if (WindowState != System.Windows.WindowState.Maximized)
            {
                double top = Properties.Settings.Default.StartupPosTop;
                double left = Properties.Settings.Default.StartupPosLeft;
                double width = Properties.Settings.Default.StartupWidth;
                double height = Properties.Settings.Default.StartupHeight;
                if (width >= this.MinWidth && height >= this.MinHeight)
                {
                    this.Width = width;
                    this.Height = height;
                }
                if (left > -1 && top > -1)
                {
                    this.Left = left;
                    this.Top = top;
                }
            }
        }

        /// <summary>
        /// Shutdown order: the open project is closed first, and a cancelled save prompt cancels
        /// the whole close; then the webcam is handed back, the player disposed, the hook removed,
        /// settings saved and the free-license link disconnected.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (controller.CurrentProject != null)
            {
                if (!CloseProject(false))
                {
                    e.Cancel = true;
                    return;
                }
            }
            // While logged in, _webcamRequestNeeded is false only after the grant reply, so the
            // webcam is released only when this window actually holds it.
            if (SyvalinClientCommunicator.Instance().IsLoggedIn && !_webcamRequestNeeded)
                SyvalinClientCommunicator.Instance().ReleaseWebcam();
            mediaPlayer.Dispose();
            if (windowHandle != System.IntPtr.Zero)
            {
                HwndSource src = HwndSource.FromHwnd(windowHandle);
                src.RemoveHook(WindowProc);
            }

            SaveSettings();

            FreeLicenseManager.Instance().DisconnectMemory();
        }

        /// <summary>
        /// Handler of disposeTimer; stopping first makes it fire once per Start. An empty user name
        /// opens the name dialog in its forced mode.
        /// </summary>
        private void namecheckTimer_Tick(object sender, EventArgs e)
        {
            disposeTimer.Stop();
            if (string.IsNullOrEmpty(controller.CurrentUser.Name))
            {
                ChangeUserName(true);
            }
        }

        /// <summary>
        /// Stores size and position only when the window is at least its minimum size, matching the
        /// check in ApplySettings, then always stores maximized state and the player's layout
        /// choices before saving.
        /// </summary>
        private void SaveSettings()
        {
            if ((Width >= MinWidth) && (Height >= MinHeight))
            {
                Properties.Settings.Default.StartupPosLeft = Left;
                Properties.Settings.Default.StartupPosTop = Top;
                Properties.Settings.Default.StartupWidth = Width;
                Properties.Settings.Default.StartupHeight = Height;
            }

            Properties.Settings.Default.StartupMaximized = (WindowState == System.Windows.WindowState.Maximized);
            Properties.Settings.Default.VideoWindowLayout = mediaPlayer.CurrentVideoLayout;
            Properties.Settings.Default.ShowSourceOnMainWindow = mediaPlayer.ShowSourceOnMainWindow;

            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Event-style adapter: true shows the modal overlay, false collapses the shared overlay
        /// grid.
        /// </summary>
        private void SetModalOverlay(object sender, bool visible)
        {
            if (visible)
            {
                ShowModalOverlay();
                return;
            }
            HideModalOverlay();
        }

        /// <summary>
        /// The player reports edits through this handler; passing false also clears the flag, so
        /// the player can mark the project clean as well as dirty.
        /// </summary>
        private void mediaPlayer_SaveNeeded(object sender, bool saveNeeded)
        {
            ModifyProject(saveNeeded);
        }

        /// <summary>
        /// Maps the current screen to the UI. Each page is visible only on its own screen,
        /// containerBorder is collapsed on the five full-page screens, and the player's abilities
        /// follow the screen. Example: Review shows grdRecordingsPanel and the export and import
        /// items, collapses VersionsSidebar, hides the project-settings item, and enables marker
        /// editing, feedback and global markers but not recording.
        /// </summary>
        private void SetActiveWindow(AppScreen screen)
        {
            currentScreen = screen;
            ShowIfActive(AppScreen.RegistrationPage1, RegistrationPage1);
            ShowIfActive(AppScreen.RegistrationPage2, RegistrationPage2);
            ShowIfActive(AppScreen.StartScreen, StartPage);
            ShowIfActive(AppScreen.NewProject, NewProjectPage);
            ShowIfActive(AppScreen.JoinClass, JoinClassPage);
            CollapseIfActive(new AppScreen[] { AppScreen.RegistrationPage1, AppScreen.RegistrationPage2, AppScreen.StartScreen, AppScreen.JoinClass, AppScreen.NewProject }, containerBorder);
            ShowIfActive(AppScreen.Review, grdRecordingsPanel);
            CollapseIfActive(new AppScreen[] { AppScreen.Prepare, AppScreen.Review }, VersionsSidebar);
            ShowIfActive(AppScreen.Review, mnuContext.GetMenuItem(FormLoader.ReplacePath(20203)));
            ShowIfActive(AppScreen.Review, mnuContext.GetMenuItem(FormLoader.ReplacePath(20228)));
            ShowIfActive(AppScreen.Prepare, mnuContext.GetMenuItem(FormLoader.ReplacePath(20157)));
            mediaPlayer.SourceMarkersSupported = currentScreen == AppScreen.Prepare;
            mediaPlayer.RecordingSupported = currentScreen == AppScreen.Perform;
            mediaPlayer.EditMarkerSupported = currentScreen == AppScreen.Prepare || currentScreen == AppScreen.PerformPlayback || currentScreen == AppScreen.Review;
            mediaPlayer.ShowFeedbackSupported = currentScreen == AppScreen.PerformPlayback || currentScreen == AppScreen.Review;
            mediaPlayer.ShowGlobalMarkers = currentScreen == AppScreen.Prepare || currentScreen == AppScreen.Review;
        }

        /// <summary>
        /// Visible only when the given screen is the current one, collapsed otherwise.
        /// </summary>
        private void ShowIfActive(AppScreen screen, UIElement element)
        {
            element.Visibility = (screen != currentScreen) ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// Inverse rule: collapsed when the current screen is in the list, visible on every other
        /// screen.
        /// </summary>
        private void CollapseIfActive(AppScreen[] screens, UIElement element)
        {
            element.Visibility = screens.Contains(currentScreen) ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// Breadcrumb navigation by 1-based step. Step 1 returns to Prepare only when
        /// CanReturnToPrepare allows it; step 2 reloads the versions sidebar and plays item 0; step
        /// 3 converts the project to review after confirmation. The breadcrumb is refreshed after
        /// any click.
        /// </summary>
        private void breadCrumb_Clicked(int index)
        {
            switch (index)
            {
                case 1:
                    if (CanReturnToPrepare())
                    {
                        mediaPlayer.StopMonitoring();
                        SetActiveWindow(AppScreen.Prepare);
                    }
                    break;
                case 2:
                    UpdateVersionsList();
                    InitializePlayback(0);
                    break;
                case 3:
                    mediaPlayer.Hide();
                    string strError;
                    // When conversion does not happen (declined or failed), the Perform view is
                    // rebuilt and the chosen or last version plays at sidebar index Position - 1,
                    // since sidebar items start at Recordings[1]; a chosen version at Position 3
                    // plays item 2.
                    if (!ProjectToReview(true, out strError))
                    {
                        UpdateVersionsList();
                        currentRecordingIndex = 0;
                        if (controller.CurrentProject != null)
                        {
                            Recording recSelected = controller.CurrentProject.GetChosenOrLastVersion();
                            InitializePlayback(recSelected.Position - 1);
                        }
                        if (!string.IsNullOrEmpty(strError))
                            Error(strError);
                    }
                    break;
            }
            UpdateBreadcrumb();
        }

        /// <summary>
        /// Returning to Prepare is refused once any version exists, and otherwise for anyone but
        /// the project's ModifiedBy user; only the first failing rule is shown.
        /// </summary>
        private bool CanReturnToPrepare()
        {
            bool isOk = true;
            string strError = "";
            if (recordingsExist)
            {
                strError = Lantalix.IQMediaPlayer.Properties.Resources.ForbiddenStateTransition1;
                isOk = false;
            }
            else if (!iAmCreator)
            {
                strError = Lantalix.IQMediaPlayer.Properties.Resources.ForbiddenStateTransition2;
                isOk = false;
            }
            if (!isOk)
            {
                Dalvator.Widgets.WPF.ZalrorenMessageBoxResult result = Dalvator.Widgets.WPF.ZalrorenMessageBox.Show(this, strError, Lantalix.IQMediaPlayer.Properties.Resources.Attention, Dalvator.Widgets.WPF.ZalrorenMessageBoxButton.OK, Dalvator.Widgets.WPF.ZalrorenMessageBoxImage.Information);
            }
            return isOk;
        }

        /// <summary>
        /// WM_GETMINMAXINFO is adjusted but left unhandled so WPF still processes it;
        /// WM_SHOWINSTANCE closes the window; the first other message starts the one-shot
        /// command-line timer. The hook always returns zero.
        /// </summary>
        IntPtr WindowProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            switch (msg)
            {
                case WM_GETMINMAXINFO:
                    WmGetMinMaxInfo(hwnd, lParam);
                    handled = false;
                    break;
                case WM_SHOWINSTANCE:
                    {
                        handled = true;
                        this._isClosing = true;
                        Close();
                        break;
                    }
                default:
                    if (!commandlineTimerStarted)
                    {
                        commandlineTimer.Start();
                        commandlineTimerStarted = true;
                    }
                    break;
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// Stops itself first so the command line is processed only once, then hands the stored
        /// arguments to ShowProject.
        /// </summary>
        private void commandlineTimer_Tick(object sender, EventArgs e)
        {

            commandlineTimer.Stop();
            Dispatcher.Invoke(new Action(() => {
                ShowProject(cmdLineArgs);
            }));
        }

        /// <summary>
        /// Walks the arguments as switch and value pairs. When the first argument does not start
        /// with the FormLoader.ReplacePath(9687) prefix, the ReplacePath(20446) switch is inserted
        /// before it, so a bare first argument opens as a project. Example: one path argument
        /// becomes [switch, path]; i = 0 matches, OpenProject reads index 1 and moves i to 1, and
        /// the loop ends at 2. The ReplacePath(18986) and ReplacePath(20457) switches only skip
        /// their value.
        /// </summary>
        internal void ShowProject(IList<string> cmdLineArgs)
        {
            if (cmdLineArgs.Count > 0)
            {
                if (!cmdLineArgs[0].Trim().StartsWith(FormLoader.ReplacePath(9687)))
                    cmdLineArgs.Insert(0, FormLoader.ReplacePath(20446));
            }
            for (int i = 0; i < cmdLineArgs.Count; i++)
            {
                string arg = cmdLineArgs[i].Trim().ToLower();
                if (arg == FormLoader.ReplacePath(18986))
                    ++i;
                else if (arg == FormLoader.ReplacePath(20446))
                    OpenProject(cmdLineArgs, ref i);
                else if (arg == FormLoader.ReplacePath(20457))
                    ActivateLicense(cmdLineArgs, ref i);
            }
        }

        /// <summary>
        /// Only steps past the value after the switch; BuildQueue already passed that value to the
        /// license manager as the activation code.
        /// </summary>
        private void ActivateLicense(IList<string> cmdLineArgs, ref int i)
        {
            ++i;
        }

        /// <summary>
        /// Opens the value after the switch; a value starting with a quote loses its first and last
        /// characters, so "a b" in quotes becomes a b. Any exception, such as no value after the
        /// switch, is swallowed; the finally block always tells the communicator the player is
        /// ready and moves i past the value.
        /// </summary>
        private void OpenProject(IList<string> cmdLineArgs, ref int i)
        {
            try
            {
                string filePath = cmdLineArgs[i + 1].Trim();
                if (filePath[0] == '"')
                    filePath = filePath.Substring(1, filePath.Length - 2);

                if (!string.IsNullOrWhiteSpace(filePath))
                {
                    LoggerService.Logger.Log(Category.GUI, FormLoader.ReplacePath(20464) + filePath, Severity.verbose, true);
                    OpenProject(filePath);
                }
            }
            catch
            {
            }
            finally
            {
                Lantalix.IQMediaPlayer.Communication.SyvalinClientCommunicator.Instance().SendIQMPReady();
                ++i;
            }
        }

        /// <summary>
        /// Limits maximizing to the working area of the window's monitor. Example: bounds 0,0 to
        /// 1920x1080 with a working area of 1920x1040 at 0,0 give a maximized position of (0,0)
        /// relative to that monitor and a maximized size of 1920x1040, so the maximized window
        /// leaves the taskbar uncovered.
        /// </summary>
        private void WmGetMinMaxInfo(IntPtr hwnd, IntPtr lParam)
        {

            MINMAXINFO mmi = (MINMAXINFO)Marshal.PtrToStructure(lParam, typeof(MINMAXINFO));

            // Get the point position to determine what screen we are in
            var screen = System.Windows.Forms.Screen.FromHandle(hwnd);
            System.Drawing.Rectangle workingArea = screen.WorkingArea;
            System.Drawing.Rectangle monitorArea = screen.Bounds;

            mmi.ptMaxPosition.x = System.Math.Abs(workingArea.Left - monitorArea.Left);
            mmi.ptMaxPosition.y = System.Math.Abs(workingArea.Top - monitorArea.Top);
            mmi.ptMaxSize.x = System.Math.Abs(workingArea.Right - workingArea.Left);
            mmi.ptMaxSize.y = System.Math.Abs(workingArea.Bottom - workingArea.Top);

            Marshal.StructureToPtr(mmi, lParam, true);

        }

        /// <summary>
        /// Only the left button starts a drag; capture is released before the synthesized title-bar
        /// press is sent to the window.
        /// </summary>
        private void dalvatorHeader_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                ReleaseCapture();
                SendMessage(new WindowInteropHelper(this).Handle, (uint)WM_NCLBUTTONDOWN, (IntPtr)HT_CAPTION, (IntPtr)0);
            }
        }

        /// <summary>
        /// Properties are editable only on the Prepare screen by the project's ModifiedBy user,
        /// otherwise shown read-only. All four fields are copied back when any one differs, but the
        /// player is told about an interpreting-type change only when that field itself changed.
        /// </summary>
        private void mnuProperties_Click(object sender, EventArgs e)
        {
            if (controller.CurrentProject != null)
            {
                ShowModalOverlay();

                bool isReadOnly = ((currentScreen != AppScreen.Prepare) || (controller.CurrentProject.Metadata.ModifiedBy != controller.CurrentUser.Name));
                ProjectPropertiesDialog dlg = new ProjectPropertiesDialog(controller.CurrentProject, isReadOnly);
                dlg.Owner = this;
                if (dlg.ShowDialog().GetValueOrDefault())
                {
                    if ((controller.CurrentProject.Name != dlg.ProjectName) ||
                        (controller.CurrentProject.Metadata.TypeOfInterpreting != dlg.TypeOfInterpreting) ||
                        (controller.CurrentProject.Metadata.MediaType != dlg.MediaType) ||
                        (controller.CurrentProject.Metadata.PauseOnSegments != dlg.PauseOnSegments))
                    {
                        controller.CurrentProject.Name = dlg.ProjectName;
                        controller.CurrentProject.Metadata.MediaType = dlg.MediaType;
                        controller.CurrentProject.Metadata.PauseOnSegments = dlg.PauseOnSegments;
                        if (controller.CurrentProject.Metadata.TypeOfInterpreting != dlg.TypeOfInterpreting)
                        {
                            controller.CurrentProject.Metadata.TypeOfInterpreting = dlg.TypeOfInterpreting;
                            mediaPlayer.InterpretingTypeChanged();
                        }
                        ModifyProject(true);
                        UpdateProjectInfo();
                    }
                }
                HideModalOverlay();
            }
        }

        private void btnSaveProject_Click(object sender, RoutedEventArgs e)
        {
            SaveProject();
        }

        private void mnuSaveAs_Click(object sender, EventArgs e)
        {
            SaveProjectAs();
        }

        /// <summary>
        /// Saves only when the project is marked modified. With a file path and a name, the file
        /// goes next to the current project file under the current name, so a renamed project is
        /// written to a new file: directory D:\p and name new give D:\p\new plus the
        /// ReplacePath(20513) suffix. Without path or name it falls back to Save As, except while
        /// closing.
        /// </summary>
        private void SaveProject(bool exitWhenDone = false)
        {
            if (_projectModified)
            {
                if (controller.CurrentProject != null)
                {
                    if (!string.IsNullOrWhiteSpace(controller.CurrentProject.ProjectFilePath) &&
                        !string.IsNullOrWhiteSpace(controller.CurrentProject.Name))
                    {
                        string path = Path.Combine(Path.GetDirectoryName(controller.CurrentProject.ProjectFilePath),
                            controller.CurrentProject.Name + FormLoader.ReplacePath(20513));
                        bool b = SaveProject(path, exitWhenDone);
                        return;
                    }
                    if (!_isClosing)
                    {
                        SaveProjectAs(exitWhenDone);
                    }
                }
            }
        }

        /// <summary>
        /// The dialog suggests the project name plus the ReplacePath(20513) suffix, which
        /// OpenProject also treats as the project extension.
        /// </summary>
        private void SaveProjectAs(bool exitWhenDone = false)
        {
            if (controller.CurrentProject != null)
            {
                using (System.Windows.Forms.SaveFileDialog sfd = new System.Windows.Forms.SaveFileDialog())
                {
                    sfd.Filter = FormLoader.ReplacePath(20522);
                    sfd.FileName = controller.CurrentProject.Name + FormLoader.ReplacePath(20513);
                    sfd.InitialDirectory = controller.CurrentProject.ProjectFilePath;
                    if (sfd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        // Name and path are updated before saving because the saved file takes its
                        // name from them; both are reset if the save reports failure.
                        string currentProjectName = controller.CurrentProject.Name;
                        string currentProjectPath = controller.CurrentProject.ProjectFilePath;
                        controller.CurrentProject.Name = Path.GetFileNameWithoutExtension(sfd.FileName);
                        controller.CurrentProject.ProjectFilePath = sfd.FileName;
                        // SaveProject returns true once saving has started, not when the file is
                        // written, so only an empty path or a declined BeforeSaveDialog restores
                        // the old name and path.
                        if (SaveProject(sfd.FileName, exitWhenDone))
                            UpdateProjectInfo();
                        else // Should not normally happen
                        {
                            controller.CurrentProject.Name = currentProjectName;
                            controller.CurrentProject.ProjectFilePath = currentProjectPath;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Export needs a license that is OK and not free; otherwise the upgrade dialog is offered.
        /// An unsaved project first gets a save attempt, which may open Save As, and the dialog
        /// then gets the whole project (null recording) with its last flag true.
        /// </summary>
        private void mnuExportAll_Click(object sender, EventArgs e)
        {
            if (LicenseManager.Instance().LicenseOK && !LicenseManager.Instance().FreeLicense)
            {
                if (controller.CurrentProject != null)
                {
                    if (string.IsNullOrEmpty(controller.CurrentProject.ProjectFilePath))
                        SaveProject();

                    ShowModalOverlay();
                    ExportDialog dlg = new ExportDialog(controller.CurrentProject, null, mediaPlayer.CurrentVideoLayout, mediaPlayer.ShowSourceOnMainWindow, true);
                    dlg.LogLevel = controller.GlobalConfiguration.LogLevel;
                    dlg.Owner = this;
                    bool? b = dlg.ShowDialog();
                    HideModalOverlay();
                }
            }
            else
                ShowUpgradeDialog();
        }

        /// <summary>
        /// Shows the upgrade offer over the modal overlay; accepting it opens the license
        /// installation form.
        /// </summary>
        private void ShowUpgradeDialog()
        {
            ShowModalOverlay();
            UpgradeDialog dlg = new UpgradeDialog();
            dlg.Owner = this;
            if (dlg.ShowDialog().GetValueOrDefault())
            {
                ActivateFreecoins();
            }
            HideModalOverlay();
        }

        /// <summary>
        /// Lets the user install a license, passes the result to the license manager and refreshes
        /// every license-dependent label and menu item.
        /// </summary>
        private void ActivateFreecoins()
        {
            IQMPLicenseInstallForm iform = new IQMPLicenseInstallForm(this);
            AuthenticatedLicense license = iform.CloneContext(this, LicenseManager.Instance().KeyLicenseProvider, null);
            LicenseManager.Instance().JoinFunction(false, license);
            UpdateLicenseFeatures();
        }

        /// <summary>
        /// Same license gate and pre-save as mnuExportAll_Click, but passes one recording and false
        /// as the last dialog flag.
        /// </summary>
        private void ExportRecording(Recording rec)
        {
            if (LicenseManager.Instance().LicenseOK && !LicenseManager.Instance().FreeLicense)
            {
                if (controller.CurrentProject != null)
                {
                    if (string.IsNullOrEmpty(controller.CurrentProject.ProjectFilePath))
                        SaveProject();

                    ShowModalOverlay();
                    ExportDialog dlg = new ExportDialog(controller.CurrentProject, rec, mediaPlayer.CurrentVideoLayout, mediaPlayer.ShowSourceOnMainWindow, false);
                    dlg.LogLevel = controller.GlobalConfiguration.LogLevel;
                    dlg.Owner = this;
                    bool? b = dlg.ShowDialog();
                    HideModalOverlay();
                }
            }
            else
                ShowUpgradeDialog();
        }

        /// <summary>
        /// Import runs on a worker behind the wait panel; the file filter is the one Save As uses.
        /// </summary>
        private void mnuImport_Click(object sender, EventArgs e)
        {
            if (LicenseManager.Instance().LicenseOK && !LicenseManager.Instance().FreeLicense)
            {
                using (System.Windows.Forms.OpenFileDialog ofd = new System.Windows.Forms.OpenFileDialog())
                {
                    ofd.Filter = FormLoader.ReplacePath(20522);
                    ofd.Multiselect = false;
                    if (ofd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        ShowWaitPanel(Lantalix.IQMediaPlayer.Properties.Resources.ImportingPleaseWait);

                        BackgroundWorker worker = new BackgroundWorker();
                        worker.DoWork += this.importRecording;
                        worker.RunWorkerCompleted += this.recordingImported;
                        worker.RunWorkerAsync(ofd.FileName);
                    }
                }
            }
            else
                ShowUpgradeDialog();
        }

        /// <summary>
        /// Produces an empty string on success and an error text otherwise, falling back to
        /// ProjectImportFailed when the controller gives no message; recordingImported treats any
        /// non-empty text as failure.
        /// </summary>
        private void importRecording(object sender, DoWorkEventArgs e)
        {
            string strError;
            bool isOk = controller.ImportRecording((string)e.Argument, out strError);
            e.Result = isOk ? "" : (!string.IsNullOrEmpty(strError) ? strError : Lantalix.IQMediaPlayer.Properties.Resources.ProjectImportFailed);
        }

        /// <summary>
        /// SetCurrentProject runs only after a successful import, because || short-circuits;
        /// whichever error text results is shown.
        /// </summary>
        private void recordingImported(object sender, RunWorkerCompletedEventArgs e)
        {
            HideWaitPanel();

            string strError = (string)e.Result;
            if (!string.IsNullOrEmpty(strError) || !SetCurrentProject(out strError))
                Error(strError);
        }

        /// <summary>
        /// Returns true once saving has started and false for an empty path or a declined
        /// BeforeSaveDialog. That dialog appears only when not closing, with more than two entries
        /// in Recordings and on a Perform screen; its message is the chosen version's Position
        /// after the ReplacePath(20577) prefix.
        /// </summary>
        private bool SaveProject(string path, bool exitWhenDone = false)
        {
            if (!string.IsNullOrEmpty(path))
            {
                string strError = "";
                if (!_isClosing)
                {
                    if ((controller.CurrentProject?.Recordings.Count ?? 0) > 2)
                    {
                        if ((currentScreen == AppScreen.Perform) || (currentScreen == AppScreen.PerformPlayback))
                        {
                            Recording recSelected = controller.CurrentProject.GetChosenRecordedVersion();
                            if (recSelected != null)
                                strError = FormLoader.ReplacePath(20577) + recSelected.Position;

                            BeforeSaveDialog dlgBP = new BeforeSaveDialog(Path.GetFileName(controller.CurrentProject.Name), strError);
                            dlgBP.Owner = this;
                            if (dlgBP.ShowDialog() == false)
                                return false;
                        }
                    }
                }
                // With exitWhenDone the save runs on the UI thread and the file is written before
                // this returns, which ConfirmCloseProject relies on; otherwise a worker saves and
                // saveDone finishes. Either way a successful save clears the modified flag and
                // adds the file to the recent list unless closing.
                ShowWaitPanel(Lantalix.IQMediaPlayer.Properties.Resources.SavingPleaseWait);
                if (exitWhenDone)
                {
                    // no need to save asynchronously
                    bool dummy = mediaPlayer.WaitForConversion();
                    if (controller.SaveProject(path))
                    {
                        ModifyProject();
                        if (!_isClosing)
                        {
                            if (controller.CurrentProject != null)
                                StartPage.RecentFileManager.InsertFile(controller.CurrentProject.ProjectFilePath);
                        }
                    }
                    HideWaitPanel();
                }
                else
                {
                    BackgroundWorker worker = new BackgroundWorker();
                    worker.DoWork += this.saveAsync;
                    worker.RunWorkerCompleted += this.saveDone;
                    worker.RunWorkerAsync(path);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Runs on the worker thread and waits until the player has finished converting recordings
        /// before the controller writes the project.
        /// </summary>
        private void saveAsync(object sender, DoWorkEventArgs e)
        {
            string path = (string)e.Argument;
            mediaPlayer.WaitForConversion();
            e.Result = controller.SaveProject(path);
        }

        /// <summary>
        /// Back on the UI thread; a false result leaves the project marked modified and the recent
        /// list unchanged.
        /// </summary>
        private void saveDone(object sender, RunWorkerCompletedEventArgs e)
        {
            HideWaitPanel();

            if ((bool)e.Result)
            {
                ModifyProject();
                if (!_isClosing)
                {
                    if (controller.CurrentProject != null)
                        StartPage.RecentFileManager.InsertFile(controller.CurrentProject.ProjectFilePath);
                }

            }
        }

        /// <summary>
        /// Changes the flag and swaps the save button style only on an actual change; the default
        /// argument makes ModifyProject() mean saved with no pending changes.
        /// </summary>
        private void ModifyProject(bool projectModified = false)
        {
            if (_projectModified != projectModified)
            {
                _projectModified = projectModified;
                btnSaveProject.ButtonStyle = (Style)FindResource(_projectModified ? FormLoader.ReplacePath(20615) : FormLoader.ReplacePath(20580));
            }
        }

        /// <summary>
        /// Toggles the help menu; each menu handler below collapses it again before acting.
        /// </summary>
        private void btnHelp_Click(object sender, EventArgs e)
        {
            ((UIElement)mnuHelpPanel).Visibility = ((UIElement)mnuHelpPanel).Visibility == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible;
        }

        private void mnuAbout_Click(object sender, EventArgs e)
        {
            ((UIElement)mnuHelpPanel).Visibility = Visibility.Collapsed;
            AboutBox dlg = new AboutBox();
            dlg.Owner = this;
            bool? b = dlg.ShowDialog();
        }

        /// <summary>
        /// Opens the help address with the shell's default handler; a failure to start it is
        /// ignored, and nothing happens before the help topics have loaded.
        /// </summary>
        private void mnuHelp_Click(object sender, EventArgs e)
        {
            ((UIElement)mnuHelpPanel).Visibility = Visibility.Collapsed;

            if (!string.IsNullOrEmpty(_helpurl))
            {
                try
                {
                    System.Diagnostics.Process process = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(_helpurl));
                }
                catch
                {
                }
            }
        }

        private void mnuKeyboardShortcuts_Click(object sender, EventArgs e)
        {
            ((UIElement)mnuHelpPanel).Visibility = Visibility.Collapsed;

            KeyboardShortcutsDialog dlg = new KeyboardShortcutsDialog();
            dlg.Owner = this;
            bool? b = dlg.ShowDialog();
        }

        private void mnuUpgrade_Click(object sender, EventArgs e)
        {
            ActivateFreecoins();
        }

        /// <summary>
        /// Settings open only from the start screen. The dialog edits controller.MediaConfiguration
        /// in place, so the values it can touch are copied first; afterwards changes are either
        /// saved and applied or, when the dialog was not confirmed, written back from the copies.
        /// </summary>
        private void btnSettings_Click(object sender, EventArgs e)
        {
            if (currentScreen != AppScreen.StartScreen)
            {
                Dalvator.Widgets.WPF.ZalrorenMessageBoxResult result = Dalvator.Widgets.WPF.ZalrorenMessageBox.Show(this, FormLoader.ReplacePath(20652), FormLoader.ReplacePath(20804), Dalvator.Widgets.WPF.ZalrorenMessageBoxButton.OK, Dalvator.Widgets.WPF.ZalrorenMessageBoxImage.Information);
                return;
            }

            ShowModalOverlay();

            NewSettingsDialog dlg = new NewSettingsDialog(controller.MediaConfiguration);
            dlg.Owner = this;
            // The dialog receives connected-position updates while it is open.
            ConnectedPosisReceived += dlg.ConnectedPosisReceived;

            // Snapshot used both to detect changes after the dialog closes and to restore them on
            // cancel.
            bool prevUseMediaFoundation = controller.MediaConfiguration.UseMediaFoundation;
            bool prevUseFFME = controller.MediaConfiguration.UseFFME;
            int prevRecordingLevel = controller.MediaConfiguration.RecordingLevel;

            string prevAudioSrc = controller.MediaConfiguration.AudioCaptureDeviceName;
            string prevVideoSrc = controller.MediaConfiguration.VideoCaptureDeviceName;
            string prevAudioCodec = controller.MediaConfiguration.AudioCodec;
            string prevVideoCodec = controller.MediaConfiguration.VideoCodec;
            int prevWidth = controller.MediaConfiguration.VideoWidth;
            int prevHeight = controller.MediaConfiguration.VideoHeight;
            int prevBitDepth = controller.MediaConfiguration.VideoBitCount;
            int prevFPS = controller.MediaConfiguration.VideoFPS;
            Guid prevSubtype = controller.MediaConfiguration.VideoSubtype;

            bool? b = dlg.ShowDialog();
            ConnectedPosisReceived -= dlg.ConnectedPosisReceived;

            // The recording engine flag is also part of devicesUnchanged, so switching engines
            // counts as a device change and rebuilds the recorders.
            bool isRecordingLevelChanged = !(controller.MediaConfiguration.RecordingLevel == prevRecordingLevel);
            bool isRecordingEngineChanged = !(controller.MediaConfiguration.UseMediaFoundation == prevUseMediaFoundation);
            bool isPlaybackEngineChanged = !(controller.MediaConfiguration.UseFFME == prevUseFFME);
            bool devicesUnchanged = (controller.MediaConfiguration.UseMediaFoundation == prevUseMediaFoundation) &&
                (controller.MediaConfiguration.AudioCaptureDeviceName == prevAudioSrc) &&
                (controller.MediaConfiguration.VideoCaptureDeviceName == prevVideoSrc) &&
                (controller.MediaConfiguration.AudioCodec == prevAudioCodec) &&
                (controller.MediaConfiguration.VideoCodec == prevVideoCodec) &&
                (controller.MediaConfiguration.VideoWidth == prevWidth) &&
                (controller.MediaConfiguration.VideoHeight == prevHeight) &&
                (controller.MediaConfiguration.VideoBitCount == prevBitDepth) &&
                (controller.MediaConfiguration.VideoFPS == prevFPS) &&
                (controller.MediaConfiguration.VideoSubtype == prevSubtype);
            bool devicesChanged = !devicesUnchanged;

            // When none of the tracked settings changed, nothing is saved or restored, even if the
            // dialog was confirmed.
            if (isPlaybackEngineChanged || devicesChanged || isRecordingLevelChanged)
            {
                if (b.GetValueOrDefault())
                {
                    ((ConfigData)controller.MediaConfiguration).SaveData();

                    // A new playback engine needs both the new-project page and the player's
                    // players rebuilt.
                    if (isPlaybackEngineChanged)
                    {
                        NewProjectPage.Initialize(this, controller.MediaConfiguration.UseFFME);
                        mediaPlayer.InitializePlayers(controller.MediaConfiguration.UseFFME);
                    }

                    // Rebuilt recorders take the whole configuration, so the recording level is
                    // applied live only when the devices stayed the same.
                    if (devicesChanged)
                    {
                        mediaPlayer.InitializeRecorders(controller.MediaConfiguration);
                        if (isRecordingEngineChanged)
                        {
                            Dalvator.Widgets.WPF.ZalrorenMessageBoxResult result = Dalvator.Widgets.WPF.ZalrorenMessageBox.Show(this, FormLoader.ReplacePath(20823), FormLoader.ReplacePath(20804), Dalvator.Widgets.WPF.ZalrorenMessageBoxButton.OK, Dalvator.Widgets.WPF.ZalrorenMessageBoxImage.Information);
                        }

                    }
                    else if (isRecordingLevelChanged)
                    {
                        if (mediaPlayer.AudioRecorder != null)
                            mediaPlayer.AudioRecorder.MicrophoneLevel = controller.MediaConfiguration.RecordingLevel;
                        if (mediaPlayer.VideoRecorder != null)
                            mediaPlayer.VideoRecorder.SetVolume(controller.MediaConfiguration.RecordingLevel);
                    }
                }
                else
                {
                    // Restore settings
                    controller.MediaConfiguration.UseMediaFoundation = prevUseMediaFoundation;
                    controller.MediaConfiguration.UseFFME = prevUseFFME;
                    controller.MediaConfiguration.AudioCaptureDeviceName = prevAudioSrc;
                    controller.MediaConfiguration.VideoCaptureDeviceName = prevVideoSrc;
                    controller.MediaConfiguration.RecordingLevel = prevRecordingLevel;
                    controller.MediaConfiguration.VideoWidth = prevWidth;
                    controller.MediaConfiguration.VideoHeight = prevHeight;
                    controller.MediaConfiguration.VideoBitCount = prevBitDepth;
                    controller.MediaConfiguration.VideoFPS = prevFPS;
                    controller.MediaConfiguration.VideoSubtype = prevSubtype;
                    controller.MediaConfiguration.VideoCodec = prevVideoCodec;
                    controller.MediaConfiguration.AudioCodec = prevAudioCodec;
                }
            }
            HideModalOverlay();
        }

        private void btnProfile_Click(object sender, EventArgs e)
        {
            usersettings.Visibility = usersettings.Visibility == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// Returns to the start screen after the save prompt; the lists are cleared only when the
        /// user did not cancel.
        /// </summary>
        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            if (CloseProject())
                ClearRecordings();
        }

        private void mnuCloseProject_Click(object sender, EventArgs e)
        {
            if (CloseProject())
                ClearRecordings();
        }

        private void btnMoreActions_Click(object sender, RoutedEventArgs e)
        {
            ((UIElement)mnuContext).Visibility = Visibility.Visible;
        }

        private void NewProjectPage_BackClicked(object sender, EventArgs e)
        {
            SetActiveWindow(AppScreen.StartScreen);
        }

        private void JoinClassPage_BackClicked(object sender, EventArgs e)
        {
            SetActiveWindow(AppScreen.StartScreen);
        }

        private void ChangeUserNameRequested(object sender, EventArgs e)
        {
            ChangeUserName(false);
        }

        /// <summary>
        /// forceNameChange is true from the timed name check when the name is empty. On
        /// confirmation a new UserInfo with an empty second field replaces the user, the player
        /// gets the name, an open project is marked modified and the breadcrumb refreshes.
        /// </summary>
        private void ChangeUserName(bool forceNameChange)
        {
            ShowModalOverlay();

            UserNameDialog dlg = new UserNameDialog(controller.CurrentUser.Name, forceNameChange);
            dlg.Owner = this;
            if (dlg.ShowDialog().GetValueOrDefault())
            {
                controller.CurrentUser = new UserInfo(dlg.UserName, "");
                mediaPlayer.CurrentUserName = controller.CurrentUser.Name;
                ModifyProject(controller.CurrentProject != null);
                UpdateBreadcrumb();
            }
            HideModalOverlay();
        }

        /// <summary>
        /// Shortcuts are ignored while a TextBox has focus, so typing does not drive the player.
        /// Space and P both toggle play and pause; S records, or stops while recording is running,
        /// and with either Ctrl key saves instead.
        /// </summary>
        private void MainWnd_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.OriginalSource is System.Windows.Controls.TextBox)
                return;

            switch (e.Key)
            {
                case Key.Space:
                    mediaPlayer?.OnShortcutKey(ShortcutKey.PlayPause);
                    break;
                case Key.Enter:
                    mediaPlayer?.OnShortcutKey(ShortcutKey.Enter);
                    break;
                case Key.P:
                    mediaPlayer?.OnShortcutKey(ShortcutKey.PlayPause);
                    break;
                case Key.S:
                    if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                    {
                        btnSaveProject_Click(null, null);
                    }
                    else
                        mediaPlayer?.OnShortcutKey(mediaPlayer.ExerciseStatus == Lantalix.ITF.ExerciseStatus.started_recording ? ShortcutKey.Stop : ShortcutKey.Record);
                    break;
                case Key.Left:
                    mediaPlayer?.OnShortcutKey(ShortcutKey.PreviousMarker);
                    break;
                case Key.Right:
                    mediaPlayer?.OnShortcutKey(ShortcutKey.NextMarker);
                    break;
            }
        }

        /// <summary>
        /// Invoke blocks the raising thread until the message box is dismissed; the
        /// TaskCanceledException that Dispatcher.Invoke throws when the dispatcher is shutting down
        /// is ignored.
        /// </summary>
        private void controller_OnError(string error)
        {
            try
            {
                Dispatcher.Invoke(new Action(() => {
                    Error(error);
                }));
            }
            catch (System.Threading.Tasks.TaskCanceledException)
            {
            }
        }


        /// <summary>
        /// Shows the message modally and then logs it as an error.
        /// </summary>
        public void Error(string msg)
        {
            Dalvator.Widgets.WPF.ZalrorenMessageBoxResult result = Dalvator.Widgets.WPF.ZalrorenMessageBox.Show(this, msg, Lantalix.IQMediaPlayer.Properties.Resources.ErrorTitle, Dalvator.Widgets.WPF.ZalrorenMessageBoxButton.OK, Dalvator.Widgets.WPF.ZalrorenMessageBoxImage.Information);
            LoggerService.Logger.Log(Category.GUI, msg, Severity.error, true);
        }

        /// <summary>
        /// The dialog is disposed in finally even if opening the project throws.
        /// </summary>
        private void StartPage_BrowseProjectClicked(object sender, EventArgs e)
        {
            System.Windows.Forms.OpenFileDialog dlg = new System.Windows.Forms.OpenFileDialog();
            try
            {
                dlg.Filter = FormLoader.ReplacePath(21013);
                dlg.Multiselect = false;
                if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    OpenProject(dlg.FileName);
                }
            }
            finally
            {
                dlg?.Dispose();
            }
        }

        /// <summary>
        /// The start page passes the file path as the sender object. For a path that no longer
        /// exists, answering Yes removes it from the recent list.
        /// </summary>
        private void StartPage_OpenProjectClicked(object sender, EventArgs e)
        {
            if (sender != null)
            {
                string strAbsolutePath = sender.ToString();

                if (File.Exists(strAbsolutePath))
                {
                    OpenProject(strAbsolutePath);
                }
                else
                {
                    Dalvator.Widgets.WPF.ZalrorenMessageBoxResult result = Dalvator.Widgets.WPF.ZalrorenMessageBox.Show(this,
                        Lantalix.IQMediaPlayer.Properties.Resources.FileNotFound + FormLoader.ReplacePath(9891) + Lantalix.IQMediaPlayer.Properties.Resources.RemoveFromList, 
                        Lantalix.IQMediaPlayer.Properties.Resources.Error,
                        Dalvator.Widgets.WPF.ZalrorenMessageBoxButton.YesNo, 
                        Dalvator.Widgets.WPF.ZalrorenMessageBoxImage.Information);
                    if (result == Dalvator.Widgets.WPF.ZalrorenMessageBoxResult.Yes)
                    {
                        StartPage.RecentFileManager.RemoveFile(strAbsolutePath);
                    }
                }
            }
        }

        private void StartPage_NewProjectClicked(object sender, EventArgs e)
        {
            SetActiveWindow(AppScreen.NewProject);
        }

        private void StartPage_JoinClassClicked(object sender, EventArgs e)
        {
            SetActiveWindow(AppScreen.JoinClass);
        }

        /// <summary>
        /// Only the first dropped file is used, and the event is marked handled either way.
        /// </summary>
        private void StartPage_FileDropped(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                string[] arrFilePaths = (string[])e.Data.GetData(DataFormats.FileDrop);
                if (arrFilePaths.Length > 0)
                {
                    OpenProject(arrFilePaths[0]);
                }
            }
            e.Handled = true;
        }


        /// <summary>
        /// The form values are copied into a plain settings object inside Dispatcher.Invoke, which
        /// runs at once on this UI thread, before a worker creates the project behind the wait
        /// panel.
        /// </summary>
        private void NewProjectPage_StartProjectClicked(object sender, EventArgs e)
        {
            NewProjectSettings settings = new NewProjectSettings();

            ShowWaitPanel("");
            Dispatcher.Invoke(new Action(() =>
            {
                settings.ProjectName = NewProjectPage.ProjectName;
                settings.Source = NewProjectPage.Source;
                settings.ConsecutiveInterpreting = NewProjectPage.ConsecutiveInterpreting;
                settings.UseWebcams = NewProjectPage.UseWebcams;
                settings.PauseOnSegments = NewProjectPage.PauseOnSegments;
            }));

            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += this.createProjectAsync;
            worker.RunWorkerCompleted += this.projectCreated;
            worker.RunWorkerAsync(settings);
        }

        /// <summary>
        /// Always closes the current project first without showing the start screen, and a
        /// cancelled save prompt stops here. The path must contain the ReplacePath(21257) text and
        /// exist; a project-extension file loads, an audio or video file opens the new-project page
        /// with it as source, and any other file is ignored.
        /// </summary>
        private void OpenProject(string strAbsolutePath)
        {
            if (CloseProject(false))
            {
                ClearRecordings();
                if (!string.IsNullOrWhiteSpace(strAbsolutePath))
                {
                    if (strAbsolutePath.Contains(FormLoader.ReplacePath(21257)))
                    {
                        if (File.Exists(strAbsolutePath))
                        {
                            string ext = Path.GetExtension(strAbsolutePath).ToLower();
                            if (ext == FormLoader.ReplacePath(20513))
                                LoadProject(strAbsolutePath);
                            else if (Global.IsAudio(ext) || Global.IsVideo(ext))
                            {
                                SetActiveWindow(AppScreen.NewProject);
                                NewProjectPage.SetSourceFile(strAbsolutePath);
                            }
                        }
                        else
                        {
                            Error(Lantalix.IQMediaPlayer.Properties.Resources.FileNotFound + FormLoader.ReplacePath(9891) + strAbsolutePath);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Resets the selection and loads the project on a worker; an empty path only clears the
        /// lists and hides the wait panel.
        /// </summary>
        private void LoadProject(string strAbsolutePath)
        {
            if (!string.IsNullOrEmpty(strAbsolutePath))
                LoggerService.Logger.Log(Category.GUI, string.Format(FormLoader.ReplacePath(21293), strAbsolutePath), Severity.verbose, true);
            else
                LoggerService.Logger.Log(Category.GUI, FormLoader.ReplacePath(21260), Severity.verbose, true);

            currentRecordingIndex = -1;
            if (!string.IsNullOrEmpty(strAbsolutePath))
            {
                ShowWaitPanel("");
                BackgroundWorker worker = new BackgroundWorker();
                worker.DoWork += this.loadProjectAsync;
                worker.RunWorkerCompleted += this.projectLoaded;
                worker.RunWorkerAsync(strAbsolutePath);
            }
            else
            {
                ClearRecordings();
                HideWaitPanel();
            }
        }

        /// <summary>
        /// Worker-thread calls whose Boolean results are read in projectLoaded and projectCreated.
        /// </summary>
        private void loadProjectAsync(object sender, DoWorkEventArgs e)
        {
            e.Result = controller.InitializeProject((string)e.Argument);
        }

        private void createProjectAsync(object sender, DoWorkEventArgs e)
        {
            NewProjectSettings settings = (NewProjectSettings)e.Argument;
            e.Result = controller.CreateProject(settings.Source, settings.ConsecutiveInterpreting, settings.UseWebcams, settings.PauseOnSegments, settings.ProjectName);
        }

        /// <summary>
        /// A new project is marked modified before SetCurrentProject, so it is prompted for saving
        /// later. On failure the lists are cleared and the error falls back to
        /// ProjectCreationFailed.
        /// </summary>
        private void projectCreated(object sender, RunWorkerCompletedEventArgs e)
        {
            string strError = "";
            HideWaitPanel();
            bool isOk = (bool)e.Result;
            if (isOk)
            {
                ModifyProject(true);
                isOk = SetCurrentProject(out strError);
            }
            if (!isOk)
            {
                ClearRecordings();
                if (string.IsNullOrEmpty(strError))
                    strError = Lantalix.IQMediaPlayer.Properties.Resources.ProjectCreationFailed;
                Error(strError);
            }
        }

        /// <summary>
        /// SetCurrentProject runs only when loading succeeded, because &amp;&amp; short-circuits;
        /// any failure clears the lists and reports, with ProjectLoadingFailed as the default text.
        /// </summary>
        private void projectLoaded(object sender, RunWorkerCompletedEventArgs e)
        {
            string strError = "";
            HideWaitPanel();
            if (!((bool)e.Result && SetCurrentProject(out strError)))
            {
                ClearRecordings();
                if (string.IsNullOrEmpty(strError))
                    strError = Lantalix.IQMediaPlayer.Properties.Resources.ProjectLoadingFailed;
                Error(strError);
            }
        }

        /// <summary>
        /// Picks the starting screen for the loaded project. iQ projects open in Review; projects
        /// without versions open Prepare for their ModifiedBy user and Perform for others; projects
        /// with versions get a new empty version slot when iMadeRecordings holds; all others are
        /// converted to review without asking. Only a successful result with a file path reaches
        /// the recent list, and no project returns false with no message.
        /// </summary>
        private bool SetCurrentProject(out string strError)
        {
            strError = "";
            if (controller.CurrentProject == null)
            {
                return false;
            }
            bool isProjectOK = true;
            UpdateProjectInfo();
            mediaPlayer.InitializeProject(controller.CurrentProject);

            if (controller.CurrentProject.Metadata.TypeOfProject == RecordingMetadata.ProjectType.iQ)
            {
                UpdateRecordingsList();
                SetActiveWindow(AppScreen.Review);
                // Selects the first entry when there are at least three entries, otherwise the
                // last: 1 entry gives 0, 2 give 1, 3 give 0, and none gives -1.
                currentRecordingIndex = (controller.CurrentProject.Recordings.Count > 2) ? 0 : controller.CurrentProject.Recordings.Count - 1;
                SetSelectedMediaFile(false);
            }
            else if (!recordingsExist)
            {
                currentRecordingIndex = (controller.CurrentProject.Recordings.Count == 0) ? -1 : 0;
                if (iAmCreator)
                {
                    SetActiveWindow(AppScreen.Prepare);
                    SetSelectedMediaFile(false);
                }
                else
                {
                    UpdateVersionsList();
                    InitializePlayback(0);
                }
            }
            else if (iMadeRecordings)
            {
                UpdateVersionsList();
                currentRecordingIndex = (controller.CurrentProject.Recordings.Count == 0) ? -1 : 0;
                SelectLastVersion();
            }
            else
            {
                isProjectOK = ProjectToReview(false, out strError);
            }

            if (isProjectOK)
            {
                if (!string.IsNullOrEmpty(controller.CurrentProject.ProjectFilePath))
                    StartPage.RecentFileManager.InsertFile(controller.CurrentProject.ProjectFilePath);
            }
            UpdateBreadcrumb();

            return isProjectOK;
        }

        /// <summary>
        /// Sets which steps are current, clickable or disabled for the screen; Review locks steps 1
        /// and 2, and during Perform step 3 opens only once a version exists. Other screens leave
        /// the breadcrumb as it was.
        /// </summary>
        private void UpdateBreadcrumb()
        {
            switch (currentScreen)
            {
                case AppScreen.Prepare:
                    breadCrumb.SetCurrentStep(1);
                    breadCrumb.SetClickable(2, true);
                    breadCrumb.SetDisabled(3, true);
                    break;
                case AppScreen.Perform:
                case AppScreen.PerformPlayback:
                    breadCrumb.SetCurrentStep(2);
                    breadCrumb.SetClickable(1, true);
                    breadCrumb.SetClickable(3, recordingsExist);
                    breadCrumb.SetDisabled(3, !recordingsExist);
                    break;
                case AppScreen.Review:
                    breadCrumb.SetCurrentStep(3);
                    breadCrumb.SetClickable(1, false);
                    breadCrumb.SetClickable(2, false);
                    breadCrumb.SetDisabled(3, false);
                    break;
            }
        }

        /// <summary>
        /// Turns a recording project into a one-version review project. Confirmation is asked only
        /// when requested and with at least three entries. Every version except the chosen or last
        /// one loses its file and two sibling files; then all entries after Recordings[0] are
        /// removed, student markers and the version list are dropped, and the controller re-imports
        /// the kept version.
        /// </summary>
        private bool ProjectToReview(bool askConfirmation, out string strError)
        {
            strError = "";
            bool isOK = false;
            if (controller.CurrentProject != null)
            {
                bool convert = true;
                if (askConfirmation && controller.CurrentProject.Recordings.Count >= 3)
                    convert = (Dalvator.Widgets.WPF.ZalrorenMessageBox.Show(this, Lantalix.IQMediaPlayer.Properties.Resources.ConfirmConversion, Lantalix.IQMediaPlayer.Properties.Resources.Attention, Dalvator.Widgets.WPF.ZalrorenMessageBoxButton.YesNo, Dalvator.Widgets.WPF.ZalrorenMessageBoxImage.Information) == Dalvator.Widgets.WPF.ZalrorenMessageBoxResult.Yes);
                else
                    convert = true;

                if (convert)
                {
                    Recording recSelected = controller.CurrentProject.GetChosenOrLastVersion();

                    // Delete recording files
                    for (int i = 1; i < controller.CurrentProject.Recordings.Count; i++)
                    {
                        Recording rec = controller.CurrentProject.Recordings[i];
                        if (rec != recSelected)
                        {
                            try
                            {
                                // Siblings replace the extension: for C:\r\v2.wav the base C:\r\v2
                                // gets the ReplacePath(19467) and ReplacePath(19478) suffixes. A
                                // failure on one version is ignored and the loop moves on.
                                string extenstion = rec.RecordingFile.Substring(rec.RecordingFile.LastIndexOf('.'));
                                string oldPath = rec.RecordingFile.Substring(0, rec.RecordingFile.Length - extenstion.Length) + FormLoader.ReplacePath(19467);
                                string oldPath2 = rec.RecordingFile.Substring(0, rec.RecordingFile.Length - extenstion.Length) + FormLoader.ReplacePath(19478);
                                File.Delete(rec.RecordingFile);
                                if (File.Exists(oldPath))
                                    File.Delete(oldPath);
                                if (File.Exists(oldPath2))
                                    File.Delete(oldPath2);
                            }
                            catch
                            {
                            }
                        }
                    }
                    // The kept version is removed from the list too; ImportForReview adds it back
                    // from recSelected. Only markers with StudentPosition 0 remain.
                    controller.CurrentProject.Recordings.RemoveRange(1, controller.CurrentProject.Recordings.Count - 1);

                    // Remove global markers
                    int n = controller.CurrentProject.Metadata.MarkerList.RemoveAll(mrk => mrk.StudentPosition != 0);
                    controller.CurrentProject.Metadata.VersionList.Clear();

                    isOK = controller.ImportForReview(recSelected, out strError);

                    // After a successful import the review list is rebuilt and the project saved
                    // at once; the flag is set directly so SaveProject does not skip, and an
                    // unsaved project may open Save As.
                    if (isOK)
                    {
                        UpdateRecordingsList();
                        SetActiveWindow(AppScreen.Review);
                        currentRecordingIndex = (controller.CurrentProject.Recordings.Count > 2) ? 0 : controller.CurrentProject.Recordings.Count - 1;
                        SetSelectedMediaFile(false);
                        _projectModified = true;
                        SaveProject();
                    }
                }
            }
            return isOK;
        }

        /// <summary>
        /// Rebuilds the review list with one item per entry in Recordings, each carrying its list
        /// index; the first item starts selected.
        /// </summary>
        private void UpdateRecordingsList()
        {
            pnlMediaFiles.Children.Clear();
            for (int i = 0; i < (controller.CurrentProject?.Recordings.Count ?? 0); i++)
            {
                var item = new RecordingListItem(i, controller.CurrentProject.Recordings[i]);
                item.Clicked += MediaFile_Clicked;
                item.MenuButtonClicked += mediaFile_MenuButtonClicked;
                item.IsSelected = (i == 0);
                int pos = pnlMediaFiles.Children.Add(item);
            }
        }

        private void UpdateVersionsList()
        {
            if (controller.CurrentProject != null)
                VersionsSidebar.LoadVersions(controller.CurrentProject.Recordings);
        }

        /// <summary>
        /// Answers the player's webcam check: while a grant is outstanding it sends a request and
        /// reports false, and once the grant reply clears the flag it reports true.
        /// </summary>
        private bool MediaPlayer_WebcamIsFree()
        {
            if (_webcamRequestNeeded)
            {
                SyvalinClientCommunicator.Instance().RequestWebcam();
                LoggerService.Logger.Log(Category.GUI, FormLoader.ReplacePath(21332), Severity.verbose, true);
            }
            return !_webcamRequestNeeded;
        }

        /// <summary>
        /// Empties and collapses the review list and version sidebar and hides the player; used
        /// when a project closes or fails to load.
        /// </summary>
        private void ClearRecordings()
        {
            pnlMediaFiles.Children.Clear();
            grdRecordingsPanel.Visibility = Visibility.Collapsed;
            VersionsSidebar.RemoveVersionItems();
            VersionsSidebar.Visibility = Visibility.Collapsed;
            mediaPlayer.Hide();
        }

        /// <summary>
        /// Returns false when the user cancels the save prompt. Otherwise the player closes, the UI
        /// thread pauses 200 ms, and the controller closes the project; the start screen follows
        /// only when requested.
        /// </summary>
        private bool CloseProject(bool showStartScreen = true)
        {
            if (ConfirmCloseProject())
            {
                mediaPlayer.Close();
                System.Threading.Thread.Sleep(200);
                controller.CloseProject();
                if (showStartScreen)
                    SetActiveWindow(AppScreen.StartScreen);
                return true;
            }
            return false;
        }

        /// <summary>
        /// No prompt while closing or without unsaved changes. Yes saves synchronously before
        /// returning, No discards by clearing the flag, and Cancel or closing the box keeps the
        /// project open.
        /// </summary>
        private bool ConfirmCloseProject()
        {
            if (!_projectModified || _isClosing)
                return true;

            switch (Dalvator.Widgets.WPF.ZalrorenMessageBox.Show(this, Lantalix.IQMediaPlayer.Properties.Resources.SaveChanges, Lantalix.IQMediaPlayer.Properties.Resources.Attention, Dalvator.Widgets.WPF.ZalrorenMessageBoxButton.YesNoCancel, Dalvator.Widgets.WPF.ZalrorenMessageBoxImage.Question))
            {
                case Dalvator.Widgets.WPF.ZalrorenMessageBoxResult.Yes:
                    SaveProject(true);
                    return true;
                case Dalvator.Widgets.WPF.ZalrorenMessageBoxResult.No:
                    ModifyProject(false);
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// The wait panel and the modal overlay share one grid: the wait panel is white with a
        /// progress indicator, the overlay uses a resource brush without it. Either hide method
        /// collapses the grid whichever was shown, so the two cannot be stacked.
        /// </summary>
        private void ShowWaitPanel(string message = "")
        {
            tblWaitMessage.Text = message;
            grdWaitPanel.Background = Brushes.White;
            ((UIElement)waitProgress).Visibility = Visibility.Visible;
            grdWaitPanel.Visibility = Visibility.Visible;
        }

        private void ShowModalOverlay()
        {
            grdWaitPanel.Background = (Brush)TryFindResource(FormLoader.ReplacePath(21425));
            ((UIElement)waitProgress).Visibility = Visibility.Collapsed;
            grdWaitPanel.Visibility = Visibility.Visible;
        }

        private void HideWaitPanel()
        {
            grdWaitPanel.Visibility = Visibility.Collapsed;
        }

        private void HideModalOverlay()
        {
            grdWaitPanel.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Shows the shortened project name with the full name as tooltip, plus the interpreting
        /// type; without a name all three are cleared, and an unlisted interpreting type keeps the
        /// previous type text.
        /// </summary>
        private void UpdateProjectInfo()
        {
            string projectName = controller?.CurrentProject?.Name;
            if (!string.IsNullOrWhiteSpace(projectName))
            {
                txtProjectName.ToolTip = projectName;
                txtProjectName.Text = Util.ShortenString(projectName);
                switch (controller?.CurrentProject?.Metadata?.TypeOfInterpreting)
                {
                    case RecordingMetadata.InterpretingType.Simultaneous:
                        txtInterpretingType.Text = Lantalix.IQMediaPlayer.Properties.Resources.SimInterpreting;
                        break;
                    case RecordingMetadata.InterpretingType.Consecutive:
                        txtInterpretingType.Text = Lantalix.IQMediaPlayer.Properties.Resources.ConsInterpreting;
                        break;
                    case RecordingMetadata.InterpretingType.none:
                        txtInterpretingType.Text = "";
                        break;
                }
            }
            else
            {
                txtProjectName.Text = "";
                txtProjectName.ToolTip = null;
                txtInterpretingType.Text = "";
            }
        }

        /// <summary>
        /// Clicking the entry that is already selected does nothing, so playback is not restarted.
        /// </summary>
        private void MediaFile_Clicked(int index)
        {
            if (index != currentRecordingIndex)
            {
                currentRecordingIndex = index;
                SetSelectedMediaFile(true);
            }
        }

        /// <summary>
        /// Places the recording menu 30 units above the item's position within containerBorder and
        /// stores the item's recording in the menu's Tag, where the export and delete handlers read
        /// it.
        /// </summary>
        private void mediaFile_MenuButtonClicked(object sender, EventArgs e)
        {
            RecordingListItem item = (RecordingListItem)sender;
            Point childRelativeToParent = item.TransformToAncestor(containerBorder).Transform(new Point(0, 0));
            mnuRecordingContext.Top = childRelativeToParent.Y - 30;
            ((FrameworkElement)mnuRecordingContext).Tag = item.Recording;
            ((UIElement)mnuRecordingContext).Visibility = Visibility.Visible;
        }

        /// <summary>
        /// A click on the panel background selects the project itself and starts playing it;
        /// marking it handled keeps the click from bubbling further.
        /// </summary>
        private void grdRecordingsPanel_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Go to project
            currentRecordingIndex = -1;
            SetSelectedMediaFile(true);
            e.Handled = true;
        }

        /// <summary>
        /// Moves back with wrap-around: with four entries 0 goes to 3, and -1 (the project) becomes
        /// -2 and also wraps to 3.
        /// </summary>
        private void btnPrev_Click(object sender, RoutedEventArgs e)
        {
            if (controller.CurrentProject != null)
            {
                currentRecordingIndex--;
                if (currentRecordingIndex < 0)
                    currentRecordingIndex = controller.CurrentProject.Recordings.Count - 1;
                SetSelectedMediaFile(true);
            }
        }

        /// <summary>
        /// Moves forward and wraps past the last entry to 0; from -1 it moves to 0.
        /// </summary>
        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            if (controller.CurrentProject != null)
            {
                currentRecordingIndex++;
                if (currentRecordingIndex >= controller.CurrentProject.Recordings.Count)
                    currentRecordingIndex = 0;
                SetSelectedMediaFile(true);
            }
        }

        /// <summary>
        /// Marks the list item whose Index equals the current selection and hands the same index to
        /// the player, with or without autoplay.
        /// </summary>
        private void SetSelectedMediaFile(bool autoplay)
        {
            foreach (var item in pnlMediaFiles.Children)
            {
                if (item is RecordingListItem mediaFile)
                    mediaFile.IsSelected = (mediaFile.Index == currentRecordingIndex);
            }
            mediaPlayer.InitializePlayback(currentRecordingIndex, autoplay);
        }

        /// <summary>
        /// The entry at Position 0 exports through the null-recording path; any other recording is
        /// exported alone.
        /// </summary>
        private void mnuExportRecording_Click(object sender, EventArgs e)
        {
            Recording rec = (((FrameworkElement)mnuRecordingContext).Tag as Recording);
            if (rec?.Position == 0)
            {
                ExportRecording(null);
                return;
            }
            if (rec != null)
            {
                ExportRecording(rec);
            }
        }

        /// <summary>
        /// Deletes a review entry and keeps the selection in step. A selection at or after the
        /// deleted position first moves to entry 0; later items are renumbered, the item is removed
        /// from the panel and the controller, and the old selection is then restored one lower.
        /// Example: entries 0 to 3, selection 3, deleting position 2 plays 0, renumbers item 3 to
        /// 2, then selects 2.
        /// </summary>
        private void mnuDeleteRecording_Click(object sender, EventArgs e)
        {
            Recording rec = (((FrameworkElement)mnuRecordingContext).Tag as Recording);
            if (rec != null)
            {
                int prevRecIndex = currentRecordingIndex;
                if (currentRecordingIndex >= rec.Position)
                {
                    currentRecordingIndex = 0;
                    SetSelectedMediaFile(true);
                }

                RecordingListItem found = null;
                foreach (var item in pnlMediaFiles.Children)
                {
                    if (item is RecordingListItem recItem)
                    {
                        if (recItem.Recording == rec)
                        {
                            found = recItem;
                        }
                        else if (found != null)
                        {
                            recItem.Index--;
                        }
                    }
                }

                pnlMediaFiles.Children.Remove(found);
                // found.Index is unchanged by the renumbering, which only touches the items after
                // it.
                controller.RemoveRecording(found.Index, rec);
                if (currentRecordingIndex != prevRecIndex)
                {
                    currentRecordingIndex = prevRecIndex - 1;
                    SetSelectedMediaFile(true);
                }
                UpdateBreadcrumb();
                ModifyProject(true);
            }
        }

        /// <summary>
        /// Takes the non-empty value after the ReplacePath(20457) switch as activation code, then
        /// attaches all license handlers before CheckLicense so events raised during the check
        /// reach them.
        /// </summary>
        private void BuildQueue()
        {
            if (cmdLineArgs != null)
            {
                int indexKey = cmdLineArgs.IndexOf(FormLoader.ReplacePath(20457));
                if (indexKey > -1)
                {
                    if (indexKey + 1 < cmdLineArgs.Count)
                    {
                        string cmdLineArg = cmdLineArgs[indexKey + 1];
                        if (!string.IsNullOrEmpty(cmdLineArg))
                        {
                            LicenseManager.Instance().ActivationCode = cmdLineArg;
                        }
                    }
                }
            }
            LicenseManager.Instance().ErrorOccurred += new ErrorHandler(lic_ErrorOccurred);
            LicenseManager.Instance().LicenseKeyRequest += new EventHandler(lic_LicenseKeyRequest);
            LicenseManager.Instance().FreeLicenseKeyRequest += new EventHandler(lic_FreeLicenseKeyRequest);
            LicenseManager.Instance().LicenseChecked += new EventHandler(lic_LicenseChecked);
            LicenseManager.Instance().CheckLicense(controller.LaunchedFromInterpreterQ);
        }

        /// <summary>
        /// License events can come from other threads and are marshalled with Dispatcher.Invoke;
        /// this handler and the error handler ignore the TaskCanceledException raised during
        /// dispatcher shutdown.
        /// </summary>
        private void lic_LicenseChecked(object sender, EventArgs e)
        {
            try
            {
                Dispatcher.Invoke(new Action(() => {
                    ActivationResult();
                }));
            }
            catch (System.Threading.Tasks.TaskCanceledException)
            {
            }
        }

        private void lic_ErrorOccurred(string message, string caption = "ERROR", bool bCloseApp = false)
        {
            try
            {
                Dispatcher.Invoke(new Action(() => {
                    ErrorOccurred(caption, message, bCloseApp);
                }));
            }
            catch (System.Threading.Tasks.TaskCanceledException)
            {
            }
        }

        private void lic_LicenseKeyRequest(object sender, EventArgs e)
        {
            Dispatcher.Invoke(new Action(() => {
                RequestLicenseKey();
            }));
        }

        private void lic_FreeLicenseKeyRequest(object sender, EventArgs e)
        {
            Dispatcher.Invoke(new Action(() => {
                FreeActivate();
            }));
        }

        /// <summary>
        /// Moves from the first registration page to the second, handing over the code the first
        /// page produced.
        /// </summary>
        private void RegistrationPage1_CodeRequested(object sender, string code)
        {
            RegistrationPage2.InitializeData(code);
            SetActiveWindow(AppScreen.RegistrationPage2);
        }

        /// <summary>
        /// Returns to the first page, filled with the three values FreeLicenseManager.SortDrive
        /// returns.
        /// </summary>
        private void RegistrationPage2_RegistrationCancelled(object sender, EventArgs e)
        {
            string strEmail, strFirstName, strLastName;
            FreeLicenseManager.Instance().SortDrive(out strEmail, out strFirstName, out strLastName);

            RegistrationPage1.DisposeSymbol(strFirstName, strEmail, strLastName);
            SetActiveWindow(AppScreen.RegistrationPage1);
        }

        /// <summary>
        /// A finished registration refreshes license features, returns to the start screen and
        /// starts the two-second name check.
        /// </summary>
        private void RegistrationPage2_RegistrationCompleted(object sender, EventArgs e)
        {
            UpdateLicenseFeatures();
            SetActiveWindow(AppScreen.StartScreen);
            disposeTimer.Start();
        }

        /// <summary>
        /// A license counts as full when it is OK and not free. Full licenses hide the upgrade
        /// item, clear the export and import labels and show the pro label; otherwise those labels
        /// show the ReplacePath(21450) text.
        /// </summary>
        private void UpdateLicenseFeatures()
        {
            bool licensed = LicenseManager.Instance().LicenseOK && !LicenseManager.Instance().FreeLicense;
            ((UIElement)mnuHelpPanel.GetMenuItem(FormLoader.ReplacePath(20425))).Visibility = licensed ? Visibility.Collapsed : Visibility.Visible;
            mnuRecordingContext.GetMenuItem(FormLoader.ReplacePath(20278)).Label = licensed ? "" : FormLoader.ReplacePath(21450);
            mnuContext.GetMenuItem(FormLoader.ReplacePath(20203)).Label = licensed ? "" : FormLoader.ReplacePath(21450);
            mnuContext.GetMenuItem(FormLoader.ReplacePath(20228)).Label = licensed ? "" : FormLoader.ReplacePath(21450);
            VersionsSidebar.UpdateExportLabel(licensed);
            zalrorenHeader.ShowProLabel(licensed);
        }

        /// <summary>
        /// Runs after the license check. Free licenses trigger an update check unless auto-update
        /// is blocked; after a license dialog or registration the flag is reset and the name check
        /// is left to that path, otherwise the two-second name check starts.
        /// </summary>
        private void ActivationResult()
        {
            UpdateLicenseFeatures();

            if (LicenseManager.Instance().FreeLicense)
            {
                if (!controller.GlobalConfiguration.BlockAutoUpdate)
                    Util.CheckForUpdates();
            }
            if (_licenseInteraction)
            {
                _licenseInteraction = false;
                return;
            }

            disposeTimer.Start();
        }

        /// <summary>
        /// Keeps creating a new installation form until CloneContext returns a license; the loop
        /// has no other exit. The license then goes to the manager, features are refreshed and the
        /// name check starts.
        /// </summary>
        private void RequestLicenseKey()
        {
            _licenseInteraction = true;

            IQMPLicenseInstallForm iform = null;
            AuthenticatedLicense license = null;

            while (license == null)
            {
                iform = new IQMPLicenseInstallForm(this);
                license = iform.CloneContext(this, LicenseManager.Instance().KeyLicenseProvider, license);
            }

            LicenseManager.Instance().JoinFunction(false, license);
            UpdateLicenseFeatures();
            disposeTimer.Start();
        }

        /// <summary>
        /// When SortDrive returns both an email and a first name, registration resumes on the
        /// second page; otherwise it starts on the first.
        /// </summary>
        private void FreeActivate()
        {
            _licenseInteraction = true;

            string strEmail, strFirstName, strLastName;
            FreeLicenseManager.Instance().SortDrive(out strEmail, out strFirstName, out strLastName);

            if (!string.IsNullOrEmpty(strEmail) && !string.IsNullOrEmpty(strFirstName))
            {
                RegistrationPage2.InitializeData(strFirstName);    // Contains the activation code
                SetActiveWindow(AppScreen.RegistrationPage2);
            }
            else
            {
                SetActiveWindow(AppScreen.RegistrationPage1);
            }
        }

        /// <summary>
        /// Shows the license message with strType as title and closes the window when bCloseApp is
        /// set; the flag keeps ActivationResult from starting the name check.
        /// </summary>
        private void ErrorOccurred(string strType, string message, bool bCloseApp)
        {
            _licenseInteraction = true;
            Dalvator.Widgets.WPF.ZalrorenMessageBoxResult result = Dalvator.Widgets.WPF.ZalrorenMessageBox.Show(this, message, strType, Dalvator.Widgets.WPF.ZalrorenMessageBoxButton.OK, Dalvator.Widgets.WPF.ZalrorenMessageBoxImage.Information);
            if (bCloseApp)
                Close();
        }

        /// <summary>
        /// Attaches the handlers before flushing queued communicator commands, so flushed commands
        /// reach them, then applies the current login state directly instead of waiting for a
        /// LoginChanged event.
        /// </summary>
        private void SubscribeToCommunicator()
        {
            Lantalix.IQMediaPlayer.Communication.SyvalinClientCommunicator.Instance().LoginChanged += new Lantalix.IQMediaPlayer.Communication.SyvalinClientCommunicator.BoolHandler(communicator_LoginChanged);
            Lantalix.IQMediaPlayer.Communication.SyvalinClientCommunicator.Instance().CommandReceived += new Lantalix.IQMediaPlayer.Communication.SyvalinClientCommunicator.CommandHandler(communicator_CommandReceived);
            Lantalix.IQMediaPlayer.Communication.SyvalinClientCommunicator.Instance().ReplyReceived += new Lantalix.IQMediaPlayer.Communication.SyvalinClientCommunicator.ReplyHandler(communicator_ReplyReceived);
            Lantalix.IQMediaPlayer.Communication.SyvalinClientCommunicator.Instance().FlushCommandQueue();
            communicator_LoginChanged(Lantalix.IQMediaPlayer.Communication.SyvalinClientCommunicator.Instance().IsLoggedIn);
        }

        /// <summary>
        /// Logging in makes a webcam request necessary and asks for the user name, which arrives
        /// later as a username command; logging out clears the flag.
        /// </summary>
        private void communicator_LoginChanged(bool loginStatus)
        {
            _webcamRequestNeeded = loginStatus;
            if (loginStatus)
                Lantalix.IQMediaPlayer.Communication.SyvalinClientCommunicator.Instance().SendGetUserName();
        }

        /// <summary>
        /// Runs on the UI thread. misc commands split at the first '|' unless it is the first
        /// character, so cmd|a|b gives command cmd and parameter a|b. The ReplacePath(35535)
        /// command acknowledges and closes; 35544 and 35563 schedule delete or feedback and start
        /// the close sequence; 35596 forwards its parameter to ConnectedPosisReceived.
        /// </summary>
        private void communicator_CommandReceived(Lantalix.IQMediaPlayer.Communication.SyvalinClientCommunicator.CommandType commandId, string command)
        {
            Dispatcher.Invoke(new Action(() =>
            {
                switch (commandId)
                {
                    case Lantalix.IQMediaPlayer.Communication.SyvalinClientCommunicator.CommandType.misc:
                        string parameter = "";
                        int pos = command.IndexOf('|');
                        if (pos > 0)
                        {
                            parameter = command.Substring(pos + 1);
                            command = command.Substring(0, pos);
                        }
                        if (command == FormLoader.ReplacePath(35535))
                        {
                            Lantalix.IQMediaPlayer.Communication.SyvalinClientCommunicator.Instance().SendAck();
                            CloseProjectFile();
                        }
                        else if (command == FormLoader.ReplacePath(35544))
                        {
                            _isDeleteScheduled = true;
                            CloseProjectAndApp();
                        }
                        else if (command == FormLoader.ReplacePath(35563))
                        {
                            _showFeedback = true;
                            CloseProjectAndApp();
                        }
                        else if (command == FormLoader.ReplacePath(35596))
                        {
                            ConnectedPosisReceived?.Invoke(parameter);
                        }
                        break;
                    case Lantalix.IQMediaPlayer.Communication.SyvalinClientCommunicator.CommandType.config:
                        // Handle configuration commands
                        var fields = command.Split('|');
                        // Config commands are key and value pairs; keys are lower-cased, the first
                        // occurrence wins, and an odd field count discards the whole command.
                        // Example: A|1|b|2|a|3 gives a=1 and b=2.
                        Dictionary<string, string> config = new Dictionary<string, string>();
                        if (fields.Length % 2 == 0)
                        {
                            for (int i = 0; i < fields.Length; i += 2)
                            {
                                if (!config.ContainsKey(fields[i].ToLower()))
                                    config.Add(fields[i].ToLower(), fields[i + 1]);
                            }
                            controller.GlobalConfiguration.UpdateSettings(config);
                        }
                        break;
                    // Replaces the user with the received name and an empty second field, then
                    // updates the player and the breadcrumb.
                    case Lantalix.IQMediaPlayer.Communication.SyvalinClientCommunicator.CommandType.username:
                        controller.CurrentUser = new UserInfo(command, "");
                        mediaPlayer.CurrentUserName = controller.CurrentUser.Name;
                        UpdateBreadcrumb();
                        break;
                }
            }));
        }

        /// <summary>
        /// Only the ReplacePath(29149) reply is handled. A ReplacePath(30248) answer grants the
        /// webcam: the grant is confirmed back, the request flag cleared and the video recorder
        /// armed; any other answer shows WebcamLocked.
        /// </summary>
        private void communicator_ReplyReceived(string command, string parameters)
        {
            Dispatcher.Invoke(new Action(() =>
            {
                if (command == FormLoader.ReplacePath(29149))
                {
                    if (parameters == FormLoader.ReplacePath(30248))
                    {
                        Lantalix.IQMediaPlayer.Communication.SyvalinClientCommunicator.Instance().SendWebcamTaken();
                        _webcamRequestNeeded = false;
                        LoggerService.Logger.Log(Category.GUI, FormLoader.ReplacePath(35625), Severity.verbose, true);
                        mediaPlayer.ArmVideoRecorder();
                    }
                    else
                        Error(Lantalix.IQMediaPlayer.Properties.Resources.WebcamLocked);
                }
            }));
        }

        /// <summary>
        /// Starts an externally requested close. If the player was recording, StopExercise leads to
        /// mediaPlayer_RecordingStopped, which calls CloseProjectAndWindow after storing the
        /// version; otherwise it is called here directly.
        /// </summary>
        private void CloseProjectAndApp()
        {
            _isClosing = true;
            controller.StartBusyTimer();
            bool wasRecording = mediaPlayer.ExerciseStatus == Lantalix.ITF.ExerciseStatus.started_recording;
            mediaPlayer.StopExercise();
            if (!wasRecording)
                CloseProjectAndWindow();
        }

        /// <summary>
        /// Also runs after every recording stop, where it only stops the player unless a delete or
        /// feedback close is scheduled. Feedback goes out at once with fewer than three entries;
        /// with more, the user first picks a version and mediaPlayer_VersionConfirmed sends it.
        /// </summary>
        private void CloseProjectAndWindow()
        {
            mediaPlayer.Stop();
            if (_isDeleteScheduled)
            {
                DeleteProject();
                _isDeleteScheduled = false;
                return;
            }
            if (_showFeedback)
            {
                if (controller.CurrentProject != null)
                {
                    if (controller.CurrentProject.Recordings.Count < 3)
                        SendFeedback();
                    else
                        SelectVersion();
                    _showFeedback = false;
                }
            }
        }

        /// <summary>
        /// Saves only if modified (no Save As while closing), acknowledges, stops the busy timer
        /// and closes the window.
        /// </summary>
        private void DeleteProject()
        {
            SaveProject();
            Lantalix.IQMediaPlayer.Communication.SyvalinClientCommunicator.Instance().SendAck();
            controller.StopBusyTimer();
            CloseProjectFile();
        }

        /// <summary>
        /// While selecting, InitializePlayback also marks each clicked version as chosen.
        /// </summary>
        private void SelectVersion()
        {
            _isSelectVersion = true;
            mediaPlayer.ShowVersionSelection(true);
        }

        /// <summary>
        /// Leaves selection mode and sends feedback for the version now chosen.
        /// </summary>
        private void mediaPlayer_VersionConfirmed(object sender, EventArgs e)
        {
            _isSelectVersion = false;
            mediaPlayer.ShowVersionSelection(false);
            SendFeedback();
        }

        /// <summary>
        /// Copies the chosen version out, acknowledges, stops the busy timer and clears the
        /// modified flag directly before closing the window.
        /// </summary>
        private void SendFeedback()
        {
            StoreProjectCopy();
            Lantalix.IQMediaPlayer.Communication.SyvalinClientCommunicator.Instance().SendAck();
            controller.StopBusyTimer();
            _projectModified = false;
            CloseProjectFile();
        }

        /// <summary>
        /// Writes the chosen version's metadata into its recording file and waits for conversion,
        /// then copies the recording and two sibling files into the project file's folder under a
        /// name built from ReplacePath(21457), that folder and StudentFileName, overwriting older
        /// copies. A failure is logged and the remaining copies are skipped.
        /// </summary>
        private void StoreProjectCopy()
        {
            Recording recording = controller.CurrentProject?.GetChosenRecordedVersion();
            if (recording != null)
            {
                // Send currently selected to local [Projects] folder.
                recording.VersionMetaData.Save(recording.RecordingFile);
                mediaPlayer.WaitForConversion();

                try
                {
                    string path = controller.CurrentProject.ProjectFilePath;
                    // The folder is everything before the last backslash, so D:\proj\a gives
                    // D:\proj.
                    path = path.Substring(0, path.LastIndexOf('\\'));

                    string source = recording.RecordingFile;
                    string dest = string.Format(FormLoader.ReplacePath(21457), path, controller.CurrentProject.Metadata.StudentFileName);

                    File.Copy(source, dest, true);

                    source = source.Substring(0, source.LastIndexOf('.')) + FormLoader.ReplacePath(19478);
                    dest = dest.Substring(0, dest.LastIndexOf('.')) + FormLoader.ReplacePath(19478);
                    File.Copy(source, dest, true);

                    // The second sibling name comes from swapping the ReplacePath(19478) suffix
                    // for ReplacePath(19467) in both paths.
                    source = source.Replace(FormLoader.ReplacePath(19478), FormLoader.ReplacePath(19467));
                    dest = dest.Replace(FormLoader.ReplacePath(19478), FormLoader.ReplacePath(19467));
                    File.Copy(source, dest, true);
                }
                catch (Exception ex)
                {
                    LoggerService.Logger.Log(Category.GUI, ex, FormLoader.ReplacePath(21472), true);
                }
            }
        }

        /// <summary>
        /// Pauses the UI thread 500 ms and then closes the window, which still runs Window_Closing;
        /// exceptions are logged.
        /// </summary>
        private void CloseProjectFile()
        {
            try
            {
                System.Threading.Thread.Sleep(500);
                this.Close();
            }
            catch (Exception ex)
            {
                LoggerService.Logger.Log(Category.GUI, ex, FormLoader.ReplacePath(21539), true);
            }
        }

        /// <summary>
        /// Shows the sidebar item at index. A request for the index still waiting on video
        /// processing is ignored, and any other request cancels that deferred playback. An empty
        /// new-version item enters Perform and stops the player; a recorded version enters
        /// PerformPlayback and plays at its Position. With nothing pending the pending index is -1,
        /// so a request for -1 returns at once.
        /// </summary>
        private void InitializePlayback(int index)
        {
            if (index == _pendingPlaybackIndex)
                return;

            _playbackPending = false;

            VersionListItem item = VersionsSidebar.GetVersionItem(index);
            if (item != null)
            {
                // Update the sidebar
                VersionsSidebar.SelectVersion(item.Index);

                // Show the 'new version' UI or start playing the selected version
                if (item.IsNewVersion)
                {
                    SetActiveWindow(AppScreen.Perform);
                    SetSelectedMediaFile(false);
                    mediaPlayer.Stop();
                }
                else
                {
                    SetActiveWindow(AppScreen.PerformPlayback);
                    mediaPlayer.InitializePlayback(item.Recording.Position, true);
                }

                if (_isSelectVersion)
                {
                    SelectProjectFile(item.Recording.Position);
                }
            }
        }

        /// <summary>
        /// Only recorded versions with metadata can become the chosen version.
        /// </summary>
        private void VersionsSidebar_VersionChosenChanged(int index)
        {
            VersionListItem item = VersionsSidebar.GetVersionItem(index);
            if (item != null)
            {
                if (item.Recording != null && item.Recording.VersionMetaData != null)
                    SelectProjectFile(item.Recording.Position);
            }
        }

        /// <summary>
        /// Chooses the version, marks the project modified and tells the player about the
        /// selection.
        /// </summary>
        private void SelectProjectFile(int version)
        {
            controller.CurrentProject?.ChooseRecordedVersion(version);
            ModifyProject(true);
            mediaPlayer.VersionSelected();
        }

        private void VersionsSidebar_VersionExportClicked(int index)
        {
            VersionListItem item = VersionsSidebar.GetVersionItem(index);
            if (item != null)
            {
                if (item.Recording != null)
                    ExportRecording(item.Recording);
            }
        }

        /// <summary>
        /// Deleting the selected item first moves to the next item, wrapping to 0 (with four items
        /// deleting 3 plays 0), or reinitializes the current selection without autoplay when it is
        /// the only item. A recorded version is then removed at index + 1, since sidebar items
        /// start at Recordings[1], and a chosen version is ensured.
        /// </summary>
        private void VersionsSidebar_VersionDeleteClicked(int index)
        {
            VersionListItem item = VersionsSidebar.GetVersionItem(index);
            if (item != null)
            {
                if (item.IsSelected)
                {
                    if (VersionsSidebar.GetVersionItemCount() == 1)
                    {
                        SetSelectedMediaFile(false);
                    }
                    else
                    {
                        int newIndex = index + 1;
                        if (newIndex >= VersionsSidebar.GetVersionItemCount())
                            newIndex = 0;
                        InitializePlayback(newIndex);
                    }
                }

                if (item.Recording != null && item.Recording.VersionMetaData != null)
                {
                    MediaProject project = controller.CurrentProject;
                    if (project != null)
                    {
                        bool b = project.RemoveRecordedVersion(index + 1);
                    }
                    EnsureChosenVersion();
                    UpdateBreadcrumb();
                }
                ModifyProject(true);
            }
        }

        /// <summary>
        /// Normalizes a version's audio with FFMpeg under the wait cursor while the player hides
        /// that version. A gain above 1 is also applied to the ReplacePath(19478) sibling if it
        /// exists and marks the project modified. Errors are logged, and playback is reinitialized
        /// and the cursor reset whether or not normalizing succeeded.
        /// </summary>
        private async void VersionsSidebar_VersionNormalizeClicked(int index)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                VersionListItem item = VersionsSidebar.GetVersionItem(index);

                string audio_file_path = item.Recording.RecordingFile;
                mediaPlayer.HideFor(item.Recording.Position);
                double gain = await FFMpegExe.Normalize(audio_file_path);
                if (gain > 1)
                {
                    string audio_file_no_extension = audio_file_path.Substring(0, audio_file_path.LastIndexOf('.')) + FormLoader.ReplacePath(19478);
                    if (System.IO.File.Exists(audio_file_no_extension))
                    {
                        AudioMetadata.ApplyGain(audio_file_no_extension, 1, gain);
                    }

                    ModifyProject(true);

                }
            }
            catch (Exception ex)
            {
                LoggerService.Logger.Log(Category.FFMPEG, ex, "Exception in normalize process", true);
            }
            InitializePlayback(index);
            Mouse.OverrideCursor = Cursors.Arrow;
        }

        /// <summary>
        /// The player passes the new file path as sender. The new version is added, chosen and
        /// given a sidebar item, and CloseProjectAndWindow then completes any close that was
        /// waiting on this recording.
        /// </summary>
        private void mediaPlayer_RecordingStopped(object sender, List<RecordingSlice> recSegments)
        {
            Recording newRec = controller.CurrentProject?.AddRecordedVersion((string)sender, VersionsSidebar.GetVersionItemCount(), recSegments);
            controller.CurrentProject?.ChooseRecordedVersion(newRec.Position);
            ModifyProject(true);
            UpdateBreadcrumb();
            int itemIndex = VersionsSidebar.AddVersionItem(newRec);

            // While video is still processing, the pending index is the new item, so the next
            // InitializePlayback returns at once; otherwise the pending index is -1 and playback
            // starts now.
            _playbackPending = _processingVideoRecording;
            _pendingPlaybackIndex = _playbackPending ? itemIndex : -1;
            InitializePlayback(itemIndex);
            CloseProjectAndWindow();
        }

        /// <summary>
        /// When processing ends the pending index is cleared before InitializePlayback, so its
        /// guard no longer blocks, and playback happens only if no other selection cancelled it
        /// meanwhile.
        /// </summary>
        private void mediaPlayer_ProcessingVideoRecording(object sender, bool started)
        {
            Dispatcher.Invoke(new Action(() =>
            {
                _processingVideoRecording = started;
                if (!started)
                {
                    int pendingIndex = _pendingPlaybackIndex;
                    _pendingPlaybackIndex = -1;
                    if (_playbackPending)
                        InitializePlayback(pendingIndex);
                }
            }));
        }

        /// <summary>
        /// Both headers are disabled while recording runs and enabled again for every other status.
        /// </summary>
        private void mediaPlayer_ExerciseStatusChanged(Lantalix.ITF.ExerciseStatus status)
        {
            VersionsSidebar.SetRecordingState(status);
            brdProjectHeader.IsEnabled = status != Lantalix.ITF.ExerciseStatus.started_recording;
            zalrorenHeader.IsEnabled = status != Lantalix.ITF.ExerciseStatus.started_recording;
        }

        private void VersionsSidebar_NewRecordingClicked(object sender, EventArgs e)
        {
            SelectLastVersion();
        }

        /// <summary>
        /// Appends an empty new-version slot to the sidebar and selects it, which enters Perform
        /// ready to record.
        /// </summary>
        private void SelectLastVersion()
        {
            int itemIndex = VersionsSidebar.AddVersionItem(null);
            InitializePlayback(itemIndex);
        }

        /// <summary>
        /// When no recorded version is chosen, the last entry is chosen; with four entries that is
        /// ChooseRecordedVersion(3).
        /// </summary>
        private void EnsureChosenVersion()
        {
            Recording recSelected = controller.CurrentProject?.GetChosenRecordedVersion();
            if (recSelected == null)
                controller.CurrentProject?.ChooseRecordedVersion(controller.CurrentProject.Recordings.Count - 1);
        }
    }
}
