/*
 * Builds a bat enemy with a single Idle motion pattern and no state switching of its own. The
 * pattern loops a hover, a descent, a hover and an ascent.
 */
using System.Collections.Generic;

namespace Nonlinear.TorroTro
{
	class Bat : FlyableEnemy
	{
		public Bat(float x, float y, StageScene myScene)
			: base(x, y, myScene)
		{
			enemyType = EnemyType.Bat;
			motionPatternDictionary[EnemyState.Idle] = new MotionPattern();
			MotionPattern m = motionPatternDictionary[EnemyState.Idle];
			whenBumpIntoWall = AI.Wait;
			maxHitPoint = 1;
			// Bitmaps load only while this enemyType has no entry, so later constructions that see
			// the same dictionary reuse the entry in enemyHitBitmaps.
			if (!enemyHitBitmaps.ContainsKey(enemyType))
			{
				enemyHitBitmaps[enemyType] = new Dictionary<int, HitBitmap>();
				HitBitmap.loadHitBitmapPair(enemyHitBitmaps[enemyType], Base.GraphicDirectory + "e-bat-", 0, 1, 3, 20, 22, -3);
				HitBitmap.loadHitBitmapPair(enemyHitBitmaps[enemyType], Base.GraphicDirectory + "e-bat-", 1, 1, 3, 20, 23, -3);
			}
			m.MotionList = new List<MotionElement>();
			m.MotionList.Add(new MotionElement(new Motion(Stay, 0, 0, 0, 0), 32, new AnimationPattern(new int[,] { { 0, 16 }, { 1, 16 } })));
			// The descent and the ascent share speed argument 1 and length 64, which keeps the
			// loop symmetric.
			m.MotionList.Add(new MotionElement(new Motion(GoDown, 1, 0, 0, 0), 64, new AnimationPattern(new int[,] { { 0, 16 }, { 1, 16 } })));
			m.MotionList.Add(new MotionElement(new Motion(Stay, 0, 0, 0, 0), 32, new AnimationPattern(new int[,] { { 0, 16 }, { 1, 16 } })));
			m.MotionList.Add(new MotionElement(new Motion(GoUp, 1, 0, 0, 0), 64, new AnimationPattern(new int[,] { { 0, 16 }, { 1, 16 } })));
			Initialize();
		}
	}
}
