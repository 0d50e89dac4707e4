/*
 * Runs a text command loop around a ChessEngine. Each line comes from standard input, or from a
 * file after a batch command. The line is split at its first space into a command word and a
 * parameter, and the word is dispatched through an if-else chain. Text a command produces collects
 * in reply and is written through Output at the top of the next pass, before more input is read.
 * The loop ends on quit or on an exception outside the per-command handler, and the finally block
 * then releases whatever was created.
 */
using System;
using GalteBex.Chess.Engine;

namespace GalteBex.Chess.Main
{
	//The entry point of SharpChess
	internal class SharpChess
	{
		//The entry point of the XBoard commandline version
		private static void Main(string[] args)
		{
			// These start as null outside the try so that the finally block can tell which ones
			// were actually created.
			ChessEngine engine=null;
			Output output=null;
			System.IO.StreamReader batch=null;
			try
			{
				output=new Output();
				output.Logging=true;
				engine=new ChessEngine(output);
				engine.New();
				// The greeting is printed by the loop's first pass, since each pass writes any
				// pending reply before reading input.
				string reply="#Chess v0.06";

				while (true)
				{
					if (reply!="")
					{
						output.Out(reply);			
						reply="";
					}
					string line;
					// While a batch file is open, its lines replace console input and are echoed
					// with a B: prefix; an empty line or end of file closes it and input returns
					// to the console.
					if (batch!=null)
					{
						line=batch.ReadLine();
						if (line==null || line=="")
						{
							batch.Close();		
							batch=null;
							line="";
						}
						else
							Console.WriteLine("B:"+line);
					}
					else
						line=Console.ReadLine();

					if (line!="")
						output.Command(line);
					string param="";
					// Only the first space splits, so for setboard the whole FEN, spaces included,
					// lands in param, while "go " leaves param empty; lowercasing happens only
					// here, so a command without a space must already be lower case.
					int p=line.IndexOf(' ');
					if (p>0)
					{
						if (line.Length>p+1)
						{
							param=line.Substring(p+1);
						}
						line=line.Substring(0,p).ToLower();
					}
					// A command that fails, such as a number that does not parse, is answered with an
					// error and the loop keeps running.
					try
					{
						if (line=="help")
						{
							reply+=" Help - Commands that SharpChess understands:\n\n"+
								   " ?         - Move now.\n"+
								   " batch     - Runs the commands in the specified text file.\n"+
								   " divide    - Runs perft on all positions in the next ply.\n"+
								   " force     - Don't think just validate incomming moves.\n"+
								   " go        - Start calculation of next move.\n"+
								   " hashsize  - Set hashtable size in MB, default is 16 MB.\n"+
								   " level     - Set the time control only chess style clock is supported.\n"+
								   " log       - Set logging on or off, default is on.\n"+
								   " new       - Initialize the board.\n"+
								   " otime     - Opponent time left for thinking, in centiseconds.\n"+
								   " perft     - Calculate the number of moves to as certain depth.\n"+
								   " print     - Prints the board in an easy to understand way.\n"+
								   " quit      - Exits the engine.\n"+
								   " savepos   - Returns the current position in FEN format.\n"+
								   " sd        - Set the maximum search depth in plys, default is 50.\n"+
								   " search    - Search to depth x, tests the search speed with evaluation.\n"+
								   " st        - Set the maximum number of seconds to think each move.\n"+
								   " setboard  - Set the current position from a FEN.\n"+
								   " time      - Player time left for thinking, in centiseconds.\n"+
								   " usermove  - Perform a user move, and start calculation of next.";
						}
						else if (line=="?")
						{
							reply+=engine.MoveNow();
						}
						else if (line=="accepted")
						{}
						else if (line=="rejected")
						{}
						else if (line=="batch")
						{
							// Opening a batch closes any batch in progress, so a batch command
							// inside a batch file switches files rather than nesting.
							if (System.IO.File.Exists(param))
							{
								if (batch!=null)
									batch.Close();
								batch=System.IO.File.OpenText(param);
							}
							else
								reply+="Batch <existing file>";
						}
						else if (line=="divide")
						{
							if (param!="")
							{
								// Parse throws on a non-numeric depth, which is answered as an error.
								int depth=System.Int32.Parse(param);
								reply+=engine.Divide((byte)depth);
							}
							else
								reply+="Usage: divide <depth>";
						} else if (line=="echo")
						{
						} else if (line=="force")
						{
							engine.Force();
						} else if (line=="go")
						{
							reply+=engine.Go();
						} else if (line=="hashsize")
						{
							if (param!="")
							{
								uint hashsize=System.UInt32.Parse(param);
								engine.HashSize(hashsize);
							} else
								reply+="Usage: hashsize <Size in MB>";
						} else if (line=="level")
						{
							// For example, "level 40 5:30 0:10" gives gametime 5*60+30 = 330 and
							// increment 10, then calls Level(40, 330, 10); without a colon the
							// game time field counts as minutes but the increment field as
							// seconds.
							string[] levelArgs=param.Split(' ');
							if (levelArgs.Length!=3)
								reply+="Usage: level moves time(mm:ss) increment";
							else
							{
								string[] time=levelArgs[1].Split(':');
								int gametime=Int32.Parse(time[0])*60;
								if (time.Length==2)
									gametime+=Int32.Parse(time[1]);
								time=levelArgs[2].Split(':');
								int increment;
								if (time.Length==2)
								{
									increment=Int32.Parse(time[0])*60;
									increment+=Int32.Parse(time[1]);
								}
								else
									increment=Int32.Parse(time[0]);

								engine.Level(Int32.Parse(levelArgs[0]),gametime,increment);
							}
						} else if (line=="log")
						{
							if (param=="on")
								output.Logging=true;
							else if (param=="off")
								output.Logging=false;
							else
								reply+="Usage: log <on|off>";
						} else if (line=="new")
						{
							engine.New();
						} else if (line=="otime")
						{
							//Opponents time
						} else if (line=="perft")
						{
							if (param!="")
							{
								int depth=System.Int32.Parse(param);
								reply+=engine.Perft(depth);
							}
							else
								reply+="Usage: perft <depth>";
						} else if (line=="print")
						{
							reply+=engine.Print();
						} else if (line=="protover")
						{
							// This answers the XBoard protover handshake, where usermove=1 makes
							// the GUI send moves as usermove commands.
							reply+="feature time=1 usermove=1 setboard=1 analyze=0 done=1";
						} else if (line=="quit")
						{
							engine.Dispose();
							break;
						} else if (line=="savepos")
						{
							reply+=engine.SavePos();
						} else if (line=="search")
						{
							if (param=="")
								reply+="Usage: search <depth>";
							else
								engine.Search(Int32.Parse(param));
						} else if (line=="sd")
						{
							if (param=="")
								reply+="Usage: sd <depth>";
							else
								engine.SetDepth(Int32.Parse(param));
						} else if (line=="st")
						{
							// Seconds are multiplied by 1000 before reaching the engine, so "st 5"
							// passes 5000.
							if (param=="")
								reply+="Usage: st <seconds>";
							else
								engine.SetTime(Int32.Parse(param)*1000);
						} else if (line=="setboard")
						{
							// Trailing spaces are trimmed from the FEN before it reaches SetBoard.
							if (param=="")
								reply+="Usage: setboard <fen>";
							else
								engine.SetBoard(param.TrimEnd(' '));
						} else if (line=="time")
						{
							// Centiseconds times 10 gives milliseconds, so "time 6000" passes
							// 60000.
							if (param=="")
								reply+="Usage: time <centiseconds left>";
							else
								engine.Time(Int32.Parse(param)*10);
						} else if (line=="usermove")
						{
							// An illegal move is reported with the engine's own message.
							try
							{
								reply+=engine.UserMove(param.ToLower());
							}
							catch(Exception ex)
							{
								reply+=ex.Message;
							}
						} else
							reply+="Error (unknown command): "+line;
					}
					catch(Exception ex)
					{
						// The exception message comes first, then the failing command word.
						reply+="Error ("+ex.Message+"): "+line;
					}
				}
				// This is reached only through quit's break, because an exception jumps past it to
				// the catch below.
				output.Out("Exiting...");
			}
			catch (Exception ex)
			{
				// An exception outside the commands leaves the loop and ends the program.
				output.Out("Exception: "+ex.Message);
			}
			finally
			{
				// This runs on every exit path, after quit as well as after an exception.
				if (engine!=null)
				{
					engine.Dispose();
					engine=null;
				}
				if (batch!=null)
					batch.Close();
				if (output!=null)
				{
					output.Close();
					output=null;
				}
			}
		}
	}
}
