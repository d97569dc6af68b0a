using System;
using System.Globalization;
using UnityEngine;

namespace Viewer
{
    /// <summary>
    /// The typed input of the viewer start, one line a command:
    ///   click X Y                  left click at screen point (X, Y) (the viewer picks there)
    ///   drag BUTTON X Y DX DY [N]  hold mouse BUTTON (0 left orbit, 1 right look, 2 middle pan) at (X, Y), move DX, DY a frame for N frames
    ///   scroll X Y AMOUNT          mouse wheel at (X, Y)
    ///   key NAME[+NAME..] [N]      hold the keys for N frames (e.g. "key w 30", "key leftshift+w 10", "key f8")
    ///   frames N                   run N frames
    ///   quit
    /// </summary>
    public static class ViewerCommands
    {
        public const string Help = "commands: click X Y | drag BUTTON X Y DX DY [FRAMES] | scroll X Y AMOUNT | key NAME[+NAME] [FRAMES] | frames N | quit";

        /// <summary>Runs one command line; false when it asks to quit.</summary>
        public static bool Run(string line)
        {
            var p = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (p.Length == 0) return true;
            float F(int i, float d = 0) => p.Length > i ? float.Parse(p[i], CultureInfo.InvariantCulture) : d;
            switch (p[0].ToLowerInvariant())
            {
                case "click":
                    // The mouse comes to the point a frame before its button goes down, as a hand moves it: its move is no drag.
                    Input.SetMousePosition(new Vector3(F(1), F(2), 0));
                    HeadlessPlayer.Frame();
                    Input.TapKey(KeyCode.Mouse0);
                    HeadlessPlayer.Frames(2);
                    break;
                case "drag":
                    var button = KeyCode.Mouse0 + (int)F(1);
                    Input.SetMousePosition(new Vector3(F(2), F(3), 0));
                    HeadlessPlayer.Frame();
                    Input.PressKey(button);
                    HeadlessPlayer.Frame();
                    Input.SetAxis("Mouse X", F(4));
                    Input.SetAxis("Mouse Y", F(5));
                    HeadlessPlayer.Frames((int)F(6, 1));
                    Input.ReleaseKey(button);
                    Input.ResetInputAxes();
                    HeadlessPlayer.Frame();
                    break;
                case "scroll":
                    Input.SetMousePosition(new Vector3(F(1), F(2), 0));
                    HeadlessPlayer.Frame();
                    Input.SetScroll(new Vector2(0, F(3)));
                    HeadlessPlayer.Frames(10);
                    break;
                case "key":
                    var keys = Array.ConvertAll(p[1].Split('+'), Input.KeyFromName);
                    foreach (var k in keys) Input.PressKey(k);
                    HeadlessPlayer.Frames((int)F(2, 1));
                    foreach (var k in keys) Input.ReleaseKey(k);
                    HeadlessPlayer.Frame();
                    break;
                case "frames":
                    HeadlessPlayer.Frames((int)F(1, 1));
                    break;
                case "quit":
                case "exit":
                    return false;
                default:
                    Console.WriteLine(Help);
                    break;
            }
            return true;
        }
    }
}
