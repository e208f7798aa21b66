using EVNETO.PageObject;


namespace EVNETO.GUI
{
    /// <summary>
    /// 名称の参照ベースコントロールで使用するインターフェース
    /// </summary>
    public interface IXrefBaseControl
    {
        /// <summary>
        /// IJE.GUI.FormXRefのFormLoadで呼ばれる
        /// </summary>
        /// <param name="form">使用元のフォーム</param>
        /// <param name="target">追加ボタンを押した時に選択されていたページシンボル</param>
        void FormLoad(FormXRef form, PageSymbol target);
    }
}
