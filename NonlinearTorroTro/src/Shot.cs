/*
 * Flying projectiles, each run by a table that maps its state to a motion pattern. Each concrete
 * subclass fills that table in its constructor and sets the starting state. Every Update advances
 * the break counter, runs the current state's act (which sets vx and vy), then advances the
 * bitmap, moves by that velocity and refreshes the hit box. Crush switches to the Breaking state
 * and starts a 60-step countdown; when it ends, IsPresent turns false. CollideWith is each shape's
 * own tile test and only reports a hit. Draw uses the same countdown to make a breaking shot
 * blink.
 */
using System.Collections.Generic;

using System.Drawing;

namespace Nonlinear.TorroTro
{
    abstract class Shot : Collidable
    {
        // ----変数領域----

        private int damageCount = 0;
        /// <summary>
        /// Key into Base.ShotHitBitmaps. The base classes never set it, so each concrete subclass
        /// constructor must assign it before the first Update.
        /// </summary>
        protected ShotType shotType;  // 弾種
        /// <summary>
        /// Must be a key of motionPatternDictionary at every Update, or the dictionary indexer
        /// throws KeyNotFoundException. ParabolicShot leaves it unset, so its subclasses assign it.
        /// </summary>
        protected ShotState currentState;  // 現在の状態
        /// <summary>
        /// Turns false only in IncrementLoop, at the end of the countdown that Crush starts.
        /// </summary>
        private bool isPresent = true;
        /// <summary>
        /// Holds one pattern per state. Each concrete subclass adds a Breaking entry so that Crush
        /// always finds a pattern.
        /// </summary>
        protected Dictionary<ShotState, MotionPattern> motionPatternDictionary = new Dictionary<ShotState, MotionPattern>();
        // ===============

        protected Shot(float x, float y, Direction direction) : base(x, y, Direction.Left, 0, 0)  // Collidableの第3引数は初期化のため
        {
            // Overwrites the placeholder Left passed to the base, so the real heading is in place
            // before any act runs.
            this.direction = direction;
        }
        /// <summary>
        /// True when a wall tile lies under the corners this shot type tests. The method changes no
        /// state itself.
        /// </summary>
        public abstract bool CollideWith(Tilemap tilemap);

        public void Update()
        {
            // The order is state act, then bitmap and position. The velocity set by the act is
            // applied in the same update.
            IncrementLoop();
            UpdateMotion();
            Move();
        }
        private void IncrementLoop()
        {
            // Crush sets 60, and removal comes when the count falls from 1, so the break lasts
            // about 60 updates.
            if (damageCount == 1) isPresent = false;  // 消滅処理
            // Flying shots keep 0 here, so IncrementLoop does nothing until Crush is called.
            if (damageCount > 0) damageCount--;
        }
        private void Move()
        {
            // The bitmap is updated before the position changes, so the hit box below is built
            // from this frame's bitmap.
            UpdateBitmap();
            x += vx;  // 毎回座標を更新する．
            y += vy;
            // Runs after x and y change, so the next CollideWith and IsOutOfCamera calls see the
            // new position.
            UpdateHitBox();  // 当たり判定範囲を更新
        }
        private void UpdateBitmap()
        {
            // The bitmap index is read before Increment, so the current frame is drawn first.
            currentHitBitmap = Base.ShotHitBitmaps[shotType][motionPatternDictionary[currentState].GetBitmapIndex()];  // 弾種に応じて，弾を変更する．
            // Increment also moves the count that GetCount returns, which is the t used by the
            // parabolic acts.
            motionPatternDictionary[currentState].Increment();
        }
        private void UpdateMotion()
        {
            motionPatternDictionary[currentState].CurrentAct();  // 状態ごとのMotionに定められたメソッドを呼び出す．
        }
        /// <summary>
        /// All acts share this four-float signature so they fit Motion. Parameters an act does not
        /// need are ignored.
        /// </summary>
        public void Stay(float p0, float p1, float p2, float p3)  // 動かない
        {
            vx = 0;
            vy = 0;
        }
        public void GoLeft(float p0, float p1, float p2, float p3)  // 左方向に等速運動
        {
            direction = Direction.Left;
            vx = -p0;  // -が左に行く
            vy = 0;
        }
        public void GoRight(float p0, float p1, float p2, float p3)  // 右方向に等速運動
        {
            direction = Direction.Right;
            vx = p0;
            vy = 0;
        }
        /// <summary>
        /// vx is left unchanged. In DropShot the Stay element has already set it to 0, so the shot
        /// falls straight down.
        /// </summary>
        public void Drop(float p0, float p1, float p2, float p3)  // 降下
        {
            // The speed builds up every frame, so the fall speeds up without limit.
            vy += 0.3f;  // 0.3fを変えると，重力変化
        }
        public void GoLeftParabolically(float p0, float p1, float p2, float p3)  // 重力の影響の左方向への運動
        {
            direction = Direction.Left;
            // t is the count read from the current pattern. With ivy=-6 and p2=0.3, t=10 gives
            // vy=-3, which is still rising.
            int t = motionPatternDictionary[currentState].GetCount();  // 時間tは経過時間×定数なので，count値にして，時間変化を実装できる．
            vx = -p0;
            // vy grows by p2 each counted frame. With ivy=-6 and p2=0.3 it turns downward after 20
            // frames.
            vy = p1 + t * p2;
        }
        public void GoRightParabolically(float p0, float p1, float p2, float p3)  // 重力の影響の右方向への運動
        {
            direction = Direction.Right;
            int t = motionPatternDictionary[currentState].GetCount();
            vx = +p0;
            // vx stays constant at ivx while vy changes linearly with t. The per-frame position
            // steps therefore trace a parabola.
            vy = p1 + t * p2;
        }
        /// <summary>
        /// Tile size is 24 px. The hit box edges are turned into tile indices.
        /// </summary>
        public void BreakBlock(Tilemap tilemap) => tilemap.CheckAttack(hitLeft / Base.TileWidth, hitTop / Base.TileHeight, hitRight / Base.TileWidth, hitBottom / Base.TileHeight);
        public void Crush()        // 壊れ行為
        {
            // Switching the state makes the next UpdateMotion run the Breaking element's Stay, so
            // the shot halts in place.
            currentState = ShotState.Breaking;
            damageCount = 60;
        }
        public void Draw(Graphics graphics, int dx, int dy)  // 弾（画像）の描画メソッド
        {
            // Blinks during Breaking. Hidden for FPSFlag frames, then shown for FPSFlag frames.
            // When damageCount is 0 the shot is always drawn.
            if (damageCount % (2 * Base.FPSFlag) >= Base.FPSFlag) return;
            graphics.DrawImage(currentHitBitmap.Bitmap, (int)x + dx - 1, (int)y + dy);
        }
        public bool IsOutOfCamera(int cameraX, int cameraY)
        {
            // The screen is 640x480. Any part still on screen counts as inside.
            if (hitRight < cameraX || hitLeft >= cameraX + Base.ScreenWidth || hitTop >= cameraY + Base.ScreenHeight || hitBottom < cameraY) return true;
            return false;
        }

        // ゲッター
        public bool IsPresent => isPresent;
        public ShotState CurrentState => currentState;
        /// <summary>
        /// These four values are tile coordinates from integer division. Division truncates toward
        /// zero, so an edge slightly left of or above the map still yields tile 0.
        /// </summary>
        protected int Bx => hitLeft / Base.TileWidth;
        protected int By => hitTop / Base.TileHeight;
        protected int Rbx => hitRight / Base.TileWidth;
        protected int Fby => hitBottom / Base.TileHeight;
    }
    class StraightShot : Shot  // 煉瓦壁系に当たり判定を持つショット
    {
        /// <summary>
        /// A single element lasting 1000 frames keeps the shot at constant speed. The shot type and
        /// the Breaking pattern are left to subclasses.
        /// </summary>
        public StraightShot(float x, float y, float vxStraight, Direction dir) : base(x, y, dir)
        {
            motionPatternDictionary[ShotState.FlyingStraight] = new MotionPattern();
            if (dir == Direction.Right) motionPatternDictionary[ShotState.FlyingStraight].MotionList = new List<MotionElement> { new MotionElement(new Motion(GoRight, vxStraight), 1000, new AnimationPattern(0)) };
            else motionPatternDictionary[ShotState.FlyingStraight].MotionList = new List<MotionElement> { new MotionElement(new Motion(GoLeft, vxStraight), 1000, new AnimationPattern(0)) };
            currentState = ShotState.FlyingStraight;
        }
        public override bool CollideWith(Tilemap tilemap)
        {
            // Only the leading edge is tested, at both its top and bottom corners.
            if (direction == Direction.Right)  // 方向に応じて判定を変更する．
            {
                // Rbx is the column of the leading edge. Testing both By and Fby catches a wall
                // touching either the top or the bottom corner.
                if (tilemap.IsWall(Rbx, By) || tilemap.IsWall(Rbx, Fby)) return true;
            }
            else
            {
                if (tilemap.IsWall(Bx, By) || tilemap.IsWall(Bx, Fby)) return true;
            }
            return false;
        }
    }
    class DropShot : Shot  // 床壁系に対して当たり判定を持つショット
    {
        public DropShot(float x, float y, float vxStraight) : base(x, y, Direction.Left)
        {
            motionPatternDictionary[ShotState.Dropping] = new MotionPattern();
            // Stay runs for 20 frames, then Drop for up to 1000. While Stay runs, vy stays 0.
            motionPatternDictionary[ShotState.Dropping].MotionList = new List<MotionElement>
            {
                new MotionElement(new Motion(Stay), 20, new AnimationPattern(0)),   // 余韻がないと弾が放った途端自由落下していってしまう
                new MotionElement(new Motion(Drop), 1000, new AnimationPattern(0))
            };
            currentState = ShotState.Dropping;
        }
        public override bool CollideWith(Tilemap tilemap)
        {
            // Only the two bottom corners are tested, so a wall beside the shot does not stop it.
            if (tilemap.IsWall(Bx, Fby) || tilemap.IsWall(Rbx, Fby)) return true;
            return false;

        }
    }
    class ParabolicShot : Shot  // 煉瓦壁系，床壁系に対して二つ当たり判定を持つショット
    {
        private readonly float ivx, ivy;

        // 左右方向と上下方向に対して，当たり判定を持つ放物線ショット
        public ParabolicShot(float x, float y, float ivx, float ivy, Direction dir) : base(x, y, dir)
        {
            this.ivx = ivx;
            this.ivy = ivy;
        }

        public override bool CollideWith(Tilemap tilemap)
        {
            // At vy == 0 only the side test runs.
            if (vy > 0)  // 下に行くときは，床に衝突したら，破壊する．
            {
                if (tilemap.IsWall(Bx, Fby) || tilemap.IsWall(Rbx, Fby)) return true;
            }
            else if (vy < 0)  // 上に行くとき（滅多にないが，上方向に衝突したのを検知する．） 
            {
                if (tilemap.IsWall(Bx, By) || tilemap.IsWall(Rbx, By)) return true;
            }
            if (direction == Direction.Right)  // 方向に応じて方向の判定を変更する．
            {
                if (tilemap.IsWall(Rbx, By) || tilemap.IsWall(Rbx, Fby)) return true;
            }
            else
            {
                if (tilemap.IsWall(Bx, By) || tilemap.IsWall(Bx, Fby)) return true;
            }
            return false;
        }
    }
    class StraightFlask : StraightShot  // フラスコの直進ショット
    {
        /// <summary>
        /// Passes a straight speed of 8. The Breaking pattern shows frame 8 for 10 counts, then
        /// frame 9 for 50.
        /// </summary>
        public StraightFlask(float x, float y, Direction dir) : base(x, y, 8, dir)
        {
            shotType = ShotType.Flask;
            motionPatternDictionary[ShotState.Breaking] = new MotionPattern();
            motionPatternDictionary[ShotState.Breaking].MotionList = new List<MotionElement>
            {
                new MotionElement(new Motion(Stay), 60, new AnimationPattern(new int[,] {{ 8, 10 }, { 9, 50 }}))  // (8,10),(9,50)の計60フレーム
            };
        }

    }
    class StraightApple : StraightShot  // りんごの直進ショット
    {
        /// <summary>
        /// The shot type comes from the caller, so one class can draw with more than one bitmap
        /// set. It flies at speed 5.
        /// </summary>
        public StraightApple(float x, float y, Direction dir, ShotType shotType) : base(x, y, 5, dir)
        {
            this.shotType = shotType;
            motionPatternDictionary[ShotState.Breaking] = new MotionPattern();
            motionPatternDictionary[ShotState.Breaking].MotionList = new List<MotionElement>
            {
                new MotionElement(new Motion(Stay), 60, new AnimationPattern(0))  
            };
        }

    }
    class DropRock : DropShot  // 岩ころ石の下降ショット
    {
        /// <summary>
        /// The value 3 goes to DropShot's vxStraight parameter.
        /// </summary>
        public DropRock(float x, float y) : base(x, y, 3)
        {
            shotType = ShotType.Rock;
            motionPatternDictionary[ShotState.Breaking] = new MotionPattern();
            motionPatternDictionary[ShotState.Breaking].MotionList = new List<MotionElement>
            {
                new MotionElement(new Motion(Stay), 60, new AnimationPattern(0))
            };
        }

    }
    class ParabolicRock : ParabolicShot  // 岩ころ石の放物線ショット
    {
        public ParabolicRock(float x, float y, float ivx, float ivy, Direction dir) : base(x, y, ivx, ivy, dir)
        {
            shotType = ShotType.Rock;
            motionPatternDictionary[ShotState.Breaking] = new MotionPattern();
            motionPatternDictionary[ShotState.Breaking].MotionList = new List<MotionElement>
            {
                new MotionElement(new Motion(Stay), 60, new AnimationPattern(0))
            };
            motionPatternDictionary[ShotState.FlyingParabolic] = new MotionPattern();
            motionPatternDictionary[ShotState.FlyingParabolic].MotionList = new List<MotionElement>
            {
                new MotionElement(new Motion(dir == Direction.Right ? (ActionMethod)GoRightParabolically : GoLeftParabolically,ivx,ivy,0.3f), 1000, new AnimationPattern(0))
            };
            // The state is set only after both patterns exist, so the first Update finds
            // FlyingParabolic.
            currentState = ShotState.FlyingParabolic;
        }
    }
    class ParabolicFlask : ParabolicShot  // フラスコの放物線ショット
    {
        public ParabolicFlask(float x, float y, float ivx, float ivy, Direction dir) : base(x, y, ivx, ivy, dir)
        {
            shotType = ShotType.Flask;
            motionPatternDictionary[ShotState.Breaking] = new MotionPattern();
            motionPatternDictionary[ShotState.Breaking].MotionList = new List<MotionElement>  // 60 = 10 + 50
            {
                new MotionElement(new Motion(Stay), 60, new AnimationPattern(new int[,] {{ 8, 10 }, { 9, 50 }}))
            };
            motionPatternDictionary[ShotState.FlyingParabolic] = new MotionPattern();
            // Each frame lasts 4 counts, so one rotation takes 32 updates. The left list visits
            // the frames in reverse so the flask spins the other way.
            if (dir == Direction.Right) motionPatternDictionary[ShotState.FlyingParabolic].MotionList = new List<MotionElement>   // フラスコはその時の進行方向にそのまま回転しているだけなので，leftとrightでAnimationPatternが変わる．
            {
                new MotionElement(new Motion(GoRightParabolically,ivx,ivy,0.3f), 1000, new AnimationPattern(new int[,] {{ 0, 4 }, { 1, 4 } ,{ 2, 4 }, { 3, 4 }, { 4, 4 }, { 5, 4 }, { 6, 4 }, { 7, 4 }}))
            };
            else motionPatternDictionary[ShotState.FlyingParabolic].MotionList = new List<MotionElement>
            {
                new MotionElement(new Motion(GoLeftParabolically,ivx,ivy,0.3f), 1000, new AnimationPattern(new int[,] {{ 0, 4 }, { 7, 4 }, { 6, 4 }, { 5, 4 }, { 4, 4 }, { 3, 4 }, { 2, 4 }, { 1, 4 }}))
            };
            currentState = ShotState.FlyingParabolic;
        }
    }
    class ParabolicApple : ParabolicShot  // りんごの放物線ショット
    {
        public ParabolicApple(float x, float y, float ivx, float ivy, Direction dir, ShotType shotType) : base(x, y, ivx, ivy, dir)
        {
            this.shotType = shotType;
            motionPatternDictionary[ShotState.Breaking] = new MotionPattern();
            motionPatternDictionary[ShotState.Breaking].MotionList = new List<MotionElement>
            {
                new MotionElement(new Motion(Stay), 60, new AnimationPattern(0))
            };
            motionPatternDictionary[ShotState.FlyingParabolic] = new MotionPattern();
            // The apple turns through 4 frames of 8 counts each, so one rotation also takes 32
            // updates, reversed for left.
            if (dir == Direction.Right) motionPatternDictionary[ShotState.FlyingParabolic].MotionList = new List<MotionElement>
            {
                new MotionElement(new Motion(GoRightParabolically,ivx,ivy,0.3f), 1000, new AnimationPattern(new int[,] {{ 0, 8 }, { 1, 8 } ,{ 2, 8 }, { 3, 8 }})),
            };
            else motionPatternDictionary[ShotState.FlyingParabolic].MotionList = new List<MotionElement>
            {
                new MotionElement(new Motion(GoLeftParabolically,ivx,ivy,0.3f), 1000, new AnimationPattern(new int[,] {{ 0, 8 }, { 3, 8 }, { 2, 8 }, { 1, 8 }}))
            };
            currentState = ShotState.FlyingParabolic;
        }
    }
}
