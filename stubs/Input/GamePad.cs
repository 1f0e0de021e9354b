// Stand-in for XNA 3.1: the gamepad. GetState returns the state the stand-in holds for each pad; a test or the
// terminal driver sets it with SetState. A pad whose state was never set is not connected.
using System;

namespace Microsoft.Xna.Framework.Input
{
    public static class GamePad
    {
        static GamePadState[] states = new GamePadState[4];

        /// <summary>
        /// The stored state comes back unchanged, with no dead zone applied to the sticks, where
        /// XNA's GetState applies its independent-axes dead zone.
        /// </summary>
        public static GamePadState GetState(PlayerIndex playerIndex)
        {
            return states[(int)playerIndex];
        }

        public static bool SetVibration(PlayerIndex playerIndex, float leftMotor, float rightMotor)
        {
            return states[(int)playerIndex].IsConnected;
        }

        /// <summary>
        /// Has no XNA counterpart; it is the only way a state gets into the array, and the state is
        /// stored by value.
        /// </summary>
        public static void SetState(PlayerIndex playerIndex, GamePadState state)
        {
            states[(int)playerIndex] = state;
        }
    }

    public struct GamePadState
    {
        Buttons buttons;

        public GamePadState(Vector2 leftThumbStick, Vector2 rightThumbStick, float leftTrigger, float rightTrigger, params Buttons[] buttons) : this()
        {
            foreach (Buttons button in buttons)
            {
                this.buttons |= button;
            }
            ThumbSticks = new GamePadThumbSticks(leftThumbStick, rightThumbStick);
            Triggers = new GamePadTriggers(leftTrigger, rightTrigger);
            IsConnected = true;
        }

        public bool IsConnected { get; private set; }
        public GamePadThumbSticks ThumbSticks { get; private set; }
        public GamePadTriggers Triggers { get; private set; }
        public GamePadButtons Buttons { get { return new GamePadButtons(buttons); } }
        public GamePadDPad DPad { get { return new GamePadDPad(buttons); } }

        internal static ButtonState StateOf(Buttons buttons, Buttons button)
        {
            return (buttons & button) != 0 ? ButtonState.Pressed : ButtonState.Released;
        }

        public bool IsButtonDown(Buttons button)
        {
            return (buttons & button) == button;
        }

        public bool IsButtonUp(Buttons button)
        {
            return !IsButtonDown(button);
        }

        public static bool operator ==(GamePadState a, GamePadState b)
        {
            return a.buttons == b.buttons && a.IsConnected == b.IsConnected && a.ThumbSticks.Left == b.ThumbSticks.Left
                && a.ThumbSticks.Right == b.ThumbSticks.Right && a.Triggers.Left == b.Triggers.Left && a.Triggers.Right == b.Triggers.Right;
        }

        public static bool operator !=(GamePadState a, GamePadState b)
        {
            return !(a == b);
        }
    }

    public struct GamePadThumbSticks
    {
        public GamePadThumbSticks(Vector2 left, Vector2 right) : this()
        {
            Left = left;
            Right = right;
        }

        public Vector2 Left { get; private set; }
        public Vector2 Right { get; private set; }
    }

    public struct GamePadTriggers
    {
        public GamePadTriggers(float left, float right) : this()
        {
            Left = left;
            Right = right;
        }

        public float Left { get; private set; }
        public float Right { get; private set; }
    }

    public struct GamePadButtons
    {
        Buttons buttons;

        public GamePadButtons(Buttons buttons)
        {
            this.buttons = buttons;
        }

        public ButtonState A { get { return GamePadState.StateOf(buttons, Input.Buttons.A); } }
        public ButtonState B { get { return GamePadState.StateOf(buttons, Input.Buttons.B); } }
        public ButtonState X { get { return GamePadState.StateOf(buttons, Input.Buttons.X); } }
        public ButtonState Y { get { return GamePadState.StateOf(buttons, Input.Buttons.Y); } }
        public ButtonState Start { get { return GamePadState.StateOf(buttons, Input.Buttons.Start); } }
        public ButtonState LeftShoulder { get { return GamePadState.StateOf(buttons, Input.Buttons.LeftShoulder); } }
        public ButtonState RightShoulder { get { return GamePadState.StateOf(buttons, Input.Buttons.RightShoulder); } }
    }

    public struct GamePadDPad
    {
        Buttons buttons;

        public GamePadDPad(Buttons buttons)
        {
            this.buttons = buttons;
        }

        public ButtonState Up { get { return GamePadState.StateOf(buttons, Input.Buttons.DPadUp); } }
        public ButtonState Down { get { return GamePadState.StateOf(buttons, Input.Buttons.DPadDown); } }
    }

    [Flags]
    public enum Buttons
    {
        DPadUp = 1,
        DPadDown = 2,
        DPadLeft = 4,
        DPadRight = 8,
        Start = 16,
        Back = 32,
        LeftShoulder = 256,
        RightShoulder = 512,
        A = 4096,
        B = 8192,
        X = 16384,
        Y = 32768,
    }

    public enum ButtonState
    {
        Released,
        Pressed,
    }
}
