/*
 * Runs the game window, its fixed-rate render loop and the shared resources, and turns map text
 * files into a tile grid. Main builds the Base form and calls Initialize, which loads tiles,
 * config, hit images, sounds and UI graphics, registers the scenes, and then starts a thread
 * running UpdateScreen. That thread updates the SceneManager, copies its back buffer into
 * screenImage under a lock, and asks the UI thread to repaint; OnPaint reads the same image under
 * the same lock. BGM and sound effects start in WndProc, on the UI thread, when the window
 * receives the UM_ messages. Tilemap parses a comma-separated map into tile numbers, adds the
 * items, enemies and portals it finds to lists the caller passes in, and answers wall and
 * breakable-tile queries during play.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Windows.Forms;
using System.Diagnostics;
using System.Threading;
using System.Runtime.InteropServices;
using System.IO;
using System.Linq;

namespace Nonlinear.TorroTro
{
    // 定数は他クラスからのアクセスが多い場合はここに置く（少なくするのが好ましいが）
    class Base : Form
    {
		/// <summary>
		/// The back buffer and screenImage are both made at this size, and Tilemap.Draw uses it to
		/// find how many tiles fit on screen.
		/// </summary>
		public const int ScreenWidth   = 640;   // 画面の横解像度
		public const int ScreenHeight  = 480;   // 画面の縦解像度
        /// <summary>
        /// Tilemap.Draw divides pixel offsets by these sizes, so 640 pixels span 26 full columns
        /// plus part of a 27th.
        /// </summary>
        public const int TileWidth     = 24;    // 各マスの横幅
        public const int TileHeight    = 24;    // 各マスの縦幅
        /// <summary>
        /// LoadTextures tries every index from 0 to this value inclusive, so up to 79 tile images
        /// can be loaded.
        /// </summary>
        public const int MaxTileIndex  = 78;    // マップエディターで置けるマスのうち最大のインデックス
		public const string Title      = "えくすぷじょっこ！";  // ウィンドウのタイトル
		public const int Fps           = 60;    // 1秒間に画面を更新する回数
		public const string DefaultDirectory = "";

		public const string SaveDataFile         = "savedata.dat";        // セーブデータのファイルパス
		/// <summary>
		/// Binary layout read by LoadConfig: a BGM volume byte, an SE volume byte, FPSFlag as an
		/// int32, then one int32 key code per KeyConfigIndex entry from 0 through Pause.
		/// </summary>
		public const string ConfigDataFile       = "config.cfg";          // Configのファイルパス
		/// <summary>
		/// All data paths are relative, so they resolve against the process working directory; map
		/// files are read as this folder plus the stage name plus ".txt".
		/// </summary>
		public const string MapDirectory         = "data/Map/";           // マップデータが保管されているフォルダへのパス
		public const string BGMDirectory         = "data/BGM/";           // BGMデータが保管されているフォルダへのパス
		public const string SEDirectory          = "data/SE/";            // SEデータが保管されているフォルダへのパス
		public const string SystemGraphicDirectory = "data/System/";             // 画面上のUI部分の描画用画像データが保管されているフォルダへのパス
		public const string EffectGraphicDirectory = "data/Effect/";            // エフェクト用の画像データが保管されているフォルダへのパス
        public const string BackgroundDirectory  = "data/Background/";    // 背景画像データが保管されているフォルダへのパス
		public const string GraphicDirectory     = "data/Character/";     // キャラクター画像データが保管されているフォルダへのパス

        public const string Version    = "1.1";               // リリースバージョン番号

        /// <summary>
        /// 0x8000 is the start of the Windows range of private application messages, so the UM_
        /// values below cannot collide with system messages; WndProc switches on them.
        /// </summary>
        public const uint WM_APP       = 0x8000;
		public const uint UM_MUSICSTART        = WM_APP;
		public const uint UM_MUSICFINISH       = WM_APP + 1;
		public const uint UM_PLAYSEATTACK       = WM_APP + 2;
		public const uint UM_PLAYSEDAMAGE       = WM_APP + 3;
		public const uint UM_PLAYSEJUMP       = WM_APP + 4;
		public const uint UM_PLAYSEDASH       = WM_APP + 5;
		public const uint UM_PLAYSECRUSH       = WM_APP + 6;
		public const uint UM_PLAYSEOBTAIN       = WM_APP + 7;

		public static int RECOVERYHP = 3;                      // ポーションで1回に回復するHPの量
		public static int RECOVERYFLASK = 5;                   // フラスコで1回に回復するFPの量

		public const int JOCKO_DOFFSET = 47;
		public const int JOCKO_INITIALHITPOINT = 10;          // 開始時のHP
		public const int JOCKO_INITIALFLASKPOINT = 5;         // 開始時のFP

		public const int MAX_SUMMON_COUNT = 30;
		public const int MAXFADECOUNT = 240;
        /// <summary>
        /// Indexed by herb kind, with four entries to match numHerbs; kind 0 has a maximum of 0.
        /// </summary>
        public static readonly int[] NumMaxHerbs = { 0, 4, 6, 2 };    // ハーブの種類ごとの所持できる最大数
		/// <summary>
		/// Incremented once per scene update on the render thread, so with FPSFlag 2 it grows by 2
		/// per drawn frame; read through Loop.
		/// </summary>
		private static int loop = 0;                           // 現在のループ数
		private static  int[] numHerbs = new int[4];           // ハーブの種類ごとの所持数
		public static Stopwatch SW = new Stopwatch();

		/// <summary>
		/// Filled by SetupScenes before the render thread starts, and UpdateScreen reads this field
		/// on every update.
		/// </summary>
		private static SceneManager sceneManager = new SceneManager();    // シーン管理をするSceneManagerのインスタンス
		/// <summary>
		/// Set in Main from the form's Handle before Initialize runs, so WindowHandle is valid once
		/// any scene code runs.
		/// </summary>
		private static IntPtr windowHandle;
		private static byte[] herbFlags;

        //画像データ用の辞書
		private static Dictionary<int, HitBitmap> jockoHitBitmaps = new Dictionary<int, HitBitmap>();
		/// <summary>
		/// Outer keys are shot and item types, inner keys are frame indexes; LoadBasicHitBitmaps
		/// fills both before any scene exists.
		/// </summary>
		private static Dictionary<ShotType, Dictionary<int, HitBitmap>> shotHitBitmaps = new Dictionary<ShotType, Dictionary<int, HitBitmap>>();
		private static Dictionary<ItemType, Dictionary<int, HitBitmap>> itemHitBitmaps = new Dictionary<ItemType, Dictionary<int, HitBitmap>>();
		/// <summary>
		/// Keyed by tile number; tile numbers with no image file have no entry, which Tilemap.Draw
		/// checks before drawing.
		/// </summary>
		private static Dictionary<int, Bitmap> textures = new Dictionary<int, Bitmap>();
		public static List<Bitmap> DisappearingBitmaps = new List<Bitmap>();

        //BGMの定義
        public static BGM titleBGM      = new BGM("title.1633712.ogg",        1633712);
        /// <summary>
        /// WndProc plays these tracks by opening BGMDirectory plus the track's Filepath and setting
        /// the stream's loop start from its LoopStart.
        /// </summary>
        public static BGM neighborhoodBGM = new BGM("neighborhood.1209936.ogg", 1209936);
        public static BGM caveBGM       = new BGM("cave.4229720.ogg",         4229720);
        public static BGM forestBGM     = new BGM("forest.2136592.ogg",       2136592);
        public static BGM bossBGM       = new BGM("boss.662072.ogg",          662072);

		/// <summary>
		/// Keyed by the file name given to LoadSoundEffect, and WndProc looks voices up by the same
		/// literal names, so a renamed file must be renamed in both places or the lookup throws
		/// KeyNotFoundException.
		/// </summary>
		private static Dictionary<string, TwinTail.SoundVoice> seDictionary = new Dictionary<string, TwinTail.SoundVoice>();   // SEデータを保管する辞書

		/// <summary>
		/// Indexed by KeyConfigIndex; LoadConfig reads entries 0 through (int)KeyConfigIndex.Pause,
		/// so that value must stay below 9.
		/// </summary>
		public static Keys[] KeyAssignmentList = new Keys[9];    // キー割り当てリスト
		/// <summary>
		/// Number of scene updates per drawn frame. UpdateScreen computes Fps / FPSFlag, so the
		/// value must not be 0: 1 gives 60 draws of one update, 3 gives 20 draws of three updates.
		/// </summary>
		public static int FPSFlag = 2;                           // 1回の描画あたりの更新回数
		public static string SecondLastStage = "";    // 2つ前にいたステージの名前
		public static string LastStage = "";          // 前にいたステージの名前
		public static string CurrentStage = "";       // 現在いるステージの名前
		public static Random Randomizer = new Random();

		/// <summary>
		/// 指定されたマルチメディアタイマサービスのイベントの分解能を設定します。
		/// </summary>
		/// <param name="uMilliseconds">ミリ秒単位のタイマの最小分解能</param>
		[DllImport("winmm.dll", EntryPoint = "timeBeginPeriod")]
		public static extern uint TimeBeginPeriod(uint uMilliseconds);

		/// <summary>
		/// timeBeginPeriod関数を呼び出してタイマサービスに要求された最小分解能を解放します。
		/// </summary>
		/// <param name="uMilliseconds">ミリ秒単位のタイマの最小分解能</param>
		[DllImport("winmm.dll", EntryPoint = "timeEndPeriod")]
		public static extern uint TimeEndPeriod(uint uMilliseconds);

		/// <summary>
		/// PostMessage only queues the message and returns, so a UM_ message posted from the render
		/// thread is handled later in WndProc on the UI thread.
		/// </summary>
		[DllImport("user32.dll", EntryPoint = "PostMessage")]
		public static extern bool PostMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Written by the render thread and read by OnPaint on the UI thread; both hold a lock on
        /// this object while touching it.
        /// </summary>
        Image screenImage = new Bitmap(ScreenWidth, ScreenHeight);
		/// <summary>
		/// Fps / FPSFlag draws per second, each running FPSFlag updates, so 60 updates per second.
		/// UpdateScreen makes it again whenever FPSFlag changes (LoadConfig and ConfigScene set it
		/// after this field is initialised).
		/// </summary>
		FpsManager fpsManager = new FpsManager(Fps / FPSFlag);
		/// <summary>
		/// Fed by OnKeyDown and OnKeyUp on the UI thread and handed to the SceneManager in
		/// UpdateScreen.
		/// </summary>
		KeyManager keyManager = new KeyManager();

		/// <summary>
		/// Order matters: LoadConfig must run before LoadSoundEffects because each voice takes its
		/// volume from SEVolume, the audio device must exist before voices are built on it, and
		/// SetupScenes must run before StartThread because the thread updates the scene manager at
		/// once.
		/// </summary>
		public void Initialize()
		{
            SetupWindow();          // ウィンドウの設定
            LoadTextures();         // マップタイルの画像の読込
            LoadConfig();           // Configの読込
            
            LoadBasicHitBitmaps();  // 各キャラクター、アイテムの当たり判定用画像の読込

            //直接再生デバイスオブジェクトを取得
            device = TwinTail.AudioDevice.GetAudioDevice();
            
            LoadSoundEffects();     // SEの読込

            LoadSystemGraphics();   // リソース・体力・攻撃ボタンの画像の読込
            LoadEffectGraphics();   // アイテム使用時・召喚時の画像の読込

            SetupScenes();          // シーンを登録、SceneManagerを初期化
			// Started last, so every static resource above is ready before the first update.
			StartThread();          // 描画を行うスレッドを生成し、そこで描画処理を開始
		}

        [STAThread]
		public static void Main()
		{
			// Asks Windows for 1 ms timer resolution so Thread.Sleep in UpdateScreen wakes close
			// to the requested time; TimeEndPeriod(1) below releases it with the same value.
			TimeBeginPeriod(1);
			Base f = new Base();
			// Reading Handle forces the window handle to be created here, before Initialize and
			// before the window is shown.
			windowHandle = f.Handle;

			f.Initialize();
			// Blocks until the form closes; the render loop ends once IsDisposed becomes true.
			Application.Run(f);
			
			TimeEndPeriod(1);
			// Voices are released before the audio device they were created on.
			if (streamBGM != null) streamBGM.Dispose();
			DisposeSoundEffects();
			TwinTail.AudioDevice.ReleaseAudioDevice();
		}

		/// <summary>
		/// ウィンドウのサイズやタイトルを設定します。
		/// </summary>
		void SetupWindow()
		{
            // Painting happens only in OnPaint, with the background erase skipped and double
            // buffering on, which keeps the copied frame from flickering.
            SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);
			ClientSize = new Size(ScreenWidth, ScreenHeight);
			// Produces a title such as "えくすぷじょっこ！  (ver 1.1)".
			Text = string.Format("{0}  (ver {1})", Title, Version);
			MaximizeBox = false;
			FormBorderStyle = FormBorderStyle.Fixed3D;
		}

		/// <summary>
		/// 起動時にコンフィグファイルを読み込みます。
		/// </summary>
		void LoadConfig()
		{
			// With no config file, defaults are used; nothing here writes the file.
			if(!File.Exists(ConfigDataFile))
			{
				InitializeConfig();
				return;
			}
			// Fields are read in the order of the layout at ConfigDataFile; a file shorter than
			// that throws EndOfStreamException out of Initialize.
			using (BinaryReader br = new BinaryReader(File.OpenRead(ConfigDataFile)))
			{
				BGMVolume = br.ReadByte();
				SEVolume = br.ReadByte();
				FPSFlag = br.ReadInt32();
				for (int i = 0; i <= (int)KeyConfigIndex.Pause; i++)
				{
					// Stored as read, with no check that the int32 is a defined Keys value.
					KeyAssignmentList[i] = (Keys)br.ReadInt32();
				}
			}
		}

		/// <summary>
		/// コンフィグの値を、設定されているはずの各値にします。
		/// </summary>
		public static void InitializeConfig()
		{
			// Volumes are on a 0–100 scale that is multiplied by 0.01, so the default of 60 gives
			// a volume of 0.6.
			BGMVolume = 60;
			SEVolume = 60;
			// One update per frame, so FpsManager is built with 60.
			FPSFlag = 1;
            KeyAssignmentList[(int)KeyConfigIndex.Dash] = Keys.ShiftKey;
            KeyAssignmentList[(int)KeyConfigIndex.Jump] = Keys.Space;
            KeyAssignmentList[(int)KeyConfigIndex.Attack] = Keys.Z;
            KeyAssignmentList[(int)KeyConfigIndex.Shoot] = Keys.X;
            KeyAssignmentList[(int)KeyConfigIndex.ParabolicShoot] = Keys.Up;
            KeyAssignmentList[(int)KeyConfigIndex.MoveLeft] = Keys.Left;
            KeyAssignmentList[(int)KeyConfigIndex.MoveRight] = Keys.Right;
            KeyAssignmentList[(int)KeyConfigIndex.Enter] = Keys.Down;
            KeyAssignmentList[(int)KeyConfigIndex.Pause] = Keys.Escape;
		}

		/// <summary>
		/// data/Tile/内の画像を読み込みます。
		/// </summary>
		void LoadTextures()
		{
            // Missing files are skipped and leave no dictionary entry, so those tile numbers draw
            // nothing.
            for (int i = 0; i <= MaxTileIndex; i++)
            {
                if (File.Exists("data/Tile/" + i + ".png"))
                {
                    textures[i] = new Bitmap("data/Tile/" + i + ".png");
                    // Magenta pixels become transparent so tiles can overlay the background.
                    textures[i].MakeTransparent(Color.Magenta);
                }
            }
		}

		/// <summary>
		/// ジョッコ、ショット、アイテムのHitBitmapをあらかじめ確保しておきます。
		/// </summary>
		void LoadBasicHitBitmaps()
		{
            // Each call loads one pose index into JockoHitBitmaps with its own numbers and the
            // shared JOCKO_DOFFSET; indexes 0 to 5 and 7 are loaded, and 6 is not.
            HitBitmap.loadHitBitmapPair(JockoHitBitmaps, GraphicDirectory + "jocko-", 0, 56, 29, 64, 71, JOCKO_DOFFSET);
            HitBitmap.loadHitBitmapPair(JockoHitBitmaps, GraphicDirectory + "jocko-", 1, 56, 29, 64, 71, JOCKO_DOFFSET);
            HitBitmap.loadHitBitmapPair(JockoHitBitmaps, GraphicDirectory + "jocko-", 2, 56, 29, 64, 71, JOCKO_DOFFSET);
            HitBitmap.loadHitBitmapPair(JockoHitBitmaps, GraphicDirectory + "jocko-", 3, 56, 29, 64, 68, JOCKO_DOFFSET);
            HitBitmap.loadHitBitmapPair(JockoHitBitmaps, GraphicDirectory + "jocko-", 4, 56, 29, 64, 70, JOCKO_DOFFSET);
            HitBitmap.loadHitBitmapPair(JockoHitBitmaps, GraphicDirectory + "jocko-", 5, 56, 29, 64, 71, JOCKO_DOFFSET);
            HitBitmap.loadHitBitmapPair(JockoHitBitmaps, GraphicDirectory + "jocko-", 7, 39, 29, 61, 57, JOCKO_DOFFSET);

            //ショットの種類ごとにディクショナリを作成
            ShotHitBitmaps[ShotType.Flask] = new Dictionary<int, HitBitmap>();
            HitBitmap.loadHitBitmap(ShotHitBitmaps[ShotType.Flask], GraphicDirectory + "s-flask-", 0, 5, 6, 18, 22);
            HitBitmap.loadHitBitmap(ShotHitBitmaps[ShotType.Flask], GraphicDirectory + "s-flask-", 1, 4, 5, 20, 21);
            HitBitmap.loadHitBitmap(ShotHitBitmaps[ShotType.Flask], GraphicDirectory + "s-flask-", 2, 1, 5, 17, 18);
            HitBitmap.loadHitBitmap(ShotHitBitmaps[ShotType.Flask], GraphicDirectory + "s-flask-", 3, 2, 4, 18, 20);
            HitBitmap.loadHitBitmap(ShotHitBitmaps[ShotType.Flask], GraphicDirectory + "s-flask-", 4, 5, 1, 18, 17);
            HitBitmap.loadHitBitmap(ShotHitBitmaps[ShotType.Flask], GraphicDirectory + "s-flask-", 5, 5, 4, 21, 20);
            HitBitmap.loadHitBitmap(ShotHitBitmaps[ShotType.Flask], GraphicDirectory + "s-flask-", 6, 6, 5, 22, 18);
            HitBitmap.loadHitBitmap(ShotHitBitmaps[ShotType.Flask], GraphicDirectory + "s-flask-", 7, 3, 5, 19, 21);
            HitBitmap.loadHitBitmap(ShotHitBitmaps[ShotType.Flask], GraphicDirectory + "s-flask-", 8, 5, 6, 18, 22);
            HitBitmap.loadHitBitmap(ShotHitBitmaps[ShotType.Flask], GraphicDirectory + "s-flask-", 9, 5, 6, 18, 22);
            // Each shot type gets its own inner dictionary before its frames are loaded into it;
            // indexing ShotHitBitmaps with a type not created here throws KeyNotFoundException.
            ShotHitBitmaps[ShotType.Apple] = new Dictionary<int, HitBitmap>();
            HitBitmap.loadHitBitmap(ShotHitBitmaps[ShotType.Apple], GraphicDirectory + "s-apple-", 0, 2, 2, 21, 21);
            HitBitmap.loadHitBitmap(ShotHitBitmaps[ShotType.Apple], GraphicDirectory + "s-apple-", 1, 2, 2, 21, 21);
            HitBitmap.loadHitBitmap(ShotHitBitmaps[ShotType.Apple], GraphicDirectory + "s-apple-", 2, 2, 2, 21, 21);
            HitBitmap.loadHitBitmap(ShotHitBitmaps[ShotType.Apple], GraphicDirectory + "s-apple-", 3, 2, 2, 21, 21);
            ShotHitBitmaps[ShotType.GreenApple] = new Dictionary<int, HitBitmap>();
            HitBitmap.loadHitBitmap(ShotHitBitmaps[ShotType.GreenApple], GraphicDirectory + "s-greenapple-", 0, 2, 2, 21, 21);
            HitBitmap.loadHitBitmap(ShotHitBitmaps[ShotType.GreenApple], GraphicDirectory + "s-greenapple-", 1, 2, 2, 21, 21);
            HitBitmap.loadHitBitmap(ShotHitBitmaps[ShotType.GreenApple], GraphicDirectory + "s-greenapple-", 2, 2, 2, 21, 21);
            HitBitmap.loadHitBitmap(ShotHitBitmaps[ShotType.GreenApple], GraphicDirectory + "s-greenapple-", 3, 2, 2, 21, 21);
            ShotHitBitmaps[ShotType.Rock] = new Dictionary<int, HitBitmap>();
            HitBitmap.loadHitBitmap(ShotHitBitmaps[ShotType.Rock], GraphicDirectory + "s-rock-", 0, 1, 1, 14, 14);

            //ItemTypeごとにディクショナリを作成
            ItemHitBitmaps[ItemType.Herb] = new Dictionary<int, HitBitmap>();    //ハーブ
            HitBitmap.loadHitBitmap(ItemHitBitmaps[ItemType.Herb], GraphicDirectory + "i-herb-", 0, 2, 5, 21, 23);
            HitBitmap.loadHitBitmap(ItemHitBitmaps[ItemType.Herb], GraphicDirectory + "i-herb-", 1, 2, 5, 21, 23);
            HitBitmap.loadHitBitmap(ItemHitBitmaps[ItemType.Herb], GraphicDirectory + "i-herb-", 2, 2, 5, 21, 23);
            // Each item type has three frames, 0 to 2, each loaded with the same numbers.
            ItemHitBitmaps[ItemType.Potion] = new Dictionary<int, HitBitmap>();    //ポーション
            HitBitmap.loadHitBitmap(ItemHitBitmaps[ItemType.Potion], GraphicDirectory + "i-potion-", 0, 5, 5, 18, 22);
            HitBitmap.loadHitBitmap(ItemHitBitmaps[ItemType.Potion], GraphicDirectory + "i-potion-", 1, 5, 5, 18, 22);
            HitBitmap.loadHitBitmap(ItemHitBitmaps[ItemType.Potion], GraphicDirectory + "i-potion-", 2, 5, 5, 18, 22);
            ItemHitBitmaps[ItemType.Flask] = new Dictionary<int, HitBitmap>();    //フラスコ
            HitBitmap.loadHitBitmap(ItemHitBitmaps[ItemType.Flask], GraphicDirectory + "i-flask-", 0, 5, 6, 18, 22);
            HitBitmap.loadHitBitmap(ItemHitBitmaps[ItemType.Flask], GraphicDirectory + "i-flask-", 1, 5, 6, 18, 22);
            HitBitmap.loadHitBitmap(ItemHitBitmaps[ItemType.Flask], GraphicDirectory + "i-flask-", 2, 5, 6, 18, 22);
		}

        /// <summary>
        /// システム用（HP、FP、アイテムの個数）の画像データを読み込みます。
        /// </summary>
		void LoadSystemGraphics()
		{
            // Magenta becomes transparent for the three HUD icons; BlackoutBitmap keeps every
            // pixel.
            HeartBitmap = new Bitmap(SystemGraphicDirectory + "heart" + ".png");
            HeartBitmap.MakeTransparent(Color.Magenta);
            FlaskBitmap = new Bitmap(SystemGraphicDirectory + "flask" + ".png");
            FlaskBitmap.MakeTransparent(Color.Magenta);
            HerbBitmap = new Bitmap(SystemGraphicDirectory + "herb" + ".png");
            HerbBitmap.MakeTransparent(Color.Magenta);
            BlackoutBitmap = new Bitmap(BackgroundDirectory + "blackout" + ".png");
		}

        /// <summary>
        /// エフェクト用の画像データを読み込みます。
        /// </summary>
        void LoadEffectGraphics()
        {
            // Exactly 14 frames, disappear-0 to disappear-13, are required, and a missing file
            // makes the Bitmap constructor throw. Index i matches the new entry only because the
            // list starts empty.
            for (int i = 0; i < 14; i++)
            {
                DisappearingBitmaps.Add(new Bitmap(EffectGraphicDirectory + "disappear-" + i + ".png"));
                // White, not magenta, is the transparent colour for these frames.
                DisappearingBitmaps[i].MakeTransparent(Color.White);
            }
        }

        /// <summary>
        /// 明示的に再生するSEを読み込みます。
        /// </summary>
        void LoadSoundEffects()
        {
            // All five are forced-stop voices, so replaying a sound cuts off the copy still
            // playing.
            LoadSoundEffect("attack.wav", true);
            LoadSoundEffect("damage.wav", true);
            LoadSoundEffect("jump.wav", true);
            LoadSoundEffect("crush.wav", true);
            LoadSoundEffect("obtain.wav", true);
        }

        /// <summary>
        /// SEを読み込み、辞書に登録します。
        /// </summary>
        /// <param name="filepath">SEデータのファイル名</param>
        /// <param name="isForcedStop">再生中に再度再生するとき、強制的に停止するかどうか</param>
        void LoadSoundEffect(string filepath, bool isForcedStop)
        {
            TwinTail.SoundVoice voice = new TwinTail.SoundVoice(device, SEDirectory + filepath);
            voice.IsForcedStop = isForcedStop;
            // Volume is fixed from SEVolume at load; later changes go through SetSEVolume.
            voice.Volume = 0.01f * SEVolume;
            // Add throws ArgumentException if the same file name is loaded twice.
            seDictionary.Add(filepath, voice);
        }

        /// <summary>
        /// 読み込んだSEをすべて解放します。
        /// </summary>
        static void DisposeSoundEffects()
        {
            foreach (TwinTail.SoundVoice seVoice in seDictionary.Values)
            {
                seVoice.Dispose();
            }
        }

        /// <summary>
        /// シーンを登録し、初期シーンへ遷移します。
        /// </summary>
        void SetupScenes()
        {
            // Stage keys equal the stage names passed to each scene, and Tilemap.LoadTilemapData
            // looks up Base.SceneManager by the map's name and casts the result to StageScene, so
            // a map file, its scene key and its name must agree.
            sceneManager["title"] = new TitleScene(titleBGM);
            sceneManager["config"] = new ConfigScene(titleBGM);
            sceneManager["home"] = new StageScene(0, "home", Background.Forest, neighborhoodBGM);
            sceneManager["cave1"] = new StageScene(0, "cave1", Background.Cave1, caveBGM);
            sceneManager["cave2"] = new StageScene(0, "cave2", Background.Cave2, caveBGM);
            sceneManager["stage1a"] = new StageScene(1, "stage1a", Background.Forest, forestBGM);
            sceneManager["stage1b"] = new StageScene(1, "stage1b", Background.Forest, forestBGM);
            sceneManager["stage1b1"] = new StageScene(1, "stage1b1", Background.Forest, forestBGM);
            sceneManager["stage1b2"] = new StageScene(1, "stage1b2", Background.Sky, forestBGM);
            sceneManager["stage1b3"] = new StageScene(1, "stage1b3", Background.Forest, forestBGM);
            sceneManager["stage1c"] = new StageScene(1, "stage1c", Background.Forest, forestBGM);
            sceneManager["stage2a"] = new StageScene(2, "stage2a", Background.Forest, forestBGM);
            sceneManager["stage2b"] = new StageScene(2, "stage2b", Background.Forest, forestBGM);
            sceneManager["stage2c"] = new StageScene(2, "stage2c", Background.Forest, forestBGM);
            sceneManager["stage2d"] = new StageScene(2, "stage2d", Background.Forest, forestBGM);
            sceneManager["stage3a"] = new StageScene(3, "stage3a", Background.Forest, forestBGM);
            sceneManager["stage3a1"] = new StageScene(3, "stage3a1", Background.Sky, forestBGM);
            sceneManager["stage3a2"] = new StageScene(3, "stage3a2", Background.Sky, forestBGM);
            sceneManager["boss"] = new BossScene(0, "boss", Background.Cave1, null);
            // The title scene is entered here, before the render thread exists.
            sceneManager.ExecuteTransition("title", -1, -1);    // 初期シーンの読み込み
        }

        /// <summary>
        /// スレッドを開始し、UpdateScreen()の処理を開始します。
        /// </summary>
		void StartThread()
		{
			// The thread is not a background thread, so it keeps the process alive until its loop
			// sees IsDisposed.
			Thread th = new Thread(new ThreadStart(UpdateScreen));
			th.SetApartmentState(ApartmentState.STA);   // STAにしないと直接再生できない
			th.Start();
		}

        /// <summary>
        /// シーンを更新し、ディスプレイに表示する処理を行います。
        /// 
        /// SceneManagerクラスの更新と描画処理はこのスレッド内で行います。
        /// </summary>
		void UpdateScreen()
		{
			// Scenes draw into this private buffer with no lock, and only the finished frame is
			// copied into screenImage under the lock.
			Image bufferImage = new Bitmap(ScreenWidth, ScreenHeight);
			Graphics buffer = Graphics.FromImage(bufferImage);
            Graphics screen = Graphics.FromImage(screenImage);
			Action updateAction = null;

            // These must be set before SetSceneManager, and before the first update.
            sceneManager.Buffer = buffer;
			sceneManager.FpsManager = fpsManager;
			sceneManager.KeyManager = keyManager;

            sceneManager.SetSceneManager();

            // Text is drawn without antialiasing and shapes without smoothing.
            buffer.TextRenderingHint = TextRenderingHint.SingleBitPerPixelGridFit;
            buffer.SmoothingMode = SmoothingMode.None;

			int fpsFlag = 0;    // fpsManager に使った FPSFlag（0 なら最初のフレームで作り直す）
			while (!IsDisposed)
			{
				// Rebuilds the FpsManager on the first pass and whenever FPSFlag changes, for
				// example from ConfigScene: changing 1 to 2 makes the next pass build
				// FpsManager(30) and give it to the scene manager.
				if (fpsFlag != FPSFlag) sceneManager.FpsManager = fpsManager = new FpsManager(Fps / (fpsFlag = FPSFlag));
				// The lambda is built once and cached in updateAction, and it reads FPSFlag on
				// each call, so a change applies to the next frame.
				fpsManager.Update(updateAction ?? (updateAction = () =>
				{
								   for (int i = 0; i < FPSFlag; i++)
								   {
									   sceneManager.Update();
									   loop++;
								   }
								   // The finished frame is copied from the back buffer into
								   // screenImage, which OnPaint draws on the UI thread. Invalidate
								   // only queues a repaint, so painting happens later on the UI
								   // thread and not here. The copy and the paint take turns on
								   // screenImage, which GDI+ lets only one thread use at a time.
								   lock (screenImage) screen.DrawImage(bufferImage, 0, 0);
								   // Mono's Windows Forms is not thread-safe (a repaint requested
								   // from this thread races the paint), so it is requested on the
								   // UI thread.
								   if (IsHandleCreated) BeginInvoke(new MethodInvoker(Invalidate));
							   }));

				// Relies on the 1 ms timer resolution set in Main for accurate sleeps.
				Thread.Sleep(fpsManager.SleepTime);
			}
		}

		protected override void OnPaint(PaintEventArgs args)
		{
			base.OnPaint(args);
			// Taking the lock keeps the UI thread from reading screenImage while the render thread
			// is copying a frame into it.
			lock (screenImage) args.Graphics.DrawImage(screenImage, 0, 0);
		}

		protected override void OnKeyDown(KeyEventArgs args)
		{
			base.OnKeyDown(args);
			// Runs on the UI thread; scenes read the result through the same KeyManager on the
			// render thread.
			keyManager.OnKeyDown(args.KeyCode);
		}

		protected override void OnKeyUp(KeyEventArgs args)
		{
			base.OnKeyUp(args);
			keyManager.OnKeyUp(args.KeyCode);
		}

        /// <summary>
        /// Setting a new track through CurrentBGM does not play it; it plays only when
        /// UM_MUSICSTART arrives.
        /// </summary>
        static BGM currentBGM;    // 現在再生するBGM
        /// <summary>
        /// Remembers what is playing, so a UM_MUSICSTART for the same track leaves the stream
        /// running.
        /// </summary>
        static BGM beforeBGM;     // 直前に再生を開始したBGM
        static TwinTail.AudioDevice device;    // オーディオデバイス
        /// <summary>
        /// Created, replaced and disposed only in WndProc and Main.
        /// </summary>
        static TwinTail.StreamVoice streamBGM;    // BGMのストリーム再生用ボイス

        public static byte BGMVolume;     // BGMの音量パラメータ
        public static byte SEVolume;      // SEの音量パラメータ

        /// <summary>
        /// Write-only, so code elsewhere can only request a track, and a null value stops the music
        /// at the next UM_MUSICSTART.
        /// </summary>
        public static BGM CurrentBGM { set { currentBGM = value; } }    // 現在再生するBGMを設定

        protected override void WndProc(ref Message m)
        {
            // Normal window handling runs first, and the custom messages are handled after it.
            base.WndProc(ref m);

            switch ((uint)m.Msg)
            {
                case UM_MUSICSTART:    //カスタムメッセージでBGMの再生を開始する
                    // Reference comparison: moving from stage1a to stage1b, where both scenes have
                    // forestBGM, keeps the same stream playing with no restart.
                    if (currentBGM != beforeBGM)    // BGMが変わったときだけ再生し直す
                    {
                        beforeBGM = currentBGM;

                        // The old stream is disposed before the new one is made, and also when the
                        // new track is null, which leaves silence.
                        if (streamBGM != null) streamBGM.Dispose();

                        //次のBGMファイルを読み込んで再生
                        if (currentBGM != null)
                        {
                            streamBGM = new TwinTail.StreamVoice(device, BGMDirectory + currentBGM.Filepath);
                            streamBGM.LoopType = TwinTail.LoopType.Loop;
                            streamBGM.LoopBegin = currentBGM.LoopStart;
                            // The 0–100 volume is scaled to 0.0–1.0, so 60 becomes 0.6.
                            streamBGM.Volume = 0.01f * BGMVolume;
                            streamBGM.Start();
                        }
                    }
                    break;

                case UM_PLAYSEATTACK:
                    // Throws KeyNotFoundException if the sound was not loaded by LoadSoundEffects.
                    seDictionary["attack.wav"].Start();
                    break;

                case UM_PLAYSEDAMAGE:
                    seDictionary["damage.wav"].Start();
                    break;

                case UM_PLAYSEJUMP:
                    seDictionary["jump.wav"].Start();
                    break;
                                  
                case UM_PLAYSECRUSH:
                    seDictionary["crush.wav"].Start();
                    break;

                case UM_PLAYSEOBTAIN:
                    seDictionary["obtain.wav"].Start();
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// 実行中に音量パラメータが変わった際に、BGMの音量を変更します。
        /// </summary>
        public static void SetBGMVolume() { streamBGM.Volume = 0.01f * BGMVolume; }

        /// <summary>
        /// 実行中に音量パラメータが変わった際に、SEの音量を変更します。
        /// </summary>
        public static void SetSEVolume()
        {
            // Applies the current SEVolume to every loaded voice, with the same scaling used at
            // load.
            foreach (TwinTail.SoundVoice seVoice in seDictionary.Values)
            {
                seVoice.Volume = 0.01f * SEVolume;
            }
        }

        public static int Loop { get { return loop; } }
		/// <summary>
		/// UpdateScreen reads the static field on every update, so an instance set here is the one
		/// updated next; Buffer, FpsManager and KeyManager were assigned only to the instance
		/// present when the thread started.
		/// </summary>
		public static SceneManager SceneManager { get { return sceneManager; } set { sceneManager = value; } }
		public static byte[] HerbFlags { get { return herbFlags; } set { herbFlags = value; } }
		public static int[] NumHerbs { get { return numHerbs; } set { numHerbs = value; } }
        public static IntPtr WindowHandle { get { return windowHandle; } }

		public static Dictionary<int, HitBitmap> JockoHitBitmaps { get { return jockoHitBitmaps; } set { jockoHitBitmaps = value; } }
		public static Dictionary<ItemType, Dictionary<int, HitBitmap>> ItemHitBitmaps { get { return itemHitBitmaps; } set { itemHitBitmaps = value; } }
		public static Dictionary<ShotType, Dictionary<int, HitBitmap>> ShotHitBitmaps { get { return shotHitBitmaps; } set { shotHitBitmaps = value; } }
		public static Dictionary<int, Bitmap> Textures { get { return textures; } }

		/// <summary>
		/// Null until LoadSystemGraphics runs during Initialize.
		/// </summary>
		public static Bitmap HeartBitmap;
		public static Bitmap FlaskBitmap;
		public static Bitmap HerbBitmap;
		public static Bitmap BlackoutBitmap;
    }

    /// <summary>
    /// マップタイルを管理するクラスです。このクラス内では固有の座標系を使用します。
	/// 
	/// 画像の読込はBaseのLoadTextures()内で行われています。
    /// </summary>
    class Tilemap
    {
        /// <summary>
        /// width comes from the first row only, so every map row is expected to have the same
        /// number of cells.
        /// </summary>
        int width, height;       // マップのマス目の横数・縦数

        /// <summary>
        /// These lists belong to the caller, and LoadTilemapData only appends to them.
        /// </summary>
        List<Enemy> enemies;     // マップ上の敵
        List<Item> items;        // マップ上のアイテム
        List<Portal> portals;    // ステージ遷移を行う場所

        // 例えば、x=3, y=4の場合、tiles[4][3]とすれば参照できる
        List<List<int>> tiles = new List<List<int>>();

        public Tilemap(string stageName, List<Enemy> enemies, List<Item> items, List<Portal> portals)
        {
            this.enemies = enemies;
            this.items = items;
            this.portals = portals;

            // The whole map is parsed here, so the caller's lists are filled as soon as the
            // constructor returns.
            LoadTilemapData(stageName);
        }

        /// <summary>
        /// マップ情報を読み込みます。
        /// </summary>
        void LoadTilemapData(string stageName)
        {
            using (StreamReader sr = new StreamReader(Base.MapDirectory + stageName + ".txt"))
            {
                int i = 0;
                // The scene must already be registered under the map's name, because it is passed
                // to every enemy built below.
                StageScene stageScene = (StageScene)Base.SceneManager[stageName];
                while (!sr.EndOfStream)
                {
                    string line = sr.ReadLine();
                    // Cells are split by commas and trimmed; an empty cell, such as one left by a
                    // trailing comma, throws IndexOutOfRangeException at word[0].
                    string[] words = line.Split(',');
                    string word;
                    List<int> row = new List<int>();
                    int j = 0;
                    foreach (string elem in words)
                    {
                        word = elem.Trim();
                        // A letter cell records a tile number for the cell and may add an item,
                        // portal or enemy at column j, row i; any other cell is parsed as a tile
                        // number.
                        switch (word[0])    // 先頭の文字でマスの種類を判別する
                        {
                            case 'F':    // フラスコ
                                row.Add(0);
                                items.Add(new Flask(j, i));
                                break;
                            case 'I':    // ハーブ
                                // "I" alone makes Herb(j, i, 7); "I2" makes Herb(j, i, 2). Both
                                // leave tile 0.
                                if(word.Length == 1)
                                {
                                    row.Add(0);
                                    items.Add(new Herb(j, i, 7));
                                    break;
                                }
                                items.Add(new Herb(j, i, int.Parse(word.Substring(1))));
                                row.Add(0);
                                break;
                            case 'P':    // ポーション
                                row.Add(0);
                                items.Add(new Potion(j, i));
                                break;
                            case 'D':    // ワープポイント
                                // A bare "D" becomes tile 74 with no portal.
                                if(word.Length == 1)    // セーブポイント
                                {
                                    row.Add(74);
                                    break;
                                }
                                // Characters 0 to 2 are skipped and the rest is split on '-':
                                // "Ds_cave1-4-10" gives a StageEntrancePortal to "cave1" with 4
                                // and 10, on tile 56. A stage name containing '-' would split
                                // wrongly, and an unknown kind letter adds no tile, so the cells
                                // after it in the row shift one column left.
                                string[] movs = word.Substring(3).Split('-');
                                switch (word[1])
                                {
                                    case 's':    // ステージ入口
                                        row.Add(56);
                                        portals.Add(new StageEntrancePortal(j, i, movs[0], int.Parse(movs[1]), int.Parse(movs[2])));
                                        break;
                                    case 'i':    // ステージ間
                                        row.Add(74);
                                        portals.Add(new InterstagePortal(j, i, movs[0], int.Parse(movs[1]), int.Parse(movs[2])));
                                        break;
                                    case 'c':    // 洞窟入口
                                        row.Add(47);
                                        portals.Add(new CaveEntrancePortal(j, i, movs[0], int.Parse(movs[1]), int.Parse(movs[2])));
                                        break;
                                    case 'l':    // 見えない左向きのポータル
                                        row.Add(0);
                                        portals.Add(new VirtualLeftwardPortal(j, i, movs[0], int.Parse(movs[1]), int.Parse(movs[2])));
                                        break;
                                    case 'r':    // 見えない右向きのポータル
                                        row.Add(0);
                                        portals.Add(new VirtualRightwardPortal(j, i, movs[0], int.Parse(movs[1]), int.Parse(movs[2])));
                                        break;
                                }
                                break;
                            case 'E':    // 敵
                                // Ids are compared as strings, so "01" does not match "1" and
                                // falls to the default branch: tile 0 and no enemy.
                                string enemyID = word.Substring(1);
                                switch (enemyID)
                                {
                                    case "1":    // 植物
                                        row.Add(0);
                                        enemies.Add(new Plant(j, i, stageScene));
                                        break;
                                    case "2":    // 熊
                                        row.Add(0);
                                        enemies.Add(new Bear(j, i, stageScene));
                                        break;
                                    case "3":    // コウモリ
                                        row.Add(0);
                                        enemies.Add(new Bat(j, i, stageScene));
                                        break;
                                    case "4":    // 炎
                                        row.Add(0);
                                        enemies.Add(new Fire(j, i, stageScene));
                                        break;
                                    case "5":    // 大きな植物
                                        row.Add(0);
                                        // BigPlant is placed one row above its cell.
                                        enemies.Add(new BigPlant(j, i - 1, stageScene));
                                        break;
                                    case "6":    // 幽霊
                                        row.Add(0);
                                        enemies.Add(new Ghost(j, i, stageScene));
                                        break;
                                    case "7":    // 赤いコウモリ
                                        row.Add(0);
                                        enemies.Add(new RedBat(j, i, stageScene));
                                        break;
                                    case "12":   // 赤い幽霊
                                        row.Add(0);
                                        enemies.Add(new RedGhost(j, i, stageScene));
                                        break;
                                    case "99":   // ボス
                                        row.Add(0);
                                        enemies.Add(new Boss(j, i, stageScene));
                                        break;
                                    default:
                                        row.Add(0);
                                        break;
                                }
                                break;
                            case 'L':    // 攻撃で壊せるマス
                                // Tile 76 is breakable: CheckAttack turns it into -1, and
                                // Initialize turns it back into 76.
                                row.Add(76);
                                break;
                            case 'G':
                            case 'H':
                            case 'J':
                            case 'K':
                                row.Add(int.Parse(word));
                                break;
                            default:
                                // Plain numbers are stored as they are, for example "12" becomes
                                // tile 12; int.Parse throws FormatException on any other text.
                                row.Add(int.Parse(word));
                                break;
                        }
                        j++;
                    }
                    tiles.Add(row);
                    i++;
                }
            }

            // An empty map file leaves tiles empty, and tiles[0] then throws
            // ArgumentOutOfRangeException.
            width = tiles[0].Count();
            height = tiles.Count();
        }

		/// <summary>
		/// マップを描画します。
		/// </summary>
		/// <param name="graphics">グラフィックオブジェクト</param>
		/// <param name="dx">伝達座標系上のx座標（左上）</param>
		/// <param name="dy">伝達座標系上のy座標（左上）</param>
		/// <param name="sx">固有座標系上のx座標（左上）</param>
		/// <param name="sy">固有座標系上のy座標（左上）</param>
		public void Draw(Graphics graphics, int dx, int dy, int sx, int sy)
		{
			// Finds the visible tile range. With dx = -100 and sx = 0: xMin = max(0, 100 / 24) = 4
			// and xMax = (100 + 639) / 24 = 30, so columns 4 to 30 are drawn and column 4 starts
			// at pixel -4. The upper ends are not clamped to Width and Height, so the view must
			// lie inside the map or tiles[y][x] throws.
			int xMin = Math.Max(0, -dx / Base.TileWidth + sx);
			int xMax = (-dx + Base.ScreenWidth - 1) / Base.TileWidth + sx;
			int yMin = Math.Max(0, -dy / Base.TileHeight + sy);
			int yMax = (-dy + Base.ScreenHeight - 1) / Base.TileHeight + sy;

            for (int x = xMin; x <= xMax; x++)
			{
				for (int y = yMin; y <= yMax; y++)
				{
                    // Rows are indexed first; a tile number with no loaded image, such as -1 after
                    // breaking, draws nothing.
                    int tileValue = tiles[y][x];
                    if (Base.Textures.ContainsKey(tileValue))
                    {
                        graphics.DrawImage(Base.Textures[tileValue], x * Base.TileWidth + dx,
                            y * Base.TileHeight + dy);
                    }
				}
			}
		}

		public bool Contains(int x, int y)
		{
			return (x >= 0 && x < Width && y >= 0 && y < Height);
		}

		/// <summary>
		/// そのマスが壁かどうかを判定します。
		/// </summary>
		/// <param name="x">x座標</param>
		/// <param name="y">y座標</param>
		/// <returns>壁かどうか</returns>
		public bool IsWall(int x, int y)
		{
			// Beyond the left or right edge counts as wall, while above or below the map counts as
			// open, so x = -1 is solid and y = -1 is not.
			if(x < 0 || x >= Width) return true;
			if(y < 0 || y >= Height) return false;
            // Passable tiles are 0 and below (including broken -1), 10–38, 47–75 (which include
            // the portal tiles 47, 56 and 74), and 77; every other number, including breakable 76,
            // is solid.
            if (tiles[y][x] <= 0 || (tiles[y][x] >= 10 && tiles[y][x] <= 38) 
                || (tiles[y][x] >= 47 && tiles[y][x] <= 75) || tiles[y][x] == 77)
                return false;
            return true;
		}

        /// <summary>
        /// 指定範囲内の壊せるマスを壊し、壊したかどうかを返します。
        /// </summary>
        public bool CheckAttack(int xMin, int yMin, int xMax, int yMax)
        {
            // Scans the inclusive rectangle, skips cells outside the map, and turns each tile 76
            // into -1; the result is true if at least one tile broke.
            bool isHit = false;
            for (int x = xMin; x <= xMax; x++)
            {
                for (int y = yMin; y <= yMax; y++)
                {
                    if (Contains(x, y) && tiles[y][x] == 76)
                    {
                        tiles[y][x] = -1;
                        isHit = true;
                    }
                }
            }

            return isHit;
        }

		/// <summary>
		/// マップを初期化します。
		/// </summary>
		public void Initialize()
		{
            // Restores broken tiles from -1 to 76 and clears tile 78 to 0, so a map entered again
            // starts in its loaded state.
            for (int x = 0; x < width; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    if (tiles[y][x] == -1)
                        tiles[y][x] = 76;
                    if(tiles[y][x] == 78)
                        tiles[y][x] = 0;
                }
            }
		}

        /// <summary>
        /// No bounds check: y selects the row and x the column, and an index outside the map throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public void Overwrite(int x, int y, int id)
        {
            tiles[y][x] = id;
        }
       
        public int Width { get { return width; } }
        public int Height { get { return height; } }
    }
}
