/*
 * Represents one timed step of a motion pattern: a motion to run, the number of frames it lasts
 * and the animation that plays with it. Increment advances both counters. frameCount wraps to 0
 * after frameMax frames, which is how MotionPattern knows to move to the next step.
 */
using System;

namespace Nonlinear.TorroTro
{
    internal class MotionElement
    {
        private readonly Motion motion;
        private readonly int frameMax;
        private int frameCount;
        private readonly AnimationPattern animationPattern;

        public MotionElement(Motion motion, int frameMax, AnimationPattern animationPattern)
        {
            this.motion = motion;
            this.frameMax = frameMax;
            this.frameCount = 0;
            this.animationPattern = animationPattern;
        }

        public void Increment()
        {
            // With frameMax 0, this logs the element, and the integer modulo below then throws
            // DivideByZeroException.
            if (frameMax == 0)
            {
                Console.WriteLine("motion:" + motion + " animationpattern:" + animationPattern);
            }

            frameCount = (frameCount + 1)%frameMax;
            animationPattern.Increment();
        }

        public Motion Motion
        {
            get { return motion; }
        }

        public int FrameMax
        {
            get { return frameMax; }
        }

        public int FrameCount
        {
            get { return frameCount; }
            set { frameCount = value; }
        }

        public AnimationPattern AnimationPattern
        {
            get { return animationPattern; }
        }
    }
}
