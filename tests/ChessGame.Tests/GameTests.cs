/*
 * Tests the game side that wraps the engine: text for moves, reading and painting the board, the
 * players, sounds, taps on the form and the skin and promotion dialogs. Private handlers and
 * fields are reached through Call and Field by reflection. Pieces gives images whose colour tells
 * which piece was drawn, so painting can be checked by single pixels.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using BoardEngine;
using GalteBex.Chess.Main;
using GamesPackage;
using PocketChessLib;
using SoundPPCLibray;
using Xunit;

namespace ChessGame.Tests
{
    public class GameTests
    {
        /// <summary>
        /// The board text printed by a new engine, which GetLetter and PaintBoard take as input.
        /// </summary>
        private static string StartBoard()
        {
            ChessEngine engine = new ChessEngine(new Output());
            engine.New();
            return engine.Print();
        }

        private static object Call(object target, string method, params object[] args)
        {
            return target.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, args);
        }

        private static object Field(object target, string field)
        {
            return target.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target);
        }

        /// <summary>
        /// Six 43 by 44 images, each filled with the red and green of color and a blue of 40 times
        /// its index. White gives 255, 255 and black 0, 0, so blue 80 on a white board marks the
        /// white image at index 2.
        /// </summary>
        private static ImageList Pieces(Color color)
        {
            ImageList list = new ImageList();
            list.ColorDepth = ColorDepth.Depth32Bit;
            for (int i = 0; i < 6; i++)
            {
                Bitmap image = new Bitmap(43, 44);
                using (Graphics g = Graphics.FromImage(image))
                    g.Clear(Color.FromArgb(color.R, color.G, i * 40));
                list.Images.Add(image);
            }
            return list;
        }

        [Fact]
        public void ChessMoveTextFollowsFormCoordinates()
        {
            // Column 5 is file f and row 6 from the top is rank 2, so (5, 6) is f2 and (5, 4) is
            // f4.
            Assert.Equal("f2f4", new ChessMove(new BoardPosition(5, 6), new BoardPosition(5, 4)).ToString());

            ChessMove promotion = new ChessMove("e7e8q");
            // e7 is column 4 and row 1 counted down from rank 8.
            Assert.Equal(new BoardPosition(4, 1), promotion.CurrentPosition);
            Assert.Equal("e7e8q", promotion.ToString());
        }

        [Fact]
        public void GetLetterReadsThePrintedBoard()
        {
            string board = StartBoard();
            // Column and row count from a8: (0, 0) is a8, (4, 7) is e1, (3, 1) is d7 and (4, 4)
            // the empty e4.
            Assert.Equal('r', BoardDrawer.GetLetter(0, 0, board));
            Assert.Equal('K', BoardDrawer.GetLetter(4, 7, board));
            Assert.Equal('p', BoardDrawer.GetLetter(3, 1, board));
            Assert.Equal(' ', BoardDrawer.GetLetter(4, 4, board));
        }

        [Fact]
        public void PaintBoardDrawsSkinPiecesAndSelection()
        {
            BoardDrawer drawer = new BoardDrawer();
            drawer.WhiteImages = Pieces(Color.White);
            drawer.BlackImages = Pieces(Color.Black);
            drawer.SkinEngine.CurrentSkin = drawer.SkinEngine.Skins[1];
            drawer.SelectedPosition = new BoardPosition(4, 4);
            Skin skin = drawer.SkinEngine.CurrentSkin;

            // At 240 pixels each square is 30 wide, so 15, 75 is the centre of a6 and 45, 75 that
            // of b6.
            Bitmap bitmap = new Bitmap(240, 240);
            using (Graphics g = Graphics.FromImage(bitmap))
                drawer.PaintBoard(g, 0, 0, 240, 240, StartBoard());

            Assert.Equal(skin.LightSquares.ToArgb(), bitmap.GetPixel(15, 75).ToArgb());
            Assert.Equal(skin.DarkSquares.ToArgb(), bitmap.GetPixel(45, 75).ToArgb());
            // The selected e4 covers pixels 120 to 149. Pixel 121 near its edge shows the
            // selection colour, while its centre at 135 keeps the light square colour.
            Assert.Equal(skin.Selection.ToArgb(), bitmap.GetPixel(121, 135).ToArgb());
            Assert.Equal(skin.LightSquares.ToArgb(), bitmap.GetPixel(135, 135).ToArgb());
            // a8 holds a black rook, e1 the white king
            Assert.Equal(Color.FromArgb(0, 0, BoardDrawer.PieceOrder.IndexOf('r') * 40).ToArgb(), bitmap.GetPixel(15, 15).ToArgb());
            Assert.Equal(Color.FromArgb(255, 255, BoardDrawer.PieceOrder.IndexOf('k') * 40).ToArgb(), bitmap.GetPixel(135, 225).ToArgb());
        }

        [Fact]
        public void HumanPlayerRaisesItsEvents()
        {
            HumanChessPlayer player = new HumanChessPlayer(PieceColor.White);
            string heard = "";
            // Each handler appends to heard, so the final string also checks the order in which
            // the events were raised.
            player.OnPlay += delegate(IGameStateForPlayer state) { heard += "play "; };
            player.OnOtherPlayerMovePerformed += delegate(IPlayer other, IMove move) { heard += move + " "; };
            player.OnInvalidMove += delegate(IMove move) { heard += "invalid " + move + " "; };
            player.OnGameOver += delegate(bool winner) { heard += "over " + winner; };

            player.Play(null);
            player.MovedPerformed(null, new ChessMove("e7e5"));
            player.InvalidMove(new ChessMove("e2e5"));
            player.GameOver(true);

            Assert.Equal("play e7e5 invalid e2e5 over True", heard);
        }

        [Fact]
        public void SmartPlayerAnswersAMove()
        {
            SmartChessPlayer black = new SmartChessPlayer(PieceColor.Black);
            ManualResetEvent answered = new ManualResetEvent(false);
            string answer = null;
            black.OnPerformMove += delegate(IPlayer player, IMove move)
            {
                answer = move.ToString();
                answered.Set();
            };

            // Black is first told of white's e2e4 and then asked to play; its answer comes through
            // OnPerformMove and is waited for up to 20 seconds.
            black.MovedPerformed(null, new ChessMove("e2e4"));
            black.Play(null);

            Assert.True(answered.WaitOne(20000));
            ChessEngine engine = new ChessEngine(new Output());
            engine.Force();
            engine.UserMove("e2e4");
            // UserMove throws on a move that is not legal, so replaying the answer after e2e4
            // checks that black's reply is legal.
            engine.UserMove(answer);
        }

        [Fact]
        public void SoundStorageFindsSoundsByName()
        {
            SoundStorage storage = new SoundStorage();
            storage.AddSound("move", "002_move.wav", false);

            // A known name gives an entry whose file is found on disk; an unknown name gives null.
            Assert.True(File.Exists(storage["move"].FileName));
            Assert.Null(storage["win"]);
        }

        [Fact]
        public void TwoTapsPlayAMove()
        {
            Form1 form = new Form1();
            // The load handler is called directly, as the form is never shown.
            Call(form, "Form1_Load", form, EventArgs.Empty);
            try
            {
                foreach (int row in new int[] { 6, 4 })
                    Call(form, "pictureBox1_MouseUp", form, new MouseEventArgs(MouseButtons.Left, 1, 4 * 28 + 14, row * 28 + 14, 0));

                ChessEngine engine = (ChessEngine)Field(form, "MyChessEngine");
                Assert.Equal("rnbqkbnr/pppppppp/8/8/4P3/8/PPPP1PPP/RNBQKBNR b KQkq e3 0 1", engine.SavePos());
            }
            finally
            {
                form.Dispose();
            }
        }

        [Fact]
        public void SkinSelectorMakesTheChosenSkinCurrent()
        {
            SkinEngine skins = new SkinEngine();
            SkinSelector dialog = new SkinSelector(skins);
            ((ListBox)Field(dialog, "SkinList")).SelectedIndex = 2;
            Call(dialog, "OkButton_Click", dialog, EventArgs.Empty);
            Assert.Same(skins.Skins[2], skins.CurrentSkin);
        }

        [Fact]
        public void PromotionGivesTheTappedPiece()
        {
            ImageList list = Pieces(Color.White);
            // With no tap the dialog already offers the queen.
            Assert.Equal("q", new Promotion(list).SelectedType);

            Promotion dialog = new Promotion(list);
            PictureBox[] pieces = (PictureBox[])Field(dialog, "Pieces");
            // The handler works out the piece from the picture box it is sent; the second one
            // gives the rook.
            Call(dialog, "Piece_Click", pieces[1], EventArgs.Empty);
            Assert.Equal("r", dialog.SelectedType);
        }
    }
}
