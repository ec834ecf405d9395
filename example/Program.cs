// Plays the game's and MelonLoader's part for the mod: one command a line from standard input
// (see README), frames in between, and OnApplicationQuit at the end of input.
using System;
using System.Collections.Concurrent;
using System.Threading;
using Example;

using var host = new GameHost(Console.Out);
var commands = new BlockingCollection<string>();
new Thread(() =>
{
    string line;
    while ((line = Console.ReadLine()) != null) commands.Add(line);
    commands.CompleteAdding();
}) { IsBackground = true }.Start();
while (!commands.IsCompleted)
{
    if (commands.TryTake(out var command, 16)) host.Run(command);
    else host.Frame();
}
