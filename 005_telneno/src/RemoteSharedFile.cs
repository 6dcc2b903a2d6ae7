/*
 * Copies one file from a network share into a local folder, holding a Base.RemoteAccess object
 * built from the given domain and credentials for the duration of the copy.
 */
using System;
using System.IO;

namespace telneno
{
    public static class RemoteSharedFile
    {
        private const string MSG_FILE_NOT_FOUND = "File on remote server does not exist.";

        /// <summary>
        /// This Method can copy file from a User Rigth UNC directory without Administrator account
        /// </summary>
        public static void CopyRemoteFile(string sRemoteFilePath, string sLocalPath, string sDomain, string sUser, string sPassword)
        {
            // With an empty sUser the using block holds null and runs under the current identity;
            // otherwise the object is disposed after the copy, even when the existence check
            // throws.
            using (string.IsNullOrEmpty(sUser) ? null : new Base.RemoteAccess(sDomain, sUser, sPassword))
            {
                if (!File.Exists(sRemoteFilePath))
                {
                    throw new Exception(MSG_FILE_NOT_FOUND);
                }
                // The destination keeps the remote file's name, so "a.txt" copied into "C:\Temp"
                // becomes "C:\Temp\a.txt".
                FileUtils.SafeCopyToDir(sRemoteFilePath, Path.Combine(sLocalPath, Path.GetFileName(sRemoteFilePath)));
            }
        }
    }
}
