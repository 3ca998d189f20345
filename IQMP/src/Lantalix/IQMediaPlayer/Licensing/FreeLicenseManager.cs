/*
 * Manages a per-user software license. User details and a license key are stored encrypted under
 * HKEY_CURRENT_USER, checked locally against the email, user name and machine name, and reported
 * to a remote authentication service. DetachComponent creates the registry subkeys and stores the
 * details. AttachFile only opens those subkeys, then records the key and confirms it through
 * CopySolution. Once a license id is held, RemoveCommand, DeleteGroup and DisconnectMemory send
 * events through callLicenseMethod, and a blocked reply is written back so later checks report
 * blocked. Every stored or sent value passes through Encrypt and Decrypt, which give different
 * text for the same input on each call.
 */
using System;
using System.IO;
using System.Net;
using System.Linq;
using System.Security.Cryptography;
using Lantalix.IQMediaPlayer.licensing;
using System.Windows;
using Infralution.Licensing.WPF;
using IQMP;
using Microsoft.Win32;
using Lantalix.Util.Logging;

namespace Lantalix.IQMediaPlayer.Licensing
{
    /// <summary>
    /// There is one shared instance, and the encrypted license id and session start time it holds
    /// are used by every call.
    /// </summary>
    public class FreeLicenseManager
    {
        /// <summary>
        /// Client for the remote authentication service. Its proxy is set once in the constructor,
        /// and it serves both registration and event logging.
        /// </summary>
        private readonly AuthenticationService _licenseService;
        private static FreeLicenseManager _instance;
        /// <summary>
        /// This sets more than key length. It also sets the Rijndael block size, and _KEY_SIZE / 8
        /// = 32 is the length of the salt, the derived key and the IV. Changing it changes the
        /// stored format and makes existing registry values unreadable.
        /// </summary>
        private const  int _KEY_SIZE   = 256;   // Key size in bits for AES-256
        private const string theString = "iQMP";

        // Constructor
        private FreeLicenseManager()
        {
            _licenseService = new AuthenticationService();
            try
            {
                // Uses the system proxy with the logged-on user's credentials so the service can
                // be reached through an authenticating proxy.
                _licenseService.Proxy = WebRequest.GetSystemWebProxy();
                if (_licenseService.Proxy != null)
                {
                    _licenseService.Proxy.Credentials = CredentialCache.DefaultCredentials;
                    // Expect100Continue is a process-wide ServicePointManager setting, so this
                    // affects every HTTP request the application makes afterwards, not only
                    // license calls.
                    ServicePointManager.Expect100Continue = false;
                }
            }
            catch
            {
                // do not fail if the system web proxy cannot be determined
            }

            // Start of the session counted by DisconnectMemory; RemoveCommand resets it.
            _startTime = DateTime.Now;
        }
        /// <summary>
        /// Holds the license key in its encrypted form, exactly as read from or written to the
        /// registry, and is sent to the service without re-encrypting. While it is null or empty,
        /// the three event methods do nothing.
        /// </summary>
        private string _licenseId;
        private DateTime _startTime;

        /// <summary>
        /// Raised by DeleteGroup after the service replies with the block marker. The arguments are
        /// two display strings and true.
        /// </summary>
        public event ErrorHandler ErrorOccurred;
        private static readonly object _instanceLock = new object();

        /// <summary>
        /// no_key is the result whenever the registry data is missing or reading it throws. blocked
        /// comes from the stored marker, not from the key check.
        /// </summary>
        public enum LicenseCheckResult
        {
            no_key = 0,
            valid_key = 1,
            invalid_key = 2,
            blocked = 3
        }

        // Singleton access
        public static FreeLicenseManager Instance()
        {
            // Double-checked locking. The outer test skips the lock once the instance exists, and
            // the inner test stops two threads that both saw null from each creating one.
            if (_instance == null)
            {
                lock (_instanceLock)
                {
                    if (_instance == null)
                    {
                        _instance = new FreeLicenseManager();
                    }
                }
            }
            return _instance;
        }

        /// <summary>
        /// Classifies the license from the registry alone, without contacting the service. All four
        /// values must exist, or the result stays no_key. A decrypted license id equal to the
        /// marker gives blocked; anything else is verified with PkvKeyCheck.
        /// </summary>
        internal LicenseCheckResult CopySolution()
        {
            var licenseCheckResult = LicenseCheckResult.no_key;
            try
            {
                using (var localKey = Registry.CurrentUser.OpenSubKey(FormLoader.ReplacePath(30769), true))
                {
                    if (localKey != null)
                    {
                        using (var key = localKey.OpenSubKey(FormLoader.ReplacePath(30820), true))
                        {
                            if (key != null)
                            {
                                var encryptedRegKey = (string)key.GetValue(FormLoader.ReplacePath(30829));
                                var encryptedEmail = (string)key.GetValue(FormLoader.ReplacePath(30840));
                                var encryptedUserName = (string)key.GetValue(FormLoader.ReplacePath(30851));
                                var encryptedLicenseId = (string)key.GetValue(FormLoader.ReplacePath(30862));

                                if ((encryptedRegKey != null) && (encryptedEmail != null) && (encryptedUserName != null) && (encryptedLicenseId != null))
                                {
                                    var email     = Decrypt(encryptedEmail);
                                    var userName  = Decrypt(encryptedUserName);
                                    var licenseId = Decrypt(encryptedLicenseId);
                                    if (licenseId == FormLoader.ReplacePath(30873))
                                    {
                                        licenseCheckResult = LicenseCheckResult.blocked;
                                    }
                                    else
                                    {
                                        // Kept encrypted, because callLicenseMethod sends
                                        // _licenseId as it is.
                                        _licenseId = encryptedLicenseId;

                                        var pkvCheckKey = new AppSoftware.LicenceEngine.KeyVerification.PkvKeyCheck();

                                        // The expected key bytes are seeded from the email and
                                        // from the user name joined to the machine name. A key
                                        // therefore fails after the machine is renamed or when the
                                        // stored email or user name differs.
                                        var keyByteSetArray = new AppSoftware.LicenceEngine.Common.KeyByteSet[]
                                        {
                                            new AppSoftware.LicenceEngine.Common.KeyByteSet(1, FormLoader.ReplacePath(30820) + email),
                                            new AppSoftware.LicenceEngine.Common.KeyByteSet(2, userName + Environment.MachineName),
                                        };

                                        // Both the checksum and the key bytes must pass, and the
                                        // same 6 is passed to both calls.
                                        var valid      = pkvCheckKey.CheckKeyChecksum(licenseId, 6);
                                        var valResult = pkvCheckKey.CheckKey(licenseId, keyByteSetArray, 6, null);

                                        licenseCheckResult =
                                            ((valid) && (valResult == AppSoftware.LicenceEngine.KeyVerification.PkvLicenceKeyResult.KeyGood)) ?
                                                (LicenseCheckResult.valid_key) : (LicenseCheckResult.invalid_key);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // A value that does not decrypt, such as bad Base64 or a padding error, lands here
                // and leaves the result at no_key.
                LoggerService.Logger.Log(Category.LICENSE, e, FormLoader.ReplacePath(30892), true);
            }
            return licenseCheckResult;
        }

        /// <summary>
        /// Registers the user with the service and, on success, stores the same encrypted email,
        /// user name and license name in the registry. Each value is encrypted separately, and the
        /// machine name is sent as the site key.
        /// </summary>
        internal bool DetachComponent(string email, string userName, string licenseName, out string message)
        {
            var isOk = false;

            try
            {
                var regKey = Encrypt(FormLoader.ReplacePath(30820));
                var siteKey = Encrypt(Environment.MachineName);
                var productKey = Encrypt("");
                var encryptedEmail = Encrypt(email);
                var encryptedUserName = Encrypt(userName);
                var encryptedLicenseName = Encrypt(licenseName);

                // On refusal, message comes from the service. On acceptance, storeUserDetails
                // overwrites message.
                if (_licenseService.RegisterUser(regKey, encryptedEmail, encryptedUserName, siteKey, encryptedLicenseName, productKey, out message))
                {
                    isOk = storeUserDetails(encryptedEmail, encryptedUserName, encryptedLicenseName, out message);
                }
            }
            catch (Exception e)
            {
                message = FormLoader.ReplacePath(30965) + e.Message;
            }

            // Logged whether the message came from the service, from storing, or from an
            // exception.
            if (!string.IsNullOrEmpty(message))
            {
                LoggerService.Logger.Log(Category.LICENSE, message, Severity.error, true);
            }

            return isOk;
        }

        /// <summary>
        /// Reports the application version to the service. It returns false only when the reply
        /// equals the marker, and in that case the block is persisted. With no license id it
        /// returns true without a call, and it also restarts the session timer.
        /// </summary>
        internal bool RemoveCommand(out string response)
        {
            response = "";
            var isOk = true;

            if (!string.IsNullOrEmpty(_licenseId))
            {
                try
                {
                    _startTime = DateTime.Now;
                    var version = System.Reflection.Assembly.GetEntryAssembly().GetName().Version;
                    var sVersion = string.Format(FormLoader.ReplacePath(30982), version.Major, version.Minor, version.Build);

                    response = callLicenseMethod(FormLoader.ReplacePath(31029), sVersion);
                    isOk = response != FormLoader.ReplacePath(30873);

                    if (!isOk)
                    {
                        setLicenseBlocked();
                    }
                }
                catch (Exception e)
                {
                    // callLicenseMethod catches its own errors, so this mainly covers the version
                    // lookup. If that throws, isOk keeps its initial true.
                    LoggerService.Logger.Log(Category.LICENSE, e, FormLoader.ReplacePath(31042), true);
                }
            }

            return isOk;
        }

        /// <summary>
        /// Sends an event with an empty value. On a marker reply it persists the block and notifies
        /// listeners. It has no catch of its own and relies on those in callLicenseMethod and
        /// setLicenseBlocked.
        /// </summary>
        internal void DeleteGroup()
        {
            if (!string.IsNullOrEmpty(_licenseId))
            {
                var response = callLicenseMethod(FormLoader.ReplacePath(29386), "");

                if (response == FormLoader.ReplacePath(30873))
                {
                    setLicenseBlocked();
                    // Copied to a local first, so an unsubscribe between the null test and the
                    // call cannot leave a null delegate to invoke.
                    var handler = ErrorOccurred;
                    if (handler != null)
                    {
                        handler(FormLoader.ReplacePath(31107), FormLoader.ReplacePath(31194), true);
                    }
                }
            }
        }

        /// <summary>
        /// Reports how long the session has lasted since construction or since the last
        /// RemoveCommand.
        /// </summary>
        internal void DisconnectMemory()
        {
            if (!string.IsNullOrEmpty(_licenseId))
            {
                try
                {
                    // Whole minutes, rounded: 47 min 40 s is 47.67 and becomes 48. Math.Round's
                    // default to-even rule sends exactly 2.5 to 2.
                    var loginTimeMinutes = (int)(Math.Round(DateTime.Now.Subtract(_startTime).TotalMinutes));
                    var loginTimeString = string.Format(FormLoader.ReplacePath(31205), loginTimeMinutes);

                    var response = callLicenseMethod(FormLoader.ReplacePath(31250), loginTimeString);
                }
                catch (Exception e)
                {
                    LoggerService.Logger.Log(Category.LICENSE, e, FormLoader.ReplacePath(31261), true);
                }
            }
        }

        /// <summary>
        /// Sends one event and returns the decrypted reply. The license id goes as stored, already
        /// encrypted, while the fixed string, method and value are encrypted here. Errors are
        /// logged, not thrown, so a failed service call returns an empty string.
        /// </summary>
        private string callLicenseMethod(string method, string value)
        {
            var response = "";
            try
            {
                response = _licenseService.LogEvent(_licenseId, Encrypt(FormLoader.ReplacePath(30820)), Encrypt(method), Encrypt(value));
                response = Decrypt(response);
            }
            catch (Exception e)
            {
                LoggerService.Logger.Log(Category.LICENSE, e, FormLoader.ReplacePath(31324) + method + FormLoader.ReplacePath(31373) + value + FormLoader.ReplacePath(31380), true);
            }
            return response;
        }

        /// <summary>
        /// Writes the three already-encrypted values under HKEY_CURRENT_USER, creating the parent
        /// and child subkeys if they are absent. It leaves the license id value alone, since
        /// AttachFile and setLicenseBlocked write that. Any failure returns false with a message,
        /// which is also logged.
        /// </summary>
        private bool storeUserDetails(string email, string userName, string licenseName, out string message)
        {
            var isOk = false;

            message = "";
            try
            {
                var localmachine_whem = Registry.CurrentUser;
                var localmachine_aaacl = localmachine_whem.OpenSubKey(FormLoader.ReplacePath(30769), true);
                if (localmachine_aaacl == null)
                {
                    localmachine_aaacl = localmachine_whem.CreateSubKey(FormLoader.ReplacePath(30769), true);
                }
                if (localmachine_aaacl != null)
                {
                    isOk = false;
                    var key = localmachine_aaacl.OpenSubKey(FormLoader.ReplacePath(30820), true);
                    if (key == null)
                    {
                        key = localmachine_aaacl.CreateSubKey(FormLoader.ReplacePath(30820), true);
                    }

                    if (key != null)
                    {
                        // The license name goes into the value that CopySolution reads as the
                        // registration key and SortDrive reads as the license name.
                        key.SetValue(FormLoader.ReplacePath(30829), licenseName, RegistryValueKind.String);
                        key.SetValue(FormLoader.ReplacePath(30840), email, RegistryValueKind.String);
                        key.SetValue(FormLoader.ReplacePath(30851), userName, RegistryValueKind.String);

                        isOk = true;
                    }
                    else
                    {
                        message = FormLoader.ReplacePath(31385);
                    }
                }
                else
                {
                    message = FormLoader.ReplacePath(31506);
                }
            }
            catch (Exception e)
            {
                message = e.Message;
            }

            if (!string.IsNullOrEmpty(message))
            {
                LoggerService.Logger.Log(Category.LICENSE, message, Severity.error, true);
            }

            return isOk;
        }

        /// <summary>
        /// Persists a block by overwriting the license id value with the encrypted marker, creating
        /// subkeys if needed. While that value stays, CopySolution and AttachFile report blocked on
        /// every later run. Failures are only logged.
        /// </summary>
        private void setLicenseBlocked()
        {
            try
            {
                var localmachine_whem = Registry.CurrentUser;
                var localmachine_aaacl = localmachine_whem.OpenSubKey(FormLoader.ReplacePath(30769), true);
                if (localmachine_aaacl == null)
                {
                    localmachine_aaacl = localmachine_whem.CreateSubKey(FormLoader.ReplacePath(30769), true);
                }
                if (localmachine_aaacl != null)
                {
                    var key = localmachine_aaacl.OpenSubKey(FormLoader.ReplacePath(30820), true);
                    if (key == null)
                    {
                        key = localmachine_aaacl.CreateSubKey(FormLoader.ReplacePath(30820), true);
                    }
                    if (key != null)
                    {
                        // Each Encrypt call gives different text, so readers must decrypt before
                        // comparing with the marker.
                        key.SetValue(FormLoader.ReplacePath(30862), Encrypt(FormLoader.ReplacePath(30873)), RegistryValueKind.String);
                    }
                }
            }
            catch (Exception e)
            {
                LoggerService.Logger.Log(Category.LICENSE, e, FormLoader.ReplacePath(31617), true);
            }
        }

        /// <summary>
        /// Returns the stored license name, email and user name, decrypted. All three stay empty
        /// when any value is missing. A decryption failure is logged and may leave earlier outputs
        /// already filled.
        /// </summary>
        internal void SortDrive(out string email, out string userName, out string licenseName)
        {
            email = "";
            userName = "";
            licenseName = "";
            try
            {
                using (var localmachine_whem = Registry.CurrentUser.OpenSubKey(FormLoader.ReplacePath(30769), true))
                {
                    if (localmachine_whem != null)
                    {
                        using (var key = localmachine_whem.OpenSubKey(FormLoader.ReplacePath(30820), true))
                        {
                            if (key != null)
                            {
                                var encryptedLicenseName = (string)key.GetValue(FormLoader.ReplacePath(30829));
                                var encryptedEmail = (string)key.GetValue(FormLoader.ReplacePath(30840));
                                var encryptedUserName = (string)key.GetValue(FormLoader.ReplacePath(30851));

                                if ((encryptedLicenseName != null) && (encryptedEmail != null) && (encryptedUserName != null))
                                {
                                    licenseName = Decrypt(encryptedLicenseName);
                                    email = Decrypt(encryptedEmail);
                                    userName = Decrypt(encryptedUserName);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LoggerService.Logger.Log(Category.LICENSE, e, FormLoader.ReplacePath(31662), true);
            }
        }

        /// <summary>
        /// Activates a license key. Unless already blocked, it stores the encrypted key as the
        /// license id, reports the stored user details to the service, and records either the key
        /// or the marker according to the reply. It then confirms the stored key locally through
        /// CopySolution. It only opens existing subkeys, so it fails with the non-block message if
        /// no details were ever stored.
        /// </summary>
        internal bool AttachFile(string licenseKey, out string message)
        {
            message = "";
            var isOk = false;
            var isBlocked = false;

            try
            {
                using (var localmachine_whem = Registry.CurrentUser.OpenSubKey(FormLoader.ReplacePath(30769), true))
                {
                    if (localmachine_whem != null)
                    {
                        using (var key = localmachine_whem.OpenSubKey(FormLoader.ReplacePath(30820), true))
                        {
                            if (key != null)
                            {
                                // Blocked only when the license id value exists and decrypts to
                                // the marker. A previously stored key reads as not blocked, so
                                // activation runs again.
                                isBlocked = ((key.GetValue(FormLoader.ReplacePath(30862)) != null) && (Decrypt((string)key.GetValue(FormLoader.ReplacePath(30862))) == FormLoader.ReplacePath(30873)));
                                var loginInfo = "";
                                var email = "";
                                var userName = "";
                                var licenseName = "";

                                var encryptedLicenseName = (string)key.GetValue(FormLoader.ReplacePath(30829));
                                var encryptedEmail = (string)key.GetValue(FormLoader.ReplacePath(30840));
                                var encryptedUserName = (string)key.GetValue(FormLoader.ReplacePath(30851));
                                if ((encryptedLicenseName != null) && (encryptedEmail != null) && (encryptedUserName != null))
                                {
                                    licenseName = Decrypt(encryptedLicenseName);
                                    email = Decrypt(encryptedEmail);
                                    userName = Decrypt(encryptedUserName);
                                    // Left empty when any detail is missing, but the event is
                                    // still sent.
                                    loginInfo = string.Format(FormLoader.ReplacePath(31715), email, userName, Environment.MachineName, licenseName);
                                }
                                if (!isBlocked)
                                {
                                    // Set before the call because callLicenseMethod sends
                                    // _licenseId.
                                    _licenseId = Encrypt(licenseKey);
                                    isBlocked = callLicenseMethod(FormLoader.ReplacePath(31798), loginInfo) == FormLoader.ReplacePath(30873);
                                    if (isBlocked)
                                    {
                                        key.SetValue(FormLoader.ReplacePath(30862), Encrypt(FormLoader.ReplacePath(30873)), RegistryValueKind.String);
                                    }
                                    else
                                    {
                                        // Must be written before the CopySolution call below,
                                        // which reads the key back from the registry.
                                        key.SetValue(FormLoader.ReplacePath(30862), _licenseId, RegistryValueKind.String);
                                    }
                                }
                                isOk = !isBlocked;
                            }
                        }
                    }
                }
                if (isOk)
                {
                    // A reply that is not the marker is not enough. The key must also pass the
                    // local check against email, user name and machine name.
                    isOk = (CopySolution() == LicenseCheckResult.valid_key);
                    if (!isOk)
                    {
                        message = FormLoader.ReplacePath(31823);
                    }
                }
                else
                {
                    // isBlocked separates a block from other failures, such as missing registry
                    // subkeys.
                    message = (isBlocked) ? (FormLoader.ReplacePath(31959)) : (FormLoader.ReplacePath(31898));
                }
            }
            catch (Exception e)
            {
                message = e.Message;
                LoggerService.Logger.Log(Category.LICENSE, e, FormLoader.ReplacePath(31898), true);
            }


            return isOk;
        }

        /// <summary>
        /// Checks shape only: 27 characters with dashes at indexes 7, 14 and 21, giving groups of
        /// 7, 6, 6 and 5. No other character is examined, and a null key throws.
        /// </summary>
        public bool ValidateRegKeyFormat(string key)
        {
            if (key.Length == 27)
            {
                if (key[7] == '-')
                {
                    if (key[14] == '-')
                    {
                        return (key[21] == '-');
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Utility method to implement AES encryption.
        /// The key is derived from a passphrase and a random salt; salt and IV are prepended to the ciphertext.
        /// </summary>
        /// <param name="plainText"></param>
        /// <returns></returns>
        public static string Encrypt(string plainText)
        {
            // Generate a cryptographically secure random 32 byte salt
            var salt = GetSecureRandomBytes();
            // Generate a cryptographically secure initialization vector
            var vector = GetSecureRandomBytes();

            // Convert the input text string into UTF-8 bytes
            var dataBytes = System.Text.Encoding.UTF8.GetBytes(plainText);

            // The key comes from a fixed passphrase and the random salt through Rfc2898DeriveBytes
            // at its default iteration count, so each call derives a different key.
            using (var keyGenerator = new Rfc2898DeriveBytes(FormLoader.ReplacePath(32044), salt))
            {
                // Get the key bytes, this must be kept secret!
                var key = keyGenerator.GetBytes(_KEY_SIZE / 8);

                // Create a Rijndael (AES) encryptor from the key and IV
                using (var rijndaelManaged = new RijndaelManaged())
                {
                    // The block size follows _KEY_SIZE, so blocks and the IV are 32 bytes,
                    // matching the vector above. Decrypt must use the same value.
                    rijndaelManaged.BlockSize = _KEY_SIZE;
                    rijndaelManaged.Mode = CipherMode.CBC;
                    rijndaelManaged.Padding = PaddingMode.PKCS7;

                    using (var encryptor = rijndaelManaged.CreateEncryptor(key, vector))
                    using (var memoryStream = new MemoryStream())
                    using (var cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write))
                    {
                        // Write the encrypted data to the output stream
                        cryptoStream.Write(dataBytes, 0, dataBytes.Length);

                        // Flush the final block
                        cryptoStream.FlushFinalBlock();

                        // Combine the salt and IV to form the ciphertext
                        // The cipherText is [32 byte salt + 32 byte IV + ...]
                        var cipherText = salt.Concat(vector).ToArray().Concat(memoryStream.ToArray()).ToArray();

                        memoryStream.Close();
                        cryptoStream.Close();

                        // For an 11-byte UTF-8 input, PKCS7 pads to one 32-byte block, so the
                        // output is 32 + 32 + 32 = 96 bytes, or 128 Base64 characters.
                        return Convert.ToBase64String(cipherText);

                    }
                }
            }
        }

        /// <summary>
        /// Utility method to implement AES decryption.
        /// Expects the salt and IV in front of the ciphertext, as written by Encrypt.
        /// </summary>
        /// <param name="cipherText"></param>
        /// <returns></returns>
        public static string Decrypt(string cipherText)
        {
            // Invalid Base64 throws FormatException, and a wrong key or damaged data normally
            // throws on the padding check. The callers in this class catch these.
            var dataBytes = Convert.FromBase64String(cipherText);
            var salt = dataBytes.Take(_KEY_SIZE / 8).ToArray();                     // Get the salt from the first 32 bytes
            var vector = dataBytes.Skip(_KEY_SIZE / 8).Take(_KEY_SIZE / 8).ToArray();     // Get the IV from the next 32 bytes
            // _KEY_SIZE / 4 = 64 is the salt plus IV length, so a 96-byte input leaves 32
            // ciphertext bytes.
            var cipherTextBytes = dataBytes.Skip(_KEY_SIZE / 4).Take(dataBytes.Length - (_KEY_SIZE / 4)).ToArray();       // The remainder is the ciphertext

            using (var keyGenerator = new Rfc2898DeriveBytes(FormLoader.ReplacePath(32044), salt))
            {
                // This re-derives the key Encrypt used, because both take the same passphrase and
                // the stored salt.
                var key = keyGenerator.GetBytes(_KEY_SIZE / 8);

                // Create a Rijndael (AES) decryptor from the key and IV

                using (var rijndaelManaged = new RijndaelManaged())
                {
                    // These must match Encrypt's settings exactly, or the padding check fails.
                    rijndaelManaged.BlockSize = _KEY_SIZE;
                    rijndaelManaged.Mode = CipherMode.CBC;
                    rijndaelManaged.Padding = PaddingMode.PKCS7;

                    using (var decryptor = rijndaelManaged.CreateDecryptor(key, vector))
                    using (var memoryStream = new MemoryStream(cipherTextBytes))
                    using (var cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read))
                    {
                        // Allocate output buffer
                        var plainTextBytes = new byte[cipherTextBytes.Length];

                        // Perform the decryption
                        var decryptedByteCount = cryptoStream.Read(plainTextBytes, 0, plainTextBytes.Length);

                        memoryStream.Close();
                        cryptoStream.Close();

                        // The buffer is sized to the ciphertext, which is never shorter than the
                        // plaintext. Only the bytes actually read are decoded.
                        return System.Text.Encoding.UTF8.GetString(plainTextBytes, 0, decryptedByteCount);
                    }
                }
            }
        }

        /// <summary>
        /// Returns 32 fresh bytes from the system's cryptographic random generator. Encrypt uses
        /// them both as salt and as IV.
        /// </summary>
        private static byte[] GetSecureRandomBytes()
        {
            var bytes = new byte[_KEY_SIZE / 8];
            using (var rngProvider = new RNGCryptoServiceProvider())
            {
                rngProvider.GetBytes(bytes);
            }
            return bytes;
        }
    }
}
