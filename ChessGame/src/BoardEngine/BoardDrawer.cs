using System;
using System.Drawing;
using System.Windows.Forms;

namespace BoardEngine
{
	/// <summary>
	/// Draws the board that the engine prints: a frame line, eight rows such as " |rnbqkbnr|" from
	/// the top, then a score line. Upper case letters are white pieces, lower case black.
	/// </summary>
	public class BoardDrawer
	{
		/// <summary>
		/// The order of the piece images in WhiteImages and BlackImages.
		/// </summary>
		public const string PieceOrder="pnbrqk";

		public ImageList WhiteImages;
		public ImageList BlackImages;
		public BoardPosition SelectedPosition;
		public SkinEngine SkinEngine=new SkinEngine();

		public void PaintBoard(Graphics g,int x,int y,int width,int height,string board)
		{
			int cellWidth=width/8;
			int cellHeight=height/8;
			Skin skin=SkinEngine.CurrentSkin;

			for (int row=0;row<8;row++)
			{
				for (int column=0;column<8;column++)
				{
					Rectangle cell=new Rectangle(x+column*cellWidth,y+row*cellHeight,cellWidth,cellHeight);
					using (SolidBrush brush=new SolidBrush((row+column)%2==0?skin.LightSquares:skin.DarkSquares))
						g.FillRectangle(brush,cell);

					char letter=GetLetter(column,row,board);
					if (letter!=' ')
					{
						ImageList images=Char.IsUpper(letter)?WhiteImages:BlackImages;
						g.DrawImage(images.Images[PieceOrder.IndexOf(Char.ToLower(letter))],cell);
					}
				}
			}

			if (SelectedPosition!=null)
			{
				using (Pen pen=new Pen(skin.Selection,2))
					g.DrawRectangle(pen,x+SelectedPosition.X*cellWidth+1,y+SelectedPosition.Y*cellHeight+1,cellWidth-2,cellHeight-2);
			}
		}

		/// <summary>
		/// The letter on a square of the printed board, ' ' for an empty square.
		/// </summary>
		public static char GetLetter(int x,int y,string board)
		{
			return board.Split('\n')[y+1][x+2];
		}
	}
}
