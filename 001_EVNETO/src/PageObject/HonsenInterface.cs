using System.Collections.Generic;

using Valrolio.Quavirel.Runtime;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.Geometry;


using EVNETO.Common;
using EVNETO.Common.Symbol;

namespace EVNETO.PageObject
{
    /// <summary>
    /// One element of a wire and its links to neighbouring elements. Symbol and wire-number-symbol
    /// access takes the caller's transaction and database, while handles and ids are read without
    /// them.
    /// </summary>
    public interface WireElement
    {
        /// <summary>
        /// 配線シンボル取得
        /// </summary>
        /// <param name="tran"></param>
        /// <param name="db"></param>
        /// <returns></returns>
        Symbol GetSymbol(Transaction tran, Database db);

        /// <summary>
        /// 配線シンボルのシンボルハンドル
        /// </summary>
        string Handle { get; }

        /// <summary>
        /// PageNodeにおけるNodeId
        /// </summary>
        long PageNodeId { get; }

        /// <summary>
        /// 信号記号取得
        /// </summary>
        /// <returns>未取得の場合はnull</returns>
        string GetSignalCode();

        /// <summary>
        /// 配線リンク数を取得
        /// </summary>
        /// <returns></returns>
        int GetLinkCount();

        /// <summary>
        /// リンク配線要素を取得
        /// </summary>
        /// <param name="index">取得インデックス</param>
        /// <returns></returns>
        WireElementLink GetLink(int index);

        /// <summary>
        /// リンク配線要素一覧
        /// </summary>
        /// <returns></returns>
        IEnumerable<WireElementLink> GetLinks();


        /// <summary>
        /// 配線番号設定
        /// </summary>
        /// <param name="wireNo"></param>
        void SetWireNo(string wireNo);

        /// <summary>
        /// 配線番号取得
        /// </summary>
        /// <returns></returns>
        string GetWireNo();


        /// <summary>
        /// 配線番号図記号を設定する
        /// </summary>
        /// <param name="tr">トランザクション</param>
        /// <param name="db">データベース</param>
        /// <param name="wireNoSymbol">配線番号図記号</param>
        /// <returns></returns>
        void SetWireNoSymbol(Transaction tr, Database db, WireNoSymbol wireNoSymbol);

        /// <summary>
        /// 配線番号図記号を取得する
        /// </summary>
        /// <param name="tr">トランザクション</param>
        /// <param name="db">データベース</param>
        /// <returns></returns>
        WireNoSymbol GetWireNoSymbol(Transaction tr, Database db);

        /// <summary>
        /// 配線番号図記号のハンドルを取得する
        /// </summary>
        /// <returns></returns>
        string GetWireNoSymbolHandle();

        /// <summary>
        /// 配線全体の外接矩形を取得する
        /// </summary>
        /// <returns></returns>
        Extents3d GetWireBounds();
    }

    /// <summary>
    /// リンク配線要素インターフェース
    /// </summary>
    public interface WireElementLink
    {
        bool IsDivided();

        int GetLinkIndex();

        /// <summary>
        /// Each link exposes both ends separately: the From point and symbol, then the To point and
        /// symbol.
        /// </summary>
        Point3d GetFromPoint();

        /// <summary>
        /// Needs only a database and no transaction, unlike the symbol getters on WireElement.
        /// </summary>
        CircuitSymbol GetFromCircuitSymbol(Database db);

        Point3d GetToPoint();

        CircuitSymbol GetToCircuitSymbol(Database db);
    }
}
