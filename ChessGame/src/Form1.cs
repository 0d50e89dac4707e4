/*
 * Runs a chess game in a form. Mouse clicks on the board picture become moves for one engine, and
 * the engine's text output drives turns, sounds and game-over messages. Form1_Load builds the
 * bitmap, sounds, engine and drawer before StartGame, and RepaintBoard and the sound calls depend
 * on that order. CurrentPlayer, LastSelectedPosition, currentboard and CurrentPieceCount are
 * shared by the click path and the engine-output path. The wp and bp fields decide which side the
 * engine moves, and a half-second timer repaints whenever the output path sets refresh.
 */
namespace ChessGame
{
	using System;
	using System.Drawing;
	using System.Collections;
	using System.ComponentModel;
	using System.Windows.Forms;
	using System.Resources;
	using GalteBex.Chess.Main;
	using SoundPPCLibray;

	using PocketChessLib;
	using GamesPackage;
	using BoardEngine;
	/// <summary>
	/// Summary description for Form1.
	/// </summary>
	public class Form1 : System.Windows.Forms.Form
	{
		private System.Windows.Forms.MainMenu mainMenu1;
		private BoardDrawer bdrawer;		
		private ChessPlayer WhitePlayer,BlackPlayer;
		

		private enum PlayerType
		{
			Human,
			PocketPC
		}
		private System.Windows.Forms.MainMenu ChessMainMenu;
		private System.Windows.Forms.MenuItem menuItem1;
		private System.Windows.Forms.MenuItem menuItem4;
		private System.Windows.Forms.MenuItem RestartMenuItem;
		private System.Windows.Forms.MenuItem CloseMenuItem;
		private System.Windows.Forms.MenuItem AboutMenuItem;
		private System.Windows.Forms.PictureBox BoardPictureBox;
		private int CellHeight,CellWidth;
		public static SoundPPCLibray.SoundStorage SoundS;
		public SoundPPCLibray.MySound currentSound;
		private System.Windows.Forms.MenuItem menuItem2;
		private System.Windows.Forms.MenuItem menuItem3;
		private System.Windows.Forms.PictureBox pictureBox1;
		private System.Windows.Forms.PictureBox pictureBox2;
		
		//engine
		private GalteBex.Chess.Main.ChessEngine MyChessEngine;
		private Output MyOutput=new Output();

		private System.Windows.Forms.ImageList BlackPieces;
		private System.Windows.Forms.ImageList WhitePieces;
		private System.Windows.Forms.MenuItem menuItem5;
		private System.Windows.Forms.MenuItem menuItem6;
		private System.Windows.Forms.MenuItem menuItem7;
		private System.Windows.Forms.MenuItem HumanVsPocket;
		private System.Windows.Forms.MenuItem PocketVsHuman;
		private System.Windows.Forms.MenuItem HumanVsHumanSelector;
		private System.Windows.Forms.MenuItem menuItem8;
		private System.Windows.Forms.MenuItem PlaySoundsMenuItem;
		private System.Windows.Forms.MenuItem EasyMenuItem;
		private System.Windows.Forms.MenuItem AverageMenuItem;
		private System.Windows.Forms.MenuItem HardMenuItem;
		private System.Windows.Forms.TextBox log;
		private System.Windows.Forms.MenuItem HowToPlayMenuItem;
		/// <summary>
		/// Origin square for the next move. StartGame resets it to the same (5,6), and every click
		/// is compared against it.
		/// </summary>
		private BoardPosition LastSelectedPosition=new BoardPosition(5,6);
		/// <summary>
		/// Offscreen image that RepaintBoard draws into. It stays null until Form1_Load creates it,
		/// so nothing may repaint before the load handler runs.
		/// </summary>
		private Bitmap bitmap=null;
		/// <summary>
		/// Engine board text that BoardDrawer.GetLetter reads to find the piece on a square.
		/// Lowercase letters are black and uppercase letters are white.
		/// </summary>
		private string currentboard="";
		private Timer timer;
		private bool lastMoveOk;
		private ChessMove myMove;
		private Rectangle rect;
		/// <summary>
		/// Letter count of the last board text. A drop after a move means a capture and selects the
		/// eat sound.
		/// </summary>
		private int CurrentPieceCount;
		/// <summary>
		/// Set by the engine-output handler so the next timer tick repaints once. It starts true so
		/// the first tick paints.
		/// </summary>
		private bool refresh=true;
		private System.Collections.Queue logQueue=new System.Collections.Queue();
		private System.Windows.Forms.ImageList list;
		private ChessPlayer CurrentPlayer;
		/// <summary>
		/// Which side the engine plays. Both default to Human, the first enum member, which matches
		/// the checked Human vs Human menu item.
		/// </summary>
		private PlayerType wp,bp;

	

		public Form1()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// Cells are the picture box size divided by 8 in whole pixels. A 230-pixel box gives
			// 28, so the 8 cells cover 224 pixels and a click at x=229 maps to column 8, which the
			// click handler rejects.
			rect=new Rectangle(0,0,BoardPictureBox.Width,BoardPictureBox.Height);
			CellWidth=BoardPictureBox.Width/8;
			CellHeight=BoardPictureBox.Height/8;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			base.Dispose( disposing );
			SoundS.Dispose();
			SoundPPCLibray.SoundStorage.SoundPlayer.Dispose();
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(Form1));
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.ChessMainMenu = new System.Windows.Forms.MainMenu();
			this.menuItem1 = new System.Windows.Forms.MenuItem();
			this.RestartMenuItem = new System.Windows.Forms.MenuItem();
			this.menuItem2 = new System.Windows.Forms.MenuItem();
			this.CloseMenuItem = new System.Windows.Forms.MenuItem();
			this.menuItem5 = new System.Windows.Forms.MenuItem();
			this.menuItem6 = new System.Windows.Forms.MenuItem();
			this.HumanVsPocket = new System.Windows.Forms.MenuItem();
			this.PocketVsHuman = new System.Windows.Forms.MenuItem();
			this.HumanVsHumanSelector = new System.Windows.Forms.MenuItem();
			this.menuItem8 = new System.Windows.Forms.MenuItem();
			this.EasyMenuItem = new System.Windows.Forms.MenuItem();
			this.AverageMenuItem = new System.Windows.Forms.MenuItem();
			this.HardMenuItem = new System.Windows.Forms.MenuItem();
			this.PlaySoundsMenuItem = new System.Windows.Forms.MenuItem();
			this.menuItem7 = new System.Windows.Forms.MenuItem();
			this.menuItem3 = new System.Windows.Forms.MenuItem();
			this.menuItem4 = new System.Windows.Forms.MenuItem();
			this.AboutMenuItem = new System.Windows.Forms.MenuItem();
			this.HowToPlayMenuItem = new System.Windows.Forms.MenuItem();
			this.BoardPictureBox = new System.Windows.Forms.PictureBox();
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.pictureBox2 = new System.Windows.Forms.PictureBox();
			this.BlackPieces = new System.Windows.Forms.ImageList();
			this.WhitePieces = new System.Windows.Forms.ImageList();
			this.log = new System.Windows.Forms.TextBox();
			// 
			// ChessMainMenu
			// 
			this.ChessMainMenu.MenuItems.Add(this.menuItem1);
			this.ChessMainMenu.MenuItems.Add(this.menuItem5);
			this.ChessMainMenu.MenuItems.Add(this.menuItem4);
			// 
			// menuItem1
			// 
			this.menuItem1.MenuItems.Add(this.RestartMenuItem);
			this.menuItem1.MenuItems.Add(this.menuItem2);
			this.menuItem1.MenuItems.Add(this.CloseMenuItem);
			this.menuItem1.Text = "Game";
			this.menuItem1.Click += new System.EventHandler(this.menuItem1_Click);
			// 
			// RestartMenuItem
			// 
			this.RestartMenuItem.Text = "Restart";
			this.RestartMenuItem.Click += new System.EventHandler(this.RestartMenuItem_Click);
			// 
			// menuItem2
			// 
			this.menuItem2.Text = "-";
			// 
			// CloseMenuItem
			// 
			this.CloseMenuItem.Text = "Close";
			this.CloseMenuItem.Click += new System.EventHandler(this.CloseMenuItem_Click);
			// 
			// menuItem5
			// 
			this.menuItem5.MenuItems.Add(this.menuItem6);
			this.menuItem5.MenuItems.Add(this.menuItem8);
			this.menuItem5.MenuItems.Add(this.PlaySoundsMenuItem);
			this.menuItem5.MenuItems.Add(this.menuItem7);
			this.menuItem5.MenuItems.Add(this.menuItem3);
			this.menuItem5.Text = "Options";
			// 
			// menuItem6
			// 
			this.menuItem6.MenuItems.Add(this.HumanVsPocket);
			this.menuItem6.MenuItems.Add(this.PocketVsHuman);
			this.menuItem6.MenuItems.Add(this.HumanVsHumanSelector);
			this.menuItem6.Text = "Game Mode";
			// 
			// HumanVsPocket
			// 
			this.HumanVsPocket.Text = "Human vs Pocket";
			this.HumanVsPocket.Click += new System.EventHandler(this.HumanVsPocket_Click);
			// 
			// PocketVsHuman
			// 
			this.PocketVsHuman.Text = "Pocket vs Human";
			this.PocketVsHuman.Click += new System.EventHandler(this.PocketVsHuman_Click);
			// 
			// HumanVsHumanSelector
			// 
			this.HumanVsHumanSelector.Checked = true;
			this.HumanVsHumanSelector.Text = "Human vs Human";
			this.HumanVsHumanSelector.Click += new System.EventHandler(this.HumanVsHumanSelector_Click);
			// 
			// menuItem8
			// 
			this.menuItem8.MenuItems.Add(this.EasyMenuItem);
			this.menuItem8.MenuItems.Add(this.AverageMenuItem);
			this.menuItem8.MenuItems.Add(this.HardMenuItem);
			this.menuItem8.Text = "Level";
			// 
			// EasyMenuItem
			// 
			this.EasyMenuItem.Checked = true;
			this.EasyMenuItem.Text = "Easy";
			this.EasyMenuItem.Click += new System.EventHandler(this.EasyGameItem_Click);
			// 
			// AverageMenuItem
			// 
			this.AverageMenuItem.Text = "Average";
			this.AverageMenuItem.Click += new System.EventHandler(this.AverageGameItem_Click);
			// 
			// HardMenuItem
			// 
			this.HardMenuItem.Text = "Hard";
			this.HardMenuItem.Click += new System.EventHandler(this.HardGameItem_Click);
			// 
			// PlaySoundsMenuItem
			// 
			this.PlaySoundsMenuItem.Checked = true;
			this.PlaySoundsMenuItem.Text = "Play Sounds";
			this.PlaySoundsMenuItem.Click += new System.EventHandler(this.PlaySoundsMenuItem_Click);
			// 
			// menuItem7
			// 
			this.menuItem7.Text = "-";
			// 
			// menuItem3
			// 
			this.menuItem3.Text = "Change Skin ...";
			this.menuItem3.Click += new System.EventHandler(this.menuItem3_Click);
			// 
			// menuItem4
			// 
			this.menuItem4.MenuItems.Add(this.AboutMenuItem);
			this.menuItem4.MenuItems.Add(this.HowToPlayMenuItem);
			this.menuItem4.Text = "Help";
			// 
			// AboutMenuItem
			// 
			this.AboutMenuItem.Text = "About";
			this.AboutMenuItem.Click += new System.EventHandler(this.AboutMenuItem_Click);
			// 
			// HowToPlayMenuItem
			// 
			this.HowToPlayMenuItem.Text = "How to Play";
			this.HowToPlayMenuItem.Click += new System.EventHandler(this.HowToPlayMenuItem_Click);
			// 
			// BoardPictureBox
			// 
			this.BoardPictureBox.Size = new System.Drawing.Size(230, 230);
			this.BoardPictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			// 
			// pictureBox1
			// 
			this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
			this.pictureBox1.Location = new System.Drawing.Point(230, 0);
			this.pictureBox1.Size = new System.Drawing.Size(10, 232);
			this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			// 
			// pictureBox2
			// 
			this.pictureBox2.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox2.Image")));
			this.pictureBox2.Location = new System.Drawing.Point(0, 230);
			this.pictureBox2.Size = new System.Drawing.Size(230, 10);
			this.pictureBox2.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			// 
			// BlackPieces
			// 
			this.BlackPieces.Images.Add(((System.Drawing.Image)(resources.GetObject("resource"))));
			this.BlackPieces.Images.Add(((System.Drawing.Image)(resources.GetObject("resource1"))));
			this.BlackPieces.Images.Add(((System.Drawing.Image)(resources.GetObject("resource2"))));
			this.BlackPieces.Images.Add(((System.Drawing.Image)(resources.GetObject("resource3"))));
			this.BlackPieces.Images.Add(((System.Drawing.Image)(resources.GetObject("resource4"))));
			this.BlackPieces.Images.Add(((System.Drawing.Image)(resources.GetObject("resource5"))));
			this.BlackPieces.ImageSize = new System.Drawing.Size(43, 44);
			// 
			// WhitePieces
			// 
			this.WhitePieces.Images.Add(((System.Drawing.Image)(resources.GetObject("resource6"))));
			this.WhitePieces.Images.Add(((System.Drawing.Image)(resources.GetObject("resource7"))));
			this.WhitePieces.Images.Add(((System.Drawing.Image)(resources.GetObject("resource8"))));
			this.WhitePieces.Images.Add(((System.Drawing.Image)(resources.GetObject("resource9"))));
			this.WhitePieces.Images.Add(((System.Drawing.Image)(resources.GetObject("resource10"))));
			this.WhitePieces.Images.Add(((System.Drawing.Image)(resources.GetObject("resource11"))));
			this.WhitePieces.ImageSize = new System.Drawing.Size(43, 44);
			// 
			// log
			// 
			this.log.BackColor = System.Drawing.Color.White;
			this.log.Font = new System.Drawing.Font("Microsoft Sans Serif", 7F, System.Drawing.FontStyle.Regular);
			this.log.Location = new System.Drawing.Point(0, 240);
			this.log.Multiline = true;
			this.log.ReadOnly = true;
			this.log.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.log.Size = new System.Drawing.Size(242, 30);
			this.log.Text = "Pocket Chess ";
			this.log.TextChanged += new System.EventHandler(this.log_TextChanged);
			// 
			// Form1
			// 
			this.Controls.Add(this.log);
			this.Controls.Add(this.pictureBox2);
			this.Controls.Add(this.pictureBox1);
			this.Controls.Add(this.BoardPictureBox);
			this.Menu = this.ChessMainMenu;
			this.Text = "Chess";
			this.Click += new System.EventHandler(this.Form1_Click);
			this.Closing += new System.ComponentModel.CancelEventHandler(this.Form1_Closing);
			this.Load += new System.EventHandler(this.Form1_Load);

		}
		#endregion

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[MTAThread]
		static void Main() 
		{
			// Any exception that escapes the message loop ends the application instead of being
			// shown.
			try
			{
				System.Windows.Forms.Application.Run(new Form1());
			}
			catch
			{
				System.Windows.Forms.Application.Exit();
			}
		}

	
		private void RepaintBoard()
		{
			
			// Reuses the one bitmap on every call. The graphics object is disposed before the
			// image is handed to the picture box.
			Graphics g=Graphics.FromImage(bitmap);
			
			bdrawer.PaintBoard(g,0,0,BoardPictureBox.Width,BoardPictureBox.Height,MyChessEngine.Print());
			g.Dispose();
			BoardPictureBox.Image=bitmap;
		}

		private void Form1_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			SoundS.Dispose();
			SoundPPCLibray.SoundStorage.SoundPlayer.Dispose();
			MyChessEngine.Dispose();
			// Closing goes on, so Application.Run returns and the program ends. The sound objects
			// and the engine are already disposed at that point.
			
		}

	
		//********************************
		private void StartGame(PlayerType white,PlayerType black)
		{
			// Resets the selection to the same square as the field initializer, so each game
			// starts with identical click state.
			LastSelectedPosition=new BoardPosition(5,6);

			// Both sides are HumanChessPlayer objects whatever the mode. Engine moves arrive
			// through MyOutput_OnNewOutput and the wp/bp checks in the OnPlay handlers.
			BlackPlayer=new HumanChessPlayer(PieceColor.Black);
			WhitePlayer=new HumanChessPlayer(PieceColor.White);							


			((HumanChessPlayer) BlackPlayer).OnPlay+=new PlayDelegate(BlackPlayer_OnPlay);
			((HumanChessPlayer) BlackPlayer).OnOtherPlayerMovePerformed+=new PerformMove(BlackPlayer_OnOtherPlayerMovePerformed);
			((HumanChessPlayer) BlackPlayer).OnInvalidMove+=new InvalidMoveDelegate(BlackPlayer_OnInvalidMove);
			((HumanChessPlayer) BlackPlayer).OnGameOver+=new GameOverDelegate(BlackPlayer_OnGameOver);
			

			((HumanChessPlayer) WhitePlayer).OnPlay+=new PlayDelegate(WhitePlayer_OnPlay);
			((HumanChessPlayer) WhitePlayer).OnOtherPlayerMovePerformed+=new PerformMove(WhitePlayer_OnOtherPlayerMovePerformed);
			((HumanChessPlayer) WhitePlayer).OnInvalidMove+=new InvalidMoveDelegate(WhitePlayer_OnInvalidMove);
			((HumanChessPlayer) WhitePlayer).OnGameOver+=new GameOverDelegate(WhitePlayer_OnGameOver);

			bdrawer.SelectedPosition=LastSelectedPosition;

			// New then Force reset the engine before its board text is cached, so currentboard and
			// CurrentPieceCount match the fresh position.
			MyChessEngine.New();
			MyChessEngine.Force();
			currentboard=MyChessEngine.Print();
			CurrentPieceCount=PieceCount(currentboard);
		

			// White moves first. Calling WhitePlayer_OnPlay directly makes the engine Go at once
			// when wp is PocketPC.
			CurrentPlayer=WhitePlayer;
			WhitePlayer_OnPlay(null);
			RepaintBoard();
		}

		private void Form1_Load(object sender, System.EventArgs e)
		{			
			
			//preview splash image
			Splash spl = new Splash();
			// The splash is modal, so the rest of the setup waits until it closes.
			spl.ShowDialog();			

			rect=new Rectangle(0,0,240,240);
			bitmap=new Bitmap(240,240);
			Graphics g=Graphics.FromImage(bitmap);
			g.FillRectangle(new SolidBrush(Color.White),rect);
			// Clicks land on the board picture box, not the form, so its MouseUp is forwarded
			// through pictureBox1_MouseUp to Form1_MouseUp.
			BoardPictureBox.MouseUp+=new MouseEventHandler(pictureBox1_MouseUp);
			InitSounds();
			MinimizeBox=false;
			// The output handler must be attached before StartGame, because its Go call can make
			// the engine report a move.
			MyOutput.OnNewOutput+=new LogDelegate(MyOutput_OnNewOutput);
			MyChessEngine=new ChessEngine(MyOutput);
			bdrawer=new BoardDrawer();
			bdrawer.WhiteImages=WhitePieces;
			bdrawer.BlackImages=BlackPieces;
			// The engine, drawer and piece images must exist before StartGame, which resets the
			// engine and repaints.
			StartGame(PlayerType.Human,PlayerType.PocketPC);			
			//timer stuff
			timer=new Timer();
			timer.Interval=500;
			timer.Tick+=new EventHandler(timer_Tick);			
			timer.Enabled=true;
			GC.Collect();
		}

		private void InitSounds()
		{
			// Sounds are looked up later by the keys given here, such as SoundS["eat"]. The static
			// SoundPlayer created below is what every Play call and the mute toggle use.
			SoundS = new SoundPPCLibray.SoundStorage();
			
			// Here we add some sound to our storage
			SoundS.AddSound("select", "001_select_figure.wav", false);
			SoundS.AddSound("move", "002_move.wav", false);
			SoundS.AddSound("eat", "003_eat_a_figure.wav", false);
			SoundS.AddSound("check", "004_check.wav", false);
			SoundS.AddSound("checkmate", "005_mate_(game_over).wav", false);
			SoundS.AddSound("win", "006_win_game.wav", false);
            
			SoundStorage.SoundPlayer = new SoundPlayer();	
		}

			
		

		private void Form1_Click(object sender, System.EventArgs e)
		{
			
		}

		private void Form1_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			// Pixels map to cells by integer division: with 28-pixel cells, a click at (100, 60)
			// becomes column 3, row 2.
			int xposition=e.X/CellWidth;
			int yposition=e.Y/CellHeight;

			//checking
			if (xposition>7 || yposition>7)
				return;
			
			// Clicking the already selected square does nothing, so a repeated click is never read
			// as a zero-length move.
			BoardPosition nextposition=new BoardPosition(xposition,yposition);
			
			//click in the same peace
			if (nextposition.Equals(LastSelectedPosition))
				return;
			

			//auxiliars
			char letterNextPosition=BoardDrawer.GetLetter(xposition,yposition,currentboard);
			// A click on one of the mover's own pieces only changes the selection. The
			// empty-square check is needed because GetColorbyLetterColor reports a space as White.
			PieceColor colorfigure=GetColorbyLetterColor(letterNextPosition);

			//selecting a player token
			if (letterNextPosition!=' ' && colorfigure==CurrentPlayer.Color)
			{
				//select
				SoundPPCLibray.SoundStorage.SoundPlayer.Play(SoundS["select"]);
				lastMoveOk=true;
				myMove=null;
			}
			else
			{

				// Any other click is the destination of a move from the last selected square.
				char letterOldPosition=BoardDrawer.GetLetter(LastSelectedPosition.X,LastSelectedPosition.Y,currentboard);
				string tokenType="";
				if (letterOldPosition=='p' || letterOldPosition=='P')
				{
					// A black pawn 'p' reaching row 7 or a white pawn 'P' reaching row 0 promotes.
					// The dialog's chosen type is appended to the move text, and list is cleared
					// so the next click has no pending promotion.
					if (letterOldPosition=='p' && yposition==7)
						list=BlackPieces;				
					else
						if (letterOldPosition=='P' && yposition==0)
							list=WhitePieces;

					if (list!=null)
					{
						Promotion dlg=new Promotion(list);
						//show the dialog
						dlg.ShowDialog();
						//get the selected type
						tokenType=dlg.SelectedType;
						list=null;
					}
				}	
				
			
				// The move counts as good unless the engine throws; an invalid-move handler can
				// also clear this flag.
				lastMoveOk=true;
				myMove=new ChessMove(LastSelectedPosition,nextposition);
				//perform the move
				try
				{
					// The engine rejects a move by throwing. The message is then shown and the
					// selection stays on the old square.
					MyChessEngine.UserMove(myMove.ToString()+tokenType);
				}
				catch(Exception er)
				{
					lastMoveOk=false;
					MessageBox.Show(er.Message);
				}
			}
			//get the current status
			
			currentboard=MyChessEngine.Print();
			// Board text and piece count are refreshed after either branch, so the next click
			// reads the current position.
			int oldcount=CurrentPieceCount;
			CurrentPieceCount=PieceCount(currentboard);

			if (lastMoveOk)
			{
				// After a select or an accepted move, the clicked square becomes the origin for
				// the next click.
				bdrawer.SelectedPosition=nextposition;
				letterNextPosition=BoardDrawer.GetLetter(nextposition.X,nextposition.Y,currentboard);
				LastSelectedPosition=nextposition;
			}
			else
				myMove=null;		
			

			
			// Only an accepted move reaches this block, because a select leaves myMove null.
			if (lastMoveOk && myMove!=null)
			{
				
				currentSound=null;

				// For example, 32 letters before and 31 after means a capture, so eat plays
				// instead of move.
				if (oldcount>CurrentPieceCount )
					SoundPPCLibray.SoundStorage.SoundPlayer.Play(SoundS["eat"]);
				else
					SoundPPCLibray.SoundStorage.SoundPlayer.Play(SoundS["move"]);


				
				
				// Passing the turn calls the other side's OnPlay handler. That handler starts the
				// engine search if that side is PocketPC, and the engine's reply arrives through
				// MyOutput_OnNewOutput.
				if (CurrentPlayer.Color==PieceColor.White)				
					BlackPlayer_OnPlay(null);					
				else
					WhitePlayer_OnPlay(null);	
				CheckStatus();
			}				

			



			currentSound=null;
			RepaintBoard();
			GC.Collect();
		}
	
		
		/// <summary>
		/// Counts ASCII letters a–z and A–Z, so spaces and other characters are ignored; "rnbqkbnr"
		/// gives 8. Convert.ToByte throws OverflowException for any character above 255.
		/// </summary>
		private int PieceCount(string board)
		{
			int count=0;
			byte a=0;
			for (int i=0;i<board.Length;i++)
			{
				a=Convert.ToByte(board[i]);
				if ((a>=97 && a<=122) || (a>=65 && a<=90))
				{
					count++;
				}	
			}
			return count;
		}
		/// <summary>
		/// Lowercase ASCII letters are Black and every other character is White, including the
		/// space of an empty square, so callers check for ' ' first. For example, 'n' gives Black
		/// and 'N' gives White.
		/// </summary>
		private PieceColor GetColorbyLetterColor(char letter)
		{
			byte a=Convert.ToByte(letter);
			if (a>=97 && a<=122)
				return PieceColor.Black;
			else
				return PieceColor.White;

		}
		private void PrintMove(ChessMove move)
		{			
			PieceColor c=CurrentPlayer.Color;
		}



		//***********************
		public void CheckStatus()
		{
			// Plays the check sound when the engine's board reports InCheck after a move.
			if (MyChessEngine.myBoard.InCheck())
				SoundPPCLibray.SoundStorage.SoundPlayer.Play(SoundS["check"]);
		}

		/// <summary>
		/// Records Black as the mover. When the engine plays Black, it also starts the engine
		/// search, whose move arrives at MyOutput_OnNewOutput.
		/// </summary>
		private void BlackPlayer_OnPlay(IGameStateForPlayer gamestate)
		{
		
			CurrentPlayer=BlackPlayer;
			if (bp==PlayerType.PocketPC)			
				MyChessEngine.Go();			
		}

		/// <summary>
		/// Moves the selection back to the failed move's origin and clears lastMoveOk, which
		/// Form1_MouseUp reads to decide whether the move counts.
		/// </summary>
		private void BlackPlayer_OnInvalidMove(IMove move)
		{

			CurrentPlayer=BlackPlayer;
			ChessMove cm=(ChessMove) move;
			MoveFailed(cm);
			LastSelectedPosition=cm.CurrentPosition;
			bdrawer.SelectedPosition=LastSelectedPosition;
			lastMoveOk=false;
		}

		/// <summary>
		/// Reacts only to a win; a call with false shows nothing.
		/// </summary>
		private void BlackPlayer_OnGameOver(bool winner)
		{
			if (winner)
			{
				SoundPPCLibray.SoundStorage.SoundPlayer.Play(SoundS["checkmate"]);
				MessageBox.Show("Check Mate!");
				SoundPPCLibray.SoundStorage.SoundPlayer.Play(SoundS["win"]);
				MessageBox.Show("Blacks Wins!");
			}		
		
		}
		private void WhitePlayer_OnPlay(IGameStateForPlayer gamestate)
		{
			CurrentPlayer=WhitePlayer;
			if (wp==PlayerType.PocketPC)
				MyChessEngine.Go();
		}
		private void MoveFailed(ChessMove myMove)
		{
	
		}
		private void WhitePlayer_OnInvalidMove(IMove move)
		{
			CurrentPlayer=WhitePlayer;
			ChessMove cm=(ChessMove) move;
			MoveFailed(cm);
			LastSelectedPosition=cm.CurrentPosition;
			bdrawer.SelectedPosition=LastSelectedPosition;
			lastMoveOk=false;
		}
		private void WhitePlayer_OnGameOver(bool winner)
		{
			if (winner)
			{
				SoundPPCLibray.SoundStorage.SoundPlayer.Play(SoundS["checkmate"]);
				MessageBox.Show("Check Mate!");
				SoundPPCLibray.SoundStorage.SoundPlayer.Play(SoundS["win"]);
				MessageBox.Show("Whites Wins!");
			}
		
		}



		private void CloseMenuItem_Click(object sender, System.EventArgs e)
		{
			// Button2 makes No the default, so an accidental Enter keeps the game open.
			DialogResult dr=MessageBox.Show("Are you sure?","Exit",MessageBoxButtons.YesNo,MessageBoxIcon.Question,MessageBoxDefaultButton.Button2);
			if (dr==DialogResult.Yes)
				Close();
				
		}

		private void RestartMenuItem_Click(object sender, System.EventArgs e)
		{
			// On Yes, a new game starts under the current wp and bp mode.
			DialogResult dr=MessageBox.Show("The current game will be lost.\nAre you sure?","Restart the game",MessageBoxButtons.YesNo,MessageBoxIcon.Question,MessageBoxDefaultButton.Button2);
			if (dr==DialogResult.Yes)
				StartGame(wp,bp);
		}

		private void AboutMenuItem_Click(object sender, System.EventArgs e)
		{
			About ab=new About();
			ab.ShowDialog();
		}

		private void menuItem1_Click(object sender, System.EventArgs e)
		{
			
		}

		private void pictureBox1_ParentChanged(object sender, System.EventArgs e)
		{
		
		}

		private void pictureBox1_MouseUp(object sender, MouseEventArgs e)
		{
			Form1_MouseUp(sender,e);
		}

		private void menuItem3_Click(object sender, System.EventArgs e)
		{
			// The dialog works on the drawer's skin engine, so the board is repainted afterwards
			// to show the chosen skin.
			SkinSelector dlg=new SkinSelector(bdrawer.SkinEngine);
			dlg.ShowDialog();
			RepaintBoard();


		}

		/// <summary>
		/// Reads the board from the engine's myBoard rather than Print and recounts the letters. It
		/// then plays eat or move by the same comparison as a human click, followed by the check
		/// sound when needed.
		/// </summary>
		private void WhitePlayer_OnOtherPlayerMovePerformed(IPlayer player, IMove move)
		{

			int oldcount=CurrentPieceCount;
			currentboard=MyChessEngine.myBoard.PrintBoard();
			CurrentPieceCount=PieceCount(currentboard);
			if (oldcount>CurrentPieceCount )
				SoundPPCLibray.SoundStorage.SoundPlayer.Play(SoundS["eat"]);
			else
				SoundPPCLibray.SoundStorage.SoundPlayer.Play(SoundS["move"]);

			CheckStatus();
		}

		private void BlackPlayer_OnOtherPlayerMovePerformed(IPlayer player, IMove move)
		{

			int oldcount=CurrentPieceCount;
			currentboard=MyChessEngine.myBoard.PrintBoard();
			CurrentPieceCount=PieceCount(currentboard);
			if (oldcount>CurrentPieceCount )
				SoundPPCLibray.SoundStorage.SoundPlayer.Play(SoundS["eat"]);
			else
				SoundPPCLibray.SoundStorage.SoundPlayer.Play(SoundS["move"]);

			CheckStatus();
		}

		/// <summary>
		/// Acts only when the mode changes. wp, bp and the checkmarks are set before the restart
		/// prompt, so if the user declines, the game continues and the new mode takes effect at the
		/// next restart.
		/// </summary>
		private void HumanVsPocket_Click(object sender, System.EventArgs e)
		{
			if (!HumanVsPocket.Checked)
			{
				//activate the selection
				wp=PlayerType.Human;
				bp=PlayerType.PocketPC;
				HumanVsPocket.Checked=true;
				PocketVsHuman.Checked=false;
				HumanVsHumanSelector.Checked=false;
				//restart the game
				RestartMenuItem_Click(sender,e);

			}
		}

		private void PocketVsHuman_Click(object sender, System.EventArgs e)
		{
			if (!PocketVsHuman.Checked)
			{
				//activate the selection
				bp=PlayerType.Human;
				wp=PlayerType.PocketPC;
				PocketVsHuman.Checked=true;
				HumanVsPocket.Checked=false;
				HumanVsHumanSelector.Checked=false;
				//restart the game
				RestartMenuItem_Click(sender,e);
			}
		}

		private void HumanVsHumanSelector_Click(object sender, System.EventArgs e)
		{
			if (!HumanVsHumanSelector.Checked)
			{
				//activate the selection
				wp=PlayerType.Human;
				bp=PlayerType.Human;
				HumanVsHumanSelector.Checked=true;
				HumanVsPocket.Checked=false;
				PocketVsHuman.Checked=false;
				//restart the game
				RestartMenuItem_Click(sender,e);
			}
		}


		/// <summary>
		/// Handles each line of engine output. On a line starting with "move", CurrentPlayer is
		/// still the side that moved, so the opponent's handlers record the move and take the turn.
		/// Painting waits for the timer through refresh.
		/// </summary>
		private void MyOutput_OnNewOutput(string s)
		{
			if (s.StartsWith("move"))
			{
				if (CurrentPlayer.Color==PieceColor.White)
				{
					BlackPlayer_OnOtherPlayerMovePerformed(null,null);				
					BlackPlayer_OnPlay(null);					
				}
				else
				{
					WhitePlayer_OnOtherPlayerMovePerformed(null,null);
					WhitePlayer_OnPlay(null);
				}

				refresh=true;		

			}
			// Any result line is first shown as it is; the specific result then triggers the
			// winner's GameOver or a draw message.
			if (s.IndexOf("result")>=0)
			{
				MessageBox.Show(s);
			}
			// 1-0 means White won and 0-1 means Black won. Both return early, so the draw check is
			// skipped.
			if (s.IndexOf("result 1-0")>=0)
			{
				WhitePlayer.GameOver(true);
				return;
			}
			if (s.IndexOf("result 0-1")>=0)
			{
				BlackPlayer.GameOver(true);
				return;
			}
			if (s.IndexOf("result 1/2-1/2")>=0)
			{
				MessageBox.Show("Game drawn");
			}
			
		}

		/// <summary>
		/// Repaints at most once per tick when flagged, then appends each queued log entry to the
		/// text box after " ... ".
		/// </summary>
		private void timer_Tick(object sender, System.EventArgs e)
		{
			if (refresh)
			{
				RepaintBoard();
				refresh=false;
			}

			while(logQueue.Count>0)
			{
				log.Text+=" ... "+logQueue.Dequeue().ToString();
			}
		}

		private void PlaySoundsMenuItem_Click(object sender, System.EventArgs e)
		{
			// Flips Mute and sets the checkmark to the opposite of the new value: sound on (Mute
			// false) becomes Mute true and unchecked.
			PlaySoundsMenuItem.Checked=!(SoundPPCLibray.SoundStorage.SoundPlayer.Mute=!SoundPPCLibray.SoundStorage.SoundPlayer.Mute);
		}

		/// <summary>
		/// Each level checks its own item and unchecks the other two, then sets engine depth and
		/// time: Easy 3 and 3000, Average 5 and 6000, Hard 11 and 12000.
		/// </summary>
		private void EasyGameItem_Click(object sender, System.EventArgs e)
		{
			EasyMenuItem.Checked=true;
			AverageMenuItem.Checked=!EasyMenuItem.Checked;
			HardMenuItem.Checked=!EasyMenuItem.Checked;
			MyChessEngine.SetDepth(3);
			MyChessEngine.SetTime(3000);
		}	

		private void AverageGameItem_Click(object sender, System.EventArgs e)
		{
			AverageMenuItem.Checked=true;
			EasyMenuItem.Checked=!AverageMenuItem.Checked;
			HardMenuItem.Checked=!AverageMenuItem.Checked;
			MyChessEngine.SetDepth(5);
			MyChessEngine.SetTime(6000);
		}

		private void HardGameItem_Click(object sender, System.EventArgs e)
		{
			HardMenuItem.Checked=true;
			AverageMenuItem.Checked=!HardMenuItem.Checked;
			EasyMenuItem.Checked=!HardMenuItem.Checked;
			MyChessEngine.SetDepth(11);
			MyChessEngine.SetTime(12000);
		}

		private void log_TextChanged(object sender, System.EventArgs e)
		{	
		}

		private void HowToPlayMenuItem_Click(object sender, System.EventArgs e)
		{
			HowToPlay rr=new HowToPlay();
			rr.ShowDialog();
		}
	}

}
