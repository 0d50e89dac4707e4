/*
 * Holds a chess position as two 64-square arrays of piece codes, one per side, plus bitboards of
 * empty squares and of the mover's pieces, and per-ply history arrays indexed by myMemoryIndex.
 * SetBoardFEN builds the root at index 0. DoMove pushes a level copied from the previous one and
 * edited; UndoMove puts the pieces back and pops it, so history values need no reverting. The
 * generators write moves into a caller's array from an offset and return the count. Material is
 * kept from the mover's view and negated every ply. UpdateGamePhase rewrites static BoardC bonus
 * tables shared by every board.
 */
using System;
using System.Linq;

using GalteBex.Chess.Main.Constants;

namespace GalteBex.Chess.Main
{
    /* Bit simulation board
     * Piece codes: 0 knight, 1 queen, 2 rook, 3 bishop, 4 king, 5 white pawn, 6 black pawn, 7 empty square.
     * A promotion of 10 means no promotion, a square of 64 means no square. */
    public class Board 
    {
        /* Size for move history */
        private const int MOVEMEMORY = 1000;

        /* The actual board using byte arrays */
        private byte[, ] myBoard;

        /* The available material and position on the board */
        private int myMaterial;

        /* Pointer in the game history, root is 0 */
        private int myMemoryIndex;

        /* Full move counter */
        private int myFullMoves;

        /* Masks to enable castling */
        private ulong[] myCastlings;

        /* Hash keys for the transposition table */
        private ulong[] myZobristKeys;

        /* Count for the 50 moves rule */
        private byte[] myHalfMoves;

        /* Moves for en passant skewing */
        private byte[] myPassants;

        /* Piece captured in the current move */
        private byte[] myCaptures;

        /* Position of the captured piece */
        private byte[] myCapturePositions;

        /* King positions to easily decide threat in the current move */
        private byte[] myKingPos;

        /* Two state variables, the pointer to the current player and the opponent of the player to move */
        private byte myPlayer;
        /// <summary>
        /// Kept equal to 1 - myPlayer: SwitchPlayer and the temporary swap in CheckingAfterMove
        /// both derive it from myPlayer, and SetBoardFEN sets the pair together when a side field
        /// is present. Every lookup of the other side's pieces, as myBoard[myOpponent, ...],
        /// depends on this pairing.
        /// </summary>
        private byte myOpponent;

        /* Bit variable for empty squares */
        private ulong myEmpty;

        /* Bit variable for the pieces of the player to move */
        private ulong myPlayerPieces;

        /* Check for 50 moves draw rule */
        public bool DrawByMoves
        {
            get
            {
                // The counter is stored per history level, so after UndoMove this reads the clock
                // of the restored position, with no recount. It counts half moves, 100 for 50 moves.
                if (myHalfMoves[myMemoryIndex] >= 100) return true;

                return false;
            }
        }

        /* Check which player is to move */
        public byte Player
        {
            // 0 or 1 as set by SetBoardFEN, flipped on every DoMove and UndoMove through
            // SwitchPlayer; it is the first index into myBoard and myKingPos.
            get { return myPlayer; }
        }

        /* Get the hash key for the current board state */
        public ulong ZobristKey
        {
            // Each history level holds its own key, so after UndoMove lowers myMemoryIndex this
            // returns the earlier key directly, with no XOR to undo.
            get { return myZobristKeys[myMemoryIndex]; }
        }

        /* Early attempt to get some idea of how far into the game we are,
         * this is then used to switch in some position bias based on the game phase */
        public void UpdateGamePhase()
        {
            // determine number of pieces that are out
            int pieceCount = 0;

            int back = 0;

            // Selects the side to move's second rank: squares 8 to 15 for side 0, squares 48 to 55
            // for side 1.
            if (this.myPlayer == 0)
            {
                back = 8;
            }
            else
            {
                back = 48;
            }

            for (int i = 0; i < 8; i++)
            {
                // Codes below 5 are the non-pawn pieces; pawns (5, 6) and empty squares (7) are
                // not counted. In the start position every one of these squares holds a pawn, so
                // pieceCount ends at 0.
                if (this.myBoard[this.myPlayer, i + back] < 5)
                {
                    pieceCount++;
                }
            }

            // if number of moves played is low and most pieces are still at home, opening times!
            if (this.myFullMoves < 15 && pieceCount < 5)
            {
                // Taken when fewer than 15 full moves are recorded and fewer than 5 squares were
                // counted; the start position, with count 0 and move 1, lands here. The bonus
                // tables are static fields of BoardC, so the switch applies to every Board
                // instance at once, not only to this one.
                BoardC.SetOpeningPositionBonus();
                return;
            }

            // anything else: middle game
            BoardC.SetMiddleGamePositionBonus();
            return;
        }

        /* Construct a board and initialize the history memory */
        public Board()
        {
            // Only the storage is allocated here: every square of both sides holds code 0 until
            // SetBoardFEN or Initialize fills the board, so the object must be loaded before any
            // move or query. The history arrays hold MOVEMEMORY levels with the root at index 0,
            // leaving room for 999 DoMove levels above the root before an index falls outside
            // them.
            this.myBoard = new byte[2, 64];
            this.myKingPos = new byte[2];
            this.myHalfMoves = new byte[MOVEMEMORY];
            this.myCastlings = new ulong[MOVEMEMORY];
            this.myZobristKeys = new ulong[MOVEMEMORY];
            this.myPassants = new byte[MOVEMEMORY];
            this.myCaptures = new byte[MOVEMEMORY];
            this.myCapturePositions = new byte[MOVEMEMORY];
        }

        public void Initialize()
        {
            // Loads the standard opening position through the FEN parser, which also sets the root
            // history level, the Zobrist key and the game phase.
            SetBoardFEN("rnbqkbnr/pppppppp/8/8/8/8/PPPPPPPP/RNBQKBNR w KQkq - 0 1");
        }

        /* Validate a move, this is called to check user input, for conceptual reasons this is not used in the engine */
        public void ValidateMove(byte from, byte to, byte promote)
        {
            // The checks run in a fixed order and the first failure throws with a message; the
            // board is only read, never changed. The move is judged for the side to move, so an
            // empty source for that side reads as code 7 and is rejected first.
            byte movingPiece = myBoard[myPlayer, from];
            if (movingPiece == 7) throw new Exception("No player piece on source square");

            // A capture is allowed at this point; only the mover's own piece on the destination is
            // rejected.
            if (myBoard[myPlayer, to] != 7) throw new Exception("Own piece on destination square");

            // CollisionMask holds the squares strictly between two squares on one rank, file or
            // diagonal and is 0 otherwise, so knight jumps and one-square steps have nothing to
            // test. For a two-square pawn push from e2 (12) to e4 (28) the mask is e3 (20), which
            // must be empty.
            if ((BoardC.CollisionMask[from, to] & ~myEmpty) != 0) throw new Exception("Pieces in the path");

            // The piece's reach on an empty board; for the king it also holds the two castling
            // targets from its home square (4 or 60), so castling passes this test and is examined
            // further below.
            ulong moves = BoardC.BitFaceMove[movingPiece, from];
            if ((moves & BoardC.Bit[to]) == 0)
                throw new Exception("Not a possible move for the piece");

            // A pawn move that fits the reach mask still needs the right occupancy, since the mask
            // does not tell pushes from captures.
            if (movingPiece >= 5) // Pawns are separated
            {
                // A change of file marks a diagonal capture, which needs an opponent piece on the
                // target or the target being the stored en passant square; a straight push needs
                // the target free of opponent pieces.
                if ((from % 8) != (to % 8))
                {
                    if ((myBoard[myOpponent, to] == 7) && (to != myPassants[myMemoryIndex]))
                        throw new Exception("No opponent piece on destination square");
                }
                else
                {

                    if (myBoard[myOpponent, to] != 7)
                        throw new Exception("Opponent piece on destination square");
                }

                // Promotion is checked only when a piece code is supplied: side 0 must land on
                // squares 56 to 63, side 1 on squares 0 to 7.
                if (promote != 10)
                {
                    if (myPlayer == 0)
                    {
                        if (to < 56)
                            throw new Exception("Illegal promotion");
                    }
                    else
                    {
                        if (to > 7)
                            throw new Exception("Illegal promotion");
                    }
                }
            }

            if (movingPiece == 4) // King is separated
            {
                // The king is the moving piece, so the threat test is run on its destination, with
                // the source vacated so that a slider behind the king's old square is still seen.
                if (ThreatOnSquareAfterMove(to, from, to))
                    throw new Exception("Move into check");

                /* If putative move is castling */
                if (BoardC.CollisionMask[from, to] != 0)
                {
                    // The rook's corner is 0 or 56, plus 7 when the target file is past e: e1 to
                    // g1 (6) gives rook 7, e1 to c1 (2) gives rook 0, e8 to g8 (62) gives 63.
                    byte rook = (byte)(myPlayer * 56);
                    if (to % 8 > 4)
                        rook += 7;

                    // myCastlings keeps one bit per rook corner still allowed to castle; DoMove
                    // clears bits when a king or rook moves or a rook is captured.
                    if ((myCastlings[myMemoryIndex] & BoardC.Bit[rook]) == 0)
                        throw new Exception("Castling not available, either king or rook has been moved before");

                    // The span between king and rook includes the king's target: queenside from e1
                    // it is b1, c1 and d1, and all three must be empty.
                    if ((BoardC.CollisionMask[from, rook] & ~myEmpty) == 0)
                    {
                        // These tests use the current occupancy, with the king still on its home
                        // square, and cover the target, the home square (castling out of check)
                        // and the square the king crosses.
                        if (ThreatOnSquare(to))
                            throw new Exception("Castling not available, threat on a square in the path");

                        if (ThreatOnSquare(from))
                            throw new Exception("Castling not available, threat on a square in the path");

                        if (from < to)
                        {
                            if (ThreatOnSquare((byte)(from + 1)))
                                throw new Exception("Castling not available, threat on a square in the path");
                        }
                        else
                        {
                            if (ThreatOnSquare((byte)(from - 1)))
                                throw new Exception("Castling not available, threat on a square in the path");
                        }

                    }
                    else
                        throw new Exception("Castling not available, pieces in the path");
                }
            }
            else if (ThreatOnSquareAfterMove(myKingPos[myPlayer], from, to))
            {
                // For any other piece the move must not leave its own king attacked, which rejects
                // pinned pieces and moves that fail to answer a check.
                throw new Exception("Move into check");
            }
        }

        /* Validate a move, pseudo mode avoids infinite recursion when generating castling, if out of bounds, faults are secondary here */
        private bool ValidatePseudoMove(byte from, byte to, byte face)
        {
            // Unlike ValidateMove this skips the source, destination, path and reach checks, takes
            // the piece code from the caller, and returns false instead of throwing. GetAllMoves
            // calls it for castling from the home square, where the empty-span test below also
            // covers the destination square.
            if (face >= 5) // Pawns are separated
            {
                if ((from % 8) != (to % 8))
                {
                    if ((myBoard[myOpponent, to] == 7) && (to != myPassants[myMemoryIndex]))
                        return false;
                }
                else
                {
                    if (myBoard[myOpponent, to] != 7)
                        return false;
                }
            }

            // Same king rules as ValidateMove, each failure returning false where that method
            // throws.
            if (face == 4) // King is separated
            {
                if (ThreatOnSquareAfterMove(to, from, to))
                    return false;

                /* If putative move is castling */
                if (BoardC.CollisionMask[from, to] != 0)
                {
                    // Same corner rule as in ValidateMove: a target file above 4 selects the
                    // h-file rook.
                    byte rook = (byte)(myPlayer * 56);
                    if (to % 8 > 4)
                        rook += 7;

                    if ((myCastlings[myMemoryIndex] & BoardC.Bit[rook]) == 0)
                        return false;

                    if ((BoardC.CollisionMask[from, rook] & ~myEmpty) == 0)
                    {
                        if (ThreatOnSquare(to))
                            return false;

                        if (ThreatOnSquare(from))
                            return false;

                        if (from < to)
                        {
                            if (ThreatOnSquare((byte)(from + 1)))
                                return false;
                        }
                        else
                        {
                            if (ThreatOnSquare((byte)(from - 1)))
                                return false;
                        }

                    }
                    else
                        return false;
                }
            }
            else if (ThreatOnSquareAfterMove(myKingPos[myPlayer], from, to))
            {
                return false;
            }

            // Reached when no rule failed; for a piece other than king or pawn only the
            // exposed-king test applies.
            return true;
        }

        /* Check if any opponent piece attacks the round with potential move (used for validation) */
        private bool ThreatOnSquareAfterMove(byte square, byte from, byte to)
        {
            // Scans every opponent piece and asks whether it would attack square once the mover's
            // piece has left from and stands on to; the board arrays are not changed. Passing the
            // king's square tests for exposure; passing the destination as square and the king's
            // square as from tests a king step.
            for (byte index = 0; index < 64; index++)
            {
                byte face = myBoard[myOpponent, index];
                if (face == 7) continue;
                // The piece standing on to is taken by the move and cannot attack afterwards; this
                // is what lets a capture of the checker through.
                if (index == to) continue;

                // When a pawn lands on the en passant square every opponent pawn is ignored,
                // which covers the pawn removed by the en passant capture.
                if (face >= 5)
                    if (to == myPassants[myMemoryIndex] && myBoard[myPlayer, from] >= 5)
                        continue;

                // The occupancy used is the current one with from cleared and to set. Example:
                // rook on a1 checking king e1 and the king stepping to f1 (5): the span b1 to e1
                // would hold the king, but clearing e1 leaves it empty, so f1 is reported attacked
                // instead of looking shielded by the king itself.
                ulong AttackMask = BoardC.BitFaceAttack[face, index];
                if ((AttackMask & BoardC.Bit[square]) != 0)
                    if ((BoardC.CollisionMask[index, square] & ((~myEmpty & ~BoardC.Bit[from]) | BoardC.Bit[to])) == 0)
                        return true;
            }

            return false;
        }

        /* After move check when user has already move the piece, internal calls are faster */
        private bool CheckingAfterMove(byte square, byte from, byte to)
        {
            if (BoardC.BitFaceAttack[myBoard[myPlayer, from], square] != 0)
                return true;

            if ((BoardC.Bit[from] & BoardC.BitFaceAttack[1, square]) == 0) // Bounding quick sieve for the queen lines
                return false;

            // Swaps the two side fields without SwitchPlayer, so material and the mover bitboard
            // are left as they are, and swaps them back before returning; the call between them
            // reads the position from the other side's view.
            myPlayer = myOpponent;
            myOpponent = (byte)(1 - myPlayer);
            bool check = InCheckAfterMoveFromSafe(square, from, to);
            myPlayer = myOpponent;
            myOpponent = (byte)(1 - myPlayer);

            return check;
        }

        /* Check how the position would look if... */
        private bool InCheckAfterMoveFromSafe(byte square, byte from, byte to)
        {
            // If from is not on a rank, file or diagonal of square, lifting the piece cannot open
            // a line to square, so no walk is needed. Example: with the king on e1 (4) a piece on
            // b1 (1) shares the first rank and goes on, while a piece on f3 (21) lies on no line
            // of e1 and returns false at once.
            if ((BoardC.Bit[from] & BoardC.BitFaceAttack[1, square]) == 0) return false;

            // Each walk starts next to square and moves outward, returning true when the first
            // piece met, with from lifted and the moved piece placed on to, is an opponent slider
            // of the right kind: bishops and queens on diagonals, rooks and queens on ranks and
            // files.
            int x;
            int y;
            byte index;
            // A larger index lies on a higher rank or further east on the same rank, so this
            // splits the northern and eastern rays from the southern and western ones.
            if (square < from)
            {
                // The modulo tests pick the rays that may hold from. More than one can pass, as a
                // difference of 56 fits both 8 and 7, and then more than one ray is walked; the
                // bounds on x and y keep every walk on the board.
                if ((from - square) % 9 == 0) //from is northeast from square
                {
                    x = (square % 8) + 1;
                    y = (square / 8) + 1;
                    index = square;
                    for (; (x <= 7) && (y <= 7); x++, y++)
                    {
                        index += 9;
                        // Precedence groups this as (index != from && own piece) || index == to:
                        // an own piece other than the lifted one blocks, the vacated from square
                        // is walked through, and the destination blocks because the moved piece
                        // now stands there, even when it held an opponent piece being captured.
                        if (index != from && myBoard[myPlayer, index] != 7 || index == to) break;
                        if (myBoard[myOpponent, index] != 7)
                        {
                            // Diagonal rays accept a bishop (3) or a queen (1); any other opponent
                            // piece ends the ray without an attack.
                            if (myBoard[myOpponent, index] == 3 || myBoard[myOpponent, index] == 1) return true;
                            break;
                        }
                    }
                }

                if ((from - square) % 8 == 0) //from is is north from square
                {
                    y = (square / 8) + 1;
                    index = square;
                    for (; y <= 7; y++)
                    {
                        index += 8;
                        if (index != from && myBoard[myPlayer, index] != 7 || index == to) break;
                        if (myBoard[myOpponent, index] != 7)
                        {
                            // Straight rays accept a rook (2) or a queen (1).
                            if (myBoard[myOpponent, index] == 2 || myBoard[myOpponent, index] == 1) return true;
                            break;
                        }
                    }
                }

                if ((from - square) % 7 == 0) //from is northwest from square
                {
                    x = (square % 8) - 1;
                    y = (square / 8) + 1;
                    index = square;
                    for (; (x >= 0) && (y <= 7); x--, y++)
                    {
                        index += 7;
                        if (index != from && myBoard[myPlayer, index] != 7 || index == to) break;
                        if (myBoard[myOpponent, index] != 7)
                        {
                            if (myBoard[myOpponent, index] == 3 || myBoard[myOpponent, index] == 1) return true;
                            break;
                        }
                    }
                }

                // Horizontals go separately
                x = (square % 8) + 1;
                // Same-rank rays get no modulo test; the east walk runs whenever from lies north
                // or east, and x stops it at the board edge.
                index = square;
                for (; x <= 7; x++)
                {
                    index++;
                    if (index != from && myBoard[myPlayer, index] != 7 || index == to) break;
                    if (myBoard[myOpponent, index] != 7)
                    {
                        if (myBoard[myOpponent, index] == 2 || myBoard[myOpponent, index] == 1) return true;
                        break;
                    }
                }
            }
            else // from is greater than square, or south from it
            {
                // Mirror of the branch above: the walks go south-west, south, south-east and then
                // west, stepping the index down by 9, 8, 7 and 1.
                if ((square - from) % 9 == 0) //from is southwest from square
                {
                    x = (square % 8) - 1;
                    y = (square / 8) - 1;
                    index = square;
                    for (; (x >= 0) && (y >= 0); x--, y--)
                    {
                        index -= 9;
                        if (index != from && myBoard[myPlayer, index] != 7 || index == to) break;
                        if (myBoard[myOpponent, index] != 7)
                        {
                            if (myBoard[myOpponent, index] == 3 || myBoard[myOpponent, index] == 1) return true;
                            break;
                        }
                    }
                }

                if ((square - from) % 8 == 0) //from is is south from square
                {
                    y = (square / 8) - 1;
                    index = square;
                    for (; y >= 0; y--)
                    {
                        index -= 8;
                        if (index != from && myBoard[myPlayer, index] != 7 || index == to) break;
                        if (myBoard[myOpponent, index] != 7)
                        {
                            if (myBoard[myOpponent, index] == 2 || myBoard[myOpponent, index] == 1) return true;
                            break;
                        }
                    }
                }

                if ((square - from) % 7 == 0) //from is southeast from square
                {
                    x = (square % 8) + 1;
                    y = (square / 8) - 1;
                    index = square;
                    for (; (x <= 7) && (y >= 0); x++, y--)
                    {
                        index -= 7;
                        if (index != from && myBoard[myPlayer, index] != 7 || index == to) break;
                        if (myBoard[myOpponent, index] != 7)
                        {
                            if (myBoard[myOpponent, index] == 3 || myBoard[myOpponent, index] == 1) return true;
                            break;
                        }
                    }
                }

                x = (square % 8) - 1;
                index = square;
                for (; x >= 0; x--)
                {
                    index--;
                    if (index != from && myBoard[myPlayer, index] != 7 || index == to) break;
                    if (myBoard[myOpponent, index] != 7)
                    {
                        if (myBoard[myOpponent, index] == 2 || myBoard[myOpponent, index] == 1) return true;
                        break;
                    }
                }
            }

            // No ray met an attacking slider. Knights, pawns and kings are not looked for, since
            // lifting a piece cannot open their attacks.
            return false;
        }

        /* Check now, nothing to it... */
        public bool InCheck()
        {
            // Uses the current occupancy; the king square comes from myKingPos, which DoMove,
            // UndoMove and SetBoardFEN keep up to date.
            return ThreatOnSquare(myKingPos[myPlayer]);
        }

        /* Check if opponent attacks the square */
        private bool ThreatOnSquare(byte square)
        {
            // Same scan as ThreatOnSquareAfterMove but on the board as it stands: a piece attacks
            // square when its empty-board attack mask reaches it and every square strictly between
            // is empty. Knights, pawns and kings have no in-between squares, so their mask alone
            // decides.
            for (byte index = 0; index < 64; index++)
            {
                byte face = myBoard[myOpponent, index];
                if (face == 7) continue;

                ulong AttackMask = BoardC.BitFaceAttack[face, index];
                if ((AttackMask & BoardC.Bit[square]) != 0)
                    if ((BoardC.CollisionMask[index, square] & ~myEmpty) == 0)
                        return true;
            }

            return false;
        }

        /* Get moves, all or avoid check */
        public int GetMoves(Move[] moves, int p)
        {
            // Moves are written into moves from index p and the count is returned; the caller's
            // array must have room past p for every move produced, four entries for each promoting
            // pawn move.
            if (InCheck())
                return GetAvoidCheckMoves(moves, p);

            return GetAllMoves(moves, p);
        }

        /* Get moves to escape from threat */
        public int GetAvoidCheckMoves(Move[] moves, int p)
        {
            // Write position in moves; the count returned is toplace - p.
            int toplace = p;             // Index of moves location, advanced by 1 on other uses
            byte threat = 0;             // Number of opponent pieces threatening the player's king
            byte kp = myKingPos[myPlayer];
            // Squares a non-king piece may move to in order to answer a single check: the
            // checker's square plus every square between it and the king.
            ulong BlockCheckMask = 0;

            /* This loop finds all opponent pieces that threat the king
             * They cannot be captured by king or by a piece that is not pinned
             * If the threat is a sliding piece, the space between the piece and the king can be occupied
             * No conceptual differences with GetAllMoves, since castling will not create any new moves here */
            for (byte index = 0; index < 64; index++)
            {
                byte face = myBoard[myOpponent, index];
                if (face == 7) continue;

                ulong AttackMask = BoardC.BitFaceAttack[face, index];
                if ((AttackMask & BoardC.Bit[kp]) != 0)
                    if ((BoardC.CollisionMask[index, kp] & ~myEmpty) == 0)
                    {
                        threat++;
                        // Example: a rook on e8 (60) checking a king on e1 (4) adds e2 to e7 and
                        // e8 itself; a knight or pawn checker adds only its own square, as its
                        // CollisionMask to the king is 0.
                        BlockCheckMask |= BoardC.CollisionMask[index, kp] | BoardC.Bit[index];
                    }
            }

            /* Double and more threat means no single piece move will escape so only the king can move */
            if (threat > 1)
            {
                // Eight (dx, dy) pairs, one per king step, read two values at a time.
                int[] move = new int[16] { 1, 1, 1, -1, 1, 0, -1, 1, -1, -1, -1, 0, 0, 1, 0, -1 };
                for (int index = 0; index < 16; index += 2)
                {
                    int x = (kp % 8) + move[index];
                    int y = (kp / 8) + move[index + 1];
                    if (x >= 0 && x <= 7 && y >= 0 && y <= 7)
                    {
                        byte dest = (byte)(x + (y * 8));
                        // Only the king can answer two checks. The destination must not hold an
                        // own piece, and the threat test treats the king as gone from kp, so a
                        // step away along a checking slider's line is still rejected.
                        if (myBoard[myPlayer, dest] == 7 && !ThreatOnSquareAfterMove(dest, kp, dest))
                        {
                            moves[toplace].from = kp;
                            moves[toplace].to = dest;
                            moves[toplace].promote = 10;
                            moves[toplace].SortScore = 0;

                            // A king capture scores the victim's value minus 90, a tenth of the
                            // king's 900, the same victim-minus-tenth-of-attacker rule the sliders
                            // use.
                            if (myBoard[myOpponent, dest] != 7)
                                moves[toplace].SortScore = BoardC.FaceValue[myBoard[myOpponent, dest]] - 90;

                            toplace++;
                        }
                    }
                }

                // Under a double check the result holds king steps only; no other piece is
                // examined.
                return toplace - p;
            }

            /* This loop checks all available moves
             * Only moves that land on the checking piece or in its path are taken, the king moves anywhere safe */
            for (byte from = 0; from < 64; from++)
            {
                /* QUICKLIFT SKIP */
                byte face = myBoard[myPlayer, from];
                if (face == 7) continue;
                // Quick sieve: a piece other than the king is skipped when neither its empty-board
                // attack mask nor its move mask touches BlockCheckMask, since it can neither
                // capture the checker nor block.
                if (face != 4)
                {
                    ulong attack = BoardC.BitFaceAttack[face, from];   // quick sieve #1
                    attack |= BoardC.BitFaceMove[face, from];          // quick sieve #2
                    // Only codes below 5 are skipped; pawns go on, so the en passant capture
                    // further down, which lands on a square outside BlockCheckMask, is still
                    // reached.
                    if ((attack & BlockCheckMask) == 0)
                        if (face < 5) continue;
                }

                int x, y;
                byte index;
                
                // Rook and queen walk the four straight rays; each ray stops at an own piece and
                // after the first opponent piece.
                if (face == 2 || face == 1)
                {
                    /* EAST */
                    x = (from % 8) + 1;
                    y = (from / 8);
                    index = from;
                    for (; x <= 7; x++)
                    {
                        index++;
                        if (myBoard[myPlayer, index] != 7) break;
                        // A square is kept only if it blocks or captures the checker and the king
                        // is not attacked afterwards; the second test also drops pinned pieces.
                        if ((BlockCheckMask & BoardC.Bit[index]) != 0)
                            if (!ThreatOnSquareAfterMove(myKingPos[myPlayer], from, index))
                            {
                                moves[toplace].from = from;
                                moves[toplace].to = index;
                                moves[toplace].promote = 10;
                                moves[toplace].SortScore = 0;

                                // Captures score the victim's value minus a tenth of the
                                // attacker's: a rook (500) taking a queen (900) scores 900 - 50 =
                                // 850.
                                if (myBoard[myOpponent, index] != 7)
                                    moves[toplace].SortScore = BoardC.FaceValue[myBoard[myOpponent, index]] - BoardC.FaceValue[face] / 10;

                                toplace++;
                            }
                        // The ray ends after an opponent square, so nothing behind a capture is
                        // generated.
                        if (myBoard[myOpponent, index] != 7) break;
                    }

                    /* WEST */
                    x = (from % 8) - 1;
                    y = (from / 8);
                    index = from;
                    for (; x >= 0; x--)
                    {
                        index--;
                        if (myBoard[myPlayer, index] != 7) break;
                        if ((BlockCheckMask & BoardC.Bit[index]) != 0)
                            if (!ThreatOnSquareAfterMove(myKingPos[myPlayer], from, index))
                            {
                                moves[toplace].from = from;
                                moves[toplace].to = index;
                                moves[toplace].promote = 10;
                                moves[toplace].SortScore = 0;

                                if (myBoard[myOpponent, index] != 7)
                                    moves[toplace].SortScore = BoardC.FaceValue[myBoard[myOpponent, index]] - BoardC.FaceValue[face] / 10;

                                toplace++;
                            }
                        if (myBoard[myOpponent, index] != 7) break;
                    }

                    /* NORTH */
                    x = (from % 8);
                    y = (from / 8) + 1;
                    index = from;
                    for (; y <= 7; y++)
                    {
                        index += 8;
                        if (myBoard[myPlayer, index] != 7) break;
                        if ((BlockCheckMask & BoardC.Bit[index]) != 0)
                            if (!ThreatOnSquareAfterMove(myKingPos[myPlayer], from, index))
                            {
                                moves[toplace].from = from;
                                moves[toplace].to = index;
                                moves[toplace].promote = 10;
                                moves[toplace].SortScore = 0;

                                if (myBoard[myOpponent, index] != 7)
                                    moves[toplace].SortScore = BoardC.FaceValue[myBoard[myOpponent, index]] - BoardC.FaceValue[face] / 10;

                                toplace++;
                            }
                        if (myBoard[myOpponent, index] != 7) break;
                    }

                    /* SOUTH */
                    x = (from % 8);
                    y = (from / 8) - 1;
                    index = from;
                    for (; y >= 0; y--)
                    {
                        index -= 8;
                        if (myBoard[myPlayer, index] != 7) break;
                        if ((BlockCheckMask & BoardC.Bit[index]) != 0)
                            if (!ThreatOnSquareAfterMove(myKingPos[myPlayer], from, index))
                            {
                                moves[toplace].from = from;
                                moves[toplace].to = index;
                                moves[toplace].promote = 10;
                                moves[toplace].SortScore = 0;

                                if (myBoard[myOpponent, index] != 7)
                                    moves[toplace].SortScore = BoardC.FaceValue[myBoard[myOpponent, index]] - BoardC.FaceValue[face] / 10;

                                toplace++;
                            }
                        if (myBoard[myOpponent, index] != 7) break;
                    }

                    // A rook has no diagonal rays; a queen falls through to the diagonal block
                    // below.
                    if (face == 2) continue;
                }

                // Bishop and queen walk the four diagonals with the same stop and keep rules as
                // the straight rays.
                if (face == 3 || face == 1)
                {
                    /* NORTHEAST */
                    x = (from % 8) + 1;
                    y = (from / 8) + 1;
                    index = from;
                    // The x and y bounds, not the index, end each diagonal at the edge: from h4
                    // (31) the index step of +9 would wrap to a6 (40), but x starts at 8 and the
                    // loop never runs.
                    for (; (x <= 7) && (y <= 7); x++, y++)
                    {
                        index += 9;
                        if (myBoard[myPlayer, index] != 7) break;
                        if ((BlockCheckMask & BoardC.Bit[index]) != 0)
                            if (!ThreatOnSquareAfterMove(myKingPos[myPlayer], from, index))
                            {
                                moves[toplace].from = from;
                                moves[toplace].to = index;
                                moves[toplace].promote = 10;
                                moves[toplace].SortScore = 0;

                                if (myBoard[myOpponent, index] != 7)
                                    moves[toplace].SortScore = BoardC.FaceValue[myBoard[myOpponent, index]] - BoardC.FaceValue[face] / 10;

                                toplace++;
                            }
                        if (myBoard[myOpponent, index] != 7) break;
                    }

                    /* NORTHWEST */
                    x = (from % 8) - 1;
                    y = (from / 8) + 1;
                    index = from;
                    for (; (x >= 0) && (y <= 7); x--, y++)
                    {
                        index += 7;
                        if (myBoard[myPlayer, index] != 7) break;
                        if ((BlockCheckMask & BoardC.Bit[index]) != 0)
                            if (!ThreatOnSquareAfterMove(myKingPos[myPlayer], from, index))
                            {
                                moves[toplace].from = from;
                                moves[toplace].to = index;
                                moves[toplace].promote = 10;
                                moves[toplace].SortScore = 0;

                                if (myBoard[myOpponent, index] != 7)
                                    moves[toplace].SortScore = BoardC.FaceValue[myBoard[myOpponent, index]] - BoardC.FaceValue[face] / 10;

                                toplace++;
                            }
                        if (myBoard[myOpponent, index] != 7) break;
                    }

                    /* SOUTHEAST */
                    x = (from % 8) + 1;
                    y = (from / 8) - 1;
                    index = from;
                    for (; (y >= 0) && (x <= 7); y--, x++)
                    {
                        index -= 7;
                        if (myBoard[myPlayer, index] != 7) break;
                        if ((BlockCheckMask & BoardC.Bit[index]) != 0)
                            if (!ThreatOnSquareAfterMove(myKingPos[myPlayer], from, index))
                            {
                                moves[toplace].from = from;
                                moves[toplace].to = index;
                                moves[toplace].promote = 10;
                                moves[toplace].SortScore = 0;

                                if (myBoard[myOpponent, index] != 7)
                                    moves[toplace].SortScore = BoardC.FaceValue[myBoard[myOpponent, index]] - BoardC.FaceValue[face] / 10;

                                toplace++;
                            }
                        if (myBoard[myOpponent, index] != 7) break;
                    }

                    /* SOUTHWEST */
                    x = (from % 8) - 1;
                    y = (from / 8) - 1;
                    index = from;
                    for (; (x >= 0) && (y >= 0); y--, x--)
                    {
                        index -= 9;
                        if (myBoard[myPlayer, index] != 7) break;
                        if ((BlockCheckMask & BoardC.Bit[index]) != 0)
                            if (!ThreatOnSquareAfterMove(myKingPos[myPlayer], from, index))
                            {
                                moves[toplace].from = from;
                                moves[toplace].to = index;
                                moves[toplace].promote = 10;
                                moves[toplace].SortScore = 0;

                                if (myBoard[myOpponent, index] != 7)
                                    moves[toplace].SortScore = BoardC.FaceValue[myBoard[myOpponent, index]] - BoardC.FaceValue[face] / 10;

                                toplace++;
                            }
                        if (myBoard[myOpponent, index] != 7) break;
                    }
                }
                else if (face == 6)
                {
                    // Black pawn, code 6, moves toward lower indices: one step is from - 8,
                    // captures are from - 9 and from - 7.
                    x = (from % 8);
                    y = (from / 8);
                    index = (byte)(from - 8);

                    /* CLEAR */
                    if ((BoardC.Bit[index] & myEmpty) != 0)
                    {
                        // A push must also block the check; the double push below is tried only
                        // when this single-step square is empty.
                        if ((BlockCheckMask & BoardC.Bit[index]) != 0)
                            if (!ThreatOnSquareAfterMove(myKingPos[myPlayer], from, index))
                            {
                                moves[toplace].from = from;
                                moves[toplace].to = index;
                                moves[toplace].promote = 10;
                                moves[toplace].SortScore = 0;
                                toplace++;

                                // Reaching rank 1 (index up to 7) turns the move just written into
                                // a queen promotion and appends knight, rook and bishop copies,
                                // four entries in all. Scores are the promoted value minus the
                                // pawn's: 800 queen, 200 knight, 400 rook, 200 bishop.
                                if (index <= 7)
                                {
                                    moves[toplace - 1].promote = 1;
                                    moves[toplace - 1].SortScore = BoardC.FaceValue[1] - BoardC.FaceValue[6];
                                    moves[toplace] = moves[toplace - 1];
                                    moves[toplace].promote = 0;
                                    moves[toplace].SortScore = BoardC.FaceValue[0] - BoardC.FaceValue[6];
                                    toplace++;
                                    moves[toplace] = moves[toplace - 1];
                                    moves[toplace].promote = 2;
                                    moves[toplace].SortScore = BoardC.FaceValue[2] - BoardC.FaceValue[6];
                                    toplace++;
                                    moves[toplace] = moves[toplace - 1];
                                    moves[toplace].promote = 3;
                                    moves[toplace].SortScore = BoardC.FaceValue[3] - BoardC.FaceValue[6];
                                    toplace++;
                                }
                            }
                        // Black pawns start on rank 7 (y 6), so the two-square push to from - 16
                        // is tried only from there, with the square between already known empty.
                        if (y == 6)
                        {
                            index = (byte)(from - 16);
                            if ((BoardC.Bit[index] & myEmpty) != 0)
                                if ((BlockCheckMask & BoardC.Bit[index]) != 0)
                                    if (!ThreatOnSquareAfterMove(myKingPos[myPlayer], from, index))
                                    {
                                        moves[toplace].from = from;
                                        moves[toplace].to = index;
                                        moves[toplace].promote = 10;
                                        moves[toplace].SortScore = 0;
                                        toplace++;
                                    }
                        }
                    }

                    /* CAPTURE WEST */
                    if (x >= 1)
                    {
                        index = (byte)(from - 9);
                        // A capture needs an opponent piece on the target or the target being the
                        // en passant square. The en passant square is let past the BlockCheckMask
                        // test, because the pawn it removes may be the checker while the landing
                        // square is not in the mask; the threat scan then decides.
                        if (myBoard[myOpponent, index] != 7 || index == myPassants[myMemoryIndex])
                            if ((BlockCheckMask & BoardC.Bit[index]) != 0 || index == myPassants[myMemoryIndex])
                                if (!ThreatOnSquareAfterMove(myKingPos[myPlayer], from, index))
                                {
                                    moves[toplace].from = from;
                                    moves[toplace].to = index;
                                    moves[toplace].promote = 10;
                                    // An en passant target is empty, so FaceValue[7] = 0 gives a
                                    // score of -10.
                                    moves[toplace].SortScore = BoardC.FaceValue[myBoard[myOpponent, index]] - 10;
                                    toplace++;

                                    if (index <= 7)
                                    {
                                        moves[toplace - 1].promote = 1;
                                        // A capture with promotion adds both parts: taking a rook
                                        // and promoting to a queen gives 500 - 10 + 900 - 100 =
                                        // 1290.
                                        moves[toplace - 1].SortScore = BoardC.FaceValue[myBoard[myOpponent, index]] - 10 + BoardC.FaceValue[1] - BoardC.FaceValue[6];
                                        moves[toplace] = moves[toplace - 1];
                                        moves[toplace].promote = 0;
                                        moves[toplace].SortScore = BoardC.FaceValue[myBoard[myOpponent, index]] - 10 + BoardC.FaceValue[0] - BoardC.FaceValue[6];
                                        toplace++;
                                        moves[toplace] = moves[toplace - 1];
                                        moves[toplace].promote = 2;
                                        moves[toplace].SortScore = BoardC.FaceValue[myBoard[myOpponent, index]] - 10 + BoardC.FaceValue[2] - BoardC.FaceValue[6];
                                        toplace++;
                                        moves[toplace] = moves[toplace - 1];
                                        moves[toplace].promote = 3;
                                        moves[toplace].SortScore = BoardC.FaceValue[myBoard[myOpponent, index]] - 10 + BoardC.FaceValue[3] - BoardC.FaceValue[6];
                                        toplace++;
                                    }
                                }
                    }

                    /* CAPTURE EAST */
                    if (x <= 6)
                    {
                        index = (byte)(from - 7);
                        if (((myBoard[myOpponent, index] != 7 || index == myPassants[myMemoryIndex])) &&
                            (((BlockCheckMask & BoardC.Bit[index]) != 0 || index == myPassants[myMemoryIndex])))
                            if (!ThreatOnSquareAfterMove(myKingPos[myPlayer], from, index))
                            {
                                moves[toplace].from = from;
                                moves[toplace].to = index;
                                moves[toplace].promote = 10;
                                moves[toplace].SortScore = BoardC.FaceValue[myBoard[myOpponent, index]] - 10;
                                toplace++;

                                if (index <= 7)
                                {
                                    moves[toplace - 1].promote = 1;
                                    moves[toplace - 1].SortScore = BoardC.FaceValue[myBoard[myOpponent, index]] - 10 + BoardC.FaceValue[1] - BoardC.FaceValue[6];
                                    moves[toplace] = moves[toplace - 1];
                                    moves[toplace].promote = 0;
                                    moves[toplace].SortScore = BoardC.FaceValue[myBoard[myOpponent, index]] - 10 + BoardC.FaceValue[0] - BoardC.FaceValue[6];
                                    toplace++;
                                    moves[toplace] = moves[toplace - 1];
                                    moves[toplace].promote = 2;
                                    moves[toplace].SortScore = BoardC.FaceValue[myBoard[myOpponent, index]] - 10 + BoardC.FaceValue[2] - BoardC.FaceValue[6];
                                    toplace++;
                                    moves[toplace] = moves[toplace - 1];
                                    moves[toplace].promote = 3;
                                    moves[toplace].SortScore = BoardC.FaceValue[myBoard[myOpponent, index]] - 10 + BoardC.FaceValue[3] - BoardC.FaceValue[6];
                                    toplace++;
                                }
                            }
                    }
                }
                else if (face == 5)
                {
                    // White pawn, code 5, moves toward higher indices: step from + 8, double push
                    // from rank 2 (y 1), captures from + 9 and from + 7.
                    x = (from % 8);
                    y = (from / 8);
                    index = (byte)(from + 8);

                    /* CLEAR */
                    if ((BoardC.Bit[index] & myEmpty) != 0)
                    {
                        if ((BlockCheckMask & BoardC.Bit[index]) != 0)
                            if (!ThreatOnSquareAfterMove(myKingPos[myPlayer], from, index))
                            {
                                moves[toplace].from = from;
                                moves[toplace].to = index;
                                moves[toplace].promote = 10;
                                // The target is empty here, so this evaluates to FaceValue[7] -
                                // FaceValue[5] = 0 - 100 = -100.
                                moves[toplace].SortScore = BoardC.FaceValue[myBoard[myOpponent, index]] - BoardC.FaceValue[5];
                                toplace++;

                                // White promotes on squares 56 and above, with the same four-entry
                                // expansion as black.
                                if (index >= 56)
                                {
                                    moves[toplace - 1].promote = 1;
                                    moves[toplace - 1].SortScore = BoardC.FaceValue[1] - BoardC.FaceValue[5];
                                    moves[toplace] = moves[toplace - 1];
                                    moves[toplace].promote = 0;
                                    moves[toplace].SortScore = BoardC.FaceValue[0] - BoardC.FaceValue[5];
                                    toplace++;
                                    moves[toplace] = moves[toplace - 1];
                                    moves[toplace].promote = 2;
                                    moves[toplace].SortScore = BoardC.FaceValue[2] - BoardC.FaceValue[5];
                                    toplace++;
                                    moves[toplace] = moves[toplace - 1];
                                    moves[toplace].promote = 3;
                                    moves[toplace].SortScore = BoardC.FaceValue[3] - BoardC.FaceValue[5];
                                    toplace++;
                                }
                            }
                        if (y == 1)
                        {
                            index = (byte)(from + 16);
                            if ((BoardC.Bit[index] & myEmpty) != 0)
                                if ((BlockCheckMask & BoardC.Bit[index]) != 0)
                                    if (!ThreatOnSquareAfterMove(myKingPos[myPlayer], from, index))
                                    {
                                        moves[toplace].from = from;
                                        moves[toplace].to = index;
                                        moves[toplace].promote = 10;
                                        moves[toplace].SortScore = 0;
                                        toplace++;
                                    }
                        }
                    }

                    /* CAPTURE EAST */
                    if (x <= 6)
                    {
                        index = (byte)(from + 9);
                        if (myBoard[myOpponent, index] != 7 || index == myPassants[myMemoryIndex])
                            if ((BlockCheckMask & BoardC.Bit[index]) != 0 || index == myPassants[myMemoryIndex])
                                if (!ThreatOnSquareAfterMove(myKingPos[myPlayer], from, index))
                                {
                                    moves[toplace].from = from;
                                    moves[toplace].to = index;
                                    moves[toplace].promote = 10;
                                    moves[toplace].SortScore = BoardC.FaceValue[myBoard[myOpponent, index]] - 10;
                                    toplace++;

                                    if (index >= 56)
                                    {
                                        moves[toplace - 1].promote = 1;
                                        moves[toplace - 1].SortScore = BoardC.FaceValue[myBoard[myOpponent, index]] - 10 + BoardC.FaceValue[1] - BoardC.FaceValue[5];
                                        moves[toplace] = moves[toplace - 1];
                                        moves[toplace].promote = 0;
                                        moves[toplace].SortScore = BoardC.FaceValue[myBoard[myOpponent, index]] - 10 + BoardC.FaceValue[0] - BoardC.FaceValue[5];
                                        toplace++;
                                        moves[toplace] = moves[toplace - 1];
                                        moves[toplace].promote = 2;
                                        moves[toplace].SortScore = BoardC.FaceValue[myBoard[myOpponent, index]] - 10 + BoardC.FaceValue[2] - BoardC.FaceValue[5];
                                        toplace++;
                                        moves[toplace] = moves[toplace - 1];
                                        moves[toplace].promote = 3;
                                        moves[toplace].SortScore = BoardC.FaceValue[myBoard[myOpponent, index]] - 10 + BoardC.FaceValue[3] - BoardC.FaceValue[5];
                                        toplace++;
                                    }
                                }
                    }

                    /* CAPTURE WEST */
                    if (x >= 1)
                    {
                        index = (byte)(from + 7);
                        if ((myBoard[myOpponent, index] != 7 || index == myPassants[myMemoryIndex]) &&
                            ((BlockCheckMask & BoardC.Bit[index]) != 0 || index == myPassants[myMemoryIndex]))
                            if (!ThreatOnSquareAfterMove(myKingPos[myPlayer], from, index))
                            {
                                moves[toplace].from = from;
                                moves[toplace].to = index;
                                moves[toplace].promote = 10;
                                moves[toplace].SortScore = BoardC.FaceValue[myBoard[myOpponent, index]] - 10;
                                toplace++;

                                if (index >= 56)
                                {
                                    moves[toplace - 1].promote = 1;
                                    moves[toplace - 1].SortScore = BoardC.FaceValue[myBoard[myOpponent, index]] - 10 + BoardC.FaceValue[1] - BoardC.FaceValue[5];
                                    moves[toplace] = moves[toplace - 1];
                                    moves[toplace].promote = 0;
                                    moves[toplace].SortScore = BoardC.FaceValue[myBoard[myOpponent, index]] - 10 + BoardC.FaceValue[0] - BoardC.FaceValue[5];
                                    toplace++;
                                    moves[toplace] = moves[toplace - 1];
                                    moves[toplace].promote = 2;
                                    moves[toplace].SortScore = BoardC.FaceValue[myBoard[myOpponent, index]] - 10 + BoardC.FaceValue[2] - BoardC.FaceValue[5];
                                    toplace++;
                                    moves[toplace] = moves[toplace - 1];
                                    moves[toplace].promote = 3;
                                    moves[toplace].SortScore = BoardC.FaceValue[myBoard[myOpponent, index]] - 10 + BoardC.FaceValue[3] - BoardC.FaceValue[5];
                                    toplace++;
                                }
                            }
                    }
                }
                else if (face == 4)
                {
                    /* CASTLING IS NOT AN ISSUE, AVOIDING CHECK */

                    int[] move = new int[16] { 1, 1, 1, -1, 1, 0, -1, 1, -1, -1, -1, 0, 0, 1, 0, -1 };

                    /* ANYSQUARE */
                    for (int step = 0; step < 16; step += 2)
                    {
                        // Castling is not generated while in check. The king may step to any
                        // adjacent square without an own piece that the threat scan finds safe, a
                        // checker's square included, and BlockCheckMask plays no part.
                        x = (from % 8) + move[step];
                        y = (from / 8) + move[step + 1];
                        if (x >= 0 && x <= 7 && y >= 0 && y <= 7)
                        {
                            index = (byte)(x + (y * 8));
                            if (myBoard[myPlayer, index] != 7) continue;

                            if (!ThreatOnSquareAfterMove(index, from, index))
                            {
                                moves[toplace].from = from;
                                moves[toplace].to = index;
                                moves[toplace].promote = 10;
                                moves[toplace].SortScore = 0;

                                if (myBoard[myOpponent, index] != 7)
                                    moves[toplace].SortScore = BoardC.FaceValue[myBoard[myOpponent, index]] - 90;

                                toplace++;

                            }
                        }
                    }

                }
                else if (face == 0)
                {
                    // Eight knight jumps as (dx, dy) pairs; targets off the board are dropped by
                    // the x and y bounds, not by index arithmetic.
                    int[] move = new int[16] { 2, 1, 2, -1, 1, 2, 1, -2, -2, 1, -2, -1, -1, 2, -1, -2 };

                    /* ANYSQUARE */
                    for (int step = 0; step < 16; step += 2)
                    {
                        x = (from % 8) + move[step];
                        y = (from / 8) + move[step + 1];

                        if (x >= 0 && x <= 7 && y >= 0 && y <= 7)
                        {
                            index = (byte)(x + (y * 8));
                            if (myBoard[myPlayer, index] != 7)
                                continue;
                            // The jump must land on the checker or on a blocking square, and must
                            // not leave the king attacked, which rejects pinned knights.
                            if ((BlockCheckMask & BoardC.Bit[index]) != 0)
                                if (!ThreatOnSquareAfterMove(myKingPos[myPlayer], from, index))
                                {
                                    moves[toplace].from = from;
                                    moves[toplace].to = index;
                                    moves[toplace].promote = 10;
                                    moves[toplace].SortScore = 0;

                                    if (myBoard[myOpponent, index] != 7)
                                        moves[toplace].SortScore = BoardC.FaceValue[myBoard[myOpponent, index]] - 30;

                                    toplace++;

                                }
                        }
                    }
                }
            }

            /* Return number of moves made, adjusted to start */
            return toplace - p;
        }

        /* Get all possible moves */
        public int GetAllMoves(Move[] moves, int p)
        {
            // Reached from GetMoves when the side to move is not in check. Pins are tested with
            // InCheckAfterMoveFromSafe, which looks only for sliders on lines through the lifted
            // piece, while king steps use the full threat scan.
            int toplace = p;
            for (byte from = 0; from < 64; from++)
            {
                byte face = myBoard[myPlayer, from];

                if (face == 7) continue;

                int x, y;
                byte index;

                if (face == 2 || face == 1)
                {
                    x = (from % 8) + 1;
                    y = (from / 8);
                    index = from;
                    for (; x <= 7; x++)
                    {
                        index++;
                        // The ray ends on an own piece or on a square that exposes the king. If
                        // the piece is pinned along another line, every farther square of this ray
                        // is off the pin line too, so breaking drops no legal move; moves along
                        // the pin line pass, because the walk from the king stops at to.
                        if (myBoard[myPlayer, index] != 7 || InCheckAfterMoveFromSafe(myKingPos[myPlayer], from, index))
                            break;
                        moves[toplace].from = from;
                        moves[toplace].to = index;
                        moves[toplace].promote = 10;
                        moves[toplace].SortScore = 0;

                        if (myBoard[myOpponent, index] != 7)
                            moves[toplace].SortScore = BoardC.FaceValue[myBoard[myOpponent, index]] - BoardC.FaceValue[face] / 10;

                        toplace++;

                        if (myBoard[myOpponent, index] != 7) break;

                    }

                    x = (from % 8) - 1;
                    y = (from / 8);
                    index = from;
                    for (; x >= 0; x--)
                    {
                        index--;
                        if (myBoard[myPlayer, index] != 7 || InCheckAfterMoveFromSafe(myKingPos[myPlayer], from, index))
                            break;
                        moves[toplace].from = from;
                        moves[toplace].to = index;
                        moves[toplace].promote = 10;
                        moves[toplace].SortScore = 0;

                        if (myBoard[myOpponent, index] != 7)
                            moves[toplace].SortScore = BoardC.FaceValue[myBoard[myOpponent, index]] - BoardC.FaceValue[face] / 10;

                        toplace++;

                        if (myBoard[myOpponent, index] != 7) break;
                    }

                    x = (from % 8);
                    y = (from / 8) + 1;
                    index = from;
                    for (; y <= 7; y++)
                    {
                        index += 8;
                        if (myBoard[myPlayer, index] != 7 || InCheckAfterMoveFromSafe(myKingPos[myPlayer], from, index))
                            break;
                        moves[toplace].from = from;
                        moves[toplace].to = index;
                        moves[toplace].promote = 10;
                        moves[toplace].SortScore = 0;

                        if (myBoard[myOpponent, index] != 7)
                            moves[toplace].SortScore = BoardC.FaceValue[myBoard[myOpponent, index]] - BoardC.FaceValue[face] / 10;

                        toplace++;

                        if (myBoard[myOpponent, index] != 7) break;
                    }

                    x = (from % 8);
                    y = (from / 8) - 1;
                    index = from;
                    for (; y >= 0; y--)
                    {
                        index -= 8;
                        if (myBoard[myPlayer, index] != 7 || InCheckAfterMoveFromSafe(myKingPos[myPlayer], from, index))
                            break;
                        moves[toplace].from = from;
                        moves[toplace].to = index;
                        moves[toplace].promote = 10;
                        moves[toplace].SortScore = 0;

                        if (myBoard[myOpponent, index] != 7)
                            moves[toplace].SortScore = BoardC.FaceValue[myBoard[myOpponent, index]] - BoardC.FaceValue[face] / 10;

                        toplace++;
                        if (myBoard[myOpponent, index] != 7) break;
                    }

                    // Rooks end here; queens go on to the diagonal rays.
                    if (face == 2) continue;
                }

                if (face == 3 || face == 1)
                {
                    x = (from % 8) + 1;
                    y = (from / 8) + 1;
                    index = from;
                    for (; (x <= 7) && (y <= 7); x++, y++)
                    {
                        index += 9;
                        if (myBoard[myPlayer, index] != 7 || InCheckAfterMoveFromSafe(myKingPos[myPlayer], from, index))
                            break;
                        moves[toplace].from = from;
                        moves[toplace].to = index;
                        moves[toplace].promote = 10;
                        moves[toplace].SortScore = 0;

                        if (myBoard[myOpponent, index] != 7)
                            moves[toplace].SortScore = BoardC.FaceValue[myBoard[myOpponent, index]] - BoardC.FaceValue[face] / 10;

                        toplace++;

                        if (myBoard[myOpponent, index] != 7) break;
                    }

                    x = (from % 8) - 1;
                    y = (from / 8) + 1;
                    index = from;
                    for (; (x >= 0) && (y <= 7); x--, y++)
                    {
                        index += 7;
                        if (myBoard[myPlayer, index] != 7 || InCheckAfterMoveFromSafe(myKingPos[myPlayer], from, index))
                            break;
                        moves[toplace].from = from;
                        moves[toplace].to = index;
                        moves[toplace].promote = 10;
                        moves[toplace].SortScore = 0;

                        if (myBoard[myOpponent, index] != 7)
                            moves[toplace].SortScore = BoardC.FaceValue[myBoard[myOpponent, index]] - BoardC.FaceValue[face] / 10;

                        toplace++;

                        if (myBoard[myOpponent, index] != 7) break;
                    }

                    x = (from % 8) + 1;
                    y = (from / 8) - 1;
                    index = from;

                    for (; (y >= 0) && (x <= 7); y--, x++)
                    {
                        index -= 7;
                        if (myBoard[myPlayer, index] != 7 || InCheckAfterMoveFromSafe(myKingPos[myPlayer], from, index))
                            break;
                        moves[toplace].from = from;
                        moves[toplace].to = index;
                        moves[toplace].promote = 10;
                        moves[toplace].SortScore = 0;

                        if (myBoard[myOpponent, index] != 7)
                            moves[toplace].SortScore = BoardC.FaceValue[myBoard[myOpponent, index]] - BoardC.FaceValue[face] / 10;

                        toplace++;

                        if (myBoard[myOpponent, index] != 7) break;
                    }

                    x = (from % 8) - 1;
                    y = (from / 8) - 1;
                    index = from;

                    for (; (x >= 0) && (y >= 0); y--, x--)
                    {
                        index -= 9;
                        if (myBoard[myPlayer, index] != 7 || InCheckAfterMoveFromSafe(myKingPos[myPlayer], from, index))
                            break;
                        moves[toplace].from = from;
                        moves[toplace].to = index;
                        moves[toplace].promote = 10;
                        moves[toplace].SortScore = 0;

                        if (myBoard[myOpponent, index] != 7)
                            moves[toplace].SortScore = BoardC.FaceValue[myBoard[myOpponent, index]] - BoardC.FaceValue[face] / 10;

                        toplace++;
                        if (myBoard[myOpponent, index] != 7) break;
                    }
                }
                else if (face == 6)
                {
                    x = (from % 8);
                    y = (from / 8);
                    // x and y give the pawn's file and rank; index starts at the square directly
                    // ahead, toward rank 1.
                    index = (byte)(from - 8);

                    if ((BoardC.Bit[index] & myEmpty) != 0)
                    {
                        // Each pawn move is kept unless lifting the pawn opens a line to its own
                        // king.
                        if (!InCheckAfterMoveFromSafe(myKingPos[myPlayer], from, index))
                        {
                            moves[toplace].from = from;
                            moves[toplace].to = index;
                            moves[toplace].promote = 10;
                            moves[toplace].SortScore = 0;
                            toplace++;

                            if (index <= 7)
                            {
                                moves[toplace - 1].promote = 1;
                                moves[toplace - 1].SortScore = BoardC.FaceValue[1] - BoardC.FaceValue[6];
                                moves[toplace] = moves[toplace - 1];
                                moves[toplace].promote = 0;
                                moves[toplace].SortScore = BoardC.FaceValue[0] - BoardC.FaceValue[6];
                                toplace++;
                                moves[toplace] = moves[toplace - 1];
                                moves[toplace].promote = 2;
                                moves[toplace].SortScore = BoardC.FaceValue[2] - BoardC.FaceValue[6];
                                toplace++;
                                moves[toplace] = moves[toplace - 1];
                                moves[toplace].promote = 3;
                                moves[toplace].SortScore = BoardC.FaceValue[3] - BoardC.FaceValue[6];
                                toplace++;
                            }
                        }
                        if (y == 6)
                        {
                            index = (byte)(from - 16);
                            // Double push from the start rank, needing both squares empty; the
                            // outer test already covered the first one.
                            if ((BoardC.Bit[index] & myEmpty) != 0 && !InCheckAfterMoveFromSafe(myKingPos[myPlayer], from, index))
                            {
                                moves[toplace].from = from;
                                moves[toplace].to = index;
                                moves[toplace].promote = 10;
                                moves[toplace].SortScore = 0;
                                toplace++;
                            }
                        }
                    }

                    if (x >= 1)
                    {
                        index = (byte)(from - 9);
                        // Diagonal capture onto an opponent piece or the en passant square; the
                        // guard x >= 1 keeps from - 9 on the board.
                        if (myBoard[myOpponent, index] != 7 || index == myPassants[myMemoryIndex])
                            if (!InCheckAfterMoveFromSafe(myKingPos[myPlayer], from, index))
                            {
                                moves[toplace].from = from;
                                moves[toplace].to = index;
                                moves[toplace].promote = 10;
                                moves[toplace].SortScore = BoardC.FaceValue[myBoard[myOpponent, index]] - 10;
                                toplace++;

                                if (index <= 7)
                                {
                                    moves[toplace - 1].promote = 1;
                                    moves[toplace - 1].SortScore = BoardC.FaceValue[myBoard[myOpponent, index]] - 10 + BoardC.FaceValue[1] - BoardC.FaceValue[6];
                                    moves[toplace] = moves[toplace - 1];
                                    moves[toplace].promote = 0;
                                    moves[toplace].SortScore = BoardC.FaceValue[myBoard[myOpponent, index]] - 10 + BoardC.FaceValue[0] - BoardC.FaceValue[6];
                                    toplace++;
                                    moves[toplace] = moves[toplace - 1];
                                    moves[toplace].promote = 2;
                                    moves[toplace].SortScore = BoardC.FaceValue[myBoard[myOpponent, index]] - 10 + BoardC.FaceValue[2] - BoardC.FaceValue[6];
                                    toplace++;
                                    moves[toplace] = moves[toplace - 1];
                                    moves[toplace].promote = 3;
                                    moves[toplace].SortScore = BoardC.FaceValue[myBoard[myOpponent, index]] - 10 + BoardC.FaceValue[3] - BoardC.FaceValue[6];
                                    toplace++;
                                }
                            }
                    }

                    if (x <= 6)
                    {
                        index = (byte)(from - 7);
                        // Same rule toward the east file; the guard x <= 6 keeps from - 7 on the
                        // board.
                        if ((myBoard[myOpponent, index] != 7 || index == myPassants[myMemoryIndex]) && !InCheckAfterMoveFromSafe(myKingPos[myPlayer], from, index))
                        {
                            moves[toplace].from = from;
                            moves[toplace].to = index;
                            moves[toplace].promote = 10;
                            moves[toplace].SortScore = BoardC.FaceValue[myBoard[myOpponent, index]] - 10;
                            toplace++;

                            if (index <= 7)
                            {
                                moves[toplace - 1].promote = 1;
                                moves[toplace - 1].SortScore = BoardC.FaceValue[myBoard[myOpponent, index]] - 10 + BoardC.FaceValue[1] - BoardC.FaceValue[6];
                                moves[toplace] = moves[toplace - 1];
                                moves[toplace].promote = 0;
                                moves[toplace].SortScore = BoardC.FaceValue[myBoard[myOpponent, index]] - 10 + BoardC.FaceValue[0] - BoardC.FaceValue[6];
                                toplace++;
                                moves[toplace] = moves[toplace - 1];
                                moves[toplace].promote = 2;
                                moves[toplace].SortScore = BoardC.FaceValue[myBoard[myOpponent, index]] - 10 + BoardC.FaceValue[2] - BoardC.FaceValue[6];
                                toplace++;
                                moves[toplace] = moves[toplace - 1];
                                moves[toplace].promote = 3;
                                moves[toplace].SortScore = BoardC.FaceValue[myBoard[myOpponent, index]] - 10 + BoardC.FaceValue[3] - BoardC.FaceValue[6];
                                toplace++;
                            }
                        }

                    }
                }
                else if (face == 5)
                {
                    x = (from % 8);
                    y = (from / 8);
                    index = (byte)(from + 8);

                    if ((BoardC.Bit[index] & myEmpty) != 0)
                    {
                        if (!InCheckAfterMoveFromSafe(myKingPos[myPlayer], from, index))
                        {
                            moves[toplace].from = from;
                            moves[toplace].to = index;
                            moves[toplace].promote = 10;
                            moves[toplace].SortScore = BoardC.FaceValue[myBoard[myOpponent, index]] - BoardC.FaceValue[5];
                            toplace++;

                            if (index >= 56)
                            {
                                moves[toplace - 1].promote = 1;
                                moves[toplace - 1].SortScore = BoardC.FaceValue[1] - BoardC.FaceValue[5];
                                moves[toplace] = moves[toplace - 1];
                                moves[toplace].promote = 0;
                                moves[toplace].SortScore = BoardC.FaceValue[0] - BoardC.FaceValue[5];
                                toplace++;
                                moves[toplace] = moves[toplace - 1];
                                moves[toplace].promote = 2;
                                moves[toplace].SortScore = BoardC.FaceValue[2] - BoardC.FaceValue[5];
                                toplace++;
                                moves[toplace] = moves[toplace - 1];
                                moves[toplace].promote = 3;
                                moves[toplace].SortScore = BoardC.FaceValue[3] - BoardC.FaceValue[5];
                                toplace++;
                            }
                        }
                        if (y == 1)
                        {
                            index = (byte)(from + 16);
                            if ((BoardC.Bit[index] & myEmpty) != 0 && !InCheckAfterMoveFromSafe(myKingPos[myPlayer], from, index))
                            {
                                moves[toplace].from = from;
                                moves[toplace].to = index;
                                moves[toplace].promote = 10;
                                moves[toplace].SortScore = 0;
                                toplace++;
                            }
                        }
                    }

                    if (x <= 6)
                    {
                        index = (byte)(from + 9);
                        if (myBoard[myOpponent, index] != 7 || index == myPassants[myMemoryIndex])
                            if (!InCheckAfterMoveFromSafe(myKingPos[myPlayer], from, index))
                            {
                                moves[toplace].from = from;
                                moves[toplace].to = index;
                                moves[toplace].promote = 10;
                                moves[toplace].SortScore = BoardC.FaceValue[myBoard[myOpponent, index]] - 10;
                                toplace++;

                                if (index >= 56)
                                {
                                    moves[toplace - 1].promote = 1;
                                    moves[toplace - 1].SortScore = BoardC.FaceValue[myBoard[myOpponent, index]] - 10 + BoardC.FaceValue[1] - BoardC.FaceValue[5];
                                    moves[toplace] = moves[toplace - 1];
                                    moves[toplace].promote = 0;
                                    moves[toplace].SortScore = BoardC.FaceValue[myBoard[myOpponent, index]] - 10 + BoardC.FaceValue[0] - BoardC.FaceValue[5];
                                    toplace++;
                                    moves[toplace] = moves[toplace - 1];
                                    moves[toplace].promote = 2;
                                    moves[toplace].SortScore = BoardC.FaceValue[myBoard[myOpponent, index]] - 10 + BoardC.FaceValue[2] - BoardC.FaceValue[5];
                                    toplace++;
                                    moves[toplace] = moves[toplace - 1];
                                    moves[toplace].promote = 3;
                                    moves[toplace].SortScore = BoardC.FaceValue[myBoard[myOpponent, index]] - 10 + BoardC.FaceValue[3] - BoardC.FaceValue[5];
                                    toplace++;
                                }
                            }

                    }

                    if (x >= 1)
                    {
                        index = (byte)(from + 7);
                        if ((myBoard[myOpponent, index] != 7 || index == myPassants[myMemoryIndex]) && !InCheckAfterMoveFromSafe(myKingPos[myPlayer], from, index))
                        {
                            moves[toplace].from = from;
                            moves[toplace].to = index;
                            moves[toplace].promote = 10;
                            moves[toplace].SortScore = BoardC.FaceValue[myBoard[myOpponent, index]] - 10;
                            toplace++;

                            if (index >= 56)
                            {
                                moves[toplace - 1].promote = 1;
                                moves[toplace - 1].SortScore = BoardC.FaceValue[myBoard[myOpponent, index]] - 10 + BoardC.FaceValue[1] - BoardC.FaceValue[5];
                                moves[toplace] = moves[toplace - 1];
                                moves[toplace].promote = 0;
                                moves[toplace].SortScore = BoardC.FaceValue[myBoard[myOpponent, index]] - 10 + BoardC.FaceValue[0] - BoardC.FaceValue[5];
                                toplace++;
                                moves[toplace] = moves[toplace - 1];
                                moves[toplace].promote = 2;
                                moves[toplace].SortScore = BoardC.FaceValue[myBoard[myOpponent, index]] - 10 + BoardC.FaceValue[2] - BoardC.FaceValue[5];
                                toplace++;
                                moves[toplace] = moves[toplace - 1];
                                moves[toplace].promote = 3;
                                moves[toplace].SortScore = BoardC.FaceValue[myBoard[myOpponent, index]] - 10 + BoardC.FaceValue[3] - BoardC.FaceValue[5];
                                toplace++;
                            }
                        }
                    }
                }
                else if (face == 4)
                {
                    // King steps use ThreatOnSquareAfterMove because the king's own safety, not a
                    // pin, decides; a destination holding an opponent piece is allowed, and the
                    // scan ignores that piece as captured.
                    int[] move = new int[16] { 1, 1, 1, -1, 1, 0, -1, 1, -1, -1, -1, 0, 0, 1, 0, -1 };

                    for (int step = 0; step < 16; step += 2)
                    {
                        x = (from % 8) + move[step];
                        y = (from / 8) + move[step + 1];
                        if (x >= 0 && x <= 7 && y >= 0 && y <= 7)
                        {
                            index = (byte)(x + (y * 8));
                            if (myBoard[myPlayer, index] != 7) continue;

                            if (!ThreatOnSquareAfterMove(index, from, index))
                            {
                                moves[toplace].from = from;
                                moves[toplace].to = index;
                                moves[toplace].promote = 10;
                                moves[toplace].SortScore = 0;

                                if (myBoard[myOpponent, index] != 7)
                                    moves[toplace].SortScore = BoardC.FaceValue[myBoard[myOpponent, index]] - 90;

                                toplace++;

                            }
                        }
                    }

                    // Castling now
                    if (myPlayer == 0)
                    {
                        // Castling is tried only with the king on e1 (4) for side 0 or e8 (60) for
                        // side 1; ValidatePseudoMove checks the rights, the empty span and the
                        // attacked squares.
                        if (from == 4)
                        {
                            // kside castling
                            if (ValidatePseudoMove(from, 6, face))
                            {
                                moves[toplace].from = from;
                                moves[toplace].to = 6;
                                moves[toplace].promote = 10;
                                moves[toplace].SortScore = 0;
                                toplace++;
                            }

                            // qside castling
                            if (ValidatePseudoMove(from, 2, face))
                            {
                                moves[toplace].from = from;
                                moves[toplace].to = 2;
                                moves[toplace].promote = 10;
                                moves[toplace].SortScore = 0;
                                toplace++;
                            }
                        }
                    }
                    else
                    {
                        // Side 1 castles from e8 (60) to g8 (62) or c8 (58).
                        if (from==60)
                        {
                            // kside castling
                            if (ValidatePseudoMove(from, 62, face))
                            {
                                moves[toplace].from = from;
                                moves[toplace].to = 62;
                                moves[toplace].promote = 10;
                                moves[toplace].SortScore = 0;
                                toplace++;
                            }

                            // qside castling
                            if (ValidatePseudoMove(from, 58, face))
                            {
                                moves[toplace].from = from;
                                moves[toplace].to = 58;
                                moves[toplace].promote = 10;
                                moves[toplace].SortScore = 0;
                                toplace++;
                            }

                        }
                    }
                }
                else if (face == 0)
                {
                    int[] move = new int[16] { 2, 1, 2, -1, 1, 2, 1, -2, -2, 1, -2, -1, -1, 2, -1, -2 };

                    for (int step = 0; step < 16; step += 2)
                    {
                        x = (from % 8) + move[step];
                        y = (from / 8) + move[step + 1];

                        if (x >= 0 && x <= 7 && y >= 0 && y <= 7)
                        {
                            index = (byte)(x + (y * 8));
                            if (myBoard[myPlayer, index] != 7)
                                continue;

                            // Lifting a knight can only expose its king through a pin, so the pin
                            // test alone decides.
                            if (!InCheckAfterMoveFromSafe(myKingPos[myPlayer], from, index))
                            {
                                moves[toplace].from = from;
                                moves[toplace].to = index;
                                moves[toplace].promote = 10;
                                moves[toplace].SortScore = 0;

                                if (myBoard[myOpponent, index] != 7)
                                    moves[toplace].SortScore = BoardC.FaceValue[myBoard[myOpponent, index]] - 30;
                                toplace++;
                            }
                        }
                    }
                }
            }

            // The number of moves added, not the end index.
            return toplace - p;
        }

        /* Do a move, next moves might be diffent depending on ordering/selection scheme */
        public void ActualMove(byte from, byte to, byte promote)
        {
            // The full move number rises when side 1 moves, as in FEN. Only this entry point
            // changes it; DoMove and UndoMove leave it alone, so moves tried in a search do not
            // alter it.
            if (myPlayer == 1) myFullMoves++;

            Move move = new Move();
            move.from = from;
            move.to = to;
            move.promote = promote;

            DoMove(move);
        }

        /* Pre-validated move is executed */
        public void DoMove(Move move)
        {
            /* Bit variable for actual move */
            myMemoryIndex++;

            /* Increase turns for 50 moves draw, for captures is reseted */
            myHalfMoves[myMemoryIndex] = (byte)(myHalfMoves[myMemoryIndex - 1] + 1);

            /* Copying of state to next level */
            myPassants[myMemoryIndex] = myPassants[myMemoryIndex - 1];
            // The new level starts as a copy of the previous one and is then edited, so UndoMove
            // brings back castling rights, en passant square, clock and key just by lowering the
            // index.
            myCastlings[myMemoryIndex] = myCastlings[myMemoryIndex - 1];
            myZobristKeys[myMemoryIndex] = myZobristKeys[myMemoryIndex - 1];

            /* Not making any changes to the internal board yet */
            byte face = myBoard[myPlayer, move.from];

            // Bit board
            ulong UFrom = BoardC.Bit[move.from];
            // The source square becomes empty and leaves the mover's bitboard at once; the
            // destination is set further down.
            myPlayerPieces &= ~UFrom;
            myEmpty |= UFrom;
            // -----------

            myBoard[myPlayer, move.from] = 7;
            // Zobrist updates are XORs: a key applied twice cancels, so lifting and placing pieces
            // edits the key incrementally.
            myZobristKeys[myMemoryIndex] ^= ZobristC.PositionKeys[myPlayer, face, move.from];   // Lift the piece from the source square in the hash

            /* Handling captures, even en passant (normal captures modifies 50 move rule too) */
            if ((myBoard[myOpponent, move.to] != 7) || (face >= 5 && move.to == myPassants[myMemoryIndex]))
            {
                /* Half move count is reseted */
                myHalfMoves[myMemoryIndex] = 0;

                /* En passant check */
                if (myBoard[myOpponent, move.to] != 7)
                {
                    // A normal capture: the piece is taken from the destination, and its code and
                    // square are kept at this level for UndoMove.
                    myCapturePositions[myMemoryIndex] = move.to;
                    myCaptures[myMemoryIndex] = myBoard[myOpponent, move.to];                  
                
                    /* Rook captures have consequnces */
                    if (myCaptures[myMemoryIndex] == 2)
                        myCastlings[myMemoryIndex] &= ~BoardC.Bit[move.to];  // castling unavailable due to capture

                }
                else
                {
                    // En passant: the taken pawn stands on the mover's rank and the target's file.
                    // A white pawn on e5 (36) taking on d6 (43) gives 36 / 8 * 8 + 43 % 8 = 32 + 3
                    // = 35, d5.
                    myCapturePositions[myMemoryIndex] = (byte)((move.from / 8 * 8) + (move.to % 8));
                    if (myPlayer == 0)
                        myCaptures[myMemoryIndex] = 6;
                    else
                        myCaptures[myMemoryIndex] = 5;

                    // That square is not the destination, so it is emptied here; in a normal
                    // capture the mover lands on the square and it stays occupied.
                    myEmpty |= BoardC.Bit[myCapturePositions[myMemoryIndex]];
                }

                myBoard[myOpponent, myCapturePositions[myMemoryIndex]] = 7;                                   // Remove opponents piece
                myZobristKeys[myMemoryIndex] ^= ZobristC.PositionKeys[myOpponent, myCaptures[myMemoryIndex], myCapturePositions[myMemoryIndex]];   // Lift opponent's piece from the hash

                // Material is from the mover's view, so a capture adds the victim's value;
                // SwitchPlayer at the end negates it for the new side to move.
                myMaterial += BoardC.FaceValue[myCaptures[myMemoryIndex]];
            }
            else
            {
                // Code 7 and square 64 mark a move without capture; UndoMove tests the code to
                // decide whether a piece comes back.
                myCaptures[myMemoryIndex] = 7;
                myCapturePositions[myMemoryIndex] = 64;
            }

            /* Moving a rook removes castling for the player to move */
            if (face == 2)
                myCastlings[myMemoryIndex] &= ~BoardC.Bit[move.from];                         // castling unavailable, rook moved

            /* At least for now remove info about passed a pawn, can capture en passant */
            if (myPassants[myMemoryIndex] != 64)
                myZobristKeys[myMemoryIndex] ^= ZobristC.PassantKeys[myPassants[myMemoryIndex]];   // previous possibility
            // The old en passant key is XOR-ed out before the square is cleared; only a double
            // push below sets a new one, so the right lasts one ply.
            myPassants[myMemoryIndex] = 64;

            if (face >= 5)
            {
                /* Half move count is reseted */
                myHalfMoves[myMemoryIndex] = 0;

                /* A pawn two steps forward makes the square step over can be captured en passant */
                if (move.from > move.to)
                {
                    // A pawn move of 16 squares is a double push, and the skipped middle square is
                    // stored. White e2 (12) to e4 (28) stores 20, e3; black d7 (51) to d5 (35)
                    // stores 43, d6.
                    if (move.from == move.to + 16)
                        myPassants[myMemoryIndex] = (byte)(move.to + 8);         // passant coordinate in the middle
                }
                else
                {
                    if (move.to == move.from + 16)
                        myPassants[myMemoryIndex] = (byte)(move.from + 8);       // passant coordinate in the middle
                }

                /* The new possiblity for en passant is hashed now */
                if (myPassants[myMemoryIndex] != 64)
                    myZobristKeys[myMemoryIndex] ^= ZobristC.PassantKeys[myPassants[myMemoryIndex]];

                /* A promoted version of the pawn is swaped with the pawn */
                if (move.promote != 10)
                {
                    // face becomes the promoted code so that the destination gets the new piece; a
                    // queen promotion adds 900 - 100 = 800 to material.
                    face = move.promote;
                    myMaterial += BoardC.FaceValue[move.promote] - BoardC.FaceValue[5];
                }
            }

            /* Now destination is marked with the piece */
            ulong UTo = BoardC.Bit[move.to];
            myPlayerPieces |= UTo;
            myEmpty &= ~UTo;

            // The key uses the final face, the promoted code on promotion, so it matches the piece
            // that now stands on the square.
            myBoard[myPlayer, move.to] = face;                                               // Set actual piece on destination square
            myZobristKeys[myMemoryIndex] ^= ZobristC.PositionKeys[myPlayer, face, move.to];  // Realize with the piece in the hash

            /* If a King moves around, no more castling available, it has moved now, castling is available also */
            if (face == 4)
            {
                // CastleMask holds both of the player's rook corners, so any king move, castling
                // included, clears that side's rights.
                myCastlings[myMemoryIndex] &= ~BoardC.CastleMask[myPlayer];                  // castling unavailable, king moved

                // InCheck and every pin test read the king square from myKingPos, so it must
                // follow each king move.
                myKingPos[myPlayer] = move.to;                                                // king's stand changes rather obviously

                /* Castling is actually a King move plus that, the rook also moves to the other side of the King */
                if (move.from == move.to + 2 || move.to == move.from + 2)
                {
                    // A king move of two squares is castling, and the rook jumps from its corner
                    // to the square the king crossed. Side 0 kingside: rook 7 to post 5 (f1);
                    // queenside: rook 0 to post 3 (d1). Side 1 gives 63 to 61 and 56 to 59.
                    byte rook = (byte)(myPlayer * 56);                                        // The rook from..
                    if (move.to % 8 > 4) rook += 7;                                           // .. is from one of the two sides available

                    byte post = (byte)(myPlayer * 56 + 3);                                    // The square the rook lands..
                    if (move.to % 8 > 4) post += 2;                                           // .. is adjusted thus

                    // Bit board
                    ulong UCFrom = BoardC.Bit[rook];
                    myPlayerPieces &= ~UCFrom;
                    myEmpty |= UCFrom;
                    // -----------
                    myBoard[myPlayer, rook] = 7;                          // move the rook
                    // The rook's hash moves with two XORs like any other piece; its corner bit was
                    // already cleared together with the king's.
                    myZobristKeys[myMemoryIndex] ^= ZobristC.PositionKeys[myPlayer, 2, rook];

                    // Bit board
                    ulong UCTo = BoardC.Bit[post];
                    myPlayerPieces |= UCTo;
                    myEmpty &= ~UCTo;
                    // -----------
                    myBoard[myPlayer, post] = 2;
                    myZobristKeys[myMemoryIndex] ^= ZobristC.PositionKeys[myPlayer, 2, post];       
                }
            }

            /* Changes in castle rights are kept in hash */
            if (myCastlings[myMemoryIndex] != myCastlings[myMemoryIndex - 1])
            {
                // XOR of the old and new masks leaves one bit per corner whose right changed, and
                // each such corner toggles its own key: corners 0, 7, 56 and 63 map to keys 0, 1,
                // 2 and 3. Castling and colour keys are toggled only as changes, relative to the
                // root key from SetBoardFEN, which holds neither.
                ulong Castles = myCastlings[myMemoryIndex] ^ myCastlings[myMemoryIndex - 1];

                if ((Castles & BoardC.Bit[0]) != 0)
                    myZobristKeys[myMemoryIndex] ^= ZobristC.CastlingKeys[0];
                if ((Castles & BoardC.Bit[7]) != 0)
                    myZobristKeys[myMemoryIndex] ^= ZobristC.CastlingKeys[1];
                if ((Castles & BoardC.Bit[56]) != 0)
                    myZobristKeys[myMemoryIndex] ^= ZobristC.CastlingKeys[2];
                if ((Castles & BoardC.Bit[63]) != 0)
                    myZobristKeys[myMemoryIndex] ^= ZobristC.CastlingKeys[3];
            }

            /* Hash to indicate opponent's move */
            myZobristKeys[myMemoryIndex] ^= ZobristC.ColourKey;

            /* Switch board state to other color, all colour dependant structures are modified  */
            SwitchPlayer();
        }

        /* Undo actual move and return before any updates were made, similar to DoMove */
        public void UndoMove(Move move)
        {
            /* Restore context */
            SwitchPlayer();

            // SwitchPlayer runs first so the mover of the undone move is myPlayer again and
            // material is back in that side's view. The Move passed must be the one last given to
            // DoMove, since its promote field decides whether a pawn is restored.
            byte face = myBoard[myPlayer, move.to];

            // Bit board
            ulong UTo = BoardC.Bit[move.to];
            // The board is rebuilt in reverse order of DoMove. The history arrays at this level
            // are left untouched; lowering the index at the end drops them, and the next DoMove
            // overwrites them.
            myPlayerPieces &= ~UTo;
            myEmpty |= UTo;
            // -----------

            myBoard[myPlayer, move.to] = 7;

            // The captured piece returns to the square kept at this level, which differs from
            // move.to for en passant; only myEmpty changes, because the piece is the opponent's
            // and was never in the mover's bitboard.
            if (myCaptures[myMemoryIndex] != 7)
            {
                // Bit board
                ulong UCTo = BoardC.Bit[myCapturePositions[myMemoryIndex]];
                myEmpty &= ~UCTo;
                // -----------

                myBoard[myOpponent, myCapturePositions[myMemoryIndex]] = myCaptures[myMemoryIndex];
                myMaterial -= BoardC.FaceValue[myCaptures[myMemoryIndex]];
            }

            if (move.promote != 10)
            {
                // Takes back the promotion gain, e.g. 900 - 100 = 800 for a queen, and turns the
                // piece back into the pawn of the mover's colour.
                myMaterial -= BoardC.FaceValue[face] - BoardC.FaceValue[5];

                if (myPlayer == 0)
                    face = 5;
                else
                    face = 6;
            }

            // Bit board
            ulong UFrom = BoardC.Bit[move.from];
            myPlayerPieces |= UFrom;
            myEmpty &= ~UFrom;
            // -----------

            myBoard[myPlayer, move.from] = face;


            // Restore King position in the state, only actual advantage of keeping track of the changes
            if (face == 4)
            {
                // A king undo also restores myKingPos; a two-square move puts the castled rook
                // back in its corner and empties its post, using the same corner and post rule as
                // DoMove.
                myKingPos[myPlayer] = move.from;

                if (move.from == move.to + 2 || move.to == move.from + 2)
                {
                    byte rook = (byte)(myPlayer * 56);
                    if (move.to % 8 > 4) rook += 7;

                    byte post = (byte)(myPlayer * 56 + 3);
                    if (move.to % 8 > 4) post += 2;

                    // Bit board
                    ulong UCFrom = BoardC.Bit[rook];
                    myPlayerPieces |= UCFrom;
                    myEmpty &= ~UCFrom;
                    // -----------

                    myBoard[myPlayer, rook] = 2;      

                    // Bit board
                    ulong UCTo = BoardC.Bit[post];
                    myPlayerPieces &= ~UCTo;
                    myEmpty |= UCTo;
                    // -----------

                    myBoard[myPlayer, post] = 7;
                }
            }

            /* Action is still held in memory, but half move is reverted */
            myMemoryIndex--;
        }

        /* Positional bonus of the player's pieces minus that of the opponent's pieces */
        private int PositionBonus()
        {
            // Adds table bonuses for the side to move and subtracts the opponent's. Codes 0 to 4
            // read one table for both sides, and each pawn code has its own mirrored table; the
            // values are the static BoardC tables last set by UpdateGamePhase.
            int positions = 0;

            for (int index = 0; index < 64; index++)
            {
                byte face = myBoard[myPlayer, index];
                if (face == 7) continue;

                positions += BoardC.FacePositionBonus[face, index];

            }

            for (int index = 0; index < 64; index++)
            {
                byte face = myBoard[myOpponent, index];
                if (face == 7) continue;

                positions -= BoardC.FacePositionBonus[face, index];
            }

            return positions;
        }

        /* Material plus positional bonus, the bonus is skipped outside the window */
        public int Evaluate(int alpha, int beta)
        {
            /* Also if position is hopeless don't waste time */
            if ((myMaterial < (alpha - 50)) || (myMaterial > (beta + 50)))
                return myMaterial;

            // Lazy evaluation: when material alone is more than 50 below alpha or above beta the
            // bonus is skipped. With alpha 100 and beta 200, material 30 returns 30 as it is,
            // while material 80 gets the positional bonus added.
            return myMaterial + PositionBonus();
        }

        /* Do that oftenly */
        public void SwitchPlayer()
        {
            // Material is negated so it stays in the new mover's view. The new mover's bitboard is
            // the occupied squares minus the old mover's pieces, so myPlayerPieces must be exact
            // for the old side when this runs.
            myMaterial *= -1;
            myPlayer = myOpponent;
            myOpponent = (byte)(1 - myPlayer);
            myPlayerPieces = (~myEmpty) & (~myPlayerPieces);
        }

        /* Set board using FEN */
        public void SetBoardFEN(string fen)
        {
            /* Define sides token */
            string pieceType = "";
            // The two strings hold the letters for codes 0 to 6 of each side in code order, so
            // IndexOf on a FEN character gives its piece code directly.
            string cpieceType = "";

            for (int i = 0; i < 7; i++)
            {
                pieceType += GlobalC.PieceFace[0, i];
            }
            for (int i = 0; i < 7; i++)
            {
                cpieceType += GlobalC.PieceFace[1, i];
            }

            /* Clear board */
            for (int index = 0; index < 64; index++)
                myBoard[0, index] = 7;
            for (int index = 0; index < 64; index++)
                myBoard[1, index] = 7;
            myEmpty = ulong.MaxValue; // all squares are empty now

            /* FEN tokens */
            string[] tokens = fen.Split('/', ' ');
            // Splitting on both '/' and ' ' puts the eight ranks at tokens 0 to 7, then side,
            // castling, en passant, half-move clock and full-move number at 8 to 12; only the
            // ranks are required.
            if (tokens.Length < 8) throw new ArgumentException("Invalid FEN!");

            /* Set state */
            myMemoryIndex = 0;
            myCastlings[myMemoryIndex] = BoardC.Bit[0] | BoardC.Bit[7] | BoardC.Bit[56] | BoardC.Bit[63];
            // Root history level, with no capture recorded.
            myPassants[myMemoryIndex] = 64;
            myCaptures[myMemoryIndex] = 7;
            myCapturePositions[myMemoryIndex] = 64;

            /* Parse FEN, the first eight tokens are the ranks */
            int y = 7;
            // Ranks are read from the eighth (y 7) down to the first, one token each.
            for (int tokenCnt = 0; y >= 0; tokenCnt++)
            {
                int x = 0;
                // x tracks the file as characters are read; a piece letter fills square y * 8 + x
                // for its side and clears that bit in myEmpty.
                for (int i = 0; i < tokens[tokenCnt].Length; i++)
                {
                    if (pieceType.IndexOf(tokens[tokenCnt][i]) != -1)
                    {
                        myBoard[0, y * 8 + x] = (byte)(pieceType.IndexOf(tokens[tokenCnt][i]));

                        // Bit board
                        myEmpty &= ~BoardC.Bit[y * 8 + x];
                        // -----------
                    }
                    else if (cpieceType.IndexOf(tokens[tokenCnt][i]) != -1)
                    {
                        myBoard[1, y * 8 + x] = (byte)(cpieceType.IndexOf(tokens[tokenCnt][i]));

                        // Bit board
                        myEmpty &= ~BoardC.Bit[y * 8 + x];
                        // -----------
                    }
                    else
                    {
                        // Any other character is taken as an empty-run digit: x moves by its value
                        // minus one here and by one more below, so '3' skips three squares.
                        x += (tokens[tokenCnt][i] - 48 - 1);
                    }
                    x++;

                }

                y--;
            }

            if (tokens.Length >= 9)
            {
                // Only the first character of the side field is compared with the letter of side
                // 1; anything else makes side 0 the mover.
                if (GlobalC.SideLetter[1] == tokens[8][0])
                {
                    myPlayer = 1;
                    myOpponent = 0;
                }
                else
                {
                    myPlayer = 0;
                    myOpponent = 1;
                }
            }

            /* Get the king positions */
            for (int index = 0; index < 64; index++)
            {
                // Kings are found by scanning for code 4 on each side; a side with no king keeps
                // its previous myKingPos value.
                if (myBoard[myPlayer, index] == 4)
                    myKingPos[myPlayer] = (byte)index;
            }
            for (int index = 0; index < 64; index++)
            {
                if (myBoard[myOpponent, index] == 4)
                    myKingPos[myOpponent] = (byte)index;
            }

            /* Calculate material aquation */
            myMaterial = 0;
            // Empty squares read as FaceValue[7] = 0, so summing all 64 squares gives each side's
            // material, here from the mover's view; the start position yields 0.
            for (int index = 0; index < 64; index++)
            {
                myMaterial += BoardC.FaceValue[myBoard[myPlayer, index]];
            }
            for (int index = 0; index < 64; index++)
            {
                myMaterial -= BoardC.FaceValue[myBoard[myOpponent, index]];
            }

            /* Calculate player bit board */
            myPlayerPieces = 0;
            // The mover's bitboard is built only once the side is known, since SwitchPlayer and
            // PrintBoard rely on it.
            for (int index = 0; index < 64; index++)
            {
                if (myBoard[myPlayer, index] != 7)
                    myPlayerPieces |= BoardC.Bit[index];
            }

            /* Defines castling possibilities for the new position */
            myCastlings[myMemoryIndex] = 0;
            // Rights come only from the castling field: a side's king letter marks its h-file
            // corner (7 or 63), its queen letter the a-file corner (0 or 56). A '-' or a missing
            // field leaves no rights.
            if (tokens.Length >= 10)
            {
                if (tokens[9].IndexOf(GlobalC.PieceFace[0, 4]) != -1)
                    myCastlings[myMemoryIndex] |= BoardC.Bit[7];
                if (tokens[9].IndexOf(GlobalC.PieceFace[0, 1]) != -1)
                    myCastlings[myMemoryIndex] |= BoardC.Bit[0];
                if (tokens[9].IndexOf(GlobalC.PieceFace[1, 4]) != -1)
                    myCastlings[myMemoryIndex] |= BoardC.Bit[63];
                if (tokens[9].IndexOf(GlobalC.PieceFace[1, 1]) != -1)
                    myCastlings[myMemoryIndex] |= BoardC.Bit[56];

            }

           /* Position of passed square is defined */
            myPassants[myMemoryIndex] = 64;
            if (tokens.Length >= 11)
            {
                // A two-character field is parsed as a square; '-' has length 1 and leaves the
                // value 64.
                if (tokens[10].Length == 2)  // coordinate must be there to trigger update
                    myPassants[myMemoryIndex] = Square(tokens[10]);
            }

            /* 50 moves rule is updated */
            myHalfMoves[myMemoryIndex] = 0;
            if (tokens.Length >= 12)
            {
                // The byte cast keeps only the low 8 bits of the parsed clock.
                myHalfMoves[myMemoryIndex] = (byte)(int.Parse(tokens[11]));
            }

            /* Number of moves is in if provided */
            myFullMoves = 1;
            if (tokens.Length >= 13)
            {
                myFullMoves = int.Parse(tokens[12]);
            }

            /* Obtain the zobrist key */
            myZobristKeys[myMemoryIndex] = GetZobristKey();

            /* Set position bonus based on number of pieces on the board */
            UpdateGamePhase();
            
        }

        /* Promote FEN from current state of bitmap */
        public string GetBoardFEN()
        {
            // Walks ranks from the eighth down and files a to h, building the piece field from the
            // empty bitboard and both side arrays.
            string fen = "";
            int emptyPos = 0;

            /* Using byte boards */
            for (int y = 7; y >= 0; y--)
            {
                for (int x = 0; x < 8; x++)
                {
                    /* Empty nullbyte board square */
                    if ((this.myEmpty & BoardC.Bit[y * 8 + x]) != 0)
                    {
                        // A run of empty squares is counted and written as one digit before the
                        // next piece or at the end of the rank.
                        emptyPos++;
                    }
                    else // progressively build fen
                    {
                        if (emptyPos > 0)
                        {
                            fen += emptyPos.ToString();
                            emptyPos = 0;
                        }

                        // An occupied square holds a side-0 piece when that array is not 7,
                        // otherwise the piece is side 1's.
                        if (this.myBoard[0, y * 8 + x] != 7)
                            fen += GlobalC.PieceFace[0, this.myBoard[0, y * 8 + x]];
                        else
                            fen += GlobalC.PieceFace[1, this.myBoard[1, y * 8 + x]];
                    }

                }

                if (emptyPos > 0)
                {
                    fen += emptyPos.ToString();
                    emptyPos = 0;
                }

                if (y != 0) fen += '/';
            }

            fen += ' ';
            fen += GlobalC.SideLetter[this.myPlayer];
            fen += ' ';

            /* Castling possibilities */
            if (this.myCastlings[this.myMemoryIndex] == 0)
                fen += '-';
            else
            {
                // Corners are written in the order h1, a1, h8, a8, using the letters for codes 4
                // and 1 of each side, the same mapping SetBoardFEN reads.
                if ((this.myCastlings[this.myMemoryIndex] & BoardC.Bit[7]) != 0)
                    fen += GlobalC.PieceFace[0, 4];
                if ((this.myCastlings[this.myMemoryIndex] & BoardC.Bit[0]) != 0)
                    fen += GlobalC.PieceFace[0, 1];
                if ((this.myCastlings[this.myMemoryIndex] & BoardC.Bit[63]) != 0)
                    fen += GlobalC.PieceFace[1, 4];
                if ((this.myCastlings[this.myMemoryIndex] & BoardC.Bit[56]) != 0)
                    fen += GlobalC.PieceFace[1, 1];

            }
            fen += ' ';

            /* En passant square */
            if (this.myPassants[this.myMemoryIndex] != 64)
                fen += Board.Square(this.myPassants[this.myMemoryIndex]);
            else
                fen += '-';

            /* Half move clock and full move number */
            fen += " ";
            // The clock comes from the current level, so after UndoMove it matches the restored
            // position; the full move number comes from myFullMoves, which UndoMove does not
            // lower.
            fen += this.myHalfMoves[this.myMemoryIndex].ToString();

            fen += " ";
            fen += myFullMoves.ToString();

            return fen;
        }

        /* Output board in console like style */
        public string PrintBoard()
        {
            // Ranks are printed from the eighth down, one character per square and a space for an
            // empty square.
            string rep = "";

            rep += " |--------|\n";

            /* Using byte boards */
            for (sbyte y = 7; y >= 0; y--)
            {
                rep += " |";

                for (byte x = 0; x < 8; x++)
                {
                    ulong squareBit = BoardC.Bit[y * 8 + x];

                    if ((squareBit & this.myEmpty) != 0) // Empty nullbyte board square
                    {
                        rep += ' ';
                    }
                    else if ((squareBit & this.myPlayerPieces) != 0)
                    {

                        // The owner of an occupied square is read from the mover's bitboard; any
                        // other occupied square is the opponent's.
                        rep += GlobalC.PieceFace[myPlayer, myBoard[myPlayer, y * 8 + x]];

                    }
                    else
                    {
                        rep += GlobalC.PieceFace[myOpponent, myBoard[myOpponent, y * 8 + x]];
                    }
                }
                rep += "|\n";
            }

            // With alpha and beta both equal to the material, neither lazy cut-off can trigger, so
            // the printed score always includes the positional bonus.
            rep += String.Format(" |--------|: {0}",Evaluate(this.myMaterial,this.myMaterial));

            return rep;
        }

        /* Present board square as coordinates from 0 to 63, straightforward */
        public static string Square(byte square)
        {
            // Index 64, the no-square value, and anything above it are rejected.
            if (square > 63) throw new Exception("Invalid square");

            // The file is index % 8 and the rank index / 8: 28 gives 'e' and '4', e4.
            return string.Format("{0}{1}", "abcdefgh"[square % 8], "12345678"[square / 8]);
        }

        /* Convert a square to its internal representation */
        public static byte Square(string square)
        {
            string coord = square.Substring(0, 2);
            if (coord.Length != 2)
                throw new Exception("Invalid square");

            coord = coord.ToLower();

            if (coord[0] < 'a' || coord[0] > 'h')
                throw new Exception("Invalid square");

            if (coord[1] < '1' || coord[1] > '8')
                throw new Exception("Invalid square");

            // Case is folded first; "e3" gives 4 + 2 * 8 = 20.
            return (byte)((coord[0] - 'a') + ((coord[1] - '1' ) * 8));
        }

        /* Calculate the 64 bit zobrist key for the position from the pieces and the en passant square */
        private ulong GetZobristKey()
        {
            // Builds the root key from scratch: the key of every piece by side, code and square,
            // plus the en passant key when a square is set. Castling and colour keys are not
            // included; DoMove toggles those as changes from this root.
            ulong zhash = 0;

            // Pieces are kept in the hash
            for (int player = 0; player < 2; player++)
                for (int index = 0; index < 64; index++)
                {
                    if (myBoard[player,index] != 7) 
                        zhash ^= ZobristC.PositionKeys[player, myBoard[player, index], index];
                }
            // Pawns skewing is kept in the hash
            if (myPassants[myMemoryIndex] != 64)
                zhash ^= ZobristC.PassantKeys[myPassants[myMemoryIndex]];

            return zhash;

        }
    }
}
