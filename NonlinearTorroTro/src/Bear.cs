/*
 * Builds a bear enemy with an Idle wander pattern and an Active pattern that chases and throws.
 * UpdateState picks between them from the distance to Jocko. enemyType is set before the bitmap
 * guard because it is the dictionary key, and Initialize is called last, once every pattern is
 * filled.
 */
using System.Collections.Generic;

namespace Nonlinear.TorroTro
{
	class Bear : TerrestrialEnemy
	{
		public Bear(float x, float y, StageScene myScene)
			: base(x, y, myScene)
		{
			// Common
			enemyType = EnemyType.Bear;
			maxHitPoint = 1;
			whenAboutToFall = AI.Wait;
			whenBumpIntoWall=AI.Bound;
			if (!enemyHitBitmaps.ContainsKey(enemyType))
			{
				enemyHitBitmaps[enemyType] = new Dictionary<int, HitBitmap>();
				HitBitmap.loadHitBitmapPair(enemyHitBitmaps[enemyType], Base.GraphicDirectory + "e-bear-", 0, 7, 0, 16, 23, 0);
				HitBitmap.loadHitBitmapPair(enemyHitBitmaps[enemyType], Base.GraphicDirectory + "e-bear-", 1, 7, 0, 16, 23, 0);
				HitBitmap.loadHitBitmapPair(enemyHitBitmaps[enemyType], Base.GraphicDirectory + "e-bear-", 2, 7, 0, 16, 23, 0);
				HitBitmap.loadHitBitmapPair(enemyHitBitmaps[enemyType], Base.GraphicDirectory + "e-bear-", 3, 7, 0, 16, 23, 0);
			}
			// Idle
			motionPatternDictionary[EnemyState.Idle] = new MotionPattern();
			MotionPattern ai = motionPatternDictionary[EnemyState.Idle];
			ai.MotionList = new List<MotionElement>();
			ai.MotionList.Add(new MotionElement(new Motion(Stay, 0, 0, 0, 0), 60, new AnimationPattern(0)));
			// Left steps total 72+24=96 and right steps total 24+72=96, so the wander is balanced.
			// The animation's second column sums to 1+12+11=24, which divides each walk length
			// evenly.
			ai.MotionList.Add(new MotionElement(new Motion(GoLeft, 1, 0, 0, 0), 72, new AnimationPattern(new int[,] { { 0, 1 }, { 1, 12 }, { 0, 11 } })));
			ai.MotionList.Add(new MotionElement(new Motion(Stay, 0, 0, 0, 0), 30, new AnimationPattern(0)));
			ai.MotionList.Add(new MotionElement(new Motion(GoRight, 1, 0, 0, 0), 24, new AnimationPattern(new int[,] { { 0, 1 }, { 1, 12 }, { 0, 11 } })));
			ai.MotionList.Add(new MotionElement(new Motion(Stay, 0, 0, 0, 0), 60, new AnimationPattern(0)));
			ai.MotionList.Add(new MotionElement(new Motion(GoLeft, 1, 0, 0, 0), 24, new AnimationPattern(new int[,] { { 0, 1 }, { 1, 12 }, { 0, 11 } })));
			ai.MotionList.Add(new MotionElement(new Motion(Stay, 0, 0, 0, 0), 80, new AnimationPattern(0)));
			ai.MotionList.Add(new MotionElement(new Motion(GoRight, 1, 0, 0, 0), 72, new AnimationPattern(new int[,] { { 0, 1 }, { 1, 12 }, { 0, 11 } })));
			// Active
			motionPatternDictionary[EnemyState.Active] = new MotionPattern();
			// Active runs a wait, a forward walk, a one-step Chase, waits of 10 and 35, a one-step
			// AimThrowParabolicApple with argument 1, a wait of 60, then a 96-step Chase. The
			// 35-step wait's animation column sums to 30+5=35 to match it.
			motionPatternDictionary[EnemyState.Active].MotionList = new List<MotionElement> {
						new MotionElement(new Motion(Stay, 0, 0, 0, 0), 30, new AnimationPattern(0)),
						new MotionElement(new Motion(GoForward, 1, 0, 0, 0), 72, new AnimationPattern(new int[,] { { 0, 1 }, { 1, 12 }, { 0, 11 } })),

						new MotionElement(new Motion(Chase, 1, 0, 0, 0), 1,new AnimationPattern(0)),

						new MotionElement(new Motion(Stay, 0, 0, 0, 0), 10,new AnimationPattern(0)),
						new MotionElement(new Motion(Stay, 0, 0, 0, 0), 35,new AnimationPattern(new int[,]{ {2,30},{3,5} })),
						new MotionElement(new Motion(AimThrowParabolicApple, 1, 0, 0, 0), 1, new AnimationPattern(0)),
						new MotionElement(new Motion(Stay, 0, 0, 0, 0), 60,new AnimationPattern(0)),

						new MotionElement(new Motion(Chase, 1, 0, 0, 0), 96, new AnimationPattern(new int[,] { { 0, 1 }, { 1, 12 }, { 0, 11 } })),
			};
			Initialize();
		}
		protected override void UpdateState()
		{
			base.UpdateState();
			// The check runs after base.UpdateState, so a Dying state it leaves is never
			// overwritten with Active or Idle.
			if (currentState == EnemyState.Dying)
				return;
			// The state changes only while damageCount is zero; otherwise it stays as
			// base.UpdateState left it.
			if (damageCount == 0)
			{
				if (System.Math.Abs(DistanceXFromJocko) < 144 && System.Math.Abs(DistanceYFromJocko) < 120)
					currentState = EnemyState.Active;
				// The two bands leave a gap. At a horizontal distance of 200 and a vertical one of
				// 50, neither test holds, so the bear keeps its current state. The Active and Idle
				// tests can never both pass in one call.
				if (System.Math.Abs(DistanceXFromJocko) > 288 || System.Math.Abs(DistanceYFromJocko) > 240)
					currentState = EnemyState.Idle;
			}
		}
	}
}
