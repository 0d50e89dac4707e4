using System;

namespace BoardEngine
{
	/// <summary>
	/// A square of the board: X the column from the left, Y the row from the top.
	/// </summary>
	public class BoardPosition
	{
		private int x,y;

		public BoardPosition(int x,int y)
		{
			this.x=x;
			this.y=y;
		}

		public int X
		{
			get
			{
				return x;
			}
		}

		public int Y
		{
			get
			{
				return y;
			}
		}

		public override bool Equals(object obj)
		{
			BoardPosition other=obj as BoardPosition;
			return other!=null && other.x==x && other.y==y;
		}

		public override int GetHashCode()
		{
			return y*8+x;
		}
	}
}
