// Starts the game at the menu, or with `test` in the test scene, and reads typed commands until
// the end of input or until the game quits.
using System;
using System.Linq;

public static class Program
{
    public static void Main(string[] args)
    {
        Host.Start(args.Contains("test") ? Scenes.Test : Scenes.Menu);
        Host.Run(Console.In);
    }
}
