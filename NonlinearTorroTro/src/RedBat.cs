/*
 * Builds a red bat that idles in place and, once Jocko is near horizontally, alternates waits with
 * parabolic chases. Its Hurt pattern moves backward at speed 4, waits, then moves forward at 0.5.
 */
using System.Collections.Generic;

namespace Nonlinear.TorroTro
{
	class RedBat : FlyableEnemy
	{
		public RedBat(float x, float y, StageScene myScene)
			: base(x, y, myScene)
		{
			whenBumpIntoWall = AI.Wait;
			enemyType = EnemyType.RedBat;
			if (!enemyHitBitmaps.ContainsKey(enemyType))
			{
				enemyHitBitmaps[enemyType] = new Dictionary<int, HitBitmap>();
				HitBitmap.loadHitBitmapPair(enemyHitBitmaps[enemyType], Base.GraphicDirectory + "e-redbat-", 0, 1, 3, 20, 22, -3);
				HitBitmap.loadHitBitmapPair(enemyHitBitmaps[enemyType], Base.GraphicDirectory + "e-redbat-", 1, 1, 3, 20, 22, -3);
			}
			maxHitPoint = 1;
			motionPatternDictionary[EnemyState.Idle] = new MotionPattern();
			motionPatternDictionary[EnemyState.Idle].MotionList = new List<MotionElement> {
				new MotionElement(new Motion(Stay,0,0,0,0),60,new AnimationPattern(new int[,] { { 0, 16 }, { 1, 16 } })),
			};
			motionPatternDictionary[EnemyState.Active] = new MotionPattern();
			MotionPattern m = motionPatternDictionary[EnemyState.Active];
			// Base.Randomizer.Next(120) yields 0 to 119, so the third step lasts 1 to 120. It is
			// evaluated once, when this list is built, so each red bat keeps one random length
			// instead of drawing a new one on each pass.
			m.MotionList = new List<MotionElement> {
				new MotionElement(new Motion(Stay,0,0,0,0),60,new AnimationPattern(new int[,] { { 0, 16 }, { 1, 16 } })),
				new MotionElement(new Motion(ChaseParabolically,4.0f,8.0f,-0.5f,0),33,new AnimationPattern(0)),
				new MotionElement(new Motion(Stay,0,0,0,0),1+Base.Randomizer.Next(120),new AnimationPattern(new int[,] { { 0, 16 }, { 1, 16 } })),
				new MotionElement(new Motion(ChaseParabolically,4.0f,8.0f,-0.5f,0),33,new AnimationPattern(0)),
			};
			motionPatternDictionary[EnemyState.Hurt] = new MotionPattern();
			motionPatternDictionary[EnemyState.Hurt].MotionList = new List<MotionElement> {
				new MotionElement(new Motion(GoBackward,4,0,0,0),8,new AnimationPattern(0)),
				new MotionElement(new Motion(Stay,0,0,0,0),48,new AnimationPattern(0)),
				new MotionElement(new Motion(GoForward,0.5f,0,0,0),64,new AnimationPattern(new int[,] { { 0, 8 }, { 1, 8 } })),
			};
			Initialize();
		}
		protected override void UpdateState()
		{
			base.UpdateState();
			if (currentState == EnemyState.Dying)
				return;
			// Skipped while damageCount is nonzero, which leaves the state base.UpdateState chose.
			if (damageCount == 0)
			{
				// Only horizontal distance is tested: Active under 240, Idle over 360, unchanged
				// in between. The height difference never affects the state.
				if (System.Math.Abs(DistanceXFromJocko) < 240)
					currentState = EnemyState.Active;
				if (System.Math.Abs(DistanceXFromJocko) > 360)
					currentState = EnemyState.Idle;
			}
		}
	}
}
