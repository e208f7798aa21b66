/*
 * Lets the user draw a closed location-box outline by picking points one at a time, with ortho
 * mode forced on and restored afterwards. Each picked point is rejected if the inherited
 * IntersectWithLocationBox check reports a crossing. Accepted points go into the inherited
 * aryPoints list, and a preview line is drawn after each one. The outline closes in one of two
 * ways: clicking the first point again after at least three points, or pressing Enter with more
 * than two points, which draws the closing segment. The loop's final flag is returned to the
 * inherited InnerOnCommand.
 */
using System.Linq;
using Valrolio.Quavirel.ApplicationServices;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.EditorInput;
using Valrolio.Quavirel.Geometry;
using Valrolio.Quavirel.Runtime;

namespace EVNETO.Command
{
    /// <summary>ロケーションBOXの作成コマンドクラス</summary>
    public class CmdCreateLocationBox : CmdLocationBase
    {
        /// <summary>
        /// Registers the command name CreateLocationBox in the IJE group as a modal command.
        /// </summary>
        [CommandMethod("IJE", "CreateLocationBox", CommandFlags.Modal)]
        public override void OnCommand()
        {
            // The lambda returns blnLoop, which is true only when the outline was closed and false
            // after a cancel or an early exit.
            InnerOnCommand(() =>
            {
                // 直交モード
                bool orgOrthomode = doc.Database.Orthomode;
                // The previous ortho setting is saved so that it can be restored once the loop
                // ends.
                doc.Database.Orthomode = true;

                // プロンプト文字列
                string strMsg = "\n開始点:";

                // 複数回ループのフラグ
                bool blnLoop = false;

                // ポイント指定
                while (true)
                {
                    // 開始位置と終了位置を結ぶ線の処理を知らせるために、初期化処理
                    blnLoop = false;

                    // ポイントの指定（最終回転点との角度指定が起動）
                    PromptPointOptions ppo = new PromptPointOptions(strMsg);
                    // With AllowNone, pressing Enter returns a non-OK, non-Cancel status, which
                    // the else-if branch below treats as a request to close the outline.
                    ppo.AllowNone = true;
                    // From the second prompt on, the last point becomes the base point, so the
                    // cursor drags a rubber-band line from it.
                    if (0 < aryPoints.Count)
                    {
                        // 直前の点の座標を指定して、図面上のポイント指定時に角度をガイドする
                        ppo.BasePoint = aryPoints.Last();
                        ppo.UseBasePoint = true;
                    }

                    // ロケショBOXの指定
                    PromptPointResult ppr = ed.GetPoint(ppo);

                    // Only an OK status carries a picked point; every other status falls to the
                    // Enter or cancel branches.
                    if (ppr.Status == PromptStatus.OK)
                    {
                        // ポリゴンの指定
                        if (IntersectWithLocationBox(ppr.Value))
                        {
                            // The rejected point is not added and the prompt text is left
                            // unchanged, so the same point number is asked for again.
                            ed.WriteMessage("\n他のロケーションBOXと交差しないように作成してください。");
                            continue;
                        }
                        else
                        {
                            // Closing is only checked once a start point exists, since the first
                            // pick can never close the outline.
                            if (1 <= aryPoints.Count)
                            {
                                // Clicking the start point again closes the box, but only after
                                // three or more points so that it is not degenerate.
                                if (aryPoints.First().IsEqualTo(ppr.Value))
                                {
                                    // With fewer than three points, clicking the start point would
                                    // give a line or a single point, so it is refused.
                                    if (3 <= aryPoints.Count)
                                    {
                                        // 終了判定
                                        blnLoop = true;
                                    }
                                    else
                                    {
                                        // 警告文
                                        ed.WriteMessage("\n3点以上指定してから、始点を選択してください。");
                                        // The start point is not added again and the loop asks for
                                        // the same point once more.
                                        continue;
                                    }
                                }
                            }

                            // 入力した座標を追加
                            aryPoints.Add(ppr.Value);

                            //setプレビュー
                            CreatePreviewLine();

                            // 指示点の次点の Promotプロンプト用文字列
                            if (4 <= aryPoints.Count + 1)
                            {
                                // The prompt names the next point number. For example, after the
                                // third point Count is 3, so the text reads "4点目［閉じる(右クリック)］:",
                                // offering closure from the fourth point on.
                                strMsg = string.Format("\n{0}点目［閉じる(右クリック)］:", (aryPoints.Count + 1));
                            }
                            else
                            {
                                // After two points Count is 2, so the prompt reads "3点目:" with no
                                // close hint.
                                strMsg = string.Format("\n{0}点目:", (aryPoints.Count + 1));
                            }
                        }
                    }
                    else if (ppr.Status != PromptStatus.Cancel && 2 < aryPoints.Count)
                    {
                        // エンター押下の処理
                        blnLoop = true;
                    }
                    else
                    {
                        //後処理をせず、即時リターン。
                        break;
                    }
                    // The click-to-close case reaches this block with the start point appended a
                    // second time. The Enter case reaches it with an open outline.
                    if (blnLoop == true)
                    {
                        //終了判定
                        if (aryPoints.First().IsEqualTo(aryPoints.Last()))
                        {
                            //すでに閉じた多角形の場合は終了する
                            if (aryPoints.First().IsEqualTo(ppr.Value))
                            {
                                //再描画。
                                ed.UpdateScreen();
                            }
                            // The click-closed outline already ends on its start point, so no
                            // extra closing line is drawn.
                            break;
                        }
                        else
                        {
                            //1始点と最終点で閉じているかの判定
                            if (IntersectWithLocationBox(aryPoints.First()))
                            {
                                // A closing segment that would cross another box is refused.
                                // blnLoop is reset at the top of the loop, so the user can keep
                                // adding points.
                                ed.WriteMessage("\n他のロケーションBOXと交差しないように作成してください。");
                            }
                            else
                            {
                                //始点と最終点の線を作成して終了。
                                CreatePreviewLine(aryPoints.Last(), aryPoints.First());
                                //画面の更新のみ
                                ed.UpdateScreen();
                                //繰り返しから抜ける
                                break;
                            }
                        }
                    }
                }

                // Restored on every exit path from the loop, including a cancel.
                doc.Database.Orthomode = orgOrthomode;
                return blnLoop;
            });


        }
    }
}
