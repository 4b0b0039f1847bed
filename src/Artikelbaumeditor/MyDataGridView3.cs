using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace WelviTix.Artikelbaumeditor {
	/// <summary>
	/// DataGridView that allows drag and drop of rows in addition to internal sorting.
	/// </summary>
	public class MyDataGridView3 : DataGridView {
		private Rectangle dragBoxFromMouseDown;
		private int rowIndexFromMouseDown;
		private MouseEventArgs lastLeftMouseDownArgs;

		private bool _AllowMultiRowDrag;
		[PropertyTab("AllowMultiRowDrag"), Browsable(true), Description("Allow multi row drag")]
		public bool AllowMultiRowDrag {
			get { return _AllowMultiRowDrag; }
			set {
				_AllowMultiRowDrag = value;
			}
		}

		private bool _hitSelected;
		protected override void OnMouseDown(MouseEventArgs e) {
			var rowIndex = this.HitTest(e.X, e.Y).RowIndex;
			// A press on an already selected row skips the base so the selection is not narrowed
			// to that row.
			_hitSelected = AllowMultiRowDrag && rowIndex >= 0 && SelectedRows.Contains(Rows[rowIndex]);
			// Kept for mouse up, and the system drag box around the press for the move check.
			lastLeftMouseDownArgs = e;
			dragBoxFromMouseDown = new Rectangle(new Point(e.X - SystemInformation.DragSize.Width / 2, e.Y - SystemInformation.DragSize.Height / 2), SystemInformation.DragSize);
			if (!_hitSelected) base.OnMouseDown(e);
		}

		protected override void OnMouseUp(MouseEventArgs e) {
			// A click without a drag gets its held-back press, so it selects as a normal press would.
			if (_hitSelected) base.OnMouseDown(lastLeftMouseDownArgs);
			// Cleared so that later moves without a new press on a selected row do not start a
			// drag.
			_hitSelected = false;
			base.OnMouseUp(e);
		}

		protected override void OnMouseMove(MouseEventArgs e) {
			if (_hitSelected && !dragBoxFromMouseDown.Contains(e.X, e.Y)) {
				// Drags all selected rows, not only the pressed one.
				this.DoDragDrop(SelectedRows, DragDropEffects.Copy);
				// The drag loop takes the release, so mouse up does not come to clear the flag.
				_hitSelected = false;
			} else {
				base.OnMouseMove(e);
			}
		}
	}
}
