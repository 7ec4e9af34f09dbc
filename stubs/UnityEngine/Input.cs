// Stands in for UnityEngine.Input (legacy input manager). The host delivers the user's
// input between frames through these setters:
//   Input.SetMousePosition(Vector3 p)     pointer in screen pixels from the bottom-left; the move since
//                                         the last frame gives the "Mouse X"/"Mouse Y" axes (pixels * 0.1).
//   Input.SetMouseButton(int b, bool down) button 0 left, 1 right, 2 middle.
// GetMouseButtonDown is true in the first frame after the press (Up after the release).
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        static readonly HashSet<object> held = new HashSet<object>(), pressed = new HashSet<object>(), released = new HashSet<object>();
        static HashSet<object> down = new HashSet<object>(), up = new HashSet<object>();
        static Dictionary<string, float> axes = new Dictionary<string, float>(), pendingAxes = new Dictionary<string, float>();
        static Vector3 lastFramePosition;

        public static Vector3 mousePosition { get; private set; }

        public static void SetMousePosition(Vector3 position) { mousePosition = position; }
        public static void SetMouseButton(int button, bool isDown) => SetState(button, isDown);

        static void SetState(object control, bool isDown)
        {
            if (isDown && held.Add(control)) pressed.Add(control);
            if (!isDown && held.Remove(control)) released.Add(control);
        }

        /// <summary>
        /// Called by PlayerLoopStandIn at the start of each frame: turns the input since the last frame
        /// into this frame's state.
        /// </summary>
        internal static void BeginFrame()
        {
            down = new HashSet<object>(pressed);
            up = new HashSet<object>(released);
            pressed.Clear();
            released.Clear();
            axes = pendingAxes;
            pendingAxes = new Dictionary<string, float>();
            Vector3 move = (mousePosition - lastFramePosition) * 0.1f;
            lastFramePosition = mousePosition;
            axes["Mouse X"] = axes.GetValueOrDefault("Mouse X") + move.x;
            axes["Mouse Y"] = axes.GetValueOrDefault("Mouse Y") + move.y;
        }

        internal static void Reset()
        {
            held.Clear(); pressed.Clear(); released.Clear(); down.Clear(); up.Clear();
            axes.Clear(); pendingAxes.Clear();
            mousePosition = lastFramePosition = Vector3.zero;
        }

        public static bool GetMouseButtonDown(int button) => down.Contains(button);
        public static bool GetMouseButtonUp(int button) => up.Contains(button);
        public static float GetAxis(string axisName) => axes.GetValueOrDefault(axisName);
    }
}
