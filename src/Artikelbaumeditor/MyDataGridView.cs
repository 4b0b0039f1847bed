using System;
using System.Drawing;
using System.Linq;
using log4net;
using System.Reflection;
using System.Windows.Forms;

namespace WelviTix.Artikelbaumeditor {
	/// <summary>
	/// DataGridView that allows drag and drop of rows in addition to internal sorting.
	/// </summary>
	public class MyDataGridView : DataGridView {
		private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		private bool _AllowMultiRowDrag;

		public bool AllowMultiRowDrag {
			get { return _AllowMultiRowDrag; }
			set {
				_AllowMultiRowDrag = value;
			}
		}

		#region Drag and Drop Setup

		private Rectangle dragBoxFromMouseDown;
		private int rowIndexFromMouseDown;
		private MouseEventArgs lastLeftMouseDownArgs;

		protected override void OnMouseDown(MouseEventArgs e) {
			log.DebugFormat("{0},{1}", e.X, e.Y);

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

					// With multi-row drag on, the base press is held back so a press on a selected
					// row keeps the selection; mouse up replays it if no drag started.
					if (AllowMultiRowDrag) return;
				} else {
					// A press outside any row clears the state, so neither the move check nor
					// mouse up acts on it.
					dragBoxFromMouseDown = Rectangle.Empty;
					lastLeftMouseDownArgs = null;
				}
			}
			base.OnMouseDown(e);
		}

		protected override void OnMouseUp(MouseEventArgs e) {
			log.DebugFormat("{0},{1}", e.X, e.Y);

			// https://stackoverflow.com/questions/5622633/drag-for-multiple-drag-and-drop-rows-in-datagridview
			// If the OnMouseUp is called, without dragging the mouse over the rows, then we have 
			// a valid lastLeftMouseDownArgs. In that case call OnMouseDown passing the MouseEventArgs. 
			if (lastLeftMouseDownArgs != null && (e.Button & MouseButtons.Left) == MouseButtons.Left) {
				// Replays the held-back press so a plain click still selects.
				if (AllowMultiRowDrag) base.OnMouseDown(lastLeftMouseDownArgs);
			}
			base.OnMouseUp(e);
		}

		protected override void OnMouseMove(MouseEventArgs e) {
			// A drag starts only once the pointer leaves the system drag box around the press
			// point. With a 4x4 drag size and a press at (100,50), the box starts at (98,48) and
			// covers x 98 to 101 and y 48 to 51, so small jitter stays a click.
			log.DebugFormat("{0},{1}", e.X, e.Y);

			// https://stackoverflow.com/questions/26313316/how-to-drag-and-drop-a-row-from-a-datagridview
			if (lastLeftMouseDownArgs != null &&
				(e.Button & MouseButtons.Left) == MouseButtons.Left &&
				dragBoxFromMouseDown != Rectangle.Empty &&
				!dragBoxFromMouseDown.Contains(e.X, e.Y)) {
				// Get the DataGridViewRow that needs to be dragged.
				DataGridViewRow draggedRow = this.Rows[rowIndexFromMouseDown];
				// The pressed row is selected here because in multi-row mode its base press has
				// not run yet, and otherwise it would be missing from SelectedRows.
				draggedRow.Selected = true;
				// The drop target receives a DataGridViewSelectedRowCollection in multi-row mode
				// and a single DataGridViewRow otherwise, so it must handle both types.
				if (AllowMultiRowDrag) {
					// Start the drag drop of all selected rows.
					this.DoDragDrop(this.SelectedRows, DragDropEffects.Copy);
				} else {
					// Start the drag drop of one dragged row.
					this.DoDragDrop(draggedRow, DragDropEffects.Copy);
				}
			}
			base.OnMouseMove(e);
		}
		#endregion Drag and Drop Setup
	}
}
