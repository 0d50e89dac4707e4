/*
 * Keeps search results in a fixed array, one entry per slot, with the slot chosen by key modulo
 * the length. Store replaces an entry unless the slot holds a different key searched deeper. Probe
 * reports a hit only for a matching key with a depth above zero, so cleared slots never count.
 * Probe fills its out values even on a miss, so callers must check its result.
 */
using System;
using GalteBex.Chess.Main;

namespace GalteBex.Chess.Engine
{
    /* Scores of searched positions by Zobrist key, one entry for each slot, the deeper search kept */
    public class TranspositionTable
    {
        public const byte EXACT = 0;
        public const byte LOWER = 1;
        public const byte UPPER = 2;

        /* Bytes taken by one entry */
        private const int ENTRYSIZE = 24;

        private struct Entry
        {
            public ulong Key;
            public int Score;
            public byte Depth;
            public byte Flag;
            public Move Best;
        }

        private Entry[] myEntries;

        public TranspositionTable(uint megabytes)
        {
            Resize(megabytes);
        }

        public void Resize(uint megabytes)
        {
            // ENTRYSIZE is the assumed size of one entry, so 16 MB gives 16777216 / 24 = 699050
            // entries; even 0 MB still gives one entry. Resizing drops all stored entries.
            myEntries = new Entry[Math.Max(1L, (long)megabytes * 1024 * 1024 / ENTRYSIZE)];
        }

        public void Clear()
        {
            Array.Clear(myEntries, 0, myEntries.Length);
        }

        /* False when the position is not in the table */
        public bool Probe(ulong key, out int score, out int depth, out byte flag, out Move best)
        {
            Entry entry = myEntries[key % (ulong)myEntries.Length];
            score = entry.Score;
            depth = entry.Depth;
            flag = entry.Flag;
            best = entry.Best;
            return entry.Key == key && entry.Depth > 0;
        }

        public void Store(ulong key, int score, int depth, byte flag, Move best)
        {
            long slot = (long)(key % (ulong)myEntries.Length);
            // For example, a slot holding another key at depth 5 is kept when a depth-3 store
            // arrives.
            if (myEntries[slot].Key != key && myEntries[slot].Depth > depth)
                return;

            myEntries[slot].Key = key;
            myEntries[slot].Score = score;
            myEntries[slot].Depth = (byte)depth;
            myEntries[slot].Flag = flag;
            myEntries[slot].Best = best;
        }
    }
}
