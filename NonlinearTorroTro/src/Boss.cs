/*
 * Defines the final enemy, whose attack script is a set of timed motion lists, one per state,
 * chosen by how many hit points are left. The constructor loads seven hit-bitmap frames once per
 * enemy type and builds each MotionPattern as a sequence of actions, each with a length and an
 * animation, then calls Initialize. UpdateState runs once per tick. It waits in Idle until Jocko
 * is close, counts damageCount down, and moves from each phase's main pattern to the next phase's
 * intro when hit points fall past a threshold. GetHurt lowers hit points and sets damageCount,
 * which Draw reads both for blinking and for the dying crumble.
 */
using System.Collections.Generic;
using System.Drawing;
namespace Nonlinear.TorroTro {
	class Boss : TerrestrialEnemy {
		/// <summary>
		/// Each instance loads its own copy of frame 0. Only the dying branch of Draw uses it, and
		/// overlays painted into it stay for the rest of that animation.
		/// </summary>
		Bitmap baseBitmap = new Bitmap(Base.GraphicDirectory + "e-boss-0.png");
		/// <summary>
		/// Held only between FromImage and Dispose inside Draw; it is not kept open between frames.
		/// </summary>
		Graphics baseGraphic;
		public Boss(float x, float y, StageScene myScene) : base(x, y, myScene) {
			// Mirrored once here because the dying branch of Draw paints this bitmap as is, with
			// no flip of its own.
			this.baseBitmap.RotateFlip(RotateFlipType.RotateNoneFlipX);
			this.baseBitmap.MakeTransparent(Color.Magenta);
			this.enemyType = EnemyType.Boss;
			this.maxHitPoint = 30;
			this.initialDirection = Direction.Right;
			// Hit frames are stored per enemy type, so only the first Boss built fills this entry,
			// and later ones reuse frames 0 through 6 as loaded.
			if(!enemyHitBitmaps.ContainsKey(this.enemyType)){
				enemyHitBitmaps[this.enemyType] = new Dictionary<int, HitBitmap>();
				HitBitmap.loadHitBitmapPair(enemyHitBitmaps[this.enemyType], Base.GraphicDirectory + "e-boss-", 0, 16, 8, 31, 47);
				HitBitmap.loadHitBitmapPair(enemyHitBitmaps[this.enemyType], Base.GraphicDirectory + "e-boss-", 1, 16, 8, 31, 47);
				HitBitmap.loadHitBitmapPair(enemyHitBitmaps[this.enemyType], Base.GraphicDirectory + "e-boss-", 2, 16, 8, 31, 47);
				HitBitmap.loadHitBitmapPair(enemyHitBitmaps[this.enemyType], Base.GraphicDirectory + "e-boss-", 3, 16, 8, 31, 47);
				HitBitmap.loadHitBitmapPair(enemyHitBitmaps[this.enemyType], Base.GraphicDirectory + "e-boss-", 4, 16, 8, 31, 47);
				HitBitmap.loadHitBitmapPair(enemyHitBitmaps[this.enemyType], Base.GraphicDirectory + "e-boss-", 5, 16, 8, 31, 47);
				HitBitmap.loadHitBitmapPair(enemyHitBitmaps[this.enemyType], Base.GraphicDirectory + "e-boss-", 6, 16, 8, 31, 47);
			}
			// Each MotionElement pairs an action and its four arguments with a length and an
			// animation. An int[,] animation lists frame and duration pairs:
			// {1,30},{2,10},{3,10},{4,30} sums to 80, the length of the element it sits in. Idle
			// runs 490 + 80 + 45 + 60 + 1 = 676 in all.
			this.motionPatternDictionary[EnemyState.Idle] = new MotionPattern();
			this.motionPatternDictionary[EnemyState.Idle].MotionList = new List<MotionElement>{
				new MotionElement(new Motion(Stay), 490, 
					new AnimationPattern(0)
				),
				new MotionElement(new Motion(Stay), 80, 
					new AnimationPattern(new int[,]{{1,30},{2,10},{3,10},{4,30}})
				),
				new MotionElement(new Motion(AimSummonDropRocks, 32, 16, 20, 45), 45, 
					new AnimationPattern(5)
				),
				new MotionElement(new Motion(Stay), 60, 
					new AnimationPattern(6)
				),
				new MotionElement(new Motion(ChangePattern4), 1,
					new AnimationPattern(0)
				),
			};
			// Main pattern of the first phase, used from 30 down to 26 hit points. It holds two
			// aimed drops and two sweeps, and the second sweep mirrors the first by starting at
			// 610 with −10 instead of 16 with 10. No element changes state, so UpdateState decides
			// when it ends.
			this.motionPatternDictionary[EnemyState.Pattern1] = new MotionPattern();
			this.motionPatternDictionary[EnemyState.Pattern1].MotionList = new List<MotionElement>{
				new MotionElement(new Motion(Stay), 30, 
					new AnimationPattern(0)
				),
				new MotionElement(new Motion(Stay), 60, 
					new AnimationPattern(new int[,]{{1,20},{2,10},{3,10},{4,20}})
				),
				new MotionElement(new Motion(AimSummonDropRocks, 0, 16, 0, 15), 45, 
					new AnimationPattern(5)
				),
				new MotionElement(new Motion(Stay), 30, 
					new AnimationPattern(0)
				),
				new MotionElement(new Motion(Stay), 60, 
					new AnimationPattern(new int[,]{{1,20},{2,10},{3,10},{4,20}})
				),
				new MotionElement(new Motion(SummonDropRocks, 16, 16, 10, 8), 88, 
					new AnimationPattern(new int[,]{{5,44},{6,44}})
				),
				new MotionElement(new Motion(Stay), 60, 
					new AnimationPattern(new int[,]{{1,20},{2,10},{3,10},{4,20}})
				),
				new MotionElement(new Motion(AimSummonDropRocks, 0, 16, 0, 15), 45, 
					new AnimationPattern(5)
				),
				new MotionElement(new Motion(Stay), 30, 
					new AnimationPattern(0)
				),
				new MotionElement(new Motion(Stay), 60, 
					new AnimationPattern(new int[,]{{1,20},{2,10},{3,10},{4,20}})
				),
				new MotionElement(new Motion(SummonDropRocks, 610, 16, -10, 8), 88, 
					new AnimationPattern(new int[,]{{5,44},{6,44}})
				),
			};
			// Intro to phase two. After the 80-long wind-up, four one-tick elements summon red
			// bats at first arguments 3.8, 9.8, 15.8 and 21.8, six apart, all with 13. UpdateState
			// only moves on from Pattern2, so this list's last element must leave the boss in that
			// state.
			this.motionPatternDictionary[EnemyState.Pattern2a] = new MotionPattern();
			this.motionPatternDictionary[EnemyState.Pattern2a].MotionList = new List<MotionElement>{
				new MotionElement(new Motion(Stay), 80, 
					new AnimationPattern(new int[,]{{1,30},{2,10},{3,10},{4,30}})
				),
				new MotionElement(new Motion(SummonRedBat, 3.8f, 13, 0, 0), 1, 
					new AnimationPattern(5)
				),
				new MotionElement(new Motion(SummonRedBat, 9.8f, 13, 0, 0), 1, 
					new AnimationPattern(5)
				),
				new MotionElement(new Motion(SummonRedBat, 15.8f, 13, 0, 0), 1, 
					new AnimationPattern(5)
				),
				new MotionElement(new Motion(SummonRedBat, 21.8f, 13, 0, 0), 1, 
					new AnimationPattern(5)
				),
				new MotionElement(new Motion(Stay), 10, 
					new AnimationPattern(5)
				),
				new MotionElement(new Motion(ChangePattern2), 1,
					new AnimationPattern(0)
				),
			};
			// Same shape as Pattern1, but the aimed drops pass 11 and last 44 instead of 15 and
			// 45.
			this.motionPatternDictionary[EnemyState.Pattern2] = new MotionPattern();
			this.motionPatternDictionary[EnemyState.Pattern2].MotionList = new List<MotionElement>{
				new MotionElement(new Motion(Stay), 30, 
					new AnimationPattern(0)
				),
				new MotionElement(new Motion(Stay), 60, 
					new AnimationPattern(new int[,]{{1,20},{2,10},{3,10},{4,10}})
				),
				new MotionElement(new Motion(AimSummonDropRocks, 0, 16, 0, 11), 44, 
					new AnimationPattern(5)
				),
				new MotionElement(new Motion(Stay), 30, 
					new AnimationPattern(0)
				),
				new MotionElement(new Motion(Stay), 60, 
					new AnimationPattern(new int[,]{{1,20},{2,10},{3,10},{4,30}})
				),
				new MotionElement(new Motion(SummonDropRocks, 16, 16, 10, 8), 88, 
					new AnimationPattern(new int[,]{{5,44},{6,44}})
				),
				new MotionElement(new Motion(Stay), 60, 
					new AnimationPattern(new int[,]{{1,20},{2,10},{3,10},{4,20}})
				),
				new MotionElement(new Motion(AimSummonDropRocks, 0, 16, 0, 11), 44, 
					new AnimationPattern(5)
				),
				new MotionElement(new Motion(Stay), 30, 
					new AnimationPattern(0)
				),
				new MotionElement(new Motion(Stay), 60, 
					new AnimationPattern(new int[,]{{1,20},{2,10},{3,10},{4,20}})
				),
				new MotionElement(new Motion(SummonDropRocks, 610, 16, -10, 8), 88, 
					new AnimationPattern(new int[,]{{5,44},{6,44}})
				),
			};
			// Intro to phase three: three red bears at first arguments 2, 13 and 24, one per tick,
			// then ChangePattern3. UpdateState waits for Pattern3 before starting the next phase.
			this.motionPatternDictionary[EnemyState.Pattern3a] = new MotionPattern();
			this.motionPatternDictionary[EnemyState.Pattern3a].MotionList = new List<MotionElement>{
				new MotionElement(new Motion(Stay), 80, 
					new AnimationPattern(new int[,]{{1,30},{2,10},{3,10},{4,30}})
				),
				new MotionElement(new Motion(SummonRedBear, 2, 14, 0, 0), 1, 
					new AnimationPattern(5)
				),
				new MotionElement(new Motion(SummonRedBear, 13, 14, 0, 0), 1, 
					new AnimationPattern(5)
				),
				new MotionElement(new Motion(SummonRedBear, 24, 14, 0, 0), 1, 
					new AnimationPattern(5)
				),
				new MotionElement(new Motion(Stay), 10, 
					new AnimationPattern(5)
				),
				new MotionElement(new Motion(ChangePattern3), 1,
					new AnimationPattern(0)
				),
			};
			// The aimed drops here use the same 32, 16, 20 as Idle, and both sweeps shrink to 78
			// with a fourth argument of 6.
			this.motionPatternDictionary[EnemyState.Pattern3] = new MotionPattern();
			this.motionPatternDictionary[EnemyState.Pattern3].MotionList = new List<MotionElement>{
				new MotionElement(new Motion(Stay), 30, 
					new AnimationPattern(0)
				),
				new MotionElement(new Motion(Stay), 60, 
					new AnimationPattern(new int[,]{{1,20},{2,10},{3,10},{4,10}})
				),
				new MotionElement(new Motion(AimSummonDropRocks, 32, 16, 20, 9), 45, 
					new AnimationPattern(5)
				),
				new MotionElement(new Motion(Stay), 30, 
					new AnimationPattern(0)
				),
				new MotionElement(new Motion(Stay), 60, 
					new AnimationPattern(new int[,]{{1,20},{2,10},{3,10},{4,30}})
				),
				new MotionElement(new Motion(SummonDropRocks, 16, 16, 10, 6), 78, 
					new AnimationPattern(new int[,]{{5,39},{6,39}})
				),
				new MotionElement(new Motion(Stay), 60, 
					new AnimationPattern(new int[,]{{1,20},{2,10},{3,10},{4,20}})
				),
				new MotionElement(new Motion(AimSummonDropRocks, 32, 16, 20, 9), 45, 
					new AnimationPattern(5)
				),
				new MotionElement(new Motion(Stay), 30, 
					new AnimationPattern(0)
				),
				new MotionElement(new Motion(Stay), 60, 
					new AnimationPattern(new int[,]{{1,20},{2,10},{3,10},{4,20}})
				),
				new MotionElement(new Motion(SummonDropRocks, 610, 16, -10, 6), 78, 
					new AnimationPattern(new int[,]{{5,39},{6,39}})
				),
			};
			// Four red ghosts are summoned one per tick at the argument pairs (1,1), (1,20),
			// (26,1) and (26,20).
			this.motionPatternDictionary[EnemyState.Pattern4a] = new MotionPattern();
			this.motionPatternDictionary[EnemyState.Pattern4a].MotionList = new List<MotionElement>{
				new MotionElement(new Motion(Stay), 80, 
					new AnimationPattern(new int[,]{{1,30},{2,10},{3,10},{4,30}})
				),
				new MotionElement(new Motion(SummonRedGhost, 1, 1, 0, 0), 1, 
					new AnimationPattern(5)
				),
				new MotionElement(new Motion(SummonRedGhost, 1, 20, 0, 0), 1, 
					new AnimationPattern(5)
				),
				new MotionElement(new Motion(SummonRedGhost, 26, 1, 0, 0), 1, 
					new AnimationPattern(5)
				),
				new MotionElement(new Motion(SummonRedGhost, 26, 20, 0, 0), 1, 
					new AnimationPattern(5)
				),
				new MotionElement(new Motion(Stay), 10, 
					new AnimationPattern(5)
				),
				new MotionElement(new Motion(ChangePattern4), 1,
					new AnimationPattern(0)
				),
			};
			// The longest main pattern, with fifteen elements. It adds a third aimed drop and ends
			// on a wind-up instead of a sweep.
			this.motionPatternDictionary[EnemyState.Pattern4] = new MotionPattern();
			this.motionPatternDictionary[EnemyState.Pattern4].MotionList = new List<MotionElement>{
				new MotionElement(new Motion(Stay), 30, 
					new AnimationPattern(0)
				),
				new MotionElement(new Motion(Stay), 60, 
					new AnimationPattern(new int[,]{{1,20},{2,10},{3,10},{4,10}})
				),
				new MotionElement(new Motion(AimSummonDropRocks, 32, 16, 20, 8), 48, 
					new AnimationPattern(5)
				),
				new MotionElement(new Motion(Stay), 30, 
					new AnimationPattern(0)
				),
				new MotionElement(new Motion(Stay), 60, 
					new AnimationPattern(new int[,]{{1,20},{2,10},{3,10},{4,30}})
				),
				new MotionElement(new Motion(SummonDropRocks, 16, 16, 10, 6), 78, 
					new AnimationPattern(new int[,]{{5,39},{6,39}})
				),
				new MotionElement(new Motion(Stay), 60, 
					new AnimationPattern(new int[,]{{1,20},{2,10},{3,10},{4,20}})
				),
				new MotionElement(new Motion(AimSummonDropRocks, 32, 16, 20, 8), 48, 
					new AnimationPattern(5)
				),
				new MotionElement(new Motion(Stay), 30, 
					new AnimationPattern(0)
				),
				new MotionElement(new Motion(Stay), 60, 
					new AnimationPattern(new int[,]{{1,20},{2,10},{3,10},{4,20}})
				),
				new MotionElement(new Motion(SummonDropRocks, 610, 16, -10, 6), 78, 
					new AnimationPattern(new int[,]{{5,39},{6,39}})
				),
				new MotionElement(new Motion(Stay), 60, 
					new AnimationPattern(new int[,]{{1,20},{2,10},{3,10},{4,20}})
				),
				new MotionElement(new Motion(AimSummonDropRocks, 32, 16, 20, 8), 48, 
					new AnimationPattern(5)
				),
				new MotionElement(new Motion(Stay), 30, 
					new AnimationPattern(0)
				),
				new MotionElement(new Motion(Stay), 60, 
					new AnimationPattern(new int[,]{{1,20},{2,10},{3,10},{4,20}})
				),
			};
			// Two red big plants at 1.7 and 5.7, then ChangePattern5.
			this.motionPatternDictionary[EnemyState.Pattern5a] = new MotionPattern();
			this.motionPatternDictionary[EnemyState.Pattern5a].MotionList = new List<MotionElement>{
				new MotionElement(new Motion(Stay), 80, 
					new AnimationPattern(new int[,]{{1,30},{2,10},{3,10},{4,30}})
				),
				new MotionElement(new Motion(SummonRedBigPlant, 1.7f, 13, 0, 0), 1, 
					new AnimationPattern(5)
				),
				new MotionElement(new Motion(SummonRedBigPlant, 5.7f, 13, 0, 0), 1, 
					new AnimationPattern(5)
				),
				new MotionElement(new Motion(Stay), 10, 
					new AnimationPattern(5)
				),
				new MotionElement(new Motion(ChangePattern5), 1,
					new AnimationPattern(0)
				),
			};
			// Final phase: a red ghost is summoned right before the first sweep, and the last two
			// elements run mirrored sweeps back to back with third arguments −8 and 8.
			this.motionPatternDictionary[EnemyState.Pattern5] = new MotionPattern();
			this.motionPatternDictionary[EnemyState.Pattern5].MotionList = new List<MotionElement>{
				new MotionElement(new Motion(Stay), 30, 
					new AnimationPattern(0)
				),
				new MotionElement(new Motion(Stay), 60, 
					new AnimationPattern(new int[,]{{1,20},{2,10},{3,10},{4,10}})
				),
				new MotionElement(new Motion(AimSummonDropRocks, 0, 16, 0, 6), 48, 
					new AnimationPattern(5)
				),
				new MotionElement(new Motion(Stay), 30, 
					new AnimationPattern(0)
				),
				new MotionElement(new Motion(Stay), 60, 
					new AnimationPattern(new int[,]{{1,20},{2,10},{3,10},{4,30}})
				),
				new MotionElement(new Motion(SummonRedGhost, 3, 14, 0, 0), 1, 
					new AnimationPattern(5)
				),
				new MotionElement(new Motion(SummonDropRocks, 16, 16, 5, 4), 80, 
					new AnimationPattern(new int[,]{{5,40},{6,40}})
				),
				new MotionElement(new Motion(Stay), 60, 
					new AnimationPattern(new int[,]{{1,20},{2,10},{3,10},{4,20}})
				),
				new MotionElement(new Motion(AimSummonDropRocks, 0, 16, 0, 6), 90, 
					new AnimationPattern(5)
				),
				new MotionElement(new Motion(Stay), 30, 
					new AnimationPattern(0)
				),
				new MotionElement(new Motion(Stay), 60, 
					new AnimationPattern(new int[,]{{1,20},{2,10},{3,10},{4,20}})
				),
				new MotionElement(new Motion(SummonDropRocks, 610, 16, -8, 6), 84, 
					new AnimationPattern(new int[,]{{5,40},{6,40}})
				),
				new MotionElement(new Motion(SummonDropRocks, 16, 16, 8, 6), 84, 
					new AnimationPattern(new int[,]{{5,40},{6,40}})
				),
			};
			// Holds frame 0 for 90, the same span as the invulnerability that GetHurt sets on a
			// non-lethal hit.
			this.motionPatternDictionary[EnemyState.Hurt] = new MotionPattern();
			this.motionPatternDictionary[EnemyState.Hurt].MotionList = new List<MotionElement>{
				new MotionElement(new Motion(Stay), 90, 
					new AnimationPattern(0)
				),
			};
			// Unlike every other state, no MotionPattern is created for Dying; only its list is
			// replaced, so that entry must already exist here. Its 300 outlasts the 260 countdown
			// that drives the crumble in Draw.
			this.motionPatternDictionary[EnemyState.Dying].MotionList = new List<MotionElement>{
				new MotionElement(new Motion(Stay), 300, 
					new AnimationPattern(0)
				),
			};
			// Called last, once maxHitPoint, the hit bitmaps and every pattern are in place.
			this.Initialize();
		}
		/// <summary>
		/// Phases follow hit points: 30–26 Pattern1, 25–21 phase 2, 20–15 phase 3, 14–6 phase 4,
		/// 5–1 phase 5, 0 Dying. A phase's intro starts only when the current state is the previous
		/// phase's main pattern. For example, at 23 hit points in Pattern1 the boss switches to
		/// Pattern2a.
		/// </summary>
		protected override void UpdateState() {
			if(this.currentState == EnemyState.Idle){
				// Pattern1 begins once DistanceXFromJocko rises above −50: −49 starts it, −50 does
				// not.
				if(this.DistanceXFromJocko > -50){
					this.currentState = EnemyState.Pattern1;
				}
				// Returning here keeps damageCount frozen and ignores hit points until Pattern1
				// has begun.
				return;
			}
			if(this.damageCount > 0){
				this.damageCount--;
			}
			// Dying needs only the countdown above, which Draw reads to step through the crumble.
			if(this.currentState == EnemyState.Dying){
				return;
			}
			// At 26 or more, any other state, intros included, is cut off, and its counter is
			// reset before the switch.
			if(this.hitPoint >= 26){
				if(this.currentState != EnemyState.Pattern1){
					this.motionPatternDictionary[this.currentState].ResetCount();
					this.currentState = EnemyState.Pattern1;
				}
			}else if(this.hitPoint >= 21){
				if(this.currentState == EnemyState.Pattern1){
					this.currentState = EnemyState.Pattern2a;
				}
			}else if(this.hitPoint >= 15){
				if(this.currentState == EnemyState.Pattern2){
					this.currentState = EnemyState.Pattern3a;
				}
			}else if(this.hitPoint >= 6){
				if(this.currentState == EnemyState.Pattern3){
					this.currentState = EnemyState.Pattern4a;
				}
			}else if(this.hitPoint >= 1){
				if(this.currentState == EnemyState.Pattern4){
					this.currentState = EnemyState.Pattern5a;
				}
			}else{
				// Reached only at 0 hit points. GetHurt normally sets Dying first, along with the
				// 260 countdown.
				this.currentState = EnemyState.Dying;
			}
		}
		/// <summary>
		/// Every hit is ignored while damageCount is above 0, so a non-lethal hit gives 90 ticks of
		/// UpdateState without damage. Example: 27 hit points and 2 damage leave 25 and set
		/// damageCount to 90, and the next UpdateState moves Pattern1 to Pattern2a.
		/// </summary>
		public override void GetHurt(int damage, Direction dir) {
			if(this.damageCount > 0){
				return;
			}
			// Hit points stop at 0, so damage that overshoots starts the crumble too.
			this.hitPoint = System.Math.Max(this.hitPoint - damage, 0);
			if(this.hitPoint == 0){
				// The pattern being left is reset before the switch, so it does not keep its
				// place.
				this.motionPatternDictionary[this.currentState].ResetCount();
				this.currentState = EnemyState.Dying;
				this.damageCount = 260;
			}else{
				this.damageCount = 90;
			}
		}
		/// <summary>
		/// While dying, draws frame 0 with the crumble overlays built up so far; otherwise draws
		/// the current hit frame, blinking during invulnerability. Both are offset by dx and dy and
		/// shifted one pixel left.
		/// </summary>
		public override void Draw(Graphics graphics, int dx, int dy) {
			if(this.currentState == EnemyState.Dying){
				// Once the countdown reaches 0, the boss is no longer drawn.
				if(this.damageCount == 0){
					return;
				}
				// Each 20-count step paints the next disappearing frame onto baseBitmap: 260/20 =
				// 13 gives index 0, and 39/20 = 1 gives index 12. Magenta in the pasted frame is
				// cleared again after each paint.
				if(this.damageCount % 20 < Base.FPSFlag){
					this.baseGraphic = Graphics.FromImage(this.baseBitmap);
					this.baseGraphic.DrawImage(Base.DisappearingBitmaps[13-this.damageCount/20], 0, 0);
					this.baseGraphic.Dispose();
					this.baseBitmap.MakeTransparent(Color.Magenta);
				}
				graphics.DrawImage(this.baseBitmap, this.OffsettedX + dx - 1, this.Y + dy);
				return;
			}
			// Blinks while damageCount runs, drawing only when the remainder of 2 × FPSFlag is
			// below FPSFlag. At 0 the remainder is 0, so the boss shows steadily whenever FPSFlag
			// is positive.
			if(this.damageCount % (2 * Base.FPSFlag) < Base.FPSFlag){
				graphics.DrawImage(this.currentHitBitmap.Bitmap, this.OffsettedX + dx - 1, this.Y + dy);
			}
		}
	}
}
