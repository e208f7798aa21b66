/*
 * Registers element-information data in the active drawing through a set of editor commands, and
 * reads it back. Each Reg… command wraps one DwgDictionaryUtils registration call in a delegate
 * with fixed arguments and hands it to ExecuteRegister. ExecuteRegister runs that delegate inside
 * one transaction on the active document's database. ReadDictionary (OnCommand) opens the named
 * objects dictionary, looks up the entry named DwgDictionaryUtils.DictionaryNameEleInfo, and
 * prints the typed values of each Xrecord under it. Every command calls Init first and stops if it
 * returns false.
 */
using Valrolio.Quavirel.ApplicationServices;
using Valrolio.Quavirel.ApplicationServices.Core;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.EditorInput;
using Valrolio.Quavirel.Runtime;
using EVNETO.Common.Utility;
using System;
using EVNETO.GUI;
using EVNETO.Common.IJEApp;
using Application = Valrolio.Quavirel.ApplicationServices.Core.Application;

namespace EVNETO.Command
{
    /// <summary>
    /// ディクショナリ登録(開発用コマンド)
    /// </summary>
    class CmdRegisterDictionary : Common.BaseCommand
    {
        /// <summary>
        /// 図面登録処理
        /// </summary>
        private void ExecuteRegister(Func<Transaction, Database, bool> proc)
        {
            // When Init fails this returns before Exit is reached, unlike OnCommand, whose finally
            // block calls Exit on that path too.
            if (!Init())
                return;

            Document doc = Application.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;
            Database db = doc.Database;

            using (Transaction tran = db.TransactionManager.StartTransaction())
            {
                try
                {
                    // The bool that proc returns is not checked. Only an exception prevents the
                    // commit and the "register dictionary." message.
                    proc(tran, db);
                    tran.Commit();
                    ed.WriteMessage("register dictionary.");
                }
                catch (System.Exception ex)
                {
                    // An exception skips Commit, so disposing the transaction at the end of the
                    // using block drops whatever proc changed. The error text gets a leading
                    // newline; the success message has none.
                    ed.WriteMessage("\n" + ex.Message);
                }
            }
            // Both the committed path and the caught-exception path reach Exit, because the catch
            // swallows the exception.
            Exit();
        }
        /// <summary>
        /// 回路シンボルを登録
        /// </summary>
        [CommandMethod("IJE", "RegCircuit", CommandFlags.Modal)]
        public void CommandRegCircuit()
        {
            // The false argument is the only difference from RegPrimaryCircuit, which passes true
            // to the same method.
            Func<Transaction, Database, bool> register = (tran, db) => DwgDictionaryUtils.RegisterAsOrdinaryCircuitSymbol(tran, db, false);
            ExecuteRegister(register);
        }

        /// <summary>
        /// 主回路シンボルを登録
        /// </summary>
        [CommandMethod("IJE", "RegPrimaryCircuit", CommandFlags.Modal)]
        public void CommandRegPrimaryCircuit()
        {
            Func<Transaction, Database, bool> register = (tran, db) => DwgDictionaryUtils.RegisterAsOrdinaryCircuitSymbol(tran, db, true);
            ExecuteRegister(register);
        }

        /// <summary>
        /// コイルシンボルを登録
        /// </summary>
        [CommandMethod("IJE", "RegCoil", CommandFlags.Modal)]
        public void CommandRegCoil()
        {
            Func<Transaction, Database, bool> register = (tran, db) => DwgDictionaryUtils.RegisterAsCoilCircuitSymbol(tran, db);
            ExecuteRegister(register);
        }
        /// <summary>
        /// 接点(NO)シンボルを登録
        /// </summary>
        [CommandMethod("IJE", "RegContactNO", CommandFlags.Modal)]
        public void CommandRegContactNO()
        {
            // The NO and NC commands share one method and differ only in the ContactType value,
            // here SA_NO and in RegContactNC SB_NC.
            Func<Transaction, Database, bool> register = (tran, db) => DwgDictionaryUtils.RegisterAsContactCircuitSymbol(tran, db, PageObject.ContactType.SA_NO);
            ExecuteRegister(register);
        }
        /// <summary>
        /// 接点(NC)シンボルを登録
        /// </summary>
        [CommandMethod("IJE", "RegContactNC", CommandFlags.Modal)]
        public void CommandRegContactNC()
        {
            Func<Transaction, Database, bool> register = (tran, db) => DwgDictionaryUtils.RegisterAsContactCircuitSymbol(tran, db, PageObject.ContactType.SB_NC);
            ExecuteRegister(register);
        }
        /// <summary>
        /// 端子台シンボルを登録
        /// </summary>
        [CommandMethod("IJE", "RegTerminal", CommandFlags.Modal)]
        public void CommandRegWire()
        {
            // The name users type is the one in the attribute, not the method name. This method
            // answers RegTerminal, and CommandRegTerminal answers RegWire. RegTerminalWire passes
            // true instead of false.
            Func<Transaction, Database, bool> register = (tran, db) => DwgDictionaryUtils.RegisterAsTerminalCircuitSymbol(tran, db, false);
            ExecuteRegister(register);
        }
        /// <summary>
        /// 端子台シンボルを登録(回路線登録なし)
        /// </summary>
        [CommandMethod("IJE", "RegTerminalWire", CommandFlags.Modal)]
        public void CommandRegTerminalWire()
        {
            Func<Transaction, Database, bool> register = (tran, db) => DwgDictionaryUtils.RegisterAsTerminalCircuitSymbol(tran, db, true);
            ExecuteRegister(register);
        }
        /// <summary>
        /// 回路線シンボルを登録
        /// </summary>
        [CommandMethod("IJE", "RegWire", CommandFlags.Modal)]
        public void CommandRegTerminal()
        {
            Func<Transaction, Database, bool> register = (tran, db) => DwgDictionaryUtils.RegisterAsWireCircuitSymbol(tran, db);
            ExecuteRegister(register);
        }
        /// <summary>
        /// 機器文字シンボルを登録
        /// </summary>
        [CommandMethod("IJE", "RegDevice", CommandFlags.Modal)]
        public void CommandRegDevice()
        {
            // The same fixed arguments 100, 1 and "TEST1/TEST2" are passed on every run of
            // RegDevice.
            Func<Transaction, Database, bool> register = (tran, db) => DwgDictionaryUtils.RegisterAsDeviceSymbol(tran, db, 100, 1, "TEST1/TEST2");
            ExecuteRegister(register);
        }
        /// <summary>
        /// 渡り配線出力シンボルを登録
        /// </summary>
        [CommandMethod("IJE", "RegWatariDep", CommandFlags.Modal)]
        public void CommandRegWatariDep()
        {
            // true here for the output (出力) symbol; RegWatariArr passes false for the input (入力)
            // one.
            Func<Transaction, Database, bool> register = (tran, db) => DwgDictionaryUtils.RegisterAsWatariCircuitSymbol(tran, db, true);
            ExecuteRegister(register);
        }
        /// <summary>
        /// 渡り配線入力シンボルを登録
        /// </summary>
        [CommandMethod("IJE", "RegWatariArr", CommandFlags.Modal)]
        public void CommandRegWatariArr()
        {
            Func<Transaction, Database, bool> register = (tran, db) => DwgDictionaryUtils.RegisterAsWatariCircuitSymbol(tran, db, false);
            ExecuteRegister(register);
        }
        /// <summary>
        /// 遮蔽線シンボルを登録
        /// </summary>
        [CommandMethod("IJE", "RegShield", CommandFlags.Modal)]
        public void CommandRegShield()
        {
            // No lambda is needed because this method already has the (Transaction, Database) →
            // bool shape, so a method group converts directly.
            Func<Transaction, Database, bool> register = DwgDictionaryUtils.RegisterAsShieldCircuitSymbol;
            ExecuteRegister(register);
        }
        /// <summary>
        /// 簡易ツイストペア線シンボルを登録
        /// </summary>
        [CommandMethod("IJE", "RegSimpleTwist", CommandFlags.Modal)]
        public void CommandRegSimpleTwist()
        {
            Func<Transaction, Database, bool> register = DwgDictionaryUtils.RegisterAsSimpleTwistCircuitSymbol;
            ExecuteRegister(register);
        }
        /// <summary>
        /// ダクト線シンボルを登録
        /// </summary>
        [CommandMethod("IJE", "RegDuct", CommandFlags.Modal)]
        public void CommandRegDuct()
        {
            Func<Transaction, Database, bool> register = DwgDictionaryUtils.RegisterAsDuctDeviceSymbol;
            ExecuteRegister(register);
        }
        /// <summary>
        /// レール線シンボルを登録
        /// </summary>
        [CommandMethod("IJE", "RegRail", CommandFlags.Modal)]
        public void CommandRegRail()
        {
            Func<Transaction, Database, bool> register = DwgDictionaryUtils.RegisterAsRailDeviceSymbol;
            ExecuteRegister(register);
        }

        /// <summary>
        /// ディクショナリの中身
        /// </summary>
        [CommandMethod("IJE", "ReadDictionary", CommandFlags.Modal)]
        public override void OnCommand()
        {
            try
            {
                // Returning here still runs the finally block, so Exit is called even when Init
                // fails.
                if (!Init())
                    return;

                Document doc = Application.DocumentManager.MdiActiveDocument;
                Editor ed = doc.Editor;
                Database db = doc.Database;

                ed.WriteMessage("Command[ReadDictionary]");
                try
                {
                    // Failures inside Dump are only logged as Error, with no dialog. The outer
                    // catch logs Fatal and shows the dialog for failures elsewhere, such as in
                    // Init or document access. Dump's bool result is ignored, so a missing
                    // dictionary just prints nothing after the header.
                    Dump(db);
                }
                catch (System.Exception ex)
                {
                    SystemManager.Instance.LOGGER.Error(ex);
                }
            }
            catch (System.Exception ex)
            {
                SystemManager.Instance.LOGGER.Fatal("ディクショナリ登録(確認用)", ex);
                Common.Interaction.Message.ErrorFormat("{0}コマンド実行中にエラーが発生しました。\r\n\r\n例外：{1}", "ディクショナリ登録(確認用)", ex.Message);
            }
            finally
            {
                Exit();
            }
        }

        /// <summary>
        /// ディクショナリ中身表示
        /// </summary>
        private bool Dump(Database db)
        {
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
            // The transaction is never committed; every object is opened ForRead, so disposing it
            // only ends the read.
            using (Transaction trans = db.TransactionManager.StartTransaction())
            {
                DBDictionary nod = trans.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForRead) as DBDictionary;
                // Returns false with no output when the named objects dictionary can't be cast or
                // has no entry with that name.
                if (nod == null || !nod.Contains(DwgDictionaryUtils.DictionaryNameEleInfo))
                    return false;

                // 自分用のDictionaryを開く
                DBDictionary dict = trans.GetObject(nod.GetAt(DwgDictionaryUtils.DictionaryNameEleInfo), OpenMode.ForRead) as DBDictionary;

                // Dictionaryに格納されてるDBObjectを順次開く
                foreach (DBDictionaryEntry entry in dict)
                {
                    // Entries that are not Xrecords give null from the as-cast and are skipped
                    // silently.
                    Xrecord rec = trans.GetObject(entry.Value, OpenMode.ForRead) as Xrecord;
                    if (rec != null)
                    {
                        // Resultbufferの中のTypedValueを列挙していく
                        ResultBufferEnumerator enumer = rec.Data.GetEnumerator();
                        while (enumer.MoveNext())
                        {
                            TypedValue tv = enumer.Current;
                            // No separator or newline is written between values, so all TypedValue
                            // strings of all records run together on one line.
                            ed.WriteMessage(tv.ToString());
                        }
                    }
                }
                // Also returns true when the dictionary holds no Xrecords at all.
                return true;
            }
        }
    }
}
