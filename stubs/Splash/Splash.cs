// Stand-in for Splash.exe, the enrollment program that EnrollAction starts: writes the arguments it
// was started with, one a line, and then the password line it reads from its standard input, to its
// standard output and to Splash.args.txt beside it.
using System;
using System.IO;
using System.Linq;

static class Splash
{
    static void Main(string[] args)
    {
        string[] lines = args.Concat(new[] { Console.In.ReadLine() }).ToArray();
        foreach (string line in lines)
            Console.WriteLine(line);
        File.WriteAllLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Splash.args.txt"), lines);
    }
}
