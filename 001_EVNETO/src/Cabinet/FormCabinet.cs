/*
 * Dialog that edits a CabinetShape: its name, body and door sizes, which faces to draw, dimension
 * settings, location and catalog link. OnLoad fills the controls from Cabinet, or uses defaults
 * when it is null. While the user edits, numSize_ValueChanged keeps each door width and height at
 * a fixed offset from the body value. buttonOK_Click runs every check through SetError and, only
 * if all pass, writes the values back into Cabinet (creating one if needed) and closes with
 * DialogResult.OK. The caller assigns DimStyles and RegisteredNames before showing the form,
 * because OnLoad and the OK handler read them.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using EVNETO.Common.Utility;
using EVNETO.Common.Attribute;
using EVNETO.Catalog;

namespace EVNETO.Cabinet
{
	public partial class FormCabinet : Form
	{
		/// <summary>
		/// Shape being edited; the OK handler replaces null with a new CabinetShape, so after an OK
		/// result it holds the entered values.
		/// </summary>
		public CabinetShape Cabinet { get; private set; }
		/// <summary>
		/// Names already in use; OK compares against them without regard to case.
		/// </summary>
		public IEnumerable<string> RegisteredNames { get; set; }

		public IEnumerable<string> DimStyles { get; set; }

		public Dictionary<string, string> CatalogAttributes { get; private set; }

		/// <summary>
		/// Accessory data for the cabinet; the catalog button replaces it, and OK stores its string
		/// form in Cabinet.Option.
		/// </summary>
		public CatalogItemAttribute Options { get; set; }


		/// <summary>
		/// Shows the validation icons; it is disposed and set to null in OnFormClosing.
		/// </summary>
		private ErrorProvider _errProvider = new ErrorProvider();

		/// <summary>
		/// Body width minus door width, kept so that resizing the body moves the door by the same
		/// amount; 0.1 applies until a shape or an edit sets it.
		/// </summary>
		private decimal _diffW = (decimal)0.1;
		private decimal _diffH = (decimal)0.1;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="cabi"></param>
		public FormCabinet(CabinetShape cabi, CatalogItemAttribute opt = null)
		{
			InitializeComponent();

			Cabinet = cabi;

			_errProvider.BlinkStyle = ErrorBlinkStyle.NeverBlink;

			// Stays disabled until OnLoad knows whether Options has any items.
			buttonOptions.Enabled = false;
			Options = opt;
		}

		/// <summary>
		/// OnLoad
		/// </summary>
		/// <param name="e"></param>
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);

			if (DimStyles != null)
			{
				var ds = DimStyles.ToList();
				// Moves the shape's current style to the front so index 0 preselects it, e.g. A,
				// B, C with style C becomes C, A, B.
				if (Cabinet != null && !string.IsNullOrEmpty(Cabinet.DimStyle) && ds.Contains(Cabinet.DimStyle))
				{
					ds.Remove(Cabinet.DimStyle);
					ds.Insert(0, Cabinet.DimStyle);
				}
				ds.ForEach(x =>
				{
					this.comboDimStyle.Items.Add(x);
				});

				if (ds.Any())
				{
					this.comboDimStyle.SelectedIndex = 0;
				}
			}

			if (Cabinet != null)
			{
				textBoxName.Text = Cabinet.Name;

				// Body sizes must be set before door sizes: each body change runs
				// numSize_ValueChanged, which raises the door control's Maximum from its
				// NumericUpDown default of 100, and a door Value above that limit would throw.
				numW.Value = Cabinet.W.ToDecimal();
				numH.Value = Cabinet.H.ToDecimal();
				numD.Value = Cabinet.D.ToDecimal();
				numT.Value = Cabinet.T.ToDecimal();

				numDoorW.Value = Cabinet.DoorW.ToDecimal();
				numDoorH.Value = Cabinet.DoorH.ToDecimal();
				numDoorD.Value = Cabinet.DoorD.ToDecimal();
				// Recorded again from the shape's own values, overwriting the offsets left behind
				// by the ValueChanged calls above.
				_diffW = (Cabinet.W - Cabinet.DoorW).ToDecimal();
				_diffH = (Cabinet.H - Cabinet.DoorH).ToDecimal();

				checkFront.Checked = Cabinet.Front;
				checkTop.Checked = Cabinet.Top;
				checkBottom.Checked = Cabinet.Bottom;
				checkRight.Checked = Cabinet.Right;
				checkLeft.Checked = Cabinet.Left;
				checkDoor.Checked = Cabinet.Door;
				numPitch.Value = (decimal)Cabinet.Pitch;
				numDimScale.Value = Cabinet.DimScale.ToDecimal();

				checkDrawDim.Checked = Cabinet.DrawDim;
				textBoxLocation.Text = Cabinet.Location;

				textBoxMaker.Text = Cabinet.Maker;
				textBoxCatalogNo.Text = Cabinet.CatalogNo;

			}
			else
			{
				// New shape: only pitch and dimension scale get defaults; the sizes stay at the
				// controls' minimum of zero.
				this.numPitch.Value = CabinetShape.DefaultPitch.ToDecimal();
				this.numDimScale.Value = 1.0m;
			}

			buttonOptions.Enabled = (Options != null && Options.HasItem);
		}

		/// <summary>
		/// サイズ変更
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void numSize_ValueChanged(object sender, EventArgs e)
		{
			NumericUpDown num = sender as NumericUpDown;
			if (num == null)
				return;

			// Setting numDoorW.Value re-enters this handler through the numDoorW branch, which
			// recomputes _diffW. Example: W 600, door 590 gives a diff of 10; changing W to 700
			// gives door 690. Changing W to 5 clamps the door to 0, and the diff becomes 5.
			if (num == numW)
			{
				decimal diffW = _diffW;
				numDoorW.Maximum = numW.Value;
				numDoorW.Value = Math.Max(numDoorW.Minimum, numW.Value - diffW);
			}
			else if (num == numH)
			{
				decimal diffH = _diffH;
				numDoorH.Maximum = numH.Value;
				numDoorH.Value = Math.Max(numDoorH.Minimum, numH.Value - diffH);
			}
			else if (num == numD)
			{
				// Depth only caps the door thickness; thickness does not follow depth.
				numDoorD.Maximum = numD.Value;
			}
			else if (num == numDoorW)
			{
				_diffW = numW.Value - numDoorW.Value;
			}
			else if (num == numDoorH)
			{
				_diffH = numH.Value - numDoorH.Value;
			}

		}

		/// <summary>
		/// OKボタン
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void buttonOK_Click(object sender, EventArgs e)
		{
			bool err = false;
			// Every check uses |= so all of them run, and each control gets its icon set or
			// cleared, instead of stopping at the first error.
			err |= SetError(textBoxName, "入力してください。", string.IsNullOrWhiteSpace(textBoxName.Text) == true);

			//名称が重複していたらダメ
			if (string.Compare(Cabinet?.Name, textBoxName.Text, true) != 0 && RegisteredNames.Any()) //編集画面なら、最初にセットされた名称とは一致する
			{
				err |= SetError(textBoxName, "この名称はすでに使用されています。", RegisteredNames.Any(x => string.Compare(x, textBoxName.Text, true) == 0));
			}

			err |= SetError(numW, "入力してください。", !(numW.Value > 0.0.ToDecimal()));
			err |= SetError(numH, "入力してください。", !(numH.Value > 0.0.ToDecimal()));
			err |= SetError(numD, "入力してください。", !(numD.Value > 0.0.ToDecimal()));
			err |= SetError(numT, "入力してください。", !(numT.Value > 0.0.ToDecimal()));

			err |= SetError(numDoorW, "入力してください。", !(numDoorW.Value > 0.0.ToDecimal()));
			err |= SetError(numDoorH, "入力してください。", !(numDoorH.Value > 0.0.ToDecimal()));
			err |= SetError(numDoorD, "入力してください。", !(numDoorD.Value > 0.0.ToDecimal()));
			if (checkDrawDim.Checked == true)
			{
				err |= SetError(comboDimStyle, "選択してください。", (comboDimStyle.SelectedIndex < 0));
			}

			if (err)
				return;

			//入力を反映
			// A form opened without a shape (new-shape branch of OnLoad) stores the input in a new one.
			if (Cabinet == null)
				Cabinet = new CabinetShape();
			Cabinet.Name = textBoxName.Text;
			Cabinet.W = numW.Value.ToDouble();
			Cabinet.H = numH.Value.ToDouble();
			Cabinet.D = numD.Value.ToDouble();
			Cabinet.T = numT.Value.ToDouble();

			Cabinet.DoorW = numDoorW.Value.ToDouble();
			Cabinet.DoorH = numDoorH.Value.ToDouble();
			Cabinet.DoorD = numDoorD.Value.ToDouble();
			Cabinet.Top = checkTop.Checked;
			Cabinet.Bottom = checkBottom.Checked;
			Cabinet.Right = checkRight.Checked;
			Cabinet.Left = checkLeft.Checked;
			Cabinet.Door = checkDoor.Checked;
			Cabinet.Pitch = numPitch.Value.ToDouble();

			Cabinet.DrawDim = checkDrawDim.Checked;
			// With no style selected, Cabinet.DimStyle keeps its previous value.
			if (comboDimStyle.SelectedIndex >= 0)
			{
				Cabinet.DimStyle = comboDimStyle.Items[comboDimStyle.SelectedIndex].ToString();
			}
			Cabinet.DimScale = numDimScale.Value.ToDouble();

			Cabinet.Location = textBoxLocation.Text;

			Cabinet.Maker = textBoxMaker.Text;
			Cabinet.CatalogNo = textBoxCatalogNo.Text;

			if (Options != null)
				Cabinet.Option = Options.ToString();

			DialogResult = DialogResult.OK;
			Close();
		}

		/// <summary>
		/// Cancelボタン
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void buttonCancel_Click(object sender, EventArgs e)
		{
			DialogResult = DialogResult.Cancel;
			Close();
		}

		/// <summary>
		/// OnFormClosing
		/// </summary>
		/// <param name="e"></param>
		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			base.OnFormClosing(e);
			// Runs after OK or Cancel has called Close, so no SetError call follows it.
			_errProvider.Dispose();
			_errProvider = null;

		}

		/// <summary>
		/// エラーの時はTrueを返す
		/// </summary>
		/// <param name="ctrl"></param>
		/// <param name="errMsg"></param>
		/// <param name="isError"></param>
		private bool SetError(Control ctrl, string errMsg, bool isError)
		{
			if (isError == true)
			{
				_errProvider.SetIconAlignment(ctrl, ErrorIconAlignment.MiddleRight);
				_errProvider.SetError(ctrl, errMsg);
			}
			else
			{
				_errProvider.SetError(ctrl, null);
			}

			return isError;
		}

		private void groupDoorSize_Enter(object sender, EventArgs e)
		{

		}

		private void groupOptions_Enter(object sender, EventArgs e)
		{

		}

		private void textBoxName_Enter(object sender, EventArgs e)
		{
			// The listener is added only when name and location match at focus time, so typing in
			// the name copies it into the location; Leave removes it so handlers do not pile up
			// across visits.
			if (textBoxName.Text == textBoxLocation.Text) //改名した時にロケーションも自動追随する
			{
				textBoxName.TextChanged += SyncWithLocation;
			}
		}

		private void textBoxName_Leave(object sender, EventArgs e)
		{
			textBoxName.TextChanged -= SyncWithLocation;
		}

		private void SyncWithLocation(object sender, EventArgs e)
		{
			textBoxLocation.Text = textBoxName.Text;
		}

		private void buttonOptions_Click(object sender, EventArgs e)
		{
			if (Options == null || !(Options.HasItem))
				return;

			using (var dlg = new Catalog.FormOptionDataEdit(Options))
			{
				dlg.ShowDialog(this);
			}


		}

		private void buttonCatalog_Click(object sender, EventArgs e)
		{
			// Catalog group falls back to "JIS" when no options or group are known.
			var group = (Options == null || string.IsNullOrEmpty(Options.Group)) ? "JIS" : Options.Group;
			using (var dlg = new FormCatalog(group))
			{
				dlg.IsSelectMode = true;
				dlg.InitialAssemblyName = this.Options?.AssemName;
				dlg.InitialMaker = textBoxMaker.Text;
				dlg.InitialCatalogNo = textBoxCatalogNo.Text;

				DialogResult ret;
				ret = dlg.ShowDialog(this);

				if (ret != DialogResult.OK)
					return;

				if (dlg.SelectedCatalogRecord != null)
				{
					//拡張属性を取得できる
					var attList = dlg.SelectedCatalogRecord.AttributeList();
					foreach (var kv in attList)
					{
						// Keys are matched without regard to case, and other attributes are
						// skipped.
						if (string.Compare(kv.Key, "MAKER", true) == 0)
							this.textBoxMaker.Text = kv.Value;
						else if (string.Compare(kv.Key, "CATALOGNO", true) == 0)
							this.textBoxCatalogNo.Text = kv.Value;
						//それ以外は無視or警告無し
					}

					// Replaces the accessory data with the selected catalog item; this may be
					// null.
					Options = dlg.GetSelectedCatalogItem();

					CatalogShapeRecord rec = null;
					if (Options != null)
					{
						var myMsgs = new List<CatalogShapeRecord>();
						rec = CatalogShapeRecord.Load(Options, myMsgs);
					}

					if (rec != null)
					{
						if (rec.W > 0.0 && rec.HasSize)
						{
							this.numW.Value = rec.W.ToDecimal();
							this.numH.Value = rec.H.ToDecimal();
							this.numD.Value = rec.D.ToDecimal();

							// Door width and height are set to the full body size, which makes
							// both stored offsets zero. Door thickness is left unchanged.
							this.numDoorW.Value = rec.W.ToDecimal();
							this.numDoorH.Value = rec.H.ToDecimal();

						}

					}
				}
			}

			// Re-evaluated because Options may have been replaced above.
			buttonOptions.Enabled = (Options != null && Options.HasItem);
		}
	}
}
