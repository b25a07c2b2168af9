// Stand-in for Splash.exe, the enrollment program that EnrollAction starts: writes the arguments it
// was started with, one a line, to its standard output and to Splash.args.txt beside it.
using System;
using System.IO;

static class Splash
{
    static void Main(string[] args)
    {
        foreach (string arg in args)
            Console.WriteLine(arg);
        File.WriteAllLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Splash.args.txt"), args);
    }
}
