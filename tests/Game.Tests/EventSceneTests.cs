/*
 * Tests the engine rules that stages share, without going through the scene manager. An EventScene
 * subclass logs each event code with the frame it was issued in. The stage1a and home maps are
 * used to check tile walls, breaking and reset. Herb hit boxes show that overlap counts edge
 * pixels as touching.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using Xunit;

namespace Nonlinear.TorroTro {

	/// <summary>The rules the stages rest on: the event runner, tile walls and breaking, collisions.</summary>
	[Collection("Game")]
	public class EventSceneTests {

		readonly GameFixture game;

		public EventSceneTests(GameFixture game) {
			this.game = game;
		}

		/// <summary>An event scene whose issued codes are recorded with the frame they come in.</summary>
		class ScriptScene : EventScene {
			internal readonly List<string> Issued = new List<string>();
			internal int FrameIndex;

			internal ScriptScene(params EventPattern[] patterns) : base(0, "boss", Background.Cave1, null) {
				eventPatternList = new List<EventPattern>(patterns);
				isInEvent = true;
			}

			internal bool InEvent { get { return isInEvent; } set { isInEvent = value; } }
			internal int Flag { get { return eventFlag; } }

			internal void Run(int frames) {
				// FrameIndex counts from 0 and goes up after each frame, so the first frame of the
				// first Run is frame 0.
				for (int i = 0; i < frames; i++, FrameIndex++) OperateJocko();
			}

			internal void Reset(int flag) { ResetEvents(flag); }

			protected override void ProcessEventCode() {
				base.ProcessEventCode();
				Issued.Add(FrameIndex + ":" + CurrentEvent.Code);
			}
		}

		[Fact]
		public void EachElementWaitsItsFramesThenTheNextPatternWaitsForItsTurn() {
			ScriptScene scene = new ScriptScene(
				new EventPattern(new List<EventElement> {
					new EventElement(0, EventCode.MoveLeft),
					new EventElement(3, EventCode.Stop),
					new EventElement(0, EventCode.EmoteH),
					new EventElement(2, EventCode.Dash)
				}),
				new EventPattern(new List<EventElement> { new EventElement(1, EventCode.Jump) }));
			// Shares the fixture's KeyManager, so keys pressed on game.KeyManager reach this
			// scene.
			scene.KeyManager = game.KeyManager;
			Jocko.Instance.Revive();

			// The virtual input, not the held key, drives the hero during the event.
			game.KeyManager.OnKeyDown(Base.KeyAssignmentList[(int)KeyConfigIndex.MoveRight]);
			scene.Run(1);
			// MoveRight is held, yet one frame in the hero faces left from the MoveLeft code.
			Assert.Equal(Direction.Left, Jocko.Instance.Direction);
			scene.Run(6);
			game.KeyManager.OnKeyUp(Base.KeyAssignmentList[(int)KeyConfigIndex.MoveRight]);
			// Each element waits its own frames after the previous code: MoveLeft at 0, Stop 3
			// frames later at 3, EmoteH at once at 3, Dash 2 later at 5. The pattern's end then
			// leaves the event and sets the flag to 1.
			Assert.Equal(new[] { "0:MoveLeft", "3:Stop", "3:EmoteH", "5:Dash" }, scene.Issued);
			Assert.False(scene.InEvent);
			Assert.Equal(1, scene.Flag);

			scene.InEvent = true;    // frame 7
			scene.Run(3);
			// The second pattern runs only once the event is switched on again at frame 7; its
			// 1-frame wait puts Jump at frame 8 and raises the flag to 2.
			Assert.Equal("8:Jump", scene.Issued[4]);
			Assert.Equal(2, scene.Flag);

			scene.Reset(0);
			scene.InEvent = true;
			scene.Run(1);
			// After ResetEvents(0), the first pattern's 0-wait MoveLeft comes again on the next
			// frame, frame 10.
			Assert.Equal("10:MoveLeft", scene.Issued[5]);
		}

		[Fact]
		public void TilesAreWallsByNumberAndBrokenBlocksComeBackOnInitialize() {
			Tilemap map = new Tilemap("stage1a", new List<Enemy>(), new List<Item>(), new List<Portal>());
			Assert.True(map.IsWall(-1, 15) && map.IsWall(map.Width, 15));    // the sides close the map
			Assert.False(map.IsWall(5, -1) || map.IsWall(5, map.Height));    // top and bottom are open
			Assert.True(map.IsWall(0, 0) && map.IsWall(19, 16));             // tile 1 and breakable 76
			Assert.False(map.IsWall(8, 16));                                 // an item's cell

			// The attack box over tiles 18..20 x 15..16 hits the breakable block at (19, 16) and
			// removes it, so the same check finds nothing afterwards.
			Assert.True(map.CheckAttack(18, 15, 20, 16));
			Assert.False(map.IsWall(19, 16));
			Assert.False(map.CheckAttack(18, 15, 20, 16));
			// Writing tile 78 turns an open cell into a wall; Initialize undoes it and brings the
			// broken block back.
			map.Overwrite(5, 16, 78);
			Assert.True(map.IsWall(5, 16));
			map.Initialize();
			Assert.True(map.IsWall(19, 16));
			Assert.False(map.IsWall(5, 16));

			Tilemap home = new Tilemap("home", new List<Enemy>(), new List<Item>(), new List<Portal>());
			Assert.False(home.IsWall(4, 14) || home.IsWall(10, 14) || home.IsWall(28, 14));    // 74, 56, 47
		}

		[Fact]
		public void HitBoxesCollideIncludingTheirEdgePixels() {
			// The x argument is in 24-pixel tiles: 0.5 shifts the box by 12 px to 14..33, which
			// touches 2..21, while 1 shifts it to 26..45, which does not.
			Herb herb = new Herb(0, 0, 0);    // hit box 2..21 x 5..23
			// The corner pixel (21, 23) still collides, but one pixel past either edge does not.
			Assert.True(herb.CollideWith(21, 23, 40, 40));
			Assert.False(herb.CollideWith(22, 0, 40, 40));
			Assert.False(herb.CollideWith(0, 24, 40, 40));
			Assert.True(herb.CollideWith(new Herb(0.5f, 0, 1)));    // 14..33
			Assert.False(herb.CollideWith(new Herb(1, 0, 1)));      // 26..45
		}
	}
}
