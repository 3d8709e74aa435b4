using System;
using System.Linq;
using UnityEngine;

/// <summary>
/// Starts the game and runs frames from standard input: each line is "frames [KeyCode …]", those
/// keys held for that many frames. An optional argument seeds Random.
/// </summary>
internal static class Program
{
    private static void Main(string[] args)
    {
        if (args.Length > 0)
        {
            UnityEngine.Random.InitState(int.Parse(args[0]));
        }
        Scene.Load();
        string labels = null;
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
            {
                continue;
            }
            // Each line replaces the held keys rather than adding to those of the line before.
            Engine.HeldKeys.Clear();
            // A key name that is not a KeyCode member throws here, before any frame runs.
            Engine.HeldKeys.UnionWith(words.Skip(1).Select(Enum.Parse<KeyCode>));
            // The count is parsed again on each pass. A first word that is not an integer throws
            // FormatException. A count of zero or less runs no frame but still prints the
            // drawings.
            for (var frame = 0; frame < int.Parse(words[0]); frame++)
            {
                var running = Engine.RunFrame();
                var now = string.Join(" | ", Engine.Drawn.Where(d => d.Text != null).Select(d => d.Text));
                // Labels are printed only when they change, so a steady screen gives a single
                // line.
                if (now != labels)
                {
                    Console.WriteLine($"[{Time.time:0.00}s] {now}");
                    labels = now;
                }
                if (!running)
                {
                    Console.WriteLine($"[{Time.time:0.00}s] quit");
                    return;
                }
            }
            Console.WriteLine($"[{Time.time:0.00}s] drew:");
            foreach (var drawing in Engine.Drawn)
            {
                Console.WriteLine("  " + drawing);
            }
        }
    }
}
