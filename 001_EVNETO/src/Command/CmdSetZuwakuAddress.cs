/*
 * Stores the address grid of a drawing frame. The user drags a rectangle for the address area,
 * then gives a horizontal and a vertical pitch, each either measured from a picked line or typed
 * as a distance. For each non-zero pitch the user then selects the TEXT or MTEXT items labelling
 * that direction. The rectangle is kept in the ext field, which GetLeftUpperPoint, the pitch
 * measurement and ZuwakuFactory.CalcurateAddress all read, so the area must be picked before any
 * pitch. The computed frame information is saved to the drawing dictionary in one transaction,
 * after which a SAVEAS string is sent to the document.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using Valrolio.Quavirel.Runtime;
using Valrolio.Quavirel.ApplicationServices;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.EditorInput;
using Valrolio.Quavirel.Geometry;
using EVNETO.Command.Helper;
using EVNETO.Common;
using EVNETO.Common.Utility;
using EVNETO.Common.Interaction;
using EVNETO.PageObject;
using IJEApp = EVNETO.Common.IJEApp;

namespace EVNETO.Command
{
    /// <summary>
    /// アドレス作成コマンド
    /// </summary>
    public class CmdSetZuwakuAddress : BaseCommand
    {
        /// <summary>
        /// ピッチ入力の方向による表示タイトル
        /// </summary>
        private readonly Dictionary<ZuwakuFactory.PitchType, string> PitchTypeTitle = new Dictionary<ZuwakuFactory.PitchType, string>(){
            {ZuwakuFactory.PitchType.Horizontal,"横"},
            {ZuwakuFactory.PitchType.Vertical,"縦"},
        };

        /// <summary>
        /// ピッチ（長さ）入力モード
        /// </summary>
        private enum PitchSelectMode
        {
            /// <summary>
            /// Entity measures the pitch from a picked line and Real takes a typed distance;
            /// GetPitch starts in Entity and switches between them on the R and E keywords.
            /// </summary>
            Entity,
            Real,
        };

        /// <summary>
        /// Extents covering both corners of the address area; set only by GetAddressArea and read
        /// by every later step of the command.
        /// </summary>
        private Extents3d ext;

        /// <summary>
        /// アドレス領域左上座標取得
        /// </summary>
        /// <returns></returns>
        private Point3d GetLeftUpperPoint()
        {
            // The upper-left corner is the smallest X paired with the largest Y, with Z forced to
            // 0; for corners picked at (100,50) and (10,200) this gives (10,200).
            return new Point3d( ext.MinPoint.X , ext.MaxPoint.Y , 0.0 );
        }

        /// <summary>
        /// 指定方向（x or y）のアドレス領域左上座標からの線分交点との距離を求める
        /// </summary>
        /// <param name="id">線分</param>
        /// <param name="direction">方向</param>
        /// <returns>ピッチ</returns>
        private double GetPitchDistanse( Editor ed, ObjectId id, Vector3d direction )
        {
            // Stays 0 when the object is not a Line or the two lines do not intersect, and
            // GetDistanceEntity only moves on for a non-zero value.
            double result = 0.0;

            ///アドレス領域左上座標取得
            var leftUp = GetLeftUpperPoint();

            ///左上座標からアドレス方向に直線作成
            var refline1 = new Line3d( leftUp, direction );

            // The picked line is only read; the transaction commits on success and aborts and
            // rethrows on any error.
            using (var tr = ed.Document.TransactionManager.StartTransaction())
            {
                try
                {
                    var line = tr.GetObject(id, OpenMode.ForRead) as Line;

                    if (line != null)
                    {
                        var refline2 = new Line3d(line.StartPoint, line.EndPoint);

                        // Intersects the line from the corner along the direction with the line
                        // through the picked entity's endpoints, then takes the distance to the
                        // first hit: for corner (10,200), the X axis and a vertical line at x=35,
                        // the hit is (35,200) and the pitch is 25.
                        var intersections = refline1.IntersectWith(refline2);
                        if (intersections.Count() > 0)
                        {
                            result = leftUp.DistanceTo(intersections[0]);
                        }
                    }

                    tr.Commit();
                }
                catch
                {
                    tr.Abort();

                    throw;
                }
            }

            return result;
        }


        /// <summary>
        /// ピッチ取得
        /// </summary>
        /// <param name="ed">エディタ</param>
        /// <param name="mode">方向</param>
        /// <param name="value">値</param>
        /// <returns>状態</returns>
        private PromptStatus GetDistanceEntity(Editor ed, ZuwakuFactory.PitchType mode, ref double value)
        {
            // The PitchTypeTitle indexer throws for a PitchType other than the two it maps.
            var MessageForGetting = string.Format("\n{0}ピッチ指定[実数(R)/次へ(N)]:", PitchTypeTitle[mode]);

            ///実数指定か線分指定選択
            var opt = new PromptEntityOptions(MessageForGetting, "R N");
            // The keywords are already written into the prompt text, so they are not appended a
            // second time.
            opt.AppendKeywordsToMessage = false;

            ///線分選択
            opt.AddAllowedClass(typeof(Line), true );
            // Only Line entities are accepted by this pick.
            var resEntity = ed.GetEntity(opt);

            ///　実数指定クリック
            if (resEntity.Status == PromptStatus.Keyword)
            {
                // Return codes act as signals to GetPitch: Keyword switches to typed input, OK
                // moves on with value unchanged, and None repeats this prompt.
                if (resEntity.StringResult =="R")
                {
                    return PromptStatus.Keyword;  ////キーワードで線分先頭に戻る
                }
                else if ( resEntity.StringResult == "N" )
                {
                    return PromptStatus.OK; ////次へ
                }
                else
                {
                    return PromptStatus.None; ///それ以外
                }
            }


            ///　線分指定クリック
            if (!resEntity.ObjectId.IsNull )
            {
                
                ///ピッチ値取得
                switch (mode)
                {
                    // The horizontal pitch is measured along X from the upper-left corner, the
                    // vertical pitch along Y.
                    case ZuwakuFactory.PitchType.Horizontal:
                        value = GetPitchDistanse(ed, resEntity.ObjectId, Vector3d.XAxis);
                        break;
                    case ZuwakuFactory.PitchType.Vertical:
                        value  = GetPitchDistanse(ed, resEntity.ObjectId, Vector3d.YAxis);
                        break;
                    default:
                        IJEApp.SystemManager.Instance.LOGGER.Error("ここには絶対来ないはず。");
                        break;
                }

                ///値が0でない場合は次へに移行
                if( !MathUtility.IsEqualRealVector( value , 0.0 ) )
                {
                    // A non-zero distance is reported as OK so GetPitch stops; a zero distance
                    // returns the pick's own status.
                    resEntity.Status = PromptStatus.OK; ////次へ
                }
            }
            else
            {
                ///キャンセルチェック
                Misc.IsCancel(resEntity);
            }

            return resEntity.Status;
       }


        /// <summary>
        /// ピッチ取得
        /// </summary>
        /// <param name="ed">エディタ</param>
        /// <param name="mode">方向</param>
        /// <param name="value">値</param>
        /// <returns>状態</returns>
        private PromptStatus GetDistanceReal(Editor ed, ZuwakuFactory.PitchType mode, ref double value)
        {
            // Works like GetDistanceEntity for typed input: E switches back to line picking and N
            // moves on without changing value.
            var MessageForGetting = string.Format("\n{0}ピッチ指定[線分選択(E)/次へ(N)]:", PitchTypeTitle[mode]);

            ///実数指定
            var opt = new PromptDistanceOptions(MessageForGetting, "E N");
            opt.AppendKeywordsToMessage = false;
            var resReal = ed.GetDistance(opt);

            ///　実数指定クリック
            if (resReal.Status == PromptStatus.Keyword)
            {
                if (resReal.StringResult == "E")
                {
                    return PromptStatus.Keyword;  ////キーワードで先頭に戻る
                }
                else if (resReal.StringResult == "N")
                {
                    return PromptStatus.OK; ////次へ
                }
                else
                {
                    return PromptStatus.None; ///それ以外
                }
            }

            if (resReal.Status == PromptStatus.OK)
            {
                // value is written only on OK, so after N or a cancel the caller's value stays as
                // it was, which is 0 in OnCommand.
                value = resReal.Value;
            }
            else
            {
                ///キャンセルチェック
                Misc.IsCancel(resReal);
            }

            return resReal.Status;
        }

        /// <summary>
        /// ピッチ入力取得
        /// </summary>
        /// <param name="ed">エディタ</param>
        /// <param name="modePitch">ピッチ方向</param>
        /// <param name="pitch">ピッチ</param>
        /// <returns>状態</returns>
        private PromptStatus GetPitch(Editor ed, ZuwakuFactory.PitchType modePitch, ref double pitch)
        {


            // Each pitch request starts with line picking.
            PitchSelectMode modeRact = PitchSelectMode.Entity;
            PromptStatus res = PromptStatus.None;
            do
            {
                switch (modeRact)
                {
                    case PitchSelectMode.Entity:///線分指定
                        res = GetDistanceEntity(ed, modePitch, ref pitch);
                        if (res == PromptStatus.Keyword)
                        {
                            modeRact = PitchSelectMode.Real;
                        }
                        break;
                    case PitchSelectMode.Real:///実数入力
                        res = GetDistanceReal(ed, modePitch, ref pitch);
                        if (res == PromptStatus.Keyword)
                        {
                            modeRact = PitchSelectMode.Entity;
                        }
                        break;
                    default:
                        IJEApp.SystemManager.Instance.LOGGER.Error("ここには絶対来ないはず。");
                        break;
                }
            } while (res != PromptStatus.OK && !Misc.IsCancel(res));

            // The result is OK or a status that Misc.IsCancel treats as a cancel; any other status
            // prompts again in the current mode.
            return res;
        }

        /// <summary>
        /// 領域指定
        /// </summary>
        /// <param name="ed"></param>
        /// <returns></returns>
        private bool GetAddressArea( Editor ed )
        {

            // If either prompt does not return OK, ext is left untouched and false is returned,
            // which ends the command.
            var ptStart = ed.GetPoint("\nアドレス開始位置指定:");
            if (ptStart.Status != PromptStatus.OK)
            {
                return false;
            }

            // GetCorner drags a rectangle from the first point.
            var ptEnd = ed.GetCorner("\nアドレス終了位置指定:", ptStart.Value );
            if (ptEnd.Status != PromptStatus.OK)
            {
                return false;
            }

            // Setting both ends to the start point and then adding the end point makes the extents
            // cover both corners, whichever order they were picked in.
            ext.Set(ptStart.Value, ptStart.Value);
            ext.AddPoint(ptEnd.Value);

            return true;
        }

        /// <summary>
        /// 個数選択
        /// </summary>
        /// <param name="ed"></param>
        /// <returns></returns>
        private IList<ObjectId> GetSelectAddress(Editor ed, ZuwakuFactory.PitchType mode)
        {
            /// 選択フィルター用の条件式を作成
            var opt = new PromptSelectionOptions();
            // The prompt names the direction; the filter accepts only TEXT or MTEXT entities.
            opt.MessageForAdding = string.Format("\n{0}アドレス文字選択:",PitchTypeTitle[mode]);

            var filter = new SelectionFilter(new TypedValue[]{
                new TypedValue((int)DxfCode.Operator,"<OR"),
                    new TypedValue((int)DxfCode.Start,"TEXT"),
                    new TypedValue((int)DxfCode.Start,"MTEXT"),
                new TypedValue((int)DxfCode.Operator,"OR>"),
            });

            ///文字選択
            var res = ed.GetSelection(opt, filter);

            if (res.Status != PromptStatus.OK)
            {
                // Any selection that is not OK, including a cancel, yields an empty list rather
                // than stopping the command.
                return Enumerable.Empty<ObjectId>().ToList();
            }

            return res.Value.GetObjectIds();

        }


        /// <summary>
        /// 図枠アドレス設定コマンド実行
        /// </summary>
        [CommandMethod("IJE", "SetZuwakuAddress", CommandFlags.Modal)]
        public override void OnCommand()
        {
            try
            {
                // After a failed Init the finally block still calls DoExit.
                if (!Init())
                {
                    return;
                }

                // アクティブドキュメント・エディタ・データベース取得
                Document doc = Valrolio.Quavirel.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
                Editor editor = doc.Editor;
                Database db = doc.Database;

                // A single pass through do/while(false), so each return leaves early while the
                // finally block still runs DoExit.
                do
                {
                    ///領域指定
                    if( !GetAddressArea( editor ) )
                    {
                        return;
                    }

                    ///水平方向ピッチ取得
                    double pitchH = 0;
                    // A cancel at a pitch prompt ends the command with nothing saved; choosing N
                    // leaves the pitch at 0.
                    PromptStatus resH = GetPitch(editor, ZuwakuFactory.PitchType.Horizontal, ref pitchH);
                    if (Misc.IsCancel(resH))
                    {
                        return;
                    }

                    var hoction = new List<ObjectId>();
                    // A zero pitch skips the text selection, so that direction is passed to
                    // CalcurateAddress with an empty list.
                    if (!MathUtility.IsEqualRealVector(pitchH, 0.0))
                    {///水平方向個数取得
                        hoction = GetSelectAddress( editor , ZuwakuFactory.PitchType.Horizontal ).ToList();
                    }

                    ///垂直方向ピッチ取得
                    double pitchV = 0;
                    PromptStatus resV = GetPitch(editor, ZuwakuFactory.PitchType.Vertical, ref pitchV);
                    if (Misc.IsCancel(resV))
                    {
                        return;
                    }

                    var voction = new List<ObjectId>();
                    if (!MathUtility.IsEqualRealVector(pitchV, 0.0))
                    {///垂直方向個数取得
                        voction = GetSelectAddress( editor , ZuwakuFactory.PitchType.Vertical ).ToList();
                    }

                    ///ログ出力
                    IJEApp.SystemManager.Instance.LOGGER.InfoFormat("左上座標=[{0},{1}] / 横(ピッチ,個数)=[{2},{3}] / 縦(ピッチ,個数)=[{4},{5}]",
                     GetLeftUpperPoint().X,GetLeftUpperPoint().Y,pitchH, hoction.Count ,pitchV, voction.Count);

                    ///トランザクション開始
                    using (var tr = doc.TransactionManager.StartTransaction())
                    {
                        try
                        {
                            ///図枠情報取得
                            var zinfo = ZuwakuFactory.CalcurateAddress(tr, ext, pitchH, pitchV, hoction, voction);
                            IJEApp.SystemManager.Instance.LOGGER.InfoFormat("図枠情報  用紙サイズ(横,縦)[{0},{1}] / アドレス線[{2}] / 個数(横,縦)[{3},{4}] / ピッチ(横,縦)[{5},{6}] / アドレス(横,縦)[{7}],[{8}] / 基点[{9},{10}]",
                                zinfo.PaperWidth, zinfo.PaperHeight, zinfo.AddressLine, 
                                zinfo.ColCount, zinfo.RowCount, 
                                zinfo.AddressWidth, zinfo.AddressHeigh,
                                zinfo.AddressColNames, zinfo.AddressRowNames,
                                zinfo.BasePoint.X, zinfo.BasePoint.Y
                                );

                            ///拡張辞書へ登録
                            if (!DwgDictionaryUtils.SaveZuwakuDictionary(tr, db, zinfo))
                            {
                                // A failed save is reported to the user, and the transaction is
                                // still committed afterwards.
                                Message.Error("図枠の登録に失敗しました。");
                            }

                            // After this commit, the SAVEAS string is sent to the document so the
                            // changed frame data is saved.
                            tr.Commit();
                        }
                        catch
                        {
                            // Abort and rethrow so the outer catch can log and report the error.
                            tr.Abort();
                            throw;
                        }
                    }

                    ///図枠情報を変更したので、ドキュメントの上書き保存を行う
                    doc.SendStringToExecute("SAVEAS ", true, false, false);
                }
                while (false);

            }
            catch (System.Exception ex)
            {
                // エラーログ出力
                IJEApp.SystemManager.Instance.LOGGER.Fatal("図枠アドレス設定", ex);
                // Errors are logged and shown to the user; none propagate out of the command.
                Message.ErrorFormat("{0}コマンド実行中にエラーが発生しました。\r\n\r\n例外：{1}", "図枠アドレス設定", ex.Message);
            }
            finally
            {
                DoExit();
            }
        }

        private void DoExit()
        {
            this.Exit();
        }
    }
}
