/*
 * Plays stages through GameFixture as a player would, using the current key bindings one frame at
 * a time. Each test starts from the title with herb counts and flags cleared. Enter revives the
 * hero and uses the scene manager's transition to put him at a tile; other test classes reuse it,
 * together with Key and Field. The tests cover moving, doors and portals with their music, damage
 * and enemy death, breaking blocks, items and the HUD, game over and retry, the save file, and
 * pause.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace Nonlinear.TorroTro {

	/// <summary>A stage played through the key bindings, frame by frame as Base runs it.</summary>
	[Collection("Game")]
	public class StageSceneTests {

		readonly GameFixture game;
		readonly Jocko jocko = Jocko.Instance;

		public StageSceneTests(GameFixture game) {
			this.game = game;
			game.ToTitle();
			Base.NumHerbs = new int[4];
			Base.HerbFlags = new byte[4];
		}

		internal static Keys Key(KeyConfigIndex index) {
			// Reads the binding in force, so presses follow whatever config is loaded.
			return Base.KeyAssignmentList[(int)index];
		}

		/// <summary>A private or protected field of a scene (or of its base classes).</summary>
		internal static T Field<T>(object target, string name) {
			// Passing a Type selects that class for statics. The loop climbs the base types
			// because GetField does not return private fields declared in a base class. When no
			// class in the chain has the field, it throws MissingFieldException.
			for (Type type = target as Type ?? target.GetType(); type != null; type = type.BaseType) {
				FieldInfo field = type.GetField(name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static);
				if (field != null) return (T)field.GetValue(field.IsStatic ? null : target);
			}
			throw new MissingFieldException(name);
		}

		/// <summary>The hero enters a stage at a tile, as a portal or Continue sends him.</summary>
		internal static StageScene Enter(string stage, int x, int y) {
			// Reviving first means each entry starts from a revived hero whatever an earlier test
			// left.
			Jocko.Instance.Revive();
			Base.SceneManager.ExecuteTransition(stage, x, y);
			return (StageScene)Base.SceneManager.ActiveScene;
		}

		[Fact]
		public void NewGameInHomeWalksDashesJumpsAttacksAndShoots() {
			game.Press(Keys.Return);    // title: Start
			StageScene home = (StageScene)Base.SceneManager.ActiveScene;
			Assert.Same(Base.SceneManager["home"], home);
			Assert.Same(Base.neighborhoodBGM, Field<BGM>(typeof(Base), "currentBGM"));
			game.Frame(5);

			int x0 = jocko.X;
			game.Press(Key(KeyConfigIndex.MoveRight), 30);
			int walked = jocko.X - x0;
			game.Frame(30);
			x0 = jocko.X;
			game.KeyManager.OnKeyDown(Key(KeyConfigIndex.Dash));
			game.Press(Key(KeyConfigIndex.MoveRight), 30);
			game.KeyManager.OnKeyUp(Key(KeyConfigIndex.Dash));
			// Both the 30-frame walk and the dash must cover over 20 px, and the dash must beat
			// the walk by over 20 px.
			Assert.True(walked > 20 && jocko.X - x0 > walked + 20, walked + " " + (jocko.X - x0));
			game.Frame(30);

			// Held for 15 frames the jump goes higher than a tap.
			int y0 = jocko.Y;
			// Holds Jump for the given number of frames within a 60-frame window and returns the
			// greatest rise above y0; Y grows downward, so the smallest Y is the peak.
			int Peak(int frames) {
				int top = jocko.Y;
				game.KeyManager.OnKeyDown(Key(KeyConfigIndex.Jump));
				for (int i = 0; i < 60; i++) {
					if (i == frames) game.KeyManager.OnKeyUp(Key(KeyConfigIndex.Jump));
					game.Frame();
					top = Math.Min(top, jocko.Y);
				}
				return y0 - top;
			}
			// A 1-frame tap against a 15-frame hold; the held jump must rise more than twice as
			// high.
			int tap = Peak(1), held = Peak(15);
			Assert.True(tap > 0 && held > 2 * tap, tap + " " + held);
			// After both jumps he has landed on the same ground.
			Assert.Equal(y0, jocko.Y);

			game.Press(Key(KeyConfigIndex.Attack));
			Assert.Equal(JockoState.Attacking, jocko.CurrentState);
			game.Frame(30);

			game.Press(Key(KeyConfigIndex.Shoot));
			game.KeyManager.OnKeyDown(Key(KeyConfigIndex.ParabolicShoot));
			game.Press(Key(KeyConfigIndex.Shoot));
			game.KeyManager.OnKeyUp(Key(KeyConfigIndex.ParabolicShoot));
			// The plain Shoot makes the first shot straight, and the Shoot made with
			// ParabolicShoot held makes the second parabolic.
			Assert.IsType<StraightFlask>(home.AllyShots[0]);
			Assert.IsType<ParabolicFlask>(home.AllyShots[1]);
			Assert.Equal(3, jocko.FlaskPoint);
		}

		[Fact]
		public void DoorsOpenWithEnterAndEdgePortalsOnContactEachStageWithItsMusic() {
			Enter("home", 10, 14);    // on the door to stage1a
			game.Frame(2);
			game.Press(Key(KeyConfigIndex.Enter));
			Assert.Same(Base.SceneManager["stage1a"], Base.SceneManager.ActiveScene);
			Assert.Equal(new[] { "home", "stage1a" }, new[] { Base.LastStage, Base.CurrentStage });
			// Entering stage1a puts him at tile 3: 3 * 24 - 47 = 25.
			Assert.Equal(3 * 24 - 47, jocko.X);
			Assert.Same(Base.forestBGM, Field<BGM>(typeof(Base), "currentBGM"));

			Enter("stage1a", 24, 14);
			game.Press(Key(KeyConfigIndex.MoveRight), 60);    // the invisible portal at the right edge
			Assert.Same(Base.SceneManager["stage1b"], Base.SceneManager.ActiveScene);
			Assert.Equal("stage1a", Base.LastStage);
		}

		[Fact]
		public void EnemiesHurtByContactAndShotsAndFallToAttackAndFlask() {
			// Entered two tiles short of the plant at tile 15, so the 20-frame attack reaches it.
			StageScene stage = Enter("stage1a", 13, 14);    // the plant at tile 15 is in reach
			Enemy plant = stage.Enemies[0];
			game.Frame(2);
			game.Press(Key(KeyConfigIndex.Attack), 20);
			Assert.Equal(EnemyState.Dying, plant.CurrentState);
			game.Frame(120);
			Assert.False(plant.IsAlive);
			// Hit points stay at 10, so the plant never touched him.
			Assert.Equal(10, jocko.HitPoint);

			Enter("stage1a", 11, 14);
			game.Frame(2);
			game.Press(Key(KeyConfigIndex.Shoot), 10);
			// The same plant object is hit again here, so re-entering the stage brought it back.
			Assert.Equal(EnemyState.Dying, plant.CurrentState);

			Enter("stage1a", 15, 14);    // on the plant
			game.Frame(2);
			Assert.Equal(9, jocko.HitPoint);
			Assert.Equal(JockoState.Hurt, jocko.CurrentState);

			// An enemy's shot that reaches the hero hurts him and breaks.
			stage = Enter("home", 8, 14);
			game.Frame(2);
			// The rock starts 40 px above the top of the hero's hit box.
			DropRock rock = new DropRock(jocko.HitLeft, jocko.HitTop - 40);
			stage.EnemyShots.Add(rock);
			game.Frame(45);
			// One point is lost from the 10 that Enter's revive gave.
			Assert.Equal(9, jocko.HitPoint);
			Assert.Equal(ShotState.Breaking, rock.CurrentState);
		}

		[Fact]
		public void DamagePastTheLastHitPointKillsTheHeroAndTheEnemy() {
			StageScene stage = Enter("stage1a", 3, 14);
			game.Frame(3);
			jocko.HitPoint = 1;
			jocko.GetHurt(2, Direction.Left);
			// Two damage against one hit point stops at 0 instead of going negative, and the same
			// holds for the enemy below.
			Assert.Equal(0, jocko.HitPoint);
			Assert.Equal(JockoState.Dying, jocko.CurrentState);
			Enemy plant = stage.Enemies[0];    // one hit point
			plant.GetHurt(2, Direction.Left);
			Assert.Equal(0, plant.HitPoint);
			Assert.Equal(EnemyState.Dying, plant.CurrentState);
		}

		[Fact]
		public void ChasingGhostsKeepToTwoPixelsAFrameAndARockThrownLeftFliesLeft() {
			StageScene stage = Enter("home", 8, 14);
			// Tile (18, 12), added to SummonedEnemies the way the boss adds its summons.
			RedGhost ghost = new RedGhost(18, 12, stage);    // as the boss summons it
			stage.SummonedEnemies.Add(ghost);
			for (int i = 0; i < 300; i++) {
				game.Frame();
				// vx is private, so it is read through Field on every frame of the chase.
				Assert.InRange(Field<float>(ghost, "vx"), -2, 2);
			}

			ParabolicRock rock = new ParabolicRock(200, 100, 3, -3, Direction.Left);
			rock.Update();
			rock.Update();
			// After two updates the rock is left of its start at 200.
			Assert.True(rock.X < 200, rock.X.ToString());
		}

		[Fact]
		public void GoingBackMidAttackKeepsTheAttack() {
			Enter("home", 8, 14);
			game.Frame(5);
			game.Press(Key(KeyConfigIndex.Attack));
			// Going back right after the attack press leaves the attack running.
			jocko.GoBack();
			Assert.Equal(JockoState.Attacking, jocko.CurrentState);
		}

		[Fact]
		public void AttackAndFlaskBreakBlocksUntilTheStageIsEnteredAgain() {
			// The block at (19, 16) is within the attack's reach from tile 18.
			StageScene stage = Enter("stage1a", 18, 14);    // the breakable block at (19, 16)
			Tilemap map = Field<Tilemap>(stage, "tilemap");
			game.Frame(2);
			Assert.True(map.IsWall(19, 16));
			game.Press(Key(KeyConfigIndex.Attack), 12);
			Assert.False(map.IsWall(19, 16));

			Enter("stage1a", 16, 14);
			// Re-entering rebuilds the same Tilemap object, so the broken block is back.
			Assert.True(map.IsWall(19, 16));
			game.Press(Key(KeyConfigIndex.Shoot), 20);
			Assert.False(map.IsWall(19, 16));
			// The flask that broke the block is itself breaking.
			Assert.Equal(ShotState.Breaking, stage.AllyShots[0].CurrentState);
		}

		[Fact]
		public void ItemsHealRefillAndHerbsAreCountedAndStayTakenWithTheHud() {
			StageScene stage = Enter("stage1a", 8, 14);    // on the herb of ID 0
			game.Frame(2);
			// Picking up the herb with ID 0 sets slot 1 of both the count and the flag array to 1.
			Assert.Equal(new[] { 0, 1, 0, 0 }, Base.NumHerbs);
			Assert.Equal(new byte[] { 0, 1, 0, 0 }, Base.HerbFlags);
			Enter("stage1a", 8, 14);
			game.Frame(2);
			// A second visit finds the herb gone, so the count stays at 1.
			Assert.Equal(1, Base.NumHerbs[1]);
			Assert.False(Field<List<Item>>(stage, "items").OfType<Herb>().Single().IsPresent);

			Enter("stage1a", 12, 14);    // the potion: +3 up to the maximum
			jocko.HitPoint = 5;
			game.Frame(2);
			Assert.Equal(8, jocko.HitPoint);
			Enter("stage1a", 12, 14);
			jocko.HitPoint = 9;
			game.Frame(2);
			// 5 + 3 = 8, while 9 + 3 is held at the maximum of 10.
			Assert.Equal(10, jocko.HitPoint);

			Enter("stage1b", 11, 14);    // the flask: +5 up to 20
			jocko.FlaskPoint = 18;
			game.Frame(2);
			// 18 + 5 is held at 20.
			Assert.Equal(20, jocko.FlaskPoint);

			// The HUD: one heart, one flask and one herb icon per point, from x = 125.
			Enter("stage1a", 3, 14);
			jocko.HitPoint = 4;
			Base.NumHerbs[1] = 2;
			game.Frame();
			// Icons are 16 px apart from x = 125, in rows at y = 13, 35 and 57. With 4 hit points
			// the fourth heart, at 125 + 48 + 8, is drawn and the fifth slot is not. Two herbs put
			// the second herb icon at 125 + 16 + 8.
			Assert.Equal(Base.HeartBitmap.GetPixel(8, 8), game.Screen.GetPixel(125 + 16 * 3 + 8, 13 + 8));
			Assert.NotEqual(Base.HeartBitmap.GetPixel(8, 8), game.Screen.GetPixel(125 + 16 * 4 + 8, 13 + 8));
			Assert.Equal(Base.FlaskBitmap.GetPixel(8, 8), game.Screen.GetPixel(125 + 16 * 4 + 8, 35 + 8));
			Assert.Equal(Base.HerbBitmap.GetPixel(8, 8), game.Screen.GetPixel(125 + 16 + 8, 57 + 8));
		}

		[Fact]
		public void AtZeroHitPointsTheGameIsOverUntilEnterRetriesWhereTheHeroEntered() {
			Enter("stage1a", 15, 14);    // on the plant
			jocko.HitPoint = 1;
			game.Frame(3);
			Assert.Equal(0, jocko.HitPoint);
			// isGameOver is a static of StageScene, so it is read through the type.
			Assert.True(Field<bool>(typeof(StageScene), "isGameOver"));
			int x = jocko.X;
			game.Press(Key(KeyConfigIndex.MoveLeft), 20);    // nothing moves
			Assert.Equal(x, jocko.X);

			game.Press(Keys.Return);
			Assert.False(Field<bool>(typeof(StageScene), "isGameOver"));
			Assert.Same(Base.SceneManager["stage1a"], Base.SceneManager.ActiveScene);
			Assert.Equal(10, jocko.HitPoint);
			// He retries at the tile he entered by: 15 * 24 - 47 = 313.
			Assert.Equal(15 * 24 - 47, jocko.X);
		}

		[Fact]
		public void EnterOnTheSavePointWritesTheSaveData() {
			File.Delete(Base.SaveDataFile);
			Base.NumHerbs = new[] { 0, 2, 1, 0 };
			Base.HerbFlags = new byte[] { 0, 3, 16, 0 };
			Enter("home", 4, 14);    // the plain D cell
			game.Frame(2);
			game.Press(Key(KeyConfigIndex.Enter));
			try {
				using (BinaryReader br = new BinaryReader(File.OpenRead(Base.SaveDataFile))) {
					Assert.Equal("home", br.ReadString());
					// The stage name comes first, then six ints: tile x, tile y and the four herb
					// counts.
					Assert.Equal(new[] { 4, 14, 0, 2, 1, 0 }, Enumerable.Range(0, 6).Select(i => br.ReadInt32()));
					// Asking for five bytes and getting only the four flags shows the file ends
					// there.
					Assert.Equal(new byte[] { 0, 3, 16, 0 }, br.ReadBytes(5));
				}
			} finally {
				File.Delete(Base.SaveDataFile);
			}

			Enter("home", 7, 14);    // anywhere else Enter saves nothing
			game.Press(Key(KeyConfigIndex.Enter));
			Assert.False(File.Exists(Base.SaveDataFile));
		}

		[Fact]
		public void PauseStopsTheStageUntilPressedAgain() {
			Enter("home", 8, 14);
			game.Frame(2);
			game.Press(Key(KeyConfigIndex.Pause));
			int x = jocko.X;
			game.Press(Key(KeyConfigIndex.MoveRight), 20);
			Assert.Equal(x, jocko.X);
			game.Press(Key(KeyConfigIndex.Pause));
			game.Press(Key(KeyConfigIndex.MoveRight), 20);
			// A second Pause press lets the stage run again, and the same walk now moves him.
			Assert.True(jocko.X > x);
		}
	}
}
