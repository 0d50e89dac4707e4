using System;
using System.IO;

namespace GalteBex.Chess.Main
{
    public delegate void LogDelegate(string s);

    /* Everything the engine says goes through here: to the console, to the listeners and,
     * while logging is on, to a log file in the working folder */
    public class Output
    {
        private const string LOGFILE = "GalteBex.log";

        private StreamWriter myLog;
        private bool myLogging;
        private object myLock = new object();

        public event LogDelegate OnNewOutput;

        public bool Logging
        {
            get { return myLogging; }
            set
            {
                lock (myLock)
                {
                    // The file is opened the first time logging is turned on and appended to after that
                    if (value && myLog == null)
                    {
                        myLog = new StreamWriter(LOGFILE, true);
                        myLog.AutoFlush = true;
                    }
                    myLogging = value;
                }
            }
        }

        public void Out(string s)
        {
            lock (myLock)
            {
                Console.WriteLine(s);
                if (myLogging)
                    myLog.WriteLine(s);
            }

            if (OnNewOutput != null)
                OnNewOutput(s);
        }

        /* An incoming command is only kept in the log */
        public void Command(string s)
        {
            lock (myLock)
            {
                if (myLogging)
                    myLog.WriteLine("> " + s);
            }
        }

        public void Close()
        {
            lock (myLock)
            {
                if (myLog != null)
                    myLog.Close();
                myLog = null;
                myLogging = false;
            }
        }
    }
}
