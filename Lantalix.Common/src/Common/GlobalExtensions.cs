/*
 * Extension methods for setting up the file system: they build directory chains, create files
 * inside them, mark folders as localized or not through a hidden marker file, copy directory
 * trees, and write a byte-transformed copy of a file. CreateDirectory is the shared base for
 * CreateFile and both localization methods, and CreateLocalizedDirectory hands off to
 * WriteLocalFile for the marker. Failures are handled differently: CreateDirectory and
 * EncodeBinary log and return false, the localization methods swallow exceptions, and CopyTo and
 * CreateFile let them reach the caller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using Lantalix.Util.Logging;

namespace Lantalix.Common
{
    public static class GlobalExtensions
    {
        /// <summary>
        /// Recurses up to the first existing ancestor, then creates each level on the way back
        /// down, so for C:\a\b\c with only C:\ present it creates a, then b, then c. A failed
        /// Create at any level is logged, and every level below it returns false without trying to
        /// create anything.
        /// </summary>
        public static bool CreateDirectory(this DirectoryInfo dirInfo)
        {
            bool createDirResult = true;

            // Parent is null at a root, which ends the recursion.
            if (dirInfo.Parent != null)
            {
                if (!dirInfo.Parent.Exists)
                {
                    createDirResult = CreateDirectory(dirInfo.Parent);
                }
            }

            if (createDirResult)
            {
                if (!dirInfo.Exists)
                {
                    try
                    {
                        dirInfo.Create();
                    }
                    catch (Exception ex)
                    {
                        LoggerService.Logger.Log(Category.CONFIG, ex, string.Format(Resources.CA_CREATE_DIR_EXCEPTION, dirInfo.FullName));
                        createDirResult = false;
                    }
                }
            }

            return createDirResult;
        }

        public static FileStream CreateFile(this FileInfo fileInfo)
        {
            // The result of CreateDirectory is not used here; Create creates or overwrites the
            // file and returns an open stream the caller must dispose.
            CreateDirectory(fileInfo.Directory);
            return fileInfo.Create();
        }

        /// <summary>
        /// Creates the directory if it does not exist. If the directory has no "local" file yet, 
        /// marks the directory read-only and writes a hidden "local" file that points to the localized path.
        /// </summary>
        public static void CreateLocalizedDirectory(this DirectoryInfo dirInfo, string localizedPath)
        {
            bool createDirResult = true;
            if (dirInfo.Exists)
            {
                // An existing directory is only marked when no marker file is in it yet, so
                // repeated calls leave an existing marker untouched.
                createDirResult = dirInfo.GetFiles(Resources.CA_LOCAL_FILE_NAME).Length == 0;
            }
            else
            {
                dirInfo.CreateDirectory();
            }
            if (createDirResult)
            {
                try
                {
                    // SetAttributes replaces the directory's attributes with ReadOnly alone; any
                    // exception here or in WriteLocalFile is swallowed.
                    File.SetAttributes(dirInfo.FullName, FileAttributes.ReadOnly);
                    WriteLocalFile(dirInfo.FullName, localizedPath);
                }
                catch
                {
                }
            }
        }


        /// <summary>
        /// If the directory already exists, deletes the "local" file within it, so that the directory
        /// is no longer localized. Otherwise creates the directory.
        /// </summary>
        public static void CreateNonLocalizedDirectory(this DirectoryInfo dirInfo)
        {
            if (dirInfo.Exists)
            {
                try
                {
                    var localFile = dirInfo.GetFiles(Resources.CA_LOCAL_FILE_NAME);
                    // Deletes only when exactly one file matches; with no match there is nothing
                    // to undo.
                    if (localFile.Length == 1)
                    {
                        localFile[0].Delete();
                    }
                }
                catch
                {
                    //would like to do something but nothing to do really
                }
            }
            else
            {
                dirInfo.CreateDirectory();
            }
        }

        private static void WriteLocalFile(string directoryPath, string localizedPath)
        {
            string localFileFullName = String.Format(Resources.CO_LOCAL_FILE_FORMAT, directoryPath);
            if(File.Exists(localFileFullName))
            {
                // A marker left by an earlier call is Hidden and System, and overwriting such a
                // file fails, so its attributes are reset before the writer opens it.
                File.SetAttributes(localFileFullName, FileAttributes.Normal);
            }
            var unicode = System.Text.Encoding.GetEncoding(Resources.CO_UNICODE32);
            // append is false, so earlier content is replaced by a comment line and the formatted
            // location.
            using (StreamWriter writer = new StreamWriter(localFileFullName, false, unicode))
            {
                writer.WriteLine(Resources.CO_LOCAL_FILE_COMMENT);
                writer.WriteLine(String.Format(Resources.CA_LOCATION_FORMAT, localizedPath));
                writer.Close();
            }
            // Must be set after the file is closed, if not it will throw an error
            File.SetAttributes(localFileFullName, FileAttributes.Hidden | FileAttributes.System | FileAttributes.Archive);
        }


        /// <summary>
        /// Files at this level are copied with overwrite, then each subdirectory goes into a
        /// same-named folder under the target. A missing source does nothing.
        /// </summary>
        public static void CopyTo(this DirectoryInfo source, string destDirectory)
        {
            if (!source.Exists)
            {
                return;
            }

            DirectoryInfo targetDirectory = new DirectoryInfo(destDirectory);
            if (!targetDirectory.Exists)
            {
                targetDirectory.Create();
            }

            FileInfo[] filesToCopy = source.GetFiles();
            foreach (var fileToCopy in filesToCopy)
            {
                fileToCopy.CopyTo(Path.Combine(targetDirectory.FullName, fileToCopy.Name), true);
            }

            DirectoryInfo[] dirsToCopy = source.GetDirectories();
            foreach (DirectoryInfo subdir in dirsToCopy)
            {
                subdir.CopyTo(Path.Combine(targetDirectory.FullName, subdir.Name));
            }
        }

        public static bool EncodeBinary(this string sourceFile, string targetFile)
        {
            bool res = false;

            // The files are opened outside the try block, so a missing source throws to the caller
            // instead of returning false.
            using (FileStream fsSource = new FileStream(sourceFile, FileMode.Open))
            {
                using (FileStream fsEncoded = new FileStream(targetFile, FileMode.Create))
                {
                    using (BinaryReader reader = new BinaryReader(fsSource))
                    {
                        using (BinaryWriter writer = new BinaryWriter(fsEncoded))
                        {
                            try
                            {
                                // Reads 1048576-byte chunks; the last is shorter, and an empty
                                // array at end of stream ends the loop.
                                byte[] data = reader.ReadBytes(1048576);
                                while (data.Length != 0)
                                {
                                    for (int i = 0; i < data.Length; ++i)
                                    {
                                        // Each byte becomes its negation modulo 256: 0x01 becomes
                                        // 0xFF, while 0x00 and 0x80 stay the same. Running the
                                        // method on its own output restores the original.
                                        data[i] = (byte) (0x100 - data[i]);
                                    }
                                    writer.Write(data);
                                    data = reader.ReadBytes(1048576);
                                }

                                reader.Close();
                                writer.Close();
                                fsSource.Close();
                                fsEncoded.Close();
                                res = true;
                            }
                            catch (Exception ex)
                            {
                                LoggerService.Logger.Log(Category.BM, ex, Resources.BC_READ_BINARY_FILE_FAILED);
                            }
                        }
                    }

                }
            }

            return res;
        }
    }
}
