using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace Nonlinear.TorroTro {

	/// <summary>
	/// The game loaded the way Base.Main/Initialize load it, minus the window's message loop and
	/// the update thread: Base is constructed (a Form, so a display is needed: xvfb-run), then
	/// Initialize's own steps run in its order (SetupWindow, LoadTextures, InitializeConfig as
	/// LoadConfig does with no config.cfg, LoadBasicHitBitmaps, the audio device,
	/// LoadSoundEffects, LoadSystemGraphics, LoadEffectGraphics, SetupScenes, which enters
	/// "title"), and the scenes get the buffer and Base's own KeyManager/FpsManager as
	/// UpdateScreen hands them. The window handle stays zero, so PostMessage returns false and
	/// posts nothing; Deliver(msg) runs Base.WndProc for a message as the UI thread would.
	/// Frame() is one pass of UpdateScreen's update (SceneManager.Update, then Base.Loop + 1).
	/// The working directory is the test output directory, where data/ is copied.
	/// </summary>
	public sealed class GameFixture : IDisposable {

		const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

		internal readonly Base Form;
		internal readonly KeyManager KeyManager;
		internal readonly Bitmap Screen = new Bitmap(Base.ScreenWidth, Base.ScreenHeight);

		public GameFixture() {
			Directory.SetCurrentDirectory(Path.GetDirectoryName(typeof(GameFixture).Assembly.Location));
			File.Delete(Base.ConfigDataFile);
			File.Delete(Base.SaveDataFile);
			Form = new Base();
			Call("SetupWindow");
			Call("LoadTextures");
			Base.InitializeConfig();
			Call("LoadBasicHitBitmaps");
			typeof(Base).GetField("device", Private).SetValue(null, TwinTail.AudioDevice.GetAudioDevice());
			Call("LoadSoundEffects");
			Call("LoadSystemGraphics");
			Call("LoadEffectGraphics");
			Call("SetupScenes");

			KeyManager = (KeyManager)typeof(Base).GetField("keyManager", Private).GetValue(Form);
			Base.SceneManager.Buffer = Graphics.FromImage(Screen);
			Base.SceneManager.FpsManager = (FpsManager)typeof(Base).GetField("fpsManager", Private).GetValue(Form);
			Base.SceneManager.KeyManager = KeyManager;
			Base.SceneManager.SetSceneManager();
		}

		/// <summary>Runs one of Base's private methods on the form (or a static one).</summary>
		internal object Call(string method, params object[] args) {
			return typeof(Base).GetMethod(method, Private).Invoke(Form, args);
		}

		internal static object GetStatic(string field) {
			return typeof(Base).GetField(field, Private).GetValue(null);
		}

		/// <summary>One update as UpdateScreen runs it.</summary>
		internal void Frame(int count = 1) {
			for (int i = 0; i < count; i++) {
				Base.SceneManager.Update();
				FieldInfo loop = typeof(Base).GetField("loop", Private);
				loop.SetValue(null, (int)loop.GetValue(null) + 1);
			}
		}

		/// <summary>Holds the key for the given number of frames, then releases it.</summary>
		internal void Press(Keys key, int frames = 1) {
			KeyManager.OnKeyDown(key);
			Frame(frames);
			KeyManager.OnKeyUp(key);
		}

		/// <summary>Base.WndProc receiving a posted message on the UI thread.</summary>
		internal void Deliver(uint msg) {
			object[] args = { Message.Create(IntPtr.Zero, (int)msg, IntPtr.Zero, IntPtr.Zero) };
			typeof(Base).GetMethod("WndProc", Private).Invoke(Form, args);
		}

		/// <summary>Back to the title as the program starts.</summary>
		internal void ToTitle() {
			Base.SceneManager.ExecuteTransition("title", -1, -1);
		}

		public void Dispose() {
			// Main's tail: audio released after the window.
			Form.Dispose();
			((TwinTail.StreamVoice)GetStatic("streamBGM"))?.Dispose();
			Call("DisposeSoundEffects");
			TwinTail.AudioDevice.ReleaseAudioDevice();
		}
	}

	/// <summary>Every game test shares one loaded game and runs one at a time.</summary>
	[CollectionDefinition("Game")]
	public class GameCollection : ICollectionFixture<GameFixture> { }
}
