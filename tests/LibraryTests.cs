/*
 * Tests the shared library's helpers against known values, using inputs each test builds itself.
 * Files go in fresh temp folders from NewFolder, sockets use loopback with OS-chosen ports, and
 * the registry and event log get keys and sources of their own. Network tests pair the library
 * code with a peer written here: a raw TcpListener, the AnswerOnce HTTP responder, or the
 * RecordingClient subclass. Results that arrive on other threads are polled in short sleeps with a
 * bounded number of tries. Several tests start Unix programs such as /bin/echo, /bin/false and
 * sleep, so they expect a Unix host.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Xml;
using Microsoft.Win32;
using Xunit;

namespace telneno.Tests
{
    /// <summary>
    /// The shared library telneno (001), one test a purpose (jobs L1 to L17 but L9, which WindowsTests holds), with data
    /// made in the tests.
    /// </summary>
    public class LibraryTests
    {
        /// <summary>
        /// The usual CRC check string. Its CRC-32 with the reflected polynomial 0xEDB88320 is
        /// 0xCBF43926, which the test checks.
        /// </summary>
        private static readonly byte[] CHECK_DATA = Encoding.ASCII.GetBytes("123456789");

        /// <summary>
        /// Each call makes a new GUID-named folder, so tests running side by side never share
        /// files.
        /// </summary>
        private static string NewFolder()
        {
            string sFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(sFolder);
            return sFolder;
        }

        [Fact]
        public void Crc_GivesTheCheckValuesAndChains()
        {
            Crc8 oCrc8 = new Crc8(Crc8.EPoly.CRC8_CCITT);
            Assert.Equal(0xF4, oCrc8.Compute(CHECK_DATA));
            // Chaining: the CRC of "1234" is passed as the starting value when computing over
            // "56789", and the result must equal the CRC of all nine bytes. So a finished value
            // can be fed straight back as a seed.
            Assert.Equal(oCrc8.Compute(CHECK_DATA), oCrc8.Compute(CHECK_DATA.Skip(4).ToArray(), oCrc8.Compute(CHECK_DATA.Take(4).ToArray())));
            Assert.Throws<ArgumentNullException>(() => oCrc8.Compute(null));

            Crc32 oCrc32 = new Crc32(0xEDB88320);
            Assert.Equal(0xCBF43926u, oCrc32.Compute(CHECK_DATA, 0, CHECK_DATA.Length));
            // The offset and count overload does the same chaining: (0, 4) covers "1234" and its
            // result seeds (4, 5), which covers "56789".
            Assert.Equal(0xCBF43926u, oCrc32.Compute(CHECK_DATA, 4, 5, oCrc32.Compute(CHECK_DATA, 0, 4)));
        }

        [Fact]
        public void Hashes_OfTextFilesStreamsAndObjects()
        {
            const string ABC_SHA512 = "DDAF35A193617ABACC417349AE20413112E6FA4E89A97EA20A9EEEE64B55D39A2192992A274FC1A836BA3C23A3FEEBBD454D4423643CE80E2A9AC94FA54CA49F";
            Assert.Equal(ABC_SHA512, MHasher.HexHashSha512("abc"));
            string sFile = Path.Combine(NewFolder(), "abc.txt");
            File.WriteAllText(sFile, "abc");
            Assert.Equal(ABC_SHA512, FileUtils.GetFileHash(sFile, eHashType.Sha512));
            // SHA-512 comes back as plain uppercase hex, but MD5 comes back in the dash-separated
            // byte form.
            Assert.Equal("90-01-50-98-3C-D2-4F-B0-D6-96-3F-7D-28-E1-7F-72", FileUtils.GetFileHash(sFile, eHashType.Md5));
            using (MemoryStream oStream = new MemoryStream(Encoding.ASCII.GetBytes("abc")) { Position = 2 })
            {
                // The stream starts at position 2, yet the hash is of all of "abc", and the
                // position is 2 again afterwards. So GetStreamHash reads from the start and
                // restores the position.
                Assert.Equal(ABC_SHA512, FileUtils.GetStreamHash(oStream, eHashType.Sha512));
                Assert.Equal(2, oStream.Position);
            }
            // A missing file gives null rather than an exception.
            Assert.Null(FileUtils.GetFileHash(sFile + ".missing", eHashType.Md5));
            // HashValue compares by content and element order, and its hash code agrees with that
            // equality, which is what lets HashSet find an equal value.
            Assert.Equal(MHasher.FromBin(new[] { 1, 2 }), MHasher.FromBin(new[] { 1, 2 }));
            Assert.NotEqual(MHasher.FromBin(new[] { 1, 2 }), MHasher.FromBin(new[] { 2, 1 }));
            Assert.Contains(MHasher.FromBin(new[] { 1, 2 }), new HashSet<MHasher.HashValue> { MHasher.FromBin(new[] { 1, 2 }) });
        }

        [Fact]
        public void CsvExporter_QuotesCommasAndFormatsDates()
        {
            DataTable oTable = new DataTable();
            oTable.Columns.Add("Name", typeof(string));
            oTable.Columns.Add("When", typeof(DateTime));
            // The 42 ms become ".042" in the expected text, matching a yyyy-MM-dd HH:mm:ss.fff
            // layout.
            oTable.Rows.Add("plain", new DateTime(2026, 12, 18, 10, 5, 7, 42));
            oTable.Rows.Add("a,b", DBNull.Value);
            oTable.Rows.Add("say \"hi\"\nbye", DBNull.Value);
            StringWriter oWriter = new StringWriter();
            new CsvExporter().Export(oTable, oWriter, true);
            // A field holding a comma, quote or newline is wrapped in quotes with inner quotes
            // doubled, and DBNull becomes an empty field. Both line endings are accepted because
            // \r\n is turned into \n before comparing.
            Assert.Equal("Name,When\nplain,2026-12-18 10:05:07.042\n\"a,b\",\n\"say \"\"hi\"\"\nbye\",\n", oWriter.ToString().Replace("\r\n", "\n"));
        }

        [Fact]
        public void DictSerialization_RoundTripsDictionariesAndCollections()
        {
            Dictionary<string, object> cData = new Dictionary<string, object> { { "User", "Ann & Bob" }, { "Count", 3 }, { "Empty", null } };
            foreach (bool bUseAttributes in new[] { false, true })
            {
                IDictionary<string, object> cRead = DictSerialization.Deserialize(DictSerialization.Serialize(cData, bUseAttributes), bUseAttributes);
                // In both the element and attribute forms, values come back as strings: 3 becomes
                // "3" and null becomes "".
                Assert.Equal(new Dictionary<string, object> { { "User", "Ann & Bob" }, { "Count", "3" }, { "Empty", "" } }, cRead);
            }

            Dictionary<int, IDictionary<string, object>> cCollections = new Dictionary<int, IDictionary<string, object>>
            {
                { 1, new Dictionary<string, object> { { "A", "x" } } },
                { 2, new Dictionary<string, object> { { "B", "y" }, { "C", "z" } } }
            };
            IDictionary<int, IDictionary<string, object>> cReadCollections = DictSerialization.DeserializeCollection<int>(DictSerialization.SerializeCollection(cCollections));
            // The int keys are parsed back from the XML in their original order.
            Assert.Equal(new[] { 1, 2 }, cReadCollections.Keys);
            Assert.Equal("z", cReadCollections[2]["C"]);
            // Assert.Throws needs exactly Exception, not a subclass, for XML whose collection has
            // no key that can be read.
            Assert.Throws<Exception>(() => DictSerialization.DeserializeCollection<int>("<xmlroot><collection><A>x</A></collection></xmlroot>"));
        }

        [Fact]
        public void FileUtilities_ZipCopyTempFilesAndEncodings()
        {
            string sSource = NewFolder();
            Directory.CreateDirectory(Path.Combine(sSource, "sub"));
            File.WriteAllText(Path.Combine(sSource, "a.txt"), "A");
            File.WriteAllText(Path.Combine(sSource, "sub", "b.txt"), "B");

            string sZip = Path.Combine(NewFolder(), "out.zip");
            FileUtils.CompressFolder(sZip, sSource);
            string sExtracted = NewFolder();
            using (FileStream oZip = File.OpenRead(sZip))
            {
                FileUtils.Extract(sExtracted, oZip);
            }
            Assert.Equal("B", File.ReadAllText(Path.Combine(sExtracted, "sub", "b.txt")));

            // an entry that climbs out of the destination is refused
            MemoryStream oEvil = new MemoryStream();
            // IsStreamOwner false lets disposing the zip writer finish the archive while leaving
            // oEvil open for reading.
            using (ICSharpCode.SharpZipLib.Zip.ZipOutputStream oZipOut = new ICSharpCode.SharpZipLib.Zip.ZipOutputStream(oEvil) { IsStreamOwner = false })
            {
                oZipOut.PutNextEntry(new ICSharpCode.SharpZipLib.Zip.ZipEntry("../evil.txt"));
                oZipOut.Write(new byte[] { 1 }, 0, 1);
            }
            // Rewinds to the start of the archive before Extract reads it.
            oEvil.Position = 0;
            Assert.Throws<Exception>(() => FileUtils.Extract(NewFolder(), oEvil));

            string sCopy = Path.Combine(NewFolder(), "copy");
            FileUtils.SafeCopyFolder(sSource, sCopy);
            Assert.Equal("A", File.ReadAllText(Path.Combine(sCopy, "a.txt")));
            // An existing a.txt gets the suffix " (0)", so numbering starts at 0. A name holding
            // braces gets the same suffix.
            Assert.Equal(Path.Combine(sCopy, "a (0).txt"), FileUtils.GetNextAvailableFileName(Path.Combine(sCopy, "a.txt"), 3));
            Assert.Equal(Path.Combine(sCopy, "{a} (0).txt"), FileUtils.GetNextAvailableFileName(Path.Combine(sCopy, "{a}.txt"), 3));
            // The relative path uses '/', the separator Path.Combine gives on the Unix host these
            // tests need.
            Assert.Equal("sub/b.txt", FileUtils.GetRelativePath(sSource, Path.Combine(sSource, "sub", "b.txt")));
            FileUtils.SafeDeleteDirectory(sCopy);
            Assert.False(Directory.Exists(sCopy));

            string sTempPath;
            using (FileTemp oTemp = new FileTemp(NewFolder()))
            {
                oTemp.GeneratedFileStream(16);
                oTemp.FileStream.WriteByte(7);
                sTempPath = oTemp.FullPath;
                Assert.True(File.Exists(sTempPath));
            }
            // Disposing FileTemp deletes its file, even after bytes were written to it.
            Assert.False(File.Exists(sTempPath));
            // GetAssemblyPath gives the assembly's folder, not the file path.
            Assert.Equal(Path.GetDirectoryName(typeof(FileUtils).Assembly.Location), MFile.GetAssemblyPath(typeof(FileUtils).Assembly));

            // encodings: a byte order mark, then UTF-8 found in the bytes, a four-byte sequence among them
            string sText = Path.Combine(sSource, "text.txt");
            // Encoding.Unicode writes a UTF-16 little-endian byte order mark, which GetEncoding
            // reports.
            File.WriteAllText(sText, "héllo", Encoding.Unicode);
            Assert.Equal(Encoding.Unicode, FileUtils.GetEncoding(sText));
            // No byte order mark this time: U+1F600 is written as a four-byte UTF-8 sequence,
            // followed by 20 pairs of a NUL and 'a'. Those pairs alone look like UTF-16, yet the
            // valid UTF-8 wins.
            File.WriteAllBytes(sText, Encoding.UTF8.GetBytes("a\U0001F600" + string.Concat(Enumerable.Repeat("\0a", 20))));
            Assert.Equal(Encoding.UTF8, FileUtils.GetEncoding(sText));
        }

        /// <summary>
        /// Dispose throws so SafeDispose can be shown to swallow the exception, and Name gives a
        /// known result for the reflection call.
        /// </summary>
        private class Throwing : IDisposable
        {
            public void Dispose() { throw new InvalidOperationException(); }
            public string Name() { return "called"; }
        }

        [Fact]
        public void SmallHelpers_ConvertCompareAndCall()
        {
            // Values that can't be converted fall back: DBNull and "not a number" give 0, null
            // gives the supplied default, DBNull gives a null decimal, and an unparsable date
            // gives DateTime.MinValue.
            Assert.Equal(0, MConvert.ToInt(DBNull.Value));
            Assert.Equal(0, MConvert.ToInt("not a number"));
            Assert.Equal(42, MConvert.ToInt("42"));
            Assert.Equal("none", MConvert.ToString(null, "none"));
            Assert.Null(MConvert.ToNullableDecimal(DBNull.Value));
            Assert.Equal(DateTime.MinValue, MConvert.ToDateTime("never"));
            Assert.True(MConvert.ToBool("True"));

            Assert.True(MArray.Equals(new[] { 1, 2 }, new[] { 1, 2 }));
            Assert.False(MArray.Equals(new[] { 1, 2 }, new[] { 1 }));
            // Null is not equal even to an empty array.
            Assert.False(MArray.Equals(null, new int[0]));
            Assert.True(GuidUtils.IsGuid("{6F0C2A10-0000-4000-8000-000000000001}"));
            // Only a full GUID counts, and the braced form is accepted.
            Assert.False(GuidUtils.IsGuid("6F0C2A10"));
            FrameworkHelper.SafeDispose(new Throwing());
            Assert.Equal("called", Reflexion.ReflexionCallMethod(new Throwing(), "Name"));
            // The resource is looked up by its namespace-qualified manifest name in the
            // SystemConfigApp assembly.
            Assert.StartsWith("<?xml", MResource.GetString("telneno.SystemConfigApp.EnumerateInput.xml", typeof(SystemConfigApp.Manager).Assembly));
            Assert.True(IpAddressHelper.IsLocalAddress(IPAddress.Loopback));
            Assert.False(IpAddressHelper.IsLocalAddress(IPAddress.Parse("192.0.2.7")));
        }

        [Fact]
        public void ErrorDispatch_ReachesTheHandlersWithTheCallingMethod()
        {
            List<ErrorArgs> cErrors = new List<ErrorArgs>();
            // The handler is registered through a static call and may also see errors raised
            // elsewhere. The prefix filter keeps only this test's error.
            MError.RegisterHandler(oArgs => { if (oArgs.Message.StartsWith("Dispatch test")) { cErrors.Add(oArgs); } });
            InvalidOperationException oException = new InvalidOperationException("boom");
            // The format arguments are applied to the message as in string.Format, giving
            // "Dispatch test 7".
            MError.Process(oException, "Dispatch test {0}", 7);
            ErrorArgs oError = Assert.Single(cErrors);
            Assert.Equal("Dispatch test 7", oError.Message);
            Assert.Same(oException, oError.Exception);
            // Method names the method that called MError.Process, here this test.
            Assert.Equal("ErrorDispatch_ReachesTheHandlersWithTheCallingMethod", oError.Method.MethodName);
            // The caller's full name is followed by its arguments: strings in quotes, null as
            // null, with no spaces.
            Assert.Equal("telneno.Tests.LibraryTests.ErrorDispatch_ReachesTheHandlersWithTheCallingMethod(\"a\",1,null)", MethodInfo.GetMethodName("a", 1, null));
        }

        [Fact]
        public void Registry_ValuesFallbacksAndTheInstallerSearch()
        {
            const string KEY = @"SOFTWARE\TELNENO\Library Tests";
            Assert.True(MRegistry.SetLocalMachineRegistryValue(KEY, "Value", "one"));
            Assert.Equal("one", MRegistry.GetLocalMachineRegistryValue(KEY, "Value"));
            Assert.True(MRegistry.IsLocalMachineKeyExist(KEY, "Value", true));
            Assert.False(MRegistry.IsLocalMachineKeyExist(KEY, "Other", true));
            // a value that only the 32-bit view holds
            Registry.LocalMachine.GetOrCreateSubKey(@"SOFTWARE\Wow6432Node\TELNENO", "Only32").SetValue("Value", "wow");
            Assert.Equal("wow", MRegistry.GetLocalMachineRegistryValue(@"Software\TELNENO\Only32", "Value"));

            // Windows Installer's UserData\<user>\Products\<product> keys hold the product's name
            string sProduct = "0123456789ABCDEF0123456789ABCDEF";
            Registry.LocalMachine.GetOrCreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Installer\UserData\S-1-5-18\Products", sProduct).SetValue("DisplayName", "TELNENO Library Test Suite");
            List<string> cNames = new List<string> { "library test suite" };
            List<string> cFound = new List<string>();
            // cNames is both input and output. "library test suite" matches the DisplayName
            // case-insensitively as a part of it, so the lowercased product code is added to
            // cNames and the lowercased key path to cFound.
            MRegistry.GetInstalledSoftware(cNames, ref cFound);
            Assert.Contains(sProduct.ToLowerInvariant(), cNames);
            Assert.Contains(cFound, sKey => sKey.EndsWith(@"products\" + sProduct.ToLowerInvariant()));
            // and its Folders key holds the product's folders as values
            Registry.LocalMachine.GetOrCreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Installer", "Folders").SetValue(@"C:\Program Files\TELNENO Library Test Suite\", "");
            // On the second call the Folders value whose name holds a searched name is added to
            // cFound, lowercased.
            MRegistry.GetInstalledSoftware(cNames, ref cFound);
            Assert.Contains(@"c:\program files\telneno library test suite\", cFound);
        }

        [Fact]
        public void Processes_StartCaptureExitCodesAndRetries()
        {
            StringBuilder oOutput = new StringBuilder();
            // The handler collects each output line. It runs off the test thread, so the builder
            // is locked.
            Assert.True(MUtils.SafeStartProcess("/bin/echo", null, "hello", null, true, 10000, false, false, null, null, (oSender, oArgs) => { lock (oOutput) { oOutput.Append(oArgs.Data); } }));
            Assert.Equal("hello", oOutput.ToString());
            // A nonzero exit code gives false, unless it is listed among the accepted codes, as 1
            // is on the next line.
            Assert.False(MUtils.SafeStartProcess("/bin/false", null, null, null, true, 10000, false));
            Assert.True(MUtils.SafeStartProcess("/bin/false", null, null, null, true, 10000, false, aAcceptedErrorCode: new[] { 1 }));
            StringBuilder oError = new StringBuilder();
            // A missing executable gives false, and the message is written into the StringBuilder
            // passed as oException.
            Assert.False(MUtils.SafeStartProcess("/no/such/tool", null, null, null, true, 10000, false, oException: oError));
            Assert.Equal("File /no/such/tool not found", oError.ToString());

            Assert.True(MProcessHelper.IsProcessRunning(Process.GetCurrentProcess().ProcessName));
            // a process is stopped by its whole name; one without a window, and no caption given, gets no message
            using (Process oSleep = Process.Start("sleep", "1"))
            {
                // "slee" matches no process, so the whole name is needed. "sleep" then stops the
                // running one.
                Assert.False(MProcessHelper.StopProcess("slee"));
                Assert.True(MProcessHelper.StopProcess("sleep"));
            }
            Process oExited = Process.Start("/bin/true");
            oExited.WaitForExit();
            // Killing a process that has already exited still reports true.
            Assert.True(MProcessHelper.TryKillProcess(oExited));

            int nCalls = 0;
            // The action fails on calls 1 and 2 and succeeds on call 3, within the 5 allowed, so
            // nCalls ends at 3.
            MUtils.RetryPolicy(() => { if (++nCalls < 3) { throw new IOException(); } }, null, 5, 1);
            Assert.Equal(3, nCalls);
            // When every try fails, the last exception is wrapped as the InnerException of a plain
            // Exception.
            Exception oFailure = Assert.Throws<Exception>(() => MUtils.RetryPolicy(() => throw new IOException("always"), null, 2, 1));
            Assert.Equal("always", oFailure.InnerException.Message);
        }

        [Fact]
        public void EventLog_WritesTheEntryUnderItsSource()
        {
            // Mono keeps the event log in files under the folder that MONO_EVENTLOG_TYPE names
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + NewFolder());
            EventLogHelper.Write("TELNENO Library Tests", EventLogEntryType.Warning, "written by the tests");
            // The entry is written to the Application log, and the newest entry there is the one
            // this test wrote.
            EventLogEntry oEntry = new EventLog("Application").Entries.Cast<EventLogEntry>().Last();
            Assert.Equal("TELNENO Library Tests", oEntry.Source);
            Assert.Equal("written by the tests", oEntry.Message);
            Assert.Equal(EventLogEntryType.Warning, oEntry.EntryType);
        }

        [Fact]
        public void MacHelpers_ConvertAndCompareAddresses()
        {
            // Surrounding spaces are trimmed and lowercase hex is accepted; output is uppercase
            // and colon-separated.
            PhysicalAddress oMac = Network.ConvertStringToMac(" 18:03:73:d8:37:7e ");
            Assert.Equal("18:03:73:D8:37:7E", Network.ConvertMacToString(oMac));
            // The output "::73:D8:37:7E" splits into six fields, of which the first two are empty.
            // So the first two bytes are blanked and their separators kept.
            Assert.Equal("::73:D8:37:7E", Network.ConvertMacToStringExcludeFirstByte(oMac));
            // The last four bytes 73 D8 37 7E are read big-endian into 0x73D8377E.
            Assert.Equal(0x73D8377E, Network.MacToInteger(oMac));
            // With the two leading bytes given, IntegerToMac rebuilds the full address. Without
            // them only the last four bytes match, which is all CompareLastFourBytes checks. A
            // two-byte address gives false.
            Assert.Equal(oMac, Network.IntegerToMac(0x73D8377E, new byte[] { 0x18, 0x03 }));
            Assert.True(Network.CompareLastFourBytes(oMac, Network.IntegerToMac(0x73D8377E)));
            Assert.False(Network.CompareLastFourBytes(oMac, Network.IntegerToMac(0x73D8377F)));
            Assert.False(Network.CompareLastFourBytes(oMac, new PhysicalAddress(new byte[] { 0x37, 0x7E })));
        }

        [Fact]
        public void CommandInterpreter_JoinsSplitCommandsAndFindsTheirBeginning()
        {
            List<string> cCommands = new List<string>();
            // Commands end at "\r\n" or ";", and CommandBeginning "<" makes bytes before a '<' be
            // dropped.
            SocketTcpListenerCmdInterpreter oListener = new SocketTcpListenerCmdInterpreter(new List<string> { "\r\n", ";" }, 1024) { CommandValidityTime = -1, CommandBeginning = "<" };
            oListener.DataReceivedEvent += (sCommand, sEnding) => { lock (cCommands) { cCommands.Add(sCommand); } };
            // the handler of a new connection greets the client through it
            byte[] aHello = Encoding.ASCII.GetBytes("HELLO\r\n");
            // The greeting is sent from inside the new-connection handler, before any client data
            // arrives.
            oListener.NewConnectionEvent += oAddress => oListener.Send(aHello, 0, aHello.Length);
            int nPort = FeedServer.GetFreePort();
            oListener.Listen(IPAddress.Loopback, nPort);
            try
            {
                using (TcpClient oClient = new TcpClient())
                {
                    oClient.Connect(IPAddress.Loopback, nPort);
                    NetworkStream oStream = oClient.GetStream();
                    // The read timeout makes a missing greeting fail the test instead of hanging
                    // it.
                    oStream.ReadTimeout = 5000;
                    byte[] aGreeting = new byte[aHello.Length];
                    Assert.Equal(aHello.Length, oStream.Read(aGreeting, 0, aGreeting.Length));
                    Assert.Equal(aHello, aGreeting);
                    // Trace: "noise" is dropped and "<HEL" held. "LO>\r\n<A>;<B" completes
                    // "<HELLO>\r\n" and "<A>;" and holds "<B". Then ">\r\n" completes "<B>\r\n".
                    // Each command keeps its ending, and the 300 ms pauses make each part arrive
                    // as a separate read.
                    foreach (string sPart in new[] { "noise<HEL", "LO>\r\n<A>;<B", ">\r\n" })
                    {
                        byte[] aPart = Encoding.ASCII.GetBytes(sPart);
                        oStream.Write(aPart, 0, aPart.Length);
                        Thread.Sleep(300);
                    }
                }
                // Waits up to 50 tries of 100 ms for all three commands.
                for (int nTry = 0; nTry < 50 && cCommands.Count < 3; nTry++)
                {
                    Thread.Sleep(100);
                }
                Assert.Equal(new[] { "<HELLO>\r\n", "<A>;", "<B>\r\n" }, cCommands);
            }
            finally
            {
                // Disconnect runs even when an assertion fails, so the port is released.
                oListener.Disconnect();
            }
        }

        /// <summary>
        /// A client of the TCP base class with its default settings, which records the failures it is told of.
        /// </summary>
        private class RecordingClient : SocketTcpClient
        {
            /// <summary>
            /// The test polls this list while the client may add to it, so both sides lock it.
            /// </summary>
            public readonly List<SocketError> m_cFailures = new List<SocketError>();

            public RecordingClient() : base(64) { }

            protected override void OnReceiveData(byte[] aRecvData, int nRecvSize) { }

            protected override void OnConnectionFailure(SocketError eError, string sError)
            {
                lock (m_cFailures) { m_cFailures.Add(eError); }
            }
        }

        [Fact]
        public void TcpClient_ReportsTheRemoteEndClosingTheConnection()
        {
            TcpListener oServer = new TcpListener(IPAddress.Loopback, 0);
            oServer.Start();
            RecordingClient oClient = new RecordingClient();
            oClient.Connect(IPAddress.Loopback, ((IPEndPoint)oServer.LocalEndpoint).Port);
            // The server accepts and closes at once, so the client sees the remote end close.
            oServer.AcceptTcpClient().Close();
            for (int nTry = 0; nTry < 50 && oClient.m_cFailures.Count == 0; nTry++)
            {
                Thread.Sleep(100);
            }
            oServer.Stop();
            // Exactly one failure is reported, as ConnectionReset, even for this orderly close,
            // and the client then reports itself disconnected.
            Assert.Equal(SocketError.ConnectionReset, Assert.Single(oClient.m_cFailures));
            Assert.False(oClient.Connected);
        }

        /// <summary>
        /// Each column is given as "Name:type", split at the colon. Every table gets one
        /// constraint, PK_&lt;name&gt; of type PRIMARY KEY.
        /// </summary>
        private static SqlDatabaseInfoHelper.SqlTableInfo Table(string sName, params string[] aColumns)
        {
            return new SqlDatabaseInfoHelper.SqlTableInfo
            {
                EntityName = sName,
                ColumnNames = new HashSet<SqlDatabaseInfoHelper.SqlInfo.SqlColumn>(aColumns.Select(sColumn => new SqlDatabaseInfoHelper.SqlInfo.SqlColumn { ColumnName = sColumn.Split(':')[0], ColumnDataTypeName = sColumn.Split(':')[1] })),
                ConstraintList = new Dictionary<string, string> { { "PK_" + sName, "PRIMARY KEY" } }
            };
        }

        [Fact]
        public void SqlSnapshot_RoundTripsComparesAndFilters()
        {
            XmlDocument oDoc = new XmlDocument();
            HashSet<SqlDatabaseInfoHelper.SqlTableInfo> cTables = new HashSet<SqlDatabaseInfoHelper.SqlTableInfo> { Table("Users", "Id:int", "Name:nvarchar"), Table("Logs", "Id:int") };
            // The table list goes through XML and back, and SetEquals relies on SqlTableInfo's
            // equality for the round trip.
            HashSet<SqlDatabaseInfoHelper.SqlTableInfo> cRead = SqlDatabaseInfoHelper.DeserializeTableList(SqlDatabaseInfoHelper.SerializeTableList(oDoc, cTables));
            Assert.True(cTables.SetEquals(cRead));
            Assert.Equal("PRIMARY KEY", cRead.Single(oTable => oTable.EntityName == "Users").ConstraintList["PK_Users"]);
            // tables of the same name in two schemas, before their columns are read
            Assert.Single(new HashSet<SqlDatabaseInfoHelper.SqlTableInfo> { new SqlDatabaseInfoHelper.SqlTableInfo { EntityName = "Users" }, new SqlDatabaseInfoHelper.SqlTableInfo { EntityName = "users" } });

            // names that differ only by case are the same entity
            StringBuilder oErrors = new StringBuilder();
            // Table names, column names and type names that differ only in case add nothing to
            // oErrors.
            SqlDatabaseInfoHelper.DataStructureHelper.ProcessIntegrityValidation("Table", cTables,
                new HashSet<SqlDatabaseInfoHelper.SqlTableInfo> { Table("USERS", "ID:INT", "name:nvarchar"), Table("logs", "id:int") }, oErrors);
            Assert.Equal("", oErrors.ToString());

            // oErrors is still empty from the previous call. Old is only in the second set and is
            // reported as deprecated. Users' Id is int in the first set and bigint in the second,
            // printed right-aligned in 20-character columns. Logs, missing from the second set,
            // appears too.
            SqlDatabaseInfoHelper.DataStructureHelper.ProcessIntegrityValidation("Table", cTables,
                new HashSet<SqlDatabaseInfoHelper.SqlTableInfo> { Table("Users", "Id:bigint", "Name:nvarchar"), Table("Old", "Id:int") }, oErrors);
            Assert.StartsWith(">>>Deprecated Table(s): Old >>>Table(s) mismatch: ", oErrors.ToString());
            Assert.Contains("Id:" + string.Format("{0,20}{1,20}", "int", "bigint"), oErrors.ToString());
            Assert.Contains("Logs", oErrors.ToString());

            // The attributes of one Filter must all hold, so sys_table passes while sys_log is
            // excluded. Separate Filters are alternatives.
            oDoc.LoadXml("<Exclusions><Filter StartWith=\"tmp_\" /><Filter StartWith=\"sys\" EndsWith=\"_log\" /><Filter Contains=\"$\" /></Exclusions>");
            ExclusionFilterHelper oFilter = SqlDatabaseInfoHelper.MakeFilterHelper(oDoc.DocumentElement);
            Assert.Equal(new[] { "tmp_a", "sys_log", "a$b" }, new[] { "tmp_a", "sys_log", "sys_table", "a$b", "users" }.Where(oFilter.ShouldBeExcluded));
        }

        [Fact]
        public void Rijndael_RoundTripsAndRefusesWrongKeysAndParameters()
        {
            // The same pass phrase, salt, hash, iteration count, IV and key size give the same
            // ciphertext, as the re-encryption below shows. The 16-character IV matches the
            // 128-bit block size.
            RijndaelEncryption oCipher = new RijndaelEncryption("pass phrase", "salt", RijndaelEncryption.HashAlgorithm.SHA1, 2, "0123456789ABCDEF", 256);
            string sCipherText = oCipher.Encrypt("secret text é");
            Assert.NotEqual("secret text é", sCipherText);
            Assert.Equal("secret text é", oCipher.Decrypt(sCipherText));
            Assert.Equal(sCipherText, new RijndaelEncryption("pass phrase", "salt", RijndaelEncryption.HashAlgorithm.SHA1, 2, "0123456789ABCDEF", 256).Encrypt("secret text é"));
            // A different phrase and hash make decryption fail. ThrowsAny accepts any
            // CryptographicException subclass.
            Assert.ThrowsAny<CryptographicException>(() => new RijndaelEncryption("other phrase", "salt", RijndaelEncryption.HashAlgorithm.MD5, 2, "0123456789ABCDEF", 256).Decrypt(sCipherText));
            // A key size of 100, or an IV that isn't 16 characters, is refused in the constructor
            // with a plain Exception.
            Assert.Throws<Exception>(() => new RijndaelEncryption("pass phrase", "salt", RijndaelEncryption.HashAlgorithm.SHA1, 2, "0123456789ABCDEF", 100));
            Assert.Throws<Exception>(() => new RijndaelEncryption("pass phrase", "salt", RijndaelEncryption.HashAlgorithm.SHA1, 2, "short", 128));
        }

        /// <summary>
        /// Answers one HTTP request on loopback with sBody, and gives back the request it read.
        /// </summary>
        private static System.Threading.Tasks.Task<string> AnswerOnce(TcpListener oListener, string sBody)
        {
            // Runs on a pool thread so it can answer while the test is blocked in SendRequest.
            return System.Threading.Tasks.Task.Run(() =>
            {
                using (TcpClient oClient = oListener.AcceptTcpClient())
                {
                    NetworkStream oStream = oClient.GetStream();
                    StringBuilder oRequest = new StringBuilder();
                    byte[] aBuffer = new byte[4096];
                    // Reads until the closing Envelope tag has arrived, because the client keeps
                    // the connection open waiting for the answer.
                    while (!oRequest.ToString().Contains("</Envelope>"))
                    {
                        oRequest.Append(Encoding.UTF8.GetString(aBuffer, 0, oStream.Read(aBuffer, 0, aBuffer.Length)));
                    }
                    byte[] aBody = Encoding.UTF8.GetBytes(sBody);
                    // Content-Length and Connection: close tell the client where the body ends.
                    byte[] aHeader = Encoding.ASCII.GetBytes(string.Format("HTTP/1.1 200 OK\r\nContent-Type: application/soap+xml\r\nContent-Length: {0}\r\nConnection: close\r\n\r\n", aBody.Length));
                    oStream.Write(aHeader, 0, aHeader.Length);
                    oStream.Write(aBody, 0, aBody.Length);
                    // The whole raw request, headers included, is returned so the test can check
                    // both the request line and the body.
                    return oRequest.ToString();
                }
            });
        }

        [Fact]
        public void Soap_PostsTheRequestAndReturnsTheResultElement()
        {
            TcpListener oListener = new TcpListener(IPAddress.Loopback, 0);
            oListener.Start();
            try
            {
                string sUrl = string.Format("http://127.0.0.1:{0}/soap", ((IPEndPoint)oListener.LocalEndpoint).Port);
                const string REQUEST = "<Envelope><Body><getServerInfo /></Body></Envelope>";
                System.Threading.Tasks.Task<string> oRequest = AnswerOnce(oListener, "<?xml version=\"1.0\"?><Envelope><Body><getServerInfoResponse><result><volume>&quot;7&quot;</volume></result></getServerInfoResponse></Body></Envelope>");
                // Only the inner XML of the result element is returned, with the escaped quotes
                // decoded.
                Assert.Equal("<volume>\"7\"</volume>", Soap.SendRequest(sUrl, REQUEST));
                Assert.StartsWith("POST /soap HTTP/1.1", oRequest.Result);
                Assert.EndsWith(REQUEST, oRequest.Result);

                // an answer that is not the expected XML comes back decoded, as it is
                AnswerOnce(oListener, "busy &amp; retry");
                // A body that isn't the expected envelope comes back whole, with its entity
                // decoded.
                Assert.Equal("busy & retry", Soap.SendRequest(sUrl, REQUEST));
            }
            finally
            {
                // Stopping the listener in finally frees the port even when an assertion fails.
                oListener.Stop();
            }
        }
    }
}
