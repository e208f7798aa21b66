/*
 * Inserts a resizable device symbol, logged as duct or rail, in one page transaction. When a
 * previously placed symbol is given, its attributes are copied to the new symbol, along with
 * height and hole settings if it is also resizable. The symbol then goes through the inherited
 * InternalInsert. On success it is pushed to the bottom of the draw order with all wipeouts below
 * it, and its height is adjusted. After the transaction ends, SymbolResizeExecutor resizes it
 * using ResizeType.
 */
using System.Collections.Generic;
using System.Linq;
using EVNETO.Common.Attribute;
using EVNETO.Common.IJEApp;
using EVNETO.Common.Page;
using EVNETO.Common.Utility;
using EVNETO.PageObject;
using Valrolio.Quavirel.ApplicationServices;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.EditorInput;

namespace EVNETO.Command.Helper
{
	public class ResizableSymbolInsertExecutor : DefaultSymbolInsertExecutor
	{
		/// <summary>
		/// Passed to SymbolResizeExecutor.Resize once the insert succeeds. It is None when the
		/// parameterless constructor is used.
		/// </summary>
		public SymbolResizeExecutor.eResizeType ResizeType { get; set; }

		public ResizableSymbolInsertExecutor():base(false)
		{
			ResizeType = SymbolResizeExecutor.eResizeType.None;
		}

		public ResizableSymbolInsertExecutor(SymbolResizeExecutor.eResizeType resizeType) : base(false)
		{
			this.ResizeType = resizeType;
		}

		public override bool	IsDuplicatable()
		{
			return false;
		}

		public override SymbolInsertResult DoInsert(Document doc, Editor editor,
			string blockPath, PageSymbol prevSymbol)
		{
			SystemManager.Instance.LOGGER.InfoFormat(
				@"シンボル配置処理実行（Duct/Rail） : blockPath={0}, prevSymbol={1}",
				blockPath, prevSymbol);

			SymbolInsertResult result = null;
			ResizableDeviceSymbol symbol = null;

			PageTransactionManager.GetForCurrentPage(doc, this.CurrentPage)
					.ExecuteThrowOnError((tran, db, pageId) =>
				{
					// ToDictionary keys by Tag, so two attributes with the same tag on the
					// previous symbol make it throw ArgumentException.
					Dictionary<string, AttributeField> prevAttrs = null;
					if (prevSymbol != null)
					{
						prevAttrs = prevSymbol.GetAllAttributeFields(tran, db)
							.ToDictionary(attr => attr.Tag);
					}

					var factory = new PageObjectFactory(tran, db, pageId);
					var matrix = editor.CurrentUserCoordinateSystem;
					// Returns null both when the file cannot be read and when the result is not a
					// ResizableDeviceSymbol, and both cases are logged as unreadable.
					symbol = factory.CreatePageSymbolFromDwg(matrix, blockPath, true) as ResizableDeviceSymbol;
					if (symbol != null)
					{
						if (prevAttrs != null)
						{
							SystemManager.Instance.LOGGER.InfoFormat(
								@"前回配置時の属性のコピー : count={0}",
								prevAttrs.Count());

							var prev = prevSymbol as ResizableDeviceSymbol;
							symbol.SetAttributeFields(tran, db, prevAttrs);
							// Dimensions are copied only when the previous symbol is itself
							// resizable; otherwise only attributes carry over.
							if (prev != null)
							{
								symbol.Height = prev.Height;
								symbol.HoleX = prev.HoleX;
								symbol.HoleY = prev.HoleY;
								symbol.HoleDiameter = prev.HoleDiameter;
								symbol.HoleInterval = prev.HoleInterval;
							}
							// Saving and then loading writes the copied attributes and dimensions
							// to the drawing and rereads them before placement.
							symbol.AppSave(tran, db);
							symbol.AppLoad(tran, db);
						}

						result = InternalInsert(tran, db, editor, symbol);

						// dwg保存時、現在挿入したシンボルダクトにWipeoutが重なる状態になるようにする。重ならない場合、シンボルダクト、レールが表示されない場合があるため。
						// ページが表示されたときにWipeoutを、一番下に配置し直すため発生する。
						if (result.IsOk)
						{
							var blockTableRecord = tran.GetObject(db.CurrentSpaceId, OpenMode.ForRead) as BlockTableRecord;
							if (blockTableRecord != null)
							{
								// 現在のページで作成済みWipeoutを取得
								var wipeoutObjIds = new ObjectIdCollection();
								foreach (var objId in blockTableRecord)
								{
									// Wipeouts are found by comparing the DXF class name with the
									// Wipeout type name, ignoring case.
									if (string.Compare(objId.ObjectClass.DxfName, typeof(Wipeout).Name, true) == 0)
									{
										wipeoutObjIds.Add(objId);
									}
								}

								var handles = new ObjectIdCollection();
								// InternalInsert reports a handle, so it is converted back to an
								// ObjectId for the draw order table.
								handles.Add(DwgInfoUtils.ToObjectId(db, result.InsertedSymbolHandle));

								var drawOrderTable =
									tran.GetObject(blockTableRecord.DrawOrderTableId, OpenMode.ForWrite) as DrawOrderTable;
								// The symbol goes to the bottom first and the wipeouts are then
								// moved below it. The final order from the bottom is: wipeouts,
								// the new symbol, everything else.
								drawOrderTable.MoveToBottom(handles);

								if (wipeoutObjIds.Count > 0)
								{
									drawOrderTable.MoveToBottom(wipeoutObjIds);
								}
							}
							// Runs whenever the insert succeeded, even when the current space
							// record could not be read.
							symbol.AdjustHeight(tran, db);
						}
					}
					else
					{
						SystemManager.Instance.LOGGER.ErrorFormat(@"対象のシンボルdwgファイル解読不可 : file={0}", blockPath);
					}

					return true;
				});

			// Reaching past here means result is OK and symbol is non-null, because result is set
			// only after a symbol was built.
			if (result == null || !result.IsOk)
				return result ?? SymbolInsertResult.CancelResult;

			// ダクト／レールのリサイズ処理実行
			SymbolResizeExecutor executor = new SymbolResizeExecutor(doc, this.CurrentPage);

			// Resize runs after the insert transaction has finished, not inside it.
			executor.Resize(symbol, this.ResizeType);

			return result;
		}

		public override SymbolInsertResult DoInsert(Document doc, Editor editor, PageSymbol srcSymbol)
		{
			// 本メソッドでは処理しない。本処理では²回目以降もDoInsert(doc, editor, path, prevSymbol)のみ呼び出される。
			return null;
		}
	}
}
