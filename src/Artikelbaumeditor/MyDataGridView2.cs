using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace WelviTix.Artikelbaumeditor {
	/// <summary>
	/// DataGridView that allows drag and drop of rows in addition to internal sorting.
	/// </summary>
	public class MyDataGridView2 : DataGridView {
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

		protected override void OnMouseDown(MouseEventArgs e) {
			// https://stackoverflow.com/questions/5622633/drag-for-multiple-drag-and-drop-rows-in-datagridview
			// In OnMouseDown we check if MouseButtons.Left is pressed in the row. If it's true we don't call the base 
			// to stop selection process but defer the processing of the event and simply return.
			if ((e.Button & MouseButtons.Left) == MouseButtons.Left) {
				// Store the row index mouse pointer pointing to.
				rowIndexFromMouseDown = this.HitTest(e.X, e.Y).RowIndex;
				if (rowIndexFromMouseDown != -1) {
					// Remember the size of a drag rectangle based on the system drag size.
					Size dragSize = SystemInformation.DragSize;

					// Create a rectangle the size of which is the drag size and centered over the mouse position.
					dragBoxFromMouseDown = new Rectangle(new Point(e.X - (dragSize.Width / 2), e.Y - (dragSize.Height / 2)), dragSize);

					// Store the args to pass to base method if the drag is not initiated by movement.
					lastLeftMouseDownArgs = e;

					// With multi-row drag on, the base press is held back so a press on an already
					// selected row keeps the whole selection for dragging; mouse up replays it.
					if (AllowMultiRowDrag) return;
				} else {
					// A press outside any row clears the stored press, so the next mouse up does
					// not replay it.
					dragBoxFromMouseDown = Rectangle.Empty;
					lastLeftMouseDownArgs = null;
				}
			}
			base.OnMouseDown(e);
		}

		protected override void OnMouseUp(MouseEventArgs e) {
			// https://stackoverflow.com/questions/5622633/drag-for-multiple-drag-and-drop-rows-in-datagridview
			// If the OnMouseUp is called, without dragging the mouse over the rows, then we have 
			// a valid lastLeftMouseDownArgs. In that case call OnMouseDown passing the MouseEventArgs. 
			if (lastLeftMouseDownArgs != null && (e.Button & MouseButtons.Left) == MouseButtons.Left) {
				// Replays the held-back press so that a click without a drag still selects the
				// row, as a normal press would.
				if (AllowMultiRowDrag) base.OnMouseDown(lastLeftMouseDownArgs);
			}
			base.OnMouseUp(e);
		}

		protected override void OnMouseMove(MouseEventArgs e) {
			base.OnMouseMove(e);
		}
	}
}
