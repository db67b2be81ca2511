/*
 * Holds the startup options: input file path, console mode and debug mode, which the constructor
 * sets to null and false.
 */
using System.Runtime.CompilerServices;

namespace SendMail
{
    public class AppInputParameters
    {
        public string InputFilePath;

        public bool ConsoleMode;

        public bool DebugMode;

        public AppInputParameters()
        {
            InputFilePath = null;
            ConsoleMode = false;
            DebugMode = false;
        }
    }
}
