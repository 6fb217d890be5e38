/*
 * Keeps the scenes registered by name and knows which one is active. Frame updates, the default
 * BGM and ActiveScene all go to the active scene. The Buffer, KeyManager and FpsManager setters
 * and SetSceneManager pass the shared objects to every scene registered at that moment. Scenes
 * therefore have to be registered through the indexer before these are set.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Nonlinear.TorroTro {

	class SceneManager {

		Dictionary<string, Scene> scenes 
			= new Dictionary<string, Scene>();

		string activeSceneName = "";
		Graphics buffer;

		#region methods
		public void Update() {
			this.scenes[this.activeSceneName].Update();
		}

		public Graphics Buffer {
			set {
				this.buffer = value;
				// Only scenes already in the dictionary get the buffer. A scene added later would
				// not have it.
				foreach (Scene scene in this.scenes.Values) {
					scene.Buffer = value;
				}
			}
		}
		
		public KeyManager KeyManager {
			set {
				foreach (Scene scene in this.scenes.Values) {
					scene.KeyManager = value;
				}
			}
		}
		
		public FpsManager FpsManager {
			set {
				foreach (Scene scene in this.scenes.Values) {
					scene.FpsManager = value;
				}
			}
		}

		public void SetSceneManager() {
			foreach (Scene scene in this.scenes.Values) {
				scene.SceneManager = this;
			}
		}

		public void ExecuteTransition(
			string sceneName, 
			int jockoX,
			int jockoY) 
		{
			// On the first transition no active scene is registered yet, so no scene is finished.
			if (this.scenes.ContainsKey(this.activeSceneName)) {
				this.scenes[this.activeSceneName].Finish();
			}
			this.activeSceneName = sceneName;
			// An unregistered name makes the dictionary indexer throw KeyNotFoundException after
			// activeSceneName has already changed.
			this.scenes[this.activeSceneName].Start(jockoX, jockoY);
		}

		public Scene this[string sceneName] {
			// Registering under an existing name replaces that scene.
			set { this.scenes[sceneName] = value; }
			get { return this.scenes[sceneName]; }
		}

		public Scene ActiveScene {
			get { return this.scenes[this.activeSceneName]; }
		}

		public bool ContainsKey(string sceneName) {
			return this.scenes.ContainsKey(sceneName);
		}

		public BGM CurrentDefaultBGM {
			get { return this.scenes[this.activeSceneName].DefaultBGM; }
		}
		#endregion
	}
}
