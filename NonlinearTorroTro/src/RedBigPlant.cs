/*
 * Builds a five-hit ground enemy that paces slowly and stops to throw apples once on every idle
 * loop. When hit, it throws more apples, then stands still. Everything is set in the constructor
 * before Initialize runs.
 */
using System.Collections.Generic;

namespace Nonlinear.TorroTro
{
	/// <summary>
	/// RedBigPlant also scatters apples while idle, not just when hit.
	/// </summary>
	class RedBigPlant : TerrestrialEnemy
	{
		public RedBigPlant(float x, float y, StageScene myScene)
			: base(x, y, myScene)
		{
			enemyType = EnemyType.RedBigPlant;
			maxHitPoint = 5;
			whenAboutToFall = AI.Wait;
			whenBumpIntoWall = AI.Wait;
			// Hit bitmaps are loaded only for the first RedBigPlant; later instances reuse the
			// entry under the same enemyType.
			if (!enemyHitBitmaps.ContainsKey(enemyType))
			{
				enemyHitBitmaps[enemyType] = new Dictionary<int, HitBitmap>();
				HitBitmap.loadHitBitmapPair(enemyHitBitmaps[enemyType], Base.GraphicDirectory + "e-redbigplant-", 0, 6, 2, 25, 47, 0);
				HitBitmap.loadHitBitmapPair(enemyHitBitmaps[enemyType], Base.GraphicDirectory + "e-redbigplant-", 1, 6, 2, 25, 47, 0);

			}
			motionPatternDictionary[EnemyState.Idle] = new MotionPattern();
			// One idle loop is 90 + 192 + 30 + 1 + 120 + 192 = 625 frames. Apples are thrown only
			// after the left leg, never after the right. Each leg moves at 0.025, a tenth of
			// BigPlant's speed.
			motionPatternDictionary[EnemyState.Idle].MotionList = new List<MotionElement>
			{
				new MotionElement(new Motion(Stay,0,0,0,0),90,new AnimationPattern(0)),
				new MotionElement(new Motion(GoLeft, 0.025f, 0, 0, 0), 192, new AnimationPattern(new int[,] { { 0, 1 }, { 1, 24 }, { 0, 23 } })),
				new MotionElement(new Motion(Stay,0,0,0,0),30,new AnimationPattern(0)),
				new MotionElement(new Motion(ScatterParabolicApples,5,3.5f,0,0),1,new AnimationPattern(0)),
				new MotionElement(new Motion(Stay,0,0,0,0),120,new AnimationPattern(0)),
				new MotionElement(new Motion(GoRight, 0.025f, 0, 0, 0), 192, new AnimationPattern(new int[,] { { 0, 1 }, { 1, 24 }, { 0, 23 } }))
			};
			motionPatternDictionary[EnemyState.Hurt] = new MotionPattern();
			// The hurt volley uses 6 and 6 in place of BigPlant's 3 and 3, and the pattern lasts 1
			// + 119 = 120 frames.
			motionPatternDictionary[EnemyState.Hurt].MotionList = new List<MotionElement>
			{
				new MotionElement(new Motion(ScatterParabolicApples,6,6,0,0),1,new AnimationPattern(1)),
				new MotionElement(new Motion(Stay,0,0,0,0),119,new AnimationPattern(0))
			};
			Initialize();
		}
	}
}
