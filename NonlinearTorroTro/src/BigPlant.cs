/*
 * Builds a five-hit ground enemy that paces left and right while idle and, when hit, throws apples
 * in one frame and then stands still. All behaviour is set up in the constructor before Initialize
 * is called.
 */
using System.Collections.Generic;

namespace Nonlinear.TorroTro
{
	/// <summary>
	/// BigPlant takes five hits and answers each hit by scattering apples.
	/// </summary>
	class BigPlant : TerrestrialEnemy
	{
		public BigPlant(float x, float y, StageScene myScene)
			: base(x, y, myScene)
		{
			enemyType = EnemyType.BigPlant;
			maxHitPoint = 5;
			// Ledges and walls are both handled with AI.Wait.
			whenAboutToFall = AI.Wait;
			whenBumpIntoWall = AI.Wait;
			// Only the first BigPlant loads its hit bitmaps; later instances find the key and
			// reuse the same dictionary.
			if (!enemyHitBitmaps.ContainsKey(enemyType))
			{
				enemyHitBitmaps[enemyType] = new Dictionary<int, HitBitmap>();
				HitBitmap.loadHitBitmapPair(enemyHitBitmaps[enemyType], Base.GraphicDirectory + "e-bigplant-", 0, 6, 2, 25, 47, 0);
				HitBitmap.loadHitBitmapPair(enemyHitBitmaps[enemyType], Base.GraphicDirectory + "e-bigplant-", 1, 6, 2, 25, 47, 0);
			}
			motionPatternDictionary[EnemyState.Idle] = new MotionPattern();
			// The left and right legs use the same speed, duration and animation, so they mirror
			// each other; one loop lasts 90 + 192 + 120 + 192 = 594 frames.
			motionPatternDictionary[EnemyState.Idle].MotionList = new List<MotionElement>
			{
				new MotionElement(new Motion(Stay,0,0,0,0),90,new AnimationPattern(0)),
				new MotionElement(new Motion(GoLeft, 0.25f, 0, 0, 0), 192, new AnimationPattern(new int[,] { { 0, 1 }, { 1, 24 }, { 0, 23 } })),
				new MotionElement(new Motion(Stay,0,0,0,0),120,new AnimationPattern(0)),
				new MotionElement(new Motion(GoRight, 0.25f, 0, 0, 0), 192, new AnimationPattern(new int[,] { { 0, 1 }, { 1, 24 }, { 0, 23 } }))
			};
			motionPatternDictionary[EnemyState.Hurt] = new MotionPattern();
			// The hurt pattern runs for 1 + 119 = 120 frames.
			motionPatternDictionary[EnemyState.Hurt].MotionList = new List<MotionElement>
			{
				new MotionElement(new Motion(ScatterParabolicApples,3.0f,3.0f,0,0),1,new AnimationPattern(1)),
				new MotionElement(new Motion(Stay,0,0,0,0),119,new AnimationPattern(0))
			};
			Initialize();
		}
	}
}
