/*
 * Links one grid column to the TextBox that filters it. The constructor sizes the box to the
 * column width and header height, names it and sets its tab order, while DgvFilterLine places it
 * and adds it to a parent. Typing rebuilds the filter for all boxes through the owning
 * DgvFilterLine, applies it to the grid's BindingSource and reports the current row to the line's
 * callback. Enter empties every box of the line.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Data;
using System.Collections;

namespace WelviTix.Artikelbaumeditor
{
    class DgvFilterColumn
    {
        public DataGridViewColumn dgvCol;
        /// <summary>
        /// Created and sized here, but placed and added to a parent control by DgvFilterLine.
        /// </summary>
        public TextBox txtFilter;
        public DgvFilterLine dgvFilterLine;

        private DataGridView sdgvGrid;
        private String Name;
        private int iCnt;

        #region TextBoxEvent Area

        private void TextBox_TextChanged(object sender, EventArgs e)
        {
            try
            {
                TextBox tbText = (TextBox)sender;

                // The Tag set in the constructor leads back to the instance owning the box that
                // raised the event.
                DgvFilterColumn dgvfilterCol = (DgvFilterColumn)tbText.Tag;

                // Filter auf der Datasource aktualieren
                DgvFilterLine dgvFilterLine = dgvfilterCol.dgvFilterLine;
                DataGridView eDataGridView = dgvfilterCol.sdgvGrid;

                // Filterfunktion
                if (sdgvGrid.DataSource != null)
                {
                    // Filter auf der Binding-Source (DataTable) aktualieren
                    string sFilter = dgvFilterLine.GenFilterString();
                    ((BindingSource)sdgvGrid.DataSource).Filter = sFilter;

                    // The callback gets the DataRow behind the grid's current row after the new
                    // filter is applied, or null when no row is current, as when the filter
                    // matches nothing.
                    if (dgvFilterLine.fFilterChanged != null)
                    {
                        if (eDataGridView.CurrentRow != null)
                        {
                            // Requires the bound items to be DataRowView, as from a BindingSource
                            // over a DataTable or DataView.
                            DataRow drActual = ((DataRowView)eDataGridView.CurrentRow.DataBoundItem).Row;
                            dgvFilterLine.fFilterChanged(drActual);
                        }
                        else
                        {
                            dgvFilterLine.fFilterChanged(null);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, such as a DataSource that is not a BindingSource or an expression
                // the DataView rejects, is shown to the user instead of propagating.
                MessageBox.Show(ex.Message, Application.ProductName,
                   MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

        }

        // alle Filterboxen löschen, wenn ENTER gedrückt wird
        private void TextBox_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Emptying a box raises its TextChanged when it held text, so the filter is rebuilt
            // once per cleared box.
            if (e.KeyChar == (char)Keys.Enter)
            {
                // Gesamten Text löschen
                foreach (DictionaryEntry de in dgvFilterLine.GetDgvFilterColumns)
                {
                    DgvFilterColumn dgvFilterCol = (DgvFilterColumn)de.Value;
                    dgvFilterCol.txtFilter.Text = "";
                }
            }
        }

        #endregion

        #region Konstruktor Area

        public DgvFilterColumn(
            DataGridViewColumn pdgvCol,
            DgvFilterLine pdgvFilterLine)
        {
            dgvCol = pdgvCol;
            int iPrevIndex = dgvCol.DataGridView.TabIndex;
            bool bIsTabStop = dgvCol.DataGridView.TabStop;
            // Read before this column is put into the line's table, so it counts only earlier
            // boxes: grid TabIndex 3 with two boxes already present gives TabIndex 6.
            int iArrLength = pdgvFilterLine.GetFilterBoxesArray.Length;

            dgvFilterLine = pdgvFilterLine;
            sdgvGrid = dgvFilterLine.GetSyDataGridView;
            txtFilter = new TextBox();
            txtFilter.Text = "";
            txtFilter.Tag = this;


            // Größe: 
            //      Höhe: Höhe der Column-Headers
            //      Breite: Breite der aktualisierten Column 
            Size szActual = new Size();
            szActual.Height = sdgvGrid.ColumnHeadersHeight;
            szActual.Width = pdgvCol.Width;
            txtFilter.Size = szActual;

            txtFilter.Visible = true;
            txtFilter.Enabled = true;
            txtFilter.Anchor = sdgvGrid.Anchor;

            txtFilter.TabIndex = iPrevIndex + iArrLength + 1;
            txtFilter.TabStop = bIsTabStop;
            Name = "Filter." + sdgvGrid.Name + "." + dgvCol.Name + "." + pdgvCol.Index.ToString();
            txtFilter.Name = Name;

            txtFilter.Show();

            //------------------
            // Eventhandler
            //------------------
            txtFilter.TextChanged += new System.EventHandler(TextBox_TextChanged);
            txtFilter.KeyPress += new KeyPressEventHandler(TextBox_KeyPress);

        }

        #endregion
    }
}
