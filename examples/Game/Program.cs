using System;
using System.IO;

/// <summary>
/// The game's start. Registers the build list, loads the quiz scene, then runs typed commands, one a
/// line, from the file given as the first argument or from standard input (see Commands).
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        TextReader input = args.Length > 0 ? new StreamReader(args[0]) : Console.In;
        var commands = new Commands(Console.Out);
        commands.Start();
        commands.RunAll(input);
        return 0;
    }
}
