/*
 * Builds a one-hit fire enemy that waits while the hero is far away. Within range, it loops
 * through drifting, erratic jumps, summoning another RedFire and leaping at the hero. UpdateState
 * adds distance-based switching between Idle and Active on top of the base state logic.
 */
using System.Collections.Generic;

namespace Nonlinear.TorroTro
{
	/// <summary>
	/// RedFire is Fire plus a summon step and a random drift length.
	/// </summary>
	class RedFire : TerrestrialEnemy
	{
		public RedFire(float x, float y, StageScene myScene)
			: base(x, y, myScene)
		{
			// Common
			enemyType = EnemyType.RedFire;
			maxHitPoint = 1;
			// Ledges are ignored, so the fire can drift off them; walls are handled with AI.Wait.
			whenAboutToFall = AI.Ignore;
			whenBumpIntoWall = AI.Wait;
			if (!enemyHitBitmaps.ContainsKey(enemyType))
			{
				enemyHitBitmaps[enemyType] = new Dictionary<int, HitBitmap>();
				HitBitmap.loadHitBitmapPair(enemyHitBitmaps[enemyType], Base.GraphicDirectory + "e-redfire-", 0, 5, 5, 18, 18, 0);
			}
			// Idle
			motionPatternDictionary[EnemyState.Idle] = new MotionPattern();
			motionPatternDictionary[EnemyState.Idle].MotionList = new List<MotionElement>
			{
				new MotionElement(new Motion(Stay,0,0,0,0),60,new AnimationPattern(0))
			};
			// Active
			motionPatternDictionary[EnemyState.Active] = new MotionPattern();
			MotionPattern ai = motionPatternDictionary[EnemyState.Active];
			// One loop summons once and jumps four times, twice erratically and twice toward the
			// hero. Summoning happens 119 + 1 + 89 = 209 frames into the loop.
			ai.MotionList = new List<MotionElement>
			{
				new MotionElement(new Motion(Drift,0,0,0,0),119,new AnimationPattern(0)),

				new MotionElement(new Motion(JumpErratically,0,0,0,0), 1, new AnimationPattern(0)),
				new MotionElement(new Motion(Drift,0,0,0,0),89,new AnimationPattern(0)),

				new MotionElement(new Motion(SummonRedFire,x,y,0,1),1,new AnimationPattern(0)),

				new MotionElement(new Motion(JumpChase,2.0f,-4.0f,0,0), 1, new AnimationPattern(0)),
				
				new MotionElement(new Motion(Drift,0,0,0,0),1+Base.Randomizer.Next(189),new AnimationPattern(0)),

				new MotionElement(new Motion(JumpErratically,0,0,0,0), 1, new AnimationPattern(0)),
				new MotionElement(new Motion(Drift,0,0,0,0),59,new AnimationPattern(0)),

				new MotionElement(new Motion(JumpChase,1,-2.0f,0,0), 1, new AnimationPattern(0))

			};
			Initialize();
		}
		/// <summary>
		/// Same ranges as Fire: Active within 480/360 and Idle beyond 640/480.
		/// </summary>
		protected override void UpdateState()
		{
			base.UpdateState();
			// Dying overrides any distance change.
			if (currentState == EnemyState.Dying)
				return;
			// Distance changes state only while damageCount is 0, which leaves a hurt fire in its
			// current state.
			if (damageCount == 0)
			{
				// The two thresholds leave a band where neither test matches: with X distance 500
				// and Y distance 100, the state stays as it was.
				if (System.Math.Abs(DistanceXFromJocko) < 480 && System.Math.Abs(DistanceYFromJocko) < 360)
					currentState = EnemyState.Active;
				if (System.Math.Abs(DistanceXFromJocko) > 640 || System.Math.Abs(DistanceYFromJocko) > 480)
					currentState = EnemyState.Idle;
			}

		}
	}
}
