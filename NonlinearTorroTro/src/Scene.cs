using System.Drawing;

namespace Nonlinear.TorroTro {

	/// <summary>
	/// Base of every scene that SceneManager registers. SceneManager hands each scene the back
	/// buffer and the managers through the setters below.
	/// </summary>
	abstract class Scene {

		#region fields
		protected Graphics buffer;
		protected KeyManager keyManager;
		protected FpsManager fpsManager;
		protected SceneManager sceneManager;
		readonly BGM defaultBGM;
		#endregion

		protected Scene(BGM defaultBGM) {
			this.defaultBGM = defaultBGM;
		}

		#region methods
		public abstract void Update();
		public abstract void Start(int jockoX, int jockoY);
		public abstract void Finish();
		#endregion

		#region properties
		public BGM DefaultBGM {
			get { return this.defaultBGM; }
		}

		public Graphics Buffer {
			set { this.buffer = value; }
		}

		public KeyManager KeyManager {
			set { this.keyManager = value; }
		}

		public FpsManager FpsManager {
			set { this.fpsManager = value; }
		}

		public SceneManager SceneManager {
			set { this.sceneManager = value; }
		}
		#endregion
	}
}
