// Stand-in for the game the installer downloads: it writes the arguments it was started with to
// args.txt beside itself, so a start of the game can be seen. Built with mcs into stubs/x1/bin/.
using System;
using System.IO;

class Game
{
    static void Main(string[] args)
    {
        // Written whole under another name first, so args.txt is never seen empty or half written;
        // the last start's args.txt goes first, as File.Move does not overwrite.
        string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "args.txt");
        File.WriteAllText(path + ".tmp", string.Join(" ", args));
        File.Delete(path);
        File.Move(path + ".tmp", path);
    }
}
