/*
 * Exercises the config scene through key presses and the config file. Each test starts from the
 * title with its music message delivered. The first test walks the menu to change SE volume, FPS
 * and the Dash binding, then leaves to the title and checks the 42-byte file. It reloads that file
 * after InitializeConfig and then uses Reset. The file is deleted before and after, so other tests
 * start from the defaults.
 */
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace Nonlinear.TorroTro {

	/// <summary>The config screen's changes, saved on leaving and read by the next start.</summary>
	[Collection("Game")]
	public class ConfigTests {

		readonly GameFixture game;

		public ConfigTests(GameFixture game) {
			this.game = game;
			game.ToTitle();
			game.Deliver(Base.UM_MUSICSTART);    // the title music the title posted
		}

		/// <summary>
		/// Presses each key in order, one full press per key.
		/// </summary>
		void Keys_(params Keys[] keys) {
			foreach (Keys key in keys) game.Press(key);
		}

		[Fact]
		public void ChangesAreSavedOnLeavingAndLoadedAtTheNextStart() {
			File.Delete(Base.ConfigDataFile);
			try {
				Keys_(Keys.Down, Keys.Down, Keys.Return);                       // title -> config
				Keys_(Keys.Down, Keys.Return, Keys.Right, Keys.Right, Keys.Right, Keys.Return);    // SE 60 -> 63
				Keys_(Keys.Down, Keys.Return, Keys.Right, Keys.Return);          // FPS 1 -> 2
				Keys_(Keys.Down, Keys.Return, Keys.Return, Keys.A);              // Dash bound to A
				Keys_(Keys.Up, Keys.Return);                                     // the keys' leave row
				Keys_(Keys.Down, Keys.Down, Keys.Return);                        // to the title
				Assert.Same(Base.SceneManager["title"], Base.SceneManager.ActiveScene);
				Assert.Equal(42, new FileInfo(Base.ConfigDataFile).Length);

				// Resetting to defaults first means the values asserted below can only have come
				// from the file LoadConfig reads.
				Base.InitializeConfig();
				game.Call("LoadConfig");
				Assert.Equal(63, Base.SEVolume);
				// The BGM volume was not changed, so it reads back as its default, the same value
				// Reset later gives SE volume.
				Assert.Equal(Base.Fps, Base.BGMVolume);
				Assert.Equal(2, Base.FPSFlag);
				Assert.Equal(Keys.A, Base.KeyAssignmentList[(int)KeyConfigIndex.Dash]);
				// Bindings that were not changed keep their defaults through the save and load.
				Assert.Equal(Keys.Space, Base.KeyAssignmentList[(int)KeyConfigIndex.Jump]);

				// Reset brings the defaults back at once.
				Keys_(Keys.Down, Keys.Down, Keys.Return, Keys.Up, Keys.Up, Keys.Return);
				Assert.Equal(Base.Fps, Base.SEVolume);
				Assert.Equal(1, Base.FPSFlag);
				Assert.Equal(Keys.ShiftKey, Base.KeyAssignmentList[(int)KeyConfigIndex.Dash]);
			} finally {
				// Runs even when an assertion fails, so a changed config never leaks into later
				// tests.
				File.Delete(Base.ConfigDataFile);
				Base.InitializeConfig();
			}
		}

		[Fact]
		public void WithNoConfigFileTheDefaultBindingsFollowKeyConfigIndex() {
			File.Delete(Base.ConfigDataFile);
			// A non-default value proves that LoadConfig with no file puts back FPSFlag 1 rather
			// than leaving it as it was.
			Base.FPSFlag = 3;
			game.Call("LoadConfig");
			Assert.Equal(1, Base.FPSFlag);
			// With no file, every binding is the default, in KeyConfigIndex order.
			Assert.Equal(new[] { Keys.ShiftKey, Keys.Space, Keys.Z, Keys.X, Keys.Up, Keys.Left, Keys.Right, Keys.Down, Keys.Escape },
				Base.KeyAssignmentList);
		}
	}
}
