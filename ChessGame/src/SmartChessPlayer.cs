/*
 * Wraps a private engine instance as a player. The opponent's moves go in through MovedPerformed,
 * Play starts the engine search, and the engine's move output is raised as OnPerformMove. The
 * constructor resets the engine with New and Force before any of these calls.
 */
using System;

using BoardEngine;
using PocketChessLib;
using GamesPackage;
namespace ChessGame
{


	
	
	/// <summary>
	/// A basic chess player that uses the chess engine to play
	/// </summary>
	public class SmartChessPlayer:ChessPlayer,IPlayer
	{
		private GalteBex.Chess.Main.ChessEngine MyChessEngine;
		private GalteBex.Chess.Main.Output MyOutput;
		private PieceColor _Color;
		public SmartChessPlayer(PieceColor color)
		{
			_Color=color;
			MyOutput=new GalteBex.Chess.Main.Output();
			
			MyChessEngine=new GalteBex.Chess.Main.ChessEngine(MyOutput);
			MyOutput.OnNewOutput+=new GalteBex.Chess.Main.LogDelegate(MyOutput_OnNewOutput);

			//new game
			MyChessEngine.New();
			MyChessEngine.Force();
		}

		public void InvalidMove(IMove move)
		{
		}
		public void GameOver(bool winner)
		{
		}
		public void GameHalted(Exception cause)
		{
		}
		public void MovedPerformed(IPlayer player, IMove move)
		{
			ChessMove cm=(ChessMove) move;
			MyChessEngine.UserMove(cm.ToString());
		}
		public void Play(IGameStateForPlayer info)
		{
			MyChessEngine.Go();
		}
		
		public event GamesPackage.PerformMove OnPerformMove;

		private void MyOutput_OnNewOutput(string s)
		{			
			// Engine lines look like "move e2e4", and the second space-separated token becomes the
			// ChessMove. Output is dropped when no handler is attached.
			if (s.StartsWith("move") && OnPerformMove!=null)
			{
				//performing a move
				OnPerformMove(this,new ChessMove(s.Split(' ')[1]));
			}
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
