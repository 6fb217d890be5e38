/*
 * Tracks key state from OnKeyDown and OnKeyUp events and answers frame-based queries from scene
 * code. Each key has a held flag, the Base.Loop frame its press began (null once released) and a
 * one-shot lock. KeyPressed turns the elapsed frames into hold or auto-repeat results.
 * KeyPressedOnce reports a press once, until the key is released, and reports nothing after
 * InvalidateKey. LastPressedKey records the latest fresh press.
 */
using System.Collections.Generic;

using System.Windows.Forms;

namespace Nonlinear.TorroTro
{
    class KeyManager  // キー入力を管理するクラス
    {
        // ---キー登録データ---
        private Dictionary<Keys, bool> keyData = new Dictionary<Keys, bool>();  // そのキーは実際は押されてないが，apidにより検知される場合があるので，trueかfalseかをKeyDataで管理している．
        private Dictionary<Keys, int?> keyTimeData = new Dictionary<Keys, int?>();  // そのキーを押した時間を記録する．

        // ---キーの1度押し判定時の各キーの無効化---
        private Dictionary<Keys, bool> keyInvalidationData = new Dictionary<Keys, bool>();  // 1度押しを認識した場合，キーを離すまでは無効化する．
        // =========================

        // ---最終入力キー取得---
        public Keys LastPressedKey { get; set; }  // 最後に押されたキー（外部から書き換えられるので，privateにしない．）
        // =====================

        public void OnKeyDown(Keys key) {       // キーを押したときの処理
            if (!keyInvalidationData.ContainsKey(key)) keyInvalidationData[key] = false;  // keysに登録されていないキー（主にエンターキー）であっても，invalidating可能にする．
            // Auto-repeated key-down events while the key is held find a non-null time and are
            // skipped, so the start frame and LastPressedKey come only from the first press.
            if (!keyTimeData.ContainsKey(key) || (keyTimeData[key] == null))  // keysに存在しないキーの場合，または実際押されていないキーの場合，キー押下時処理を行う．
            {   //──キー押下時処理────
                keyData[key] = true;                // かならずtrueにする．
                keyTimeData[key] = Base.Loop;       // そのキーを押したフレームを記録
                LastPressedKey = key;
                // ==================
            }
        }
        public void OnKeyUp(Keys key)       // キーを離したときの処理
        {   //──キー押下後処理────
            keyData[key] = false;               // falseに変更する．
            {   //──キー無効化の解消──
                keyInvalidationData[key] = false;   // キー無効化解除（主にエンターキー）
                // ==================
                //──キー押下時間記録解除──
                keyTimeData[key] = null;   // 次に押したときに押下時間を記録し直せるようにする．
                // ==================
            }
        }
        /// <summary>
        /// With only duration, true for the first duration frames of the press. With delay as well,
        /// also true from frame duration + delay onward, every interval + 1 frames; e.g. (2, 10, 1)
        /// gives frames 0, 1, 12, 14, 16 and so on.
        /// </summary>
        public bool KeyPressed(Keys key, int? duration = null, int? delay = null, int interval = 0)   // キー入力読み取り機能
        {
            // nullの場合は，制限無し．
            if (!keyTimeData.ContainsKey(key) || !keyData[key]) return false;  // そもそも押されていないか，実際押されていない場合は，falseを返す
            if (duration == null) return true;      // durationの指定がない（＝時間制限がない）場合は，trueを返す．
            int timeCount = Base.Loop - keyTimeData[key].Value;
            if (delay == null)  // 持続時間のみ（delayを省略した場合，かつdurationが入っている場合）
            {
                return timeCount < duration;  // durationの時間だけ持続してtrueとして取得する．
            }
            else  // 開始時間あり．
            {
                if ((timeCount >= duration + delay) && ((timeCount - duration - delay) % (interval + 1) == 0))
                {   // durationとdelayの時間以上経過している状態で，制御間隔時間の条件を満たしている場合
                    return true;             // delay時間経過した後，interval間隔でtrue判定をする．
                }
                else
                {
                    return timeCount < duration;
                }
            }
        }
        public bool KeyPressedOnce(Keys key)     // 1度押し認識機能
        {
            if (!keyTimeData.ContainsKey(key) || !keyData[key] || keyInvalidationData[key]) return false;      // そもそも押されていないか，実際は押されていないか，無効化されている場合，falseを返す．
            // The lock is cleared by OnKeyUp, so the key reports true once per press.
            keyInvalidationData[key] = true;    // 1度押されたキーは無効化状態にする．
            return true;
        }
        public void InvalidateKey(Keys key) => keyInvalidationData[key] = true;  // 無効化機能（主にエンターキー無効化）
    }
}
