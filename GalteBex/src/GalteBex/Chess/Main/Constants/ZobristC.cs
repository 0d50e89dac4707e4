/*
 * Builds fixed tables of 64-bit keys for hashing positions when the type is first used, from a
 * Random with a fixed seed, so every run draws the same keys. Keys are drawn in one order: pieces
 * by player, piece code and square, then en passant squares, castling, and last the side-to-move
 * key. Changing that order or a table size changes every key drawn after it.
 */
using System;

namespace GalteBex.Chess.Main.Constants
{
    /* Random keys for hashing positions, the same in every run */
    public static class ZobristC
    {
        /// <summary>
        /// Indexed by player, piece code and square, the same 2 by 7 shape as GlobalC.PieceFace.
        /// </summary>
        public static readonly ulong[, , ] PositionKeys = new ulong[2, 7, 64];
        public static readonly ulong[] PassantKeys = new ulong[64];
        public static readonly ulong[] CastlingKeys = new ulong[4];
        public static readonly ulong ColourKey;

        static ZobristC()
        {
            Random random = new Random(20061213);
            byte[] bytes = new byte[8];

            for (int player = 0; player < 2; player++)
                for (int face = 0; face < 7; face++)
                    for (int index = 0; index < 64; index++)
                        PositionKeys[player, face, index] = NextKey(random, bytes);

            for (int index = 0; index < 64; index++)
                PassantKeys[index] = NextKey(random, bytes);

            for (int index = 0; index < 4; index++)
                CastlingKeys[index] = NextKey(random, bytes);

            ColourKey = NextKey(random, bytes);
        }

        /// <summary>
        /// Refills the caller's 8-byte buffer and reads it as one ulong.
        /// </summary>
        private static ulong NextKey(Random random, byte[] bytes)
        {
            random.NextBytes(bytes);
            return BitConverter.ToUInt64(bytes, 0);
        }
    }
}
