/*
 * Sends each log line to the main window's console and to standard output, so Init must run before
 * Log or mw is still null.
 */
using System;
using System.Windows.Controls;

namespace I3CHub.Communication
{
    static class ConsoleLog
    {
        static MainWindow mw;

        public static void Init(MainWindow _mw)
		{
            mw = _mw;
        }

        public static void Log(String s)
		{
           mw.LogConsole(s);
           Console.WriteLine(s);
        }
    }
}
