/*
 * Places one symbol read from a block file onto the current page, all inside a single page
 * transaction. The constructor flag picks the path: a cable symbol or a generic page symbol.
 * DoInsert builds the symbol and hands it to InternalInsert. InternalInsert puts the block at the
 * fixed insert position and reloads the symbol. A cable then gets its LOCATION attribute, an edit
 * dialog and a line drawn along the stored direction, while any other symbol trims the segments it
 * crosses. Errors erase the placed block reference and are rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVNETO.Command.Cable;
using EVNETO.Common.Attribute;
using EVNETO.Common.IJEApp;
using EVNETO.Common.Interaction;
using EVNETO.Common.Page;
using EVNETO.Common.Symbol;
using EVNETO.Common.Utility;
using EVNETO.PageObject;
using EVNETO.ProjectObject;
using Valrolio.Quavirel.ApplicationServices;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.EditorInput;
using Valrolio.Quavirel.Geometry;
using BlockReference = Valrolio.Quavirel.DatabaseServices.BlockReference;
using SelectionFilter = Valrolio.Quavirel.EditorInput.SelectionFilter;
using ErrorStatus = Valrolio.Quavirel.Runtime.ErrorStatus;

namespace EVNETO.Command.Helper
{
	public class CableSymbolInsertExecutor : SymbolInsertExecutor
	{
		/// <summary>
		/// Chooses both how DoInsert builds the symbol and which branch InternalInsert takes. It
		/// must agree with the built type, since InternalInsert casts the symbol to CableSymbol
		/// when it is set.
		/// </summary>
		private readonly bool _isCable;
		/// <summary>
		/// Fixed placement point given to BlockAttribJig.Insert for every symbol this executor
		/// inserts.
		/// </summary>
		private readonly Point3d _insertPosition;
		/// <summary>
		/// Used only for cables, as the end point of the cable line drawn from the origin.
		/// </summary>
		private readonly Vector3d _cableDirection;

		public CableSymbolInsertExecutor(PageNode currentPage, bool isCable, Point3d insertPosition,
			Vector3d? cableDirection = null)
		{
			this.CurrentPage = currentPage;
			this._isCable = isCable;
			this._insertPosition = insertPosition;
			// With no direction given the vector is (0,0,0), so ChangeCableLine later receives the
			// origin as both end points.
			this._cableDirection = cableDirection ?? new Vector3d(0.0, 0.0, 0.0);
		}

		public bool IsCable()
		{
			return _isCable;
		}

		/// <summary>
		/// The lambda always returns true. If the block file yields no symbol, result stays null
		/// and the caller gets CancelResult.
		/// </summary>
		public override SymbolInsertResult DoInsert(Document doc, Editor editor, string blockPath, PageSymbol prevSymbol)
		{
			SymbolInsertResult result = null;
			PageTransactionManager.GetForCurrentPage(doc, this.CurrentPage)
				.ExecuteThrowOnError((tran, db, pageId) =>
				{
					// The current UCS matrix is passed to the factories so the symbol is built in
					// the user's coordinate system.
					var matrix = editor.CurrentUserCoordinateSystem;
					if (this.IsCable())
					{
						var symbol = CableSymbol.CreateCableSymbolFromDwg(tran, db, matrix, blockPath, pageId);

						if (symbol != null)
						{
							result = this.InternalInsert(tran, db, editor, symbol);
						}
						else
						{
							SystemManager.Instance.LOGGER.ErrorFormat(@"対象のシンボルdwgファイル解読不可 : file={0}", blockPath);
						}
					}
					else
					{
						var pageObjFactory = new PageObjectFactory(tran, db, pageId);
						var symbol = pageObjFactory.CreatePageSymbolFromDwg(matrix, blockPath);

						if (symbol != null)
						{
							result = this.InternalInsert(tran, db, editor, symbol);
						}
						else
						{
							SystemManager.Instance.LOGGER.ErrorFormat(@"対象のシンボルdwgファイル解読不可 : file={0}", blockPath);
						}
					}

					return true;
				});

			return result ?? SymbolInsertResult.CancelResult;
		}

		/// <summary>
		/// Inserting by copying an existing symbol is not handled by this executor; it always
		/// reports cancel.
		/// </summary>
		public override SymbolInsertResult DoInsert(Document doc, Editor editor, PageSymbol srcSymbol)
		{
			return SymbolInsertResult.CancelResult;
		}

		/// <summary>
		/// Returns IsOk with IsContinue false and the handle of the saved symbol, or CancelResult
		/// when the cable dialog is cancelled.
		/// </summary>
		protected SymbolInsertResult InternalInsert(Transaction tran, Database db, Editor editor, Symbol symbol)
		{
			SystemManager.Instance.LOGGER.InfoFormat(@"シンボル配置内部処理（デフォルト処理）");

			BlockReference blockRef = null;
			IList<Segment> updatedSegments = null;
			string insertedHandle = null;

			try
			{
				blockRef = symbol.GetBlockReference(tran, db);

				// The reference is placed first, and AppLoad then rereads the symbol's state from
				// the drawing.
				BlockAttribJig.Insert(tran, blockRef, this._insertPosition);
				SystemManager.Instance.LOGGER.InfoFormat(@"シンボル配置：loc={0}", this._insertPosition);
				symbol.AppLoad(tran, db);
				// The first reference is disposed and a fresh one fetched after AppLoad, so the
				// error path erases the reference that matches the reloaded symbol.
				blockRef.Dispose();
				blockRef = symbol.GetBlockReference(tran, db);

				// ロック系からの選択を除外するフィルター
				var lockLayerFilter = DwgInfoUtils.GetLockLayersFilterString(db);
				// Built for both branches but only used for non-cable symbols.
				SegmentTrimTool trimHelper =
					new SegmentTrimTool(new SelectionFilter(lockLayerFilter.ToArray()));

				if (this._isCable)
				{
					var cable = symbol as CableSymbol;
					// The cast holds only because _isCable is set exactly when DoInsert created a
					// CableSymbol. LOCATION is filled from the current page before the dialog, so
					// the dialog shows it.
					cable.SetAttributeFields(tran, db,
						new Dictionary<string, AttributeField>
						{
							{
								"LOCATION", new AttributeField {Tag = "LOCATION", TextString = CurrentPage.Location, Layer = null}
							}
						});

					// ケーブル入力ダイアログ表示
					var status = CmdInsertCable.ShowFormEditAttributes(tran, db, cable);

					// On cancel the symbol is deleted and saved, so the removal is written back
					// before returning.
					if (SymbolEditTool.SymbolEditStatus.Canceled == status)
					{
						symbol.Delete();
						symbol.AppSave(tran, db);
						return SymbolInsertResult.CancelResult;
					}
					// The direction vector is turned into a point, so the line runs from
					// Point3d.Origin to (X, Y, Z).
					cable.ChangeCableLine(tran, db, Point3d.Origin, new Point3d(this._cableDirection.X, this._cableDirection.Y, this._cableDirection.Z));
				}
				else
				{
					var currentPageId = CurrentPage.Id.Id;
					// Only this branch sets updatedSegments. For cables it stays null and the
					// segment-saving loop below is skipped.
					updatedSegments = trimHelper.TrimSegmentsByCircuitSymbol(tran, db,
						currentPageId, editor, CurrentPage.StyleType.OrderInPage, symbol as CircuitSymbol);
				}

				// Saved before reading Handle so the result carries the handle of the stored
				// object.
				symbol.AppSave(tran, db);

				insertedHandle = symbol.Handle;

				if (updatedSegments != null)
				{
					foreach (var segment in updatedSegments)
					{
						segment.AppSave(tran, db);
					}
					SystemManager.Instance.LOGGER.InfoFormat("回路／機器シンボル配置 - セグメント変更： count={0}", updatedSegments.Count);
				}
				SystemManager.Instance.LOGGER.InfoFormat("回路／機器シンボル配置 Commit：handle={0}", symbol.Handle);
			}
			catch (Exception ex)
			{
				// blockRef is still null if GetBlockReference itself failed, hence the check
				// before Erase. Rethrowing lets ExecuteThrowOnError see the failure.
				SystemManager.Instance.LOGGER.Error(@"シンボル配置処理（配置内部処理）エラー", ex);

				if (blockRef != null)
				{
					blockRef.Erase();
				}

				throw;
			}

			if (blockRef != null)
			{
				blockRef.Dispose();
			}

			// ModifiedSegments is null for cables and holds the trimmed segments otherwise.
			return new SymbolInsertResult()
			{
				IsOk = true,
				IsContinue = false,
				InsertedSymbolHandle = insertedHandle,
				ModifiedSegments = updatedSegments
			};
		}
	}
}
