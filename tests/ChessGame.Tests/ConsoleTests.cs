/*
 * Runs the console program end to end by calling its non-public static Main through reflection,
 * with Console input swapped for a string of typed commands and Console output captured. Test
 * parallelization is turned off for the assembly because the tests swap the process-wide Console
 * streams and share files in the working folder, such as the log.
 */
using System;
using System.IO;
using System.Reflection;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ChessGame.Tests
{
    public class ConsoleTests
    {
        /* Runs the console program on the typed lines and gives back what it printed */
        private static string Run(string input)
        {
            // The assembly-qualified name loads SharpChess from the GalteBex assembly; Main is
            // looked up as a non-public static method.
            MethodInfo main = Type.GetType("GalteBex.Chess.Main.SharpChess, GalteBex")
                .GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);
            TextReader oldIn = Console.In;
            TextWriter oldOut = Console.Out;
            StringWriter output = new StringWriter();
            try
            {
                Console.SetIn(new StringReader(input));
                Console.SetOut(output);
                // Main gets an empty argument array and reads the typed lines until it ends, here
                // on the final quit.
                main.Invoke(null, new object[] { new string[0] });
            }
            finally
            {
                // Restored in finally so that a Main that throws still leaves later tests with the
                // real console.
                Console.SetIn(oldIn);
                Console.SetOut(oldOut);
            }
            return output.ToString();
        }

        [Fact]
        public void TypedCommandsAreAnswered()
        {
            // Output appends to an existing log, so deleting it first lets the log checks below
            // see only this run.
            File.Delete("GalteBex.log");
            // The batch command reads these lines; the test expects each echoed with a "B:"
            // prefix, and perft 3 after new gives 8902.
            File.WriteAllText("commands.txt", "new\nperft 3\n");

            // The usermove e3e4 comes after the batch's new, so e3 is empty and is refused. Print
            // runs with logging off and divide 1 with it back on, which is what the two log checks
            // rely on. After force and e2e4, go makes the engine answer with a move.
            string output = Run(
                "protover\n" +
                "setboard r3k2r/p1ppqpb1/bn2pnp1/3PN3/1p2P3/2N2Q1p/PPPBBPPP/R3K2R w KQkq - 0 1\n" +
                "savepos\n" +
                "batch commands.txt\n" +
                "usermove e3e4\n" +
                "log off\n" +
                "print\n" +
                "log on\n" +
                "divide 1\n" +
                "sd 2\n" +
                "force\n" +
                "usermove e2e4\n" +
                "go\n" +
                "?\n" +
                "dance\n" +
                "quit\n");

            Assert.Contains("feature time=1 usermove=1 setboard=1 analyze=0 done=1", output);
            Assert.Contains("r3k2r/p1ppqpb1/bn2pnp1/3PN3/1p2P3/2N2Q1p/PPPBBPPP/R3K2R w KQkq - 0 1", output);
            // Carriage returns are stripped so the check holds for either line ending.
            Assert.Contains("B:perft 3\n8902", output.Replace("\r", ""));
            Assert.Contains("No player piece on source square", output);
            Assert.Contains(" |rnbqkbnr|", output);
            Assert.Contains("e2e4 1\n", output.Replace("\r", ""));
            Assert.Contains("Moves: 20", output);
            Assert.Contains("move ", output);
            Assert.Contains("Error (unknown command): dance", output);
            Assert.Contains("Exiting...", output);

            // The board printed while logging was off must be missing from the log, while the
            // divide output written after log on must be present.
            string log = File.ReadAllText("GalteBex.log");
            Assert.Contains("Moves: 20", log);
            Assert.DoesNotContain(" |rnbqkbnr|", log);
        }
    }
}
