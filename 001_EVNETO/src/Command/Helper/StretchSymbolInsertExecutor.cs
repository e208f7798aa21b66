/*
 * Lets the user pick wire segments before a stretchable symbol is placed across them. BeforeInsert
 * loops over entity picks and accepts only horizontal or vertical segments that match the first
 * accepted one. It records the lowest and highest perpendicular coordinate and the last picked
 * point, and fails if fewer than the subclass minimum were accepted. InternalInsert then fits the
 * symbol to that span, so BeforeInsert must succeed first or positionInfo is null.
 * StretchSymbolInsertExecutor needs one segment, loads a block turned to match the direction, and
 * may stretch it with further picks. SimpleTwistInsertExecutor needs two segments and builds a
 * twist symbol instead.
 */
using System.Linq;
using EVNETO.Common.IJEApp;
using EVNETO.Common.Page;
using EVNETO.PageObject;
using Valrolio.Quavirel.ApplicationServices;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.EditorInput;
using Valrolio.Quavirel.Geometry;

namespace EVNETO.Command.Helper
{
	public abstract class StretchSymbolInsertExecutorBase : SymbolInsertExecutor
	{
		/// <summary>
		/// Defaults to horizontal and is overwritten by the orientation of the first accepted
		/// segment.
		/// </summary>
		protected bool isHorizontal;
		/// <summary>
		/// Null until BeforeInsert succeeds. After a failed BeforeInsert it keeps its previous
		/// value.
		/// </summary>
		protected PositionInfo positionInfo;
		private readonly int minSegmentCount;
		/// <summary>
		/// Shared result with IsContinue true and no handle, returned by the DoInsert overloads in
		/// both subclasses.
		/// </summary>
		protected readonly SymbolInsertResult DefaultResult = new SymbolInsertResult()
		{
			IsOk = true,
			IsContinue = true,
			InsertedSymbolHandle = null,
			ModifiedSegments = null
		};

		protected StretchSymbolInsertExecutorBase(int minSegmentCount)
		{
			this.isHorizontal = true;
			this.minSegmentCount = minSegmentCount;
			this.positionInfo = null;
		}

		public override bool IsDuplicatable()
		{
			return false;
		}

		public override bool BeforeInsert(Document doc, Editor ed)
		{
			// Null until the first valid segment fixes the direction, which is then added to the
			// prompt.
			bool? editorInputDirection = null;
			PositionInfo posiInfo = null;
			int segmentCount = 0;
			const string message = "\n配線の選択";
			while (true)
			{
				string prompt = message;
				if (editorInputDirection.HasValue)
				{
					prompt += editorInputDirection.Value ? "（水平方向）" : "（垂直方向）";
				}
				var options = new PromptEntityOptions($@"{prompt}：");
				var ppr = ed.GetEntity(options);
				// Any status other than OK, such as Esc or an empty reply, ends selection and
				// moves to the count checks.
				if (PromptStatus.OK != ppr.Status) break;

				Segment segment = null;
				PageTransactionManager.GetForCurrentPage(doc, this.CurrentPage)
					.ReadThrowOnError((tran, db, pageId) =>
				{
					var factory = new PageObjectFactory(tran, db, pageId);
					// If the picked entity is not a Segment the result is null, and the pick is
					// neither counted nor reported.
					segment = factory.GetSymbol<Segment>(ppr.ObjectId);
					return true;	
				});

				if (segment != null)
				{
					// A diagonal segment fits neither axis, so it is skipped and the prompt
					// repeats.
					if (!segment.IsHorizontal() && !segment.IsVertical())
					{
						SystemManager.Instance.LOGGER.Warn($@"斜めのセグメント選択、スキップ");
						continue;
					}

					if (!editorInputDirection.HasValue)
					{
						SystemManager.Instance.LOGGER.InfoFormat(
							$@"選択セグメントの向き : isHorizontal={segment.IsHorizontal()}");
						editorInputDirection = segment.IsHorizontal();
						this.isHorizontal = editorInputDirection.Value;
					}
					else if (segment.IsHorizontal() != editorInputDirection.Value)
					{
						SystemManager.Instance.LOGGER.Warn($@"異なる向きのセグメント選択、スキップ");
						continue;
					}

					Point3d segmentFrom = segment.GetFromPoint();
					
					// Horizontal segments are separated by Y and vertical ones by X. For example,
					// horizontal picks at Y=10, 30 and 20 give Min=10 and Max=30.
					var loc = this.isHorizontal ? segmentFrom.Y: segmentFrom.X;
					if (posiInfo == null)
					{
						posiInfo = new PositionInfo();
						posiInfo.Max = loc;
						posiInfo.Min = loc;
					}
					else if (loc < posiInfo.Min)
					{
						posiInfo.Min = loc;
					}
					else if (posiInfo.Max < loc)
					{
						posiInfo.Max = loc;
					}

					// Overwritten on every accepted pick, so the last pick decides where along the
					// axis the symbol goes.
					posiInfo.SelectedPoint = ppr.PickedPoint;

					// Counts accepted picks, not distinct segments, so picking the same segment
					// twice counts twice.
					segmentCount++;
				}
			}

			// No accepted segment ends quietly; only a count below the minimum shows a message.
			if (segmentCount == 0)
			{
				SystemManager.Instance.LOGGER.Info($@"選択セグメント数=0、処理終了");
				return false;
			}

			if (segmentCount < this.minSegmentCount)
			{
				SystemManager.Instance.LOGGER.WarnFormat(@"選択されたセグメント数がシンボル配置必要数に達しない : count={0}", segmentCount);
				const string msg = "選択したセグメントの数が足りません\n向きの一致したセグメントを{0}本以上選択して下さい。";
				System.Windows.Forms.MessageBox.Show(string.Format(msg, this.minSegmentCount));
				return false;
			}
			SystemManager.Instance.LOGGER.InfoFormat("シンボル配置対象セグメント数 : count={0}", segmentCount);
			this.positionInfo = posiInfo;

			return true;
		}

		/// <summary>
		/// Min and Max are perpendicular coordinates of the picked segments, and SelectedPoint is
		/// the last pick.
		/// </summary>
		protected class PositionInfo
		{
			public Point3d SelectedPoint;
			public double Min;
			public double Max;
		}

		protected StretchCircuitSymbol InternalInsert(Transaction tran, Database db, Editor editor, StretchCircuitSymbol symbol)
		{
			symbol.IsHorizontal = this.isHorizontal;
			// The along-axis coordinate comes from the pick. For example, horizontal segments
			// spanning Y 10..30 and a pick at X=50 give AdjustSymbol(50, 10, 30).
			var loc = this.isHorizontal ? positionInfo.SelectedPoint.X : positionInfo.SelectedPoint.Y;
			symbol.AdjustSymbol(tran, db, loc, positionInfo.Min, positionInfo.Max);
			symbol.AppSave(tran, db);

			return symbol;
		}
	}

	public class StretchSymbolInsertExecutor: StretchSymbolInsertExecutorBase
	{
		public StretchSymbolInsertExecutor():base(1)
		{
		}

		public override SymbolInsertResult DoInsert(Document doc, Editor editor, string path, PageSymbol prevSymbol)
		{
			// If the block name's orientation differs from the selected segments' direction, the
			// turned variant of the block is used.
			var blockName = System.IO.Path.GetFileNameWithoutExtension(path);
			var blockPath = SymbolEditTool.IsHorizontalBlockName(blockName) == this.isHorizontal ? path : SymbolEditTool.GetTurnedSymbolPath(path);

			StretchCircuitSymbol symbol = null;
			PageTransactionManager.GetForCurrentPage(doc, this.CurrentPage)
				.ExecuteThrowOnError((tran, db, pageId) =>
			{
				var factory = new PageObjectFactory(tran, db, pageId);
				var matrix = editor.CurrentUserCoordinateSystem;
				symbol = factory.CreatePageSymbolFromDwg(matrix, blockPath) as StretchCircuitSymbol;
				if (symbol != null)
				{
					symbol = InternalInsert(tran, db, editor, symbol);
				}
				else
				{
					SystemManager.Instance.LOGGER.ErrorFormat(@"シンボル取得失敗 : file={0}", path);
				}
				return true;
			});

			// Stretching runs after the insert transaction, and only for symbols that report a
			// stretchable axis.
			if (symbol != null && symbol.IsStretchAxisDirection)
			{
				StretchSymbol(doc, editor, symbol);
			}
			
			// DefaultResult is returned even when the symbol could not be created.
			return this.DefaultResult;
		}

		public override SymbolInsertResult DoInsert(Document doc, Editor editor, PageSymbol srcSymbol)
		{
			// 本メソッドでは処理しない。本処理では²回目以降もDoInsert(doc, editor, path, prevSymbol)のみ呼び出される。
			return null;
		}

		private bool StretchSymbol(Document doc, Editor ed, StretchCircuitSymbol symbol)
		{
			bool status = true;

			// Each accepted point is applied in its own transaction. The loop ends only when a
			// point prompt returns something other than OK.
			while(true) {
				// AllowNone lets an empty reply end the resizing without treating it as a point.
				var options = new PromptPointOptions("\nサイズ変更？: ") { AllowNone = true };
				var res = ed.GetPoint(options);
				if (PromptStatus.OK != res.Status)
				{
					SystemManager.Instance.LOGGER.Info("シンボル配置後サイズ調整キャンセル");
					status = false;
					break;
				}
			
				PageTransactionManager.GetForCurrentPage(doc, this.CurrentPage)
					.ExecuteThrowOnError((tran, db, pageId) => {
						if (symbol.StretchAxis(tran, db, res.Value))
						{
							SystemManager.Instance.LOGGER.Info("シンボル配置後サイズ調整実行");
						}
						else
						{
							SystemManager.Instance.LOGGER.Error("シンボル配置後サイズ調整実行失敗");
						}
					return true;
				});
			}

			return status;
		}
	}

	public class SimpleTwistInsertExecutor : StretchSymbolInsertExecutorBase
	{
		/// <summary>
		/// Two segments with matching direction are required before the twist is placed.
		/// </summary>
		public SimpleTwistInsertExecutor():base(2)
		{
		}

		/// <summary>
		/// Both overloads do the same thing: the twist is built by SimpleTwistSymbol.CreateSymbol,
		/// not from a block file.
		/// </summary>
		public override SymbolInsertResult DoInsert(Document doc, Editor editor, string path, PageSymbol prevSymbol)
		{
			this.InsertTwist(doc, editor);
			return DefaultResult;
		}

		public override SymbolInsertResult DoInsert(Document doc, Editor editor, PageSymbol srcSymbol)
		{
			this.InsertTwist(doc, editor);
			return DefaultResult;
		}

		private void InsertTwist(Document doc, Editor editor)
		{
			PageTransactionManager.GetForCurrentPage(doc, this.CurrentPage)
			.ExecuteThrowOnError((tran, db, pageId) =>
			{
				SimpleTwistSymbol symbol = SimpleTwistSymbol.CreateSymbol(tran, db, editor.CurrentUserCoordinateSystem, pageId);

				if (symbol != null)
				{
					// InternalInsert saves the symbol itself, so its returned reference is not
					// needed here.
					InternalInsert(tran, db, editor, symbol);
				}
				else
				{
					SystemManager.Instance.LOGGER.Error("PageSymbol取得／コピー失敗");
				}

				return true;
			});
		}
	}
}
