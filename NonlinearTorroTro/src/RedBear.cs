/*
 * Builds a red bear that shares Bear's Idle pattern, Active sequence and bitmap load arguments. It
 * differs in having two hit points, a Hurt pattern, narrower activation bands and argument -1 for
 * its apple throw. UpdateState chooses Active or Idle from the distance to Jocko, but only while
 * damageCount is zero.
 */
using System.Collections.Generic;

namespace Nonlinear.TorroTro
{
	class RedBear : TerrestrialEnemy
	{
		public RedBear(float x, float y, StageScene myScene)
			: base(x, y, myScene)
		{
			enemyType = EnemyType.RedBear;
			maxHitPoint = 2;
			whenAboutToFall = AI.Wait;
			whenBumpIntoWall = AI.Bound;
			// Bitmaps load only while RedBear has no entry, so later constructions that see the
			// same dictionary reuse it.
			if (!enemyHitBitmaps.ContainsKey(enemyType))
			{
				enemyHitBitmaps[enemyType] = new Dictionary<int, HitBitmap>();
				HitBitmap.loadHitBitmapPair(enemyHitBitmaps[enemyType], Base.GraphicDirectory + "e-redbear-", 0, 7, 0, 16, 23, 0);
				HitBitmap.loadHitBitmapPair(enemyHitBitmaps[enemyType], Base.GraphicDirectory + "e-redbear-", 1, 7, 0, 16, 23, 0);
				HitBitmap.loadHitBitmapPair(enemyHitBitmaps[enemyType], Base.GraphicDirectory + "e-redbear-", 2, 7, 0, 16, 23, 0);
				HitBitmap.loadHitBitmapPair(enemyHitBitmaps[enemyType], Base.GraphicDirectory + "e-redbear-", 3, 7, 0, 16, 23, 0);
			}
			motionPatternDictionary[EnemyState.Idle] = new MotionPattern();
			MotionPattern ai = motionPatternDictionary[EnemyState.Idle];
			ai.MotionList = new List<MotionElement>();
			ai.MotionList.Add(new MotionElement(new Motion(Stay, 0, 0, 0, 0), 60, new AnimationPattern(0)));
			// As in Bear, left steps sum to 72+24=96 and right steps sum to 24+72=96.
			ai.MotionList.Add(new MotionElement(new Motion(GoLeft, 1, 0, 0, 0), 72, new AnimationPattern(new int[,] { { 0, 1 }, { 1, 12 }, { 0, 11 } })));
			ai.MotionList.Add(new MotionElement(new Motion(Stay, 0, 0, 0, 0), 30, new AnimationPattern(0)));
			ai.MotionList.Add(new MotionElement(new Motion(GoRight, 1, 0, 0, 0), 24, new AnimationPattern(new int[,] { { 0, 1 }, { 1, 12 }, { 0, 11 } })));
			ai.MotionList.Add(new MotionElement(new Motion(Stay, 0, 0, 0, 0), 60, new AnimationPattern(0)));
			ai.MotionList.Add(new MotionElement(new Motion(GoLeft, 1, 0, 0, 0), 24, new AnimationPattern(new int[,] { { 0, 1 }, { 1, 12 }, { 0, 11 } })));
			ai.MotionList.Add(new MotionElement(new Motion(Stay, 0, 0, 0, 0), 80, new AnimationPattern(0)));
			ai.MotionList.Add(new MotionElement(new Motion(GoRight, 1, 0, 0, 0), 72, new AnimationPattern(new int[,] { { 0, 1 }, { 1, 12 }, { 0, 11 } })));
			motionPatternDictionary[EnemyState.Active] = new MotionPattern();
			// Same as Bear's Active list except that AimThrowParabolicApple gets -1 instead of 1.
			// The 35-step wait's animation column sums to 30+5=35.
			motionPatternDictionary[EnemyState.Active].MotionList = new List<MotionElement> {
						new MotionElement(new Motion(Stay, 0, 0, 0, 0), 30, new AnimationPattern(0)),
						new MotionElement(new Motion(GoForward, 1, 0, 0, 0), 72, new AnimationPattern(new int[,] { { 0, 1 }, { 1, 12 }, { 0, 11 } })),

						new MotionElement(new Motion(Chase, 1, 0, 0, 0), 1,new AnimationPattern(0)),

						new MotionElement(new Motion(Stay, 0, 0, 0, 0), 10,new AnimationPattern(0)),
						new MotionElement(new Motion(Stay, 0, 0, 0, 0), 35,new AnimationPattern(new int[,]{ {2,30},{3,5} })),
						new MotionElement(new Motion(AimThrowParabolicApple, -1, 0, 0, 0), 1, new AnimationPattern(0)),
						new MotionElement(new Motion(Stay, 0, 0, 0, 0), 60,new AnimationPattern(0)),

						new MotionElement(new Motion(Chase, 1, 0, 0, 0), 96, new AnimationPattern(new int[,] { { 0, 1 }, { 1, 12 }, { 0, 11 } })),
			};
			motionPatternDictionary[EnemyState.Hurt] = new MotionPattern();
			// Hurt moves backward at speed argument 4 for 8 steps, waits 48, then moves forward at
			// 0.5 for 64 steps. Its animation column sums to 8+8=16, giving four cycles.
			motionPatternDictionary[EnemyState.Hurt].MotionList = new List<MotionElement> {
				new MotionElement(new Motion(GoBackward,4,0,0,0),8,new AnimationPattern(0)),
				new MotionElement(new Motion(Stay,0,0,0,0),48,new AnimationPattern(0)),
				new MotionElement(new Motion(GoForward,0.5f,0,0,0),64,new AnimationPattern(new int[,] { { 0, 8 }, { 1, 8 } })),
			};
			Initialize();
		}
		protected override void UpdateState()
		{
			// base.UpdateState runs first, so a Dying state it sets is seen before the distance
			// checks.
			base.UpdateState();
			if (currentState == EnemyState.Dying)
				return;
			if (damageCount == 0)
			{
				// Active within 240 horizontally and 120 vertically, Idle beyond 360 or 240. At a
				// horizontal distance of 300 and a vertical one of 100 neither test holds, and the
				// state stays as it was.
				if (System.Math.Abs(DistanceXFromJocko) < 240 && System.Math.Abs(DistanceYFromJocko) < 120)
					currentState = EnemyState.Active;
				if (System.Math.Abs(DistanceXFromJocko) > 360 || System.Math.Abs(DistanceYFromJocko) > 240)
					currentState = EnemyState.Idle;
			}
		}
	}
}
