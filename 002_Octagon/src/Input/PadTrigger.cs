/*
 * Tracks one gamepad across frames to detect edges, such as a button or stick going from rest to
 * active. Update must be called once per frame before any query, because it shifts the current
 * state into the previous one and polls anew. The query methods also poll live only to check that
 * the pad is connected; their answers come from the two cached states.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;


namespace OctagonLibrary.Input
{
    public class PadTrigger
    {
        PlayerIndex playerindex;

        GamePadState CurrentGamePadStates;
        GamePadState LastGamePadStates;

        /// <summary>
        /// Compares the whole cached states, so any change in buttons, sticks or triggers between
        /// the last two Update calls counts.
        /// </summary>
        public bool IsChange
        {
            get
            {
                return (CurrentGamePadStates != LastGamePadStates);
            }
        }
        public GamePadState State{
            get{
                return CurrentGamePadStates;
            }
        }

        /// <summary>
        /// Changing the index takes effect at the next Update, so the first comparison after a
        /// change mixes states from two different pads.
        /// </summary>
        public PlayerIndex Index
        {
            set
            {
                playerindex = value;
            }
            get
            {
                return playerindex;
            }
        }


        public PadTrigger(PlayerIndex playerindex)
        {
            this.playerindex = playerindex;
        }

        /// <summary>
        /// Before the first call both states are default values. After one call, Last is still the
        /// default state.
        /// </summary>
        public void Update()
        {

            LastGamePadStates = CurrentGamePadStates;
            CurrentGamePadStates = GamePad.GetState(playerindex);

        }

        /// <summary>
        /// ボタンチェック
        /// </summary>
        public bool IsPress(Buttons button)
        {
            var pad = GamePad.GetState(playerindex);
            // True only on the frame the button goes from up to down. A held button gives false on
            // later frames until it is released and pressed again.
            return (pad.IsConnected) && (CurrentGamePadStates.IsButtonDown(button)) && (LastGamePadStates.IsButtonUp(button));
        }

        /// <summary>
        /// Fires only when the stick leaves exactly 0 on Y. Example: last 0.0 and now 0.4 gives
        /// true, but last 0.1 and now 0.6 gives false, so the stick must settle at zero before it
        /// can fire again.
        /// </summary>
        public bool IsLeftStickUp()
        {
            var pad = GamePad.GetState(playerindex);
            if (pad.IsConnected)
            {

                var axis = CurrentGamePadStates.ThumbSticks;
                if (axis.Left.Y > 0.0f)
                {
                    return LastGamePadStates.ThumbSticks.Left.Y == 0.0f;
                }
            }

            return false;

        }
        /// <summary>
        /// Same edge rule as IsLeftStickUp, for negative Y.
        /// </summary>
        public bool IsLeftStickDown()
        {
            var pad = GamePad.GetState(playerindex);
            if (pad.IsConnected)
            {
                var axis = CurrentGamePadStates.ThumbSticks;

                if (axis.Left.Y < 0.0f)
                {
                    return LastGamePadStates.ThumbSticks.Left.Y == 0.0f;
                }

            }
            return false;

        }
        /// <summary>
        /// Same edge rule on the X axis, for negative X.
        /// </summary>
        public bool IsLeftStickLeft()
        {
            var pad = GamePad.GetState(playerindex);
            if (pad.IsConnected)
            {
                var axis = CurrentGamePadStates.ThumbSticks;
                if (axis.Left.X < 0.0f)
                {
                    return LastGamePadStates.ThumbSticks.Left.X == 0.0f;
                }

            }
            return false;

        }
        /// <summary>
        /// Same edge rule on the X axis, for positive X.
        /// </summary>
        public bool IsLeftStickRight()
        {
            var pad = GamePad.GetState(playerindex);
            if (pad.IsConnected)
            {
                var axis = CurrentGamePadStates.ThumbSticks;
                if (axis.Left.X > 0.0f)
                {
                    return LastGamePadStates.ThumbSticks.Left.X == 0.0f;
                }
            }
            return false;
        }

    }
}
