/*
 * A single shared instance checks licensing on a background thread and reports the outcome through
 * events. CheckLicense starts a thread that resets the status flags and, when an ActivationCode is
 * set, first tries to order a key. It then asks KeyLicenseProvider for the license. A valid
 * license sets LicenseOK and starts the Syvalin login. A missing one either raises
 * LicenseKeyRequest or falls back to FreeLicenseManager, whose result picks a request event, an
 * error report or a background refresh loop. LicenseChecked marks the end of a check, and Cleanup
 * stops the refresh loop and the check thread.
 */
using System;
using System.Threading;
using System.ComponentModel;
using Infralution.Licensing.WPF;
using IQMP;
using Lantalix.Util.Logging;

namespace Lantalix.IQMediaPlayer.Licensing
{
    /// <summary>
    /// Relative module    : IQPRO+
    /// Description        : Wrapper around InEvaluationMode (licensing & purchasing)
    /// </summary>
    public class LicenseManager
    {
        // Object iterating licensing threads via lock.
        private static readonly object syncRoot = new object();

        // Singleton object construction variable
        private static volatile LicenseManager instance;

        // Threaded object control variables.
        private Thread checkThread;

        // Ongoing thread process controller.
        private volatile bool refreshRunning;

        /// <summary>
        /// Backing fields for the properties and events below. The events are raised from the check
        /// thread, not the UI thread, so handlers must marshal any UI work themselves.
        /// </summary>
        private MenuInfo keyLicenseProvider;
        private AuthenticatedLicense keyLicense;
        private bool inEvaluationMode;
        private bool freeLicense;
        private bool licenseOK;
        private string activationCode;
        private ErrorHandler errorOccurred;
        private EventHandler licenseChecked;
        private EventHandler licenseKeyRequest;
        private EventHandler freeLicenseKeyRequest;

        // Object constructor.
        private LicenseManager ( )
        {
            // Errors from both the provider and FreeLicenseManager are funnelled into
            // OnErrorOccurred, so ErrorOccurred subscribers see failures from either source.
            KeyLicenseProvider = new MenuInfo();
            KeyLicenseProvider.lastLine += OnErrorOccurred;
            FreeLicenseManager.Instance().ErrorOccurred += OnErrorOccurred;
        }

        // Threaded OKIT licensing object
        internal MenuInfo KeyLicenseProvider
        {
            get { return keyLicenseProvider; }
            private set { keyLicenseProvider = value; }
        }

        // Integrated IQMP license.
        internal AuthenticatedLicense KeyLicense
        {
            get { return keyLicense; }
            private set { keyLicense = value; }
        }

        // Indicating that no entry testing.
        public bool InEvaluationMode
        {
            get { return inEvaluationMode; }
            private set { inEvaluationMode = value; }
        }

        // Indicating free test.
        public bool FreeLicense
        {
            get { return freeLicense; }
            private set { freeLicense = value; }
        }

        // Indicating a new licence.
        public bool LicenseOK
        {
            get { return licenseOK; }
            private set { licenseOK = value; }
        }

        // Key when licensing.
        public string ActivationCode
        {
            // Must be set before CheckLicense for the key-ordering step to run. When it is null or
            // empty, the thread only checks for an existing license.
            get { return activationCode; }
            set { activationCode = value; }
        }

        // Activation code with all but the last characters hidden, for logging.
        private string MaskedActivationCode
        {
            get
            {
                // Keeps only the last four characters. "ABCD1234" becomes "****1234", "XYZ"
                // becomes "***", and null becomes an empty string.
                string code = ActivationCode ?? string.Empty;
                return code.Length <= 4
                    ? new string('*', code.Length)
                    : new string('*', code.Length - 4) + code.Substring(code.Length - 4);
            }
        }

        // Activity monitor for licensing errors or negotiations.
        public event ErrorHandler ErrorOccurred
        {
            // Explicit accessors store handlers in the private delegate fields, so the thread can
            // raise them with a null-conditional call.
            add { errorOccurred = (ErrorHandler)Delegate.Combine(errorOccurred, value); }
            remove { errorOccurred = (ErrorHandler)Delegate.Remove(errorOccurred, value); }
        }

        // License activity monitoring event.
        public event EventHandler LicenseChecked
        {
            add { licenseChecked = (EventHandler)Delegate.Combine(licenseChecked, value); }
            remove { licenseChecked = (EventHandler)Delegate.Remove(licenseChecked, value); }
        }

        // Request event, license validation services.
        public event EventHandler LicenseKeyRequest
        {
            add { licenseKeyRequest = (EventHandler)Delegate.Combine(licenseKeyRequest, value); }
            remove { licenseKeyRequest = (EventHandler)Delegate.Remove(licenseKeyRequest, value); }
        }

        // Author event, request licensing service.
        public event EventHandler FreeLicenseKeyRequest
        {
            add { freeLicenseKeyRequest = (EventHandler)Delegate.Combine(freeLicenseKeyRequest, value); }
            remove { freeLicenseKeyRequest = (EventHandler)Delegate.Remove(freeLicenseKeyRequest, value); }
        }

        // Global instance object at runtime.
        public static LicenseManager Instance ()
        {
            // Double-checked locking: the volatile field allows a lock-free read once the instance
            // exists, and the second test inside the lock stops two threads from both constructing
            // it.
            if (instance == null)
            {
                lock (syncRoot)
                {
                    if (instance == null)
                    {
                        instance = new LicenseManager();
                    }
                }
            }
            return instance;
        }

        //Object destructor.
        ~LicenseManager ( )
        {
            Cleanup();
        }

        // Purge memory links.
        public void Dispose ( )
        {
            Cleanup();
        }

        // Clear licensing object properties.
        private void Cleanup ()
        {
            // Clearing the flag first lets a running RefreshKeyWorker leave its sleep and refresh
            // loops. The check thread is aborted before the provider's AddControl is called.
            refreshRunning = false;
            AbortCheckThread();

            // Clear licensing object properties.
            if (KeyLicenseProvider != null)
            {
                KeyLicenseProvider.AddControl();
            }
        }

        // Communication error occurred
        private void OnErrorOccurred ( string message, string caption = "ERROR", bool isError = false )
        {
            errorOccurred?.Invoke(message, caption, isError);
        }

        // Entry point for active licencing or license check object instance.
        public void CheckLicense ( bool launchedFromInterpreterQ )
        {
            // start Check License thread
            checkThread = new Thread(CheckLicenseThread);
            // The bool is boxed into the thread's start argument and unboxed in
            // CheckLicenseThread. The call returns at once; the outcome arrives through
            // LicenseChecked and the other events.
            checkThread.Start(launchedFromInterpreterQ);
        }


        // Abort license check thread
        private void AbortCheckThread()
        {
            // Shares syncRoot with Instance, so aborting and clearing the thread reference cannot
            // interleave with another abort.
            lock (syncRoot)
            {
                if (checkThread != null)
                {
                    checkThread.Abort();
                    checkThread = null;
                }
            }
        }

        // Thread activation code IQMP
        private void CheckLicenseThread ( object state )
        {
            // All three flags are reset at the start, so a handler reading them before
            // LicenseChecked fires sees false rather than the previous check's result.
            bool launchedFromInterpreter = (bool)state;

            LicenseOK = false;
            FreeLicense = false;
            InEvaluationMode = false;

            try
            {
                // With an activation code, a key is ordered only when the provider returns no
                // license yet. The provider is then queried again in every case, so a successful
                // order is picked up by the next check.
                if (!string.IsNullOrEmpty(ActivationCode))
                {
                    // order based on activation code given as file argument
                    KeyLicense = KeyLicenseProvider.EditMenu();
                    if (KeyLicense == null)
                    {
                        LoggerService.Logger.Log(Category.LICENSE, FormLoader.ReplacePath(32069), Severity.verbose, true);
                        OrderLicenseKey();
                    }
                }

                // check the licence - this will fail if the licence is no longer valid
                KeyLicense = KeyLicenseProvider.EditMenu();

                // A null result means no usable license. The launchedFromInterpreter argument
                // chooses between asking the host for a key and trying the free-license path.
                if (KeyLicense == null)
                {
                    if (launchedFromInterpreter)
                    {
                        // only show message if launched from media player
                        licenseKeyRequest?.Invoke(this, EventArgs.Empty);
                    }
                    else
                    {
                        // Check if no free license key is present
                        FreeLicenseManager.LicenseCheckResult j = FreeLicenseManager.Instance().CopySolution();
                        // Exactly one outcome per result: no_key asks for a free key, invalid_key
                        // and blocked report errors, and valid_key marks the license as good and
                        // then looks for a server message. Any other value does nothing.
                        switch (j)
                        {
                            case FreeLicenseManager.LicenseCheckResult.no_key: // no license key
                                    freeLicenseKeyRequest?.Invoke(this, EventArgs.Empty);
                                    break;
                            case FreeLicenseManager.LicenseCheckResult.invalid_key: // invalid key registered
                                    errorOccurred?.Invoke(FormLoader.ReplacePath(32182), FormLoader.ReplacePath(31194), true);
                                    break;
                            case FreeLicenseManager.LicenseCheckResult.blocked: // unable to register license
                                    errorOccurred?.Invoke(FormLoader.ReplacePath(31107), FormLoader.ReplacePath(31194), true);
                                    break;
                            // The flags are set before the message lookup, so the free license
                            // still counts as valid even when that lookup fails.
                            case FreeLicenseManager.LicenseCheckResult.valid_key:
                                    LicenseOK = true;
                                    FreeLicense = true;

                                // acquire global message
                                string message;
                                // A message starting with the first prefix is shown as a non-error
                                // notice, and one starting with the second as an error. Each has a
                                // fixed number of leading characters removed. Any other message
                                // starts the periodic refresh worker.
                                if (!FreeLicenseManager.Instance().RemoveCommand(out message))
                                {
                                        errorOccurred?.Invoke(FormLoader.ReplacePath(31107), FormLoader.ReplacePath(31194), true);
                                    }
                                else
                                {
                                        if (message.StartsWith(FormLoader.ReplacePath(32261)))
                                        {
                                            // annoucement
                                            errorOccurred?.Invoke(message.Substring(7), FormLoader.ReplacePath(32276), false);
                                        }
                                        else
                                        {
                                            if (message.StartsWith(FormLoader.ReplacePath(32285)))
                                            {
                                                // warning
                                                errorOccurred?.Invoke(message.Substring(16), FormLoader.ReplacePath(32276), true);
                                            }
                                            else
                                            {
                                            // Set before the worker starts so its loops run. Only
                                            // Cleanup clears it again.
                                            refreshRunning = true;
                                            BackgroundWorker bw = new BackgroundWorker();
                                            bw.DoWork += RefreshKeyWorker;
                                            bw.RunWorkerAsync();
                                            }
                                    }
                                }
                                break;
                        }
                    }
                }
                else
                {
                    // A license that exists but is not Valid leaves LicenseOK false and raises no
                    // request or error event. Only LicenseChecked reports it.
                    if (KeyLicense.Status == AuthenticatedLicenseStatus.Valid)
                    {
                        LoggerService.Logger.Log(Category.LICENSE, FormLoader.ReplacePath(32318), Severity.verbose, true);
                        LicenseOK = true;

                        // The Syvalin connection is started only on this paid-license path, not
                        // for a free license.
                        KeyLicenseProvider.DisposeDialog(KeyLicense);

                        // IQMP2-1031 Start connecting to SyvaLin server
                        Communication.SyvalinClientCommunicator.Instance().ConnectAndLogin();
                    }
                }
            }
            catch (ThreadAbortException)
            {
                /* ignore this */
            }
            catch (Exception f)
            {
                // Other exceptions are logged, and the flags keep whatever was set before the
                // failure. A ThreadAbortException is re-raised by the runtime at the end of its
                // catch block, so an aborted check ends without raising LicenseChecked.
                LoggerService.Logger.Log(Category.LICENSE, f, FormLoader.ReplacePath(32387), true);
            }
            // emit license check event
            licenseChecked?.Invoke(this, EventArgs.Empty);
        } // Thread


        // Orders a new license key from the server.
        private void OrderLicenseKey ()
        {
            // Throbber event animation started.
            KeyLicenseProvider.BatchBuildToolbar(FormLoader.ReplacePath(32438));

            // The first wait is the current millisecond times five, from 0 to 4995 ms. For
            // example, at 300 ms past the second it waits 1500 ms, which spreads out simultaneous
            // requests.
            int a = DateTime.Now.Millisecond * 5;
            int b = 3;
            // At most three attempts, with 2000 ms before each retry. Setting b to 0 ends the loop
            // early.
            while (b > 0)
            {
                b--;
                // wait a variable amount of time
                Thread.Sleep(a);

                // Next Timeout 
                a = 2000;
                // A license accepted by ReplaceStore is passed to TestReference and stops the
                // retries. A rejected one is logged with the masked code and retried.
                try
                {
                    // set the authentication
                    AuthenticatedLicense l = KeyLicenseProvider.OrderPane(ActivationCode);

                    // check for a valid license key.
                    if (KeyLicenseProvider.ReplaceStore(l))
                    {
                        KeyLicenseProvider.TestReference(l);
                        b = 0;
                    }
                    else
                    {
                        LoggerService.Logger.Log(Category.LICENSE, string.Format(FormLoader.ReplacePath(32463), MaskedActivationCode, KeyLicenseProvider.RegisterXmlFile(l)), Severity.error, true);
                    }
                }
                catch (Exception e)
                {
                    // Exceptions whose message contains either ReplacePath string are treated as
                    // retryable and fall through to the next attempt. Any other exception is
                    // logged and stops ordering.
                    if (!e.Message.Contains(FormLoader.ReplacePath(32609)))
                    {
                        if (!e.Message.Contains(FormLoader.ReplacePath(32642)))
                        {
                            LoggerService.Logger.Log(Category.LICENSE, e, string.Format(FormLoader.ReplacePath(32689), MaskedActivationCode), Severity.error, true);
                            b = 0;
                        }
                    }
                }
            }
        } // Thread


        // Update State.
        internal void JoinFunction(bool evaluationMode, AuthenticatedLicense license)
        {
            // Evaluation mode and the license are always stored. LicenseOK and FreeLicense change
            // only for a non-null Valid license, and otherwise keep their previous values.
            InEvaluationMode = evaluationMode;
            KeyLicense = license;
            if (license != null)
            {
                if (license.Status == AuthenticatedLicenseStatus.Valid)
                {
                    LicenseOK = true;
                    FreeLicense = false;

                    KeyLicenseProvider.DisposeDialog(license);
                }
            }
        }

        /// <summary>
        /// Worker thread (Replase store key).
        /// </summary>
        private void RefreshKeyWorker(Object sender, DoWorkEventArgs e)
        {
            Random random = new Random();
            // Initial delay of 100 to 199 half-second sleeps, about 50 to 99.5 seconds. If
            // refreshRunning is cleared, the remaining iterations spin without sleeping and end
            // quickly.
            for (int i = 100 + random.Next(100), v = 0; v < i; v++)
            {
                if (refreshRunning)
                    Thread.Sleep(500);
            }
            // Each round calls DeleteGroup and then waits 200 × 500 ms = 100 seconds, checking the
            // flag every half second so Cleanup can stop it within about 0.5 s.
            while (refreshRunning)
            {
                FreeLicenseManager.Instance().DeleteGroup();
                for (int v = 0; v < 200; v++)
                {
                    if (refreshRunning)
                        Thread.Sleep(500);
                }
            }
        }
    }
}
