/*
 * Chooses a move by negamax alpha-beta with iterative deepening. Think searches the root one ply
 * deeper on each pass, and AlphaBeta recurses until depth runs out, then hands over to Quiesce,
 * which follows only the moves the board scores above zero. All three share myBoard, doing and
 * undoing each move in place, and myMoves, where each ply's moves sit in their own block of
 * MAXMOVES. The transposition table gives cutoffs and a first move to try. CountNode ends the
 * search once Stop is set or the deadline passes.
 */
using System;
using GalteBex.Chess.Main;

namespace GalteBex.Chess.Engine
{
    /* Iterative deepening alpha-beta over Board, with a capture search past the depth */
    public class AlphaBetaSearch
    {
        /// <summary>
        /// A mate scores MATE less the ply it happens at, so any score within MAXPLY of MATE, from
        /// 99936 to 100000, counts as a mate.
        /// </summary>
        public const int MATE = 100000;
        /// <summary>
        /// This bound lies above every score. It serves as the open edge of a window and as the
        /// sort score that puts a move first.
        /// </summary>
        private const int INFINITY = 1000000;
        private const int MAXPLY = 64;
        private const int MAXMOVES = 256;

        private TranspositionTable myTable;
        private Board myBoard;
        /// <summary>
        /// The array has 16384 slots, and the moves of ply p start at p*256, so a child's move list
        /// never overwrites its parent's while the parent is still looping over it.
        /// </summary>
        private Move[] myMoves = new Move[MAXPLY * MAXMOVES];
        private DateTime myDeadline;

        /* Set from another thread to end the search, the best move so far is kept */
        public volatile bool Stop;

        /// <summary>
        /// These hold the results of the last Think: the nodes visited, and the score and depth of
        /// the last pass kept. The caller reads them after Think returns.
        /// </summary>
        public long Nodes;
        public int Score;
        public int Depth;

        public AlphaBetaSearch(TranspositionTable table)
        {
            myTable = table;
        }

        /* Best move for the side to move, searched to the depth or until the time is out */
        public Move Think(Board board, int depth, int milliseconds)
        {
            myBoard = board;
            myDeadline = DateTime.Now.AddMilliseconds(milliseconds);
            // Think never clears Stop, so the caller must reset it before each search; a search
            // that runs out of time leaves it true.
            Nodes = 0;
            Score = 0;
            Depth = 0;

            // The root key leaves out side and castling rights, so keys of earlier searches do not match
            myTable.Clear();
            board.UpdateGamePhase();

            int count = board.GetMoves(myMoves, 0);
            // The top-sorted move is taken before any search, so a move is still returned if the
            // first pass is stopped at once.
            Move best = NextMove(0, count, 0);

            // Passes are capped at MAXPLY-1 so that ply indexes stay inside myMoves.
            for (int iteration = 1; iteration <= Math.Min(depth, MAXPLY - 1) && !Stop && count > 0; iteration++)
            {
                int alpha = -INFINITY;
                Move iterationBest = best;

                // The best move of the last iteration goes first
                for (int i = 0; i < count; i++)
                    myMoves[i].SortScore = SameMove(myMoves[i], best) ? INFINITY : myMoves[i].SortScore;

                for (int i = 0; i < count; i++)
                {
                    Move move = NextMove(0, count, i);
                    board.DoMove(move);
                    // The root keeps beta open. Passing -alpha as the child's beta lets the child
                    // stop as soon as it shows this move is no better than the current best.
                    int score = -AlphaBeta(iteration - 1, 1, -INFINITY, -alpha);
                    board.UndoMove(move);

                    // The move being searched when Stop came is dropped, because its score is only
                    // the 0 returned on stopping; moves already finished in this pass are kept.
                    if (Stop) break;

                    if (score > alpha)
                    {
                        alpha = score;
                        iterationBest = move;
                    }
                }

                // No move finished in this pass, so the previous pass's best move stands.
                if (alpha == -INFINITY) break;

                best = iterationBest;
                Score = alpha;
                Depth = iteration;

                // A mate was found. For example, a mate in one leaves the opponent in check with
                // no moves at ply 1, which scores -(-MATE+1) = 99999 here, past 99936.
                if (Math.Abs(alpha) >= MATE - MAXPLY) break;
            }

            return best;
        }

        private int AlphaBeta(int depth, int ply, int alpha, int beta)
        {
            if (depth <= 0)
                return Quiesce(ply, alpha, beta);

            if (CountNode()) return 0;

            if (myBoard.DrawByMoves) return 0;

            int score;
            int entryDepth;
            byte flag;
            Move hashMove;
            ulong key = myBoard.ZobristKey;
            bool found = myTable.Probe(key, out score, out entryDepth, out flag, out hashMove);
            // Only an entry searched at least this deep may cut; a shallower entry still supplies
            // its move for ordering.
            if (found && entryDepth >= depth)
            {
                score = FromTable(score, ply);
                if (flag == TranspositionTable.EXACT) return score;
                if (flag == TranspositionTable.LOWER && score >= beta) return score;
                if (flag == TranspositionTable.UPPER && score <= alpha) return score;
            }

            int offset = ply * MAXMOVES;
            int count = myBoard.GetMoves(myMoves, offset);
            if (count == 0)
                return myBoard.InCheck() ? -MATE + ply : 0;

            // The hash move gets INFINITY so that NextMove tries it first.
            if (found)
                for (int i = offset; i < offset + count; i++)
                    if (SameMove(myMoves[i], hashMove))
                        myMoves[i].SortScore = INFINITY;

            int startAlpha = alpha;
            int best = -INFINITY;
            Move bestMove = myMoves[offset];

            for (int i = 0; i < count; i++)
            {
                Move move = NextMove(offset, count, i);
                myBoard.DoMove(move);
                score = -AlphaBeta(depth - 1, ply + 1, -beta, -alpha);
                myBoard.UndoMove(move);

                // Returning before Store keeps an unfinished node out of the table.
                if (Stop) return 0;

                if (score > best)
                {
                    best = score;
                    bestMove = move;
                    if (score > alpha) alpha = score;
                    if (alpha >= beta) break;
                }
            }

            // If no move beat the starting alpha, the true score is at most best (UPPER). A cutoff
            // at beta means it is at least best (LOWER). Anything else is exact.
            flag = best <= startAlpha ? TranspositionTable.UPPER : best >= beta ? TranspositionTable.LOWER : TranspositionTable.EXACT;
            myTable.Store(key, ToTable(best, ply), depth, flag, bestMove);

            return best;
        }

        /* Only captures and promotions, the ones the board scores above zero, are searched on */
        private int Quiesce(int ply, int alpha, int beta)
        {
            if (CountNode()) return 0;

            int standPat = myBoard.Evaluate(alpha, beta);
            // A deeper ply would index past the end of myMoves.
            if (ply >= MAXPLY - 1) return standPat;

            int offset = ply * MAXMOVES;
            int count = myBoard.GetMoves(myMoves, offset);
            // Every move is generated here, so mate and stalemate are still found in the capture
            // search.
            if (count == 0)
                return myBoard.InCheck() ? -MATE + ply : 0;

            // The side to move may decline every capture, so the static score is a floor (standing
            // pat).
            if (standPat >= beta) return standPat;
            if (standPat > alpha) alpha = standPat;

            for (int i = 0; i < count; i++)
            {
                Move move = NextMove(offset, count, i);
                // Moves come out in falling sort order, so the first one not above zero ends the
                // loop.
                if (move.SortScore <= 0) break;

                myBoard.DoMove(move);
                int score = -Quiesce(ply + 1, -beta, -alpha);
                myBoard.UndoMove(move);

                if (Stop) return 0;

                if (score >= beta) return score;
                if (score > alpha) alpha = score;
            }

            return alpha;
        }

        /* Counts the node and tells whether the search must end, the clock is read every 1024 nodes */
        private bool CountNode()
        {
            Nodes++;
            // Nodes & 1023 is 0 at 1024, 2048 and so on, so the clock is read once every 1024
            // nodes.
            if ((Nodes & 1023) == 0 && DateTime.Now >= myDeadline)
                Stop = true;
            return Stop;
        }

        /* Brings the highest scored of the remaining moves to place i and returns it */
        private Move NextMove(int offset, int count, int i)
        {
            // This is one step of a selection sort. With scores 5, 9, 2 and i=0, the 9 is swapped
            // into place 0 and returned; places before i stay as already chosen.
            int top = offset + i;
            for (int j = top + 1; j < offset + count; j++)
                if (myMoves[j].SortScore > myMoves[top].SortScore)
                    top = j;

            Move move = myMoves[top];
            myMoves[top] = myMoves[offset + i];
            myMoves[offset + i] = move;
            return move;
        }

        private static bool SameMove(Move a, Move b)
        {
            return a.from == b.from && a.to == b.to && a.promote == b.promote;
        }

        /* Mate scores are kept in the table as distances from the stored position */
        private static int ToTable(int score, int ply)
        {
            // Stored mate scores count plies from the stored node. At ply 3, a score of MATE-5 is
            // kept as MATE-2; FromTable reads it back at ply 7 as MATE-9.
            if (score >= MATE - MAXPLY) return score + ply;
            if (score <= -MATE + MAXPLY) return score - ply;
            return score;
        }

        private static int FromTable(int score, int ply)
        {
            if (score >= MATE - MAXPLY) return score - ply;
            if (score <= -MATE + MAXPLY) return score + ply;
            return score;
        }
    }
}
