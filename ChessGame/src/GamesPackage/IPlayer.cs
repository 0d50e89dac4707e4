using System;

namespace GamesPackage
{
	public delegate void PerformMove(IPlayer player,IMove move);
	public delegate void PlayDelegate(IGameStateForPlayer gamestate);
	public delegate void InvalidMoveDelegate(IMove move);
	public delegate void GameOverDelegate(bool winner);

	/// <summary>
	/// A move of a turn-based game.
	/// </summary>
	public interface IMove
	{
	}

	/// <summary>
	/// What a player is shown of the game when it is its turn.
	/// </summary>
	public interface IGameStateForPlayer
	{
	}

	/// <summary>
	/// A player of a turn-based game: told of the game's events, it hands its own moves over
	/// through OnPerformMove.
	/// </summary>
	public interface IPlayer
	{
		void InvalidMove(IMove move);
		void GameOver(bool winner);
		void GameHalted(Exception cause);
		void MovedPerformed(IPlayer player,IMove move);
		void Play(IGameStateForPlayer info);
		event PerformMove OnPerformMove;
	}
}
