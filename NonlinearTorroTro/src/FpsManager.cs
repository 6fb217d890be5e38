using System;
using System.Diagnostics;

namespace Nonlinear.TorroTro {

	/// <summary>
	/// Paces the update loop at a fixed number of frames per second on a Stopwatch schedule:
	/// frame n is due at n / fps seconds after the first Update.
	/// </summary>
	class FpsManager {

		readonly int fps;
		readonly Stopwatch stopwatch = new Stopwatch();
		long frameCount;    // 実行したフレームの数

		public FpsManager(int fps) {
			this.fps = fps;
		}

		/// <summary>
		/// 次のフレームの時刻になっていれば action を実行します。
		/// </summary>
		public void Update(Action action) {
			if (!stopwatch.IsRunning) stopwatch.Start();
			if (stopwatch.ElapsedMilliseconds < NextFrameTime) return;
			frameCount++;
			// A loop that fell more than a frame behind continues from now instead of catching up.
			if (stopwatch.ElapsedMilliseconds >= NextFrameTime) frameCount = stopwatch.ElapsedMilliseconds * fps / 1000 + 1;
			action();
		}

		long NextFrameTime {
			get { return frameCount * 1000 / fps; }
		}

		/// <summary>
		/// 次のフレームまでのミリ秒数（0以上）
		/// </summary>
		public int SleepTime {
			get { return (int)Math.Max(0, NextFrameTime - stopwatch.ElapsedMilliseconds); }
		}
	}
}
