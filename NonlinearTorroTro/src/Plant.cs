/*
 * Builds a plant enemy that has only an Idle pattern and no UpdateState override. It paces left
 * and right with waits in between.
 */
using System.Collections.Generic;

namespace Nonlinear.TorroTro
{
	class Plant : TerrestrialEnemy
	{
		public Plant(float x, float y, StageScene myScene)
			: base(x, y, myScene)
		{
			enemyType = EnemyType.Plant;
			maxHitPoint = 1;
			whenAboutToFall = AI.Wait;
			whenBumpIntoWall = AI.Wait;
			// Bitmaps load only while Plant has no entry in enemyHitBitmaps, as with the other
			// enemies.
			if (!enemyHitBitmaps.ContainsKey(enemyType))
			{
				enemyHitBitmaps[enemyType] = new Dictionary<int, HitBitmap>();
				HitBitmap.loadHitBitmapPair(enemyHitBitmaps[enemyType], Base.GraphicDirectory + "e-plant-", 0, 2, 0, 21, 23, 0);
				HitBitmap.loadHitBitmapPair(enemyHitBitmaps[enemyType], Base.GraphicDirectory + "e-plant-", 1, 2, 0, 21, 23, 0);
			}
			motionPatternDictionary[EnemyState.Idle] = new MotionPattern();
			// Both walks use speed 0.5 for 192 steps, so left and right are equal. The animation's
			// second column sums to 1+16+15=32, giving six cycles per walk.
			motionPatternDictionary[EnemyState.Idle].MotionList = new List<MotionElement>
			{
				new MotionElement(new Motion(Stay,0,0,0,0),90,new AnimationPattern(0)),
				new MotionElement(new Motion(GoLeft, 0.5f, 0, 0, 0), 192, new AnimationPattern(new int[,] { { 0, 1 }, { 1, 16 }, { 0, 15 } })),
				new MotionElement(new Motion(Stay,0,0,0,0),120,new AnimationPattern(0)),
				new MotionElement(new Motion(GoRight, 0.5f, 0, 0, 0), 192, new AnimationPattern(new int[,] { { 0, 1 }, { 1, 16 }, { 0, 15 } }))
			};
			Initialize();
		}
	}
}
