using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;

namespace Viewer
{
    /// <summary>
    /// The viewer start: dotnet run --project viewer -- FILE.trb [FILE.trb ...], then typed commands
    /// (see ViewerCommands). "--write-sample FILE.trb" writes the sample model.
    /// </summary>
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length == 2 && args[0] == "--write-sample")
            {
                File.WriteAllBytes(args[1], SampleModel.Build());
                Console.WriteLine("Wrote " + args[1]);
                return 0;
            }
            if (!args.Any(a => a.EndsWith(".trb", StringComparison.OrdinalIgnoreCase)))
            {
                Console.WriteLine("usage: Viewer FILE.trb [FILE.trb ...]   or   Viewer --write-sample FILE.trb");
                return 1;
            }

            // The scene's own entry; the viewer's ReadCommandLine puts the .trb arguments in its place.
            using var scene = ViewerScene.Build("model.trb");
            if (!scene.RunUntilLoaded())
                Console.WriteLine("The models did not finish loading.");
            Console.WriteLine(ViewerCommands.Help);
            // Frames run on while no command is typed, as in the player.
            var lines = new BlockingCollection<string>();
            new Thread(() => { string l; while ((l = Console.ReadLine()) != null) lines.Add(l); lines.CompleteAdding(); }) { IsBackground = true }.Start();
            while (true)
            {
                if (lines.TryTake(out var line, 15)) { if (!ViewerCommands.Run(line)) break; }
                else if (lines.IsCompleted) break;
                HeadlessPlayer.Frame();
            }
            return 0;
        }
    }
}
