using System;
using UnityEngine;

// The start: does Unity's part for the game's scripts. It builds the lobby scene in code with the
// game-server stand-in listening, runs the first frame, then one typed command a line from standard
// input until its end or "quit" (see README.md).
Scenes.StartLobby();
EngineHost.RunFrame(Commands.FrameTime);
string line;
while ((line = Console.ReadLine()) != null)
{
    Console.WriteLine("> " + line);
    string output = Commands.Execute(line);
    if (output == null)
    {
        break;
    }
    Console.Write(output);
}
EngineHost.Quit();
