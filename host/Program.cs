using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using UnityEngine;

/// <summary>
/// Loads "TitleScene" and runs frames at about 30 a second; typed lines (read on a background thread)
/// run between frames and the screen is printed after each. Ends at Application.Quit, "quit" or end of input.
/// </summary>
public static class Program {

    public static void Main(string[] args) {
        Scenes.register();
        Application.LoadLevel("TitleScene");
        var lines = new BlockingCollection<string>();
        var reader = new Thread(() => {
            string line;
            while ((line = Console.ReadLine()) != null) {
                lines.Add(line);
            }
            lines.CompleteAdding();
        });
        reader.IsBackground = true;
        reader.Start();

        Commands cmds = new Commands();
        Commands.frame(true);
        Console.Write(Commands.screen());
        Stopwatch clock = Stopwatch.StartNew();
        long next = 0;
        while (!Engine.isQuit && !cmds.mQuit) {
            string line;
            if (lines.TryTake(out line)) {
                Console.WriteLine("> " + line);
                Console.Write(cmds.execute(line));
                Console.Out.Flush();
                next = clock.ElapsedMilliseconds;
                continue;
            }
            if (lines.IsCompleted) {
                break;
            }
            next += (long)(Commands.FRAME * 1000);
            long sleep = next - clock.ElapsedMilliseconds;
            if (sleep > 0) {
                Thread.Sleep((int)sleep);
            }
            Commands.frame(true);
        }
    }
}
