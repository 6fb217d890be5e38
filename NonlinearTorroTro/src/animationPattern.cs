/*
 * Plays frame-counted sprite animations. An AnimationPattern walks a looping list of
 * AnimationElement steps, and each step names a bitmap index and how many Increment calls it
 * lasts. A step with no frame count never advances, which gives a single-image pattern. Callers
 * advance the pattern once per frame with Increment and read GetBitmapIndex to draw.
 */
using System.Collections.Generic;

namespace Nonlinear.TorroTro {
	class AnimationElement {

		#region fields
		readonly int bitmapIndex;
		readonly int? frameMax;

		int frameCount;
		#endregion

		public AnimationElement(int bitmapIndex, int? frameMax) {
			this.bitmapIndex = bitmapIndex;
			this.frameMax    = frameMax;
			this.frameCount  = 0;
		}

		#region properties
		public int  BitmapIndex {
			get { return this.bitmapIndex; }
		}

		public int? FrameMax {
			get { return this.frameMax; }
		}

		public int FrameCount {
			set { this.frameCount = value; }
			get { return this.frameCount; }
		}
		#endregion

		#region methods
		public void Increment() {
			if (!this.frameMax.HasValue) {
				return;
			}
			// Pre-increment and then modulo wraps the count back to 0 when it reaches frameMax.
			// With frameMax 16 the count runs 1 to 15 and then 0.
			this.frameCount = ++this.frameCount % this.frameMax.Value;
		}
		#endregion
	}

	class AnimationPattern {
		
		#region fields

		int currentAnimationIndex;
		List<AnimationElement> animationList 
			= new List<AnimationElement>();
		#endregion

		#region constructors
		public AnimationPattern(int index) {
			this.animationList.Add(new AnimationElement(index, null));
		}

		/// <summary>
		/// Each row is {bitmap index, frame count}, so every step built here has a FrameMax and
		/// advances.
		/// </summary>
		public AnimationPattern(int[, ] data) {
			for (int i = 0; i < data.GetLength(0); i++) {
				this.animationList.Add(new AnimationElement(data[i, 0], data[i, 1]));
			}
		}
		#endregion

		#region methods
		public void Increment() {
			AnimationElement element 
				= this.animationList[this.currentAnimationIndex];
			if (element.FrameMax == null) {
				return;
			} else {
				element.Increment();
				// A count of 0 right after Increment means the step has just finished, so the
				// pattern moves to the next step and wraps at the end. {0,8},{1,8},{2,8},{1,8}
				// shows bitmaps 0, 1, 2, 1 for 8 calls each, 32 calls per cycle.
				if (element.FrameCount == 0) {
					this.currentAnimationIndex 
						= ++this.currentAnimationIndex 
						% this.animationList.Count;
				}
			}
		}

		public void ResetCount() {
			// Only the current step's count needs zeroing, because the pattern leaves a step only
			// once that step's count has wrapped to 0.
			this.animationList[currentAnimationIndex].FrameCount = 0;
			this.currentAnimationIndex = 0;
		}

		public int GetBitmapIndex() {
			return this.animationList[currentAnimationIndex].BitmapIndex;
		}

		public int GetCount() {
			return this.animationList[currentAnimationIndex].FrameCount;
		}
		#endregion
	}
}
