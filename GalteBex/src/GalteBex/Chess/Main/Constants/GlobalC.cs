namespace GalteBex.Chess.Main.Constants
{
    /* Letters shared by the board and the console */
    public static class GlobalC
    {
        /* Piece letters by player and piece code; the pawn of the other side is left blank
         * so that a FEN letter finds only its own code */
        public static readonly char[,] PieceFace = new char[2, 7]
        {
            { 'N', 'Q', 'R', 'B', 'K', 'P', ' ' },
            { 'n', 'q', 'r', 'b', 'k', ' ', 'p' }
        };

        /* Side to move as written in a FEN */
        public static readonly char[] SideLetter = new char[2] { 'w', 'b' };
    }
}
