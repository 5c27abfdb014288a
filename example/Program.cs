// The start: builds the scene, then reads one input event a line from standard input and runs a
// frame of 0.02 s after each. End of input, or Application.Quit, ends it.
using System;
using System.IO;
using BatikHost;

string dataPath = args.Length > 0
    ? args[0]
    : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "BatikVR");
var scene = new BatikScene(dataPath);
string line;
while (!scene.QuitRequested && (line = Console.ReadLine()) != null)
    Console.Write(scene.Execute(line));
