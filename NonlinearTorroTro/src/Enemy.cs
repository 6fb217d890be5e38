/*
 * Enemies run on motion patterns, with one pattern for each state. Each frame, Update first calls
 * UpdateState, which handles the damage countdown and any state switching a subclass adds. It then
 * runs the current pattern's motion, a public method that sets vx and vySelf or spawns shots and
 * summons. Last it calls the subclass's Move, which picks the sprite, advances the pattern through
 * UpdateBitmap and applies the velocity, with tile collision for terrestrial and flyable enemies
 * and without it for bodiless ones. GetHurt and Disappear start a 120-frame countdown in
 * damageCount, which also makes Draw blink. Subclasses such as Ghost and RedGhost register their
 * patterns in the constructor and call Initialize last.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Nonlinear.TorroTro
{
    internal abstract class Enemy : Collidable
    {
        /// <summary>
        /// The scene passes this dictionary in, so each enemy type's bitmaps are loaded once for
        /// the whole scene. Inner keys are 2 × animation bitmap index + (int)direction, so each
        /// animation frame has one entry for each direction value.
        /// </summary>
        protected Dictionary<EnemyType, Dictionary<int, HitBitmap>> enemyHitBitmaps;
        protected EnemyType enemyType;
        /// <summary>
        /// Holds one pattern per state. The constructor registers Dying and Disappearing and
        /// subclasses add the rest. Every state the enemy can reach needs an entry, or the
        /// dictionary lookups in UpdateMotion and UpdateBitmap throw KeyNotFoundException.
        /// </summary>
        protected Dictionary<EnemyState, MotionPattern> motionPatternDictionary = new Dictionary<EnemyState, MotionPattern>();

        protected StageScene myScene;

        protected int maxHitPoint;

        ////初期化の際に使用する
        protected float initialX;
        protected float initialY;
        protected Direction initialDirection;
        /// <summary>
        /// These two values are passed by UpdatePosition to ChangeAction when the enemy reaches a
        /// ledge or becomes flush with a wall. ChangeAction acts only on Wait, Bound and Skip.
        /// </summary>
        protected AI whenAboutToFall;
        protected AI whenBumpIntoWall;

        /// <summary>
        /// The motions choose this vertical speed. UpdatePosition adds vyGravity on top of it only
        /// for enemies that are not flyable.
        /// </summary>
        protected float vySelf;
        protected float vyGravity;

        protected int hitPoint;
        /// <summary>
        /// Frames left in the hurt, dying or disappearing countdown; 0 means no countdown is
        /// running.
        /// </summary>
        protected int damageCount;
        protected bool isAlive;

        protected EnemyState currentState;

        /// <summary>
        /// x and y arrive in tiles and are scaled to pixels here. Dying moves back for 12 frames
        /// and then stays for 108, and Disappearing stays for 120. Both add up to the 120-frame
        /// countdown that GetHurt and Disappear set, so each pattern ends with its countdown.
        /// </summary>
        protected Enemy(float x, float y, StageScene myScene, Direction direction = Direction.Left)
        {
            this.initialX = x*Base.TileWidth;
            this.initialY = y*Base.TileHeight;
            this.initialDirection = direction;
            this.myScene = myScene;
            this.enemyHitBitmaps = myScene.EnemyHitBitmaps;

            motionPatternDictionary[EnemyState.Dying] = new MotionPattern
            {
                MotionList = new List<MotionElement>
                {
                    new MotionElement(new Motion(GoBackward, 4, 0, 0, 0), 12,
                                      new AnimationPattern(0)),
                    new MotionElement(new Motion(Stay, 0, 0, 0, 0), 108, new AnimationPattern(0))
                }
            };
            motionPatternDictionary[EnemyState.Disappearing] = new MotionPattern
            {
                MotionList = new List<MotionElement>
                {
                    new MotionElement(new Motion(Stay, 0, 0, 0, 0), 120, new AnimationPattern(0))
                }
            };
        }

        /// <summary>
        /// Restores the start position, hit points and the Idle state, and rewinds every pattern.
        /// It reads the Idle pattern and this type's bitmaps, so it must run after a subclass has
        /// set enemyType and maxHitPoint and registered both of those.
        /// </summary>
        public virtual void Initialize()
        {
            x = initialX;
            y = initialY;
            direction = initialDirection;

            hitPoint = maxHitPoint;
            damageCount = 0;
            isAlive = true;
            currentState = EnemyState.Idle;
            foreach (MotionPattern item in motionPatternDictionary.Values)
            {
                item.ResetCount();
            }

            // Picks the sprite without advancing the pattern, so the first UpdateBitmap shows this
            // same frame before moving on.
            currentHitBitmap =
                enemyHitBitmaps[enemyType][
                    2*motionPatternDictionary[currentState].GetBitmapIndex() + (int) direction];
            UpdateHitBox();
        }

        /// <summary>
        /// The order matters. The state is settled first. Then the current motion sets velocities
        /// from that state's frame count. Then Move shows and advances the pattern and applies the
        /// velocities.
        /// </summary>
        public void Update(Tilemap tilemap)
        {
            UpdateState();
            UpdateMotion();
            Move(tilemap);
        }

        protected abstract void Move(Tilemap tilemap);

        /// <summary>
        /// Counts damageCount down once per frame. On a countdown's last frame (value 1), a Hurt
        /// enemy returns to Idle and any other state ends the life. After GetHurt sets 120, a Dying
        /// enemy is therefore marked dead on the 120th call.
        /// </summary>
        protected virtual void UpdateState()
        {
            if (damageCount == 1)
            {
                if (currentState == EnemyState.Hurt)
                {
                    currentState = EnemyState.Idle;
                }
                else
                {
                    isAlive = false;
                }
            }

            if (damageCount > 0)
            {
                damageCount--;
            }
        }

        private void UpdateMotion()
        {
            motionPatternDictionary[currentState].CurrentAct();
        }

        // ReSharper disable UnusedMember.Local
        #region motions

        public void Drift(float p0, float p1, float p2, float p3)
        {
        }

        public void Stay(float p0, float p1, float p2, float p3)
        {
            vx = 0;
            vySelf = 0;
        }

        public void GoUp(float p0, float p1, float p2, float p3)
        {
            vx = 0;
            vySelf = -p0;
        }

        public void GoDown(float p0, float p1, float p2, float p3)
        {
            vx = 0;
            vySelf = p0;
        }

        public void GoLeft(float p0, float p1, float p2, float p3)
        {
            direction = Direction.Left;
            vx = -p0;
            vySelf = 0;
        }

        public void GoRight(float p0, float p1, float p2, float p3)
        {
            direction = Direction.Right;
            vx = p0;
            vySelf = 0;
        }

        /// <summary>
        /// vySelf grows linearly with the element's frame count, which traces a parabola. With p1 =
        /// -6 and p2 = 0.5 it is -6 on frame 0, 0 on frame 12 and 3 on frame 18.
        /// </summary>
        public void GoLeftParabolically(float p0, float p1, float p2, float p3)
        {
            int i = motionPatternDictionary[currentState].GetCount();
            vx = -p0;
            vySelf = p1 + i*p2;
        }

        public void GoRightParabolically(float p0, float p1, float p2, float p3)
        {
            int i = motionPatternDictionary[currentState].GetCount();
            vx = p0;
            vySelf = p1 + i*p2;
        }

        /// <summary>
        /// Picks a facing only on the element's first frame and keeps it for the rest of the arc,
        /// so the jump does not turn mid-air. A positive DistanceXFromJocko means the enemy is
        /// right of Jocko, so it faces left.
        /// </summary>
        public void ChaseParabolically(float p0, float p1, float p2, float p3)
        {
            int i = motionPatternDictionary[currentState].GetCount();
            if (i == 0)
            {
                if (DistanceXFromJocko > 0)
                {
                    direction = Direction.Left;
                }
                else
                {
                    direction = Direction.Right;
                }
            }

            // ReSharper disable once SwitchStatementMissingSomeCases
            switch (direction)
            {
                case Direction.Right:
                    GoRightParabolically(p0, p1, p2, p3);
                    break;
                default:
                    GoLeftParabolically(p0, p1, p2, p3);
                    break;
            }
        }

        /// <summary>
        /// Moves the way the enemy faces, at p0 pixels per frame.
        /// </summary>
        public void GoForward(float p0, float p1, float p2, float p3)
        {
            vx = direction == Direction.Left ? -p0 : p0;
            vySelf = 0;
        }

        /// <summary>
        /// Moves against the facing. GetHurt turns the enemy away from the hit direction, so this
        /// step in the Hurt and Dying patterns pushes it along that direction.
        /// </summary>
        public void GoBackward(float p0, float p1, float p2, float p3)
        {
            vx = direction == Direction.Left ? p0 : -p0;
            vySelf = 0;
        }

        /// <summary>
        /// Stops the enemy and spawns one apple 12 pixels ahead of it, only on the element's first
        /// frame. For any facing other than Left or Right, nothing is thrown.
        /// </summary>
        public void ThrowStraightApple(float p0, float p1, float p2, float p3)
        {
            vx = 0;
            vySelf = 0;
            int count = motionPatternDictionary[currentState].GetCount();
            if (count == 0)
            {
                if (direction == Direction.Left)
                {
                    myScene.EnemyShots.Add(new StraightApple(X - 12, Y, Direction.Left, ShotType.Apple));
                }
                    // ReSharper disable once SwitchStatementMissingSomeCases
                else if (direction == Direction.Right)
                {
                    myScene.EnemyShots.Add(new StraightApple(X + 12, Y, Direction.Right, ShotType.Apple));
                }
            }
        }

        public void ThrowParabolicApple(float p0, float p1, float p2, float p3)
        {
            vx = 0;
            vySelf = 0;
            int count = motionPatternDictionary[currentState].GetCount();
            if (count == 0)
            {
                if (direction == Direction.Left)
                {
                    myScene.EnemyShots.Add(new ParabolicApple(X - 12, Y, p0, p1, Direction.Left,
                                                              ShotType.Apple));
                }
                    // ReSharper disable once SwitchStatementMissingSomeCases
                else if (direction == Direction.Right)
                {
                    myScene.EnemyShots.Add(new ParabolicApple(X + 12, Y, p0, p1, Direction.Right,
                                                              ShotType.Apple));
                }
            }
        }

        /// <summary>
        /// The throw speeds come from the distance to Jocko. Three tiles away horizontally gives
        /// aimVx 3. With the enemy's bottom two tiles below Jocko's, aimVy is -5 - 2 = -7, a
        /// stronger upward throw. If p0 &gt; 0 the shot is an Apple, otherwise a GreenApple.
        /// </summary>
        public void AimThrowParabolicApple(float p0, float p1, float p2, float p3)
        {
            vx = 0;
            vySelf = 0;
            int count = motionPatternDictionary[currentState].GetCount();
            if (count == 0)
            {
                var aimVx = Math.Abs(DistanceXFromJocko)/Base.TileWidth;
                var aimVy = -5 - DistanceYFromJocko/Base.TileHeight;
                if (direction == Direction.Left)
                {
                    myScene.EnemyShots.Add(new ParabolicApple(X - 12, Y, aimVx, aimVy, Direction.Left,
                                                              p0 > 0 ? ShotType.Apple : ShotType.GreenApple));
                }
                    // ReSharper disable once SwitchStatementMissingSomeCases
                else if (direction == Direction.Right)
                {
                    myScene.EnemyShots.Add(new ParabolicApple(X + 12, Y, aimVx, aimVy, Direction.Right,
                                                              p0 > 0 ? ShotType.Apple : ShotType.GreenApple));
                }
            }
        }

        /// <summary>
        /// Runs on every frame of its element and adds p0 apples each time. Each apple gets a
        /// random whole-degree angle from 0 to 179, converted with 3.14 for pi, and starts 14
        /// pixels out from X + 24 along that angle. It is launched along that angle at speed p1,
        /// upward.
        /// </summary>
        public void ScatterParabolicApples(float p0, float p1, float p2, float p3)
        {
            vx = 0;
            vySelf = 0;
            for (int i = 0; i < p0; i++)
            {
                var angle = Base.Randomizer.Next(180)*3.14f/180;
                var sinY = (float) Math.Sin(angle);
                var cosX = (float) Math.Cos(angle);
                myScene.EnemyShots.Add(new ParabolicApple(X + 24 + 14*cosX, Y - 14*sinY, p1*cosX, -p1*sinY, sinY > 0 ? Direction.Right : Direction.Left,
                                                          ShotType.Apple));
            }
        }

        /// <summary>
        /// Faces Jocko and moves toward him at p0 pixels per frame, deciding again on every frame
        /// it runs.
        /// </summary>
        public void Chase(float p0, float p1, float p2, float p3)
        {
            if (DistanceXFromJocko > 0)
            {
                direction = Direction.Left;
                this.vx = -p0;
            }
            else
            {
                direction = Direction.Right;
                this.vx = p0;
            }
            vySelf = 0;
        }

        /// <summary>
        /// Steers gradually. Outside a 20-pixel dead zone, each axis gains 20/distance toward Jocko
        /// per call, so nearer targets pull harder, and the speed is capped at 2. For example, 100
        /// pixels right of Jocko lowers vx by 0.2, and 40 pixels below him lowers vySelf by 0.5.
        /// Inside the dead zone the speed is left unchanged.
        /// </summary>
        public void HoverChase(float p0, float p1, float p2, float p3)
        {
            if (DistanceXFromJocko > 20)
            {
                direction = Direction.Left;
                this.vx -= 20/DistanceXFromJocko;
                this.vx = Math.Max(this.vx, -2);
            }
            else if (DistanceXFromJocko < -20)
            {
                direction = Direction.Right;
                this.vx -= 20/DistanceXFromJocko;
                this.vx = Math.Min(this.vx, 2);
            }
            if (DistanceYFromJocko > 20)  {
                vySelf -= 20/DistanceYFromJocko;
                vySelf = Math.Max(vySelf, -2);
            }
            else if (DistanceYFromJocko < -20)
            {
                vySelf -= 20/DistanceYFromJocko;
                vySelf = Math.Min(vySelf, 2);
            }
        }

        /// <summary>
        /// Builds a pseudo-random jump from the distances. vx is DistanceXFromJocko % 8, whose sign
        /// follows the distance, shifted 4 toward the other side: 13 gives 5 and then 1, and -3
        /// gives 1. That keeps vx between -4 and 4. vySelf is -5 plus |dy % 5|, so it lies from -5
        /// up to just under 0.
        /// </summary>
        public void JumpErratically(float p0, float p1, float p2, float p3)
        {
            vx = DistanceXFromJocko%8;
            vx += vx > 0 ? -4 : 4;
            vySelf = -3 + Math.Abs(DistanceYFromJocko%5) - 2;
            direction = vx > 0 ? Direction.Right : Direction.Left;
        }

        /// <summary>
        /// Works like Chase but also sets a fixed vertical speed p1, which gravity bends for
        /// terrestrial enemies.
        /// </summary>
        public void JumpChase(float p0, float p1, float p2, float p3)
        {
            if (DistanceXFromJocko > 0)
            {
                direction = Direction.Left;
                this.vx = -p0;
            }
            else
            {
                direction = Direction.Right;
                this.vx = p0;
            }

            vySelf = p1;
        }

        /// <summary>
        /// Switches to Dying with no hit points and leaves damageCount as it is.
        /// </summary>
        public void ChangePattern1(float p0, float p1, float p2, float p3)
        {
            hitPoint = 0;
            currentState = EnemyState.Dying;
        }

        /// <summary>
        /// Switches state without rewinding the target pattern, so that pattern continues from
        /// wherever it last stopped; ChangePattern3 to 5 do the same.
        /// </summary>
        public void ChangePattern2(float p0, float p1, float p2, float p3)
        {
            currentState = EnemyState.Pattern2;
        }

        public void ChangePattern3(float p0, float p1, float p2, float p3)
        {
            currentState = EnemyState.Pattern3;
        }

        public void ChangePattern4(float p0, float p1, float p2, float p3)
        {
            currentState = EnemyState.Pattern4;
        }

        public void ChangePattern5(float p0, float p1, float p2, float p3)
        {
            currentState = EnemyState.Pattern5;
        }

        /// <summary>
        /// Every p3 frames of the element, drops a rock from height p1. Its x is p0 + p2 × count
        /// plus a random -16 to 15 pixels, so the drops sweep across. With p0 = 100, p2 = 4 and p3
        /// = 10, rocks fall near 100 on frame 0 and near 140 on frame 10.
        /// </summary>
        public void SummonDropRocks(float p0, float p1, float p2, float p3)
        {
            int count = motionPatternDictionary[currentState].GetCount();
            if (count%p3 == 0)
            {
                var rX = Base.Randomizer.Next(32) - 16f;
                myScene.EnemyShots.Add(new DropRock(p0 + p2*count + rX, p1));
            }
        }

        /// <summary>
        /// The same sweep as SummonDropRocks, but it spawns RedFire enemies shifted 16 pixels left,
        /// with no jitter and no MAX_SUMMON_COUNT check.
        /// </summary>
        public void SummonDropRedFires(float p0, float p1, float p2, float p3)
        {
            int count = motionPatternDictionary[currentState].GetCount();
            if (count%p3 == 0)
            {
                myScene.SummonedEnemies.Add(new RedFire(p0 + p2*count - 16, p1, myScene));
            }
        }

        /// <summary>
        /// Every p3 frames, drops a rock at the left edge of Jocko's hit box from height p1; p0 and
        /// p2 are not read.
        /// </summary>
        public void AimSummonDropRocks(float p0, float p1, float p2, float p3)
        {
            int count = motionPatternDictionary[currentState].GetCount();
            if (count%p3 == 0)
            {
                myScene.EnemyShots.Add(new DropRock(myScene.Jocko.HitLeft, p1));
            }
        }

        /// <summary>
        /// Every third frame, fires a rock from x + 48, y + 32 at speed 12, with the angle stepping
        /// 3 degrees per frame from -10. Frame 0 gives about vx 2.1 and vy -11.8. Frame 30 is at 80
        /// degrees and gives about vx 11.8 and vy -2.1, so the spray sweeps from steep to flat.
        /// </summary>
        public void ScatterParabolicRocks(float p0, float p1, float p2, float p3)
        {
            int count = motionPatternDictionary[currentState].GetCount();
            if (count%3 == 0)
            {
                var sinY = (float) Math.Sin((-10 + 3*count)*3.14f/180);
                var cosX = (float) Math.Cos((-10 + 3*count)*3.14f/180);
                myScene.EnemyShots.Add(new ParabolicRock(x + 48, y + 32, 12*Math.Abs(sinY), -12*cosX, sinY > 0 ? Direction.Right : Direction.Left));
            }
        }

        /// <summary>
        /// Summons stop while the scene already holds MAX_SUMMON_COUNT summoned enemies; the other
        /// Summon methods below do the same. p0 and p1 become the new enemy's position, which is in
        /// tiles for any type that goes through the Enemy constructor.
        /// </summary>
        public void SummonRedBat(float p0, float p1, float p2, float p3)
        {
            if (myScene.SummonedEnemies.Count < Base.MAX_SUMMON_COUNT)
            {
                myScene.SummonedEnemies.Add(new RedBat(p0, p1, myScene));
            }
        }

        public void SummonRedBear(float p0, float p1, float p2, float p3)
        {
            if (myScene.SummonedEnemies.Count < Base.MAX_SUMMON_COUNT)
            {
                myScene.SummonedEnemies.Add(new RedBear(p0, p1, myScene));
            }
        }

        public void SummonRedFire(float p0, float p1, float p2, float p3)
        {
            if (myScene.SummonedEnemies.Count < Base.MAX_SUMMON_COUNT)
            {
                myScene.SummonedEnemies.Add(new RedFire(p0, p1, myScene));
            }
        }

        public void SummonRedGhost(float p0, float p1, float p2, float p3)
        {
            if (myScene.SummonedEnemies.Count < Base.MAX_SUMMON_COUNT)
            {
                myScene.SummonedEnemies.Add(new RedGhost(p0, p1, myScene));
            }
        }

        public void SummonRedBigPlant(float p0, float p1, float p2, float p3)
        {
            if (myScene.SummonedEnemies.Count < Base.MAX_SUMMON_COUNT)
            {
                myScene.SummonedEnemies.Add(new RedBigPlant(p0, p1, myScene));
            }
        }

        /// <summary>
        /// Not a motion, since it takes no parameters. It removes the enemy through the
        /// Disappearing state, whose 120-frame countdown ends in UpdateState with isAlive set to
        /// false.
        /// </summary>
        public void Disappear()
        {
            hitPoint = 0;
            currentState = EnemyState.Disappearing;
            damageCount = 120;
        }

        #endregion

        // ReSharper restore UnusedMember.Local
        public float DistanceXFromJocko
        {
            // Positive when this enemy's hit box starts right of Jocko's. It compares left edges,
            // not centers.
            get { return HitLeft - myScene.Jocko.HitLeft; }
        }

        public float DistanceYFromJocko
        {
            // Positive when this enemy's bottom edge is lower on screen than Jocko's, since y
            // grows downward.
            get { return HitBottom - myScene.Jocko.HitBottom; }
        }

        /// <summary>
        /// Called from Move after the motion has acted, so the sprite matches the element that
        /// produced this frame's velocity. Increment may then move on to the next element.
        /// </summary>
        protected void UpdateBitmap()
        {
            currentHitBitmap =
                enemyHitBitmaps[enemyType][
                    2*motionPatternDictionary[currentState].GetBitmapIndex() + (int) direction];
            motionPatternDictionary[currentState].Increment();
        }

        /// <summary>
        /// Moves along x first and then along y. For each axis it tests the tiles just beyond the
        /// hit box on the rows or columns the box spans. A step is cut short at a wall, and the
        /// bump reaction or landing only happens once the gap is already 0.
        /// </summary>
        protected virtual void UpdatePosition(Tilemap tilemap, bool isFlyable)
        {
            // Flyable enemies skip gravity but still stop at walls, floors and ceilings, and the
            // ledge check below applies to them too.
            vy = isFlyable ? vySelf : vySelf + vyGravity;

            //各方向の範囲内判定
            //x
            if (vx > 0)
            {
                if (tilemap.IsWall(Rbx + 1, By) || tilemap.IsWall(Rbx + 1, Fby))
                {
                    // wallX is how far x can still advance before the box reaches the wall tile.
                    // The move is the smaller of wallX and vx: a gap of 3 with vx 5 moves 3, and
                    // the next frame finds a gap of 0 and triggers whenBumpIntoWall.
                    int wallX = (Rbx + 1)*Base.TileWidth - OffsettedX - currentHitBitmap.LocalHitRight - 1;
                    x += wallX < vx ? wallX : vx;
                    if (wallX == 0)
                    {
                        ChangeAction(whenBumpIntoWall);
                    }
                }
                else
                {
                    // There is no wall ahead. If the tile below the hit box's right column is
                    // empty, the enemy is at a ledge, and whenAboutToFall decides what happens
                    // before the step is taken.
                    if (!tilemap.IsWall(Rbx, Fby + 1))
                    {
                        ChangeAction(whenAboutToFall);
                    }
                    x += vx;
                }
            }
            else if (vx < 0)
            {
                if (tilemap.IsWall(Bx - 1, By) || tilemap.IsWall(Bx - 1, Fby))
                {
                    // The right-hand case mirrored. wallX is zero or negative, and taking the
                    // larger of wallX and vx stops the move at the wall.
                    int wallX = Bx*Base.TileWidth - OffsettedX - currentHitBitmap.LocalHitLeft;
                    x += wallX > vx ? wallX : vx;
                    if (wallX == 0)
                    {
                        ChangeAction(whenBumpIntoWall);
                    }
                }
                else
                {
                    if (!tilemap.IsWall(Bx, Fby + 1))
                    {
                        ChangeAction(whenAboutToFall);
                    }
                    x += vx;
                }
            }

            //y
            if (vy > 0)
            {
                if (tilemap.IsWall(Bx, Fby + 1) || tilemap.IsWall(Rbx, Fby + 1))
                {
                    // The gap between the body's bottom and the floor tile. Landing happens on the
                    // frame the gap is already 0: both vertical speeds are cleared, and for
                    // walkers gravity resets and vx loses 0.15 toward zero (1 becomes 0.85, 0.1
                    // becomes 0).
                    int wallY = (Fby + 1)*Base.TileHeight - Y - Height;
                    y += wallY < vy ? wallY : vy;
                    if (wallY == 0)
                    {
                        vy = 0;
                        vySelf = 0;
                        if (!isFlyable)
                        {
                            vyGravity = 0;
                            vx -= Math.Abs(vx) < 0.15f ? vx : Math.Sign(vx)*0.15f;
                        }
                    }
                }
                else
                {
                    y += vy;
                }
            }
            else if (vy < 0)
            {
                if (tilemap.IsWall(Bx, By - 1) || tilemap.IsWall(Rbx, By - 1))
                {
                    // The gap to the ceiling, zero or negative. Once the body is flush with the
                    // ceiling, vy reverses at half strength.
                    int wallY = By*Base.TileHeight - hitTop;
                    y += wallY > vy ? wallY : vy;
                    if (wallY == 0)
                    {
                        vy = -vy/2; //ここから落ち始め
                    }
                }
                else
                {
                    y += vy;
                }
            }

            // The clamp comes after the move, so this frame's step used the unclamped vy. The next
            // call computes vy again from vySelf.
            if (vy < -9)
            {
                vy = -9;
            }
            if (vy > 9)
            {
                vy = 9;
            }
        }

        /// <summary>
        /// Wait stops the enemy and restarts the current element's animation. Bound does the same
        /// and also turns around. Skip cuts the current element short and starts the next one. The
        /// motion still runs next frame and may set vx again.
        /// </summary>
        private void ChangeAction(AI ai)
        {
            switch (ai)
            {
                case AI.Wait:
                    vx = 0;
                    motionPatternDictionary[currentState].ResetAnimation();
                    break;
                case AI.Bound:
                    vx = 0;
                    direction = direction == Direction.Left ? Direction.Right : Direction.Left;
                    motionPatternDictionary[currentState].ResetAnimation();
                    break;
                case AI.Skip:
                    vx = 0;
                    motionPatternDictionary[currentState].Skip();
                    break;
                default:
                    //ignore
                    break;
            }
        }

        /// <summary>
        /// Ignored while any countdown state is active, which gives 120 frames of invulnerability
        /// after a hit. The enemy turns to face away from dir. It enters Hurt if hit points remain
        /// and Dying if not, and both run the same 120-frame countdown.
        /// </summary>
        public virtual void GetHurt(int damage, Direction dir)
        {
            if (currentState == EnemyState.Hurt || currentState == EnemyState.Dying || currentState == EnemyState.Disappearing)
            {
                return;
            }

            direction = dir == Direction.Left ? Direction.Right : Direction.Left;
            // Hit points stop at 0, which kills, even when the damage overshoots.
            hitPoint = Math.Max(hitPoint - damage, 0);
            if (hitPoint == 0)
            {
                currentState = EnemyState.Dying;
                damageCount = 120;
            }
            else
            {
                currentState = EnemyState.Hurt;
                damageCount = 120;
            }
        }

        public virtual void Draw(Graphics graphics, int dx, int dy)
        {
            // Blinks during a countdown. With FPSFlag 2, damageCount values of 2 or 3 modulo 4
            // hide the sprite and 0 or 1 show it, so it toggles every 2 frames. At damageCount 0
            // it always draws.
            if (damageCount%(2*Base.FPSFlag) >= Base.FPSFlag)
            {
                return;
            }
            graphics.DrawImage(currentHitBitmap.Bitmap, OffsettedX + dx - 1, Y + dy);
        }

        public EnemyState CurrentState
        {
            get { return currentState; }
            set { currentState = value; }
        }


        private int Bx
        {
            // The tile column of the hit box's left edge; Rbx is the column of the right edge and
            // By the row of the top edge.
            get { return hitLeft/Base.TileWidth; }
        }

        private int By
        {
            get { return hitTop/Base.TileHeight; }
        }

        private int Rbx
        {
            get { return hitRight/Base.TileWidth; }
        }

        private int Fby
        {
            // The row of the body's bottom pixel, y + Height - 1, so Fby + 1 is the row directly
            // beneath the body, the row it stands on.
            get { return ((int) y + Height - 1)/Base.TileHeight; }
        }

        public int HitPoint
        {
            get { return hitPoint; }
        }

        public int MaxHitPoint
        {
            get { return maxHitPoint; }
        }

        public bool IsAlive
        {
            get { return isAlive; }
        }

        public EnemyType EnemyType
        {
            get { return enemyType; }
        }
    }

    /// <summary>
    /// Walks under gravity with full tile collision. Move shows the sprite and steps the pattern,
    /// then moves, then refreshes the hit box for the next frame's tile checks.
    /// </summary>
    internal class TerrestrialEnemy : Enemy
    {
        protected TerrestrialEnemy(float x, float y, StageScene myScene)
            : base(x, y, myScene)
        {
        }

        protected override void Move(Tilemap tilemap)
        {
            // Gravity accumulates 0.3 per frame, up to 9, until a landing resets it.
            vyGravity = Math.Min(vyGravity + 0.3f, 9);
            UpdateBitmap();
            UpdatePosition(tilemap, false);
            UpdateHitBox();
        }
    }

    /// <summary>
    /// Uses the same collision as walkers, but its vertical speed comes only from vySelf.
    /// </summary>
    internal class FlyableEnemy : Enemy
    {
        protected FlyableEnemy(float x, float y, StageScene myScene)
            : base(x, y, myScene)
        {
        }

        protected override void Move(Tilemap tilemap)
        {
            UpdateBitmap();
            UpdatePosition(tilemap, true);
            UpdateHitBox();
        }
    }

    /// <summary>
    /// Passes through tiles with no collision, no gravity and no ledge or wall reactions; only vx
    /// and vySelf move it.
    /// </summary>
    internal class BodilessEnemy : Enemy
    {
        protected BodilessEnemy(float x, float y, StageScene myScene)
            : base(x, y, myScene)
        {
        }

        protected override void Move(Tilemap tilemap)
        {
            UpdateBitmap();
            x += vx;
            y += vySelf;
            UpdateHitBox();
        }
    }

    /// <summary>
    /// A one-hit chaser that idles until Jocko is within 640 by 480 pixels and then homes in with
    /// HoverChase.
    /// </summary>
    internal class Ghost : BodilessEnemy
    {
        public Ghost(float x, float y, StageScene myScene)
            : base(x, y, myScene)
        {
            enemyType = EnemyType.Ghost;
            maxHitPoint = 1;
            // Bitmaps live in the scene's shared dictionary, so only the first Ghost constructed
            // loads them.
            if (!enemyHitBitmaps.ContainsKey(enemyType))
            {
                enemyHitBitmaps[enemyType] = new Dictionary<int, HitBitmap>();
                HitBitmap.loadHitBitmapPair(enemyHitBitmaps[enemyType], Base.GraphicDirectory + "e-ghost-", 0, 3,
                                            3, 20, 18);
            }

            motionPatternDictionary[EnemyState.Idle] = new MotionPattern
            {
                MotionList = new List<MotionElement>
                {
                    new MotionElement(new Motion(Stay, 0, 0, 0, 0), 600,
                                      new AnimationPattern(0))
                }
            };


            // HoverChase adjusts the speed on one frame. Drift, which does nothing, then keeps
            // that speed for seven frames, so the ghost steers every 8 frames.
            motionPatternDictionary[EnemyState.Active] = new MotionPattern
            {
                MotionList = new List<MotionElement>
                {
                    new MotionElement(new Motion(HoverChase, 0, 0, 0, 0), 1,
                                      new AnimationPattern(0)),
                    new MotionElement(new Motion(Drift, 0, 0, 0, 0), 7, new AnimationPattern(0)),
                    new MotionElement(new Motion(HoverChase, 0, 0, 0, 0), 1,
                                      new AnimationPattern(0)),
                    new MotionElement(new Motion(Drift, 0, 0, 0, 0), 7, new AnimationPattern(0))
                }
            };
            // 8 + 48 + 64 = 120 frames, the same length as the hurt countdown, so knockback, pause
            // and slow return end together as UpdateState sends it back to Idle.
            motionPatternDictionary[EnemyState.Hurt] = new MotionPattern
            {
                MotionList = new List<MotionElement>
                {
                    new MotionElement(new Motion(GoBackward, 4, 0, 0, 0), 8,
                                      new AnimationPattern(0)),
                    new MotionElement(new Motion(Stay, 0, 0, 0, 0), 48, new AnimationPattern(0)),
                    new MotionElement(new Motion(GoForward, 0.5f, 0, 0, 0), 64,
                                      new AnimationPattern(0))
                }
            };

            // Runs last, because Initialize reads the Idle pattern and the bitmaps registered
            // above.
            Initialize();
        }

        /// <summary>
        /// Switches between Active and Idle by distance, but only while no countdown runs. At
        /// exactly 640 or 480 neither test holds and the state is kept. When a Hurt countdown ends,
        /// the base has already returned to Idle and reached 0, so the new state is picked in that
        /// same frame.
        /// </summary>
        protected override void UpdateState()
        {
            base.UpdateState();
            if (currentState == EnemyState.Dying || currentState == EnemyState.Disappearing)
            {
                return;
            }

            if (damageCount == 0)
            {
                if (Math.Abs(DistanceXFromJocko) < 640 && Math.Abs(DistanceYFromJocko) < 480)
                {
                    currentState = EnemyState.Active;
                }
                if (Math.Abs(DistanceXFromJocko) > 640 || Math.Abs(DistanceYFromJocko) > 480)
                {
                    currentState = EnemyState.Idle;
                }
            }
        }
    }

    /// <summary>
    /// A two-hit variant of Ghost. Its Hurt pattern is the same chase as Active, so it keeps coming
    /// while it blinks.
    /// </summary>
    internal class RedGhost : BodilessEnemy
    {
        public RedGhost(float x, float y, StageScene myScene)
            : base(x, y, myScene)
        {
            enemyType = EnemyType.RedGhost;
            maxHitPoint = 2;
            if (!enemyHitBitmaps.ContainsKey(enemyType))
            {
                enemyHitBitmaps[enemyType] = new Dictionary<int, HitBitmap>();
                HitBitmap.loadHitBitmapPair(enemyHitBitmaps[enemyType], Base.GraphicDirectory + "e-redghost-", 0,
                                            3, 3, 20, 18);
            }

            motionPatternDictionary[EnemyState.Idle] = new MotionPattern
            {
                MotionList = new List<MotionElement>
                {
                    new MotionElement(new Motion(Stay, 0, 0, 0, 0), 600,
                                      new AnimationPattern(0))
                }
            };


            motionPatternDictionary[EnemyState.Active] = new MotionPattern
            {
                MotionList = new List<MotionElement>
                {
                    new MotionElement(new Motion(HoverChase, 0, 0, 0, 0), 1,
                                      new AnimationPattern(0)),
                    new MotionElement(new Motion(Drift, 0, 0, 0, 0), 7, new AnimationPattern(0)),
                    new MotionElement(new Motion(HoverChase, 0, 0, 0, 0), 1,
                                      new AnimationPattern(0)),
                    new MotionElement(new Motion(Drift, 0, 0, 0, 0), 7, new AnimationPattern(0))
                }
            };
            motionPatternDictionary[EnemyState.Hurt] = new MotionPattern
            {
                MotionList = new List<MotionElement>
                {
                    new MotionElement(new Motion(HoverChase, 0, 0, 0, 0), 1,
                                      new AnimationPattern(0)),
                    new MotionElement(new Motion(Drift, 0, 0, 0, 0), 7, new AnimationPattern(0)),
                    new MotionElement(new Motion(HoverChase, 0, 0, 0, 0), 1,
                                      new AnimationPattern(0)),
                    new MotionElement(new Motion(Drift, 0, 0, 0, 0), 7, new AnimationPattern(0))
                }
            };

            Initialize();
        }

        protected override void UpdateState()
        {
            // Only Dying returns early here. Disappear sets damageCount to 120, so the distance
            // switch below does not run during that countdown either.
            base.UpdateState();
            if (currentState == EnemyState.Dying)
            {
                return;
            }

            if (damageCount == 0)
            {
                if (Math.Abs(DistanceXFromJocko) < 640 && Math.Abs(DistanceYFromJocko) < 480)
                {
                    currentState = EnemyState.Active;
                }
                if (Math.Abs(DistanceXFromJocko) > 640 || Math.Abs(DistanceYFromJocko) > 480)
                {
                    currentState = EnemyState.Idle;
                }
            }
        }
    }
}
