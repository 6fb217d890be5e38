/*
 * Builds a fire enemy that stays still while Idle and, when Active, drifts and jumps in a fixed
 * cycle. UpdateState switches between the two from the distance to Jocko, using wider bands than
 * the other enemies in these files.
 */
using System.Collections.Generic;

namespace Nonlinear.TorroTro
{
	class Fire : TerrestrialEnemy
	{
		public Fire(float x, float y, StageScene myScene)
			: base(x, y, myScene)
		{
			// Common
			enemyType = EnemyType.Fire;
			maxHitPoint = 1;
			whenAboutToFall = AI.Ignore;
			whenBumpIntoWall = AI.Wait;
			if (!enemyHitBitmaps.ContainsKey(enemyType))
			{
				enemyHitBitmaps[enemyType] = new Dictionary<int, HitBitmap>();
				HitBitmap.loadHitBitmapPair(enemyHitBitmaps[enemyType], Base.GraphicDirectory + "e-fire-", 0, 5, 5, 18, 18, 0);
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
			// Each one-step jump plus the drift after it makes a round block: 1+89=90, 1+149=150
			// and 1+59=60. The final JumpChase plus the opening 119-step drift makes 120, for 420
			// steps in all. The two JumpChase steps differ only in their arguments, (2, -4) and
			// (1, -2).
			ai.MotionList = new List<MotionElement>
			{
				new MotionElement(new Motion(Drift,0,0,0,0),119,new AnimationPattern(0)),

				new MotionElement(new Motion(JumpErratically,0,0,0,0), 1, new AnimationPattern(0)),
				new MotionElement(new Motion(Drift,0,0,0,0),89,new AnimationPattern(0)),

				new MotionElement(new Motion(JumpChase,2.0f,-4.0f,0,0), 1, new AnimationPattern(0)),
				new MotionElement(new Motion(Drift,0,0,0,0),149,new AnimationPattern(0)),

				new MotionElement(new Motion(JumpErratically,0,0,0,0), 1, new AnimationPattern(0)),
				new MotionElement(new Motion(Drift,0,0,0,0),59,new AnimationPattern(0)),

				new MotionElement(new Motion(JumpChase,1,-2.0f,0,0), 1, new AnimationPattern(0))

			};
			Initialize();
		}
		protected override void UpdateState()
		{
			base.UpdateState();
			if (currentState == EnemyState.Dying)
				return;
			if (damageCount == 0)
			{
				// Active within 480 horizontally and 360 vertically, Idle beyond 640 or 480. At
				// 550 by 100 neither test holds and the state is kept.
				if (System.Math.Abs(DistanceXFromJocko) < 480 && System.Math.Abs(DistanceYFromJocko) < 360)
					currentState = EnemyState.Active;
				if (System.Math.Abs(DistanceXFromJocko) > 640 || System.Math.Abs(DistanceYFromJocko) > 480)
					currentState = EnemyState.Idle;
			}
		}
	}
}
