// Stands in for UnityEngine.Input (legacy input manager) and KeyCode. The host delivers the user's
// input between frames through these setters:
//   Input.SetMousePosition(Vector3 p)     pointer in screen pixels from the bottom-left; the move since
//                                         the last frame gives the "Mouse X"/"Mouse Y" axes (pixels * 0.1).
//   Input.SetMouseButton(int b, bool down) button 0 left, 1 right, 2 middle.
//   Input.SetKey(KeyCode k, bool down)
//   Input.SetAxis(string name, float v)   any axis (e.g. "Mouse ScrollWheel"); holds for the next frame only.
// GetMouseButtonDown/GetKeyDown are true in the first frame after the press (Up after the release);
// a press and release between two frames still counts as held in that frame.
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
        public static void SetKey(KeyCode key, bool isDown) => SetState(key, isDown);
        public static void SetAxis(string axisName, float value) { pendingAxes[axisName] = value; }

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

        public static bool GetMouseButton(int button) => held.Contains(button) || down.Contains(button);
        public static bool GetMouseButtonDown(int button) => down.Contains(button);
        public static bool GetMouseButtonUp(int button) => up.Contains(button);
        public static bool GetKey(KeyCode key) => held.Contains(key) || down.Contains(key);
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => up.Contains(key);
        public static float GetAxis(string axisName) => axes.GetValueOrDefault(axisName);
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127, UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        Mouse0 = 323, Mouse1, Mouse2
    }
}
