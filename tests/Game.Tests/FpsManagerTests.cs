/*
 * Checks FpsManager's pacing without the game. Update runs the callback at most once per frame
 * period, and SleepTime gives the wait until the next frame, never negative. At 50 fps a frame is
 * 20 ms, so 400 ms of looping should run about 20 frames.
 */
using System.Diagnostics;
using System.Threading;
using Xunit;

namespace Nonlinear.TorroTro {

	public class FpsManagerTests {

		[Fact]
		public void TheUpdateLoopRunsFramesAtTheGivenRate() {
			// UpdateScreen's loop: Update, then sleep SleepTime.
			FpsManager fps = new FpsManager(50);
			int frames = 0;
			Stopwatch sw = Stopwatch.StartNew();
			while (sw.ElapsedMilliseconds < 400) {
				fps.Update(() => frames++);
				int sleep = fps.SleepTime;
				Assert.InRange(sleep, 0, 20);
				Thread.Sleep(sleep);
			}
			Assert.InRange(frames, 18, 22);
		}

		[Fact]
		public void AFrameIsNotRunTwiceAndALateLoopNeverGetsANegativeSleep() {
			FpsManager fps = new FpsManager(20);
			int frames = 0;
			fps.Update(() => frames++);
			fps.Update(() => frames++);
			// A second Update in the same frame period runs nothing.
			Assert.Equal(1, frames);
			Thread.Sleep(120);    // more than two frames late
			Assert.Equal(0, fps.SleepTime);
			fps.Update(() => frames++);
			fps.Update(() => frames++);
			// Being over two frames late still adds only one frame, with no catching up, and the
			// next sleep is again positive.
			Assert.Equal(2, frames);
			Assert.InRange(fps.SleepTime, 1, 50);
		}
	}
}
