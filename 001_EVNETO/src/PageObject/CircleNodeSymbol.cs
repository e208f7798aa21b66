/*
 * Creates and reloads a node symbol: a block reference on the NODE layer, inserted from a template
 * drawing at a given point. CreateSymbol makes sure the layer exists and inserts the block with a
 * callback that places it. It then wraps the new ObjectId, saves the XData (app name and version)
 * with AppSave, and reads it back with AppLoad, which also caches the block position. GetPosition
 * returns that cache. SetPosition moves the entity in the drawing but does not touch the cache, so
 * AppLoad must run again before GetPosition reflects the move.
 */
using System;
using EVNETO.PageObject;
using EVNETO.Common.Utility;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.Geometry;
using EVNETO.Common.IJEApp;
using System.IO;
using EVNETO.Common.Symbol;

namespace EVNETO.PageObject
{
    /// <summary>
    /// CircleNodeSymbolクラス
    /// </summary>
    public class CircleNodeSymbol : Symbol
    {
        /// <summary>
        /// レイヤ：NODE
        /// </summary>
        public const string LayerNode = "NODE";

        /// <summary>
        /// 生成用テンプレートファイル(DWG/CircleNode.dwg)
        /// </summary>
        private const string templateDwgPath = @"DWG\CircleNode.dwg";

        /// <summary>
        /// 中心座標
        /// </summary>
        private Point3d _position;

        /// <summary>
        /// CircleNodeSymbolを生成する
        /// </summary>
        public static CircleNodeSymbol CreateSymbol(Transaction tran, Database db, Matrix3d cs, Point3d pos)
        {
            SystemManager.Instance.LOGGER.Info("CircleNodeSymbol生成処理開始");

            // The template path is resolved under the project's template directory.
            var dwgPath = Path.Combine(SystemManager.Instance.ProjectTreeManager.GetTemplateDir(), templateDwgPath);
            var blockName = Path.GetFileNameWithoutExtension(dwgPath);

            // 必要なレイヤを確実に作成
            DwgInfoUtils.CreateLayer(tran, db, LayerNode);

            //シンボル生成処理に渡すコールバック関数を定義
            Action<BlockReference, ObjectId> func = (BlockReference block, ObjectId objId) =>
            {
                // CreateSymbolFromDwg hands the new block reference to this callback, which puts
                // the node's insertion point at pos.
                block.Position = pos;
            };

            ObjectId objectId = DwgInfoUtils.CreateSymbolFromDwg(tran, db, cs, dwgPath, func, true);

            CircleNodeSymbol symbol = new CircleNodeSymbol(objectId);
            // AppSave writes the XData and version first. AppLoad then checks that version and
            // reads the block position into _position, so the returned symbol's GetPosition is
            // already filled.
            symbol.AppSave(tran, db);
            symbol.AppLoad(tran, db);

            SystemManager.Instance.LOGGER.InfoFormat(
                "CircleNodeSymbol生成処理終了 : handle={0}"
                , symbol.Handle
                );

            return symbol;
        }


        //
        // コンストラクタ
        //

        /// <summary>
        /// DBのデータから再構築する
        /// </summary>
        public CircleNodeSymbol()
            : base()
        {
        }

        /// <summary>
        ///新規生成する
        /// </summary>
        public CircleNodeSymbol(ObjectId objId)
            : base(objId)
        {
        }

        /// <summary>
        /// Handle文字列よりDBのデータから再構築する
        /// </summary>
        public CircleNodeSymbol(string handle)
            : base(handle)
        {
        }

        //
        // シンボルDB登録処理
        // 

        /// <summary>
        /// 対応するDWGオブジェクトにシンボルの属性値を登録する
        /// </summary>
        public override bool AppSave(Transaction tran, Database db)
        {
            // The version is set before saving so that the stored data carry the version string
            // AppLoad accepts.
            CurrentVersion = "2015060501";

            return InternalAppSave(tran, db, CreateXData());
        }

        //
        // シンボルDB作成編集参照処理
        //

        /// <summary>
        /// シンボル固有のAppNameを登録したXDataを生成する
        /// </summary>
        protected override ResultBuffer CreateXData()
        {
            ResultBuffer xData = new ResultBuffer();

            // 機能識別名称
            XDataUtility.Add(xData, DxfCode.ExtendedDataRegAppName, GetType().Name);

            // バージョン
            XDataUtility.Add(xData, DxfCode.ExtendedDataInteger32, 0);

            return xData;
        }

        /// <summary>
        /// DBより情報を復元する
        /// </summary>
        public override bool AppLoad(Transaction tran, Database db)
        {
            // Returns false when the object is invalid, is not a block reference, or has a version
            // it does not recognise. Unknown versions are also logged as errors.
            if (!IsValid(db))
            {
                return false;
            }

            var obj = GetDBObject(tran, db, OpenMode.ForRead);

            bool ret = false;
            switch (GetVersion(obj))
            {
                // 拡張前のデータの場合　バージョンは空文字
                case "":

                // The empty version falls through to the same loader as the current version, so
                // both formats load the same way.
                case "2015060501":
                    ret = InternalAppLoad(obj);
                    break;

                default:
                    SystemManager.Instance.LOGGER.ErrorFormat(
                        "バージョンが不正です。[{0}]", GetVersion(obj));
                    return false;
            }

            return ret;
        }

        /// <summary>
        /// DBより情報を復元する（サブクラス用）
        /// </summary>
        private bool InternalAppLoad(DBObject obj)
        {
            // The base loader reads the XData registered under this type's name. Only after it
            // succeeds is the position taken from the block; any other entity type fails.
            if (!InternalAppLoad(obj, GetType().Name))
            {
                return false;
            }

            //フィールドの初期化
            BlockReference block = obj as BlockReference;
            if (block == null)
            {
                return false;
            }

            _position = block.Position;

            return true;
        }

        /// <summary>
        /// 受け取ったTypedValueを解析し情報を展開する
        /// </summary>
        protected override bool ParseXData(string appName, int index, TypedValue value)
        {
            // Accepts every value, because this symbol keeps no fields in its XData beyond the app
            // name and version.
            return true;
        }


        //
        // シンボル固有メンバ処理
        //

        private void InternalMove(BlockReference blockRef, Vector3d dr)
        {
            // The entity is opened for write only for the translation and then set back to read.
            blockRef.UpgradeOpen();
            blockRef.TransformBy(Matrix3d.Displacement(dr));
            blockRef.DowngradeOpen();
        }

        /// <summary>
        /// 中心座標を設定します
        /// </summary>
        public bool SetPosition(Transaction tran, Database db, Point3d pos)
        {
            // Moves the symbol by the difference from its current position. An entity at (10,10,0)
            // with pos (12,7,0) is displaced by (2,-3,0). _position is not updated here.
            var entity = GetBlockReference(tran, db);
            if (entity == null)
            {
                return false;
            }
            var diff = pos - entity.Position;

            this.InternalMove(entity, diff);
            return true;
        }

        /// <summary>
        /// 中心座標を返します
        /// </summary>
        public Point3d GetPosition()
        {
            // The value cached by the last successful AppLoad, not a live read of the drawing.
            return _position;
        }
    }
}
