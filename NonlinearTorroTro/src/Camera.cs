/*
 * Keeps the view's top-left pixel offset so the jocko sits at screen centre, clamped on each
 * Update to the tilemap's pixel width and height.
 */
using System;
using System.Linq;

namespace Nonlinear.TorroTro
{
    class Camera  // カメラここから
    {
        private int x, y;  // 現在のカメラの位置

        public void Update(Tilemap tilemap, Jocko jocko)
        {
            Adjust(tilemap, jocko);
        }
        private void Adjust(Tilemap tilemap, Jocko jocko)  // カメラ移動の調整
        {
            x = jocko.X - (Base.ScreenWidth - jocko.Width) / 2;
            y = jocko.Y - (Base.ScreenHeight - jocko.Height) / 2;
            // Max then Min holds x between 0 and the map width in pixels minus one screen width.
            x = Math.Min(Math.Max(x, 0), tilemap.Width * Base.TileWidth - Base.ScreenWidth);  // 左端を0とする．      jockoが画面の半分をさしかかったら，移動．
            y = Math.Min(Math.Max(y, 0), tilemap.Height * Base.TileHeight - Base.ScreenHeight);  // こっちは右ではなく下
        }

        // ゲッター
        public int X => x;
        public int Y => y;
    }  // カメラここまで
}
