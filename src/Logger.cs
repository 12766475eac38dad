/*
 * Writes log messages to the console's standard output, one per line.
 */
using System;
namespace PCAudioMixer
{
    public class Logger
    {
        public static void Write(string Message)
        {
            Console.WriteLine(Message);
        }
    }
}
