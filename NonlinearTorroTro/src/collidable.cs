/*
 * Base class for objects that take part in collision checks, all in topmost pixel coordinates. It
 * keeps a float position and velocity plus a cached hit rectangle. UpdateHitBox rebuilds that
 * rectangle from the current HitBitmap, and both CollideWith overloads read only the cached edges.
 * Subclasses must therefore call UpdateHitBox after moving or after changing currentHitBitmap.
 */
using System.Drawing;

namespace Nonlinear.TorroTro {
	/*========================================================

		衝突判定が行われるオブジェクトの抽象基底クラスです。
		扱うものは原則としてトップレベルの座標系 (Topmost Coordinate)
		で与えられます。

	========================================================*/
	abstract class Collidable {

		#region fields
		/*
		  >>> PART 1: FIELDS <<<
		*/

		protected float  x;          // 水平座標
		protected float  y;          // 垂直座標
		protected float  vx;         // 水平方向の速度
		protected float  vy;         // 垂直方向の速度
		protected int    hitLeft;    // 当たり判定の左端座標
		protected int    hitRight;   // 当たり判定の右端座標
		protected int    hitTop;     // 当たり判定の上端座標
		protected int    hitBottom;  // 当たり判定の下端座標
		protected Direction direction; // オブジェクトの向き
		/// <summary>
		/// Supplies the local hit edges and the direction offset. It must be set before
		/// UpdateHitBox, OffsettedX, Width or Height are used.
		/// </summary>
		protected HitBitmap currentHitBitmap; // 現在の当たり判定画像
		#endregion

		#region constructors
		/*
		  >>> PART 2: CONSTRUCTORS <<<
		*/
		public Collidable() {
		}

		public Collidable(
			float x, 
			float y, 
			Direction direction = Direction.Left, 
			float vx = 0, 
			float vy = 0) 
		{
			this.x         = x;
			this.y         = y;
			this.direction = direction;
			this.vx        = vx;
			this.vy        = vy;
		}
		#endregion

		#region methods(utilities)
		/*
		  >>> PART 3: METHODS <<<
		*/
		protected void UpdateHitBox() {
			// Horizontal edges start from OffsettedX, so a facing change that shifts the sprite
			// also shifts the box. Vertical edges start from the plain Y.
			this.hitLeft   = OffsettedX + currentHitBitmap.LocalHitLeft;
			this.hitRight  = OffsettedX + currentHitBitmap.LocalHitRight;
			this.hitTop    = Y + currentHitBitmap.LocalHitTop;
			this.hitBottom = Y + currentHitBitmap.LocalHitBottom;
		}

		// 当たり判定オブジェクトとの衝突判定
		public bool CollideWith(Collidable that) {
			// Edges are inclusive, so touching counts as a hit. A box with right edge 10 collides
			// with one whose left edge is 10.
			if (HitRight >= that.HitLeft &&
				HitLeft <= that.HitRight &&
				HitTop  <= that.HitBottom &&
				HitBottom >= that.HitTop) 
			{
				return true;
			} else {
				return false;
			}
		}

		// 当たり判定矩形との衝突判定
		public bool CollideWith(
			int left, 
			int top, 
			int right, 
			int bottom) 
		{
			// Same inclusive test against a rectangle given directly in pixel coordinates, such as
			// an attack area.
			if (HitRight >= left &&
				HitLeft <= right &&
				HitTop  <= bottom &&
				HitBottom >= top) 
			{
				return true;
			} else {
				return false;
			}
		}
		#endregion

		#region propertis
		public int X {
			// The cast truncates toward zero, so x = 3.9 gives 3.
			get { return (int)x; }
		}

		public int OffsettedX {
			get { return (int)x + currentHitBitmap.DirectionOffset; }
		}

		public int Y {
			get { return (int)y; }
		}

		public int HitLeft {
			get { return hitLeft; }
		}

		public int HitRight {
			get { return hitRight; }
		}

		public int HitTop {
			get { return hitTop; }
		}

		public int HitBottom {
			get { return hitBottom; }
		}

		/// <summary>
		/// Width and Height come from the whole bitmap, not the hit rectangle.
		/// </summary>
		public int Width {
			get { return currentHitBitmap.Bitmap.Width; }
		}

		public int Height {
			get { return currentHitBitmap.Bitmap.Height; }
		}

		public Direction Direction {
			set { this.direction = value; }
			get { return this.direction; }
		}
		#endregion
	}
}
