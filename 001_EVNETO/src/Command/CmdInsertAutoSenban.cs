/*
 * Assigns wire numbers automatically to the wires the user selects on the current page. The
 * command first snapshots connected symbols, and runs the connected-page update afterwards if that
 * snapshot reports changed handles. A dialog supplies the numbering style. The selected wires and
 * wire-number symbols are reduced to a deduplicated list of segments, sorted in page order, and
 * numbered inside a single page transaction. Each composite wire that has no primary segment gets
 * a new wire-number symbol. Unconfirmed numbers on primary segments are renumbered, along with
 * their clones. Each number used advances the style's StartNumber by one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using EVNETO.Common.Ini;

using Valrolio.Quavirel.ApplicationServices;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.EditorInput;
using Valrolio.Quavirel.Geometry;
using Valrolio.Quavirel.Runtime;

using EVNETO.Common;
using EVNETO.Common.IJEApp;
using EVNETO.Common.Interaction;
using EVNETO.Common.Page;
using EVNETO.Common.SQLite;
using EVNETO.Common.Utility;
using EVNETO.Common.Symbol;
using EVNETO.Command.Helper;
using EVNETO.ProjectObject;
using EVNETO.GUI;
using EVNETO.PageObject;
using Application = Valrolio.Quavirel.ApplicationServices.Core.Application;
using Message = EVNETO.Common.Interaction.Message;

namespace EVNETO.Command
{
  /// <summary>
  /// 線番自動設置
  /// </summary>
  public class CmdInsertAutoSenban : PageCommand
  {
    /// <summary>
    /// 線番を自動設置
    /// </summary>
    [CommandMethod("IJE", "SenbanAutoSet", CommandFlags.Modal)]
    public override void OnCommand()
    {
      try
      {
        if ( Init() == false )
          return;

        Document doc = Application.DocumentManager.MdiActiveDocument;
        // The tracker is taken before any edit so that Evaluate can compare against it afterwards;
        // a null result means no connected page needs updating.
        WatariSymbolTracker tracker = WatariSymbolTracker.GetTracker(doc, _pageInfo);

        InternalExecute( doc );

        IEnumerable<string> changedHandles = tracker.Evaluate();

        if (changedHandles != null)
        {
          SystemManager.Instance.LOGGER.Info("裏図面更新チェックの必要有り");
          ConnectedPageUpdater.ExecuteCommand( doc, null, changedHandles );
        }
      }
      catch ( System.Exception excep )
      {
        const string EXENAME = "線番自動配置";
        SystemManager.Instance.LOGGER.Fatal( EXENAME, excep );
        Message.ErrorFormat( "{0}コマンド実行中にエラーが発生しました。\r\n\r\n例外：{1}", EXENAME, excep.Message );
      }
      finally
      {
        Exit();
      }
    }

    private void InternalExecute( Document doc )
    {
      DBConnection con = SystemManager.Instance.ProjectTreeManager.CurrentWorkDB;

      //sqliteは触らない
      Editor editor = doc.Editor;

      //自動線番ダイアログ表示
      SystemManager.Instance.LOGGER.Info( "自動線番ダイアログ表示" );
      // The dialog starts from the page's current line-number style, and its edited style and
      // confirmed flag are read back after OK.
      FormSenban form = new FormSenban( _pageInfo.StyleLineNumber );
      DialogResult ret = form.ShowDialog();

      if ( ret != DialogResult.OK )
      {
        //キャンセル
        SystemManager.Instance.LOGGER.Info( "自動線番ダイアログ ⇒ キャンセル" );
        return;
      }

      // 補助線有無確認
      IniFile ini    = new IniFile( IniFile.FileKind.User );
      bool isAssist  = ( ini.GetValue( form.Name, "auxiliaryLineMode", 1 ) != 0 );

      //処理対象を選択させる
      SelectionFilter filter = new SelectionFilter( new TypedValue[] {
        new TypedValue( (int)DxfCode.ExtendedDataRegAppName, typeof(Segment).Name ) } );

      PromptSelectionOptions opt = new PromptSelectionOptions();
      opt.MessageForAdding = "線番を配置する配線を選択:";
      opt.MessageForRemoval = "除外する配線を選択:";

      PromptSelectionResult res = editor.GetSelection( opt, filter );
      if ( res.Status != PromptStatus.OK )
      {
        //成功しなかったので処理終了
        SystemManager.Instance.LOGGER.Info("自動線番ダイアログ ⇒ キャンセル");
        return ;
      }

      if ( res.Value.Count < 1 )
      {
        //件数が0で、シンボル配置ができない
        SystemManager.Instance.LOGGER.Info( "選択件数０件、処理スキップ : mode={0}" );
        return;
      }


      SystemManager.Instance.LOGGER.Info("自動線番処理実行");

      //自動線番処理は、編集操作なのでLockv反映に必要（ファンクション式で自動Lock付き）
      CurrentPageTransaction.ExecuteThrowOnError( ( tran, db, pageNodeId ) =>
      {
        List<Symbol> fukidashiSymbols = new List<Symbol>();

        //配置処理
        StyleLineNumber newStyle = new StyleLineNumber( form.StyleLineNumber, _pageInfo.PageNumber, _pageInfo.Location );
        OrderInPage pageOrder = PageTransactionManager.GetForCurrentPage( doc, null, false ).Page.StyleType.OrderInPage;

        MakeSenban( tran, db, editor, pageNodeId, res.Value, newStyle, pageOrder, form.IsKakutei);

        return true;
      } );

      editor.UpdateScreen();
    }


    /// <summary>
    /// 指定したステートを使用して線番配置を行う
    /// </summary>
    /// <param name="db">配置操作を行うDatabase</param>
    /// <param name="ss">選択されているObjectId</param>
    /// <param name="useStyle">使用する線番ステート</param>
    private void MakeSenban(
      Transaction tran,
      Database db,
      Editor editor,
      long pageNodeId,
      SelectionSet ss,
      StyleLineNumber useStyle,
      OrderInPage pageOrder,
      bool isKakutei )
    {
      List<WireNoSymbol> wireNoList = new List<WireNoSymbol>();
      List<Segment> seglist = new List<Segment>();
      PageObjectFactory fact = new PageObjectFactory( tran, db, pageNodeId );
      WireCreator wirCre = new EditorWireCreator( tran, db, editor, pageNodeId,
          DwgInfoUtils.GetLockLayersFilterString( db ) );

      List<string> primarySegments = new List<string>();

      //接続情報取得
      IList<WireElement> allWireElements = fact.GetAllWireElements( db );

      //配線符号クローン取得
      IEnumerable<WireNoCloneSymbol> allWireNoCloneSymbols = WireNoUtils.GetAllWireNoCloneSymbols( tran, db );

      IEnumerable<WireNoCloneSymbol> clonesOfWireNo = Enumerable.Empty<WireNoCloneSymbol>();

      // 1.選択された配線を取得・ソートして、配置を行う

      List<Segment> tmp_seglist = new List<Segment>();

      // The first pass turns the selection into segments. A picked segment is taken directly; a
      // picked wire-number symbol is replaced by the segment whose wire element holds that
      // symbol's handle. Contains keeps each segment only once.
      foreach ( SelectedObject sel in ss )
      {
        if ( sel != null )
        {
          //---ここで Segment get ----------------------------
          Segment seg = fact.GetWireElement( sel.ObjectId ) as Segment;
          if ( seg != null && tmp_seglist.Contains( seg ) == false )
          {
            tmp_seglist.Add( seg );

            continue; //配線なら配線の処理のみ
          }

          //配線符号が選択された場合はシンボル、配線へ変換
          WireNoSymbol wirno = WireNoBaseSymbol.GetSymbol( tran, db, sel.ObjectId ) as WireNoSymbol; //仮配線符号Get

          if ( wirno != null )
          {
            //配線符号の位置情報を元に接続配線から取得
            Symbol basewire = allWireElements.FirstOrDefault( x => x.GetWireNoSymbolHandle() == wirno.Handle )?.GetSymbol( tran, db );
            Segment wire = basewire as Segment;

            // 親配線無しか実体参照が無いなら次！
            if ( wire == null )
              continue;

            if ( tmp_seglist.Contains( wire ) == false )
              tmp_seglist.Add( wire );

            continue; //符号なら符号の配線の処理のみ
          }
        }
      }

      // Sorting by the page's OrderInPage makes the numbers follow that page order rather than the
      // order of selection.
      tmp_seglist.Sort( ( src, dst ) => pageOrder.CompareOrder( src, dst, null ) );

      //仮の配線リストから処理するものだけのリストを作成する
      foreach ( Segment seg in tmp_seglist )
      {
        WireNoSymbol wireNo = null;

        // GetWire returns the elements of the composite wire that contains seg. Its smallest
        // handle is used below as the key for that composite wire.
        IList<WireElement> list = wirCre.GetWire( seg );

        if ( seg.IsWireNoPrimary == false )
        {
          //元配線の判定は、複合配線単位で行なう
          //webnuary変更により、非主配線リストはDestinationコレクションに格納されなくなったので
          //現在はPageWireのPageNumberも見なくていい。(おそらく)
          PageWire pw = new PageWire( pageNodeId, list );

          // seg の複合配線の元配線handleが primarySegments に有ったときは、線番取得対象としない。
          string listmin = list.Min( x => x.Handle );
          // Skip the segment if its composite wire already has a primary segment, if it was
          // handled already, or if another segment of the same wire was numbered earlier in this
          // run.
          if ( pw.GetPrimarySegment( tran, db ) != null || seglist.Contains( seg ) || primarySegments.Contains( listmin ) )
            continue;

          seglist.Add( seg );
          //listmin を記録
          primarySegments.Add( listmin );

          // The segment's angle decides whether the new symbol is created horizontal. It is placed
          // at the move position the style derives from the segment's midpoint.
          bool ret = MathUtility.IsHorizontalAngle( seg.GetAngle());

          Point3d position = MoveExecutor.GetWireNoMovePosition( useStyle, seg , seg.GetMidPoint() );

          wireNo = WireNoSymbol.CreateSymbol( tran, db,
            Matrix3d.Identity, position, ret, useStyle );

          //角度を指定
          wireNo.SetRotation( tran, db, useStyle.Radian );

          seg.SetWireNoSymbol( tran, db, wireNo );
          seg.IsWireNoPrimary = true;
          seg.AppSave( tran, db );

          // Example: with StartNumber 10, a new wire takes 10 and the counter becomes 11. A second
          // segment of that same wire is skipped. An unconfirmed primary segment after it is
          // renumbered to 11, leaving 12.
          useStyle.StartNumber++;
          continue;
        }
        else
        {
          //主配線だった場合、符号リストに積む
          wireNo = seg.GetWireNoSymbol( tran, db );
        }

        if ( wireNo != null )
        {
          //---確定済みでなければ符号の変更
          if ( wireNo.Kakutei == false && wireNoList.Contains( wireNo ) == false )
          {
            wireNoList.Add( wireNo );
            if ( wireNo.Kakutei == false )
            {
              Symbol basewire = allWireElements.FirstOrDefault( x => x.GetWireNoSymbolHandle() == wireNo.Handle )?.GetSymbol( tran, db );
              Segment orgwire = basewire as Segment;
              //配線ゲットが正しくできなかったら次以降へ
              if ( orgwire == null )
                continue;

              //まず配線符号がクローンであるかをチェックする
              clonesOfWireNo = allWireNoCloneSymbols.Where( clone => clone.SourceWireNoHandle == wireNo.Handle );

              //配線符号に値を格納してからseg.SetWireNoSymbolする。
              wireNo.Number = useStyle.StartNumber;
              wireNo.Digits = useStyle.Digits;
              wireNo.Prefix = useStyle.Prefix;
              wireNo.Suffix = useStyle.Suffix;

              //確定・未確定フラグを処理対象の線番から取得する
              wireNo.Kakutei = useStyle.Kakutei;

              //角度を指定
              wireNo.SetRotation( tran, db, useStyle.Radian );

              //Format追加
              wireNo.Format = useStyle.Format;

              // The owning wire is linked and saved before the counter advances; the symbol itself
              // is saved last, after its clones have been updated.
              orgwire.SetWireNoSymbol( tran, db, wireNo );
              orgwire.AppSave( tran, db );

              useStyle.StartNumber++;


              //クローンの数量のセットも行う
              if ( clonesOfWireNo.Count() > 0 )
              {
                // Clones whose source handle matches this symbol are given the new number, so they
                // match it.
                WireNoUtils.ReplaceWireNoForClones( tran, db, wireNo, clonesOfWireNo );
              }

              wireNo.AppSave( tran, db );
            }
          }
        }
      }
    }
  }
}
