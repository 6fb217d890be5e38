/*
 * Stores an ActionMethod delegate with four float arguments fixed at construction, so Act can
 * repeat the same call whenever it is invoked.
 */
namespace Nonlinear.TorroTro
{
    class Motion   // 動きの設定
    {
        private readonly ActionMethod actionMethod;  // 動きを定めたメソッドを格納するメソッド変数
        private readonly float p0, p1, p2, p3;  // メソッドへの引数．

        public Motion(ActionMethod actionMethod, float p0 = 0, float p1 = 0, float p2 = 0, float p3 = 0)
        {
            this.actionMethod = actionMethod;  // インスタンス生成時にメソッド変数への代入を義務化
            this.p0 = p0;  // 0で初期化
            this.p1 = p1;
            this.p2 = p2;
            this.p3 = p3;
        }

        public ActionMethod ActionMethod => actionMethod;

        /// <summary>
        /// Arguments left out of the constructor are passed as 0.
        /// </summary>
        public void Act() => actionMethod(p0, p1, p2, p3);   // 引数パターン表の引数入れ（もし要素がなくても，template ActionMethodの引数は(float, float, float, float)であるためつける．）
    }
}
