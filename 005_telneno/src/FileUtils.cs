/*
 * Static helpers for Windows file-system chores: creating, copying, moving and deleting files and
 * folder trees, pruning folders by age or count, hashing files, streams and byte arrays, building
 * unused or stripped file names, zipping and unzipping folders, and guessing a text file's
 * encoding. Many operations first check that their source exists and otherwise do nothing.
 * Deletions go through SafeDeleteFile and SafeDeleteDirectory, which retry with sleeps, so the
 * emptying and cleanup methods share their delays and their exceptions. Each hash algorithm has
 * one stream routine that the file wrapper reuses, and the zip helpers pair a recursive writer
 * with an entry-by-entry reader.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Threading;
using ICSharpCode.SharpZipLib.Zip;
using System.Runtime.InteropServices;

namespace telneno {
	public static class FileUtils {

		/// <summary>
		/// Win32 call used only for delayed deletion: a null new name with DelayUntilReboot asks
		/// Windows to remove the path at the next restart.
		/// </summary>
		[DllImport( "kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true )]
		[return: MarshalAs( UnmanagedType.Bool )]
		static extern bool MoveFileEx( string lpExistingFileName, string lpNewFileName, MoveFileFlags dwFlags);
		[Flags]
		enum MoveFileFlags
		{
			DelayUntilReboot = 0x00000004,
		}

		/// <summary>
		/// Creates the folder and any missing parents; an existing folder is left as it is.
		/// </summary>
		public static void SafeCreateDir( string sFolder ) {
			if ( !Directory.Exists( sFolder ) ) {
				Directory.CreateDirectory( sFolder );
			}
		}

		/// <summary>
		/// Ensures the folder that will hold sFile exists, so a following create or copy of the
		/// file does not fail on a missing directory.
		/// </summary>
		public static void SafeCreateFileDir( string sFile ) {
			SafeCreateDir( Path.GetDirectoryName( sFile ) );
		}

		/// <summary>
		/// Copies the file into a subfolder beside it, overwriting: C:\data\a.txt with sSubDir
		/// "bak" goes to C:\data\bak\a.txt. A missing source does nothing.
		/// </summary>
		public static void SafeCopyToSubDir( string sFilePath, string sSubDir ) {
			if ( File.Exists( sFilePath ) ) {
				string sParrentFolder = Path.GetDirectoryName( sFilePath );
				string sDestinationFolder = Path.Combine( sParrentFolder, sSubDir );
				SafeCreateDir( sDestinationFolder );
				string sName = Path.GetFileName( sFilePath );
				string sDestinationFile = Path.Combine( sDestinationFolder, sName );
				File.Copy( sFilePath, sDestinationFile, true );
			}
		}

		/// <summary>
		/// Copies to a full destination file path, creating its parent folder first and overwriting
		/// any existing file.
		/// </summary>
		public static void SafeCopyToDir( string sSourceFilePath, string sDestinationFilePath ) {
			if ( File.Exists( sSourceFilePath ) ) {
				string sParrentFolder = Path.GetDirectoryName( sDestinationFilePath );
				SafeCreateDir( sParrentFolder );
				File.Copy( sSourceFilePath, sDestinationFilePath, true );
			}
		}

		/// <summary>
		/// Recursive copy, files first and then subfolders; with bOnErrorContinu a file that fails
		/// to copy is skipped instead of rethrown, but errors while listing folders still
		/// propagate.
		/// </summary>
		public static void SafeCopyFolder( string sSourceFolder, string sDestinationFolder, bool bOnErrorContinu = false ) {
			if ( Directory.Exists( sSourceFolder ) ) {
				SafeCreateDir( sDestinationFolder );
				foreach ( string sFilePath in Directory.GetFiles( sSourceFolder ) ) {
					string sName = Path.GetFileName( sFilePath );
					string sDestinationFile = Path.Combine( sDestinationFolder, sName );
					try {
						File.Copy( sFilePath, sDestinationFile, true );
					} catch {
						if ( !bOnErrorContinu ) {
							throw;
						}
					}
				}
				foreach ( string sFolderPath in Directory.GetDirectories( sSourceFolder ) ) {
					// When the destination is a direct child of the source, spelled the same way,
					// it is skipped so the copy does not descend into its own output.
					if ( !sFolderPath.Equals( sDestinationFolder ) ) {
						string sFolderName = Path.GetFileName( sFolderPath );
						string sDestinationSubFolder = Path.Combine( sDestinationFolder, sFolderName );
						SafeCopyFolder( sFolderPath, sDestinationSubFolder, bOnErrorContinu );
					}
				}
			} else {
				// ignore
			}
		}

		/// <summary>
		/// Blank paths and missing files are ignored; otherwise the retry chain starts at attempt
		/// 0, by default with 5 retries, a 100 ms wait when the file still shows after deletion and
		/// 500 ms after an exception.
		/// </summary>
		public static void SafeDeleteFile( string sFilePath, int nNbErrorRetry = 5, int nWaitExist = 100, int nWaitError = 500 ) {
			if ( !string.IsNullOrWhiteSpace( sFilePath ) && File.Exists( sFilePath ) ) {
				SafeDeleteFile( sFilePath, 0, nNbErrorRetry, nWaitExist, nWaitError );
			}
		}
		/// <summary>
		/// Each attempt deletes the file; if the file is still listed after nWaitExist, or the
		/// delete threw, it recurses with nErrorRetry + 1, and once nErrorRetry exceeds
		/// nNbErrorRetry the call throws with the path.
		/// </summary>
		private static void SafeDeleteFile( string sFilePath, int nErrorRetry, int nNbErrorRetry, int nWaitExist, int nWaitError ) {
			if ( nErrorRetry > nNbErrorRetry ) {
				throw new Exception( "Can't delete file: " + sFilePath );
			} else {
				try {
					File.Delete( sFilePath );
					// A successful delete can leave the entry visible for a moment, so existence
					// is checked again after a short wait before another attempt.
					if ( File.Exists( sFilePath ) ) {
						Thread.Sleep( nWaitExist );
						if ( File.Exists( sFilePath ) ) {
							SafeDeleteFile( sFilePath, nErrorRetry + 1, nNbErrorRetry, nWaitExist, nWaitError );
						}
					}
					// ok
				} catch ( Exception ) {
					Thread.Sleep( nWaitError );
					SafeDeleteFile( sFilePath, nErrorRetry + 1, nNbErrorRetry, nWaitExist, nWaitError );
				}
			}
		}

		/// <summary>
		/// Same retry scheme as SafeDeleteFile, for a whole folder tree; a missing folder does
		/// nothing.
		/// </summary>
		public static void SafeDeleteDirectory( string sDirectoryPath, int nNbErrorRetry = 5, int nWaitExist = 100, int nWaitError = 500 ) {
			if ( Directory.Exists( sDirectoryPath ) ) {
				SafeDeleteDirectory( sDirectoryPath, 0, nNbErrorRetry, nWaitExist, nWaitError );
			}
		}
		private static void SafeDeleteDirectory( string sDirectoryPath, int nErrorRetry, int nNbErrorRetry, int nWaitExist, int nWaitError ) {
			// Once the retries are used up, a last try empties the folder item by item through
			// EmptyFolder, which has its own per-item retries, then deletes again; any failure
			// there becomes an exception naming the folder.
			if ( nErrorRetry > nNbErrorRetry ) {
				try {
					EmptyFolder( sDirectoryPath );
					Directory.Delete( sDirectoryPath, true );
				} catch ( Exception ) {
					throw new Exception( "Can't delete directory: " + sDirectoryPath );
				}
			} else {
				try {
					Directory.Delete( sDirectoryPath, true );
					if ( Directory.Exists( sDirectoryPath ) ) {
						Thread.Sleep( nWaitExist );
						if ( Directory.Exists( sDirectoryPath ) ) {
							SafeDeleteDirectory( sDirectoryPath, nErrorRetry + 1, nNbErrorRetry, nWaitExist, nWaitError );
						}
					}
					// ok
				} catch ( Exception ) {
					Thread.Sleep( nWaitError );
					// If the folder is gone despite the exception, the call ends without further
					// tries.
					if ( Directory.Exists( sDirectoryPath ) ) {
						SafeDeleteDirectory( sDirectoryPath, nErrorRetry + 1, nNbErrorRetry, nWaitExist, nWaitError );
					}
				}
			}
		}

		/// <summary>
		/// Registers the path for removal at the next Windows restart; a directory is removed then
		/// only if it is empty.
		/// </summary>
		public static void DeleteFileOrEmptyDirectoryOnNextReboot( string sPath ) {
			MoveFileEx( sPath, null, MoveFileFlags.DelayUntilReboot );
		}

		/// <summary>
		/// Registers depth-first: subfolders, then files, then the folder itself, so each folder's
		/// contents are queued before it and it is empty when its own delayed delete runs.
		/// </summary>
		public static void DeleteDirectoryOnNextReboot( string sDirectoryPath ) {
			foreach ( string sSubDirectoryPath in Directory.GetDirectories( sDirectoryPath, "*", SearchOption.TopDirectoryOnly ) ) {
				DeleteDirectoryOnNextReboot( sSubDirectoryPath );
			}
			foreach ( string sFilePath in Directory.GetFiles( sDirectoryPath, "*", SearchOption.TopDirectoryOnly ) ) {
				DeleteFileOrEmptyDirectoryOnNextReboot( sFilePath );
			}
			DeleteFileOrEmptyDirectoryOnNextReboot( sDirectoryPath );
		}

		/// <summary>
		/// Deletes every file and subfolder below sFolder but keeps sFolder. Each subfolder is
		/// emptied before it is deleted, and every error, including listing errors, is swallowed.
		/// </summary>
		public static void EmptyFolderContinuOnError( string sFolder ) {
			if ( Directory.Exists( sFolder ) ) {
				try {
					DirectoryInfo oDirInfo = new DirectoryInfo( sFolder );
					foreach ( FileInfo oChildFileInfo in oDirInfo.GetFiles() ) {
						try {
							SafeDeleteFile( oChildFileInfo.FullName );
						} catch {
							// ignore
						}
					}
					foreach ( DirectoryInfo oDirectoryInfo in oDirInfo.GetDirectories() ) {
						EmptyFolderContinuOnError( oDirectoryInfo.FullName );
						try {
							SafeDeleteDirectory( oDirectoryInfo.FullName );
						} catch {
							// ignore
						}
					}
				} catch {
					// ignore
				}
			} else {
				// ignore
			}

		}

		/// <summary>
		/// Same as EmptyFolderContinuOnError, except the first failure from SafeDeleteFile or
		/// SafeDeleteDirectory escapes and the remaining items stay in place.
		/// </summary>
		public static void EmptyFolder( string sFolder ) {
			if ( Directory.Exists( sFolder ) ) {
				DirectoryInfo oDirInfo = new DirectoryInfo( sFolder );
				foreach ( FileInfo oChildFileInfo in oDirInfo.GetFiles() ) {
					SafeDeleteFile( oChildFileInfo.FullName );
				}
				foreach ( DirectoryInfo oDirectoryInfo in oDirInfo.GetDirectories() ) {
					SafeDeleteDirectory( oDirectoryInfo.FullName );
				}
			} else {
				// ignore
			}
		}

		/// <summary>
		/// Deletes only the folder's top-level files and leaves subfolders alone; with oBeforeDT,
		/// only files last written strictly before it are deleted, so a file written exactly at the
		/// cutoff is kept.
		/// </summary>
		public static void CleanUpFolder( string sFolder, DateTime? oBeforeDT = null ) {
			if ( Directory.Exists( sFolder ) ) {
				DirectoryInfo oDirInfo = new DirectoryInfo( sFolder );
				foreach ( FileInfo oChildFileInfo in oDirInfo.GetFiles() ) {
					bool bDelete = true;
					if ( oBeforeDT.HasValue ) {
						bDelete = oChildFileInfo.LastWriteTime < oBeforeDT;
					}
					if ( bDelete ) {
						SafeDeleteFile( oChildFileInfo.FullName );
					}
				}
			} else {
				// ignore
			}
		}

		/// <summary>
		/// Keeps at most nMaximumFile top-level files by deleting the oldest by last write time
		/// first: 7 files with a maximum of 5 lose the 2 oldest.
		/// </summary>
		public static void CleanUpFolderCount( string sFolder, int nMaximumFile ) {
			if ( Directory.Exists( sFolder ) ) {
				DirectoryInfo oDirInfo = new DirectoryInfo( sFolder );
				FileInfo[] aFile = oDirInfo.GetFiles();
				int nFileCount = aFile.Count();
				if ( nFileCount > nMaximumFile ) {
					var aOrderedFiles = aFile.OrderBy( ( FileInfo oFile ) => oFile.LastWriteTime );
					foreach ( var oFile in aOrderedFiles) {
						if ( nFileCount <= nMaximumFile ) {
							break;
						} else {
							SafeDeleteFile( oFile.FullName );
							--nFileCount;
						}
					}
				}
			} else {
				// ignore
			}
		}

		/// <summary>
		/// Leaves sFolder existing and empty: creates it when absent, otherwise empties it with
		/// EmptyFolder, which can throw.
		/// </summary>
		public static void SafeEmptyFolder( string sFolder ) {
			if ( !Directory.Exists( sFolder ) ) {
				Directory.CreateDirectory( sFolder );
			} else {
				EmptyFolder( sFolder );
			}
			
		}

		/// <summary>
		/// Moves a file to a full destination path. The destination folder is created when absent;
		/// otherwise an existing destination file is deleted first, because File.Move does not
		/// overwrite. A missing source does nothing.
		/// </summary>
		public static void SafeMoveToDir( string sSourceFilePath, string sDestinationFilePath ) {
			if ( File.Exists( sSourceFilePath ) ) {
				string sDestinationParrentFolder = Path.GetDirectoryName( sDestinationFilePath );
				if ( !Directory.Exists( sDestinationParrentFolder ) ) {
					Directory.CreateDirectory( sDestinationParrentFolder );
				} else if ( File.Exists( sDestinationFilePath ) ) {
						File.Delete( sDestinationFilePath );
					}
				
				File.Move( sSourceFilePath, sDestinationFilePath );
			}
		}

		/// <summary>
		/// Md5 selects MD5 and any other eHashType value selects SHA-512; the stream and byte-array
		/// versions below dispatch the same way.
		/// </summary>
		public static string GetFileHash( string sFilePath, eHashType eHashType ) {
			if ( eHashType == eHashType.Md5 ) {
				return GetFileMd5( sFilePath );
			} else {
				return GetFileSha512( sFilePath );
			}
		}

		public static string GetStreamHash( Stream oStream, eHashType eHashType ) {
			if ( eHashType == eHashType.Md5 ) {
				return GetStreamMd5( oStream );
			} else {
				return GetStreamSha512( oStream );
			}
		}

		public static string GetByteArrayHash( byte[] aByte, eHashType eHashType ) {
			if ( eHashType == eHashType.Md5 ) {
				return GetByteArrayMd5( aByte );
			} else {
				return GetByteArraySha512( aByte );
			}
		}

		/// <summary>
		/// Returns null when the file does not exist; otherwise hashes its whole content through
		/// GetStreamMd5.
		/// </summary>
		public static string GetFileMd5( string sFilePath ) {
			string sMD5 = null;
			if ( File.Exists( sFilePath ) ) {
				using ( FileStream oFileStream = File.OpenRead( sFilePath ) ) {
					sMD5 = GetStreamMd5( oFileStream );
				}
			}
			return sMD5;
		}

		/// <summary>
		/// Hashes the whole stream from position 0 and then restores the caller's position, so the
		/// stream must be seekable. The text keeps BitConverter's dashes: bytes 0A FF give "0A-FF",
		/// unlike the SHA-512 helpers.
		/// </summary>
		public static string GetStreamMd5( Stream oStream ) {
			long nCurrentPosition = oStream.Position;
			oStream.Position = 0;
			using ( MD5CryptoServiceProvider oService = new MD5CryptoServiceProvider() ) {
				byte[] aByte = oService.ComputeHash( oStream );
				oStream.Position = nCurrentPosition; // reputation nécessaire pour oStream afin de pouvoir le reutiliser derriere
				return BitConverter.ToString( aByte );
			}
		}

		public static string GetByteArrayMd5( byte[] aByte ) {
			using ( MD5CryptoServiceProvider oService = new MD5CryptoServiceProvider() ) {
				byte[] aComputedByte = oService.ComputeHash( aByte );
				return BitConverter.ToString( aComputedByte );
			}
		}

		/// <summary>
		/// Returns null for a missing file, like GetFileMd5.
		/// </summary>
		public static string GetFileSha512( string sFilePath ) {
			string sSha512 = null;
			if ( File.Exists( sFilePath ) ) {
				using ( FileStream oFileStream = File.OpenRead( sFilePath ) ) {
					sSha512 = GetStreamSha512( oFileStream );
				}
			}
			return sSha512;
		}

		/// <summary>
		/// Same position handling as GetStreamMd5, but the dashes are removed: bytes 0A FF give
		/// "0AFF", and a 64-byte SHA-512 digest gives 128 hex characters.
		/// </summary>
		public static string GetStreamSha512( Stream oStream ) {
			long nCurrentPosition = oStream.Position;
			oStream.Position = 0;
			using ( SHA512Managed oService = new SHA512Managed() ) {
				byte[] aByte = oService.ComputeHash( oStream );
				oStream.Position = nCurrentPosition; // reputation nécessaire pour oStream afin de pouvoir le reutiliser derriere
				return BitConverter.ToString( aByte ).Replace( "-", "" );
			}
		}

		public static string GetByteArraySha512( byte[] aByte ) {
			using ( SHA512Managed oService = new SHA512Managed() ) {
				byte[] aComputedByte = oService.ComputeHash( aByte );
				return BitConverter.ToString( aComputedByte ).Replace( "-", "" );
			}
		}

		/// <summary>
		/// Returns the first unused name of the form "name (i).ext" beside sFilePath, trying i from
		/// 0 to nMaxIndex - 1. C:\out\report.txt first tries C:\out\report (0).txt, then (1); if
		/// all are taken, or nMaxIndex is 0 or less, it throws. The unnumbered name itself is never
		/// returned.
		/// </summary>
		public static string GetNextAvailableFileName( string sFilePath, int nMaxIndex ) {
			if ( string.IsNullOrEmpty( sFilePath ) ) {
				throw new Exception( "Invalid file path" );
			}
			// the braces of the path are doubled, so that only the index is formatted below
			string sMask = string.Format( "{0} ({{0}}){1}", Path.Combine( Path.GetDirectoryName( sFilePath ), Path.GetFileNameWithoutExtension( sFilePath ) ).Replace( "{", "{{" ).Replace( "}", "}}" ), Path.GetExtension( sFilePath ).Replace( "{", "{{" ).Replace( "}", "}}" ) );
			for ( int i = 0; i < nMaxIndex; ++i ) {
				string sNext = string.Format( sMask, i );
				if ( !File.Exists( sNext ) ) {
					return sNext;
				}
			}
			throw new Exception( "Failed to find an available name" );
		}

		/// <summary>
		/// Removes invalid file-name characters, then cuts the result to at most nMax characters;
		/// blank input is returned unchanged.
		/// </summary>
		public static string StripIllegalCharacters( string sFilePath, int nMax ) {
			if ( string.IsNullOrWhiteSpace( sFilePath ) ) {
				return sFilePath;
			}
			return StripMaxLengthCharacters( StripIllegalCharacters( sFilePath ), nMax );
		}

		public static string StripIllegalCharacters( string sFilePath ) {
			if ( string.IsNullOrWhiteSpace( sFilePath ) ) {
				return sFilePath;
			}
			// The character class is built from Path.GetInvalidFileNameChars and escaped, so
			// characters with a regex meaning match literally. Separators and ':' are among these
			// characters, so C:\a\b.txt becomes Cab.txt.
			var oRegEx = new Regex( string.Format( "[{0}]", Regex.Escape( new string( Path.GetInvalidFileNameChars() ) ) ), RegexOptions.Compiled | RegexOptions.Singleline | RegexOptions.CultureInvariant );
			return oRegEx.Replace( sFilePath, string.Empty );
		}

		public static string StripPathIllegalCharacters( string sPath ) {
			if ( string.IsNullOrWhiteSpace( sPath ) ) {
				return sPath;
			}
			// Uses Path.GetInvalidPathChars instead, which keeps separators, so it suits whole
			// paths.
			var oRegEx = new Regex( string.Format( "[{0}]", Regex.Escape( new string( Path.GetInvalidPathChars() ) ) ), RegexOptions.Compiled | RegexOptions.Singleline | RegexOptions.CultureInvariant );
			return oRegEx.Replace( sPath, string.Empty );
		}

		/// <summary>
		/// Keeps the first nMax characters of longer strings; shorter or blank strings come back
		/// unchanged.
		/// </summary>
		public static string StripMaxLengthCharacters( string sFilePath, int nMax ) {
			if ( string.IsNullOrWhiteSpace( sFilePath ) ) {
				return sFilePath;
			}
			if ( sFilePath.Length <= nMax ) {
				return sFilePath;
			}
			return sFilePath.Substring( 0, nMax );
		}

		/// <summary>
		/// Unzips oZippedStream into sDestPath entry by entry, creating folders as needed and
		/// overwriting existing files; entries that are neither file nor directory are skipped.
		/// </summary>
		public static void Extract( string sDestPath, Stream oZippedStream ) {
			Directory.CreateDirectory( sDestPath );
			string sFullDestPath = Path.GetFullPath( sDestPath );
			// The prefix ends with a separator, so a sibling such as C:\outside does not count as
			// lying under the destination C:\out.
			string sDestPrefix = sFullDestPath.EndsWith( Path.DirectorySeparatorChar.ToString() ) ? sFullDestPath : sFullDestPath + Path.DirectorySeparatorChar;
			using ( ZipInputStream oStreamReader = new ZipInputStream( oZippedStream ) ) {
				byte[] aBuffer = new byte[1024 * 512];
				ZipEntry oZipEntry;
				while ( ( oZipEntry = oStreamReader.GetNextEntry() ) != null ) {
					string sFileDestPath = Path.GetFullPath( Path.Combine( sDestPath, oZipEntry.Name ) );
					// The resolved full path of each entry must lie under the destination, or the
					// method throws; an entry named ..\x.txt resolves outside. The separator
					// appended here lets an entry that resolves to the destination itself pass.
					// Entries written before a rejected one stay on disk.
					if ( !( sFileDestPath + Path.DirectorySeparatorChar ).StartsWith( sDestPrefix, StringComparison.OrdinalIgnoreCase ) ) {
						throw new Exception( "Invalid zip entry path: " + oZipEntry.Name );
					}
					if ( oZipEntry.IsDirectory ) {
						SafeCreateDir( sFileDestPath );
					} else if ( oZipEntry.IsFile ) {
						SafeCreateFileDir( sFileDestPath );
						using ( FileStream oFileStream = new FileStream( sFileDestPath, FileMode.Create, FileAccess.Write, FileShare.None ) ) {
							int nReadSize;
							// Read returns only the current entry's data and gives 0 at its end,
							// so the same 512 KB buffer serves every entry.
							while ( ( nReadSize = oStreamReader.Read( aBuffer, 0, 1024 * 512 ) ) > 0 ) {
								oFileStream.Write( aBuffer, 0, nReadSize );
							}
						}
					} else {
						// ignore
					}
				}
			}
		}

		/// <summary>
		/// Writes a zip of sSourcePath to a new or truncated file at sDestFilePath.
		/// </summary>
		public static void CompressFolder( string sDestFilePath, string sSourcePath ) {
			using ( FileStream oFileStream = new FileStream( sDestFilePath, FileMode.Create, FileAccess.Write, FileShare.None ) ) {
				CompressFolder( oFileStream, sSourcePath );
			}
		}

		/// <summary>
		/// Uses maximum compression (level 9), and Finish writes the zip's closing records. Entry
		/// names are relative to sSourcePath, which gets no entry of its own.
		/// </summary>
		public static void CompressFolder( Stream oDestStream, string sSourcePath ) {
			using ( ZipOutputStream oZipOutputStream = new ZipOutputStream( oDestStream ) ) {
				oZipOutputStream.SetLevel( 9 );
				DirectoryInfo oDirInfo = new DirectoryInfo( sSourcePath );
				RecursiveCompress( string.Empty, oDirInfo, oZipOutputStream );
				oZipOutputStream.Finish();
			}
		}
		/// <summary>
		/// Writes the current folder's files, then for each subfolder a directory entry ending in
		/// '/' followed by its contents, so empty folders also appear. Backslashes become '/', so
		/// a\b.txt is stored as a/b.txt.
		/// </summary>
		private static void RecursiveCompress( string sRelativeDir, DirectoryInfo oDirInfo, ZipOutputStream oZipOutputStream ) {
			foreach ( FileInfo oChildFileInfo in oDirInfo.GetFiles() ) {
				string sRelativeFilePath = Path.Combine( sRelativeDir, oChildFileInfo.Name ).Replace( '\\', '/' );
				ZipEntry oZipEntry = new ZipEntry( sRelativeFilePath );
				oZipOutputStream.PutNextEntry( oZipEntry );
				using ( FileStream oFileStream = new FileStream( oChildFileInfo.FullName, FileMode.Open, FileAccess.Read ) ) {
					// besoin d'utiliser un buffeur particulier afin d'éviter des erreurs de mémoire sur les disques durs partagés
					const int nBufferSize = 4096;
					byte[] aBuffer = new byte[nBufferSize];
					int nReadCount;
					while ( (nReadCount = oFileStream.Read( aBuffer, 0, nBufferSize ) ) > 0 ) {
						oZipOutputStream.Write( aBuffer, 0, nReadCount );
					}
				}
			}
			foreach ( DirectoryInfo oChildDirInfo in oDirInfo.GetDirectories() ) {
				string sRelativeDirPath = Path.Combine( sRelativeDir, oChildDirInfo.Name ).Replace( '\\', '/' );
				ZipEntry oZipEntry = new ZipEntry( sRelativeDirPath + "/" );
				oZipOutputStream.PutNextEntry( oZipEntry );
				RecursiveCompress( sRelativeDirPath, oChildDirInfo, oZipOutputStream );
			}
		}

		/// <summary>
		/// Polls every 25 ms until the folder is gone and throws "Timeout" after about 15 seconds;
		/// it deletes nothing itself.
		/// </summary>
		public static void WaitDirectoryDelete( string sDirectory ) {
			DateTime dtNow = DateTime.Now;
			DateTime dtLimit = dtNow.AddSeconds( 15 );
			while ( Directory.Exists( sDirectory ) ) {
				if ( DateTime.Now > dtLimit ) {
					throw new Exception( "Timeout" );
				}
				Thread.Sleep( 25 );
			}
		}

		/// <summary>
		/// Same polling and timeout as WaitDirectoryDelete, for a file.
		/// </summary>
		public static void WaitFileDelete( string sFile ) {
			DateTime dtNow = DateTime.Now;
			DateTime dtLimit = dtNow.AddSeconds( 15 );
			while ( File.Exists( sFile ) ) {
				if ( DateTime.Now > dtLimit ) {
					throw new Exception( "Timeout" );
				}
				Thread.Sleep( 25 );
			}
		}


		/// <summary>
		/// A trailing separator is appended so Uri treats the reference as a folder. Reference
		/// C:\a\b and input C:\a\b\c\d.txt give c/d.txt; without the separator the base would be
		/// C:\a\ and the result b/c/d.txt. The result uses '/' and is unescaped, so %20 becomes a
		/// space again.
		/// </summary>
		public static string GetRelativePath( string sReferencePath, string sAbsoluteInputPath ) {
			Uri oFileUri = new Uri( sAbsoluteInputPath );
			string sRelativePath = sReferencePath.TrimEnd();
			if ( !sRelativePath.EndsWith( Path.DirectorySeparatorChar.ToString() ) ) {
				sRelativePath += Path.DirectorySeparatorChar;
			}
			Uri oFolderUri = new Uri( sRelativePath );
			string sResult = Uri.UnescapeDataString( oFolderUri.MakeRelativeUri( oFileUri ).ToString() );
			return sResult;
		}


		/// <summary>
		/// Guesses a text file's encoding from its first 1000 bytes, or fewer for a small file. The
		/// order of checks is: a byte-order mark, a UTF-8 scan, zero-byte ratios for UTF-16, an
		/// encoding name written in the text, and finally Encoding.Default.
		/// </summary>
		public static System.Text.Encoding GetEncoding( string sFilename ) {
			long nSampleLength = 1000;
			long nFileLength;
			byte[] aByte;
			using ( FileStream oFileStream = new FileStream( sFilename, FileMode.Open, FileAccess.Read ) ) {
				// Read the BOM
				nFileLength = oFileStream.Length;
				if ( nFileLength < nSampleLength ) {
					nSampleLength = (int)nFileLength;
				}
				aByte = new byte[nSampleLength];
				oFileStream.Read( aByte, 0, aByte.Length );
			}

			// Analyze the BOM
			if ( aByte.Length >= 4 && aByte[0] == 0x00 && aByte[1] == 0x00 && aByte[2] == 0xFE && aByte[3] == 0xFF ) {
				return System.Text.Encoding.GetEncoding( "utf-32BE" );
			} else if ( aByte.Length >= 4 && aByte[0] == 0xFF && aByte[1] == 0xFE && aByte[2] == 0x00 && aByte[3] == 0x00 ) {
				return System.Text.Encoding.UTF32;
			} else if ( aByte.Length >= 2 && aByte[0] == 0xFE && aByte[1] == 0xFF ) {
				return System.Text.Encoding.BigEndianUnicode;
			} else if ( aByte.Length >= 2 && aByte[0] == 0xFF && aByte[1] == 0xFE ) {
				return System.Text.Encoding.Unicode;
			} else if ( aByte.Length >= 3 && aByte[0] == 0xEF && aByte[1] == 0xBB && aByte[2] == 0xBF ) {
				return System.Text.Encoding.UTF8;
			} else if ( aByte.Length >= 3 && aByte[0] == 0x2B && aByte[1] == 0x2F && aByte[2] == 0x76 ) {
				return System.Text.Encoding.GetEncoding( "UTF-7" );
			} else {
				int i = 0;
				bool bIsUtf8 = false;
				// Walks the sample as UTF-8. ASCII bytes advance by one, and well-formed 2-, 3- or
				// 4-byte sequences set bIsUtf8; any other byte ends the scan as not UTF-8. Pure
				// ASCII therefore leaves bIsUtf8 false and falls through to the later checks.
				while ( i < nSampleLength - 4 ) {
					if ( aByte[i] <= 0x7F ) {
						++i;
						continue;     // over 1 byte area
					} else if ( aByte[i] >= 0xC2 && aByte[i] <= 0xDF && ( aByte[i + 1] >= 0x80 && aByte[i + 1] < 0xC0 ) ) {
						i += 2;       // over 2 byte area
						bIsUtf8 = true;
						continue;
					} else if ( aByte[i] >= 0xE0 && aByte[i] <= 0xF0 && ( aByte[i + 1] >= 0x80 && aByte[i + 1] < 0xC0 ) && (aByte[i + 2] >= 0x80 && aByte[i + 2] < 0xC0) ) {
						i += 3;       // over 3 byte area 
						bIsUtf8 = true;
						continue;
					} else if ( aByte[i] >= 0xF0 && aByte[i] <= 0xF4 && ( aByte[i + 1] >= 0x80 && aByte[i + 1] < 0xC0 ) && (aByte[i + 2] >= 0x80 && aByte[i + 2] < 0xC0) && (aByte[i + 3] >= 0x80 && aByte[i + 3] < 0xC0) ) {
						i += 4;       // over 4 byte area
						bIsUtf8 = true;
						continue;
					} else {
						bIsUtf8 = false;
						break;
					}
				}
				if ( bIsUtf8 ) {
					return System.Text.Encoding.UTF8;
				} else {
					double dLowerThreshole = 0.1;
					int j = 0;
					// Counts zero bytes at even offsets against the whole sample length; above 10%
					// means big-endian UTF-16, for example "AB" stored as 00 41 00 42 gives 2/4 =
					// 50%. The odd-offset count below detects little-endian UTF-16 the same way.
					for ( i = 0; i < nSampleLength; i += 2 ) {
						if ( aByte[i] == 0x00 ) {
							++j;
						}
					}
					if ( ( (double)j / nSampleLength ) > dLowerThreshole ) {
						return System.Text.Encoding.BigEndianUnicode;
					}
					j = 0;
					for ( i = 1; i < nSampleLength; i += 2 ) {
						if ( aByte[i] == 0x00 ) {
							++j;
						}
					}
					if ( ( (double)j / nSampleLength ) > dLowerThreshole ) {
						return System.Text.Encoding.Unicode;
					}

					// Searches for one of two fixed keywords, letters matched in either case and
					// followed by one fixed byte. It then skips an optional quote and reads the
					// run of letters, digits, '_' and '-' that follows as an encoding name.
					for ( i = 0; i < nSampleLength - 9; ++i ) {
						if ( ( aByte[i] == 99 || aByte[i] == 67 ) && ( aByte[i + 1] == 104 || aByte[i + 1] == 72 ) && ( aByte[i + 2] == 97 || aByte[i + 2] == 65 ) && ( aByte[i + 3] == 114 || aByte[i + 3] == 82 ) && ( aByte[i + 4] == 115 || aByte[i + 4] == 83 ) && ( aByte[i + 5] == 101 || aByte[i + 5] == 69 ) && ( aByte[i + 6] == 116 || aByte[i + 6] == 84 ) && aByte[i + 7] == 61
							|| ( aByte[i] == 101 || aByte[i] == 69 ) && ( aByte[i + 1] == 110 || aByte[i + 1] == 78 ) && ( aByte[i + 2] == 99 || aByte[i + 2] == 67 ) && ( aByte[i + 3] == 111 || aByte[i + 3] == 79 ) && ( aByte[i + 4] == 100 || aByte[i + 4] == 68 ) && ( aByte[i + 5] == 105 || aByte[i + 5] == 73 ) && ( aByte[i + 6] == 110 || aByte[i + 6] == 78 ) && ( aByte[i + 7] == 103 || aByte[i + 7] == 71 ) && aByte[i + 8] == 61 ) {
							if ( aByte[i] == 99 || aByte[i] == 67 ) {
								i += 8;
							} else {
								i += 9;
							}
							if ( aByte[i] == '"' || aByte[i] == '\'' ) {
								++i;
							}
							int nStart = i;
							for ( ; i < nSampleLength && ( aByte[i] == '_' || aByte[i] == '-' || ( aByte[i] >= '0' && aByte[i] <= '9' ) || ( aByte[i] >= 'a' && aByte[i] <= 'z' ) || ( aByte[i] >= 'A' && aByte[i] <= 'Z' ) ); ++i ) {
							}
							byte[] aTextByte = new byte[i - nStart];
							System.Array.Copy( aByte, nStart, aTextByte, 0, i - nStart );
							// The name is kept only if .NET resolves it and can decode the sample;
							// the first name that fails ends the search, leading to
							// Encoding.Default.
							try {
								System.Text.Encoding oEncoding = System.Text.Encoding.GetEncoding( System.Text.Encoding.ASCII.GetString( aTextByte ) );
								oEncoding.GetString( aByte );
								return oEncoding;
							} catch {
								break;
							}
						}
					}
					return System.Text.Encoding.Default;
				}
			}
		}

	}

}
