// Stand-in for UnityEngine.InputSystem: Gamepad (Gamepad.current is null until EngineHost plugs one in).
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    public abstract class InputControl
    {
        public string name { get; internal set; }
        public override string ToString() => name;
    }
    public abstract class InputControl<TValue> : InputControl where TValue : struct
    {
        public abstract TValue ReadValue();
    }

    public class ButtonControl : InputControl<float>
    {
        internal bool m_held, m_now, m_prev;
        public bool isPressed => m_now;
        public bool wasPressedThisFrame => m_now && !m_prev;
        public bool wasReleasedThisFrame => !m_now && m_prev;
        public override float ReadValue() => m_now ? 1f : 0f;
        internal void BeginFrame() { m_prev = m_now; m_now = m_held; }
    }
    public class Vector2Control : InputControl<Vector2>
    {
        internal Vector2 m_value;
        public override Vector2 ReadValue() => m_value;
    }
    public class StickControl : Vector2Control { }

    public abstract class InputDevice : InputControl
    {
        public int deviceId { get; } = ++s_ids;
        static int s_ids;
    }

    public class Gamepad : InputDevice
    {
        internal static Gamepad s_current;
        public static Gamepad current => s_current;

        readonly Dictionary<string, ButtonControl> m_buttons = new Dictionary<string, ButtonControl>();
        public StickControl leftStick { get; } = new StickControl { name = "leftStick" };
        public StickControl rightStick { get; } = new StickControl { name = "rightStick" };
        internal Gamepad() { name = "Gamepad"; }

        internal ButtonControl Button(string n)
        {
            if (!m_buttons.TryGetValue(n, out var b)) m_buttons[n] = b = new ButtonControl { name = n };
            return b;
        }
        internal void BeginFrame() { foreach (var b in m_buttons.Values) b.BeginFrame(); }

        public ButtonControl buttonSouth => Button("buttonSouth");
        public ButtonControl buttonNorth => Button("buttonNorth");
        public ButtonControl buttonEast => Button("buttonEast");
        public ButtonControl buttonWest => Button("buttonWest");
        public ButtonControl startButton => Button("startButton");
        public ButtonControl selectButton => Button("selectButton");
        public ButtonControl leftShoulder => Button("leftShoulder");
        public ButtonControl rightShoulder => Button("rightShoulder");
    }
}
