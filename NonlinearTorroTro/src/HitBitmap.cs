/*
 * Builds sprite images with their hit boxes and files them in a caller's dictionary under integer
 * keys. LoadBitmap reads the PNG for an index, loadHitBitmap stores it as is, and
 * loadHitBitmapPair also stores a mirrored copy whose hit box is reflected across the image width.
 * Callers fill the dictionary once and then read the stored instances through the properties.
 */
using System.Collections.Generic;
using System.Drawing;

namespace Nonlinear.TorroTro {

	/// <summary>
	/// A sprite image with its hit box in the image's own pixels (inclusive bounds) and the
	/// horizontal offset at which it is drawn.
	/// </summary>
	class HitBitmap {

		#region fields
		readonly Bitmap bitmap;
		readonly int localHitLeft;
		readonly int localHitTop;
		readonly int localHitRight;
		readonly int localHitBottom;
		readonly int directionOffset;
		#endregion

		public HitBitmap(Bitmap bitmap, int left, int top, int right, int bottom, int directionOffset = 0) {
			this.bitmap = bitmap;
			this.localHitLeft = left;
			this.localHitTop = top;
			this.localHitRight = right;
			this.localHitBottom = bottom;
			this.directionOffset = directionOffset;
		}

		#region methods
		/// <summary>
		/// pathPrefix + index + ".png" を読み込み（マゼンタを透過色にする）、dict[index] に登録します。
		/// </summary>
		public static void loadHitBitmap(Dictionary<int, HitBitmap> dict, string pathPrefix, int index,
			int left, int top, int right, int bottom) {
			dict[index] = new HitBitmap(LoadBitmap(pathPrefix, index), left, top, right, bottom);
		}

		/// <summary>
		/// 左向きの画像を dict[2 * index] に、左右反転した画像を反転した当たり判定と directionOffset で
		/// dict[2 * index + 1] に登録します（呼び出し側は 2 * frame + (int)direction で引きます）。
		/// </summary>
		public static void loadHitBitmapPair(Dictionary<int, HitBitmap> dict, string pathPrefix, int index,
			int left, int top, int right, int bottom, int directionOffset = 0) {
			Bitmap leftBitmap = LoadBitmap(pathPrefix, index);
			// The flip works on a copy, so the left-facing image stays unflipped.
			Bitmap rightBitmap = (Bitmap)leftBitmap.Clone();
			rightBitmap.RotateFlip(RotateFlipType.RotateNoneFlipX);
			// Mirroring maps column c to w - 1 - c, so left and right swap roles: with w = 24, a
			// box of 1..20 becomes 3..22.
			int w = leftBitmap.Width;
			// Only the mirrored entry takes directionOffset; the left-facing one keeps 0.
			dict[2 * index + (int)Direction.Left] = new HitBitmap(leftBitmap, left, top, right, bottom);
			dict[2 * index + (int)Direction.Right]
				= new HitBitmap(rightBitmap, w - 1 - right, top, w - 1 - left, bottom, directionOffset);
		}

		static Bitmap LoadBitmap(string pathPrefix, int index) {
			Bitmap bitmap = new Bitmap(pathPrefix + index + ".png");
			bitmap.MakeTransparent(Color.Magenta);
			return bitmap;
		}
		#endregion

		#region properties
		public Bitmap Bitmap {
			get { return this.bitmap; }
		}

		public int LocalHitLeft {
			get { return this.localHitLeft; }
		}

		public int LocalHitTop {
			get { return this.localHitTop; }
		}

		public int LocalHitRight {
			get { return this.localHitRight; }
		}

		public int LocalHitBottom {
			get { return this.localHitBottom; }
		}

		public int DirectionOffset {
			get { return this.directionOffset; }
		}
		#endregion
	}
}
