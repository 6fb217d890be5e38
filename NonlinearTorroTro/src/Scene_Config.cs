/*
 * Runs the settings screen: each Update paints the background, draws the volume bars, the FPS
 * choice, the key bindings and the cursors, then reads input. Input has three levels held in
 * isInMenu and isInKeyConfig: the outer list, the chosen row's controls, and key capture, where
 * the next fresh key press becomes a binding. Settings sit in Base's static fields and change at
 * once. The exit row writes them to Base.ConfigDataFile before switching to the title scene.
 */
using System;

using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;

using System.Windows.Forms;
using System.IO;

namespace Nonlinear.TorroTro
{
    /// <summary>
    /// Order must match yOuterCommands, because outerCursorIndex is cast straight to this enum and
    /// also indexes that array for its row's y.
    /// </summary>
    enum ConfigIndex
    {
        AdjustBGM,
        AdjustSE,
        SwitchFPS,
        AdjustKeys,
        Reset,
        Exit
    }
    /// <summary>
    /// Values double as KeyAssignmentList indices and as row offsets under the key settings
    /// heading; Exit is the confirm row with no binding, so it must stay last.
    /// </summary>
    enum KeyConfigIndex
    {
        Dash,
        Jump,
        Attack,
        Shoot,
        ParabolicShoot,
        MoveLeft,
        MoveRight,
        Enter,
        Pause,
        Exit
    }
    class ConfigScene : Scene
    {
        // ----定数マクロ群----
        private const int X_VOLUME_BAR = 260;
        private const int X_INNER_COMMAND = 260;
        private const int X_RIGHTMOST = 560;
        private const int X_OUTER_COMMAND = 80;
        /// <summary>
        /// Each of the 100 volume steps moves the knob 300 / 100 = 3 px.
        /// </summary>
        private const int LENGTH_VOLUME_BAR = 300;
        /// <summary>
        /// Key row i sits at yOuterCommands[3] + 3 + 25 * i, so Dash is at 139 and Pause (i = 8) is
        /// at 339.
        /// </summary>
        private const int KEY_CONFIG_INTERVAL = 25;
        private const int NUM_OUTERCOMMAND = 6;
        private const int NUM_INNERCOMMAND = 10;
        // ===================

        // ----Dictionary群----
        private int[] yOuterCommands = { 16, 56, 96, 136, 391, 431 };   // 各Commandの垂直座標ならびに描画座標を入れる．
                                                                        // ===================

        // ----フォント設定----
        private readonly Font OuterCommandFont = new Font("", 18f);    // Commandフォント
        private readonly Font InnerCommandFont = new Font("", 14f);    // Commandフォント
        private readonly Font NotationFont = new Font("", 9f);    // 補足説明用フォント
                                                                  // ===================

        // ---文字列描画位置の設定---
        private readonly StringFormat LeftFormat = new StringFormat { Alignment = StringAlignment.Near };
        private readonly StringFormat RightFormat = new StringFormat { Alignment = StringAlignment.Far };
        // =======================

        private bool isInMenu;
        /// <summary>
        /// Both false means the outer list is active; isInMenu alone means the selected row's
        /// controls are active; isInKeyConfig as well means the screen is waiting for a key to bind
        /// to the inner row.
        /// </summary>
        private bool isInKeyConfig;
        private int outerCursorIndex;
        private int innerCursorIndex;
        private static Brush mySkyBlueBrush = new SolidBrush(Color.FromArgb(180, 190, 255));  // 空色

        public ConfigScene(BGM defaultBGM) : base(defaultBGM) { }
        /// <summary>
        /// Drawing precedes ReadKey, so a change made by a key shows in the next frame's drawing.
        /// </summary>
        public override void Update()    // 動作処理（メインループでこれを呼び出す）
        {
            DrawBackground();
            DrawData();
            ReadKey();
        }
        /// <summary>
        /// The jocko position is ignored; each entry starts at the top of the outer list with
        /// nothing open.
        /// </summary>
        public override void Start(int jockoX, int jockoY)    // 画面開始時
        {
            isInMenu = false;
            isInKeyConfig = false;
            outerCursorIndex = 0;
            innerCursorIndex = 0;
        }
        public override void Finish()  // 画面終了時
        {

        }
        private void DrawBackground()  // 背景描画
        {
            buffer.FillRectangle(mySkyBlueBrush, 0, 0, Base.ScreenWidth, Base.ScreenHeight);
        }
        private void DrawData()  // 各パラメータ描画
        {
            {   // BGM音量描画
                buffer.DrawString("BGM音量", OuterCommandFont, Brushes.White, X_OUTER_COMMAND, yOuterCommands[0], LeftFormat);
                buffer.FillRectangle(Brushes.LightGray, X_VOLUME_BAR, yOuterCommands[0] + 9, LENGTH_VOLUME_BAR, 10);
                // The knob is 10 px wide and offset by -5 to centre on the value: volume 50 puts
                // its left edge at 260 + 150 - 5 = 405.
                buffer.FillRectangle(Brushes.Gray, X_VOLUME_BAR + Base.BGMVolume * LENGTH_VOLUME_BAR / 100 - 5, yOuterCommands[0], 10, 28);
            }
            {   // SE音量描画
                buffer.DrawString("SE音量", OuterCommandFont, Brushes.White, X_OUTER_COMMAND, yOuterCommands[1], LeftFormat);
                buffer.FillRectangle(Brushes.LightGray, X_VOLUME_BAR, yOuterCommands[1] + 9, LENGTH_VOLUME_BAR, 10);
                buffer.FillRectangle(Brushes.Gray, X_VOLUME_BAR + Base.SEVolume * LENGTH_VOLUME_BAR / 100 - 5, yOuterCommands[1], 10, 28);
            }
            {     // FPS表示
                buffer.DrawString("FPS", OuterCommandFont, Brushes.White, X_OUTER_COMMAND, yOuterCommands[2], LeftFormat);
                buffer.DrawString("60FPS", InnerCommandFont, Base.FPSFlag == 1 ? Brushes.White : Brushes.Gray, 280, yOuterCommands[2] + 2, LeftFormat);
                buffer.DrawString("30FPS", InnerCommandFont, Base.FPSFlag == 2 ? Brushes.White : Brushes.Gray, 380, yOuterCommands[2] + 2, LeftFormat);
                buffer.DrawString("20FPS", InnerCommandFont, Base.FPSFlag == 3 ? Brushes.White : Brushes.Gray, 480, yOuterCommands[2] + 2, LeftFormat);
                // Arrow x = 252 + 100 * (FPSFlag - 1), giving 252, 352 or 452, which is 28 px left
                // of the chosen label.
                if (isInMenu && outerCursorIndex == (int)ConfigIndex.SwitchFPS) buffer.DrawString("→", InnerCommandFont, Brushes.White, 252 + 100 * (Base.FPSFlag - 1), yOuterCommands[2] + 2);
            }
            {     // キー設定
                buffer.DrawString("キー設定", OuterCommandFont, Brushes.White, X_OUTER_COMMAND, yOuterCommands[3], LeftFormat);
                DrawKeyConfig("ダッシュ", KeyConfigIndex.Dash);
                DrawKeyConfig("ジャンプ", KeyConfigIndex.Jump);
                DrawKeyConfig("物理攻撃", KeyConfigIndex.Attack);
                DrawKeyConfig("フラスコ(直線)", KeyConfigIndex.Shoot);
                buffer.DrawString("フラスコ(放物線)", InnerCommandFont, Brushes.White, X_INNER_COMMAND, yOuterCommands[3] + 3 + KEY_CONFIG_INTERVAL * 4, LeftFormat);
                // The parabolic row skips DrawKeyConfig and shows its binding after the
                // straight-shot key, with no capture underline.
                buffer.DrawString("( " + Base.KeyAssignmentList[(int)KeyConfigIndex.Shoot] + " + ) " + Base.KeyAssignmentList[(int)KeyConfigIndex.ParabolicShoot], InnerCommandFont, Brushes.White, X_RIGHTMOST, yOuterCommands[3] + 3 + KEY_CONFIG_INTERVAL * 4, RightFormat);
                DrawKeyConfig("移動(左)", KeyConfigIndex.MoveLeft);
                DrawKeyConfig("移動(右)", KeyConfigIndex.MoveRight);
                DrawKeyConfig("扉に入る", KeyConfigIndex.Enter);
                DrawKeyConfig("ポーズ", KeyConfigIndex.Pause);
                buffer.DrawString("決定", InnerCommandFont, Brushes.White, X_INNER_COMMAND, yOuterCommands[3] + 3 + KEY_CONFIG_INTERVAL * 9, LeftFormat);
            }
            buffer.DrawString("リセット", OuterCommandFont, Brushes.White, X_OUTER_COMMAND, yOuterCommands[4], LeftFormat);
            buffer.DrawString("タイトルへ", OuterCommandFont, Brushes.White, X_OUTER_COMMAND, yOuterCommands[5], LeftFormat);
            // カーソル
            buffer.DrawString("→", OuterCommandFont, isInMenu ? Brushes.Gray : Brushes.White, 48, yOuterCommands[outerCursorIndex]);
            // The inner arrow shows only while the key row is open, and it turns grey during
            // capture.
            if (isInMenu && outerCursorIndex == (int)ConfigIndex.AdjustKeys) buffer.DrawString("→", InnerCommandFont, isInKeyConfig ? Brushes.Gray : Brushes.White, 228, yOuterCommands[3] + 3 + KEY_CONFIG_INTERVAL * innerCursorIndex);
            {   // Notation描画
                buffer.DrawString("エンターキー:決定", NotationFont, Brushes.White, 440, 430);
                buffer.DrawString("↑・↓・←・→キー:カーソル移動", NotationFont, Brushes.White, 440, 445);
            }
        }

        /// <summary>
        /// Draws the label on the left and the bound key right-aligned at X_RIGHTMOST. While this
        /// row is being captured, an underline replaces the key and blinks, shown when Base.Loop %
        /// 60 is 30 to 59.
        /// </summary>
        private void DrawKeyConfig(string str, KeyConfigIndex index)
        {
            buffer.DrawString(str, InnerCommandFont, Brushes.White, X_INNER_COMMAND, yOuterCommands[3] + 3 + KEY_CONFIG_INTERVAL * (int)index, LeftFormat);
            if (isInKeyConfig && innerCursorIndex == (int)index)
            {
                if (Base.Loop % 60 >= 30) buffer.DrawString("_______", InnerCommandFont, Brushes.White, X_RIGHTMOST, yOuterCommands[3] + 3 + KEY_CONFIG_INTERVAL * (int)index, RightFormat);
            }
            else buffer.DrawString(Base.KeyAssignmentList[(int)index].ToString(), InnerCommandFont, Brushes.White, X_RIGHTMOST, yOuterCommands[3] + 3 + KEY_CONFIG_INTERVAL * (int)index, RightFormat);
        }

        /// <summary>
        /// Each level tests keys in an else-if chain, so at most one action runs per frame;
        /// KeyPressedOnce stops a held key from repeating.
        /// </summary>
        private void ReadKey()            // キー読み取り処理
        {
            if (!isInKeyConfig)
            {
                if (!isInMenu)
                {
                    // Adding NUM_OUTERCOMMAND before subtracting keeps the operand non-negative,
                    // because C# % keeps the sign: Up at row 0 gives (0 + 6 - 1) % 6 = 5.
                    if (keyManager.KeyPressedOnce(Keys.Up)) outerCursorIndex = (outerCursorIndex + NUM_OUTERCOMMAND - 1) % NUM_OUTERCOMMAND;
                    else if (keyManager.KeyPressedOnce(Keys.Down)) outerCursorIndex = (outerCursorIndex + NUM_OUTERCOMMAND + 1) % NUM_OUTERCOMMAND;
                    else if (keyManager.KeyPressedOnce(Keys.Return))  // 決定時
                    {
                        switch ((ConfigIndex)outerCursorIndex)
                        {
                            case ConfigIndex.Reset:
                                // Reset stays at the outer level and reruns the volume setters, so
                                // the restored volumes go through them.
                                Base.InitializeConfig();
                                Base.SetBGMVolume();
                                Base.SetSEVolume();
                                break;
                            case ConfigIndex.Exit:
                                // Settings are written before the transition, so changes made here
                                // are stored.
                                SaveConfig();
                                sceneManager.ExecuteTransition("title", -1, -1);
                                break;
                            default:
                                isInMenu = true;
                                break;
                        }
                    }
                    // ================
                }
                else
                {
                    switch ((ConfigIndex)outerCursorIndex)
                    {
                        case ConfigIndex.AdjustBGM:
                            // KeyPressed(key, 2, 10, 1) is true at timeCount 0 and 1, then at 12,
                            // 14, 16 and so on. A press therefore steps the volume twice, and
                            // holding the key repeats the step every other frame.
                            if (keyManager.KeyPressed(Keys.Left, 2, 10, 1))
                            {
                                // The step is 0 at the limit, which keeps the value in 0 to 100;
                                // the increase below does the same at 100.
                                Base.BGMVolume -= (byte)(Base.BGMVolume > 0 ? 1 : 0);
                                Base.SetBGMVolume();
                            }
                            else if (keyManager.KeyPressed(Keys.Right, 2, 10, 1))
                            {
                                Base.BGMVolume += (byte)(Base.BGMVolume < 100 ? 1 : 0);
                                Base.SetBGMVolume();
                            }
                            else if (keyManager.KeyPressedOnce(Keys.Return)) isInMenu = false;
                            break;
                        case ConfigIndex.AdjustSE:
                            if (keyManager.KeyPressed(Keys.Left, 2, 10, 1))
                            {
                                Base.SEVolume -= (byte)(Base.SEVolume > 0 ? 1 : 0);
                                Base.SetSEVolume();
                                // PostMessage only queues Base.UM_PLAYSEJUMP to the window, once
                                // per SE step.
                                Base.PostMessage(Base.WindowHandle, Base.UM_PLAYSEJUMP, IntPtr.Zero, IntPtr.Zero);
                            }
                            else if (keyManager.KeyPressed(Keys.Right, 2, 10, 1))
                            {
                                Base.SEVolume += (byte)(Base.SEVolume < 100 ? 1 : 0);
                                Base.SetSEVolume();
                                Base.PostMessage(Base.WindowHandle, Base.UM_PLAYSEJUMP, IntPtr.Zero, IntPtr.Zero);
                            }
                            else if (keyManager.KeyPressedOnce(Keys.Return)) isInMenu = false;
                            break;
                        case ConfigIndex.SwitchFPS:
                            if (keyManager.KeyPressedOnce(Keys.Left))
                            {
                                Base.FPSFlag--;
                                // Left cycles 3 → 2 → 1 → 3 and Right uses FPSFlag % 3 + 1 for 1 →
                                // 2 → 3 → 1, so the flag stays in 1 to 3.
                                if (Base.FPSFlag == 0) Base.FPSFlag = 3;
                            }
                            else if (keyManager.KeyPressedOnce(Keys.Right)) Base.FPSFlag = Base.FPSFlag % 3 + 1;
                            else if (keyManager.KeyPressedOnce(Keys.Return)) isInMenu = false;
                            break;
                        case ConfigIndex.AdjustKeys:
                            if (keyManager.KeyPressedOnce(Keys.Up)) innerCursorIndex = (innerCursorIndex + NUM_INNERCOMMAND - 1) % NUM_INNERCOMMAND;
                            else if (keyManager.KeyPressedOnce(Keys.Down)) innerCursorIndex = (innerCursorIndex + NUM_INNERCOMMAND + 1) % NUM_INNERCOMMAND;
                            else if (innerCursorIndex == (int)KeyConfigIndex.Exit)
                            {
                                if (keyManager.KeyPressedOnce(Keys.Return)) isInMenu = false;
                            }
                            else if (keyManager.KeyPressedOnce(Keys.Return))
                            {
                                isInKeyConfig = true;
                                // Clearing LastPressedKey makes capture wait for a new press. The
                                // Return that opened capture is still held, and OnKeyDown sets
                                // LastPressedKey again only after a release and a fresh press.
                                keyManager.LastPressedKey = Keys.None;
                            }
                            break;
                    }
                }
            }
            else  // キー設定がされているときは鍵盤を代わりに読み取る
            {
                if (keyManager.LastPressedKey != Keys.None)
                {
                    // Without this, the same Return press would pass KeyPressedOnce(Return) on the
                    // next frame and reopen capture for this row.
                    if (keyManager.LastPressedKey == Keys.Return) keyManager.InvalidateKey(Keys.Return);   // エンターキーは無効化する
                    // innerCursorIndex is 0 to 8 here, because the confirm row never enters
                    // capture.
                    Base.KeyAssignmentList[innerCursorIndex] = keyManager.LastPressedKey;
                    isInKeyConfig = false;
                }
            }
        }
        private void SaveConfig()  // 設定保存
        {
            // Layout: BGM volume, SE volume and FPSFlag in Base's field types, then nine Int32 key
            // codes, Dash to Pause in KeyConfigIndex order; loading must read the same order and
            // types.
            using (BinaryWriter writer = new BinaryWriter(File.OpenWrite(Base.ConfigDataFile)))
            {
                writer.Write(Base.BGMVolume);
                writer.Write(Base.SEVolume);
                writer.Write(Base.FPSFlag);
                for (int i = 0; i <= (int)KeyConfigIndex.Pause; i++) writer.Write((int)Base.KeyAssignmentList[i]);
            }
        }
    }
}
