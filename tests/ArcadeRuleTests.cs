/*
 * Tests Leaderboard and CreditHandler directly, with no running game, against files named per
 * test. Each test deletes its files first so leftovers cannot change the result. The web service
 * is either cut off with SimulateWebFailure or answered by LocalService, a small HTTP responder on
 * loopback that the boards reach by way of the default proxy. The class is outside the "Game"
 * collection, but the assembly-wide CollectionBehavior still keeps it from running alongside the
 * game tests.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Tellenex.ArcadeCollection;
using TelleFen;
using Xunit;

namespace GalaxyRaiders.Tests
{
    /// <summary>
    /// The cabinet's leaderboards and credits, on their local files.
    /// </summary>
    public class ArcadeRuleTests
    {
        /// <summary>
        /// As the tests read it, Generate fills the board from 1000 down to 100 in steps of 100,
        /// with BBB second. The board holds 10 entries in pages of 5.
        /// </summary>
        private static Leaderboard LocalBoard(string File)
        {
            FileHandler.DeleteFile(File);
            Leaderboard Board = new Leaderboard("Test", Guid.Empty, Guid.Empty, File, 10, 5);
            Board.Generate(new[] { "AAA", "BBB" }, 1000, 100, new[] { "" });
            return Board;
        }

        /// <summary>
        /// Answers for the arcade web service on this machine, as the proxy of the boards' requests: OK to an
        /// added entry, and the given records to a board download, each reply sent in chunks of unstated length.
        /// </summary>
        private sealed class LocalService : IDisposable
        {
            /// <summary>
            /// Port 0 lets the system pick a free port, which is read back on the next lines.
            /// </summary>
            private readonly TcpListener _Listener = new TcpListener(IPAddress.Loopback, 0);
            private readonly IWebProxy _Proxy = WebRequest.DefaultWebProxy;

            public LocalService(string Board)
            {
                _Listener.Start();
                // Any WebRequest that does not set its own proxy now reaches this listener.
                // Dispose puts the earlier proxy back.
                WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + ((IPEndPoint)_Listener.LocalEndpoint).Port);
                new Thread(() =>
                {
                    try
                    {
                        while (true)
                            using (TcpClient Client = _Listener.AcceptTcpClient())
                            using (StreamReader Request = new StreamReader(Client.GetStream()))
                            {
                                // Only the request line is inspected. A line containing
                                // action=getboard gets the board text, and anything else gets OK.
                                string Line = Request.ReadLine(), Body = Line.Contains("action=getboard") ? Board : "OK";
                                // Reads headers up to the blank line and never reads a request
                                // body.
                                while (!string.IsNullOrEmpty(Request.ReadLine())) { }
                                // Sends one chunk, its length in hex, then the closing zero chunk.
                                // For "OK" that is 2, OK, 0. An empty body sends only the closing
                                // chunk.
                                byte[] Reply = System.Text.Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nTransfer-Encoding: chunked\r\nConnection: close\r\n\r\n" +
                                    (Body.Length > 0 ? Body.Length.ToString("x") + "\r\n" + Body + "\r\n" : "") + "0\r\n\r\n");
                                Client.GetStream().Write(Reply, 0, Reply.Length);
                            }
                    }
                    catch (Exception) { } // the listener stopped, or a request broke off
                }) { IsBackground = true }.Start();
            }

            public void Dispose()
            {
                // Stopping the listener makes AcceptTcpClient throw, which ends the loop.
                // IsBackground means the thread cannot keep the process alive either way.
                _Listener.Stop();
                WebRequest.DefaultWebProxy = _Proxy;
            }
        }

        /// <summary>
        /// Fresh deletes both the balance and the cache file. SimulateWebFailure is set before
        /// Initialize, so the handler starts offline.
        /// </summary>
        private static CreditHandler Credits(string Namespace, bool Fresh)
        {
            if (Fresh)
            {
                FileHandler.DeleteFile(Namespace + "_Credits");
                FileHandler.DeleteFile(Namespace + "_Credits_Cache");
            }
            CreditHandler Handler = new CreditHandler(Namespace, Guid.NewGuid(), Guid.NewGuid()) { SimulateWebFailure = true };
            Handler.Initialize();
            return Handler;
        }

        [Fact]
        public void RankIsThePlaceAScoreWouldTake()
        {
            Leaderboard Board = LocalBoard("Test_RankBoard");
            // Worked ranks: 1000 ties the top and takes place 0. 550 falls after 600 and takes
            // place 5. Both 50 and 0 are below the last entry, 100, so they get -1.
            Assert.Equal(-1, Board.BoardRank(0));
            Assert.Equal(0, Board.BoardRank(1000));
            Assert.Equal(5, Board.BoardRank(550));
            Assert.Equal(-1, Board.BoardRank(50));
        }

        [Fact]
        public void AddedEntryTakesItsPlaceAndPagesFollowTheBoard()
        {
            Leaderboard Board = LocalBoard("Test_AddBoard");
            Assert.Equal("BBB", Board.GetPage(0)[1].Name);
            // After the add, the scores run 1000 to 600, then 550, 500, 400, 300, 200, and 100
            // falls off. Page 1 therefore starts at NEW and ends at 200.
            Board.AttemptEntryAdd("NEW", 550, "");
            Assert.Equal("NEW", Board.GetPage(1)[0].Name);
            Assert.Equal(5, Board.GetPage(1).Count);
            Assert.Equal(200, Board.GetPage(1)[4].Score);
            // Page 2 of this two-page board also ends at 200.
            Assert.Equal(200, Board.GetPage(2)[4].Score);

            // No Generate here: Populate must rebuild the board from the file the first board
            // wrote.
            Leaderboard Kept = new Leaderboard("Test", Guid.Empty, Guid.Empty, "Test_AddBoard", 10, 5);
            Kept.Populate();
            Assert.True(Kept.IsAvailable);
            Assert.Equal(Board.GetPage(1)[0].ToString(), Kept.GetPage(1)[0].ToString());

            FileHandler.DeleteFile("Test_AddBoard");
            Kept.Populate();
            Assert.False(Kept.IsAvailable);
        }

        [Fact]
        public void CreditsAreAllocatedRefundedAndUsedFromTheLocalBalance()
        {
            CreditHandler Handler = Credits("Test_Balance", true);
            // A fresh balance is 50 units, shown as 5 plays at 10 units each.
            Assert.Equal(5, Handler.GameCreditAvailable);
            Handler.AllocateCredit();
            Assert.Equal(1, Handler.GameCreditAllocated);
            Assert.Equal(4, Handler.GameCreditAvailable);
            Handler.RefundCredit();
            Assert.Equal(0, Handler.AllocatedCredits);

            for (int Play = 1; Play <= 4; Play++)
            {
                Assert.False(Handler.CreditInDebt);
                Handler.AllocateCredit();
                Handler.UpdateUsedCredit();
                // Plays 1 to 4 leave 40, 30, 20 and 10. At 10 units the handler already reports
                // debt.
                Assert.Equal(50 - Play * 10, Handler.AvailableCredits);
            }
            Assert.True(Handler.CreditInDebt);
            // A second handler on the same files reads the 10 back.
            Assert.Equal(10, Credits("Test_Balance", false).AvailableCredits);
        }

        [Fact]
        public void WebBoardTakesTheServiceReplyOfAnyLengthAndPassesOverWhatIsNoEntry()
        {
            FileHandler.DeleteFile("Test_Served");
            FileHandler.DeleteFile("Test_Served_Cache");
            // The served board has one well-formed record and one, "no entry", that must be passed
            // over.
            using (new LocalService("BBB,700,02012026,|no entry"))
            {
                Leaderboard Board = new Leaderboard("Test", Guid.NewGuid(), Guid.NewGuid(), "Test_Served", 10, 10);
                // An entry with no name goes up too; the board then comes down and is kept
                Board.AttemptEntryAdd("", 700, "");
                // Upload and download finish on another thread, so the test waits up to ten
                // seconds for the kept file.
                Assert.True(SpinWait.SpinUntil(() => FileHandler.FileExists("Test_Served"), 10000));
                Assert.Equal("BBB", Board.GetPage(0)[0].Name);
                Assert.Equal("BBB,700,02012026,", Assert.Single(FileHandler.LoadPipeDelimitedFile("Test_Served")));
                // The upload went through, so no cache file is left.
                Assert.False(FileHandler.FileExists("Test_Served_Cache"));
            }
        }

        [Fact]
        public void FailedWebUploadsAreCachedAndRetriedAtTheNextRefresh()
        {
            FileHandler.DeleteFile("Test_WebBoard");
            FileHandler.DeleteFile("Test_WebBoard_Cache");
            Leaderboard Board = new Leaderboard("Test", Guid.NewGuid(), Guid.NewGuid(), "Test_WebBoard", 10, 10) { SimulateWebFailure = true };
            Board.Populate();
            Board.AttemptEntryAdd("ABC", 500, "");
            Assert.StartsWith("ABC,500,", Assert.Single(FileHandler.LoadPipeDelimitedFile("Test_WebBoard_Cache")));
            // With the web still failing, the retry keeps the single cached entry rather than
            // adding it twice.
            Board.Populate();
            Assert.StartsWith("ABC,500,", Assert.Single(FileHandler.LoadPipeDelimitedFile("Test_WebBoard_Cache")));
            Assert.Equal("ABC", Board.GetPage(0)[0].Name);

            CreditHandler Handler = Credits("Test_Offline", true);
            Handler.AllocateCredit();
            Handler.UpdateUsedCredit();
            // The cache holds the used units. It reads 10 after one play and 20 after a second,
            // still offline after Refresh.
            Assert.Equal("10", Assert.Single(FileHandler.LoadPipeDelimitedFile("Test_Offline_Credits_Cache")));
            Handler.Refresh();
            Assert.True(Handler.UnableToGetWebStats);
            Handler.AllocateCredit();
            Handler.UpdateUsedCredit();
            Assert.Equal("20", Assert.Single(FileHandler.LoadPipeDelimitedFile("Test_Offline_Credits_Cache")));
        }
    }
}
