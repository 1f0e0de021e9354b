/*
 * Plays a frame sequence against a millisecond clock: Update adds elapsed game time to the timer,
 * and CurrentFrame maps that timer onto the sequence's items, each keyed by a cumulative Time, to
 * pick a frame array to draw. Reset clears the sequence and the clock together.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace OctagonLibrary.SpriteAnimation
{
    public class SpriteEffect
    {
        /// <summary>
        /// Milliseconds since the last Reset; it is never wrapped, and looping comes only from the
        /// modulo in CurrentFrame.
        /// </summary>
        private int timer = 0;
        private Sequence sequence = null;
        private Vector3 position = Vector3.Zero;
        private float angle = 0f;
        private float scale = 1f;

        public Sequence Sequence
        {
            get { return sequence; }
            set { this.sequence = value; }
        }

        public Vector3 Position
        {
            get { return position; }
            set { position = value; }
        }

        public float Angle
        {
            get { return angle; }
            set { angle = value; }
        }

        public float Scale
        {
            get { return scale; }
            set { scale = value; }
        }

        public int Timer
        {
            get { return timer; }
            set { timer = value; }
        }

        public Frame[] CurrentFrame
        {
            get
            {
                if(sequence == null)
                {
                    return null;
                }
                // The last item's Time is the sequence length, and the search returns the first
                // item whose Time is at or past the current time, so it assumes Times ascend.
                // Example: Times 100, 200, 300, looping, timer 450 gives time 150 and returns item
                // 1 (Time 200).
                float MaxTime = sequence.Items[sequence.Items.Length - 1].Time;
                float time = sequence.Loop ? timer % MaxTime : timer;
                // A non-looping sequence yields null once the timer passes its length, so nothing
                // is drawn.
                if(timer > MaxTime && !sequence.Loop)
                {
                    return null;
                }
                else if(time == 0f)
                {
                    //当前时间で描画
                    return sequence.Items[0].Frame;
                }
                else
                {
                    int index = 0;
                    for (int i = 0; i < sequence.Items.Length; i++)
                    {
                        float thistime = sequence.Items[i].Time;
                        if (thistime >= time)
                        {
                            index = i;
                            break;
                        }
                    }
                    return sequence.Items[index].Frame;
                }
            }
        }
        public void Reset()
        {
            sequence = null;
            timer = 0;
        }

        public void Update(GameTime gametime)
        {
            // The cast drops fractional milliseconds each call; a 16.67 ms step adds 16.
            this.timer += (int)gametime.ElapsedGameTime.TotalMilliseconds;
        }
    }
}
