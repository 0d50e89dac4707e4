using System;

namespace GalteBex.Chess.Main.Constants
{
    /* Board tables, filled once; piece codes as in Board: 0 knight, 1 queen, 2 rook,
     * 3 bishop, 4 king, 5 white pawn, 6 black pawn, 7 empty square */
    public static class BoardC
    {
        /* One bit for each square, a1 = 0 ... h8 = 63 */
        public static readonly ulong[] Bit = new ulong[64];

        /* Material value in centipawns by piece code */
        public static readonly int[] FaceValue = new int[8] { 300, 900, 500, 300, 900, 100, 100, 0 };

        /* Squares a piece attacks from a square on an empty board */
        public static readonly ulong[, ] BitFaceAttack = new ulong[7, 64];

        /* Squares a piece may move to from a square on an empty board */
        public static readonly ulong[, ] BitFaceMove = new ulong[7, 64];

        /* Squares strictly between two squares on one line, else 0 */
        public static readonly ulong[, ] CollisionMask = new ulong[64, 64];

        /* The two rook corners of each player */
        public static readonly ulong[] CastleMask = new ulong[2];

        /* Bonus for a piece standing on a square, the same table for both players */
        public static readonly int[, ] FacePositionBonus = new int[7, 64];

        private static readonly int[] KnightSteps = { 2, 1, 2, -1, 1, 2, 1, -2, -2, 1, -2, -1, -1, 2, -1, -2 };
        private static readonly int[] KingSteps = { 1, 1, 1, -1, 1, 0, -1, 1, -1, -1, -1, 0, 0, 1, 0, -1 };
        private static readonly int[] RookSteps = { 1, 0, -1, 0, 0, 1, 0, -1 };
        private static readonly int[] BishopSteps = { 1, 1, 1, -1, -1, 1, -1, -1 };

        static BoardC()
        {
            for (int index = 0; index < 64; index++)
                Bit[index] = 1UL << index;

            CastleMask[0] = Bit[0] | Bit[7];
            CastleMask[1] = Bit[56] | Bit[63];

            for (int index = 0; index < 64; index++)
            {
                int file = index % 8;
                int rank = index / 8;

                BitFaceAttack[0, index] = Steps(file, rank, KnightSteps, false);
                BitFaceAttack[2, index] = Steps(file, rank, RookSteps, true);
                BitFaceAttack[3, index] = Steps(file, rank, BishopSteps, true);
                BitFaceAttack[1, index] = BitFaceAttack[2, index] | BitFaceAttack[3, index];
                BitFaceAttack[4, index] = Steps(file, rank, KingSteps, false);
                BitFaceAttack[5, index] = Steps(file, rank, new int[] { 1, 1, -1, 1 }, false);
                BitFaceAttack[6, index] = Steps(file, rank, new int[] { 1, -1, -1, -1 }, false);

                for (int face = 0; face < 7; face++)
                    BitFaceMove[face, index] = BitFaceAttack[face, index];

                BitFaceMove[5, index] |= Steps(file, rank, new int[] { 0, 1 }, false);
                if (rank == 1) BitFaceMove[5, index] |= Bit[index + 16];
                BitFaceMove[6, index] |= Steps(file, rank, new int[] { 0, -1 }, false);
                if (rank == 6) BitFaceMove[6, index] |= Bit[index - 16];

                for (int target = 0; target < 64; target++)
                    CollisionMask[index, target] = Between(index, target);
            }

            /* Castling moves the king two squares from its home square */
            BitFaceMove[4, 4] |= Bit[2] | Bit[6];
            BitFaceMove[4, 60] |= Bit[58] | Bit[62];

            SetOpeningPositionBonus();
        }

        /* Squares reached by the steps, each repeated to the edge when sliding */
        private static ulong Steps(int file, int rank, int[] steps, bool sliding)
        {
            ulong mask = 0;
            for (int step = 0; step < steps.Length; step += 2)
            {
                int x = file + steps[step];
                int y = rank + steps[step + 1];
                while (x >= 0 && x <= 7 && y >= 0 && y <= 7)
                {
                    mask |= Bit[x + y * 8];
                    if (!sliding) break;
                    x += steps[step];
                    y += steps[step + 1];
                }
            }
            return mask;
        }

        private static ulong Between(int from, int to)
        {
            int dx = to % 8 - from % 8;
            int dy = to / 8 - from / 8;
            if (from == to || (dx != 0 && dy != 0 && Math.Abs(dx) != Math.Abs(dy)))
                return 0;

            int step = Math.Sign(dx) + 8 * Math.Sign(dy);
            ulong mask = 0;
            for (int index = from + step; index != to; index += step)
                mask |= Bit[index];
            return mask;
        }

        public static void SetOpeningPositionBonus()
        {
            SetPositionBonus(true);
        }

        public static void SetMiddleGamePositionBonus()
        {
            SetPositionBonus(false);
        }

        /* Tables of pieces 0..4 read the same from either side, the two pawn tables mirror each other */
        private static void SetPositionBonus(bool opening)
        {
            for (int index = 0; index < 64; index++)
            {
                int file = index % 8;
                int rank = index / 8;
                int centre = 3 - Math.Max(Math.Max(3 - file, file - 4), Math.Max(3 - rank, rank - 4));
                int home = Math.Min(rank, 7 - rank);
                bool centreFile = file == 3 || file == 4;

                FacePositionBonus[0, index] = centre * 10 - 15;
                FacePositionBonus[1, index] = opening ? -5 * home : 4 * centre;
                FacePositionBonus[2, index] = centreFile ? 5 : 0;
                FacePositionBonus[3, index] = centre * 5 - 5;
                FacePositionBonus[4, index] = home > 0 ? -10 * home : (file == 1 || file == 2 || file == 6) ? 20 : 0;

                int pawn = Math.Max(rank - 1, 0) * (opening ? 4 : 8);
                if (centreFile && (rank == 3 || rank == 4)) pawn += opening ? 20 : 10;
                FacePositionBonus[5, index] = pawn;
                FacePositionBonus[6, index ^ 56] = pawn;
            }
        }
    }
}
