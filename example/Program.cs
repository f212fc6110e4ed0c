// Starts the game at its boot scene and reads commands from standard input, one a line; see README.md.
using System;
using Klondike.Example;

int? seed = null;
bool consentDown = false;
for (int i = 0; i < args.Length; i++)
{
    if (args[i] == "--seed" && i + 1 < args.Length && int.TryParse(args[++i], out var s))
        seed = s;
    else if (args[i] == "--consent-down")
        consentDown = true;
    else
        Console.Error.WriteLine($"Unknown option '{args[i]}'");
}
if (seed.HasValue)
    UnityEngine.Random.InitState(seed.Value);

using var host = new Host(Console.Out, consentDown);
host.Print();
string line;
while (!host.Quit && (line = Console.ReadLine()) != null)
    host.Command(line);
if (!host.Quit)
    host.Command("quit");
