namespace GalteBex.Chess.Main
{
    /* A move as the board lists it: squares 0..63, promotion piece code (10 for none)
     * and the score used to order the moves in the search */
    public struct Move
    {
        public byte from;
        public byte to;
        public byte promote;
        public int SortScore;
    }
}
