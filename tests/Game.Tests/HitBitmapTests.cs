/*
 * Checks how HitBitmap pairs are built. A 4x2 temporary PNG, with a red pixel at the left and
 * magenta at the right, is loaded as the pair for index 1. The pair is stored under keys 2 * index
 * plus the Direction value. The left image keeps its pixels as drawn, while the right one is
 * mirrored together with its hit box and gets the offset passed in. The second test checks that
 * the hero's images keep his body box in place when he turns.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Xunit;

namespace Nonlinear.TorroTro {

	[Collection("Game")]
	public class HitBitmapTests {

		readonly GameFixture game;

		public HitBitmapTests(GameFixture game) {
			this.game = game;
		}

		[Fact]
		public void PairStoresTheImageFacingLeftAndItsMirrorWithMirroredBoxFacingRight() {
			string prefix = Path.Combine(Path.GetTempPath(), "hitbitmap-test-");
			using (Bitmap image = new Bitmap(4, 2)) {
				image.SetPixel(0, 0, Color.Red);
				image.SetPixel(3, 0, Color.Magenta);
				image.Save(prefix + "1.png", ImageFormat.Png);
			}
			var dict = new Dictionary<int, HitBitmap>();
			HitBitmap.loadHitBitmapPair(dict, prefix, 1, 0, 0, 1, 1, 5);
			// Deleted right after loading; by then the bitmaps have been read from the file.
			File.Delete(prefix + "1.png");

			HitBitmap left = dict[2 * 1 + (int)Direction.Left], right = dict[2 * 1 + (int)Direction.Right];
			Assert.Equal(Color.Red.ToArgb(), left.Bitmap.GetPixel(0, 0).ToArgb());
			Assert.Equal(0, left.Bitmap.GetPixel(3, 0).A);    // magenta is transparent
			Assert.Equal(Color.Red.ToArgb(), right.Bitmap.GetPixel(3, 0).ToArgb());
			Assert.Equal(0, right.Bitmap.GetPixel(0, 0).A);
			Assert.Equal(new[] { 0, 0, 1, 1, 0 },
				new[] { left.LocalHitLeft, left.LocalHitTop, left.LocalHitRight, left.LocalHitBottom, left.DirectionOffset });
			// Mirrored within width 4, the box 0..1 becomes 4-1-1 = 2 to 4-1-0 = 3.
			Assert.Equal(new[] { 2, 0, 3, 1, 5 },
				new[] { right.LocalHitLeft, right.LocalHitTop, right.LocalHitRight, right.LocalHitBottom, right.DirectionOffset });
		}

		[Fact]
		public void TheHeroTurningKeepsHisBodyBoxInPlace() {
			// Base.JOCKO_DOFFSET is the offset the facing-right images are drawn at.
			HitBitmap left = Base.JockoHitBitmaps[0], right = Base.JockoHitBitmaps[1];
			Assert.Equal(0, left.Bitmap.GetPixel(0, 0).A);    // the shipped image's magenta is transparent
			// Equal sums on both sides mean turning moves neither edge of the body box.
			Assert.Equal(left.LocalHitLeft + left.DirectionOffset, right.LocalHitLeft + right.DirectionOffset);
			Assert.Equal(left.LocalHitRight + left.DirectionOffset, right.LocalHitRight + right.DirectionOffset);
		}
	}
}
