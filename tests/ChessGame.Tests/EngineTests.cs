/*
 * Tests ChessEngine through its public calls, reading its answers from the lines its Output
 * raises. xUnit builds a fresh instance for each test, so every test starts from a new engine set
 * by New. Searches started by Go answer later, so their tests poll with WaitFor. Other calls, such
 * as UserMove, are checked with a zero wait, since their result line is expected once the call
 * returns.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using GalteBex.Chess.Main;
using Xunit;

namespace ChessGame.Tests
{
    public class EngineTests
    {
        private const string Kiwipete = "r3k2r/p1ppqpb1/bn2pnp1/3PN3/1p2P3/2N2Q1p/PPPBBPPP/R3K2R w KQkq - 0 1";

        private List<string> lines = new List<string>();
        private ChessEngine engine;

        public EngineTests()
        {
            Output output = new Output();
            // Locked because lines may be added while WaitFor reads them.
            output.OnNewOutput += delegate(string s) { lock (lines) lines.Add(s); };
            engine = new ChessEngine(output);
            engine.New();
        }

        /// <summary>
        /// Gives the first line starting with start, checking every 20 ms until the deadline, or
        /// null. With 0 ms the do-while still checks once: a line already printed is found and a
        /// missing one gives null at once.
        /// </summary>
        private string WaitFor(string start, int milliseconds)
        {
            DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
            do
            {
                lock (lines)
                    foreach (string line in lines)
                        if (line.StartsWith(start)) return line;
                Thread.Sleep(20);
            }
            while (DateTime.Now < end);
            return null;
        }

        [Fact]
        public void PerftCountsTheLegalMoves()
        {
            // Leaf counts from the start position at depths 1 to 4, then from Kiwipete at depths 1
            // to 3, which covers castling, en passant and promotion.
            long[] start = { 20, 400, 8902, 197281 };
            for (int depth = 1; depth <= 4; depth++)
                Assert.Equal(start[depth - 1].ToString(), engine.Perft(depth));

            engine.SetBoard(Kiwipete);
            long[] kiwipete = { 48, 2039, 97862 };
            for (int depth = 1; depth <= 3; depth++)
                Assert.Equal(kiwipete[depth - 1].ToString(), engine.Perft(depth));
        }

        [Fact]
        public void FenComesBackUnchanged()
        {
            // Partial castling rights and an en passant square both have to survive the round
            // trip.
            string fen = "rnbqkbnr/ppp1p1pp/8/3pPp2/8/8/PPPP1PPP/RNBQKBNR w Kq f6 0 3";
            engine.SetBoard(fen);
            Assert.Equal(fen, engine.SavePos());
        }

        [Fact]
        public void GameEndsAreAnnounced()
        {
            // Force keeps the engine from answering the user moves below.
            engine.Force();
            engine.SetBoard("6k1/5ppp/8/8/8/8/8/R5K1 w - - 0 1");
            engine.UserMove("a1a8");
            Assert.NotNull(WaitFor("result 1-0 {White mates}", 0));

            engine.SetBoard("r5k1/5ppp/8/8/8/8/5PPP/6K1 b - - 0 1");
            engine.UserMove("a8a1");
            Assert.NotNull(WaitFor("result 0-1 {Black mates}", 0));

            engine.SetBoard("k7/8/1Q6/8/8/8/8/6K1 w - - 0 1");
            engine.UserMove("b6c7");
            Assert.NotNull(WaitFor("result 1/2-1/2 {Stalemate}", 0));

            // The clock counts half moves: 60 of them are 30 moves, no draw yet
            engine.SetBoard("k7/8/8/8/8/8/8/R5K1 w - - 60 80");
            engine.UserMove("g1g2");
            Assert.Null(WaitFor("result 1/2-1/2 {50 move rule}", 0));
            // At 99 half moves the king move makes 100, which is 50 full moves and brings the
            // draw; the 60 above does not.
            engine.SetBoard("k7/8/8/8/8/8/8/R5K1 w - - 99 80");
            engine.UserMove("g1g2");
            Assert.NotNull(WaitFor("result 1/2-1/2 {50 move rule}", 0));
        }

        [Fact]
        public void SearchFindsMateInOne()
        {
            engine.SetBoard("6k1/5ppp/8/8/8/8/8/R5K1 w - - 0 1");
            // Depth 3 is enough to find the mate and keeps the search short.
            engine.SetDepth(3);
            engine.Go();
            Assert.Equal("move a1a8", WaitFor("move", 10000));
            // After its mating move the engine also announces the result.
            Assert.NotNull(WaitFor("result 1-0", 2000));
        }

        [Fact]
        public void UserMovePromotes()
        {
            engine.Force();
            engine.SetBoard("8/4P1k1/8/8/8/8/8/4K3 w - - 0 1");
            // The fifth letter picks the knight; the FEN then shows N on e8, black to move and a
            // half-move clock of 0.
            engine.UserMove("e7e8n");
            Assert.Equal("4N3/6k1/8/8/8/8/8/4K3 b - - 0 1", engine.SavePos());
        }

        [Fact]
        public void IllegalUserMoveIsRefused()
        {
            // A refused move throws a plain Exception and leaves the position as it was.
            Exception refused = Assert.Throws<Exception>(delegate { engine.UserMove("e2e5"); });
            Assert.Equal("Not a possible move for the piece", refused.Message);
            Assert.Equal("rnbqkbnr/pppppppp/8/8/8/8/PPPPPPPP/RNBQKBNR w KQkq - 0 1", engine.SavePos());

            // The king may not step onto the en passant square that another pawn attacks
            engine.Force();
            // Black's pawn has just come from d7, so d6 is the en passant square, but the c7 pawn
            // attacks it.
            engine.SetBoard("4k3/2p5/8/3pK3/8/8/8/8 w - d6 0 1");
            refused = Assert.Throws<Exception>(delegate { engine.UserMove("e5d6"); });
            Assert.Equal("Move into check", refused.Message);
        }

        [Fact]
        public void LevelSharesTheClockBetweenMoves()
        {
            // 3 seconds for the whole game and no move count: 30 moves left, 100 ms for this one
            engine.Level(0, 3, 0);
            DateTime start = DateTime.Now;
            engine.Go();
            Assert.NotNull(WaitFor("move ", 4000));
            // Two seconds is well above the 100 ms share, leaving room for slow machines.
            Assert.True((DateTime.Now - start).TotalSeconds < 2);
        }

        [Fact]
        public void MoveNowEndsTheSearch()
        {
            // A long clock, so without MoveNow the search would run well past the test.
            engine.SetTime(60000);
            engine.Go();
            Thread.Sleep(300);
            DateTime start = DateTime.Now;
            engine.MoveNow();
            Assert.True((DateTime.Now - start).TotalSeconds < 5);
            Assert.NotNull(WaitFor("move ", 0));
            // A second Dispose must not throw.
            engine.Dispose();
            engine.Dispose();
        }
    }
}
