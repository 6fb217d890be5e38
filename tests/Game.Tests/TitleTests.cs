/*
 * Drives the title menu with arrow keys and Return from a fresh title. From the presses, the
 * choices run Start, Continue, Config, Exit, and the cursor wraps at both ends. Start resets the
 * herb state and revives the hero before entering home, and Continue needs the save file and loads
 * the stage, position and herb arrays from it. Exit stays on the title when there is no window to
 * close.
 */
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace Nonlinear.TorroTro {

	/// <summary>The title's cursor and its four choices.</summary>
	[Collection("Game")]
	public class TitleTests {

		readonly GameFixture game;

		public TitleTests(GameFixture game) {
			this.game = game;
			game.ToTitle();
		}

		[Fact]
		public void StartRevivesTheHeroClearsHerbsAndEntersHome() {
			Base.NumHerbs = new int[] { 0, 3, 0, 0 };
			Jocko.Instance.HitPoint = 1;
			game.Press(Keys.Return);

			Assert.Same(Base.SceneManager["home"], Base.SceneManager.ActiveScene);
			Assert.Equal("home", Base.CurrentStage);
			// Start clears the herb counts and flags to zero arrays and puts hit points back to
			// the maximum.
			Assert.Equal(new int[4], Base.NumHerbs);
			Assert.Equal(new byte[4], Base.HerbFlags);
			Assert.Equal(Jocko.Instance.MaxHitPoint, Jocko.Instance.HitPoint);
		}

		[Fact]
		public void CursorWrapsBothWaysAndEnterOnConfigOpensConfig() {
			game.Press(Keys.Up);      // Start -> Exit
			game.Press(Keys.Down);    // Exit -> Start
			// Two Downs from Start pass Continue and land on Config.
			game.Press(Keys.Down);
			game.Press(Keys.Down);    // Config
			game.Press(Keys.Return);
			Assert.Same(Base.SceneManager["config"], Base.SceneManager.ActiveScene);
		}

		[Fact]
		public void ExitPostsCloseAndStaysOnTheTitleWithoutAWindow() {
			game.Press(Keys.Up);      // Exit
			game.Press(Keys.Return);  // PostMessage to no window returns false
			Assert.Same(Base.SceneManager["title"], Base.SceneManager.ActiveScene);
		}

		[Fact]
		public void ContinueDoesNothingWithoutSaveDataAndResumesTheSavedPlaceWithIt() {
			File.Delete(Base.SaveDataFile);
			// One Down from Start selects Continue; with no save file, Return leaves the title
			// active.
			game.Press(Keys.Down);
			game.Press(Keys.Return);
			Assert.Same(Base.SceneManager["title"], Base.SceneManager.ActiveScene);

			// The save format StageScene writes: stage, tile x, y, 4 herb counts, 4 herb flags.
			using (BinaryWriter bw = new BinaryWriter(File.Create(Base.SaveDataFile))) {
				// BinaryWriter.Write(string) writes the length-prefixed form that
				// BinaryReader.ReadString reads back.
				bw.Write("stage1a");
				bw.Write(3);
				bw.Write(14);
				foreach (int n in new[] { 0, 2, 0, 0 }) bw.Write(n);
				foreach (byte f in new byte[] { 0, 5, 0, 0 }) bw.Write(f);
			}
			try {
				game.Press(Keys.Return);
			} finally {
				// The file is deleted right after the press, so Continue must have read it during
				// that press.
				File.Delete(Base.SaveDataFile);
			}
			Assert.Same(Base.SceneManager["stage1a"], Base.SceneManager.ActiveScene);
			Assert.Equal(new[] { 0, 2, 0, 0 }, Base.NumHerbs);
			// The herb arrays come from the file, not from Start's reset.
			Assert.Equal(new byte[] { 0, 5, 0, 0 }, Base.HerbFlags);
		}
	}
}
