/*
 * Runs an interactive command that inserts, moves or deletes separator lines on a non-plottable
 * layer named "Separate". OnCommand repeats EditSeparator, and each pass gets its own transaction
 * that is committed only when the pass returns true. Each pass first asks for a point. If the
 * point picks an existing separator, that separator is moved or deleted; otherwise a new one is
 * created there after a direction prompt. The layer stays locked except during the actual edit.
 */
using System;
using Valrolio.Quavirel.ApplicationServices;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.EditorInput;
using Valrolio.Quavirel.Geometry;
using Valrolio.Quavirel.Runtime;
using EVNETO.Common.IJEApp;
using EVNETO.Common.Interaction;
using EVNETO.Common.Ini;
using EVNETO.PageObject;
using EVNETO.Common.Page;
using EVNETO.Common.SQLite;
using EVNETO.Common.Utility;
using EVNETO.Common.Symbol;
using Application = Valrolio.Quavirel.ApplicationServices.Core.Application;



namespace EVNETO.Command
{

  class CmdEditSeparator: Common.BaseCommand
  {
    [CommandMethod("IJE", "EditSeparator", CommandFlags.Modal)]
    public override void OnCommand()
    {
      try
      {
        if ( Init() == false )
          return;

        Document doc = Application.DocumentManager.MdiActiveDocument;
        // The UCS reset and the document lock cover the whole loop, while each pass gets a fresh
        // transaction, so every finished edit is committed on its own and a later cancel does not
        // roll back earlier edits.
        using ( new UCSReseter( doc.Editor ) )
        using ( doc.LockDocument() )
          while ( true )
            using ( var tr = doc.TransactionManager.StartTransaction() )
            {
              try
              {
                bool ret = this.EditSeparator( doc.Editor, tr, doc.Database );

                // A cancelled prompt ends the command and leaves this pass's transaction without a
                // Commit.
                if ( ret == false )
                  break;

                tr.Commit();
              }
              catch ( System.Exception excep )
              {
                // A failed pass is aborted and logged, and the exception is then passed on so the
                // command ends and reports the error.
                tr.Abort();
                SystemManager.Instance.LOGGER.Error( excep );
                throw;
              }
            }
      }
      catch ( System.Exception excep )
      {
        const string EXENAME = "分割線編集";
        SystemManager.Instance.LOGGER.Fatal( EXENAME, excep );
        Message.ErrorFormat( "{0}コマンド実行中にエラーが発生しました。\r\n\r\n例外：{1}", EXENAME, excep.Message );
      }
      finally
      {
        Exit();
      }
    }

    /// <summary>
    /// 分割線関連編集を行います
    /// </summary>
    /// <returns>
    /// true  : 編集を実行した。再度編集関数を実行する。
    /// false : 編集をキャンセルした。再度編集関数の実行を終了する。
    /// </returns>
    private bool EditSeparator( Editor editor, Transaction tr, Database db )
    {
      // The layer is looked up or created on every pass and opened for write, so its plot and lock
      // flags can be changed in the same transaction as the edit.
      ObjectId separateId = DwgInfoUtils.CreateLayer( tr, db, "Separate" );
      LayerTableRecord separateLayer = tr.GetObject( separateId, OpenMode.ForWrite ) as LayerTableRecord;
      if ( separateLayer == null )
        return false;

      separateLayer.IsPlottable = false;

      try
      {
        Point3d p;
        ObjectId id;

        // This monitor's SelectedId decides the branch below: a non-null id means an existing
        // separator was picked at the prompt, and ObjectId.Null means the point is an insertion
        // position.
        using ( SeparatorPointMonitor monitor =
                      new SeparatorPointMonitor( editor, true ) )
        {
          PromptPointResult pres = editor.GetPoint( monitor.GetPointOptions( "\n分割線挿入位置指定または分割線選択:", false, true ) );
          if ( pres.IsCancel() )
            return false;

          p = pres.Value;
          id = monitor.SelectedId;
        }


        if ( id != ObjectId.Null )
        {
          // 選択された分割線を選択中をする。
          Separator separator = new Separator( id );
          separator.AppLoad( tr, db );

          using ( SeparatorPointMonitor monitor =
                        new SeparatorPointMonitor( editor, false ) )
          {
            PromptPointResult pres;

            // Any keyword other than D prompts again, and the orientation is reset from the stored
            // separator each time.
            while ( true )
            {
              monitor.IsHorizontal = separator.IsHorizontal;
              pres = editor.GetPoint( monitor.GetPointOptions( "\n移動先を指定[削除(D)]:", true, true ) );
              if ( pres.IsCancel() )
                return false;

              if ( pres.Status == PromptStatus.Keyword )
              {
                if ( pres.StringResult.ToUpper() == "D" )
                {
                  monitor.IsHorizontal = true;

                  separator.Delete();
                  separator.AppSave( tr, db );
                  return true;
                }
                continue;
              }

              break;
            }

            // Results that are neither OK, cancel nor a keyword fall through to the final return
            // true without a change, so the command simply prompts again.
            if ( pres.Status == PromptStatus.OK )
            {
              // 最終的に分割線を編集してから、TableRecordをLockしているので
              // ここでアンロック
              separateLayer.IsLocked = false;

              Point3d position = pres.Value;

              // The orientation comes from the monitor, not from the stored separator, so whatever
              // the monitor holds after the prompt is what gets applied.
              separator.SetPosition( tr, db, position, monitor.IsHorizontal );
              separator.AppSave( tr, db );
              return true;
            }
          }
        }
        else
        {
          // This monitor takes the first point p as its base, and the direction given here decides
          // whether the new separator is horizontal.
          using ( SeparatorPointMonitor monitor =
            new SeparatorPointMonitor( editor, false, p ) )
          {
            PromptPointResult pres = editor.GetPoint( monitor.GetPointOptions("\n方向を指定:", false, true) );
            if ( pres.IsCancel() )
              return false;

            if ( pres.Status == PromptStatus.OK )
            {
              // 最終的に分割線を編集してから、TableRecordをLockしているので
              // ここでアンロック
              separateLayer.IsLocked = false;

              Symbol symbol = Separator.CreateSeparator( tr, db, p, monitor.IsHorizontal );
            }
          }
        }
      }
      finally
      {
        separateLayer.IsLocked = true;
      }

      return true;
    }
  }
}
