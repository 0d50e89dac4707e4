/*
 * Runs one game for a text front end. Moves arrive as text such as "e7e8q" and are checked and
 * played on myBoard; unless force mode is on or the game has ended, the engine then replies by
 * searching on a background thread. The search works on a copy of myBoard made through FEN. When
 * it ends, Think plays the move on myBoard and sends "move ..." and any result through Output.
 * myLock guards myBoard between the caller's thread and the search thread. EndThinking runs before
 * anything that replaces the board or the table.
 */
using System;
using System.Threading;
using GalteBex.Chess.Engine;

namespace GalteBex.Chess.Main
{
    /* The game as the console and the players see it: the position, the clock and the thinking thread */
    public class ChessEngine
    {
        /* Letters of the promotion pieces by piece code */
        private const string PROMOTIONS = "nqrb";

        public Board myBoard;

        private Output myOutput;
        private TranspositionTable myTable;
        private AlphaBetaSearch mySearch;
        private Thread myThread;
        private object myLock = new object();

        /// <summary>
        /// myThinking refuses user moves and a second Go while a search runs; myDiscard tells Think
        /// to drop its result instead of playing it.
        /// </summary>
        private volatile bool myThinking;
        private volatile bool myDiscard;
        private bool myForce;

        private int myDepth = 50;
        private int myMoveTime = 5000;
        private bool myUseLevel;
        private int myLevelMoves;
        private int myIncrement;
        private int myClock;
        /// <summary>
        /// This counts only the engine's own moves, made in Think, and MoveTime uses it to find how
        /// many moves are left in a control.
        /// </summary>
        private int myMovesMade;

        public ChessEngine(Output output)
        {
            myOutput = output;
            myBoard = new Board();
            myBoard.Initialize();
            myTable = new TranspositionTable(16);
            mySearch = new AlphaBetaSearch(myTable);
        }

        public void New()
        {
            // The running search is stopped and discarded first so that it cannot play onto the
            // new position.
            EndThinking();
            lock (myLock)
                myBoard.Initialize();
            myForce = false;
            myMovesMade = 0;
        }

        public void Force()
        {
            myForce = true;
        }

        public string UserMove(string text)
        {
            if (myThinking)
                throw new Exception("Engine is thinking");

            byte from = Board.Square(text.Substring(0, 2));
            byte to = Board.Square(text.Substring(2, 2));
            // A value of 10 marks no promotion; otherwise the code is the letter's index in
            // PROMOTIONS, so 'q' gives 1.
            byte promote = 10;
            if (text.Length > 4)
            {
                int piece = PROMOTIONS.IndexOf(text[4]);
                if (piece < 0)
                    throw new Exception("Invalid promotion piece");
                promote = (byte)piece;
            }

            lock (myLock)
            {
                myBoard.ValidateMove(from, to, promote);
                myBoard.ActualMove(from, to, promote);
            }

            // When this move ends the game, GameEnded(true) sends the result itself.
            if (!GameEnded(true) && !myForce)
                return Go();
            return "";
        }

        /* Thinks on a copy of the position, the move is played and sent when the search ends */
        public string Go()
        {
            // GameEnded(false) only checks the position and sends no result.
            if (myThinking || GameEnded(false))
                return "";

            Board board = CopyBoard();
            int time = MoveTime();

            myThinking = true;
            myDiscard = false;
            // Think does not clear Stop, so it is reset here before the new thread starts.
            mySearch.Stop = false;
            myThread = new Thread(delegate() { Think(board, time); });
            myThread.IsBackground = true;
            myThread.Start();
            return "";
        }

        private void Think(Board board, int time)
        {
            Move best = mySearch.Think(board, myDepth, time);
            // EndThinking set this flag, and the position may have changed since the copy, so the
            // move is not played.
            if (myDiscard)
            {
                myThinking = false;
                return;
            }

            lock (myLock)
            {
                myBoard.ActualMove(best.from, best.to, best.promote);
                myMovesMade++;
            }

            myThinking = false;
            myOutput.Out("move " + MoveText(best));
            GameEnded(true);
        }

        /* Ends the thinking at once and plays the best move found so far */
        public string MoveNow()
        {
            // The field is read once, since EndThinking sets it to null.
            Thread thread = myThread;
            if (myThinking && thread != null)
            {
                mySearch.Stop = true;
                // Stop makes the search return its best move so far, and Join waits until Think
                // has played and sent that move.
                thread.Join();
            }
            return "";
        }

        /* Ends the thinking without playing its move */
        private void EndThinking()
        {
            Thread thread = myThread;
            // Joining the current thread would never return, so a call from the search thread
            // itself does nothing.
            if (thread != null && thread != Thread.CurrentThread)
            {
                myDiscard = true;
                mySearch.Stop = true;
                thread.Join();
                myThread = null;
            }
        }

        /* True when the side to move has no move or the 50 move rule holds; the result is sent when told to */
        private bool GameEnded(bool tell)
        {
            string result = null;
            lock (myLock)
            {
                // A fresh list leaves the search's buffers untouched; no legal moves means mate or
                // stalemate.
                if (myBoard.GetMoves(new Move[256], 0) == 0)
                {
                    if (!myBoard.InCheck())
                        result = "1/2-1/2 {Stalemate}";
                    else if (myBoard.Player == 1)
                        result = "1-0 {White mates}";
                    else
                        result = "0-1 {Black mates}";
                }
                else if (myBoard.DrawByMoves)
                    result = "1/2-1/2 {50 move rule}";
            }

            if (result != null && tell)
                myOutput.Out("result " + result);
            return result != null;
        }

        private int MoveTime()
        {
            if (!myUseLevel)
                return myMoveTime;

            // With no moves per control set, 30 moves are assumed to be left. For example, with 40
            // moves in 300 s, no increment and 10 engine moves made, 40 - 10 % 40 = 30 moves are
            // left, giving 300000 / 30 = 10000 ms.
            int movesLeft = 30;
            if (myLevelMoves > 0)
                movesLeft = myLevelMoves - myMovesMade % myLevelMoves;
            return myClock / movesLeft + myIncrement * 1000;
        }

        public void SetDepth(int plies)
        {
            myDepth = plies;
        }

        public void SetTime(int milliseconds)
        {
            myMoveTime = milliseconds;
            myUseLevel = false;
        }

        public void Level(int moves, int seconds, int increment)
        {
            myLevelMoves = moves;
            myClock = seconds * 1000;
            myIncrement = increment;
            myUseLevel = true;
        }

        /* The engine's own clock in milliseconds */
        public void Time(int milliseconds)
        {
            myClock = milliseconds;
        }

        public void HashSize(uint megabytes)
        {
            // The search shares myTable, so it is stopped before the array is replaced.
            EndThinking();
            myTable.Resize(megabytes);
        }

        public string Print()
        {
            lock (myLock)
                return myBoard.PrintBoard();
        }

        public string SavePos()
        {
            lock (myLock)
                return myBoard.GetBoardFEN();
        }

        public void SetBoard(string fen)
        {
            // A running search is discarded so that its move is not played on the new position.
            EndThinking();
            lock (myLock)
                myBoard.SetBoardFEN(fen);
        }

        public string Perft(int depth)
        {
            return Perft(CopyBoard(), depth).ToString();
        }

        public string Divide(int depth)
        {
            Board board = CopyBoard();
            Move[] list = new Move[256];
            int count = board.GetMoves(list, 0);
            long nodes = 0;
            string text = "";

            for (int i = 0; i < count; i++)
            {
                board.DoMove(list[i]);
                // The leaf counts under each root move, one per line, add up to the total.
                long leaves = Perft(board, depth - 1);
                board.UndoMove(list[i]);
                nodes += leaves;
                text += MoveText(list[i]) + " " + leaves + "\n";
            }

            return text + "Moves: " + count + "\nNodes: " + nodes;
        }

        private static long Perft(Board board, int depth)
        {
            if (depth <= 0) return 1;

            Move[] list = new Move[256];
            int count = board.GetMoves(list, 0);
            // At depth 1 the move count equals the leaf count, so those moves are not played.
            if (depth == 1) return count;

            long leaves = 0;
            for (int i = 0; i < count; i++)
            {
                board.DoMove(list[i]);
                leaves += Perft(board, depth - 1);
                board.UndoMove(list[i]);
            }
            return leaves;
        }

        /* A speed test: searches the position to the depth at once and prints what it found */
        public void Search(int depth)
        {
            EndThinking();
            mySearch.Stop = false;
            DateTime start = DateTime.Now;
            // This runs on the caller's thread, and int.MaxValue ms puts the deadline weeks away,
            // so the depth alone ends the search.
            Move best = mySearch.Think(CopyBoard(), depth, int.MaxValue);
            // A floor of 1 ms keeps Nodes/s from dividing by zero.
            double seconds = Math.Max((DateTime.Now - start).TotalSeconds, 0.001);

            myOutput.Out(string.Format("Best move: {0} Score: {1} Nodes: {2} Time: {3:0.000} s Nodes/s: {4:0}",
                MoveText(best), mySearch.Score, mySearch.Nodes, seconds, mySearch.Nodes / seconds));
        }

        public void Dispose()
        {
            EndThinking();
        }

        private Board CopyBoard()
        {
            // A FEN round trip gives a separate Board that the search can change without locking.
            Board board = new Board();
            lock (myLock)
                board.SetBoardFEN(myBoard.GetBoardFEN());
            return board;
        }

        private static string MoveText(Move move)
        {
            string text = Board.Square(move.from) + Board.Square(move.to);
            if (move.promote != 10)
                text += PROMOTIONS[move.promote];
            return text;
        }
    }
}
