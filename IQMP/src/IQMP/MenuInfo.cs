/*
 * Supplies a machine identity to the NodeStream base and checks strings against it. RemoveCommand
 * builds the identity once: ReadHardwareIds runs two WMI queries and MD5-hashes the collected
 * properties into a primary and an extended id. Each id is then combined with the machine name and
 * cached in fields, which DeleteGroup compares against. A separate string is kept through
 * BatchBuildToolbar and DisconnectMemory.
 */
using System;
using System.Management;
using System.Text;
using Lantalix.Util.Logging;

namespace IQMP
{
    internal class MenuInfo : NodeStream
    {
        private string storedValue;
        private string hardwareId;
        private string extendedHardwareId;

        public MenuInfo()
          : base(Encoding.UTF8.GetString(Convert.FromBase64String(FormLoader.ReplacePath(807))), string.Format(FormLoader.ReplacePath(4593), (object)Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData)))
        {
        }

        public override string RemoveCommand()
        {
            // The identity is computed once per instance, and later calls return the cached value.
            // If reading fails, the error is logged under the licence category and any id not yet
            // assigned keeps the fallback text, so a result is still produced.
            if (string.IsNullOrEmpty(this.hardwareId))
            {
                string primaryId = FormLoader.ReplacePath(397);
                string extendedId = FormLoader.ReplacePath(397);
                try
                {
                    this.ReadHardwareIds(out primaryId, out extendedId);
                }
                catch (Exception ex)
                {
                    LoggerService.Logger.Log(Category.LICENSE, ex, FormLoader.ReplacePath(406), true);
                }
                this.hardwareId = string.Format(FormLoader.ReplacePath(461), (object)Environment.MachineName, (object)primaryId);
                this.extendedHardwareId = string.Format(FormLoader.ReplacePath(461), (object)Environment.MachineName, (object)extendedId);
            }
            return this.hardwareId;
        }

        public override bool DeleteGroup(string value)
        {
            string currentId = this.RemoveCommand();
            if (currentId == null)
            {
                return value == null;
            }
            if (!currentId.Equals(value, StringComparison.InvariantCultureIgnoreCase))
            {
                return this.extendedHardwareId.Equals(value, StringComparison.InvariantCultureIgnoreCase);
            }
            return true;
        }

        public override string DisconnectMemory()
        {
            return this.storedValue;
        }

        public override void BatchBuildToolbar(string value)
        {
            this.storedValue = value;
        }

        private void ReadHardwareIds(out string primaryId, out string extendedId)
        {
            // The property looked up with 595 and the third property of each query feed both
            // builders, while the one looked up with 620 goes only into extended. Extended
            // therefore holds every line that primary holds, plus more.
            StringBuilder primary = new StringBuilder();
            StringBuilder extended = new StringBuilder();
            string property = (string)null;
            ManagementObjectSearcher searcher1 = new ManagementObjectSearcher(FormLoader.ReplacePath(480));
            ManagementObjectCollection.ManagementObjectEnumerator enumerator1 = searcher1.Get().GetEnumerator();
            try
            {
                // Only the first returned object is read, because the loop breaks after one pass;
                // an empty result adds no lines.
                while (enumerator1.MoveNext())
                {
                    ManagementObject current = (ManagementObject)enumerator1.Current;
                    property = current[FormLoader.ReplacePath(595)] as string;
                    if (property != null)
                    {
                        primary.AppendLine(property);
                        extended.AppendLine(property);
                    }
                    property = current[FormLoader.ReplacePath(620)] as string;
                    if (property != null)
                        extended.AppendLine(property);
                    if ((property = current[FormLoader.ReplacePath(629)] as string) != null)
                    {
                        primary.AppendLine(property);
                        extended.AppendLine(property);
                    }
                    break;
                }
            }
            finally
            {
                // Disposes the enumerator even when reading a property throws.
                if (enumerator1 != null)
                    enumerator1.Dispose();
            }

            ManagementObjectSearcher searcher2 = new ManagementObjectSearcher(FormLoader.ReplacePath(652));
            ManagementObjectCollection.ManagementObjectEnumerator enumerator2 = searcher2.Get().GetEnumerator();
            try
            {
                while (enumerator2.MoveNext())
                {
                    ManagementObject current = (ManagementObject)enumerator2.Current;
                    property = current[FormLoader.ReplacePath(595)] as string;
                    if (property != null)
                    {
                        primary.AppendLine(property);
                        extended.AppendLine(property);
                    }
                    property = current[FormLoader.ReplacePath(620)] as string;
                    if (property != null)
                        extended.AppendLine(property);
                    if ((property = current[FormLoader.ReplacePath(769)] as string) != null)
                    {
                        primary.AppendLine(property);
                        extended.AppendLine(property);
                    }
                    break;
                }
            }
            finally
            {
                if (enumerator2 != null)
                    enumerator2.Dispose();
            }

            // Each builder's text is encoded as ASCII, so characters outside it become '?', and is
            // then hashed with MD5. The builder is reused for the output: each of the 16 hash
            // bytes is formatted, and a dash goes before bytes 2, 4 … 14, giving eight groups of
            // two bytes. Empty input still yields an id, the hash of no bytes.
            using (System.Security.Cryptography.MD5 md = new System.Security.Cryptography.MD5CryptoServiceProvider())
            {
                ASCIIEncoding encoding = new ASCIIEncoding();
                byte[] bytes = encoding.GetBytes(primary.ToString());
                byte[] hash = md.ComputeHash(bytes);
                primary.Clear();
                for (int i = 0; i < hash.Length; ++i)
                {
                    if (i > 0 && i % 2 == 0)
                        primary.Append('-');
                    primary.AppendFormat(FormLoader.ReplacePath(794), (object)hash[i]);
                }
                primaryId = primary.ToString();
                bytes = encoding.GetBytes(extended.ToString());
                hash = md.ComputeHash(bytes);
                extended.Clear();
                for (int i = 0; i < hash.Length; ++i)
                {
                    if (i > 0 && i % 2 == 0)
                        extended.Append('-');
                    extended.AppendFormat(FormLoader.ReplacePath(794), (object)hash[i]);
                }
                extendedId = extended.ToString();
            }
        }
    }
}
