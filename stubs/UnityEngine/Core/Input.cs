// Stand-in for UnityEngine (legacy Input Manager): buttons by name; pressing one is the host's part.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        static readonly Dictionary<string, int> pressedFrame = new Dictionary<string, int>();
        static Input() => Engine.onReset += pressedFrame.Clear;

        // The host presses a button between frames; the next frame sees it as pressed down.
        public static void PressButton(string buttonName) => pressedFrame[buttonName] = Time.frameCount + 1;
        public static bool GetButtonDown(string buttonName) => pressedFrame.TryGetValue(buttonName, out var f) && f == Time.frameCount;
    }
}
