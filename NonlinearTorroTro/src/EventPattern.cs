using System.Collections.Generic;

namespace Nonlinear.TorroTro {

	/// <summary>
	/// An event script: its elements run in order, each after waiting its frames.
	/// </summary>
	class EventPattern {

		#region fields
		readonly List<EventElement> elementList;

		int elementIndex;   // 次に発行する要素
		int frameCount;     // その要素を待ったフレーム数
		#endregion

		public EventPattern(List<EventElement> elementList) {
			this.elementList = elementList;
		}

		#region methods
		// 待ち時間を一フレーム進める
		public void Increment() {
			this.frameCount++;
		}

		// 現在の要素を発行済みにして次の要素へ
		public void MoveNext() {
			this.elementIndex++;
			this.frameCount = 0;
		}

		public void Reset() {
			this.elementIndex = 0;
			this.frameCount   = 0;
		}
		#endregion

		#region properties
		public EventElement CurrentElement {
			get { return this.elementList[this.elementIndex]; }
		}

		public bool IsOver {
			get { return this.elementIndex >= this.elementList.Count; }
		}

		// The current element has waited its frames and is issued this frame.
		public bool IsDue {
			get { return !IsOver && this.frameCount >= CurrentElement.Frames; }
		}
		#endregion
	}
}
