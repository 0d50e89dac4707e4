using System;
using BoardEngine;
using GamesPackage;

namespace PocketChessLib
{
	/// <summary>
	/// A move between two board positions, x 0..7 the files a..h and y 0..7 the ranks 8..1. Its
	/// text is the engine's, such as "e2e4" or "e7e8q".
	/// </summary>
	public class ChessMove:IMove
	{
		private BoardPosition from,to;
		private string promotion="";

		public ChessMove(BoardPosition from,BoardPosition to)
		{
			this.from=from;
			this.to=to;
		}

		public ChessMove(string move)
		{
			from=Position(move.Substring(0,2));
			to=Position(move.Substring(2,2));
			if (move.Length>4)
				promotion=move.Substring(4,1);
		}

		public BoardPosition CurrentPosition
		{
			get
			{
				return from;
			}
		}

		private static BoardPosition Position(string square)
		{
			return new BoardPosition(square[0]-'a','8'-square[1]);
		}

		private static string Square(BoardPosition position)
		{
			return ""+(char)('a'+position.X)+(char)('8'-position.Y);
		}

		public override string ToString()
		{
			return Square(from)+Square(to)+promotion;
		}
	}
}
