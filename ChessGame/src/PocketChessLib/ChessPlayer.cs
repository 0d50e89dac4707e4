using System;
using GamesPackage;

namespace PocketChessLib
{
	public enum PieceColor
	{
		White,
		Black
	}

	/// <summary>
	/// A player of one colour in a chess game.
	/// </summary>
	public interface ChessPlayer:IPlayer
	{
		PieceColor Color
		{
			get;
			set;
		}
	}

	/// <summary>
	/// A player moved by a person: every call of the game is raised as an event for the window to
	/// handle.
	/// </summary>
	public class HumanChessPlayer:ChessPlayer
	{
		private PieceColor _Color;

		public event PlayDelegate OnPlay;
		public event PerformMove OnOtherPlayerMovePerformed;
		public event InvalidMoveDelegate OnInvalidMove;
		public event GameOverDelegate OnGameOver;
		public event PerformMove OnPerformMove;

		public HumanChessPlayer(PieceColor color)
		{
			_Color=color;
		}

		public void InvalidMove(IMove move)
		{
			if (OnInvalidMove!=null)
				OnInvalidMove(move);
		}
		public void GameOver(bool winner)
		{
			if (OnGameOver!=null)
				OnGameOver(winner);
		}
		public void GameHalted(Exception cause)
		{
		}
		public void MovedPerformed(IPlayer player,IMove move)
		{
			if (OnOtherPlayerMovePerformed!=null)
				OnOtherPlayerMovePerformed(player,move);
		}
		public void Play(IGameStateForPlayer info)
		{
			if (OnPlay!=null)
				OnPlay(info);
		}
		public PieceColor Color
		{
			get
			{
				return _Color;
			}
			set
			{
				_Color=value;
			}
		}
	}
}
