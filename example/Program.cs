// The start: runs the Hub scene in real time, prints what changes on screen and reads the typed
// commands (README.md lists them).
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using LanleVik;
using UnityEngine;

using var scene = new HubScene();
Console.WriteLine($"Hub listens for pings on port {scene.network.localPort} and pings {HubScene.BroadcastIP}:{DefaultSettings.defaultVrOscPort}");

var lines = new BlockingCollection<string>();
new Thread(() =>
{
    string line;
    while ((line = Console.ReadLine()) != null)
        lines.Add(line);
    lines.CompleteAdding();
}) { IsBackground = true }.Start();

var clock = Stopwatch.StartNew();
float last = 0;
while (!lines.IsCompleted)
{
    if (lines.TryTake(out var line))
    {
        try
        {
            if (!scene.Do(line))
                break;
        }
        catch (Exception e)
        {
            Console.WriteLine(e.GetType().Name + ": " + e.Message);
        }
    }
    float now = (float)clock.Elapsed.TotalSeconds;
    MonoBehaviour.RunFrame(now - last);
    last = now;
    foreach (var change in scene.Changes())
        Console.WriteLine(change);
    Thread.Sleep(15);
}
