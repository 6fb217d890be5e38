/*
 * Drives the boss stage frame by frame through GameFixture, entering at tile (29, 14) with the
 * herb counts and flags cleared. Frames refills the hero's hit points before each frame, so the
 * long scripted waits can never end in game over. One test checks the intro event (music stopped,
 * hero walked left, wall across column 26 rows 11 to 16, boss music, eventFlag 1) and that game
 * over retries in cave2. The other hits the boss once every 91 frames, records each state change
 * and each summoned type, then follows the defeat event's fade to black, the title music, the
 * ending's fade-in and the return to the title.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Nonlinear.TorroTro {

	/// <summary>The boss stage, from the intro event through the five phases to the ending.</summary>
	[Collection("Game")]
	public class BossTests {

		readonly GameFixture game;
		readonly Jocko jocko = Jocko.Instance;
		BossScene scene;

		public BossTests(GameFixture game) {
			this.game = game;
			game.ToTitle();
			Base.NumHerbs = new int[4];
			Base.HerbFlags = new byte[4];
			scene = (BossScene)StageSceneTests.Enter("boss", 29, 14);    // as cave2's portal sends him
		}

		/// <summary>
		/// Passing typeof(Base) makes Field read the static currentBGM.
		/// </summary>
		BGM Music { get { return StageSceneTests.Field<BGM>(typeof(Base), "currentBGM"); } }

		/// <summary>Frames with the hero kept alive, so that the script runs on.</summary>
		void Frames(int count) {
			for (int i = 0; i < count; i++) {
				jocko.HitPoint = jocko.MaxHitPoint;
				game.Frame();
			}
		}

		[Fact]
		public void IntroEventWallsTheHeroInAndStartsTheBattleAndGameOverRetriesInCave2() {
			Tilemap map = StageSceneTests.Field<Tilemap>(scene, "tilemap");
			Assert.Null(Music);    // the music stops
			Assert.False(map.IsWall(26, 13));
			int x = jocko.X;
			Frames(30);
			Assert.True(jocko.X < x);    // walked in by the script

			// 30 + 440 frames in, the wall cells exist while the event is still running.
			Frames(440);
			Assert.True(Enumerable.Range(11, 6).All(y => map.IsWall(26, y)));
			Assert.True(StageSceneTests.Field<bool>(scene, "isInEvent"));
			Frames(240);
			Assert.Same(Base.bossBGM, Music);
			Assert.False(StageSceneTests.Field<bool>(scene, "isInEvent"));
			Assert.Equal(1, StageSceneTests.Field<int>(scene, "eventFlag"));

			// Set directly and followed by a single game.Frame, because Frames would refill the
			// hit points before game over could happen.
			jocko.HitPoint = 0;
			game.Frame();
			game.Press(Keys.Return);
			Assert.Same(Base.SceneManager["cave2"], Base.SceneManager.ActiveScene);
			Assert.Equal(jocko.MaxHitPoint, jocko.HitPoint);
			// The retry puts him at tile column 4 of cave2, converted as tile * 24 - 47 like the
			// other entry checks.
			Assert.Equal(4 * 24 - 47, jocko.X);
		}

		[Fact]
		public void FivePhasesWithSummonsThenTheDefeatEventTheEndingAndTheTitle() {
			Boss boss = scene.Enemies.OfType<Boss>().Single();
			// 710 frames is the 30 + 440 + 240 that the intro test waits until the battle starts.
			Frames(710);
			List<EnemyState> phases = new List<EnemyState> { boss.CurrentState };
			HashSet<EnemyType> summoned = new HashSet<EnemyType>();
			// One hit each 91 frames, past the boss's 90 frames of invulnerability.
			while (boss.CurrentState != EnemyState.Dying) {
				boss.GetHurt(1, Direction.Left);
				for (int i = 0; i < 91; i++) {
					Frames(1);
					// Only changes are recorded, so phases holds each distinct state in the order
					// it was entered.
					if (boss.CurrentState != phases.Last()) phases.Add(boss.CurrentState);
					summoned.UnionWith(scene.SummonedEnemies.Select(enemy => enemy.EnemyType));
					if (boss.CurrentState == EnemyState.Dying) break;
				}
			}
			Assert.Equal(new[] {
				EnemyState.Pattern1, EnemyState.Pattern2a, EnemyState.Pattern2, EnemyState.Pattern3a,
				EnemyState.Pattern3, EnemyState.Pattern4a, EnemyState.Pattern4, EnemyState.Pattern5a,
				EnemyState.Pattern5, EnemyState.Dying }, phases.ToArray());
			// Called this way, every one of the four red types must have appeared among the
			// summons at least once.
			Assert.Subset(summoned, new HashSet<EnemyType> {
				EnemyType.RedBat, EnemyType.RedBear, EnemyType.RedGhost, EnemyType.RedBigPlant });

			// The defeat event dismisses the summons, fades out, and the ending fades in.
			Assert.True(StageSceneTests.Field<bool>(scene, "isInEvent"));
			Assert.NotEmpty(scene.SummonedEnemies);
			Assert.All(scene.SummonedEnemies, enemy => Assert.Equal(EnemyState.Disappearing, enemy.CurrentState));
			Frames(550);
			Assert.Equal(Base.BlackoutBitmap.GetPixel(320, 240), game.Screen.GetPixel(320, 240));
			Frames(240);
			Assert.Same(Base.titleBGM, Music);
			using (Bitmap ending = new Bitmap("data/System/ending.png")) {
				// After 550 + 240 frames the centre pixel is neither black nor the ending image,
				// and 160 more frames finish the fade.
				Color half = game.Screen.GetPixel(320, 240);    // halfway through the fade-in
				Assert.NotEqual(Base.BlackoutBitmap.GetPixel(320, 240), half);
				Assert.NotEqual(ending.GetPixel(320, 240), half);
				Frames(160);
				Assert.Equal(ending.GetPixel(320, 240), game.Screen.GetPixel(320, 240));
			}

			game.Press(Keys.Return);
			Assert.Same(Base.SceneManager["title"], Base.SceneManager.ActiveScene);
		}
	}
}
