/*
 * Collects a student name and a session ID, and reports the Back and Start Session buttons to the
 * host through BackClicked and StartSessionClicked. Each user edit of either box rechecks both
 * inputs to enable or disable the Start Session button, except during construction.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Lantalix.IQMediaPlayer.GUILayer
{
    /// <summary>
    /// Interaction logic for JoinClassPage.xaml
    /// </summary>
    public partial class JoinClassPage : UserControl
    {
        #region EVENTS
        public event EventHandler BackClicked;
        public event EventHandler StartSessionClicked;
        #endregion

        #region PRIVATE FIELDS
        /// <summary>
        /// True only while the constructor runs, so TextChanged events raised by loading the XAML
        /// do not reach EnableOrDisableConnectButton before every control exists.
        /// </summary>
        private bool _suppressEvents;
        #endregion

        #region CONSTRUCTION
        public JoinClassPage()
        {
            _suppressEvents = 
                true; // SUPPRESS EVENTS FIRED AS A RESULT OF LOADING THE XAML !!! INDIVIDUAL CONTROL BEHAVIOUR IN "LOADED" HANDLERS

            InitializeComponent();

            InitializeResources();

            _suppressEvents = false;
        }
        #endregion

        #region RESOURCES MANAGEMENT
        public void InitializeResources ( )
        {
        }
        #endregion

        #region PUBLIC ACCESSORS
        /// <summary>
        /// Return the raw box text with no trimming or checks, so reading them at any time other
        /// than an enabled Start Session click can give an empty or wrong-length ID.
        /// </summary>
        public string StudentName => txtName.Text;
        public string SessionID => txtSessionID.Text;
        #endregion

        #region EVENT HANDLERS
        private void btnStartSession_Click ( object sender, RoutedEventArgs e )
        {
            StartSessionClicked?.Invoke(this, EventArgs.Empty);
        }

        private void btnBack_Click ( object sender, RoutedEventArgs e )
        {
            BackClicked?.Invoke(this, EventArgs.Empty);
        }

        private void txtName_TextChanged ( object sender, RoutedEventArgs e )
        {
            if (_suppressEvents)
                return; // NO PROCESSING DUE TO PROGRAMMATIC CHANGES

            EnableOrDisableConnectButton();
        }

        private void txtSessionID_TextChanged ( object sender, RoutedEventArgs e )
        {
            if (_suppressEvents)
                return; // NO PROCESSING DUE TO PROGRAMMATIC CHANGES

            EnableOrDisableConnectButton();
        }
        #endregion

        #region IMPLEMENTATION
        private void EnableOrDisableConnectButton ( )
        {
            // The button is enabled only for a non-empty name and a session ID of exactly seven
            // characters. For example, name "Ann" with ID "AB12345" enables it, while ID "AB1234"
            // or an empty name disables it. Spaces count as characters.
            btnStartSession.IsEnabled = string.IsNullOrEmpty(txtName.Text) == false
                                     && string.IsNullOrEmpty(txtSessionID.Text) == false
                                     && txtSessionID.Text.Length == 7;
        }
        #endregion
    }
}
