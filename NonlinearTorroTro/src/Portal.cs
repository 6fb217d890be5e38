/*
 * Collidable trigger areas that carry a destination stage name and destination coordinates. Each
 * subclass turns a tile position into pixels with a fixed offset and sets a fixed-size hit box
 * there. Sizes run from a 1 by 143 pixel strip for VirtualLeftwardPortal to a 24 by 5 pixel pad
 * for StageEntrancePortal. The base constructor sets neither a position nor a hit box.
 */
namespace Nonlinear.TorroTro
{
    internal class Portal : Collidable
    {
        private string stageName;
        private int destX;
        private int destY;

        public Portal(string stageName, int destX, int destY)
        {
            this.stageName = stageName;
            this.destX = destX;
            this.destY = destY;
        }

        public string StageName
        {
            get { return stageName; }
        }

        public int DestX
        {
            get { return destX; }
        }

        public int DestY
        {
            get { return destY; }
        }
    }

    internal class InterstagePortal : Portal
    {
        public InterstagePortal(float x, float y, string stageName, int destX, int destY)
            : base(stageName, destX, destY)
        {
            // With x and y in tiles, the box starts 7 pixels right of and 42 pixels below the tile
            // corner and spans 8 by 5 pixels. The other portals follow the same scheme with their
            // own offsets and sizes.
            this.x = x*Base.TileWidth + 7;
            this.y = y*Base.TileHeight + 42;
            // The hit box is set directly from the truncated position, not from a bitmap.
            hitLeft = (int) this.x;
            hitTop = (int) this.y;
            hitRight = hitLeft + 8;
            hitBottom = hitTop + 5;
        }
    }

    internal class StageEntrancePortal : Portal
    {
        public StageEntrancePortal(float x, float y, string stageName, int destX, int destY)
            : base(stageName, destX, destY)
        {
            this.x = x*Base.TileWidth + 12;
            this.y = y*Base.TileHeight + 66;
            hitLeft = (int) this.x;
            hitTop = (int) this.y;
            hitRight = hitLeft + 24;
            hitBottom = hitTop + 5;
        }
    }

    internal class CaveEntrancePortal : Portal
    {
        public CaveEntrancePortal(float x, float y, string stageName, int destX, int destY)
            : base(stageName, destX, destY)
        {
            this.x = x*Base.TileWidth + 33;
            this.y = y*Base.TileHeight + 66;
            hitLeft = (int) this.x;
            hitTop = (int) this.y;
            hitRight = hitLeft + 7;
            hitBottom = hitTop + 5;
        }
    }

    internal class VirtualLeftwardPortal : Portal
    {
        public VirtualLeftwardPortal(float x, float y, string stageName, int destX, int destY)
            : base(stageName, destX, destY)
        {
            this.x = x*Base.TileWidth;
            this.y = y*Base.TileHeight;
            hitLeft = (int) this.x;
            hitTop = (int) this.y;
            hitRight = hitLeft + 1;
            hitBottom = hitTop + 143;
        }
    }

    internal class VirtualRightwardPortal : Portal
    {
        public VirtualRightwardPortal(float x, float y, string stageName, int destX, int destY)
            : base(stageName, destX, destY)
        {
            // Placed 22 pixels into the tile and 23 pixels wide, as a full-height 143-pixel strip
            // like VirtualLeftwardPortal's.
            this.x = x*Base.TileWidth + 22;
            this.y = y*Base.TileHeight;
            hitLeft = (int) this.x;
            hitTop = (int) this.y;
            hitRight = hitLeft + 23;
            hitBottom = hitTop + 143;
        }
    }
}
