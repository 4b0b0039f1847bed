/*
 * Tests the article tree editor form and its filter line through reflection. Private fields and
 * event handlers of FormArtikelbaum are reached by name, and the internal DgvFilterLine type is
 * created with Activator. The first test inserts two articles and then drives drag-and-drop,
 * Delete and F2 through the form's handlers, checking Shopgruppe in the database after each step.
 * The other tests check that the form refuses to load with a bad URL or sortiment option, and that
 * the filter line turns box text into DataView row filters under the German culture.
 */
using System;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using WelviTix.Artikelbaumeditor;
using Xunit;

namespace WelviTix.Tests
{
    public class ArtikelbaumeditorTests
    {
        /// <summary>
        /// Only private instance members are found. A wrong name or a static member gives null from
        /// GetField or GetMethod, and the following GetValue or Invoke then throws.
        /// </summary>
        private static readonly BindingFlags privat = BindingFlags.NonPublic | BindingFlags.Instance;

        /// <summary>
        /// A static constructor runs once, before the first test of this class, even though xUnit
        /// creates a new instance for each test.
        /// </summary>
        static ArtikelbaumeditorTests()
        {
            Umgebung.ServerStarten(Umgebung.Ordner, Umgebung.Ordner);
        }

        private static T Feld<T>(FormArtikelbaum form, string name)
        {
            return (T)typeof(FormArtikelbaum).GetField(name, privat).GetValue(form);
        }

        /// <summary>
        /// The handler receives null as sender, so this works only for handlers that do not read
        /// their sender.
        /// </summary>
        private static void Handler(FormArtikelbaum form, string name, EventArgs e)
        {
            typeof(FormArtikelbaum).GetMethod(name, privat).Invoke(form, new object[] { null, e });
        }

        private static object Shopgruppe(string artikel)
        {
            return Umgebung.Wert("select Shopgruppe from ART where Artikelnummer='" + artikel + "'");
        }

        [Fact]
        public void ArtikelbaumeditorOrdnetPerDropZuUndEntferntPerEntf()
        {
            // BAUM-1 starts without a group and BAUM-2 in group 20. Both carry an old GeaendertAm,
            // so the later check shows that the drop refreshed it.
            Umgebung.Sql("insert into ART (ART_ID, Artikelnummer, Bezeichnung, Shopgruppe, ShopAktiv, GeaendertAm) values " +
                         "(901, 'BAUM-1', 'Baumtest eins', null, 1, '2020-01-01T00:00:00'), (902, 'BAUM-2', 'Baumtest zwei', '20', 1, '2020-01-01T00:00:00')");
            Umgebung.Argumente();
            Program.Verbinden();
            // A separator at the end of the extra fields adds no column.
            string felder = Option.GetOption("ArtikelzuordnungenFelder");
            Option.SetOption("ArtikelzuordnungenFelder", felder + ", ");
            FormArtikelbaum form = null;
            try
            {
                form = new FormArtikelbaum();
                Assert.True(form.LoadedSuccessfully());
                // The group count comes from the sample category tree that the server provides.
                Assert.StartsWith("Artikelbaumeditor: 4 Gruppen,", form.Text);
                form.Show();
                // Pending window messages are processed so the shown form finishes filling its
                // grid and tree before their controls are read.
                Application.DoEvents();
                DataGridView dgv = Feld<DataGridView>(form, "dgvArtikel");
                TreeView tv = Feld<TreeView>(form, "tvGruppen");
                TreeNode kueche = tv.Nodes[0].Nodes["10"];
                Assert.True(dgv.Columns["Artikelnummer"].ReadOnly);
                Assert.False(dgv.Columns["Shopgruppe"].ReadOnly);
                // Filter boxes are named "Filter.<grid>.<column>.<index>". This box belongs to
                // column 1 and must start where that column starts: grid left + row header width +
                // width of column 0.
                Control box = dgv.Parent.Controls["Filter.dgvArtikel.Shopgruppe.1"];
                Assert.Equal(dgv.Left + dgv.RowHeadersWidth + dgv.Columns[0].Width, box.Left);

                // Both articles dragged onto "Küche (10)".
                dgv.ClearSelection();
                foreach (DataGridViewRow row in dgv.Rows)
                    row.Selected = Convert.ToString(row.Cells["Artikelnummer"].Value).StartsWith("BAUM-");
                // DragEventArgs carries screen coordinates, so a point 5 pixels inside the Küche
                // node's client bounds is converted with PointToScreen.
                Point ziel = tv.PointToScreen(new Point(kueche.Bounds.X + 5, kueche.Bounds.Y + 5));
                Handler(form, "tvGruppen_DragDrop", new DragEventArgs(new DataObject(dgv.SelectedRows), 0, ziel.X, ziel.Y, DragDropEffects.Copy, DragDropEffects.Copy));

                Assert.Equal("10", Shopgruppe("BAUM-1"));
                // A dropped group is appended after an existing one with a comma, while an empty
                // Shopgruppe simply becomes "10".
                Assert.Equal("20,10", Shopgruppe("BAUM-2"));
                Assert.True(Convert.ToDateTime(Umgebung.Wert("select GeaendertAm from ART where Artikelnummer='BAUM-1'")) > DateTime.Now.AddDays(-1));

                // The node shows only its articles; Delete takes the group off both.
                tv.SelectedNode = kueche;
                Application.DoEvents();
                Assert.Equal(2, dgv.Rows.Count);
                dgv.SelectAll();
                Handler(form, "dgvArtikel_KeyDown", new KeyEventArgs(Keys.Delete));

                // Removing 10 leaves "" from "10" and "20" from "20,10", and the grid empties
                // because neither article still belongs to the node.
                Assert.Equal("", Shopgruppe("BAUM-1"));
                Assert.Equal("20", Shopgruppe("BAUM-2"));
                Assert.Equal(0, dgv.Rows.Count);

                // F2 opens the shop group cell; the edit is written as well.
                tv.SelectedNode = tv.Nodes[0];
                Application.DoEvents();
                foreach (DataGridViewRow row in dgv.Rows)
                    if (Convert.ToString(row.Cells["Artikelnummer"].Value) == "BAUM-1")
                        dgv.CurrentCell = row.Cells["Artikelnummer"];
                // The current cell is the read-only article number. EditingControl only exists
                // once F2 has started editing a cell, and the shop group cell is the one written.
                Handler(form, "dgvArtikel_KeyDown", new KeyEventArgs(Keys.F2));
                dgv.EditingControl.Text = "11";
                dgv.EndEdit();
                Assert.Equal("11", Shopgruppe("BAUM-1"));
            }
            finally
            {
                // form is still null if the constructor threw.
                form?.Close();
                Option.SetOption("ArtikelzuordnungenFelder", felder);
                Umgebung.Sql("delete from ART where Artikelnummer like 'BAUM-%'");
            }
        }

        /// <summary>
        /// The first row points URLSyAdmin at port 1 on the local host with sortiment 1. The second
        /// row keeps the current URL, since null stands for "unchanged", and asks for sortiment 99.
        /// Both cases must fail to load.
        /// </summary>
        [Theory]
        [InlineData("http://127.0.0.1:1/admin", "1")]
        [InlineData(null, "99")]
        public void ArtikelbaumeditorLaedtOhneKategorienbaumNicht(string url, string sortiment)
        {
            string urlVorher = Option.GetOption("URLSyAdmin");
            string sortimentVorher = Option.GetOption("AttributSortiment");
            try
            {
                Option.SetOption("URLSyAdmin", url ?? urlVorher);
                Option.SetOption("AttributSortiment", sortiment);
                Umgebung.Argumente();
                Program.Verbinden();
                using (FormArtikelbaum form = new FormArtikelbaum())
                    Assert.False(form.LoadedSuccessfully());
            }
            finally
            {
                Option.SetOption("URLSyAdmin", urlVorher);
                Option.SetOption("AttributSortiment", sortimentVorher);
            }
        }

        /// <summary>
        /// Each row gives the column, the box text, the expected filter and the matching rows among
        /// Becher (5, 3 July 10:00, 2.5), Teller (8, 4 July) and Tasse (2, 1 July). "2,5" is read
        /// as a German decimal and matches 2.5. "&gt;= 5" matches 5 and 8. A bare "&lt;" and
        /// "3/7/2024", which is not a de-DE date, give no filter, so all 3 rows pass. A plain date
        /// becomes the range from that midnight to the next and matches only Becher. "&gt;
        /// 3.7.2024" compares with midnight and matches 3 and 4 July.
        /// </summary>
        [Theory]
        [InlineData("Name", "Becher", "Name like '%Becher%'", 1)]
        [InlineData("Menge", "5", "Menge = '5'", 1)]
        [InlineData("Preis", "2,5", "Preis = '2,5'", 1)]
        [InlineData("Menge", ">= 5", "Menge >= '5' ", 2)]
        [InlineData("Menge", "<", "", 3)]
        [InlineData("Datum", "3.7.2024", " (Datum >= '{0}') and (Datum < '{1}') ", 1)]
        [InlineData("Datum", "> 3.7.2024", "Datum > '{0}' ", 2)]
        [InlineData("Datum", "3/7/2024", "", 3)]
        public void FilterzeileFiltertNachTextZahlUndDatum(string spalte, string text, string filter, int zeilen)
        {
            CultureInfo kultur = Thread.CurrentThread.CurrentCulture;
            // on a German system, as the program runs at the user's
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                DataTable dt = new DataTable();
                dt.Columns.Add("Name", typeof(string));
                dt.Columns.Add("Menge", typeof(int));
                dt.Columns.Add("Datum", typeof(DateTime));
                dt.Columns.Add("Preis", typeof(float));
                dt.Rows.Add("Becher", 5, new DateTime(2024, 7, 3, 10, 0, 0), 2.5f);
                dt.Rows.Add("Teller", 8, new DateTime(2024, 7, 4, 9, 0, 0), 8f);
                dt.Rows.Add("Tasse", 2, new DateTime(2024, 7, 1), 2f);
                Panel panel = new Panel();
                object zeile = Filterzeile(dt, panel);

                // The box index is the table ordinal, because Filterzeile adds the grid columns in
                // table order.
                panel.Controls["Filter.dgv." + spalte + "." + dt.Columns[spalte].Ordinal].Text = text;
                string ergebnis = (string)zeile.GetType().GetMethod("GenFilterString").Invoke(zeile, null);

                // The {0} and {1} dates are formatted by string.Format under de-DE, the culture
                // the filter line also uses here.
                Assert.Equal(string.Format(filter, new DateTime(2024, 7, 3), new DateTime(2024, 7, 4)), ergebnis);
                // Applying the string as RowFilter proves it is a valid DataView expression and
                // counts the rows it keeps.
                Assert.Equal(zeilen, new DataView(dt) { RowFilter = ergebnis }.Count);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = kultur;
            }
        }

        [Fact]
        public void FilterzeileLeertBoxenMitEnterUndLegtBoxFuerNeueSpalteAn()
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("Name", typeof(string));
            dt.Columns.Add("Menge", typeof(int));
            Panel panel = new Panel();
            object zeile = Filterzeile(dt, panel);
            // The handlers are attached with true before the column is added further down, and
            // that step then expects a box for the new column.
            zeile.GetType().GetMethod("SetDataGridViewEventHandler").Invoke(zeile, new object[] { true });

            Control box = panel.Controls["Filter.dgv.Name.0"];
            box.Text = "Becher";
            panel.Controls["Filter.dgv.Menge.1"].Text = "5";
            // The box's Tag holds the object that handles its key presses; an Enter there clears
            // every box of the line, not only this one.
            box.Tag.GetType().GetMethod("TextBox_KeyPress", privat).Invoke(box.Tag, new object[] { box, new KeyPressEventArgs((char)Keys.Enter) });
            Assert.Equal(new[] { "", "" }, new[] { box.Text, panel.Controls["Filter.dgv.Menge.1"].Text });

            ((DataGridView)panel.Controls["dgv"]).Columns.Add("Neu", "Neu");
            // The new column sits at index 2, so its box gets index 2 in its name.
            Assert.NotNull(panel.Controls["Filter.dgv.Neu.2"]);
        }

        /// <summary> A grid for the table's columns in the panel, with its filter line. </summary>
        private static object Filterzeile(DataTable dt, Panel panel)
        {
            // The grid is named "dgv", so its boxes are named "Filter.dgv.…".
            DataGridView dgv = new DataGridView { Name = "dgv" };
            panel.Controls.Add(dgv);
            foreach (DataColumn dc in dt.Columns)
                dgv.Columns.Add(new DataGridViewTextBoxColumn { Name = dc.ColumnName, DataPropertyName = dc.ColumnName, ValueType = dc.DataType });
            // The type is looked up by its full name in the form's assembly; GetType returns null
            // if the name does not match, and CreateInstance then throws.
            Type typ = typeof(FormArtikelbaum).Assembly.GetType("WelviTix.Artikelbaumeditor.DgvFilterLine");
            return Activator.CreateInstance(typ, dgv, panel, null);
        }
    }
}
