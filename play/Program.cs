// Starts the game at the main menu and reads typed commands, one a line, until quit or the end of
// input. The commands are listed in README.md.
using System;
using UnityEngine;

public static class Program
{
    public static void Main()
    {
        Scenes.Boot();
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            Console.WriteLine("> " + line);
            if (!Commands.Run(line)) break;
        }
    }
}
