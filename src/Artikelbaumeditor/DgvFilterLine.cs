/*
 * Builds a row of filter TextBoxes above a DataGridView, one per column, with grey labels filling
 * the strip over the row headers and past the last box. The constructor creates a DgvFilterColumn
 * for each column, moves the grid down by the header height, adds labels and boxes to the given
 * parent and lays them out. A box change leads to GenFilterString, which combines the optional
 * Filter text with every non-empty box into a row-filter expression for the grid's BindingSource.
 * Handlers subscribed by SetDataGridViewEventHandler rerun FilterPosActualize on resize, width,
 * order and horizontal scroll changes, finding this object through the grid's Tag.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Drawing;
using System.Data;

namespace WelviTix.Artikelbaumeditor
{
    class DgvFilterLine
    {
        private String Name;
        private DataGridView sdgvGrid;
        private Label lblLeft;
        private Label lblRight;
        /// <summary>
        /// Called after a filter box changes the filter; when null, no notification is made.
        /// </summary>
        public FilterChanged fFilterChanged;
        /// <summary>
        /// Highest number of boxes laid out by FilterPosActualize so far; the right label is only
        /// moved when a layout reaches this count. Example: hiding one of three columns gives 2,
        /// below 3, so the right label keeps its old place.
        /// </summary>
        private int iFieldCnt = 0;
        /// <summary>
        /// Two-character operators come first so the Contains search in GenFilterString finds
        /// "&gt;=" before "&gt;" or "="; Split also takes the earlier separator when several match
        /// at one position.
        /// </summary>
        private string[] sarrFilterAttribut = { "<>", ">=", "<=", ">", "<", "=" };
        /// <summary>
        /// Parsed exactly with the invariant culture; day and month may have one or two digits, the
        /// year four.
        /// </summary>
        private string sDateParseFormat = "d.M.yyyy";
        /// <summary>
        /// Maps a column Index to its DgvFilterColumn; Hashtable order is unspecified, so
        /// enumeration need not follow column order.
        /// </summary>
        private Hashtable htDgvFilterColumns = new Hashtable();
        /// <summary>
        /// Label places and sizes are kept here so FilterPosActualize can compute them before the
        /// labels exist.
        /// </summary>
        private Point ptLeft = new Point();
        private Size szLeft = new Size();
        private Point ptRight = new Point();
        private Size szRight = new Size();
        /// <summary>
        /// Extra expression set through Filter, placed before all box clauses.
        /// </summary>
        private string sUserFilter = "";

        // Mit jeder Spalte wird eine neue DgvFilterColumn Instance erzeugt
        public DgvFilterLine(DataGridView psdgvGrid, Control cParentControl, FilterChanged pfFilterProcedure)
        {
            sdgvGrid = psdgvGrid;
            Name = sdgvGrid.Name;
            // This back-reference lets the grid event handlers find the line from the sender.
            sdgvGrid.Tag = this;
            fFilterChanged = pfFilterProcedure;

            // DataGridViewColumn Durchlaufen
            foreach (DataGridViewColumn dgvCol in sdgvGrid.Columns)
            {
                AddNewFilterBox(dgvCol);
            }

            // Runs after the boxes exist; it frees the strip above the grid that holds the boxes
            // and labels.
            AdaptGridCoord();
            // GetLeft uses ptLeft as computed before the grid moved, or the default when the grid
            // has no columns; the final layout call corrects it.
            cParentControl.Controls.Add(GetLeft());
            cParentControl.Controls.Add(GetRight());

            foreach (TextBox tbx in GetFilterBoxesArray)
            {
                cParentControl.Controls.Add(tbx);
            }

            // Final layout against the moved grid, now also moving the labels since they exist.
            FilterPosActualize();
        }

        ~DgvFilterLine()
        {
            // Only empties the table; the boxes and labels stay on the parent control.
            htDgvFilterColumns.Clear();
        }

        public void AdaptGridCoord()
        {
            // Enstehende Oberseite des Grid nach unten verschieben
            // damit genügend Platz ist oben:
            // Grid immer kleiner ziehen, je größer die Überschrift ist
            Point PointActual = sdgvGrid.Location;
            // Each call moves and shrinks the grid again: header height 25 on a grid at Y=40 with
            // height 300 gives Y=65 and height 275.
            PointActual.Y += sdgvGrid.ColumnHeadersHeight;
            sdgvGrid.Location = PointActual;

            Size SizeActual = sdgvGrid.Size;
            SizeActual.Height -= sdgvGrid.ColumnHeadersHeight;
            sdgvGrid.Size = SizeActual;
        }

        /// <summary>
        /// Each call subscribes the handlers again. With pbWithAutoColumnAdd, columns added later
        /// get their own box.
        /// </summary>
        public void SetDataGridViewEventHandler(bool pbWithAutoColumnAdd)
        {
            sdgvGrid.Resize += new System.EventHandler(this.DataGridView_RowHeadersWidthChanged);
            sdgvGrid.RowHeadersWidthChanged += new System.EventHandler(this.DataGridView_RowHeadersWidthChanged);
            sdgvGrid.ColumnDisplayIndexChanged += new DataGridViewColumnEventHandler(this.DataGridView_ColumnDisplayIndexChanged);
            sdgvGrid.ColumnWidthChanged += new DataGridViewColumnEventHandler(this.DataGridView_ColumnWidthChanged);
            sdgvGrid.Resize += new System.EventHandler(this.DataGridView_RowHeadersWidthChanged);
            sdgvGrid.Scroll += new ScrollEventHandler(this.DataGridView_ScrollEvent);
            if (pbWithAutoColumnAdd)
            {
                // Wenn eine neue Spalte GENERELL neu zum DataGridView 
                // hinzugefügt (Added) wird,
                // dann muss auch für diese eine neue Filterbox erzeugt werden,
                // wenn das DataGridView dynamisch ist.
                sdgvGrid.ColumnAdded += new DataGridViewColumnEventHandler(this.DataGridView_ColumnAdded);
            }
        }

        public DgvFilterColumn AddNewFilterBox(DataGridViewColumn pdgvCol)
        {
            DgvFilterColumn dgvfilterCol = new DgvFilterColumn(pdgvCol, this);
            // Hashtable.Add throws on a column Index already present, which is why
            // DataGridView_ColumnAdded checks first.
            htDgvFilterColumns.Add(pdgvCol.Index, dgvfilterCol);
            // Places the new box at once; before the labels exist this only sets the boxes and the
            // stored label coordinates.
            FilterPosActualize();
            return dgvfilterCol;
        }




        /// <summary>
        /// Empties the table only; later layouts stop at the first column without a box, and
        /// GenFilterString yields just the user filter.
        /// </summary>
        public void Clear()
        {
            htDgvFilterColumns.Clear();
        }

        /// <summary>
        /// Builds a DataView row-filter expression from the user filter and each non-empty box,
        /// joined with " and ".
        /// </summary>
        public string GenFilterString()
        {
            string sRet = "";
            string sFilterVar = null;
            string sFilterVarClean = null;
            string sAndString = "";
            bool bWithAttribut = false;
            string sAttribut = "";

            if (sUserFilter.Length > 0)
            {
                sRet = sUserFilter;
                sAndString = " and ";
            }




            foreach (DictionaryEntry de in htDgvFilterColumns)
            {
                DgvFilterColumn dgvfCol = (DgvFilterColumn)de.Value;
                bWithAttribut = false;
                sAttribut = "";
                // Boxes with blank or whitespace text add nothing.
                if (dgvfCol.txtFilter.Text != null &&
                    dgvfCol.txtFilter.Text.Trim().Length > 0)
                {
                    sFilterVar =
                    sFilterVarClean =
                        dgvfCol.txtFilter.Text.Trim();

                    // ">=5" splits into an empty part and "5"; "abc" gives one part and takes the
                    // else branch. Only the second part serves as the value, so text before the
                    // operator is dropped.
                    string[] sarrParts = sFilterVarClean.Split(sarrFilterAttribut, StringSplitOptions.None);
                    if (sarrParts.Length >= 2 &&
                        sarrParts[1].Trim().Length > 0)
                    {
                        // The full text stays in sFilterVar; only like-matched columns use it,
                        // where the operator is matched as plain text.
                        sFilterVar = sFilterVarClean;
                        // Es könnte noch ein Attribut der Condition vorhanden sein (<>, >=, etc.)
                        // Diese Operatoren nur verwenden, wenn danach ein Wert kommt
                        foreach (string sAttributActual in sarrFilterAttribut)
                        {
                            if (sFilterVarClean.Contains(sAttributActual))
                            {
                                sAttribut = sAttributActual;
                                break;
                            }
                        }
                        bWithAttribut = true;
                    }
                    else
                    {
                        // Operators without a value behind them are stripped: "=" alone becomes
                        // empty and the column is skipped, "a=" becomes "a".
                        foreach (string sAttributActual in sarrFilterAttribut)
                        {
                            sFilterVar = sFilterVar.Replace(sAttributActual, "");
                        }
                    }

                    if (sFilterVar != null &&
                        sFilterVar != "")
                    {
                        // Dispatches on the full name of the column's ValueType; other types,
                        // strings among them, fall to the like match.
                        string stype = dgvfCol.dgvCol.ValueType.ToString();
                        switch (stype)
                        {
                            case "System.Single":
                            case "System.Boolean":
                            case "System.Int32":
                            case "System.Int64":
                            case "System.Decimal":
                                if (bWithAttribut)
                                {
                                    // ">=5" on a column with DataPropertyName X gives "X >= '5' ";
                                    // apostrophes are doubled to stay inside the quotes.
                                    sRet += sAndString + dgvfCol.dgvCol.DataPropertyName + 
                                            " " + sAttribut + " '" + sarrParts[1].Trim().Replace("'", "''") + "' ";
                                }
                                else
                                {
                                    // Quoted like the operand above, so text or a decimal comma
                                    // is converted by the table's culture.
                                    sRet += sAndString + dgvfCol.dgvCol.DataPropertyName + 
                                            " = '" + sFilterVar.Replace("'", "''") + "'";
                                }
                                break;
                            case "System.DateTime":
                                if (bWithAttribut)
                                {
                                    DateTime dtimeFrom;
                                    // A value that does not fit the format, such as "1.2" without
                                    // a year, adds no clause for this column. A parsed date is
                                    // written back via DateTime.ToString() in the current culture
                                    // for the DataView to parse.
                                    if (!DateTime.TryParseExact(sarrParts[1].Trim(), sDateParseFormat,
                                                            System.Globalization.CultureInfo.InvariantCulture,
                                                            System.Globalization.DateTimeStyles.None,
                                                            out dtimeFrom))
                                    {
                                        break;
                                    }
                                    //Annahme: Format: d.M.yyyy
                                    sRet += sAndString + dgvfCol.dgvCol.DataPropertyName + " " +
                                                         sAttribut +
                                                         " '" + dtimeFrom.Date.ToString() + "' ";
                                }
                                else
                                {
                                    DateTime dtimeFrom;
                                    if (!DateTime.TryParseExact(sFilterVar, sDateParseFormat,
                                                            System.Globalization.CultureInfo.InvariantCulture,
                                                            System.Globalization.DateTimeStyles.None,
                                                            out dtimeFrom))
                                    {
                                        break;
                                    }
                                    // A date without an operator matches the whole day: from its
                                    // midnight up to, but not including, midnight of the next day.
                                    DateTime dtimeTo = dtimeFrom.AddDays(1);
                                    //Annahme: Format: d.M.yyyy
                                    // <date> <= x < (date + 1)
                                    sRet += sAndString + " (" + dgvfCol.dgvCol.DataPropertyName + " >= '" +
                                                                dtimeFrom.Date.ToString() + "') and (" +
                                                                dgvfCol.dgvCol.DataPropertyName + " < '" +
                                                                dtimeTo.Date.ToString() + "') ";
                                }
                                break;
                            default:
                                // Substring match anywhere in the value, as "ab" giving "X like
                                // '%ab%'"; the whole trimmed text is used.
                                sRet += sAndString + dgvfCol.dgvCol.DataPropertyName + 
                                        " like '%" + sFilterVar.Replace("'", "''") + "%'";
                                break;
                        }   // Ende: switch(stype)
                        sAndString = " and ";

                    }   // Ende: if (sFilterVar != null && ...

                }   // Ende: if (dgvfCol.txtFilter.Text != null && ...


            }   // Ende: Datagridview-Spaltendurchlauf

            return sRet;
        }

        /// <summary>
        /// Null when no box exists for this column Index; FilterPosActualize stops its layout
        /// there.
        /// </summary>
        public DgvFilterColumn GetDgvFilterColumn(int piIndex)
        {
            if (htDgvFilterColumns.ContainsKey(piIndex))
            {
                return (DgvFilterColumn)htDgvFilterColumns[piIndex];
            }
            else
            {
                return null;
            }
        }





        public DataGridView GetSyDataGridView
        {
            get
            {
                return sdgvGrid;
            }
        }

        /// <summary>
        /// Returns the live table, not a copy, with Index keys and DgvFilterColumn values.
        /// </summary>
        public Hashtable GetDgvFilterColumns
        {
            get
            {
                return htDgvFilterColumns;
            }
        }

        // Setzt zusätzlichen Class-Filter,
        // z.B "sRate > 1000"
        public string Filter
        {
            get
            {
                return sUserFilter;
            }
            set
            {
                // Null or whitespace clears the extra filter. The new value is applied at once,
                // which requires DataSource to be a BindingSource.
                sUserFilter = (value == null || value.Trim().Length <= 0)
                                ? ""
                                : value.Trim();
                ((BindingSource)sdgvGrid.DataSource).Filter = GenFilterString();
            }
        }

        /// <summary>
        /// Reapplies the boxes and user filter; unlike typing in a box, it does not call
        /// fFilterChanged.
        /// </summary>
        public void ActualizeFilter()
        {
            ((BindingSource)sdgvGrid.DataSource).Filter = GenFilterString();
        }

        // Alle TextBoxes (TextBox) in ein Array packen
        public TextBox[] GetFilterBoxesArray
        {
            get
            {
                // A new array on each call, in the table's enumeration order.
                ArrayList listFilterBoxes = new ArrayList();
                foreach (DictionaryEntry de in htDgvFilterColumns)
                {
                    DgvFilterColumn dgvFilterCol = (DgvFilterColumn)de.Value;
                    listFilterBoxes.Add(dgvFilterCol.txtFilter);
                }
                return (TextBox[])listFilterBoxes.ToArray(typeof(TextBox));
            }
        }

        /// <summary>
        /// Each call makes a new blank grey label and replaces lblLeft; only the latest one is
        /// moved by FilterPosActualize. It covers the strip over the row headers.
        /// </summary>
        public Label GetLeft()
        {
            lblLeft = new Label();
            lblLeft.Location = ptLeft;
            lblLeft.Size = szLeft;
            lblLeft.Visible = false;
            lblLeft.BackColor = Color.LightGray;
            lblLeft.AutoSize = false;
            lblLeft.UseMnemonic = false;
            lblLeft.Text = "";
            lblLeft.Name = "LabelLeft." + sdgvGrid.Name;
            lblLeft.Visible = true;
            lblLeft.Show();
            return lblLeft;
        }

        /// <summary>
        /// Like GetLeft, for the strip right of the last box.
        /// </summary>
        public Label GetRight()
        {
            lblRight = new Label();
            lblRight.Location = ptRight;
            lblRight.Size = szRight;
            lblRight.Visible = false;
            lblRight.BackColor = Color.LightGray;
            lblRight.AutoSize = false;
            lblRight.UseMnemonic = false;
            lblRight.Text = "";
            lblRight.Name = "LabelRight." + sdgvGrid.Name;
            lblRight.Visible = true;
            lblRight.Show();
            return lblRight;
        }

        /// <summary>
        /// Text describing the right label's place and size and the stored box count.
        /// </summary>
        public string KoorRight()
        {
            return "lblRight: X,Y=" + ptRight.X + "," + ptRight.Y +
                           "   W,H=" + szRight.Width + "," + szRight.Height +
                           "    FieldCnt=" + iFieldCnt.ToString();
        }

        public void FilterPosActualize()
        {
            // Lays out using the grid's current horizontal scroll offset.
            FilterPosActualize(sdgvGrid.HorizontalScrollingOffset);
        }

        /// <summary>
        /// Example: grid at X=10, row headers 40 wide, offset 0, visible columns 100 and 60 wide:
        /// boxes at X=50 and X=150, right edge 210.
        /// </summary>
        public void FilterPosActualize(int iOffsetLeft)
        {
            if (sdgvGrid == null)
            {
                return;
            }
            // erster Spalte ermitteln
            DataGridViewColumn dgvCol
                = NaechsteSpalte(-1);

            Point TextPoint = new Point();
            Size TextSize = new Size();

            // nächste ermitteln
            DataGridViewColumn dgvColActual = dgvCol;
            DataGridViewColumn dgvColPrev = dgvCol;

            // LabelLeft
            ptLeft.X = sdgvGrid.Location.X;
            // One header height above the grid, the strip freed by AdaptGridCoord.
            ptLeft.Y = sdgvGrid.Location.Y - sdgvGrid.ColumnHeadersHeight;
            szLeft.Height = sdgvGrid.ColumnHeadersHeight;
            szLeft.Width = sdgvGrid.RowHeadersWidth;

            if (lblLeft != null)
            {
                lblLeft.Location = ptLeft;
                lblLeft.Size = szLeft;
            }

            // Boxes start right of the row headers and are shifted left by the scroll offset to
            // follow the cells.
            int iRightCoord = ptLeft.X + szLeft.Width - iOffsetLeft;
            int iFilterCompleteWidth = szLeft.Width;
            TextPoint.Y = ptLeft.Y;


            int iFieldCntActual = 0;
            while (dgvColActual != null)
            {
                DgvFilterColumn dgvfilterColActual =
                    GetDgvFilterColumn(dgvColActual.Index);
                if (dgvfilterColActual == null)
                {
                    // A visible column without a box ends the layout; boxes of later columns stay
                    // where they were.
                    break;
                }
                TextBox tbColActual = dgvfilterColActual.txtFilter;

                TextPoint.X = iRightCoord;
                iRightCoord += dgvColActual.Width;
                tbColActual.Location = TextPoint;

                TextSize.Width = dgvColActual.Width;
                iFilterCompleteWidth += dgvColActual.Width;
                tbColActual.Size = TextSize;


                // Weiter zur nächsten Spalte
                dgvColPrev = dgvColActual;
                // Follows display order, not Index order, so reordered columns carry their boxes
                // along; hidden columns are skipped.
                dgvColActual = NaechsteSpalte(dgvColPrev.DisplayIndex);
                iFieldCntActual++;

            }   // Ende: while ( dgvColActual != null )


            //Filferbox rechts_neu
            if (iFieldCntActual >= iFieldCnt)
            {
                iFieldCnt = iFieldCntActual;
                ptRight.X = iRightCoord;
                ptRight.Y = sdgvGrid.Location.Y - sdgvGrid.ColumnHeadersHeight;
                // Reaches 100 pixels past the grid's right edge: with grid X=10, width 300 and
                // boxes ending at 210, the width is 10+300-210+100 = 200.
                szRight.Width = sdgvGrid.Location.X + sdgvGrid.Size.Width - iRightCoord + 100;
                szRight.Height = sdgvGrid.ColumnHeadersHeight;

                if (lblRight != null)
                {
                    lblRight.Location = ptRight;
                    lblRight.Size = szRight;
                }
            }
        }

        // Mono's GetFirstColumn/GetNextColumn give null, so the visible columns are walked by
        // display order here.
        private DataGridViewColumn NaechsteSpalte(int iDisplayIndex)
        {
            // Returns the visible column with the smallest DisplayIndex above the given one, or
            // null; -1 yields the first.
            DataGridViewColumn dgvNaechste = null;
            foreach (DataGridViewColumn dgvCol in sdgvGrid.Columns)
            {
                if (dgvCol.Visible && dgvCol.DisplayIndex > iDisplayIndex &&
                    (dgvNaechste == null || dgvCol.DisplayIndex < dgvNaechste.DisplayIndex))
                {
                    dgvNaechste = dgvCol;
                }
            }
            return dgvNaechste;
        }

        private void DataGridView_ColumnAdded(object sender, DataGridViewColumnEventArgs e)
        {
            DataGridView dgvGrid = (DataGridView)sender;
            // The handlers find the line through the grid's Tag, set in the constructor.
            DgvFilterLine dgvFilterLine = (DgvFilterLine)dgvGrid.Tag;
            if (dgvFilterLine != null)
            {
                DgvFilterColumn dgvfilterCol = dgvFilterLine.GetDgvFilterColumn(e.Column.Index);
                if (dgvfilterCol == null)
                {
                    // The new box goes to the grid's current Parent, which need not be the control
                    // given to the constructor.
                    dgvGrid.Parent.Controls.Add(dgvFilterLine.AddNewFilterBox(e.Column).txtFilter);
                }
            }
        }

        private void DataGridView_ColumnWidthChanged(object sender, DataGridViewColumnEventArgs e)
        {
            DataGridView dgvGrid = (DataGridView)sender;
            DgvFilterLine dgvFilterLine = (DgvFilterLine)dgvGrid.Tag;
            if (dgvFilterLine != null)
            {
                dgvFilterLine.FilterPosActualize();
            }
        }

        private void DataGridView_RowHeadersWidthChanged(object sender, EventArgs e)
        {
            DataGridView dgvGrid = (DataGridView)sender;
            DgvFilterLine dgvFilterLine = (DgvFilterLine)dgvGrid.Tag;
            if (dgvFilterLine != null)
            {
                dgvFilterLine.FilterPosActualize();
            }
        }

        private void DataGridView_ColumnDisplayIndexChanged(object sender, DataGridViewColumnEventArgs e)
        {
            DataGridView dgvGrid = (DataGridView)sender;
            DgvFilterLine dgvFilterLine = (DgvFilterLine)dgvGrid.Tag;
            if (dgvFilterLine != null)
            {
                dgvFilterLine.FilterPosActualize();
            }
        }

        private void DataGridView_ScrollEvent(object sender, ScrollEventArgs e)
        {
            // Only horizontal scrolling moves the boxes; e.NewValue is passed on as the offset.
            if (e.ScrollOrientation == ScrollOrientation.HorizontalScroll)
            {
                DataGridView dgvGrid = (DataGridView)sender;
                DgvFilterLine dgvFilterLine = (DgvFilterLine)dgvGrid.Tag;
                if (dgvFilterLine != null)
                {
                    dgvFilterLine.FilterPosActualize(e.NewValue);
                }
            }
        }

        /// <summary>
        /// Applies display positions by column name in array order; null does nothing, unknown
        /// names are skipped and widths are not used. Setting DisplayIndex shifts other columns, so
        /// a later entry can move one placed earlier.
        /// </summary>
        public void ColumnsSetting(DgvColumnValues[] dgvcsarrSettings)
        {
            if (dgvcsarrSettings == null)
            {
                return;
            }
            
            foreach (DgvColumnValues dgvcs in dgvcsarrSettings)
            {
                if (sdgvGrid.Columns.Contains(dgvcs.sColumnName))
                {
                    DataGridViewColumn dgvCol = sdgvGrid.Columns[dgvcs.sColumnName];
                    if (dgvCol != null)
                    {
                        dgvCol.DisplayIndex = dgvcs.iDisplayIndex;
                    }
                }
            }
        }

        // f:ParameterListe ::= DataRow row
        public delegate void FilterChanged(DataRow drActualRow);
    }
}
