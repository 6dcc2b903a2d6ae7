/*
 * Static helpers for common file-system tasks: creating folders on demand; copying, moving and
 * deleting files and directory trees with retries; pruning folders by age or count; hashing;
 * building file names; zip archiving; detecting text encoding; and editing Windows folder ACLs.
 * Many public methods first check that the source exists and do nothing when it is missing.
 * Deletion goes through the retrying SafeDeleteFile and SafeDeleteDirectory, which EmptyFolder,
 * the clean-up methods and SafeMoveToDir reuse. On its last attempt SafeDeleteDirectory falls back
 * to EmptyFolder, so the two recurse into each other across a tree. CompressFolder writes explicit
 * folder entries, which Extract turns back into directories.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using ICSharpCode.SharpZipLib.Zip;
using System.Security.Principal;


namespace telneno
{
    /// <summary>
    /// Selects the digest for the GetXxxHash dispatchers; any value other than Md5 is treated as
    /// Sha512.
    /// </summary>
    public enum eHashType
    {
        Md5,
        Sha512
    }

    public static class FileUtils
    {
        /// <summary>
        /// Only the delay-until-reboot flag is declared, because the reboot-deletion helpers are
        /// the only users of MoveFileEx.
        /// </summary>
        [Flags]
        private enum MoveFileFlags
        {
            DelayUntilReboot = 0x00000004
        }

        /// <summary>
        /// SetLastError lets a failure code be read through Marshal.GetLastWin32Error; the only
        /// caller discards the returned bool.
        /// </summary>
        [DllImport(@"kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        static extern bool MoveFileEx(string lpExistingFileName, string lpNewFileName, MoveFileFlags dwFlags);

        /// <summary>
        /// CreateDirectory also creates any missing parent folders, so a single call builds a whole
        /// nested path.
        /// </summary>
        public static void SafeCreateDir(string sFolder)
        {
            if (!Directory.Exists(sFolder))
                Directory.CreateDirectory(sFolder);
        }

        /// <summary>
        /// Creates the folder that will hold sFile; sFile must include a directory part for
        /// GetDirectoryName to yield something CreateDirectory accepts.
        /// </summary>
        public static void SafeCreateFileDir(string sFile)
        {
            SafeCreateDir(Path.GetDirectoryName(sFile));
        }

        /// <summary>
        /// Copies a file into a sibling subfolder, overwriting any existing copy; for example
        /// "C:\in\a.txt" with "bak" becomes "C:\in\bak\a.txt".
        /// </summary>
        public static void SafeCopyToSubDir(string sFilePath, string sSubDir)
        {
            if (File.Exists(sFilePath))
            {
                string sDestFolder = Path.Combine(Path.GetDirectoryName(sFilePath), sSubDir);
                SafeCreateDir(sDestFolder);
                File.Copy(sFilePath, Path.Combine(sDestFolder, Path.GetFileName(sFilePath)), true);
            }
        }

        /// <summary>
        /// sDestinationFilePath is a full target file path, not a folder; its parent is created and
        /// any existing file there is overwritten.
        /// </summary>
        public static void SafeCopyToDir(string sSourceFilePath, string sDestinationFilePath)
        {
            if (File.Exists(sSourceFilePath))
            {
                SafeCreateDir(Path.GetDirectoryName(sDestinationFilePath));
                File.Copy(sSourceFilePath, sDestinationFilePath, true);
            }
        }

        /// <summary>
        /// Copies files first, then recurses into each subfolder, so the destination tree is built
        /// top-down and existing files are overwritten.
        /// </summary>
        public static void SafeCopyFolder(string sSourceFolder, string sDestinationFolder, bool bOnErrorContinu = false)
        {
            if (Directory.Exists(sSourceFolder))
            {
                SafeCreateDir(sDestinationFolder);

                string[] aFiles = Directory.GetFiles(sSourceFolder);
                foreach (string sFile in aFiles)
                {
                    string sName = Path.GetFileName(sFile);
                    string sDest = Path.Combine(sDestinationFolder, sName);
                    try
                    {
                        File.Copy(sFile, sDest, true);
                    }
                    catch
                    {
                        // With bOnErrorContinu set, only per-file copy failures are swallowed;
                        // errors while listing folders or creating the destination still
                        // propagate.
                        if (!bOnErrorContinu)
                            throw;
                    }
                }

                string[] aFolders = Directory.GetDirectories(sSourceFolder);
                foreach (string sFolder in aFolders)
                {
                    // This is an exact string comparison, so it only skips the destination when
                    // sDestinationFolder is written in the same form GetDirectories returns.
                    if (!sFolder.Equals(sDestinationFolder)) // Avoid recursion
                    {
                        string sName = Path.GetFileName(sFolder);
                        string sDest = Path.Combine(sDestinationFolder, sName);
                        SafeCopyFolder(sFolder, sDest, bOnErrorContinu);
                    }
                }
            }
        }

        /// <summary>
        /// Null, whitespace or missing paths are a no-op; the private overload starts counting
        /// retries at zero.
        /// </summary>
        public static void SafeDeleteFile(string sFilePath, int nNbErrorRetry = 5, int nWaitExist = 100, int nWaitError = 500)
        {
            if ((!string.IsNullOrWhiteSpace(sFilePath)) && File.Exists(sFilePath))
            {
                SafeDeleteFile(sFilePath, 0, nNbErrorRetry, nWaitExist, nWaitError);
            }
        }

        /// <summary>
        /// Each recursive call carries nErrorRetry + 1, and the call whose count exceeds
        /// nNbErrorRetry throws instead of trying again. With the default of 5, attempts 0 to 5 run
        /// before that happens. If every attempt throws, that means about 3 s of 500 ms waits.
        /// </summary>
        private static void SafeDeleteFile(string sFilePath, int nErrorRetry, int nNbErrorRetry, int nWaitExist, int nWaitError)
        {
            if (nErrorRetry > nNbErrorRetry)
            {
                throw new Exception($"Can't delete file: {sFilePath}");
            }

            try
            {
                File.Delete(sFilePath);

                // Delete can return while the file is still visible (for example, when another
                // handle keeps it pending), so existence is checked after a short wait before
                // retrying.
                if (File.Exists(sFilePath))
                {
                    Thread.Sleep(nWaitExist);
                    if (File.Exists(sFilePath))
                    {
                        SafeDeleteFile(sFilePath, nErrorRetry + 1, nNbErrorRetry, nWaitExist, nWaitError);
                    }
                }
            }
            catch (Exception)
            {
                // A longer pause follows an exception than follows a merely lingering file.
                Thread.Sleep(nWaitError);
                SafeDeleteFile(sFilePath, nErrorRetry + 1, nNbErrorRetry, nWaitExist, nWaitError);
            }
        }

        /// <summary>
        /// A missing directory is a no-op; otherwise retries start at zero.
        /// </summary>
        public static void SafeDeleteDirectory(string sDirectoryPath, int nNbErrorRetry = 5, int nWaitExist = 100, int nWaitError = 500)
        {
            if (Directory.Exists(sDirectoryPath))
            {
                SafeDeleteDirectory(sDirectoryPath, 0, nNbErrorRetry, nWaitExist, nWaitError);
            }
        }

        /// <summary>
        /// Has the same retry counting as SafeDeleteFile, but the final attempt empties the tree
        /// file by file before deleting the folder, and only then wraps any failure.
        /// </summary>
        private static void SafeDeleteDirectory(string sDirectoryPath, int nErrorRetry, int nNbErrorRetry, int nWaitExist, int nWaitError)
        {
            if (nErrorRetry > nNbErrorRetry)
            {
                try
                {
                    // Try desperately to remove all files first
                    EmptyFolder(sDirectoryPath);
                    // And try to remove the empty folder itself (It might have empty folders inside)
                    Directory.Delete(sDirectoryPath, true);
                }
                catch (Exception)
                {
                    throw new Exception($"Can't delete directory: {sDirectoryPath}");
                }
            }
            else
            {
                try
                {
                    Directory.Delete(sDirectoryPath, true);
                    // A recursive Delete may still leave the folder visible for a moment, so it is
                    // re-checked after nWaitExist.
                    if (Directory.Exists(sDirectoryPath))
                    {
                        Thread.Sleep(nWaitExist);
                        if (Directory.Exists(sDirectoryPath))
                        {
                            SafeDeleteDirectory(sDirectoryPath, nErrorRetry + 1, nNbErrorRetry, nWaitExist, nWaitError);
                        }
                    }
                }
                catch (Exception)
                {
                    Thread.Sleep(nWaitError);
                    // If the folder vanished despite the exception, the error is dropped and the
                    // method returns normally.
                    if (Directory.Exists(sDirectoryPath))
                    {
                        SafeDeleteDirectory(sDirectoryPath, nErrorRetry + 1, nNbErrorRetry, nWaitExist, nWaitError);
                    }
                }
            }
        }

        /// <summary>
        /// Passing null as the new name with the delay flag asks Windows to remove the path at the
        /// next restart; a directory is removed only if it is empty by then.
        /// </summary>
        public static void DeleteFileOrEmptyDirectoryOnNextReboot(string sPath)
        {
            MoveFileEx(sPath, null, MoveFileFlags.DelayUntilReboot);
        }

        /// <summary>
        /// Registers every file and subfolder before the folder itself, depth first, so each
        /// folder's contents are scheduled ahead of it.
        /// </summary>
        public static void DeleteDirectoryOnNextReboot(string sDirectoryPath)
        {
            foreach (string sSubDirectoryPath in Directory.GetDirectories(sDirectoryPath, "*", SearchOption.TopDirectoryOnly))
            {
                DeleteDirectoryOnNextReboot(sSubDirectoryPath);
            }

            foreach (string sFilePath in Directory.GetFiles(sDirectoryPath, "*", SearchOption.TopDirectoryOnly))
            {
                DeleteFileOrEmptyDirectoryOnNextReboot(sFilePath);
            }

            DeleteFileOrEmptyDirectoryOnNextReboot(sDirectoryPath);
        }

        /// <summary>
        /// Like EmptyFolder, but every failure is silently ignored, including failures to list a
        /// folder, so it removes as much as it can and never throws.
        /// </summary>
        public static void EmptyFolderContinuOnError(string sFolder)
        {
            if (Directory.Exists(sFolder))
            {
                try
                {
                    DirectoryInfo oDirInfo = new DirectoryInfo(sFolder);
                    foreach (FileInfo file in oDirInfo.GetFiles())
                    {
                        try
                        {
                            SafeDeleteFile(file.FullName);
                        }
                        catch
                        {
                        }
                    }

                    foreach (DirectoryInfo subDirectory in oDirInfo.GetDirectories())
                    {
                        // The subfolder is emptied first so the following directory delete has
                        // less left to fail on.
                        EmptyFolderContinuOnError(subDirectory.FullName);
                        try
                        {
                            SafeDeleteDirectory(subDirectory.FullName);
                        }
                        catch
                        {
                        }
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Deletes top-level files, then whole subfolders, leaving sFolder itself in place; any
        /// failure that survives the retries propagates.
        /// </summary>
        public static void EmptyFolder(string sFolder)
        {
            if (Directory.Exists(sFolder))
            {
                DirectoryInfo oDirInfo = new DirectoryInfo(sFolder);
                foreach (FileInfo file in oDirInfo.GetFiles())
                {
                    SafeDeleteFile(file.FullName);
                }
                foreach (DirectoryInfo subDirectory in oDirInfo.GetDirectories())
                {
                    SafeDeleteDirectory(subDirectory.FullName);
                }
            }
        }

        /// <summary>
        /// Deletes only top-level files; subfolders are untouched. With no date, every file goes.
        /// </summary>
        public static void CleanUpFolder(string sFolder, DateTime? oBeforeDT = null)
        {
            if (Directory.Exists(sFolder))
            {
                DirectoryInfo oDirInfo = new DirectoryInfo(sFolder);
                FileInfo[] files = oDirInfo.GetFiles();
                foreach (FileInfo file in files)
                {
                    // A file is kept only when a date is given and its LastWriteTime is at or
                    // after it; with a cut-off of 12:00, a file written at 11:59 is deleted and
                    // one written at 12:00 is kept.
                    if (!(oBeforeDT.HasValue && (file.LastWriteTime >= oBeforeDT.Value)))
                    {
                        SafeDeleteFile(file.FullName);
                    }
                }
            }
        }

        /// <summary>
        /// Keeps the newest nMaximumFile top-level files by LastWriteTime; with 8 files and a
        /// maximum of 5, the 3 oldest are deleted. A maximum of zero or less removes all of them.
        /// </summary>
        public static void CleanUpFolderCount(string sFolder, int nMaximumFile)
        {
            if (Directory.Exists(sFolder))
            {
                DirectoryInfo oDirInfo = new DirectoryInfo(sFolder);
                FileInfo[] files = oDirInfo.GetFiles();
                int nNbFile = files.Count();
                if (nNbFile > nMaximumFile)
                {
                    // Sorting ascending puts the oldest first, so the loop deletes from the old
                    // end until the count reaches the limit.
                    files = files.OrderBy(oFile => oFile.LastWriteTime).ToArray();
                    foreach (FileInfo file in files)
                    {
                        if (nNbFile <= nMaximumFile)
                            break;
                        SafeDeleteFile(file.FullName);
                        nNbFile--;
                    }
                }
            }
        }

        /// <summary>
        /// Guarantees afterwards that the folder exists and is empty, whichever state it started
        /// in.
        /// </summary>
        public static void SafeEmptyFolder(string sFolder)
        {
            if (!Directory.Exists(sFolder))
            {
                Directory.CreateDirectory(sFolder);
            }
            else
            {
                EmptyFolder(sFolder);
            }
        }

        /// <summary>
        /// sDestinationFilePath is the full target path; its folder is created if needed.
        /// </summary>
        public static void SafeMoveToDir(string sSourceFilePath, string sDestinationFilePath)
        {
            if (File.Exists(sSourceFilePath))
            {
                SafeCreateDir(Path.GetDirectoryName(sDestinationFilePath));
                // The destination is removed first because the two-argument File.Move throws when
                // the target already exists.
                SafeDeleteFile(sDestinationFilePath);
                File.Move(sSourceFilePath, sDestinationFilePath);
            }
        }

        /// <summary>
        /// Returns null when the file does not exist, as both GetFileMd5 and GetFileSha512 do.
        /// </summary>
        public static string GetFileHash(string sFilePath, eHashType eHashType)
        {
            if (eHashType == eHashType.Md5)
                return GetFileMd5(sFilePath);
            return GetFileSha512(sFilePath);
        }

        public static string GetStreamHash(Stream oStream, eHashType eHashType)
        {
            if (eHashType == eHashType.Md5)
                return GetStreamMd5(oStream);
            return GetStreamSha512(oStream);
        }

        public static string GetByteArrayHash(byte[] aByte, eHashType eHashType)
        {
            if (eHashType == eHashType.Md5)
                return GetByteArrayMd5(aByte);
            return GetByteArraySha512(aByte);
        }

        public static string GetFileMd5(string sFilePath)
        {
            string sMd5 = null;
            if (File.Exists(sFilePath))
            {
                using (var stream = File.OpenRead(sFilePath))
                {
                    sMd5 = GetStreamMd5(stream);
                }
            }
            return sMd5;
        }

        /// <summary>
        /// The stream must be seekable. The hash always covers the whole stream from offset 0,
        /// whatever the current Position.
        /// </summary>
        public static string GetStreamMd5(Stream oStream)
        {
            long lStreamPos = oStream.Position;
            oStream.Position = 0;
            using (var md5provider = new MD5CryptoServiceProvider())
            {
                byte[] aHashBytes = md5provider.ComputeHash(oStream);
                // Restores the caller's position so hashing has no visible effect on later reads.
                oStream.Position = lStreamPos;
                // Keeps BitConverter's hyphens, giving 47 characters such as "9E-10-…" for the
                // 16-byte digest, unlike the SHA-512 methods.
                return BitConverter.ToString(aHashBytes);
            }
        }

        public static string GetByteArrayMd5(byte[] aByte)
        {
            using (var md5provider = new MD5CryptoServiceProvider())
            {
                var aHashBytes = md5provider.ComputeHash(aByte);
                return BitConverter.ToString(aHashBytes);
            }
        }

        public static string GetFileSha512(string sFilePath)
        {
            string sSha512 = null;
            if (File.Exists(sFilePath))
            {
                using (var stream = File.OpenRead(sFilePath))
                {
                    sSha512 = GetStreamSha512(stream);
                }
            }
            return sSha512;
        }

        /// <summary>
        /// Works like GetStreamMd5: the stream must be seekable, the hash runs from offset 0, and
        /// the caller's position is restored.
        /// </summary>
        public static string GetStreamSha512(Stream oStream)
        {
            long lStreamPos = oStream.Position;
            oStream.Position = 0;
            using (var SHA512provider = new SHA512Managed())
            {
                byte[] aHashBytes = SHA512provider.ComputeHash(oStream);
                oStream.Position = lStreamPos;
                // Hyphens are stripped, so the 64-byte digest becomes 128 upper-case hex
                // characters.
                return BitConverter.ToString(aHashBytes).Replace("-", "");
            }
        }

        public static string GetByteArraySha512(byte[] aByte)
        {
            using (var SHA512provider = new SHA512Managed())
            {
                var aHashBytes = SHA512provider.ComputeHash(aByte);
                return BitConverter.ToString(aHashBytes).Replace("-", "");
            }
        }

        /// <summary>
        /// Never returns sFilePath itself. It tries "name (0).ext", "name (1).ext" and so on up to
        /// index nMaxIndex - 1; for example "C:\logs\run.txt" first tries "C:\logs\run (0).txt".
        /// With nMaxIndex of zero or less it throws at once.
        /// </summary>
        public static string GetNextAvailableFileName(string sFilePath, int nMaxIndex)
        {
            if (string.IsNullOrEmpty(sFilePath))
                throw new Exception("Invalid file path");

            // the braces of the path are doubled, so that only the index is formatted below
            string sFormatTarget = string.Format("{0} ({{0}}){1}",
                Path.Combine(Path.GetDirectoryName(sFilePath), Path.GetFileNameWithoutExtension(sFilePath)).Replace("{", "{{").Replace("}", "}}"),
                Path.GetExtension(sFilePath).Replace("{", "{{").Replace("}", "}}"));

            for (int i = 0; i < nMaxIndex; i++)
            {
                string sTarget = string.Format(sFormatTarget, i);
                // Only files are checked, so a directory with the candidate name does not block
                // it.
                if (!File.Exists(sTarget))
                    return sTarget;
            }

            throw new Exception("Failed to find an available name");
        }

        /// <summary>
        /// Removes invalid file-name characters first, then truncates, so the length limit applies
        /// to the cleaned text.
        /// </summary>
        public static string StripIllegalCharacters(string sFilePath, int nMax)
        {
            if (string.IsNullOrWhiteSpace(sFilePath))
                return sFilePath;
            return StripMaxLengthCharacters(StripIllegalCharacters(sFilePath), nMax);
        }

        public static string StripIllegalCharacters(string sFilePath)
        {
            if (string.IsNullOrWhiteSpace(sFilePath))
                return sFilePath;

            // The invalid file-name set includes '/' (and on Windows also '\' and ':'), so a full
            // path loses its separators; on Windows "a:b?.txt" becomes "ab.txt".
            var regexSearch = string.Format("[{0}]", Regex.Escape(new string(Path.GetInvalidFileNameChars())));
            var regex = new Regex(regexSearch, RegexOptions.Compiled | RegexOptions.Singleline | RegexOptions.CultureInvariant);
            return regex.Replace(sFilePath, string.Empty);
        }

        public static string StripPathIllegalCharacters(string sPath)
        {
            if (string.IsNullOrWhiteSpace(sPath))
                return sPath;

            // Uses the smaller invalid-path set, so directory separators survive; the regex is
            // rebuilt and compiled on every call.
            var regexSearch = string.Format("[{0}]", Regex.Escape(new string(Path.GetInvalidPathChars())));
            var regex = new Regex(regexSearch, RegexOptions.Compiled | RegexOptions.Singleline | RegexOptions.CultureInvariant);
            return regex.Replace(sPath, string.Empty);
        }

        /// <summary>
        /// nMax must not be negative, or Substring throws. Truncation can cut off an extension:
        /// "report.txt" with 6 becomes "report".
        /// </summary>
        public static string StripMaxLengthCharacters(string sFilePath, int nMax)
        {
            if (string.IsNullOrWhiteSpace(sFilePath))
                return sFilePath;
            if (sFilePath.Length <= nMax)
                return sFilePath;
            return sFilePath.Substring(0, nMax);
        }

        /// <summary>
        /// Entries are written in archive order and existing files are overwritten. An entry that
        /// is neither a file nor a directory is skipped.
        /// </summary>
        public static void Extract(string sDestPath, Stream oZippedStream)
        {
            Directory.CreateDirectory(sDestPath);

            string sFullDestPath = Path.GetFullPath(sDestPath);
            // The trailing separator matters: without it, an entry resolving to "C:\out2\x" would
            // pass a prefix check against "C:\out".
            string sDestRoot = sFullDestPath.EndsWith(Path.DirectorySeparatorChar.ToString())
                ? sFullDestPath
                : sFullDestPath + Path.DirectorySeparatorChar;

            // 2 << 18 is 524,288 bytes, the chunk size for copying each entry.
            const int nBufferSizeBytes = 2 << 18; // 512kb Memory Buffer

            using (var zipStream = new ZipInputStream(oZippedStream))
            {
                var aBuffer = new byte[nBufferSizeBytes];
                ZipEntry oEntry;
                while ((oEntry = zipStream.GetNextEntry()) != null)
                {
                    // GetFullPath resolves ".." segments, and Path.Combine returns an absolute
                    // entry name unchanged, so both kinds of escape appear here as paths outside
                    // the root.
                    string sEntryName = Path.GetFullPath(Path.Combine(sFullDestPath, oEntry.Name));
                    // Any entry that would land outside sDestPath stops the whole extraction;
                    // entries already written stay on disk.
                    if (!sEntryName.StartsWith(sDestRoot, StringComparison.Ordinal))
                    {
                        throw new Exception($"Invalid zip entry path: {oEntry.Name}");
                    }
                    if (oEntry.IsDirectory)
                    {
                        SafeCreateDir(sEntryName);
                    }
                    else if (oEntry.IsFile)
                    {
                        SafeCreateFileDir(sEntryName);
                        // Reading from ZipInputStream returns 0 at the end of the current entry,
                        // which ends this copy loop before the next GetNextEntry.
                        using (var targetFileStream = new FileStream(sEntryName, FileMode.Create, FileAccess.Write, FileShare.None))
                        {
                            int nByteRead = zipStream.Read(aBuffer, 0, nBufferSizeBytes);
                            while (nByteRead > 0)
                            {
                                targetFileStream.Write(aBuffer, 0, nByteRead);
                                nByteRead = zipStream.Read(aBuffer, 0, nBufferSizeBytes);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// FileMode.Create truncates an existing archive at sDestFilePath.
        /// </summary>
        public static void CompressFolder(string sDestFilePath, string sSourcePath)
        {
            using (var stream = new FileStream(sDestFilePath, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                CompressFolder(stream, sSourcePath);
            }
        }

        public static void CompressFolder(Stream oDestStream, string sSourcePath)
        {
            using (var zipOutputStream = new ZipOutputStream(oDestStream))
            {
                // Level 9 is the highest compression level that SharpZipLib accepts.
                zipOutputStream.SetLevel(9);
                var oDirInfo = new DirectoryInfo(sSourcePath);
                RecursiveCompress(string.Empty, oDirInfo, zipOutputStream);
                // Finish writes the archive's central directory; without it the output is not a
                // readable zip.
                zipOutputStream.Finish();
            }
        }

        /// <summary>
        /// Writes each folder's files, then an explicit "name/" entry for each subfolder before
        /// recursing, so empty folders are preserved. For source\a.txt and source\sub\b.txt, the
        /// entries are "a.txt", "sub/", "sub/b.txt".
        /// </summary>
        private static void RecursiveCompress(string sRelativeDir, DirectoryInfo oDirInfo, ZipOutputStream oZipOutputStream)
        {
            var aFileInfos = oDirInfo.GetFiles();
            foreach (FileInfo oFileInfo in aFileInfos)
            {
                // Path.Combine uses '\' on Windows; zip entry names need '/'.
                var oEntry = new ZipEntry(Path.Combine(sRelativeDir, oFileInfo.Name).Replace('\\', '/'));
                oZipOutputStream.PutNextEntry(oEntry);
                using (FileStream stream = new FileStream(oFileInfo.FullName, FileMode.Open, FileAccess.Read))
                {
                    byte[] buffer = new byte[4096]; //Creates a 4KB buffer
                    int bytesRead;
                    while ((bytesRead = stream.Read(buffer, 0, 4096)) > 0) //Reads a Max of 4KB with each Read. bytesread records the actual size read
                    {
                        oZipOutputStream.Write(buffer, 0, bytesRead); //Writes a Max of 4KB  
                    }
                }
            }

            // Handle folders
            var aDirInfos = oDirInfo.GetDirectories();
            foreach (DirectoryInfo oSubDirInfo in aDirInfos)
            {
                var sRelativePath = Path.Combine(sRelativeDir, oSubDirInfo.Name).Replace('\\', '/');
                // The trailing '/' is what marks the entry as a directory, which Extract
                // recognises through IsDirectory.
                var oEntry = new ZipEntry(sRelativePath + "/");
                oZipOutputStream.PutNextEntry(oEntry);

                RecursiveCompress(sRelativePath, oSubDirInfo, oZipOutputStream);
            }
        }

        /// <summary>
        /// Polls every 25 ms and throws after about 15 s if the folder still exists; useful after a
        /// delete that may complete asynchronously.
        /// </summary>
        public static void WaitDirectoryDelete(string sDirectory)
        {
            DateTime oEndDT = DateTime.Now.AddSeconds(15);
            while (Directory.Exists(sDirectory))
            {
                if (DateTime.Now > oEndDT)
                    throw new Exception("Timeout");
                Thread.Sleep(25);
            }
        }

        /// <summary>
        /// Same polling and 15 s limit as WaitDirectoryDelete, but for a file.
        /// </summary>
        public static void WaitFileDelete(string sFile)
        {
            DateTime oEndDT = DateTime.Now.AddSeconds(15);
            while (File.Exists(sFile))
            {
                if (DateTime.Now > oEndDT)
                    throw new Exception("Timeout");
                Thread.Sleep(25);
            }
        }

        /// <summary>
        /// https://stackoverflow.com/questions/54531222/relativepath-to-absolutepath-and-vice-versa
        /// </summary>
        /// <param name="sReferencePath">A reference path (eg. a folder)</param>
        /// <param name="sAbsoluteInputPath">The path to be made relative</param>
        /// <returns>A path relative to sReferencePath for the file or folder specified by sAbsoluteInputPath</returns>
        public static string GetRelativePath(string sReferencePath, string sAbsoluteInputPath)
        {
            // Both arguments must be absolute paths, since the Uri constructor rejects relative
            // ones.
            Uri oAbsoluteInputPath = new Uri(sAbsoluteInputPath);
            string sReferencePath2 = sReferencePath.TrimEnd();
            // A trailing separator makes the reference count as a folder; otherwise
            // MakeRelativeUri would resolve against its parent.
            if (!sReferencePath2.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                sReferencePath2 += Path.DirectorySeparatorChar;
            }
            Uri oReferenceUri = new Uri(sReferencePath2);
            // The result uses '/' separators and is unescaped, so "%20" becomes a space. For
            // example, "C:\data" and "C:\data\logs\a.txt" give "logs/a.txt".
            return Uri.UnescapeDataString(oReferenceUri.MakeRelativeUri(oAbsoluteInputPath).ToString());
        }


        /// <summary>
        /// Determines a text file's encoding by analyzing its byte order mark (BOM).
        /// Falls back to content analysis, then to the default encoding, when no BOM is found.
        /// </summary>
        /// <param name="sFilename">The text file to analyze.</param>
        /// <returns>The detected encoding.</returns>
        /// <link>https://stackoverflow.com/a/38337245</link>
        public static Encoding GetEncoding(string sFilename)
        {
            long lFileAnalyzeLength = 1000;
            byte[] aBuffer;
            using (var file = new FileStream(sFilename, FileMode.Open, FileAccess.Read))
            {
                // At most the first 1000 bytes are examined. An empty file gives an empty buffer:
                // no step matches, the 0/0 ratios are NaN and fail the comparisons, and
                // Encoding.Default is returned.
                long nAvailable = file.Length;
                if (nAvailable < lFileAnalyzeLength)
                {
                    lFileAnalyzeLength = nAvailable;
                }
                aBuffer = new byte[lFileAnalyzeLength];
                file.Read(aBuffer, 0, aBuffer.Length);
            }

            // Analyze the BOM
            if (aBuffer.Length >= 4 && aBuffer[0] == 0x00 && aBuffer[1] == 0x00 && aBuffer[2] == 0xfe && aBuffer[3] == 0xff) return System.Text.Encoding.GetEncoding("utf-32BE");  //UTF-32BE
            if (aBuffer.Length >= 4 && aBuffer[0] == 0xff && aBuffer[1] == 0xfe && aBuffer[2] == 0x00 && aBuffer[3] == 0x00) return System.Text.Encoding.UTF32;    //UTF-32LE
            if (aBuffer.Length >= 2 && aBuffer[0] == 0xfe && aBuffer[1] == 0xff) return System.Text.Encoding.BigEndianUnicode;     //UTF-16BE
            if (aBuffer.Length >= 2 && aBuffer[0] == 0xff && aBuffer[1] == 0xfe) return System.Text.Encoding.Unicode;              //UTF-16LE
            if (aBuffer.Length >= 3 && aBuffer[0] == 0xef && aBuffer[1] == 0xbb && aBuffer[2] == 0xbf) return System.Text.Encoding.UTF8;
            if (aBuffer.Length >= 3 && aBuffer[0] == 0x2b && aBuffer[1] == 0x2f && aBuffer[2] == 0x76) return System.Text.Encoding.GetEncoding("UTF-7");

            // If the BOM is not found, loop through the bytes to figure out presence of multi-byte sequences
            // if present then try loading them up in different encodings  
            int i = 0;
            // Ends true only if at least one well-formed multi-byte UTF-8 sequence was seen and no
            // invalid lead byte was met; pure ASCII leaves it false.
            bool bUTF8Faulted = false;
            // Stopping four bytes short keeps every i + 1 to i + 3 lookahead inside the buffer;
            // those last bytes are not checked.
            while (i < lFileAnalyzeLength - 4)
            {
                if (aBuffer[i] <= 0x7F)
                {
                    ++i;
                    continue;
                }
                else if (aBuffer[i] >= 0xC2 && aBuffer[i] <= 0xDF && aBuffer[i + 1] >= 0x80 && aBuffer[i + 1] < 0xC0)
                {
                    i += 2;
                    bUTF8Faulted = true;
                }
                else if (aBuffer[i] >= 0xE0 && aBuffer[i] <= 0xEF && aBuffer[i + 1] >= 0x80 && aBuffer[i + 1] < 0xC0 && aBuffer[i + 2] >= 0x80 && aBuffer[i + 2] < 0xC0)
                {
                    i += 3;
                    bUTF8Faulted = true;
                }
                else if (aBuffer[i] >= 0xF0 && aBuffer[i] <= 0xF4 && aBuffer[i + 1] >= 0x80 && aBuffer[i + 1] < 0xC0 && aBuffer[i + 2] >= 0x80 && aBuffer[i + 2] < 0xC0 && aBuffer[i + 3] >= 0x80 && aBuffer[i + 3] < 0xC0)
                {
                    i += 4;
                    bUTF8Faulted = true;
                }
                else
                {
                    // One malformed sequence rules out UTF-8 even if valid ones came before.
                    bUTF8Faulted = false;
                    break;
                }
            }
            if (bUTF8Faulted)
                return Encoding.UTF8;

            // If all else fails, read some of the headers and try to figure out character set
            double nCharSetLimit = 0.1;
            // Counts zero bytes at even offsets. Dividing by the full length, 11 zeros in a
            // 100-byte sample gives 0.11, which exceeds 0.1 and selects big-endian UTF-16.
            int nUnknownByteCount = 0;
            for (i = 0; i < lFileAnalyzeLength; i += 2)
            {
                if (aBuffer[i] == 0) nUnknownByteCount += 1;
            }
            if ((double)nUnknownByteCount / lFileAnalyzeLength > nCharSetLimit) return Encoding.BigEndianUnicode;

            nUnknownByteCount = 0;
            for (i = 1; i < lFileAnalyzeLength; i += 2)
            {
                if (aBuffer[i] == 0) nUnknownByteCount += 1;
            }
            // The odd-offset count works the same way for little-endian UTF-16.
            if ((double)nUnknownByteCount / lFileAnalyzeLength > nCharSetLimit) return Encoding.Unicode;

            // Find encoding from html or xml format
            for (i = 0; i < lFileAnalyzeLength - 9; i++)
            {
                // Looks for a case-insensitive "charset=" or "encoding=" as found in HTML or XML
                // headers. The loop bound leaves room for the nine-byte keyword.
                if (((aBuffer[i] == 0x63 || aBuffer[i] == 0x43) &&     // c or C
                    (aBuffer[i + 1] == 0x68 || aBuffer[i + 1] == 0x48) &&     // h or H
                    (aBuffer[i + 2] == 0x61 || aBuffer[i + 2] == 0x41) &&     // a or A
                    (aBuffer[i + 3] == 0x72 || aBuffer[i + 3] == 0x52) &&     // r or R
                    (aBuffer[i + 4] == 0x73 || aBuffer[i + 4] == 0x53) &&     // s or S
                    (aBuffer[i + 5] == 0x65 || aBuffer[i + 5] == 0x45) &&     // e or E
                    (aBuffer[i + 6] == 0x74 || aBuffer[i + 6] == 0x54) &&     // t or T
                    (aBuffer[i + 7] == 0x3d)                                 // =
                    ) ||

                    ((aBuffer[i] == 0x65 || aBuffer[i] == 0x45) &&     // e or E
                    (aBuffer[i + 1] == 0x6e || aBuffer[i + 1] == 0x4e) &&     // n or N
                    (aBuffer[i + 2] == 0x63 || aBuffer[i + 2] == 0x43) &&     // c or C
                    (aBuffer[i + 3] == 0x6f || aBuffer[i + 3] == 0x4f) &&     // o or O
                    (aBuffer[i + 4] == 0x64 || aBuffer[i + 4] == 0x44) &&     // d or D
                    (aBuffer[i + 5] == 0x69 || aBuffer[i + 5] == 0x49) &&     // i or I
                    (aBuffer[i + 6] == 0x6e || aBuffer[i + 6] == 0x4e) &&     // n or N
                    (aBuffer[i + 7] == 0x67 || aBuffer[i + 7] == 0x47) &&     // g or G
                    (aBuffer[i + 8] == 0x3d)                                 // =
                    ))
                {
                    // Skips past the keyword (8 or 9 bytes) so i points at the value.
                    if (aBuffer[i] == 0x63 || aBuffer[i] == 0x43) i += 8; else i += 9;
                    // Skips one opening quote, single or double, so the name starts at its first
                    // character.
                    if (aBuffer[i] == 0x22 || aBuffer[i] == 0x27) ++i;

                    int j1 = i;
                    // Collects letters, digits, '-' and '_', stopping at the first other byte or
                    // at the end of the sample.
                    while (i < lFileAnalyzeLength)
                    {
                        if (aBuffer[i] != 0x2d && aBuffer[i] != 0x5f && (aBuffer[i] < 0x30 || aBuffer[i] > 0x39) &&
                        (aBuffer[i] < 0x41 || aBuffer[i] > 0x5a) && (aBuffer[i] < 0x61 || aBuffer[i] > 0x7a))
                            break;
                        ++i;
                    }
                    var aReadEncoding = new byte[i - j1];
                    Array.Copy(aBuffer, j1, aReadEncoding, 0, i - j1);
                    try
                    {
                        // Unknown names throw here, and so does a failed trial decode of the
                        // sample, which also catches an empty name.
                        var oTestEncoding = System.Text.Encoding.GetEncoding(System.Text.Encoding.ASCII.GetString(aReadEncoding));

                        oTestEncoding.GetString(aBuffer);
                        return oTestEncoding;
                    }
                    catch
                    {
                        // The first declaration found decides the result; if it fails, the scan
                        // stops and the default encoding is used.
                        break;
                    }
                }
            }
            return Encoding.Default;
        }

        /// <summary>
        /// Adds one allow-or-deny rule for oSID to the folder, creating the folder first. Returns
        /// false on any exception instead of throwing.
        /// </summary>
        [SupportedOSPlatform("windows")]
        public static bool SetDirectorySecurity(string sDirectoryPath, SecurityIdentifier oSID, FileSystemRights oRight, AccessControlType oControlType)
        {
            try
            {
                // Expands forms like %ProgramData% so callers can pass environment-relative paths.
                var sExpandedDirectoryPath = Environment.ExpandEnvironmentVariables(sDirectoryPath);
                SafeCreateDir(sExpandedDirectoryPath);

                // Add insert rights to directory and subfolder
                var oFolderInfo = new DirectoryInfo(sExpandedDirectoryPath);

                DirectorySecurity oFolderSecurity = oFolderInfo.GetAccessControl();
                // The container and object inherit flags, with no propagation limits, apply the
                // rule to the folder itself, its subfolders and its files.
                FileSystemAccessRule oCurrentCustomRule = new FileSystemAccessRule(oSID,
                                                        oRight,
                                                        InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                                                        PropagationFlags.None,
                                                        oControlType);
                // AddAccessRule merges with the existing rules rather than replacing them, and
                // SetAccessControl then writes the result back.
                oFolderSecurity.AddAccessRule(oCurrentCustomRule);
                oFolderInfo.SetAccessControl(oFolderSecurity);

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
