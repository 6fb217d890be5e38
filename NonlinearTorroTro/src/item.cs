/*
 * Collectible pickups placed on the tile grid. Each Item cycles its sprite through bitmaps 0, 1,
 * 2, 1 for 16 frames each, and looks frames up in Base.ItemHitBitmaps by its ItemType. Potion,
 * Flask and Herb differ only in the type they set, and Herb also carries an ID. IsPresent can be
 * set from outside, and Initialize puts it back to true.
 */
using System.Drawing;

namespace Nonlinear.TorroTro {
	class Item : Collidable {

		#region fields
		AnimationPattern animationPattern;

		protected ItemType itemType;
		protected bool isPresent = true;
		#endregion

		/// <summary>
		/// x and y are tile coordinates, converted here to pixels.
		/// </summary>
		public Item(
			float x, 
			float y) 
			: base(x * Base.TileWidth, y * Base.TileHeight)
		{			
			this.animationPattern = new AnimationPattern(new int[,] {
				{0, 16},
				{1, 16},
				{2, 16},
				{1, 16}
			});
			this.currentHitBitmap 
				= Base.ItemHitBitmaps[itemType][0];
			// Gives the item a hit box at once, before its first Update.
			UpdateHitBox();
		}

		#region methods(utilities)
		public void Update() {
			// The animation advances first, so the hit box is built from the bitmap shown on this
			// frame.
			UpdateBitmap();
			UpdateHitBox();
		}

		void UpdateBitmap() {
			this.animationPattern.Increment();
			this.currentHitBitmap 
				= Base.ItemHitBitmaps[itemType][animationPattern.GetBitmapIndex()];
		}

		public void Initialize() {
			this.isPresent = true;
			// Also restarts the animation from its first frame.
			this.animationPattern.ResetCount();
		}

		public void Draw(Graphics graphics, int dx, int dy) {
			graphics.DrawImage(this.currentHitBitmap.Bitmap, 
				X + dx - 1, Y + dy);
		}
		#endregion

		#region properties
		public ItemType ItemType {
			get { return this.itemType; }
		}

		public bool IsPresent {
			set { this.isPresent = value; }
			get { return this.isPresent; }
		}
		#endregion
	}

	class Potion : Item {
		public Potion(
			float x, 
			float y) 
			: base(x, y)
		{	
			// Set after the base constructor has run. Update then looks the bitmaps up under this
			// type.
			itemType = ItemType.Potion;
		}
	}

	class Flask : Item {
		public Flask(
			float x, 
			float y) 
			: base(x, y)
		{	
			itemType = ItemType.Flask;
		}
	}

	class Herb : Item {

		#region fields
		int id;
		#endregion

		public Herb(
			float x, 
			float y,
			int id)
			: base(x, y)
		{	
			this.id = id;
			itemType = ItemType.Herb;
		}

		#region properties
		public int ID {
			set { this.id = value; }
			get { return this.id; }
		}
		#endregion
	}
}
