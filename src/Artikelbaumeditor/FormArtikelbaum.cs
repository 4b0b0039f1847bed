/*
 * Lists articles in a grid and shop categories in a tree, and lets the user assign articles to
 * categories by dropping grid rows on a node, pressing Delete, or editing the shop group cell
 * after F2. The constructor builds the columns from options, reads every article row from
 * Selectline.Instance, binds the grid through a BindingSource with a filter line, and builds the
 * tree from category JSON fetched over HTTP. A row's shop group field holds a separated list of
 * node names. htTreeViewNodes maps these names to tree nodes, so the current row's groups can be
 * highlighted. Every change to a list is written back at once through
 * WriteGruppenSelectLineArtikel, and selecting a node filters the grid to rows whose list names
 * it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using Jayrock.Json;
using Jayrock.Json.Conversion;
using log4net;
using System.Net;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using WelviTix.Prozess;


namespace WelviTix.Artikelbaumeditor
{
  public class FormArtikelbaum : Form
  {
    private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    private const char   cTrennChar = ',';
    /// <summary>
    /// String form of the separator, used by String.Join and by the concatenation in the Delete
    /// handler; rebuilt lists are therefore always comma-joined.
    /// </summary>
    private string sTrennChar = cTrennChar.ToString();
    // Stored lists may also be separated by semicolons or spaces, as the drop handler accepts.
    private char[] arrchrTrenner = new char[] { cTrennChar, ';', ' ' };

    /// <summary>
    /// Name of the article number column. The constructor sets it to "Artikelnummer" before
    /// InitializeDataTable reads it.
    /// </summary>
    private string feldArtikelnummer;
    private string feldShopgruppe;
    /// <summary>
    /// Maps column names (keys) to header texts (values). The keys also form the field list that
    /// LoadTable requests for each article.
    /// </summary>
    private Dictionary<string, string> felderArtikelTabelle = new Dictionary<string, string>();
    
    /// <summary>
    /// Node currently marked LightBlue. It is the node whose number the Delete key removes; it
    /// stays null while the tree is empty.
    /// </summary>
    private TreeNode          tnActual;
    /// <summary>
    /// Row whose groups are highlighted in the tree. It is set by the filter callback, by a
    /// position change and by node selection.
    /// </summary>
    private DataRow           drActualRow;
    /// <summary>
    /// True after a highlight pass, so clearing walks the nodes only when colours may be set.
    /// </summary>
    private bool              bZeigeGruppen;
    
    /// <summary>
    /// Default background captured from the root node, used to unmark the previously selected node.
    /// </summary>
    private Color             bcTreeNode;

    private DgvColumnValues[] dgvcvGridColumnsSettings = new DgvColumnValues[] { };

    /// <summary>
    /// Trimmed category number to TreeNode. For repeated numbers only the first node is kept.
    /// </summary>
    private Hashtable htTreeViewNodes = new Hashtable();
    
    private Cursor poCursor;

    private IContainer components;
    private SplitContainer splitContainer1;
    private TreeView tvGruppen;
    private DataSet dsDataSet;
    private DataTable dtArtikel;
    private BindingSource bsArtikel;
    /// <summary>
    /// Later code casts this grid's Tag to DgvFilterLine to set or reapply the row filter.
    /// </summary>
    private MyDataGridView dgvArtikel;
    private GroupBox groupBoxOptionen;
    private Button btnKompletteListe;
    private Button btnBaumAufUndZu;
    private CheckBox chkDynTree;
    private CheckBox chkGruppen;
    private Button buttonSchliessen;
    private CheckBox checkBoxArtikelFilter;

    /// <summary>
    /// The order matters: the shop group field name must be known before the columns are built, the
    /// columns before rows are read, and the table before it is bound. If no article or no category
    /// was loaded, the display setup below is skipped and LoadedSuccessfully reports false.
    /// </summary>
    public FormArtikelbaum()
    {
      InitializeComponent();

      feldArtikelnummer = "Artikelnummer";
      feldShopgruppe = Option.GetOption("SelectlineShopgruppe");

      InitializeDataTable();

      LoadTable();
      LoadDataGridView();
      LoadTreeView();
      if ((dtArtikel.Rows.Count > 0) && (tvGruppen.Nodes.Count > 0))
      {
        // The title shows the group and article counts with group separators; this branch is
        // reached only when both counts are above zero.
        this.Text = String.Format("Artikelbaumeditor: {0} Gruppen, {1} Artikel", htTreeViewNodes.Count.ToString("#,#####"), dsDataSet.Tables["Artikel"].Rows.Count.ToString("#,#####"));
        // An empty Tag is not "zu", so WechsleAnzeigeBaum takes its expand branch. It opens the
        // whole tree, turns off the dynamic tree, and selects the root with all articles shown.
        btnBaumAufUndZu.Tag = "";
        WechsleAnzeigeBaum();
        chkGruppen.Checked = true;
        WechsleAnzeigeZugeordneteGruppen();
        dgvArtikel.Select();
      }
    }

    /// <summary>
    /// Repeats the constructor's test, so the caller can decide whether to show the form.
    /// </summary>
    public bool LoadedSuccessfully() {
      return ((dtArtikel.Rows.Count > 0) && (tvGruppen.Nodes.Count > 0));
    }

    #region Berechnung der Tabellen... die Arbeit wird auf dem Client gemacht

    private void InitializeDataTable()
    {
      // The two fixed fields get German header texts whatever the configured shop group field is
      // called; extra fields show their own name.
      felderArtikelTabelle.Add(feldArtikelnummer, "Artikelnummer");
      felderArtikelTabelle.Add(feldShopgruppe, "Shopgruppe");

      // The configured extra fields may be separated by commas, semicolons or spaces; the empty
      // names that an empty option or a separator at either end gives are left out. A name equal
      // to the article number, the shop group or another entry makes Dictionary.Add throw and
      // stops the form from constructing.
      String[] arrFelder = Regex.Split(Option.GetOption("ArtikelzuordnungenFelder"), "[,; ]+");
      foreach (string s in arrFelder)
      {
        if (s != "")
          felderArtikelTabelle.Add(s, s);
      }

      // One column per key, with the default string type. The columns are added in the order the
      // dictionary enumerates.
      DataColumn dcSpalte;
      foreach (KeyValuePair<string, string> kvp in felderArtikelTabelle)
      {
        dcSpalte = new DataColumn();
        dcSpalte.ColumnName = kvp.Key;
        dtArtikel.Columns.Add(dcSpalte);
      }
    }

    private object _getDragData()
    {
      return dgvArtikel.SelectedRows;
    }

    /// <summary>
    /// Only one previous cursor is stored. A second switch to the cursor already shown, as
    /// WechsleAnzeigeBaum makes, keeps the one saved first, so the restore returns it.
    /// </summary>
    public void CursorWechseln(Cursor toCursor)
    {
      if (Cursor.Current != toCursor)
        poCursor = Cursor.Current;
      Cursor.Current = toCursor;
    }

    /// <summary>
    /// Restores the cursor saved by the overload above; it is meant to be called after it.
    /// </summary>
    public void CursorWechseln()
    {
      Cursor.Current = poCursor;
    }

    /// <summary>
    /// Every column except the shop group becomes read-only, and its header comes from
    /// felderArtikelTabelle. A grid column whose name is not a key there would throw
    /// KeyNotFoundException.
    /// </summary>
    private void LoadDataGridView() {
      // Mono binds the grid again when its window is created, with new columns that lose the
      // settings below; so the window is created first.
      IntPtr hGrid = dgvArtikel.Handle;
      bsArtikel.DataSource = dsDataSet.Tables["Artikel"];

      dgvArtikel.DataSource = bsArtikel;
      dgvArtikel.ReadOnly = false;

      foreach (DataGridViewColumn dgvc in dgvArtikel.Columns)
      {
        if (!dgvc.Name.Equals(feldShopgruppe))
        {
          dgvc.ReadOnly = true;
        }
        dgvc.HeaderText = felderArtikelTabelle[dgvc.Name];
      }
      // The filter line is placed in the grid panel. It reports the row that becomes current
      // through DgvFilter_Changed.
      DgvFilterLine poFilter = new DgvFilterLine(dgvArtikel, splitContainer1.Panel2, DgvFilter_Changed);
      poFilter.SetDataGridViewEventHandler(false);
      poFilter.ColumnsSetting(dgvcvGridColumnsSettings);
    }

    private String RandomString(int size, bool lowerCase, int piStartwert)
    {
      StringBuilder builder = new StringBuilder();
      Random random = new Random(piStartwert);
      char ch;
      for (int i = 0; i < size; i++)
      {
        ch = Convert.ToChar(Convert.ToInt32(Math.Floor(26 * random.NextDouble() + 65)));
        builder.Append(ch);
      }
      if (lowerCase)
        return builder.ToString().ToLower();
      return builder.ToString();
    }

    /// <summary>
    /// The configured article filter is set as Where on the shared Selectline.Instance before
    /// reading, so unticking the box reads all articles.
    /// </summary>
    private void LoadTable()
    {
      if (checkBoxArtikelFilter.Checked)
      {
        Selectline.Instance.Where = Option.GetOption("SelectlineDatenfilterArtikel");
      }
      else
      {
        Selectline.Instance.Where = "";
      }
      dgvArtikel.Visible = false;
      try
      {
        Dictionary<String, object> dict;
        // Each call returns one article as field name to value, and null ends the list. Every
        // returned key must be a column name, or the row assignment throws.
        while ((dict = Selectline.Instance.GetAllArtikel(felderArtikelTabelle.Keys.ToList())) != null)
        {

          DataRow drInsertRow = dtArtikel.NewRow();
          foreach (KeyValuePair<String, object> kvp in dict)
          {
            drInsertRow[kvp.Key] = kvp.Value;
          }
          dtArtikel.Rows.Add(drInsertRow);
        }
      }
      catch (Exception e)
      {
        // Rows read before the failure stay in the table; the user is told the list is incomplete.
        log.ErrorFormat("Fehler: ({0})", e.Message);
        MessageBox.Show(String.Format("Die Artikel konnten nicht vollständig geladen werden: {0}", e.Message), Application.ProductName,
          MessageBoxButtons.OK, MessageBoxIcon.Error);
      }
      dgvArtikel.Visible = true;
    }

    /// <summary>
    /// Sends a GET to the URLSyAdmin address with fixed query values and the AttributSortiment
    /// option as key. It returns the response body as text, or null after any failure, which is
    /// logged.
    /// </summary>
    public string getCategoriesFromShop()
    {
      String strURLCategories = String.Format("{0}?pExtension={1}&pBenutzer={2}&object={3}&key={4}&pDebug=0", Option.GetOption("URLSyAdmin"), "getdata", "admin", "categories", Option.GetOption("AttributSortiment"));

      try
      {

        WebRequest request = WebRequest.Create(strURLCategories);
        request.Credentials = CredentialCache.DefaultCredentials;
        // Closing the response also closes its stream and reader, on every path.
        using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
        {
          log.DebugFormat("Webservice response: {0}", response.StatusDescription);

          Stream dataStream = response.GetResponseStream();
          StreamReader reader = new StreamReader(dataStream);
          string responseFromServer = reader.ReadToEnd();

          reader.Close();
          dataStream.Close();
          response.Close();
          return responseFromServer;
        }
      }
      catch (WebException webex)
      {
        log.DebugFormat("This program is expected to throw WebException on successful run: {0}", webex.Message);
        // For an HTTP error status the error response is logged with its code and description,
        // then closed.
        if (webex.Status == WebExceptionStatus.ProtocolError)
        {
          log.ErrorFormat("Status Code : {0}", Convert.ToInt32(((HttpWebResponse)webex.Response).StatusCode));
          log.ErrorFormat("Status Description : {0}", ((HttpWebResponse)webex.Response).StatusDescription);
          webex.Response.Close();
        }
      }
      catch (Exception ex)
      {
        log.Error(ex.Message);
      }
      return null;
    }

    /// <summary>
    /// Expects an object whose "data" holds "ObjekteBeschreibung" and "Nummer" for the root, and
    /// whose "nodes" array holds the child categories. Any exception, including a wrong cast from a
    /// differently shaped reply, is logged as a warning and leaves the tree as far as it got.
    /// </summary>
    private void LoadSortiment()
    {
      try
      {
        string strResponse = getCategoriesFromShop();
                
        JsonObject jsonObject = (JsonObject)JsonConvert.Import(strResponse);

        if (jsonObject.Contains("data"))
        {
          JsonObject jsObjDaten = (JsonObject)jsonObject["data"];
          if (jsObjDaten.Contains("ObjekteBeschreibung") && jsObjDaten.Contains("Nummer"))
          {
            string typeBeschreibung = (string) jsObjDaten["ObjekteBeschreibung"];
            string nodeNr = (string)jsObjDaten["Nummer"];

            TreeNode nodeRoot = new TreeNode();
            nodeRoot.Name = nodeNr.Trim();
            nodeRoot.Text = String.Format("{0} ({1})", typeBeschreibung, nodeNr);
            nodeRoot.Checked = true;
            // Level tags are read as int by AfterSelect and the double-click handler; 0 marks the
            // root, which shows all articles.
            nodeRoot.Tag = 0; // Level
            htTreeViewNodes.Add(nodeRoot.Name, nodeRoot);
            tvGruppen.Nodes.Add(nodeRoot);
            bcTreeNode = nodeRoot.BackColor;

            // EndUpdate runs in finally, so the tree redraws even if a cast throws partway through
            // the recursion.
            tvGruppen.BeginUpdate();
            try
            {
              JsonArray arrNodes = (JsonArray)jsonObject["nodes"];
              JsonShowNodes(arrNodes, 1, nodeRoot);
            }
            finally
            {
              tvGruppen.EndUpdate();
            }
          }
        }
      }
      catch (Exception e)
      {
        log.WarnFormat("Fehler beim Lesen der Kategorien: {0}", e.Message);
      }
    }

    /// <summary>
    /// Builds the tree depth first. Each entry with "data", "type", a number and a German name
    /// becomes a child of pnNode, tagged with iLevel, and its own "nodes" array is added one level
    /// deeper. For example, the root's children get tag 1 and their children tag 2. An entry that
    /// fails these tests is skipped together with its subtree, and a missing "nodes" array arrives
    /// as null and ends that branch.
    /// </summary>
    void JsonShowNodes(JsonArray pjarrNodes, int iLevel, TreeNode pnNode)
    {
      if (pjarrNodes == null)
        return;

      // An array element that is not an object makes the cast throw, which LoadSortiment catches.
      foreach (JsonObject v in pjarrNodes)
      {
        if (v.Contains("data") && v.Contains("type"))
        {
          JsonObject jsObjDaten = (JsonObject)v["data"];
          if (jsObjDaten.Contains("Nummer"))
          {
            // Casting a missing "Bezeichnung" to JsonObject gives null; such an entry is skipped
            // like one without a German name, and the other categories are still added.
            JsonObject jsObjBezeichnung = (JsonObject)jsObjDaten["Bezeichnung"];
            if (jsObjBezeichnung != null && jsObjBezeichnung.Contains("de"))
            {
              string nodeNr = (string)jsObjDaten["Nummer"];
              string nodeName = (string)jsObjBezeichnung["de"];

              TreeNode node = new TreeNode();
              node.Name = nodeNr.Trim();
              node.Text = String.Format("{0} ({1})", nodeName, nodeNr);
              node.Checked = true;
              node.Tag = iLevel;
              // A repeated number still appears in the tree, but only its first node is found when
              // highlighting.
              if (!htTreeViewNodes.ContainsKey(node.Name))
              {
                htTreeViewNodes.Add(node.Name, node);
              }
              pnNode.Nodes.Add(node);

              JsonArray arrNodes = (JsonArray)v["nodes"];
              JsonShowNodes(arrNodes, iLevel + 1, node);
            }
          }
        }
      }
    }

    private void LoadTreeView()
    {
      // With no category loaded, tnActual stays null, so the Delete key leaves rows unchanged.
      LoadSortiment();
      if (tvGruppen.Nodes.Count > 0)
      {
        tvGruppen.SelectedNode = tvGruppen.Nodes[0];
        tnActual = tvGruppen.SelectedNode;
        tnActual.BackColor = Color.LightBlue;
      }
    }
    #endregion
    /// <summary>
    /// Callback from the filter line with the row now current, possibly null; it keeps the
    /// highlight in step with the grid.
    /// </summary>
    private void DgvFilter_Changed(DataRow pdrActual)
    {
      drActualRow = pdrActual;
      ActualizeZeigeGruppen();
    }

    /// <summary>
    /// Writes the row's article number and full group list as strings. A DBNull cell becomes an
    /// empty string through ToString.
    /// </summary>
    void WriteGruppenSelectLineArtikel(DataRow pdrDataRow)
    {
      Console.WriteLine(
          "Write SL_Artikel: " + pdrDataRow[feldArtikelnummer] + ": " + pdrDataRow[feldShopgruppe]
        );

      Selectline.Instance.UpdateShopgruppen(pdrDataRow[feldArtikelnummer].ToString(), pdrDataRow[feldShopgruppe].ToString());
    }

    /// <summary>
    /// Only dragged grid rows get the Copy effect; any other data leaves the effect at None.
    /// </summary>
    private void tvGruppen_DragEnter(object sender, DragEventArgs e)
    {
      if (e.Data.GetDataPresent(typeof(DataGridViewSelectedRowCollection)))
        e.Effect = DragDropEffects.Copy;
    }

    private void tvGruppen_DragDrop(object sender, DragEventArgs e)
    {
      // Drop coordinates arrive in screen space and are converted before the node lookup. A drop
      // beside every node does nothing.
      Point pPoint = tvGruppen.PointToClient(new Point(e.X, e.Y));
      TreeNode nodeAt = tvGruppen.GetNodeAt(pPoint);
      if (nodeAt != null)
      {
        DataGridViewSelectedRowCollection rows = (DataGridViewSelectedRowCollection)e.Data.GetData(typeof(DataGridViewSelectedRowCollection));
        string lstrGruppenAlt = "";

        foreach (DataGridViewRow row in rows)
        {
          DataRow rowDataRow = ((DataRowView)row.DataBoundItem).Row;
          // The stored list is split on spaces, commas and semicolons, empty pieces are dropped,
          // and the node number is added once. The result is joined with commas and written at
          // once. For example, "3; 7" dropped on node 9 becomes the set 3, 7, 9, while dropped on
          // node 7 it stays 3 and 7.
          lstrGruppenAlt = (rowDataRow[feldShopgruppe] == DBNull.Value) ? "" : ((string)rowDataRow[feldShopgruppe]).Trim();
          HashSet<string> hsGruppen = new HashSet<string>(System.Text.RegularExpressions.Regex.Split(lstrGruppenAlt, "[ ,;]+"));
          hsGruppen.Remove("");
          string lstrGruppe = nodeAt.Name;
          if (!hsGruppen.Contains(lstrGruppe))
          {
            hsGruppen.Add(lstrGruppe);
          }
          rowDataRow[feldShopgruppe] = String.Join(sTrennChar, hsGruppen.ToArray());
          WriteGruppenSelectLineArtikel(rowDataRow);
        }
        ActualizeZeigeGruppen();
      }
    }

    /// <summary>
    /// Only a double-click on the root reruns the selection handler. It resets the filter to all
    /// articles even when the root is already selected and no AfterSelect is raised.
    /// </summary>
    private void tvGruppen_NodeMouseDoubleClick(object sender, TreeNodeMouseClickEventArgs e)
    {
      if ((int)e.Node.Tag == 0)
      {
        TreeViewEventArgs ea = new TreeViewEventArgs(e.Node, TreeViewAction.ByMouse);
        tvGruppen_AfterSelect(sender, ea);
      }
    }

    private void tvGruppen_AfterSelect(object sender, TreeViewEventArgs e)
    {
      if (e != null && e.Node != null)
      {
        if (tnActual != null)
          tnActual.BackColor = bcTreeNode;
        tnActual = e.Node;
        e.Node.BackColor = Color.LightBlue;
        // "1=1" matches every row, so the root shows the complete list.
        if ((int)e.Node.Tag == 0)
        { // Root-Knoten = 0
          ((DgvFilterLine)dgvArtikel.Tag).Filter = "1=1";
        }
        else
        {
          // The pattern matches the number as the whole value, or as the first, a middle or the
          // last item of a comma list without spaces. For node 7 it matches "7", "7,3", "3,7,9"
          // and "3,7", but not "17", "3;7" or "3, 7". Lists written by this form match because
          // they are comma-joined.
          string lstrFilter = String.Format(
                               "{0} LIKE '{1}' OR {0} LIKE '{1},%' OR {0} LIKE '%,{1},%' OR {0} LIKE '%,{1}'",
                               feldShopgruppe,
                               e.Node.Name.Replace(" ", "")
                             );
          ((DgvFilterLine)dgvArtikel.Tag).Filter = lstrFilter;
        }
                
        // After filtering, the grid's current row decides which groups are highlighted. With no
        // row, the highlight is only cleared.
        if (dgvArtikel.CurrentRow != null)
          drActualRow = ((DataRowView)dgvArtikel.CurrentRow.DataBoundItem).Row;
        else
          drActualRow = null;
        ActualizeZeigeGruppen();
      }
    }

    private void dgvArtikel_KeyDown(object sender, KeyEventArgs e)
    {
      if ((e.KeyCode == Keys.Delete) && (tnActual != null))
      {
        DataGridViewSelectedRowCollection rows = dgvArtikel.SelectedRows;
        foreach (DataGridViewRow row in rows)
        {
          DataRow drActualDataRow = ((DataRowView)row.DataBoundItem).Row;
          if (drActualDataRow[feldShopgruppe] != DBNull.Value)
          {
            // Delete removes only the currently marked tree node (tnActual) from each selected
            // row. It splits on commas, semicolons and spaces, and writes the rest comma-joined.
            // Example: "3; 7;9" with node 7 gives "3,9".
            String[] lstrGruppen = ((string)drActualDataRow[feldShopgruppe]).Split(arrchrTrenner, StringSplitOptions.RemoveEmptyEntries);

            string lstrActualGruppen = "";
            string lstrTrennChar = "";
            foreach (string g in lstrGruppen)
            {
              // Items are compared trimmed to the node name, so stray spaces around a separator
              // still match.
              if (g.Trim() != tnActual.Name)
              {
                lstrActualGruppen = lstrActualGruppen + lstrTrennChar + g.Trim();
                lstrTrennChar = sTrennChar;
              }
            }
            drActualDataRow[feldShopgruppe] = lstrActualGruppen;
            WriteGruppenSelectLineArtikel(drActualDataRow);
          }
        }
        ((DgvFilterLine)dgvArtikel.Tag).ActualizeFilter();
        ActualizeZeigeGruppen();
        return;
      }
      // F2 is the only way to edit, because the grid edits only on request and every other column
      // is read-only.
      if (e.KeyCode == Keys.F2 && dgvArtikel.CurrentRow != null)
      {
        dgvArtikel.CurrentCell = dgvArtikel.CurrentRow.Cells[feldShopgruppe];
        dgvArtikel.BeginEdit(false);
      }
    }

    /// <summary>
    /// Colours each of the row's group nodes OrangeRed and expands every ancestor up to the root so
    /// the node is visible. Names with no node in htTreeViewNodes are ignored. With the dynamic
    /// tree on, everything is collapsed first, so only the assigned branches stay open.
    /// </summary>
    private void ZeigeZugeordneteGruppen()
    {
      if (drActualRow == null)
        return;
      if (drActualRow[feldShopgruppe] == DBNull.Value)
        return;
      if (chkDynTree.Checked)
        tvGruppen.CollapseAll();

      string[] lstrGruppen = ((string)drActualRow[feldShopgruppe]).Split(arrchrTrenner, StringSplitOptions.RemoveEmptyEntries);
      foreach (string s in lstrGruppen)
      {
        if (htTreeViewNodes.ContainsKey(s.Trim()))
        {
          TreeNode tn = (TreeNode)htTreeViewNodes[s.Trim()];
          tn.ForeColor = Color.OrangeRed;
          tn.EnsureVisible();
          for (TreeNode nodeParent = tn.Parent; (nodeParent != null); nodeParent = nodeParent.Parent)
          {
            nodeParent.Expand();
            if (nodeParent.Parent == null)
              break;
          }
        }
      }
      // The flag is set even when no name matched, so the next clear resets all colours.
      bZeigeGruppen = true;
    }

    /// <summary>
    /// Resets every node in htTreeViewNodes to black. Only these nodes are ever coloured, so this
    /// covers all highlights.
    /// </summary>
    private void LoescheAnzeigeZugeordneteGruppen()
    {
      if (bZeigeGruppen)
      {
        foreach (DictionaryEntry de in htTreeViewNodes)
        {
          TreeNode tn = (TreeNode)de.Value;
          if (tn.ForeColor != Color.Black)
            tn.ForeColor = Color.Black;
        }
        bZeigeGruppen = false;
      }
    }

    /// <summary>
    /// Redraws the highlight for a new row or list by clearing and then showing. It does nothing
    /// while the checkbox is off, because unticking it has already cleared the colours.
    /// </summary>
    private void ActualizeZeigeGruppen()
    {
      if (chkGruppen.Checked)
      {
        LoescheAnzeigeZugeordneteGruppen();
        ZeigeZugeordneteGruppen();
      }
    }

    private void WechsleAnzeigeZugeordneteGruppen()
    {
      if (chkGruppen.Checked)
      {
        ZeigeZugeordneteGruppen();
      }
      else
      {
        LoescheAnzeigeZugeordneteGruppen();
      }
    }

    private void chkGruppen_CheckedChanged(object sender, EventArgs e)
    {
      WechsleAnzeigeZugeordneteGruppen();
    }

    private void bsArtikel_PositionChanged(object sender, EventArgs e)
    {
      // Mono raises this with position -1 while binding a filled table, where Current throws.
      if (bsArtikel.Position >= 0 && bsArtikel.Current != null)
      {
        drActualRow = ((DataRowView)bsArtikel.Current).Row;
        ActualizeZeigeGruppen();
      }
    }

    private void chkDynTree_CheckedChanged(object sender, EventArgs e)
    {
      ActualizeZeigeGruppen();
    }

    /// <summary>
    /// The Tag records the tree's state: "zu" means it is open and a click collapses it, and any
    /// other value makes the click expand it. Expanding also turns off the dynamic tree, which
    /// would collapse it again on the next row change, and returns to the root with all articles.
    /// </summary>
    private void WechsleAnzeigeBaum()
    {
      CursorWechseln(Cursors.WaitCursor);
      if ((String)btnBaumAufUndZu.Tag == "zu")
      {
        tvGruppen.CollapseAll();
        btnBaumAufUndZu.Tag = "auf";
        btnBaumAufUndZu.Text = "Baum komplett aufklappen";
      }
      else
      {
        CursorWechseln(Cursors.WaitCursor);
        // Suspends drawing so the tree is not repainted once per expanded node.
        tvGruppen.BeginUpdate();
        tvGruppen.ExpandAll();
        tvGruppen.EndUpdate();
        btnBaumAufUndZu.Tag = "zu";
        btnBaumAufUndZu.Text = "Baum komplett zuklappen";
        chkDynTree.Checked = false;
        RootKnotenAktivierenUndKompletteListeAnzeigen();
      }
      CursorWechseln();
    }

    private void btnBaumAufUndZu_Click(object sender, EventArgs e)
    {
      WechsleAnzeigeBaum();
    }

    /// <summary>
    /// Calls the selection handler directly with the root. This marks the root and resets the
    /// filter to all articles without changing the tree's own selection.
    /// </summary>
    private void RootKnotenAktivierenUndKompletteListeAnzeigen()
    {
      tvGruppen.Focus();
      TreeViewEventArgs ea = new TreeViewEventArgs(tvGruppen.Nodes[0], TreeViewAction.Unknown);
      tvGruppen_AfterSelect(tvGruppen, ea);
      if (tvGruppen.Nodes.Count > 0)
      {
        tvGruppen.Nodes[0].EnsureVisible();
      }
    }

    private void btnKompletteListe_Click(object sender, EventArgs e)
    {
      RootKnotenAktivierenUndKompletteListeAnzeigen();
    }

    private void dgvArtikel_CellLeave(object sender, DataGridViewCellEventArgs e)
    {
    }

    private void dgvArtikel_CellBeginEdit(object sender, DataGridViewCellCancelEventArgs e)
    {
    }

    // A shop group cell edited with F2 is written like a drop.
    private void dgvArtikel_CellEndEdit(object sender, DataGridViewCellEventArgs e)
    {
      WriteGruppenSelectLineArtikel(((DataRowView)dgvArtikel.Rows[e.RowIndex].DataBoundItem).Row);
    }

    #region Schließen das Formular

    private void buttonSchliessen_Click(object sender, EventArgs e)
    {
      Close();
    }

    #endregion

    /// <summary>
    /// Clears the rows and reads them again with or without the configured article filter; the
    /// columns and bindings stay.
    /// </summary>
    private void checkBoxArtikelFilter_CheckedChanged(object sender, EventArgs e)
    {
      dtArtikel.Clear();
      LoadTable();
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// Builds the layout: the tree on the left, and the options bar above the article grid on the
    /// right. The article filter box is ticked before its handler is attached, so no reload runs
    /// during construction. The tree-button Tag "auf" set here is replaced by the constructor.
    /// </summary>
    private void InitializeComponent()
    {
      this.components = new Container();
      ComponentResourceManager resources = new ComponentResourceManager(typeof(FormArtikelbaum));
      this.splitContainer1 = new SplitContainer();
      this.tvGruppen = new TreeView();
      this.groupBoxOptionen = new GroupBox();
      this.checkBoxArtikelFilter = new CheckBox();
      this.buttonSchliessen = new Button();
      this.btnKompletteListe = new Button();
      this.btnBaumAufUndZu = new Button();
      this.chkDynTree = new CheckBox();
      this.chkGruppen = new CheckBox();
      this.dgvArtikel = new MyDataGridView();
      this.dsDataSet = new DataSet();
      this.dtArtikel = new DataTable();
      this.bsArtikel = new BindingSource(this.components);
      this.splitContainer1.Panel1.SuspendLayout();
      this.splitContainer1.Panel2.SuspendLayout();
      this.splitContainer1.SuspendLayout();
      this.groupBoxOptionen.SuspendLayout();
      ((ISupportInitialize)(this.dgvArtikel)).BeginInit();
      ((ISupportInitialize)(this.dsDataSet)).BeginInit();
      ((ISupportInitialize)(this.dtArtikel)).BeginInit();
      ((ISupportInitialize)(this.bsArtikel)).BeginInit();
      this.SuspendLayout();
      // 
      // splitContainer1
      // 
      this.splitContainer1.Dock = DockStyle.Fill;
      this.splitContainer1.Location = new Point(0, 0);
      this.splitContainer1.Name = "splitContainer1";
      this.splitContainer1.Panel1.Controls.Add(this.tvGruppen);
      this.splitContainer1.Panel2.Controls.Add(this.groupBoxOptionen);
      this.splitContainer1.Panel2.Controls.Add(this.dgvArtikel);
      this.splitContainer1.Size = new Size(1104, 571);
      this.splitContainer1.SplitterDistance = 257;
      this.splitContainer1.TabIndex = 0;
      // 
      // tvGruppen
      // 
      this.tvGruppen.AllowDrop = true;
      this.tvGruppen.Dock = DockStyle.Fill;
      this.tvGruppen.Location = new Point(0, 0);
      this.tvGruppen.Name = "tvGruppen";
      this.tvGruppen.Size = new Size(257, 571);
      this.tvGruppen.TabIndex = 0;
      this.tvGruppen.AfterSelect += new TreeViewEventHandler(this.tvGruppen_AfterSelect);
      this.tvGruppen.NodeMouseDoubleClick += new TreeNodeMouseClickEventHandler(this.tvGruppen_NodeMouseDoubleClick);
      this.tvGruppen.DragDrop += new DragEventHandler(this.tvGruppen_DragDrop);
      this.tvGruppen.DragEnter += new DragEventHandler(this.tvGruppen_DragEnter);
      // 
      // groupBoxOptionen
      // 
      this.groupBoxOptionen.Controls.Add(this.checkBoxArtikelFilter);
      this.groupBoxOptionen.Controls.Add(this.buttonSchliessen);
      this.groupBoxOptionen.Controls.Add(this.btnKompletteListe);
      this.groupBoxOptionen.Controls.Add(this.btnBaumAufUndZu);
      this.groupBoxOptionen.Controls.Add(this.chkDynTree);
      this.groupBoxOptionen.Controls.Add(this.chkGruppen);
      this.groupBoxOptionen.Dock = DockStyle.Top;
      this.groupBoxOptionen.Location = new Point(0, 0);
      this.groupBoxOptionen.Name = "groupBoxOptionen";
      this.groupBoxOptionen.Size = new Size(843, 50);
      this.groupBoxOptionen.TabIndex = 5;
      this.groupBoxOptionen.TabStop = false;
      this.groupBoxOptionen.Text = "Optionen";
      // 
      // checkBoxArtikelFilter
      // 
      this.checkBoxArtikelFilter.AutoSize = true;
      this.checkBoxArtikelFilter.Checked = true;
      this.checkBoxArtikelFilter.CheckState = CheckState.Checked;
      this.checkBoxArtikelFilter.Location = new Point(275, 19);
      this.checkBoxArtikelFilter.Name = "checkBoxArtikelFilter";
      this.checkBoxArtikelFilter.Size = new Size(74, 17);
      this.checkBoxArtikelFilter.TabIndex = 9;
      this.checkBoxArtikelFilter.Text = "Artikelfilter";
      this.checkBoxArtikelFilter.UseVisualStyleBackColor = true;
      this.checkBoxArtikelFilter.CheckedChanged += new EventHandler(this.checkBoxArtikelFilter_CheckedChanged);
      // 
      // buttonSchliessen
      // 
      this.buttonSchliessen.Anchor = AnchorStyles.Top | AnchorStyles.Right;
      this.buttonSchliessen.Location = new Point(762, 15);
      this.buttonSchliessen.Name = "buttonSchliessen";
      this.buttonSchliessen.Size = new Size(75, 23);
      this.buttonSchliessen.TabIndex = 8;
      this.buttonSchliessen.Text = "Schliessen";
      this.buttonSchliessen.UseVisualStyleBackColor = true;
      this.buttonSchliessen.Click += new EventHandler(this.buttonSchliessen_Click);
      // 
      // btnKompletteListe
      // 
      this.btnKompletteListe.Location = new Point(511, 15);
      this.btnKompletteListe.Name = "btnKompletteListe";
      this.btnKompletteListe.Size = new Size(150, 23);
      this.btnKompletteListe.TabIndex = 7;
      this.btnKompletteListe.Text = "Zeige komplette Liste";
      this.btnKompletteListe.UseVisualStyleBackColor = true;
      this.btnKompletteListe.Click += new EventHandler(this.btnKompletteListe_Click);
      // 
      // btnBaumAufUndZu
      // 
      this.btnBaumAufUndZu.Location = new Point(355, 15);
      this.btnBaumAufUndZu.Name = "btnBaumAufUndZu";
      this.btnBaumAufUndZu.Size = new Size(150, 23);
      this.btnBaumAufUndZu.TabIndex = 6;
      this.btnBaumAufUndZu.Tag = "auf";
      this.btnBaumAufUndZu.Text = "Baum komplett aufklappen";
      this.btnBaumAufUndZu.UseVisualStyleBackColor = true;
      this.btnBaumAufUndZu.Click += new EventHandler(this.btnBaumAufUndZu_Click);
      // 
      // chkDynTree
      // 
      this.chkDynTree.AutoSize = true;
      this.chkDynTree.Location = new Point(152, 19);
      this.chkDynTree.Name = "chkDynTree";
      this.chkDynTree.Size = new Size(117, 17);
      this.chkDynTree.TabIndex = 5;
      this.chkDynTree.Text = "Dynamischer Baum";
      this.chkDynTree.UseVisualStyleBackColor = true;
      this.chkDynTree.CheckedChanged += new EventHandler(this.chkDynTree_CheckedChanged);
      // 
      // chkGruppen
      // 
      this.chkGruppen.AutoSize = true;
      this.chkGruppen.Location = new Point(6, 19);
      this.chkGruppen.Name = "chkGruppen";
      this.chkGruppen.Size = new Size(140, 17);
      this.chkGruppen.TabIndex = 2;
      this.chkGruppen.Text = "Zeige Gruppen im Baum";
      this.chkGruppen.UseVisualStyleBackColor = true;
      this.chkGruppen.CheckedChanged += new EventHandler(this.chkGruppen_CheckedChanged);
      // 
      // dgvArtikel
      // 
      this.dgvArtikel.AllowUserToAddRows = false;
      this.dgvArtikel.AllowUserToDeleteRows = false;
      this.dgvArtikel.AllowUserToOrderColumns = true;
      this.dgvArtikel.AllowMultiRowDrag = true;
      this.dgvArtikel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
      this.dgvArtikel.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
      this.dgvArtikel.EditMode = DataGridViewEditMode.EditProgrammatically;
      this.dgvArtikel.Location = new Point(0, 56);
      this.dgvArtikel.Name = "dgvArtikel";
      this.dgvArtikel.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
      this.dgvArtikel.Size = new Size(843, 515);
      this.dgvArtikel.TabIndex = 0;
      this.dgvArtikel.CellBeginEdit += new DataGridViewCellCancelEventHandler(this.dgvArtikel_CellBeginEdit);
      this.dgvArtikel.CellLeave += new DataGridViewCellEventHandler(this.dgvArtikel_CellLeave);
      this.dgvArtikel.CellEndEdit += new DataGridViewCellEventHandler(this.dgvArtikel_CellEndEdit);
      this.dgvArtikel.KeyDown += new KeyEventHandler(this.dgvArtikel_KeyDown);
      // 
      // dsDataSet
      // 
      this.dsDataSet.DataSetName = "NewDataSet";
      this.dsDataSet.Tables.AddRange(new DataTable[] { this.dtArtikel });
      // 
      // dtArtikel
      // 
      this.dtArtikel.TableName = "Artikel";
      // 
      // bsArtikel
      // 
      this.bsArtikel.PositionChanged += new EventHandler(this.bsArtikel_PositionChanged);
      // 
      // FormArtikelbaum
      // 
      this.AutoScaleDimensions = new SizeF(6F, 13F);
      this.AutoScaleMode = AutoScaleMode.Font;
      this.ClientSize = new Size(1104, 571);
      this.Controls.Add(this.splitContainer1);
      this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
      this.Name = "FormArtikelbaum";
      this.ShowInTaskbar = false;
      this.StartPosition = FormStartPosition.CenterParent;
      this.Text = "Artikelbaumeditor";
      this.WindowState = FormWindowState.Maximized;
      this.splitContainer1.Panel1.ResumeLayout(false);
      this.splitContainer1.Panel2.ResumeLayout(false);
      this.splitContainer1.ResumeLayout(false);
      this.groupBoxOptionen.ResumeLayout(false);
      this.groupBoxOptionen.PerformLayout();
      ((ISupportInitialize)(this.dgvArtikel)).EndInit();
      ((ISupportInitialize)(this.dsDataSet)).EndInit();
      ((ISupportInitialize)(this.dtArtikel)).EndInit();
      ((ISupportInitialize)(this.bsArtikel)).EndInit();
      this.ResumeLayout(false);
    }
  }
}
