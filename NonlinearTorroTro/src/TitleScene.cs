/*
 * Shows the title menu and carries out its four commands: new game, continue from the save file,
 * config and exit. Each Update draws the sky, title, commands, cursor and key hints, then reads
 * Up, Down and Return. Entries in commandNames are drawn in the order of the CursorIndex enum, and
 * that cast is what maps the cursor position to a command.
 */
using System;

using System.Drawing;

using System.Windows.Forms;
using System.IO;

namespace Nonlinear.TorroTro
{
    class TitleScene : Scene
    {
        // ----定数マクロ群----
        private const int X_COMMAND = 260;
        private const int Y_FIRST_COMMAND = 260;
        private const int COMMAND_INTERVAL = 40;
        private const int NUM_COMMAND = 4;
        private const int HOME_X = 2;     // はじめからの開始位置（homeのマス）
        private const int HOME_Y = 14;
        /// <summary>
        /// The standard Windows close-window message; posting it ends the game through the window's
        /// normal close path.
        /// </summary>
        private const uint WM_CLOSE = 0x0010;
        // ===================

        // ----フォント設定----
        private readonly Font TitleFont = new Font("", 32f);    // タイトルフォント
        private readonly Font CommandFont = new Font("", 18f);    // Commandフォント
        private readonly Font NotationFont = new Font("", 9f);    // 補足説明用フォント
        // ===================

        // ---文字列描画位置の設定---
        private readonly StringFormat CenterFormat = new StringFormat { Alignment = StringAlignment.Center };
        // =======================

        private readonly string[] commandNames = { "はじめから", "つづきから", "コンフィグ", "おわる" };   // CursorIndex順
        /// <summary>
        /// A row number from 0 to NUM_COMMAND - 1, cast to CursorIndex when Return is pressed.
        /// </summary>
        private int cursorIndex;
        private static Brush mySkyBlueBrush = new SolidBrush(Color.FromArgb(180, 190, 255));  // 空色

        public TitleScene(BGM defaultBGM) : base(defaultBGM) { }
        public override void Update()    // 動作処理（メインループでこれを呼び出す）
        {
            // Drawing happens before key reading, so a cursor move appears on the next frame.
            DrawBackground();
            DrawData();
            ReadKey();
        }
        public override void Start(int jockoX, int jockoY)    // 画面開始時
        {
            // Each return to the title puts the cursor back on the first command.
            cursorIndex = (int)CursorIndex.Start;
            Base.CurrentBGM = DefaultBGM;
            Base.PostMessage(Base.WindowHandle, Base.UM_MUSICSTART, IntPtr.Zero, IntPtr.Zero);
        }
        public override void Finish()  // 画面終了時
        {

        }
        private void DrawBackground()  // 背景描画
        {
            buffer.FillRectangle(mySkyBlueBrush, 0, 0, Base.ScreenWidth, Base.ScreenHeight);
        }
        private void DrawData()  // タイトルと各Command描画
        {
            // x = 320 together with CenterFormat centres the title horizontally.
            buffer.DrawString(Base.Title, TitleFont, Brushes.White, 320, 100, CenterFormat);
            for (int i = 0; i < NUM_COMMAND; i++)
            {
                buffer.DrawString(commandNames[i], CommandFont, Brushes.White, X_COMMAND, Y_FIRST_COMMAND + COMMAND_INTERVAL * i);
            }
            // カーソル
            buffer.DrawString("→", CommandFont, Brushes.White, X_COMMAND - 32, Y_FIRST_COMMAND + COMMAND_INTERVAL * cursorIndex);
            {   // Notation描画
                buffer.DrawString("エンターキー:決定", NotationFont, Brushes.White, 440, 430);
                buffer.DrawString("↑・↓キー:カーソル移動", NotationFont, Brushes.White, 440, 445);
            }
        }
        private void ReadKey()            // キー読み取り処理
        {
            // Adding NUM_COMMAND before subtracting keeps the value non-negative, so Up from 0
            // gives (0 + 3) % 4 = 3 and wraps to the last command.
            if (keyManager.KeyPressedOnce(Keys.Up)) cursorIndex = (cursorIndex + NUM_COMMAND - 1) % NUM_COMMAND;
            else if (keyManager.KeyPressedOnce(Keys.Down)) cursorIndex = (cursorIndex + 1) % NUM_COMMAND;
            else if (keyManager.KeyPressedOnce(Keys.Return))  // 決定時
            {
                switch ((CursorIndex)cursorIndex)
                {
                    case CursorIndex.Start:
                        Jocko.Instance.Revive();
                        // Fresh arrays clear every stage's herb counts and flags, so all herbs
                        // reappear in a new game.
                        Base.NumHerbs = new int[4];
                        Base.HerbFlags = new byte[4];
                        // A new game always starts at the home stage's fixed tile.
                        sceneManager.ExecuteTransition("home", HOME_X, HOME_Y);
                        break;
                    case CursorIndex.Continue:
                        // Without a save file, Continue does nothing and the title stays.
                        if (File.Exists(Base.SaveDataFile)) LoadSaveData();
                        break;
                    case CursorIndex.Config:
                        // The config scene is given -1, -1 as its position.
                        sceneManager.ExecuteTransition("config", -1, -1);
                        break;
                    case CursorIndex.Exit:
                        Base.PostMessage(Base.WindowHandle, WM_CLOSE, IntPtr.Zero, IntPtr.Zero);
                        break;
                }
            }
        }
        private void LoadSaveData()  // セーブデータから再開
        {
            string stageName;
            int x, y;
            // Four entries each, one per stage, as written by StageScene.Save.
            int[] numHerbs = new int[4];
            byte[] herbFlags = new byte[4];
            // ステージ名、マスの位置、ハーブの所持数4つ、ハーブのフラグ4つの順
            using (BinaryReader br = new BinaryReader(File.OpenRead(Base.SaveDataFile)))
            {
                // Fields are read in the order StageScene.Save writes them.
                stageName = br.ReadString();
                x = br.ReadInt32();
                y = br.ReadInt32();
                for (int i = 0; i < 4; i++) numHerbs[i] = br.ReadInt32();
                for (int i = 0; i < 4; i++) herbFlags[i] = br.ReadByte();
            }
            // The loaded arrays replace the global ones, so the stages hide the herbs recorded as
            // taken.
            Base.NumHerbs = numHerbs;
            Base.HerbFlags = herbFlags;
            Jocko.Instance.Revive();
            // The hero restarts on the save-point tile where he stood to save.
            sceneManager.ExecuteTransition(stageName, x, y);
        }
    }
}
