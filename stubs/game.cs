// Stand-in for the game the installer downloads: it writes the arguments it was started with to
// args.txt beside itself, so a start of the game can be seen. Built with mcs into stubs/x1/bin/.
using System;
using System.IO;

class Game
{
    static void Main(string[] args)
    {
        File.WriteAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "args.txt"), string.Join(" ", args));
    }
}
