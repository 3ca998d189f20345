/*
 * Holds the player's global settings, namely the log threshold and the auto-update block flag,
 * which the ConfigData base reads from and writes to IQMediaPlayer.konf through the readValues and
 * storeValues overrides. Creating an instance applies the stored log threshold to the logger.
 * UpdateSettings applies values passed in as key/value pairs and saves the file only when
 * something changed.
 */
using System;
using System.Collections.Generic;
using System.Xml;

using Lantalix.Common;
using Lantalix.Util.Logging;

namespace Lantalix.IQMediaPlayer
{
    public class GlobalConfig : ConfigData
    {
        #region Private Fields

        private Severity _logLevel;
        private bool _blockAutoUpdate = false;

        #endregion Private Fields

        #region Construction / Deconstruction

        public GlobalConfig() : base( "IQMediaPlayer.konf", true )
        {
            // Runs after the base constructor, so the log threshold from the file, or error by
            // default, is applied as soon as the config is created.
            LoggerService.Logger.SetSeverityThreshold( LogLevel );
        }

        #endregion Construction / Deconstruction

        #region Properties

        public Severity LogLevel
        {
            get { return _logLevel; }
            set { _logLevel = value; }
        }

        public bool BlockAutoUpdate
        {
            get { return _blockAutoUpdate; }
            set { _blockAutoUpdate = value; }
        }

        #endregion Properties

        #region Methods overrides

        protected override bool readValues( XmlNode root )
        {
            bool bOK = true;

            // Each read falls back to its default when the key is missing. bOK turns false if any
            // read reports failure, yet every read still runs because readValue is evaluated
            // before the && bOK.
            bOK = readValue<Severity>( root, "LogLevel", ref _logLevel, Severity.error ) && bOK;
            bOK = readValue<bool>( root, "BlockAutoUpdate", ref _blockAutoUpdate, false ) && bOK;

            //Obsolete
            Int32 sampleFreq = 0;
            // When the obsolete AVSampleFreq key is present, a MediaConfig is built over the same
            // file and the method reports false.
            if ( readValue<Int32>( root, "AVSampleFreq", ref sampleFreq, 22050 ) )
            {
                new Media.MediaConfig( "IQMediaPlayer.konf" );
                bOK = false;
            }

            return bOK;
        }

        protected override void storeValues( XmlDocument doc, XmlElement root )
        {
            // Only these two keys are written, so AVSampleFreq is not stored back.
            storeValue( doc, root, "LogLevel", _logLevel );
            storeValue( doc, root, "BlockAutoUpdate", _blockAutoUpdate );
        }

        #endregion Methods overrides

        #region Public Methods

        public void UpdateSettings( Dictionary<string, string> configSettings )
        {
            bool save = false;
            foreach ( string key in configSettings.Keys )
            {
                switch ( key )
                {
                    // This one key does two things. It sets the block flag if it is not set yet,
                    // and if its value parses as a Severity it also replaces the log threshold.
                    // Example: the value "debug" with the current level at error changes both and
                    // marks the file for saving.
                    case "<block auto update key>":
                        if ( !_blockAutoUpdate )
                        {
                            _blockAutoUpdate = true;
                            save = true;
                        }
                        if ( Enum.TryParse<Severity>( configSettings[key], out Severity parsedLevel ) )
                        {
                            if ( parsedLevel != _logLevel )
                            {
                                _logLevel = parsedLevel;
                                LoggerService.Logger.SetSeverityThreshold( _logLevel );
                                save = true;
                            }
                        }
                        break;
                    default:
                        // Unknown keys are ignored.
                        break;
                }
            }
            if ( save )
            {
                // The file is written once, at the end, and only if a value changed; the result is
                // not checked.
                bool OK = SaveData();
            }
        }
        #endregion Public Methods
    }
}
