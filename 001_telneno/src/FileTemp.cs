/*
 * Manages a temporary file with a random GUID name inside a given directory. The constructor
 * ensures the directory exists and picks a name, GeneratedFileStream opens the stream, and Dispose
 * closes the stream and deletes the file.
 */
using System;
using System.IO;

namespace telneno
{
    public class FileTemp : IDisposable
    {
        public FileTemp(string sDir)
        {
            Dir = sDir;
            FileUtils.SafeCreateDir(sDir);
            GenerateFile();
        }

        public string Dir { get; set; }

        public string FileName { get; set; }

        /// <summary>
        /// Recomputed on every access, so changing Dir or FileName afterwards redirects later
        /// Delete and stream calls to another path.
        /// </summary>
        public string FullPath => Path.Combine(Dir, FileName);

        public FileStream FileStream { get; private set; }

        /// <summary>
        /// Both steps ignore failures, so disposal does not throw, and deletion is tried even when
        /// closing fails.
        /// </summary>
        public void Dispose()
        {
            try
            {
                CloseFileStream();
            }
            catch (Exception)
            {
                //ignored
            }

            try
            {
                Delete();
            }
            catch (Exception)
            {
                //ignored
            }
        }

        public void Delete() { FileUtils.SafeDeleteFile(FullPath, 5, 100, 500); }

        public void CloseFileStream()
        {
            if (FileStream != null)
            {
                FileStream.Close();
                FileStream = null;
            }
        }

        private void GenerateFile() { GenerateFile(0, 10); }

        /// <summary>
        /// If clearing the chosen path throws, a new GUID is tried. With the defaults nPos runs
        /// from 0 to 10, so 11 names are tried before giving up.
        /// </summary>
        private void GenerateFile(int nPos, int nRetry)
        {
            FileName = Guid.NewGuid().ToString();
            try
            {
                FileUtils.SafeDeleteFile(FullPath, 1, 100, 500);
            }
            catch (Exception)
            {
                if (nPos >= nRetry) { throw new Exception("Impossible to generate Temp File"); }
                GenerateFile(++nPos, nRetry);
            }
        }

        public void GeneratedFileStream(int nLength)
        {
            // FileMode.Create creates or truncates the file; nLength sets the stream's buffer
            // size, and other handles may also read and write the file.
            FileStream = new FileStream(FullPath, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite, nLength);
        }
    }
}
