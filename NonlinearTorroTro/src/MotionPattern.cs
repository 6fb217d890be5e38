/*
 * Cycles through an ordered list of motion elements that an enemy runs for one state. The enemy
 * calls CurrentAct to run the current element's motion and then Increment to advance it. It reads
 * GetCount as the frame number within the element and GetBitmapIndex for the sprite. ResetCount,
 * Skip and ResetAnimation rewind or jump. The list must be set and non-empty before any of these
 * calls.
 */
using System.Collections.Generic;

namespace Nonlinear.TorroTro
{
    internal class MotionPattern
    {
        private List<MotionElement> motionList;
        private int currentMotionIndex;

        public List<MotionElement> MotionList
        {
            get { return motionList; }
            set { motionList = value; }
        }

        public void Increment()
        {
            MotionElement motionElement = motionList[currentMotionIndex];
            motionElement.Increment();
            if (motionElement.FrameCount == 0)
            {
                currentMotionIndex = (currentMotionIndex + 1)%motionList.Count;
            }
        }

        public void ResetCount()
        {
            // Only the current element needs clearing: within this class an element is left only
            // after its count wraps to 0 or Skip clears it.
            motionList[currentMotionIndex].FrameCount = 0;
            motionList[currentMotionIndex].AnimationPattern.ResetCount();
            currentMotionIndex = 0;
        }

        public void ResetAnimation()
        {
            motionList[currentMotionIndex].AnimationPattern.ResetCount();
        }

        public void Skip()
        {
            motionList[currentMotionIndex].FrameCount = 0;
            motionList[currentMotionIndex].AnimationPattern.ResetCount();
            currentMotionIndex = (currentMotionIndex + 1)%motionList.Count;
        }

        public int GetCount()
        {
            return motionList[currentMotionIndex].FrameCount;
        }

        public int GetBitmapIndex()
        {
            return motionList[currentMotionIndex].AnimationPattern.GetBitmapIndex();
        }

        public void CurrentAct()
        {
            motionList[currentMotionIndex].Motion.Act();
        }
    }
}
