/*
 * Runs the boss stage on top of EventScene. It plays two scripted event sequences: an intro that
 * ends by starting the boss battle, and a post-defeat sequence that ends in the ending screen.
 * Update watches for the boss entering its Dying state and clears the field. ProcessEventCode
 * reacts to the two custom event codes by starting the HP bar fill, switching music and entering
 * the ending. DrawParameters draws the boss HP bar, driven by combatCount. Finish puts
 * combatCount, the shot lists and the events back so the fight can be replayed.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;

namespace Nonlinear.TorroTro {

	/*===================================================

		FIELDS

	===================================================*/
	class BossScene : EventScene {
		#region fields

		/// <summary>
		/// Icon for one remaining boss hit point. bossDamagedHPBitmap is drawn in the slots of
		/// points already lost.
		/// </summary>
		Bitmap bossHPBitmap;
		Bitmap bossDamagedHPBitmap;
		Bitmap endingBitmap;

		Boss  boss;

		/// <summary>
		/// -1 hides the HP bar before the battle starts. Values above 0 count down the fill-up
		/// animation, and 0 shows the live HP.
		/// </summary>
		int  combatCount = -1;
		/// <summary>
		/// Makes the defeat handling in Update run only once per fight.
		/// </summary>
		bool defeatedBoss;
		/// <summary>
		/// While true, Draw shows the ending image instead of the stage, and Enter returns to the
		/// title.
		/// </summary>
		bool isInEnding;
		#endregion

		/*=============================================================

			CONSTRUCTOR

		=============================================================*/
		public BossScene(
			int stageID,
			string stageName, 
			Background background, 
			BGM defaultBGM) 
			: base(stageID, stageName, background, defaultBGM)
		{
			this.bossHPBitmap = new Bitmap(Base.SystemGraphicDirectory + "bossHP16.png");
			// Magenta pixels become transparent so the icons overlay the stage.
			this.bossHPBitmap.MakeTransparent(Color.Magenta);
			this.bossDamagedHPBitmap 
				= new Bitmap(Base.SystemGraphicDirectory + "bossHP16g.png");
			this.bossDamagedHPBitmap.MakeTransparent(Color.Magenta);

			// The boss is registered in Enemies like any other enemy, so the base scene updates
			// and collides it.
			this.boss = new Boss(3.7f, 14, this);
			Enemies.Add(boss);

			this.isInEvent = true;
			this.eventPatternList = new List<EventPattern>();
			// Intro script. Its six OverwriteTilemap steps share the arguments 26 and 78 and step
			// the middle argument from 11 to 16. It ends with BeginBossBattle, which
			// ProcessEventCode below turns into the battle start.
			this.eventPatternList.Add(new EventPattern(new List<EventElement>() {
				new EventElement(0, EventCode.MoveLeft),
				new EventElement(30, EventCode.Stop),
				new EventElement(30, EventCode.EmoteH),
				new EventElement(30, EventCode.Dash),
				new EventElement(0, EventCode.MoveLeft),
				new EventElement(100, EventCode.Jump),
				new EventElement(13, EventCode.Unjump),
				new EventElement(60, EventCode.Undash),
				new EventElement(30, EventCode.Stop),
				new EventElement(30, EventCode.MoveLeft),
				new EventElement(15, EventCode.Stop),
				new EventElement(60, EventCode.EmoteQ),
				new EventElement(60, EventCode.OverwriteTilemap, 26, 11, 78),
				new EventElement( 2, EventCode.OverwriteTilemap, 26, 12, 78),
				new EventElement( 2, EventCode.OverwriteTilemap, 26, 13, 78),
				new EventElement( 2, EventCode.OverwriteTilemap, 26, 14, 78),
				new EventElement( 2, EventCode.OverwriteTilemap, 26, 15, 78),
				new EventElement( 2, EventCode.OverwriteTilemap, 26, 16, 78),
				new EventElement( 0, EventCode.MoveRight),
				new EventElement( 1, EventCode.Stop),
				new EventElement( 5, EventCode.EmoteX),
				new EventElement(135, EventCode.MoveLeft),
				new EventElement( 1, EventCode.Stop),
				new EventElement( 5, EventCode.EmoteX),
				new EventElement(10, EventCode.GoBack),
				new EventElement( 0, EventCode.Dash),
				new EventElement( 0, EventCode.Jump),
				new EventElement( 3, EventCode.Unjump),
				new EventElement(15, EventCode.Stop),
				new EventElement( 0, EventCode.Undash),
				new EventElement(32, EventCode.BeginBossBattle),
				new EventElement(30, EventCode.Stop)
			}));
			// Post-defeat script. FadeOut runs while Jocko keeps jumping, and BeginEnding hands
			// over to the ending screen.
			this.eventPatternList.Add(new EventPattern(new List<EventElement>() {
				new EventElement( 0, EventCode.Stop),
				new EventElement(260, EventCode.EmoteH),
				new EventElement( 40, EventCode.Jump), 
				new EventElement(  2, EventCode.Unjump),
				new EventElement(  0, EventCode.FadeOut),
				new EventElement( 40, EventCode.Jump), 
				new EventElement(  2, EventCode.Unjump),
				new EventElement( 40, EventCode.Jump), 
				new EventElement(  2, EventCode.Unjump),
				new EventElement( 40, EventCode.Jump), 
				new EventElement(  2, EventCode.Unjump),
				new EventElement(240, EventCode.Stop),
				new EventElement(  0, EventCode.BeginEnding),
				new EventElement(300, EventCode.Stop)
			}));
		}
		
		#region methods
		/*=============================================================

			METHODS

			>>> PART 1: DRAWING

		=============================================================*/
		/*-----------------------------------------------------------
			ボスのHPを表示する
		-----------------------------------------------------------*/
		protected override void DrawParameters() {
			// During the fill-up, each draw takes one off combatCount and draws MaxHitPoint -
			// combatCount icons, so the bar grows by one icon per draw. With MaxHitPoint 10, the
			// first draw goes to 9 and shows 1 icon, and the tenth goes to 0 and shows all 10.
			if (combatCount > 0) {
				combatCount--;
				buffer.DrawString("Boss HP:", ParameterFont, Brushes.Crimson, 
					25, 433);
				for (int i = 0; i < boss.MaxHitPoint - combatCount; i++) {
					// Icons are 16 pixels apart, starting at x 125 on the same row as the label.
					buffer.DrawImage(bossHPBitmap, 125 + 16 * i, 433);
				}
			} else if (boss.IsAlive && combatCount == 0) {
				buffer.DrawString("Boss HP:", ParameterFont, Brushes.Crimson,
					25, 433);
				for (int i = 0; i < boss.MaxHitPoint; i++) {
					buffer.DrawImage(
						i < boss.HitPoint ? bossHPBitmap : bossDamagedHPBitmap, 
						125 + 16 * i, 433);
				}
			}
			base.DrawParameters();
		}
		#endregion

		/*=============================================================

			METHODS

			>>> PART 2: IN EVENT

		=============================================================*/
		/*-----------------------------------------------------------
			イベントコードを読む
		-----------------------------------------------------------*/
		protected override void ProcessEventCode() {
			// The base runs first, then the two codes known only to the boss stage are handled
			// here.
			base.ProcessEventCode();
			if (CurrentEvent.Code == EventCode.BeginBossBattle) {
				// The fill-up animation starts here.
				this.combatCount = boss.MaxHitPoint;
				// The BGM is set before the message is posted, so the window's music-start
				// handling picks up the boss track.
				Base.CurrentBGM = Base.bossBGM;
				Base.PostMessage(
					Base.WindowHandle, 
					Base.UM_MUSICSTART, 
					IntPtr.Zero, 
					IntPtr.Zero
				);
			} 
			
			else if (CurrentEvent.Code == EventCode.BeginEnding) {
				// Setting isFadingIn with fadeCount at MAXFADECOUNT fades the ending screen in.
				isFadingIn    = true;
				isFadingOut   = false;
				isInEnding    = true;

				Base.CurrentBGM = Base.titleBGM;
				Base.PostMessage(
					Base.WindowHandle, 
					Base.UM_MUSICSTART, 
					IntPtr.Zero, 
					IntPtr.Zero
				);

				// Starting from the full fade count makes the fade-in begin from fully faded.
				fadeCount     = Base.MAXFADECOUNT;
			}
		}

		/*=============================================================

			METHODS

			>>> PART 3: GENERAL METHODS

		=============================================================*/
		/*-----------------------------------------------------------
			フレームの更新処理
		-----------------------------------------------------------*/
		public override void Update() {
			// In the ending, Enter restores Jocko and clears both flags before going back to the
			// title, so a later visit starts the fight fresh.
			if (this.isInEnding && this.keyManager.KeyPressedOnce(Keys.Return)) {
				jocko.Revive();
				this.isInEnding   = false;
				this.defeatedBoss = false;
				Base.SceneManager.ExecuteTransition("title", -1, -1);
			}

			//ボスを倒したとき、加えてイベントが進行中でないとき
			if (eventFlag == 1 && !this.defeatedBoss 
				&& this.boss.CurrentState == EnemyState.Dying) {
				// Setting the flag first keeps this block from repeating on later frames while the
				// boss stays Dying.
				this.defeatedBoss = true;
				this.isInEvent    = true;

				// Summoned enemies disappear and enemy shots are crushed, so nothing can hurt
				// Jocko during the post-defeat event.
				foreach (Enemy enemy in this.summonedEnemies) {
					enemy.Disappear();
				}
				foreach (Shot shot in this.enemyShots) {
					shot.Crush();
				}
			}

			// Runs after the checks above, so the base update already sees isInEvent and the
			// emptied field on the frame of the defeat.
			base.Update();
		}

		

		/*-----------------------------------------------------------
			ゲームオーバー処理
		-----------------------------------------------------------*/
		protected override void CheckIfGameOver() {
			// isGameOver is static on StageScene, so every stage scene sees this flag.
			if (jocko.HitPoint == 0) {
				StageScene.isGameOver = true;
			}
			if (StageScene.isGameOver 
				&& keyManager.KeyPressedOnce(Keys.Return)) {
				StageScene.isGameOver = false;
				// Retrying from a game over here restarts in the scene "cave2" at tile (4, 14),
				// not in the boss scene.
				sceneManager.ExecuteTransition("cave2", 4, 14);
			}
		}

		#region methods
		/*=============================================================

			METHODS

			>>> PART 4: INITIALIZATION METHODS

		=============================================================*/
		/*-----------------------------------------------------------
			アイテムの初期化
		-----------------------------------------------------------*/
		protected override void InitializeItems() {
			// Every item is made present again each time this runs, with no per-item flags.
			foreach (Item item in items) {
				item.IsPresent = true;
			}
		}
		#endregion

		/*=============================================================

			METHODS

			>>> PART 5: RESET METHODS

		=============================================================*/
		/*-----------------------------------------------------------
			エンディング画面表示
		-----------------------------------------------------------*/
		protected override void Draw() {
			if (this.isInEnding) {
				// The ending image is loaded on the first ending frame and then kept.
				if (this.endingBitmap == null) {
					this.endingBitmap = new Bitmap(Base.SystemGraphicDirectory + "ending.png");
				}
				buffer.DrawImage(this.endingBitmap, 0, 0);
				buffer.DrawString(
					"Press Enter to Return Title",
					ParameterFont,
					Brushes.White,
					380,
					442
				);
				// Drawn last so the effects lie on top of the ending image and text.
				DrawEffects();
			} else {
				base.Draw();
			}
		}

		/*-----------------------------------------------------------
			ステージクリア時のリセット
		-----------------------------------------------------------*/
		public override void Finish() {
			// Clears herb slot 0's count and flag.
			Base.NumHerbs [0]  = 0;
			Base.HerbFlags[0]  = 0;
			
			// Hides the HP bar until the next BeginBossBattle.
			this.combatCount   = -1;

			//召喚された敵や敵の弾の削除
			for (int i = summonedEnemies.Count - 1; i >= 0; i--) {
				// Removing from the end empties each list without shifting the elements still in
				// it.
				summonedEnemies.RemoveAt(i);
			}
			for (int i = enemyShots.Count - 1; i >= 0; i--) {
				enemyShots.RemoveAt(i);
			}

			//味方の弾の削除
			for (int i = allyShots.Count - 1; i >= 0; i--) {
				allyShots.RemoveAt(i);
			}

			//ジョッコの状態の初期化
			isInEvent = true;
			jocko.Revive();
			// With isInEvent set and the events reset to 0, the next visit replays the intro
			// script from its start.
			ResetEvents(0);
		}
	}
}
