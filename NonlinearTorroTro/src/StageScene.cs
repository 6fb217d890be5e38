/*
 * Runs one stage and serves as the base for event and boss scenes. Start builds the tilemap on
 * first entry, then resets enemies, items, shots and the hero on every entry. Each Update checks
 * for game over, handles pause, moves the hero, advances the world and draws. The frame stops
 * early if a door, edge portal or retry has switched the active scene. Saving writes stage, tile
 * and herb data in the order TitleScene.LoadSaveData reads it back. isGameOver, the hit-bitmap
 * dictionary and the blackout image are static and shared by every StageScene.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Collections.Generic;
using System.IO;

namespace Nonlinear.TorroTro {

	/*===================================================

		FIELDS

	===================================================*/
	class StageScene : Scene {
		#region fields

		// 敵の当たり判定画像はすべてのシーンで共有する
		static Dictionary<EnemyType, Dictionary<int, HitBitmap>> enemyHitBitmaps
			= new Dictionary<EnemyType, Dictionary<int, HitBitmap>>();

		/// <summary>
		/// Static, so the game-over state is shared by every stage scene; it is cleared only when
		/// Enter starts a retry.
		/// </summary>
		protected static bool isGameOver;

		protected static readonly Font ParameterFont = new Font("", 12f);
		static readonly Font MessageFont = new Font("", 32f);
		/// <summary>
		/// Created on first use in DrawEffects and then kept for all scenes.
		/// </summary>
		static Bitmap blackoutBitmap;    // 暗転用画像 (透明度つき)

		/// <summary>
		/// Every scene holds the same hero object, so HP, flasks and state carry over between
		/// stages.
		/// </summary>
		protected Jocko       jocko           = Jocko.Instance;
		protected List<Item>  items           = new List<Item>();
		protected List<Shot>  enemyShots      = new List<Shot>();
		protected List<Shot>  allyShots       = new List<Shot>();
		/// <summary>
		/// Emptied on Start and Finish; dead summons are dropped at the end of each world update.
		/// </summary>
		protected List<Enemy> summonedEnemies = new List<Enemy>();

		// 暗転の進み具合 (0 から Base.MAXFADECOUNT まで)
		protected bool isFadingIn;
		protected bool isFadingOut;
		protected int  fadeCount;

		/// <summary>
		/// The Tilemap constructor fills enemies, items and portals for this stage.
		/// </summary>
		List<Enemy>  enemies    = new List<Enemy>();
		List<Portal> portals    = new List<Portal>();
		/// <summary>
		/// Column and row of every cell marked D in the stage's map file.
		/// </summary>
		List<Point>  savePoints = new List<Point>();

		readonly int        stageID;
		readonly string     stageName;
		readonly Background background;
		Bitmap  backgroundBitmap;
		/// <summary>
		/// Null until the first Start.
		/// </summary>
		protected Tilemap tilemap;
		Camera  camera = new Camera();

		int  entryX;    // ステージに入ったときのマス (リトライ地点)
		int  entryY;
		/// <summary>
		/// Cleared by Start and Finish, so a stage is never re-entered paused.
		/// </summary>
		bool isPaused;
		#endregion

		/*=============================================================

			CONSTRUCTOR

		=============================================================*/
		public StageScene(
			int stageID,
			string stageName,
			Background background,
			BGM defaultBGM)
			: base(defaultBGM)
		{
			// The constructor loads nothing; files are read on the first Start.
			this.stageID    = stageID;
			this.stageName  = stageName;
			this.background = background;
		}

		#region methods
		/*=============================================================

			METHODS

			>>> PART 1: GENERAL METHODS

		=============================================================*/
		/*-----------------------------------------------------------
			ステージ開始
		-----------------------------------------------------------*/
		public override void Start(int jockoX, int jockoY) {
			// The Tilemap finds this scene by name and fills the lists, so it is built on the
			// first entry only, once every scene is registered.
			if (this.tilemap == null) {
				this.tilemap = new Tilemap(stageName, enemies, items, portals);
				this.backgroundBitmap
					= new Bitmap(Base.BackgroundDirectory + background + ".png");
				LoadSavePoints();
			}

			// This runs on every entry, so a stage is always re-entered in its initial state,
			// apart from the herbs already taken.
			tilemap.Initialize();
			foreach (Enemy enemy in enemies) {
				enemy.Initialize();
			}
			InitializeItems();
			enemyShots.Clear();
			allyShots.Clear();
			summonedEnemies.Clear();

			// The entry tile is kept so that a retry from game over restarts the hero here.
			jocko.Warp(jockoX, jockoY);
			this.entryX = jockoX;
			this.entryY = jockoY;

			this.isPaused    = false;
			this.isFadingIn  = false;
			this.isFadingOut = false;
			this.fadeCount   = 0;

			// A retry re-enters the same stage and does not count as a move.
			if (Base.CurrentStage != stageName) {
				// Example: moving home to A and then to B leaves CurrentStage B, LastStage A and
				// SecondLastStage home.
				Base.SecondLastStage = Base.LastStage;
				Base.LastStage       = Base.CurrentStage;
				Base.CurrentStage    = stageName;
			}
			// The camera is placed before the first Draw so that the first frame is not shown at
			// the old position.
			camera.Update(tilemap, jocko);

			Base.CurrentBGM = DefaultBGM;
			Base.PostMessage(
				Base.WindowHandle,
				Base.UM_MUSICSTART,
				IntPtr.Zero,
				IntPtr.Zero
			);
		}

		/*-----------------------------------------------------------
			フレームの更新処理
		-----------------------------------------------------------*/
		public override void Update() {
			// Runs before the pause check, and even while paused, so Enter after a game over
			// always reaches the retry.
			CheckIfGameOver();
			// A retry in another scene (or BossScene's return to the title) ends this frame here.
			if (Base.SceneManager.ActiveScene != this) {
				return;
			}

			// After a game over, input and world updates stop, but Draw still runs so the message
			// is shown.
			if (!isGameOver) {
				if (keyManager.KeyPressedOnce(
					Base.KeyAssignmentList[(int)KeyConfigIndex.Pause])) {
					isPaused = !isPaused;
				}
				if (!isPaused) {
					OperateJocko();
					// EnterDoor inside OperateJocko may already have switched scenes.
					if (Base.SceneManager.ActiveScene != this) {
						return;
					}
					UpdateWorld();
					// An edge portal inside UpdateWorld may already have switched scenes.
					if (Base.SceneManager.ActiveScene != this) {
						return;
					}
				}
			}

			// Draw also runs while paused, so the frozen world and the PAUSE text stay on screen.
			Draw();
		}

		/*-----------------------------------------------------------
			ステージ終了
		-----------------------------------------------------------*/
		public override void Finish() {
			// Only short-lived objects are cleared here; enemies and items stay in their lists and
			// are reset by the next Start.
			enemyShots.Clear();
			allyShots.Clear();
			summonedEnemies.Clear();
			isPaused = false;
		}

		/*=============================================================

			METHODS

			>>> PART 2: OPERATION

		=============================================================*/
		/*-----------------------------------------------------------
			キー入力でジョッコを動かす
		-----------------------------------------------------------*/
		protected virtual void OperateJocko() {
			Keys[] keys = Base.KeyAssignmentList;

			// Doors and save points are used from where the hero stood at the end of the last
			// frame.
			if (keyManager.KeyPressedOnce(keys[(int)KeyConfigIndex.Enter])) {
				// The rest of this frame's input is skipped only when a door is taken; saving
				// returns false, so the hero still moves.
				if (EnterDoor()) {
					return;
				}
			}

			// Dash is cleared by every Jocko.Update, so it is set again each frame.
			if (keyManager.KeyPressed(keys[(int)KeyConfigIndex.Dash])) {
				jocko.Dash();
			}

			bool left  = keyManager.KeyPressed(keys[(int)KeyConfigIndex.MoveLeft]);
			bool right = keyManager.KeyPressed(keys[(int)KeyConfigIndex.MoveRight]);
			// Holding both directions counts as neither and stops the hero.
			if (left && !right) {
				jocko.MoveLeft();
			} else if (right && !left) {
				jocko.MoveRight();
			} else {
				jocko.Stop();
			}

			// Jump is called on every held frame: Jocko keeps pushing upward only while the calls
			// come on consecutive loops.
			if (keyManager.KeyPressed(keys[(int)KeyConfigIndex.Jump])) {
				jocko.Jump();
			}

			if (keyManager.KeyPressedOnce(keys[(int)KeyConfigIndex.Attack])) {
				bool wasAttacking = jocko.CurrentState == JockoState.Attacking;
				jocko.Attack();
				// The sound plays only when this press starts a new attack: if the hero was
				// already attacking, wasAttacking is true and nothing plays.
				if (!wasAttacking && jocko.CurrentState == JockoState.Attacking) {
					PostSE(Base.UM_PLAYSEATTACK);
				}
			}

			// The straight shot turns parabolic while the ParabolicShoot key is held too.
			if (keyManager.KeyPressedOnce(keys[(int)KeyConfigIndex.Shoot])) {
				jocko.Shoot(
					keyManager.KeyPressed(keys[(int)KeyConfigIndex.ParabolicShoot]),
					false
				);
			}
		}

		/*-----------------------------------------------------------
			扉に入る、またはセーブする
		-----------------------------------------------------------*/
		bool EnterDoor() {
			// Interstage portals are tried before save points, so a D cell that carries a portal
			// acts as a door. Edge portals are left to UpdateWorld, which uses them on contact.
			foreach (Portal portal in portals) {
				if (!IsEdgePortal(portal) && jocko.CollideWith(portal)) {
					sceneManager.ExecuteTransition(
						portal.StageName, portal.DestX, portal.DestY);
					return true;
				}
			}
			foreach (Point point in savePoints) {
				// A save point is the same door tile as an interstage portal, so it is
				// entered over the same box.
				if (jocko.CollideWith(
					point.X * Base.TileWidth + 7,
					point.Y * Base.TileHeight + 42,
					point.X * Base.TileWidth + 15,
					point.Y * Base.TileHeight + 47)) {
					Save(point);
					// Only the first save point that matches is written.
					break;
				}
			}
			return false;
		}

		/*-----------------------------------------------------------
			セーブデータの書き込み
		-----------------------------------------------------------*/
		void Save(Point point) {
			// Continue warps the hero to this tile, where he stood to save.
			using (BinaryWriter bw
				= new BinaryWriter(File.Create(Base.SaveDataFile))) {
				// The record is a length-prefixed string, two Int32 tile coordinates, four Int32
				// herb counts and four herb-flag bytes. TitleScene.LoadSaveData reads these fields
				// in the same order.
				bw.Write(stageName);
				bw.Write(point.X);
				bw.Write(point.Y);
				for (int i = 0; i < 4; i++) {
					bw.Write(Base.NumHerbs[i]);
				}
				for (int i = 0; i < 4; i++) {
					bw.Write(Base.HerbFlags[i]);
				}
			}
		}

		/*=============================================================

			METHODS

			>>> PART 3: UPDATING THE WORLD

		=============================================================*/
		/*-----------------------------------------------------------
			ジョッコ、敵、弾、アイテム、ポータルの更新
		-----------------------------------------------------------*/
		void UpdateWorld() {
			// Order within the frame: movement, the hero's attacks, enemy contact, shots, items,
			// edge portals, and then camera and fade.
			jocko.Update(tilemap);
			foreach (Enemy enemy in enemies) {
				// Defeated map enemies stay in the list but are no longer updated.
				if (enemy.IsAlive) {
					enemy.Update(tilemap);
				}
			}
			// Summons may add more summons while updating, so a for loop over the count.
			for (int i = 0; i < summonedEnemies.Count; i++) {
				if (summonedEnemies[i].IsAlive) {
					summonedEnemies[i].Update(tilemap);
				}
			}

			// 攻撃
			if (jocko.BreakBlock(tilemap)) {
				PostSE(Base.UM_PLAYSECRUSH);
			}
			foreach (Enemy enemy in AllEnemies()) {
				if (jocko.HitEnemy(enemy)) {
					// A hit from the hero deals 1 damage and pushes the enemy in the direction he
					// faces.
					enemy.GetHurt(1, jocko.Direction);
				}
			}

			// 敵との接触
			foreach (Enemy enemy in AllEnemies()) {
				if (enemy.CollideWith(jocko)) {
					// Each touching enemy deals 1 damage and knocks the hero away from its centre.
					jocko.GetHurt(1, DirectionAwayFrom(enemy));
				}
			}

			UpdateEnemyShots();
			UpdateAllyShots();
			// Dead summons are removed only after all loops over them have finished, because
			// removing inside a foreach would throw.
			summonedEnemies.RemoveAll(enemy => !enemy.IsAlive);

			UpdateItems();

			// 見えないポータル
			foreach (Portal portal in portals) {
				if (IsEdgePortal(portal) && jocko.CollideWith(portal)) {
					sceneManager.ExecuteTransition(
						portal.StageName, portal.DestX, portal.DestY);
					// A transition ends the update here, so the loop count, camera and fade are
					// not advanced on this frame.
					return;
				}
			}

			// Advances the hero's loop count once per world update; paused, game-over and
			// transition frames do not advance it.
			jocko.IncrementLoop();
			camera.Update(tilemap, jocko);
			UpdateFade();
		}

		/*-----------------------------------------------------------
			敵の弾の更新
		-----------------------------------------------------------*/
		void UpdateEnemyShots() {
			foreach (Shot shot in enemyShots) {
				shot.Update();
				// Breaking shots are still updated so their break can play out, but they no longer
				// collide.
				if (shot.CurrentState == ShotState.Breaking) {
					continue;
				}
				// Tiles are tested first, so a shot touching both a tile and the hero breaks
				// without hurting him.
				if (shot.CollideWith(tilemap)) {
					shot.Crush();
				} else if (shot.CollideWith(jocko)) {
					jocko.GetHurt(1, DirectionAwayFrom(shot));
					shot.Crush();
				}
			}
			// Removal runs after the loop because a List cannot change during foreach. Shots that
			// are gone or outside the camera are dropped.
			enemyShots.RemoveAll(shot => 
				!shot.IsPresent || shot.IsOutOfCamera(camera.X, camera.Y));
		}

		/*-----------------------------------------------------------
			フラスコの更新
		-----------------------------------------------------------*/
		void UpdateAllyShots() {
			foreach (Shot shot in allyShots) {
				shot.Update();
				if (shot.CurrentState == ShotState.Breaking) {
					continue;
				}
				if (shot.CollideWith(tilemap)) {
					// A flask that hits a tile tries to break that block before it shatters.
					shot.BreakBlock(tilemap);
					shot.Crush();
					continue;
				}
				// A flask damages only the first enemy it touches, by 1 point, and pushes it the
				// way the flask travels.
				foreach (Enemy enemy in AllEnemies()) {
					if (shot.CollideWith(enemy)) {
						enemy.GetHurt(1, shot.Direction);
						shot.Crush();
						break;
					}
				}
			}
			allyShots.RemoveAll(shot => 
				!shot.IsPresent || shot.IsOutOfCamera(camera.X, camera.Y));
		}

		/*-----------------------------------------------------------
			アイテムの取得
		-----------------------------------------------------------*/
		void UpdateItems() {
			foreach (Item item in items) {
				// Collected items are neither updated nor tested for contact.
				if (!item.IsPresent) {
					continue;
				}
				item.Update();
				if (!item.CollideWith(jocko)) {
					continue;
				}
				// The item is marked as taken before its effect is applied, so it cannot be
				// collected twice.
				item.IsPresent = false;
				switch (item.ItemType) {
					case ItemType.Potion:
						// Recovery is capped: if HitPoint + RECOVERYHP exceeds MaxHitPoint, HP is
						// set to MaxHitPoint.
						jocko.HitPoint = Math.Min(
							jocko.HitPoint + Base.RECOVERYHP, jocko.MaxHitPoint);
						break;
					case ItemType.Flask:
						jocko.FlaskPoint = Math.Min(
							jocko.FlaskPoint + Base.RECOVERYFLASK, jocko.MaxFlaskPoint);
						break;
					case ItemType.Herb:
						// The count stops at the stage's maximum, but the herb's flag bit is set
						// either way.
						if (Base.NumHerbs[stageID] < Base.NumMaxHerbs[stageID]) {
							Base.NumHerbs[stageID]++;
						}
						// Each herb's ID is one bit, so a taken herb stays gone on the next entry.
						Base.HerbFlags[stageID] |= (byte)(1 << ((Herb)item).ID);
						break;
				}
				PostSE(Base.UM_PLAYSEOBTAIN);
			}
		}

		/*-----------------------------------------------------------
			暗転の進行
		-----------------------------------------------------------*/
		void UpdateFade() {
			// A fade-in counts down to 0 and then clears its flag.
			if (isFadingIn && fadeCount > 0) {
				fadeCount--;
				if (fadeCount == 0) {
					isFadingIn = false;
				}
			} else if (isFadingOut && fadeCount < Base.MAXFADECOUNT) {
				// A fade-out counts up to Base.MAXFADECOUNT and stays there with its flag still
				// set, so the screen remains dark.
				fadeCount++;
			}
		}

		/*-----------------------------------------------------------
			ゲームオーバー処理
		-----------------------------------------------------------*/
		protected virtual void CheckIfGameOver() {
			// Dying is tested at exactly 0 HP, matching GetHurt.
			if (jocko.HitPoint == 0) {
				StageScene.isGameOver = true;
			}
			// Retry uses the Return key directly, not the configurable key list.
			if (StageScene.isGameOver
				&& keyManager.KeyPressedOnce(Keys.Return)) {
				StageScene.isGameOver = false;
				// The hero is revived before the scene re-enters this stage at the entry tile, and
				// Start then resets the stage.
				jocko.Revive();
				sceneManager.ExecuteTransition(stageName, entryX, entryY);
			}
		}
		#endregion

		#region methods
		/*=============================================================

			METHODS

			>>> PART 4: DRAWING

		=============================================================*/
		/*-----------------------------------------------------------
			画面の描画
		-----------------------------------------------------------*/
		protected virtual void Draw() {
			// Objects are drawn at world position minus the camera position; the background
			// ignores this offset and does not scroll.
			int dx = -camera.X;
			int dy = -camera.Y;

			buffer.DrawImage(backgroundBitmap, 0, 0);
			tilemap.Draw(buffer, dx, dy, 0, 0);
			foreach (Item item in items) {
				if (item.IsPresent) {
					item.Draw(buffer, dx, dy);
				}
			}
			foreach (Enemy enemy in enemies) {
				if (enemy.IsAlive) {
					enemy.Draw(buffer, dx, dy);
				}
			}
			// No IsAlive test here, since dead summons were already removed in UpdateWorld.
			foreach (Enemy enemy in summonedEnemies) {
				enemy.Draw(buffer, dx, dy);
			}
			foreach (Shot shot in enemyShots) {
				shot.Draw(buffer, dx, dy);
			}
			foreach (Shot shot in allyShots) {
				shot.Draw(buffer, dx, dy);
			}
			// Drawing order sets layering: background, tiles, items, enemies, shots, then the hero
			// on top.
			jocko.Draw(buffer, dx, dy);

			DrawParameters();

			// The game-over text takes precedence over the pause text.
			if (isGameOver) {
				buffer.DrawString("GAME OVER", MessageFont, Brushes.White, 200, 190);
				buffer.DrawString("Press Enter to Retry", ParameterFont, Brushes.White, 240, 250);
			} else if (isPaused) {
				buffer.DrawString("PAUSE", MessageFont, Brushes.White, 250, 210);
			}
			// Effects are drawn last, so a fade also darkens the HUD and messages.
			DrawEffects();
		}

		/*-----------------------------------------------------------
			体力、フラスコ、ハーブを表示する
		-----------------------------------------------------------*/
		protected virtual void DrawParameters() {
			buffer.DrawString("HP:", ParameterFont, Brushes.White, 25, 13);
			for (int i = 0; i < jocko.HitPoint; i++) {
				// Icons are placed 16 pixels apart from x = 125; the third one (i = 2) is drawn at
				// x = 157.
				buffer.DrawImage(Base.HeartBitmap, 125 + 16 * i, 13);
			}
			buffer.DrawString("Flask:", ParameterFont, Brushes.White, 25, 35);
			for (int i = 0; i < jocko.FlaskPoint; i++) {
				buffer.DrawImage(Base.FlaskBitmap, 125 + 16 * i, 35);
			}
			// Herbs are counted per stage; the stages without herbs show none.
			if (Base.NumMaxHerbs[stageID] > 0) {
				buffer.DrawString("Herb:", ParameterFont, Brushes.White, 25, 57);
				for (int i = 0; i < Base.NumHerbs[stageID]; i++) {
					buffer.DrawImage(Base.HerbBitmap, 125 + 16 * i, 57);
				}
			}
		}

		/*-----------------------------------------------------------
			暗転を表示する
		-----------------------------------------------------------*/
		protected virtual void DrawEffects() {
			// Nothing is drawn unless a fade is active and fadeCount is above 0, which would mean
			// full transparency.
			if (fadeCount <= 0 || !(isFadingIn || isFadingOut)) {
				return;
			}
			// The blackout image is laid over the screen with an opacity of
			// fadeCount / MAXFADECOUNT. The opacity applies to an image with an alpha channel
			// only, so an ARGB copy of it is drawn.
			if (blackoutBitmap == null) {
				blackoutBitmap = new Bitmap(Base.BlackoutBitmap);
			}
			ImageAttributes attributes = new ImageAttributes();
			// Matrix33 scales the alpha channel: fadeCount at half of MAXFADECOUNT draws the black
			// at 50% opacity.
			attributes.SetColorMatrix(new ColorMatrix {
				Matrix33 = (float)fadeCount / Base.MAXFADECOUNT
			});
			// The source image is stretched over the whole screen.
			buffer.DrawImage(
				blackoutBitmap,
				new Rectangle(0, 0, Base.ScreenWidth, Base.ScreenHeight),
				0, 0, blackoutBitmap.Width, blackoutBitmap.Height,
				GraphicsUnit.Pixel,
				attributes
			);
		}
		#endregion

		/*=============================================================

			METHODS

			>>> PART 5: UTILITIES

		=============================================================*/
		/*-----------------------------------------------------------
			セーブポイント (ポータルのない D のマス) を探す
		-----------------------------------------------------------*/
		void LoadSavePoints() {
			// Each line of the map file is one row of comma-separated cells.
			string[] lines = File.ReadAllLines(Base.MapDirectory + stageName + ".txt");
			for (int y = 0; y < lines.Length; y++) {
				string[] words = lines[y].Split(',');
				for (int x = 0; x < words.Length; x++) {
					// Every D cell is added, including those with a portal; EnterDoor tests
					// portals first.
					if (words[x].Trim() == "D") {
						savePoints.Add(new Point(x, y));
					}
				}
			}
		}

		// 生きていて、倒れていない敵 (マップの敵と召喚された敵)
		IEnumerable<Enemy> AllEnemies() {
			// Map enemies are yielded first, then summoned ones, lazily as the caller iterates.
			foreach (List<Enemy> list in new[] { enemies, summonedEnemies }) {
				foreach (Enemy enemy in list) {
					if (enemy.IsAlive 
						&& enemy.CurrentState != EnemyState.Dying
						&& enemy.CurrentState != EnemyState.Disappearing) {
						yield return enemy;
					}
				}
			}
		}

		// 当たった相手から離れる向き (ジョッコのノックバック方向)
		Direction DirectionAwayFrom(Collidable that) {
			// Compares the sums of left and right edges, which are twice each centre, so no
			// division is needed. Example: hero 10..20 (sum 30) and enemy 15..35 (sum 50) gives
			// Left. Ties give Right.
			return jocko.HitLeft + jocko.HitRight < that.HitLeft + that.HitRight
				? Direction.Left : Direction.Right;
		}

		static bool IsEdgePortal(Portal portal) {
			// Edge portals are invisible and used on contact; all other portals need the Enter
			// key.
			return portal is VirtualLeftwardPortal || portal is VirtualRightwardPortal;
		}

		static void PostSE(uint message) {
			// Sound effects are requested by posting a message to the game window.
			Base.PostMessage(Base.WindowHandle, message, IntPtr.Zero, IntPtr.Zero);
		}

		/*-----------------------------------------------------------
			アイテムの初期化
		-----------------------------------------------------------*/
		protected virtual void InitializeItems() {
			foreach (Item item in items) {
				item.Initialize();
				Herb herb = item as Herb;
				// Uses the same bit as UpdateItems, so a herb taken before stays hidden after
				// re-entry or loading a save.
				if (herb != null && (Base.HerbFlags[stageID] & (1 << herb.ID)) != 0) {
					herb.IsPresent = false;
				}
			}
		}

		#region properties
		public Jocko Jocko {
			// These getters return the scene's own lists and dictionary rather than copies, so
			// changes made through them are seen by UpdateWorld and Draw.
			get { return this.jocko; }
		}

		public List<Enemy> Enemies {
			get { return this.enemies; }
		}

		public List<Enemy> SummonedEnemies {
			get { return this.summonedEnemies; }
		}

		public List<Shot> EnemyShots {
			get { return this.enemyShots; }
		}

		public List<Shot> AllyShots {
			get { return this.allyShots; }
		}

		public Dictionary<EnemyType, Dictionary<int, HitBitmap>> EnemyHitBitmaps {
			get { return enemyHitBitmaps; }
		}
		#endregion
	}
}
