/*
 * Starts the player as a single instance. The first launch shows a splash screen, sets up logging,
 * settings, culture and the working folder, reads an optional -port value from the command line,
 * builds the Controller with its main window, and runs the WPF message loop. The port found there,
 * or DefaultPort, goes to the shared SyvalinClientCommunicator before the window is shown. After
 * Run returns, the communicator, the logger, the log files, the license manager and the
 * single-instance guard are released in that order. FindJavaHostPort reads a port from the command
 * line of a java process in the same session by parsing wmic output.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;

using Microsoft.Shell;

using Lantalix.Common;
using Lantalix.ITF;
using Lantalix.IQMediaPlayer.Communication;
using Lantalix.IQMediaPlayer.Licensing;
using Lantalix.IQMediaPlayer.Properties;
using Lantalix.Media;
using Lantalix.Util.Logging;

namespace Lantalix.IQMediaPlayer
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : ISingleInstanceApp
    {
        #region Private Fields

        /// <summary>
        /// Port used when the command line gives none or gives one that does not parse; it is also
        /// the lowest port FindJavaHostPort accepts.
        /// </summary>
        private const int DefaultPort = 8579;
        /// <summary>
        /// Width of the accepted range above DefaultPort, so FindJavaHostPort accepts 8579 to 8679
        /// inclusive.
        /// </summary>
        private const int MaxPortLookup = 100;

        #endregion Private Fields

        #region Public Methods

        [STAThread]
        private static void Main( string[] startupArgs )
        {
            // Only the first instance runs the body below; when this returns false, Main ends
            // without showing anything.
            if ( SingleInstance<App>.InitializeAsFirstInstance( "IQMediaPlayer" ) )
            {
                SplashScreen sc = new SplashScreen("IQMPSplash.png");
                // Passing true lets WPF close the splash on its own once the application has
                // loaded.
                sc.Show(true);

                Lantalix.Common.Global.SetApplicationType(MainApplicationType.IQMP);
                Lantalix.Common.Global.VideoExtension = ".mp4";

                //Logger ...
                bool bLogOk = Lantalix.Common.Global.InitializeLogging();

                // The error threshold is set only when logging started; GlobalConfig's constructor
                // sets it again from the config file a few lines later.
                if ( bLogOk )
                {
                    LoggerService.Logger.SetSeverityThreshold(Severity.error);
                }

                //Settings ...
                if ( Lantalix.IQMediaPlayer.Properties.Settings.Default.UpdateSettings )
                {
                    // The flag is cleared and saved right after the upgrade, so the upgrade runs
                    // once.
                    Settings.Default.Upgrade();
                    Settings.Default.UpdateSettings = false;
                    Settings.Default.Save();
                }

                GlobalConfig gc = new GlobalConfig();
                MediaConfig mc = new MediaConfig();
                string strWorkingDir = "";
                bool bDirOk = Util.CheckWorkingDir( out strWorkingDir );

                string language = Settings.Default.Language;
                // On first run the current culture name is stored, so later runs keep that
                // language even if the system culture changes.
                if ( string.IsNullOrWhiteSpace( language ) )
                {
                    language = Thread.CurrentThread.CurrentCulture.Name;
                    Settings.Default.Language = language;
                    Settings.Default.Save();
                }

                Thread.CurrentThread.CurrentCulture = CultureInfo.CreateSpecificCulture( language );
                // The UI culture follows the culture, so resource strings load in the chosen
                // language.
                Thread.CurrentThread.CurrentUICulture = Thread.CurrentThread.CurrentCulture;

                // skip first element
                List<string> args = new List<string>( Environment.GetCommandLineArgs() );
                if ( args.Count > 0 )
                {
                    // Element 0 is the program path, so only the real arguments remain.
                    args.RemoveAt( 0 );
                }

                int nPort = 0;

                int portIndex = args.IndexOf( "-port" );
                // A value exists only if -port is not the last argument. Example: "-port 8600
                // a.mpp" gives index 0 and value "8600", while "a.mpp -port" gives no value.
                bool hasPortValue = portIndex > -1
                                && portIndex < args.Count - 1;

                if ( hasPortValue )
                {
                    // A non-numeric value leaves nPort at 0, which falls back to DefaultPort
                    // below, while hasPortValue stays true.
                    int.TryParse( args[portIndex + 1], out nPort );
                }

                if ( args.Count > 0 )
                {
                    string strLog = string.Join( " ", args );
                    LoggerService.Logger.Log( Category.CONFIG, "Commandline arguments: " + strLog, Severity.debug, true );
                }

                // hasPortValue is passed as the launched-from-IQ flag, so any -port followed by a
                // value marks this launch as coming from IQ.
                Controller controller = new Controller( gc, mc, strWorkingDir, bDirOk, hasPortValue );

                App app = new App();
                // The process exits when the main window closes, even if other windows are still
                // open.
                app.ShutdownMode = ShutdownMode.OnMainWindowClose;

                app.InitializeComponent();
                // The Controller built its MainWindow in its constructor, and that window becomes
                // the app's main window here.
                app.MainWindow = controller.View;

                // Create a connection with IQ on the specified port. This port is given in the commandline arguments when IQ launches IQMP.
                SyvalinClientCommunicator.Instance().Port = nPort != 0 ? nPort : DefaultPort;

                ( ( MainWindow )app.MainWindow ).Show( args );

                // Blocks until shutdown; the exit code is not used after this.
                int exit = app.Run();

                // Teardown runs only after the message loop has ended.
                SyvalinClientCommunicator.Instance().Dispose();
                LoggerService.Logger.Dispose();

                if ( bLogOk )
                {
                    Global.CleanupLogging();
                }

                LicenseManager.Instance().Dispose();

                // Terminate instance
                SingleInstance<App>.Cleanup();
            }
        }

        /// <summary>
        /// Receives the arguments of a later launch and opens them as a project in the running
        /// window; it returns true even when there is no MainWindow.
        /// </summary>
        public bool SignalExternalCommandLineArgs( IList<string> args )
        {
            MainWindow wnd = MainWindow as MainWindow;
            if ( null != wnd )
            {
                wnd.ShowProject( args );
            }
            return true;
        }

        #endregion Public Methods

        #region Private methods

        /// <summary>
        /// Look up the port given on the command line of a running Java process of the current session
        /// </summary>
        /// <returns>
        /// 0 if no port was found, otherwise the negotiated port
        /// </returns>
        private static int FindJavaHostPort()
        {
            // Stays 0 unless a matching row is found, and 0 is the value reported when no host is
            // running.
            int negotiatedPort = 0;
            List<int> javaPIDs = new List<int>();
            try
            {
                int sessionID = Process.GetCurrentProcess().SessionId;
                foreach ( var process in Process.GetProcessesByName( "java" ) )
                {
                    // Only java processes in this user's session count, so a host belonging to
                    // another session is ignored.
                    if ( process.SessionId != sessionID )
                        continue;

                    javaPIDs.Add( process.Id );
                }

                if ( javaPIDs.Count > 0 )
                {
                    // Identify the port in the command line
                    using ( Process process = new Process() )
                    {
                        var startinfo = new ProcessStartInfo();
                        startinfo.Arguments = "process where \"name like '%java%'\"";
                        startinfo.FileName = "wmic";
                        startinfo.UseShellExecute = false;
                        startinfo.CreateNoWindow = true;
                        startinfo.RedirectStandardInput = true;
                        startinfo.RedirectStandardOutput = true;
                        startinfo.RedirectStandardError = true;
                        process.StartInfo = startinfo;
                        process.Start();
                        process.StandardInput.Close();

                        StreamReader Output = process.StandardOutput;
                        StreamReader Error = process.StandardError;

                        // Both streams are read to the end before parsing, and the joined text is
                        // split into rows on "\r\r\n".
                        string[] Tmp = Regex.Split( Output.ReadToEnd() + Error.ReadToEnd(), "\r\r\n" );
                        foreach ( string line in Tmp )
                        {
                            // Columns are taken as separated by five spaces; column 1 must be the
                            // executable name and column 2 holds its command line.
                            string[] parts = Regex.Split( line, @"     " );

                            if ( parts.Length <= 4
                                || ( !parts[1].Equals( "java.exe" )
                                && !parts[1].Equals( "javaw.exe" ) ) )
                            {
                                continue;
                            }

                            // A row without ':' or with too few columns throws inside this block
                            // and is skipped.
                            try
                            {
                                // Strips everything before "SYVALIN", so the text after the first
                                // ':' is read as the port.
                                string arg = Regex.Replace( parts[2], "^.*(SYVALIN)", "$1" );

                                string[] opts = arg.Split( ':' );

                                int port;
                                // The text after the first ':' must parse fully as an int between
                                // DefaultPort and DefaultPort + MaxPortLookup. For "SYVALIN:8581",
                                // opts[1] is "8581", which is accepted.
                                if ( int.TryParse( opts[ 1 ], out port ) && port >= DefaultPort && port <= DefaultPort + MaxPortLookup )
                                {
                                    int pid;
                                    // The process id is read from column 4 for java.exe rows and
                                    // from column 5 for javaw.exe rows, and it must be one of the
                                    // java processes collected above.
                                    if ( int.TryParse( parts[ ( parts[ 1 ] == "java.exe" ? 4 : 5 ) ], out pid ) && javaPIDs.Contains( pid ) )
                                    {
                                        negotiatedPort = port;
                                        // The first matching row wins.
                                        break;
                                    }
                                }
                            }
                            catch
                            {
                                // invalid out args
                            }
                        }
                    }
                }
            }
            catch ( Exception e )
            {
                // Any failure, including wmic failing to start, is logged and 0 is returned.
                LoggerService.Logger.Log( Category.COMM, e, "No interactee found, running in standalone version", true );
            }

            return negotiatedPort;
        }

        #endregion Private methods
    }
}
