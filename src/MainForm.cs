/*
 * Main editing window for a project made of floors, housing units and rooms with water heaters,
 * which shows the simultaneous power figures computed for that project. The tree on the left
 * mirrors the Project object: each node's Tag holds the model object it stands for. Selecting a
 * node makes BaumAusgewaehlt show one of three detail panels. Edits in those panels write straight
 * into the model object, refresh the node text, mark the project as changed and call Berechnen,
 * which fills the summary grid and the offer panel from Pricing.BuildEstimate. Adding, copying or
 * deleting rebuilds the whole tree and then reselects the affected object by reference. The
 * sperrUpdate flag silences the control handlers while code fills the controls.
 */
namespace App.Dle;

using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Drawing;
using System.Globalization;

/// <summary>
/// One Project is edited at a time. The fields below are shared state that almost every handler
/// reads, so they must stay consistent with the selected tree node.
/// </summary>
public class MainForm : Form
{
    #region Felder und Steuerelemente

    /// <summary>
    /// Double Buffering aktivieren, um Flackern bei dynamischen Aktualisierungen zu vermeiden.
    /// </summary>
    protected override CreateParams CreateParams { get { var cp = base.CreateParams; cp.ExStyle |= 0x02000000; return cp; } }


    /// <summary>
    /// Das aktuell bearbeitete Projekt.
    /// </summary>
    private Project projekt;

    /// <summary>
    /// Dateipfad des aktuellen Projekts oder null, wenn noch nie gespeichert wurde.
    /// </summary>
    private string? dateipfad;

    /// <summary>
    /// Kennzeichen, ob seit dem letzten Laden/Speichern Änderungen vorgenommen wurden.
    /// </summary>
    private bool geaendert;

    /// <summary>
    /// Sperrflag, solange Steuerelemente programmgesteuert befüllt werden (verhindert Rückkopplungen).
    /// </summary>
    private bool sperrUpdate;

    /// <summary>
    /// Aktuell im Eigenschaftenbereich bearbeiteter Raum.
    /// </summary>
    private Appliance? aktuellerRaum;

    /// <summary>
    /// Aktuell im Eigenschaftenbereich bearbeitete Etage.
    /// </summary>
    private Floor? aktuelleEtage;

    /// <summary>
    /// Aktuell im Eigenschaftenbereich bearbeitete Wohneinheit (WE).
    /// </summary>
    private Unit? aktuelleWe;

    /// <summary>
    /// Statusanzeige unten.
    /// </summary>
    private ToolStripStatusLabel statusLabel;

    // WE-Baum- und Detail-Elemente
    private TreeView baumWE;
    /// <summary>
    /// At most one of these four panels is visible at a time. ZeigeLeerhinweis, ZeigeEtage, ZeigeWe
    /// and ZeigeRaum each set all four Visible flags.
    /// </summary>
    private Panel pnlLeerhinweis, pnlRaumEigenschaften, pnlWeEigenschaften, pnlEtageEigenschaften;
    /// <summary>
    /// Editable drop-down of catalog room names. Picking a list entry goes through
    /// SelectedIndexChanged, while a typed free name is handled by TextChanged only when
    /// SelectedIndex is -1.
    /// </summary>
    private System.Windows.Forms.ComboBox cbxRaumTyp;
    /// <summary>
    /// Range 0..9999, so a room may have quantity zero. Model values outside the range are clamped
    /// only for display.
    /// </summary>
    private NumericUpDown nudRaumAnzahl;
    /// <summary>
    /// DropDownList of HeaterOutput items. WaehleGeraet matches rooms to items by ToString or by
    /// kilowatts, and may append items during the session.
    /// </summary>
    private ComboBox cbxRaumGeraet;
    private TextBox txtEtageBezeichnung;
    private TextBox txtWeBezeichnung;
    /// <summary>
    /// Range 1..999, written back to Unit.Count.
    /// </summary>
    private NumericUpDown nudWeAnzahl;
    /// <summary>
    /// Free-text fuse rating. The list offers common values, but any typed text is stored as it
    /// stands.
    /// </summary>
    private ComboBox cbxWeAbsicherung;

    // Sonstige UI-Elemente
    private TextBox projektNameBox;
    private Label lblWe;
    private Label lblStrange;
    /// <summary>
    /// Bound to projekt.Version. Berechnen raises its Minimum to the controller count of the
    /// current estimate.
    /// </summary>
    private NumericUpDown strangeBox;

    // Ergebnis-Tabelle
    private Label lblCluster;
    /// <summary>
    /// Installed total. Berechnen uses it as the base for every percentage in the third column.
    /// </summary>
    private Label lblInstalliert;
    private Label lblBasis;
    /// <summary>
    /// Five slots, one per variant index. Slots without a grid row stay null, and Berechnen skips
    /// them.
    /// </summary>
    private Label[] variantenSummen;
    private Label[] variantenAbweichungen;

    // Angebot für den DLE-Controller
    private DleOverviewPanel angebotPanel;

    /// <summary>
    /// Zuletzt gezeigtes Kontextmenü des Baums; der nächste Rechtsklick gibt es frei.
    /// </summary>
    private ContextMenuStrip? baumKontextMenue;

    #endregion

    /// <summary>
    /// InitializeComponent must run first, because NeuesProjekt fills the controls it creates.
    /// Passing true skips the unsaved-changes prompt, since there is nothing to lose yet.
    /// </summary>
    public MainForm()
    {
        // Works together with the WS_EX_COMPOSITED bit set in CreateParams. The form's own paint
        // is buffered, and the child controls are composited.
        DoubleBuffered = true;
        InitializeComponent();
        NeuesProjekt(true);
    }

    /// <summary>
    /// Builds all controls. Controls are docked in reverse order of adding, so the status strip
    /// sits lowest, the menu on top, then the offer panel and the summary grid above the status
    /// strip, and the splitter fills the rest. The project name box and the strands box write into
    /// projekt unless sperrUpdate is set. Load sets the splitter to min(620, width − 320), so a 900
    /// px wide splitter gives 580. Shown moves the strands label once lblWe has its auto size. A
    /// right click selects the node first, so the menu actions work on it, and disposes the
    /// previous context menu.
    /// </summary>
    private void InitializeComponent()
    {
        var assemblyVersion = Assembly.GetExecutingAssembly().GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion ?? "";
        Text = string.IsNullOrEmpty(assemblyVersion) ? "Durchlauferhitzer (DLE) Gleichzeitigkeit" : $"Durchlauferhitzer (DLE) Gleichzeitigkeit  –  {assemblyVersion}";
        StartPosition = FormStartPosition.CenterScreen;
        MinimumSize = new Size(950, 900);
        Size = new Size(1130, 1020);
        Font = new Font("Segoe UI", 9f);

        // MenuStrip
        var menuLeiste = new MenuStrip();
        var dateiMenu = new ToolStripMenuItem("&Datei");
        var mNeu = new ToolStripMenuItem("&Neu", null, (s, ev) => NeuesProjekt()) { ShortcutKeys = Keys.Control | Keys.N };
        var mOeffnen = new ToolStripMenuItem("&Öffnen…", null, (s, ev) => Oeffnen()) { ShortcutKeys = Keys.Control | Keys.O };
        var mSpeichern = new ToolStripMenuItem("&Speichern", null, (s, ev) => Speichern(false)) { ShortcutKeys = Keys.Control | Keys.S };
        var mSpeichernUnter = new ToolStripMenuItem("Speichern &unter…", null, (s, ev) => Speichern(true)) { ShortcutKeys = Keys.Control | Keys.Shift | Keys.S };
        var mDrucken = new ToolStripMenuItem("&Drucken…", null, (s, ev) => Drucken()) { ShortcutKeys = Keys.Control | Keys.P };
        var mExit = new ToolStripMenuItem("&Beenden", null, (s, ev) => Close());
        dateiMenu.DropDownItems.AddRange(new ToolStripItem[] { mNeu, mOeffnen, new ToolStripSeparator(), mSpeichern, mSpeichernUnter, new ToolStripSeparator(), mDrucken, new ToolStripSeparator(), mExit });

        var hilfeMenu = new ToolStripMenuItem("&Hilfe");
        var mHilfe = new ToolStripMenuItem("&Erläuterungen…", null, (s, ev) => HelpDialog.ShowHelp(this));
        var mUeber = new ToolStripMenuItem("&Über…", null, (s, ev) => MessageBox.Show(this,
            "DLE Gleichzeitigkeit\nBerechnung der gleichzeitigen Anschlussleistung\nfür dezentrale elektrische Trinkwassererwärmung.\n\n© 2026 Beispielwerk GmbH\nGebäudesystemtechnik EIB/KNX\nMusterweg 1 · D-00000 Musterstadt\nTel. +49 (0) 0000-000000\ninfo@beispielwerk.example · www.beispielwerk.example",
            "Über", MessageBoxButtons.OK, MessageBoxIcon.Information));
        hilfeMenu.DropDownItems.Add(mHilfe);
        hilfeMenu.DropDownItems.Add(new ToolStripSeparator());
        hilfeMenu.DropDownItems.Add(mUeber);

        menuLeiste.Items.AddRange(new ToolStripItem[] { dateiMenu, hilfeMenu });

        // Obere Leiste
        var oben = new Panel { Dock = DockStyle.Top, Height = 58 };
        var lblProjekt = new Label { Text = "Projektname:", AutoSize = true, Location = new Point(0, 8) };
        projektNameBox = new TextBox { Location = new Point(95, 4), Width = 100, Font = new Font("Segoe UI", 10f, FontStyle.Bold), Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Right };
        projektNameBox.TextChanged += (s, ev) =>
        {
            if (sperrUpdate || projekt is null) { return; }
            projekt.Name = projektNameBox.Text;
            if (baumWE.Nodes.Count > 0) { baumWE.Nodes[0].Text = ProjektKnotenText(); }
            AlsGeaendertMarkieren();
        };
        lblWe = new Label { Text = "Wohneinheiten (WE) gesamt: –", Font = new Font("Segoe UI", 8.5f), ForeColor = Color.DimGray, AutoSize = true, Location = new Point(0, 36) };
        lblStrange = new Label { Text = "Installationsstränge:", Font = new Font("Segoe UI", 8.5f), ForeColor = Color.DimGray, AutoSize = true, Location = new Point(300, 36) };
        strangeBox = new NumericUpDown { Location = new Point(430, 33), Width = 55, Minimum = 1, Maximum = 99, Value = 1, TextAlign = HorizontalAlignment.Center, Font = new Font("Segoe UI", 8.5f) };
        strangeBox.ValueChanged += (s, ev) =>
        {
            if (sperrUpdate || projekt is null) { return; }
            projekt.Version = (int)strangeBox.Value;
            AlsGeaendertMarkieren();
            Berechnen();
        };
        oben.Controls.Add(lblProjekt);
        oben.Controls.Add(projektNameBox);
        oben.Controls.Add(lblWe);
        oben.Controls.Add(lblStrange);
        oben.Controls.Add(strangeBox);

        // Statusleiste
        var statusLeiste = new StatusStrip();
        statusLabel = new ToolStripStatusLabel("Bereit") { Spring = true, TextAlign = ContentAlignment.MiddleLeft };
        var copyrightLabel = new ToolStripStatusLabel("© 2026 Beispielwerk GmbH · www.beispielwerk.example") { TextAlign = ContentAlignment.MiddleRight, ForeColor = Color.Gray };
        statusLeiste.Items.Add(statusLabel);
        statusLeiste.Items.Add(copyrightLabel);

        // Ergebnis-Tabelle unten einsetzen
        var tabellenPanel = ErstelleZusammenfassung();
        tabellenPanel.Dock = DockStyle.Bottom;

        // Mittelbereich: SplitContainer Baum | Eigenschaften
        var splitter = new SplitContainer { Dock = DockStyle.Fill, Orientation = Orientation.Vertical, FixedPanel = FixedPanel.None, BorderStyle = BorderStyle.None };
        splitter.Panel1.Padding = new Padding(8, 8, 0, 8);
        splitter.Panel2.Padding = new Padding(0, 8, 8, 8);
        Load += (s, ev) => splitter.SplitterDistance = Math.Min(620, splitter.Width - 320);
        Shown += (s, ev) =>
        {
            lblStrange.Left = lblWe.Right + 40;
            strangeBox.Left = lblStrange.Right + 6;
        };

        // Baum-Panel (links)
        var baumLayout = new TableLayoutPanel { Dock = DockStyle.Fill, RowCount = 1, ColumnCount = 2 };
        baumLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
        baumLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 106f));

        baumWE = new TreeView
        {
            Dock = DockStyle.Fill,
            HideSelection = false,
            Font = new Font("Segoe UI", 9f),
            ShowLines = true,
            ShowPlusMinus = true,
        };
        baumWE.AfterSelect += (s, ev) => BaumAusgewaehlt(ev.Node);
        baumWE.KeyDown += (s, ev) => { if (ev.KeyCode == Keys.Delete) { EintraegeEntfernen(); } };
        baumWE.NodeMouseClick += (s, ev) =>
        {
            if (ev.Button != MouseButtons.Right) { return; }
            baumWE.SelectedNode = ev.Node;
            baumKontextMenue?.Dispose();
            var contextMenu = baumKontextMenue = new ContextMenuStrip();
            if (ev.Node.Tag is Project)
            {
                contextMenu.Items.Add("+ Etage hinzufügen", null, (o, args) => EtageHinzufuegen());
            }
            else if (ev.Node.Tag is Floor)
            {
                contextMenu.Items.Add("+ WE hinzufügen", null, (o, args) => WeHinzufuegen());
                contextMenu.Items.Add("Etage kopieren", null, (o, args) => EintragKopieren());
                contextMenu.Items.Add(new ToolStripSeparator());
                contextMenu.Items.Add("Umbenennen", null, (o, args) => EintraegeUmbenennen());
                contextMenu.Items.Add("Löschen", null, (o, args) => EintraegeEntfernen());
            }
            else if (ev.Node.Tag is Unit)
            {
                contextMenu.Items.Add("+ Raum hinzufügen", null, (o, args) => RaumHinzufuegen());
                contextMenu.Items.Add("WE kopieren", null, (o, args) => EintragKopieren());
                contextMenu.Items.Add(new ToolStripSeparator());
                contextMenu.Items.Add("Umbenennen", null, (o, args) => EintraegeUmbenennen());
                contextMenu.Items.Add("Löschen", null, (o, args) => EintraegeEntfernen());
            }
            else if (ev.Node.Tag is Appliance)
            {
                contextMenu.Items.Add("Löschen", null, (o, args) => EintraegeEntfernen());
            }
            if (contextMenu.Items.Count > 0)
            {
                contextMenu.Show(baumWE, ev.Location);
            }
        };
        baumLayout.Controls.Add(baumWE, 0, 0);

        var schaltflaechenReihe = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, WrapContents = false, Padding = new Padding(4, 4, 4, 0) };
        var btnEtage = Btn("+ Etage", (o, s) => EtageHinzufuegen());
        var btnWe = Btn("+ WE", (o, s) => WeHinzufuegen());
        var btnRaum = Btn("+ Raum", (o, s) => RaumHinzufuegen());
        var btnUmbenennen = Btn("Umbenennen", (o, s) => EintraegeUmbenennen());
        var btnLoeschen = Btn("Löschen", (o, s) => EintraegeEntfernen());
        schaltflaechenReihe.Controls.AddRange(new Control[] { btnEtage, btnWe, btnRaum, btnUmbenennen, btnLoeschen });
        baumLayout.Controls.Add(schaltflaechenReihe, 1, 0);

        splitter.Panel1.Controls.Add(baumLayout);
        splitter.Panel1.Controls.Add(oben);

        // Detail-Panel (rechts)
        var rechts = new Panel { Dock = DockStyle.Fill };
        pnlLeerhinweis = RechtsLeerhinweis();
        pnlRaumEigenschaften = RechtsRaumEigenschaften();
        pnlEtageEigenschaften = RechtsEtageEigenschaften();
        pnlWeEigenschaften = RechtsWeEigenschaften();
        rechts.Controls.Add(pnlLeerhinweis);
        rechts.Controls.Add(pnlRaumEigenschaften);
        rechts.Controls.Add(pnlEtageEigenschaften);
        rechts.Controls.Add(pnlWeEigenschaften);
        splitter.Panel2.Controls.Add(rechts);

        // Controller-Angebot direkt am Hauptformular platzieren
        angebotPanel = new DleOverviewPanel
        {
            Dock = DockStyle.Bottom,
            Height = 270
        };

        Controls.Add(splitter);
        Controls.Add(tabellenPanel);
        Controls.Add(angebotPanel);
        Controls.Add(menuLeiste);
        Controls.Add(statusLeiste);
        MainMenuStrip = menuLeiste;
        FormClosing += OnFormSchliessen;
    }

    /// <summary>
    /// Fixed 94 px width fits the 106 px button column of the tree layout, together with the 4 px
    /// padding on both sides.
    /// </summary>
    private static Button Btn(string text, EventHandler onClick)
    {
        var btn = new Button { Text = text, Height = 28, Width = 94, Margin = new Padding(0, 0, 0, 4) };
        btn.Click += onClick;
        return btn;
    }

    /// <summary>
    /// Placeholder shown when nothing editable is selected, including the project root node.
    /// </summary>
    private static Panel RechtsLeerhinweis()
    {
        var pnl = new Panel { Dock = DockStyle.Fill };
        var lbl = new Label
        {
            Text = "Wählen Sie links eine Etage, Wohneinheit oder Raum aus,\noder legen Sie über \"+ Etage\" / \"+ WE\" / \"+ Raum\" neue Einträge an.",
            AutoSize = false,
            Dock = DockStyle.Fill,
            TextAlign = ContentAlignment.MiddleCenter,
            ForeColor = Color.Gray,
            Font = new Font("Segoe UI", 10f, FontStyle.Italic)
        };
        pnl.Controls.Add(lbl);
        return pnl;
    }

    // ------------------------------------------------------------------ Rechtes Panel: Etage

    private System.Windows.Forms.Panel RechtsEtageEigenschaften()
    {
        // Starts hidden. ZeigeEtage makes it visible and binds aktuelleEtage before any edit can
        // arrive.
        var pnl = new System.Windows.Forms.Panel { Dock = DockStyle.Fill, Visible = false };
        var lblTitel = new System.Windows.Forms.Label { Text = "Etage bearbeiten", Font = new Font("Segoe UI", 12f, FontStyle.Bold), AutoSize = true, Location = new Point(10, 10) };
        var lblEtBez = new System.Windows.Forms.Label { Text = "Etage:", AutoSize = true, Location = new Point(10, 60) };
        txtEtageBezeichnung = new System.Windows.Forms.TextBox { Location = new Point(100, 56), Width = 280 };
        txtEtageBezeichnung.TextChanged += (s, ev) =>
        {
            // aktuelleEtage is only set while the floor panel is shown, so this handler only ever
            // edits the selected floor.
            if (sperrUpdate || aktuelleEtage is null) { return; }
            aktuelleEtage.Name = txtEtageBezeichnung.Text;
            // The selected node is the floor's node here, because the panel is shown only through
            // its selection.
            if (baumWE.SelectedNode is not null) { baumWE.SelectedNode.Text = aktuelleEtage.Name; }
            AlsGeaendertMarkieren();
        };
        var lblHint = new System.Windows.Forms.Label { Text = "Hinweis: Mit \"+ WE\" können Sie eine Wohneinheit zu dieser Etage hinzufügen.", AutoSize = true, ForeColor = Color.Gray, Location = new Point(10, 100) };
        pnl.Controls.Add(lblTitel);
        pnl.Controls.Add(lblEtBez);
        pnl.Controls.Add(txtEtageBezeichnung);
        pnl.Controls.Add(lblHint);
        return pnl;
    }

    // ------------------------------------------------------------------ Rechtes Panel: Wohneinheit

    private System.Windows.Forms.Panel RechtsWeEigenschaften()
    {
        var pnl = new System.Windows.Forms.Panel { Dock = DockStyle.Fill, Visible = false };
        var lblTitel = new System.Windows.Forms.Label { Text = "Wohneinheit bearbeiten", Font = new System.Drawing.Font("Segoe UI", 12f, System.Drawing.FontStyle.Bold), AutoSize = true, Location = new System.Drawing.Point(10, 10) };
        var lblWeBez = new System.Windows.Forms.Label { Text = "Bezeichnung:", AutoSize = true, Location = new System.Drawing.Point(10, 62) };
        var lblAnz = new System.Windows.Forms.Label { Text = "Anzahl WE:", AutoSize = true, Location = new System.Drawing.Point(10, 102) };
        var lblAbs = new System.Windows.Forms.Label { Text = "Absicherung:", AutoSize = true, Location = new System.Drawing.Point(10, 142) };
        txtWeBezeichnung = new System.Windows.Forms.TextBox { Location = new System.Drawing.Point(100, 58), Width = 190 };
        txtWeBezeichnung.TextChanged += (s, ev) =>
        {
            if (sperrUpdate || aktuelleWe is null) { return; }
            aktuelleWe.Name = txtWeBezeichnung.Text;
            if (baumWE.SelectedNode is not null)
            {
                // The node text is rebuilt with WeKnotenText so the count suffix and the warning
                // prefix survive a rename.
                bool warnung = Pricing.ExceedsLoadLimit(aktuelleWe);
                baumWE.SelectedNode.Text = WeKnotenText(aktuelleWe, warnung);
                baumWE.SelectedNode.ForeColor = warnung ? Color.DarkOrange : SystemColors.WindowText;
            }
            AlsGeaendertMarkieren();
        };
        nudWeAnzahl = new NumericUpDown { Location = new Point(100, 98), Width = 60, TextAlign = HorizontalAlignment.Center, Minimum = 1, Maximum = 999, Value = 1 };
        nudWeAnzahl.ValueChanged += (s, ev) =>
        {
            if (sperrUpdate || aktuelleWe is null) { return; }
            // A count change alters the unit's load, so the node warning, the totals and the
            // estimate are all refreshed.
            aktuelleWe.Count = (int)nudWeAnzahl.Value;
            AktualisiereAnzeigeKnoten();
            AlsGeaendertMarkieren();
            Berechnen();
        };
        // DropDown style allows values that are not in the list. TextChanged fires on each
        // keystroke, storing the raw text and recalculating each time.
        cbxWeAbsicherung = new System.Windows.Forms.ComboBox { Location = new System.Drawing.Point(100, 138), Width = 60, DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDown };
        cbxWeAbsicherung.Items.AddRange(new object[] { "35 A", "40 A", "50 A", "60 A" });
        cbxWeAbsicherung.TextChanged += (s, ev) =>
        {
            if (sperrUpdate || aktuelleWe is null) { return; }
            aktuelleWe.Fuse = cbxWeAbsicherung.Text;
            AlsGeaendertMarkieren();
            Berechnen();
        };
        var lblHint = new System.Windows.Forms.Label { Text = "Hinweis: Mit \"+ Raum\" können Sie einen Raum zu dieser Wohneinheit hinzufügen.", AutoSize = true, ForeColor = System.Drawing.Color.Gray, Location = new System.Drawing.Point(10, 180) };

        pnl.Controls.Add(lblTitel);
        pnl.Controls.Add(lblWeBez);
        pnl.Controls.Add(txtWeBezeichnung);
        pnl.Controls.Add(lblAnz);
        pnl.Controls.Add(nudWeAnzahl);
        pnl.Controls.Add(lblAbs);
        pnl.Controls.Add(cbxWeAbsicherung);
        pnl.Controls.Add(lblHint);
        return pnl;
    }

    // ------------------------------------------------------------------ Rechtes Panel: Raum

    private System.Windows.Forms.Panel RechtsRaumEigenschaften()
    {
        var pnl = new System.Windows.Forms.Panel { Dock = DockStyle.Fill, Visible = false };
        var lblTitel = new System.Windows.Forms.Label { Text = "Raum bearbeiten", Font = new System.Drawing.Font("Segoe UI", 12f, System.Drawing.FontStyle.Bold), AutoSize = true, Location = new System.Drawing.Point(10, 10) };
        var lblRaTyp = new System.Windows.Forms.Label { Text = "Raumtyp:", AutoSize = true, Location = new System.Drawing.Point(10, 60) };
        var lblRaAnz = new System.Windows.Forms.Label { Text = "Stückzahl:", AutoSize = true, Location = new System.Drawing.Point(10, 100) };
        var lblRaGer = new System.Windows.Forms.Label { Text = "Gerät:", AutoSize = true, Location = new System.Drawing.Point(10, 140) };

        cbxRaumTyp = new System.Windows.Forms.ComboBox { Location = new System.Drawing.Point(100, 56), Width = 190, DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDown };
        // Item order follows ApplianceType.Catalog, and ZeigeRaum looks names up
        // case-insensitively in these items.
        foreach (ApplianceType rt in ApplianceType.Catalog)
        {
            cbxRaumTyp.Items.Add(rt.Name);
        }
        // Choosing a catalog room type also applies that type's default heater through
        // WaehleGeraet. WaehleGeraet copies power, model and instant flag into aktuellerRaum and
        // can fire the device box handler, because the lock is not set here.
        cbxRaumTyp.SelectedIndexChanged += (s, ev) =>
        {
            if (sperrUpdate) { return; }
            if (aktuellerRaum is null) { return; }
            var bezeichnung = cbxRaumTyp.SelectedItem as string;
            if (bezeichnung is null) { return; }
            aktuellerRaum.Name = bezeichnung;
            var selected = ApplianceType.FindByName(bezeichnung);
            if (selected is not null) { WaehleGeraet(selected.Model, selected.Power); }
            AktualisiereAnzeigeKnoten();
            AlsGeaendertMarkieren();
            Berechnen();
        };
        // Typing a name that is not in the list only renames the room. The heater stays as it was.
        cbxRaumTyp.TextChanged += (s, ev) =>
        {
            if (sperrUpdate || aktuellerRaum is null) { return; }
            // With a list entry selected, SelectedIndexChanged has already handled the change, so
            // this handler stops.
            if (cbxRaumTyp.SelectedIndex >= 0) { return; }
            aktuellerRaum.Name = cbxRaumTyp.Text;
            AktualisiereAnzeigeKnoten();
            AlsGeaendertMarkieren();
            Berechnen();
        };

        // Zero is allowed, so a room can stay in the unit while adding nothing to the counts.
        nudRaumAnzahl = new NumericUpDown { Location = new Point(100, 96), Width = 60, TextAlign = HorizontalAlignment.Center, Minimum = 0, Maximum = 9999, Value = 1 };
        nudRaumAnzahl.ValueChanged += (s, ev) =>
        {
            if (sperrUpdate || aktuellerRaum is null) { return; }
            aktuellerRaum.Quantity = (int)nudRaumAnzahl.Value;
            AktualisiereAnzeigeKnoten();
            AlsGeaendertMarkieren();
            Berechnen();
        };

        cbxRaumGeraet = new System.Windows.Forms.ComboBox { Location = new System.Drawing.Point(100, 136), Width = 190, DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList };
        foreach (HeaterModel dev in HeaterCatalog.Models)
        {
            // Each catalog model is wrapped in a HeaterOutput, whose ToString is later compared
            // with Appliance.Model.
            cbxRaumGeraet.Items.Add(new HeaterOutput(dev));
        }
        cbxRaumGeraet.SelectedIndexChanged += (s, ev) =>
        {
            if (sperrUpdate || aktuellerRaum is null) { return; }
            // The room keeps three values taken from the chosen item: kilowatts, its display text
            // as Model, and whether it is an instant heater.
            if (cbxRaumGeraet.SelectedItem is HeaterOutput gewaehlt)
            {
                aktuellerRaum.Power = gewaehlt.Kilowatts;
                aktuellerRaum.Model = gewaehlt.ToString();
                aktuellerRaum.Instant = gewaehlt.IsInstant;
                AktualisiereAnzeigeKnoten();
                AlsGeaendertMarkieren();
                Berechnen();
            }
        };

        pnl.Controls.Add(lblTitel);
        pnl.Controls.Add(lblRaTyp);
        pnl.Controls.Add(cbxRaumTyp);
        pnl.Controls.Add(lblRaAnz);
        pnl.Controls.Add(nudRaumAnzahl);
        pnl.Controls.Add(lblRaGer);
        pnl.Controls.Add(cbxRaumGeraet);
        return pnl;
    }

    // ------------------------------------------------------------------ Tabelle Zusammenfassung (Unten)

    private Panel ErstelleZusammenfassung()
    {
        // Fixed height holds the title, the cluster line and a four-row grid of 150 px.
        var panel = new Panel { Height = 225, Padding = new Padding(10, 6, 10, 6), BackColor = Color.FromArgb(245, 245, 245) };

        var titelLabel = new Label { Text = "Zusammenfassung – gleichzeitige Leistung nach Berechnungsvariante", Font = new Font("Segoe UI", 10f, FontStyle.Bold), AutoSize = true, Location = new Point(10, 4) };
        panel.Controls.Add(titelLabel);

        lblCluster = new Label { Text = "Cluster (Raumtyp × Geräteleistung): –", AutoSize = true, Location = new Point(10, 28), Font = new Font("Segoe UI", 9.5f) };
        panel.Controls.Add(lblCluster);

        // The width comes from the panel width at construction time. The anchors then stretch the
        // grid with the panel.
        var raster = new TableLayoutPanel
        {
            Location = new Point(10, 56),
            Size = new Size(panel.Width - 20, 150),
            Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Bottom,
            ColumnCount = 3,
            RowCount = 4,
            BackColor = Color.White,
            CellBorderStyle = TableLayoutPanelCellBorderStyle.Single
        };
        raster.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
        raster.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 120f));
        raster.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 120f));
        // Four equal rows: header, installed total, and the two variant rows that are shown.
        for (int row = 0; row < 4; row++)
        {
            raster.RowStyles.Add(new RowStyle(SizeType.Percent, 25f));
        }

        raster.Controls.Add(Zelle("Berechnungsvariante", true, ContentAlignment.MiddleLeft), 0, 0);
        raster.Controls.Add(Zelle("Σ kW", true, ContentAlignment.MiddleRight), 1, 0);
        raster.Controls.Add(Zelle("Δ zu P_inst", true, ContentAlignment.MiddleRight), 2, 0);

        var directColor = Color.FromArgb(220, 220, 220);
        var lblDirektInstalliert = Zelle("Installierte Gesamtleistung", true, ContentAlignment.MiddleLeft);
        lblDirektInstalliert.BackColor = directColor;
        lblInstalliert = Zelle("– kW", true, ContentAlignment.MiddleRight);
        lblInstalliert.BackColor = directColor;
        lblBasis = Zelle("(Basis)", false, ContentAlignment.MiddleRight);
        lblBasis.BackColor = directColor;
        raster.Controls.Add(lblDirektInstalliert, 0, 1);
        raster.Controls.Add(lblInstalliert, 1, 1);
        raster.Controls.Add(lblBasis, 2, 1);

        // The array index is the variant index shared with Berechnen's value array. Only indexes 2
        // and 4 get a row.
        var varianteNamen = new[] { "Formel aus der Praxis  (ϕ = 0,03 + 0,5/N + 0,47/√N)", "Lehrbuchansatz  (ϕ = 0,1 + 0,9/√N)", "DIN 18015-1 / VDN  (Warmwasser und Allgemein)", "Verbundsteuerung  (V1 · 0,75)", "Quantor DLE-Controller  (Warmwasser und Allgemein)" };
        var varianteColors = new[] { Color.White, Color.FromArgb(255, 250, 220), Color.FromArgb(220, 235, 255), Color.FromArgb(210, 235, 210), Color.FromArgb(195, 225, 195) };

        variantenSummen = new Label[5];
        variantenAbweichungen = new Label[5];
        int rowIndex = 2;
        for (int i = 0; i < 5; i++)
        {
            // Skipping indexes 0, 1 and 3 leaves two variants. rowIndex then takes the values 2
            // and 3, which fits RowCount 4.
            if (i == 0 || i == 1 || i == 3) continue;
            var lblNam = Zelle(varianteNamen[i], false, ContentAlignment.MiddleLeft);
            lblNam.BackColor = varianteColors[i];
            var lblVal = Zelle("– kW", true, ContentAlignment.MiddleRight);
            lblVal.BackColor = varianteColors[i];
            var lblDel = Zelle("–", false, ContentAlignment.MiddleRight);
            lblDel.BackColor = varianteColors[i];
            raster.Controls.Add(lblNam, 0, rowIndex);
            raster.Controls.Add(lblVal, 1, rowIndex);
            raster.Controls.Add(lblDel, 2, rowIndex);
            rowIndex++;
            // Both label arrays are filled only for the shown variants, so entries 0, 1 and 3 stay
            // null.
            variantenSummen[i] = lblVal;
            variantenAbweichungen[i] = lblDel;
        }

        panel.Controls.Add(raster);
        return panel;
    }

    /// <summary>
    /// Shared cell factory: fills its grid cell, with 6 px horizontal padding so text does not
    /// touch the borders.
    /// </summary>
    private static Label Zelle(string text, bool bold, ContentAlignment align = ContentAlignment.MiddleLeft)
    {
        return new Label
        {
            Text = text,
            Dock = DockStyle.Fill,
            TextAlign = align,
            Font = new Font("Segoe UI", 9f, bold ? FontStyle.Bold : FontStyle.Regular),
            Padding = new Padding(6, 0, 6, 0)
        };
    }

    // ------------------------------------------------------------------ Datei-Funktionen

    private void NeuesProjekt(bool silent = false)
    {
        // silent is used by the constructor. Otherwise the user may cancel, or save first, through
        // FortfahrenWennGeaendert.
        if (!silent && !FortfahrenWennGeaendert()) { return; }
        projekt = Project.CreateProject("Neues Projekt");
        // A null path makes the next plain save ask for a file name.
        dateipfad = null;
        geaendert = false;
        Anzeigen();
        StatusMeldung("Neues Projekt erstellt.");
    }

    private void Oeffnen()
    {
        if (!FortfahrenWennGeaendert()) { return; }
        // Asks for unsaved changes before the dialog, so cancelling the prompt never opens a file
        // chooser.
        using var dlg = new OpenFileDialog { Filter = "DLE-Projektdateien (*.dleproj)|*.dleproj|Alle Dateien (*.*)|*.*", Title = "Projekt öffnen" };
        if (dlg.ShowDialog(this) != DialogResult.OK) { return; }
        try
        {
            // The assignments follow Load, so a load that throws leaves the current project, path
            // and changed flag as they were.
            projekt = ProjectStorage.Load(dlg.FileName);
            dateipfad = dlg.FileName;
            geaendert = false;
            Anzeigen();
            StatusMeldung($"Projekt geladen: {Path.GetFileName(dlg.FileName)}");
        }
        catch (Exception ex)
        {
            MessageBox.Show(this, $"Datei konnte nicht geladen werden:\n{ex.Message}", "Fehler beim Laden", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }

    /// <returns>true, wenn gespeichert wurde</returns>
    private bool Speichern(bool unter)
    {
        // Starts from the current path. A save dialog is shown only for "save as" or when the
        // project was never saved.
        var ziel = dateipfad;
        if (unter || string.IsNullOrEmpty(ziel))
        {
            // Suggests a file name from the project name. For example "Haus A/B" becomes "Haus
            // A_B.dleproj".
            using var dlg = new SaveFileDialog { Filter = "DLE-Projektdateien (*.dleproj)|*.dleproj", Title = "Projekt speichern", FileName = Dateiname(projekt?.Name) + ".dleproj" };
            if (dlg.ShowDialog(this) != DialogResult.OK) { return false; }
            ziel = dlg.FileName;
        }
        try
        {
            ProjectStorage.Save(projekt!, ziel);
            // The path and the clean state are set only after Save returned without an exception.
            dateipfad = ziel;
            geaendert = false;
            StatusMeldung($"Gespeichert: {Path.GetFileName(ziel)}");
            return true;
        }
        catch (Exception ex)
        {
            MessageBox.Show(this, $"Datei konnte nicht gespeichert werden:\n{ex.Message}", "Fehler beim Speichern", MessageBoxButtons.OK, MessageBoxIcon.Error);
            return false;
        }
    }

    private static string Dateiname(string? name)
    {
        // Empty or blank names fall back to "Projekt".
        if (string.IsNullOrWhiteSpace(name)) { return "Projekt"; }
        foreach (var c in Path.GetInvalidFileNameChars()) { name = name.Replace(c, '_'); }
        return name;
    }

    /// <summary>
    /// Returns true when there are no changes or the user answers Yes, and false on Cancel. A No
    /// answer calls Speichern(false), which may show a save dialog, and the caller goes on only if
    /// that save succeeded.
    /// </summary>
    private bool FortfahrenWennGeaendert()
    {
        if (!geaendert) { return true; }
        var antwort = MessageBox.Show(this, "Es gibt ungespeicherte Änderungen. Trotzdem fortfahren?", "Ungespeicherte Änderungen", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
        if (antwort == DialogResult.Cancel) { return false; }
        if (antwort == DialogResult.No) { return Speichern(false); }
        return true;
    }

    private void OnFormSchliessen(object? s, FormClosingEventArgs ev)
    {
        // Cancelling the prompt, or a failed save, keeps the window open.
        if (!FortfahrenWennGeaendert()) { ev.Cancel = true; }
    }

    // ------------------------------------------------------------------ Anzeige und Baum-Verwaltung

    private void Anzeigen()
    {
        // Locked while the name box and the strands box are filled, so their handlers neither
        // write back nor mark the project as changed.
        sperrUpdate = true;
        projektNameBox.Text = projekt.Name;
        // Clamped to the box range 1..99, because assigning a Value outside Minimum..Maximum makes
        // NumericUpDown throw; Minimum, raised by Berechnen for the previous project, starts at 1
        // again.
        strangeBox.Minimum = 1;
        strangeBox.Value = Math.Max(1, Math.Min(99, projekt.Version));
        sperrUpdate = false;
        // Rebuilds the tree and selects the first floor, if there is one, which opens its detail
        // panel.
        BaumAufbauen(true);
        // Runs last, after the tree is built, so Berechnen can refresh the unit nodes it walks.
        Berechnen();
    }

    /// <summary>
    /// Throws away all nodes and rebuilds them from the model, so the previous selection is lost.
    /// Callers that need a selection call WaehleKnoten afterwards. BeginUpdate and EndUpdate keep
    /// the control from redrawing after each added node.
    /// </summary>
    private void BaumAufbauen(bool auswaehlen = false)
    {
        baumWE.BeginUpdate();
        baumWE.Nodes.Clear();
        var wurzel = new TreeNode(ProjektKnotenText()) { Tag = projekt };
        foreach (Floor etage in projekt.Floors)
        {
            var etageKnoten = new TreeNode(etage.Name) { Tag = etage };
            foreach (Unit we in etage.Units)
            {
                bool warnung = Pricing.ExceedsLoadLimit(we);
                var weKnoten = new TreeNode(WeKnotenText(we, warnung)) { Tag = we };
                if (warnung) { weKnoten.ForeColor = Color.DarkOrange; }
                foreach (Appliance raum in we.Appliances)
                {
                    weKnoten.Nodes.Add(new TreeNode(RaumKnotenText(raum)) { Tag = raum });
                }
                etageKnoten.Nodes.Add(weKnoten);
            }
            wurzel.Nodes.Add(etageKnoten);
        }
        baumWE.Nodes.Add(wurzel);
        // Every level is expanded, so all rooms are visible after each rebuild.
        wurzel.Expand();
        foreach (TreeNode etageKnoten in wurzel.Nodes)
        {
            etageKnoten.Expand();
            foreach (TreeNode weKnoten in etageKnoten.Nodes) { weKnoten.Expand(); }
        }
        baumWE.EndUpdate();
        // Selecting the first floor fires AfterSelect, which shows its panel. In every other case
        // the empty hint is shown, and any bound object is cleared.
        if (auswaehlen && wurzel.Nodes.Count > 0)
        {
            baumWE.SelectedNode = wurzel.Nodes[0];
            return;
        }
        ZeigeLeerhinweis();
    }

    private string ProjektKnotenText()
    {
        // A blank name gives "Projekt: (unbenannt)".
        return "Projekt: " + (string.IsNullOrWhiteSpace(projekt?.Name) ? "(unbenannt)" : projekt.Name);
    }

    private static string WeKnotenText(Unit we, bool warnung = false)
    {
        // Name "WE 1" with Count 3 and a warning gives "⚠  WE 1  (3×)". With Count 1 and no
        // warning it gives just "WE 1".
        string text = we.Count > 1 ? string.Format("{0}  ({1}×)", we.Name, we.Count) : we.Name;
        if (!warnung) { return text; }
        return "⚠  " + text;
    }

    private static string RaumKnotenText(Appliance raum)
    {
        // With no model set, power 13.5 gives "E-DLH 13,5 kW" under a German culture. The full
        // text then reads for example "Bad – 2× E-DLH 13,5 kW".
        string geraet = !string.IsNullOrWhiteSpace(raum.Model) ? raum.Model : "E-DLH " + raum.Power.ToString("0.#", CultureInfo.CurrentCulture) + " kW";
        return string.Format(CultureInfo.CurrentCulture, "{0} – {1}× {2}", string.IsNullOrWhiteSpace(raum.Name) ? "(Raumtyp?)" : raum.Name, raum.Quantity, geraet);
    }

    /// <summary>
    /// Refreshes only the selected node, after an edit in the detail panel changed its model
    /// object.
    /// </summary>
    private void AktualisiereAnzeigeKnoten()
    {
        if (baumWE.SelectedNode is null) { return; }
        if (baumWE.SelectedNode.Tag is Appliance raum)
        {
            baumWE.SelectedNode.Text = RaumKnotenText(raum);
            return;
        }
        if (baumWE.SelectedNode.Tag is Unit we)
        {
            bool warnung = Pricing.ExceedsLoadLimit(we);
            baumWE.SelectedNode.Text = WeKnotenText(we, warnung);
            baumWE.SelectedNode.ForeColor = warnung ? Color.DarkOrange : SystemColors.WindowText;
            return;
        }
        if (baumWE.SelectedNode.Tag is Floor etage)
        {
            baumWE.SelectedNode.Text = etage.Name;
        }
    }

    /// <summary>
    /// Called from Berechnen. It refreshes every unit node, so a unit's warning colour also changes
    /// when the edit was made on one of its room nodes.
    /// </summary>
    private void AktualisiereWeKnoten()
    {
        if (baumWE.Nodes.Count == 0) { return; }
        foreach (TreeNode etageKnoten in baumWE.Nodes[0].Nodes)
        {
            foreach (TreeNode weKnoten in etageKnoten.Nodes)
            {
                if (weKnoten.Tag is Unit we)
                {
                    bool warnung = Pricing.ExceedsLoadLimit(we);
                    weKnoten.Text = WeKnotenText(we, warnung);
                    weKnoten.ForeColor = warnung ? Color.DarkOrange : SystemColors.WindowText;
                }
            }
        }
    }

    /// <summary>
    /// Dispatches on the type of the node's Tag. The root node holds the Project and falls through
    /// to the empty hint.
    /// </summary>
    private void BaumAusgewaehlt(TreeNode? knoten)
    {
        if (knoten is null)
        {
            ZeigeLeerhinweis();
            return;
        }
        if (knoten.Tag is Appliance raum)
        {
            ZeigeRaum(raum);
            return;
        }
        if (knoten.Tag is Unit we)
        {
            ZeigeWe(we);
            return;
        }
        if (knoten.Tag is Floor etage)
        {
            ZeigeEtage(etage);
            return;
        }
        ZeigeLeerhinweis();
    }

    /// <summary>
    /// Clearing all three bound objects makes every detail handler return early until the next
    /// selection.
    /// </summary>
    private void ZeigeLeerhinweis()
    {
        aktuellerRaum = null;
        aktuelleWe = null;
        aktuelleEtage = null;
        pnlRaumEigenschaften.Visible = false;
        pnlWeEigenschaften.Visible = false;
        pnlEtageEigenschaften.Visible = false;
        pnlLeerhinweis.Visible = true;
    }

    /// <summary>
    /// The lock keeps the TextChanged handler from writing the same name back and marking the
    /// project as changed.
    /// </summary>
    private void ZeigeEtage(Floor etage)
    {
        sperrUpdate = true;
        aktuellerRaum = null;
        aktuelleWe = null;
        aktuelleEtage = etage;
        pnlLeerhinweis.Visible = false;
        pnlRaumEigenschaften.Visible = false;
        pnlWeEigenschaften.Visible = false;
        pnlEtageEigenschaften.Visible = true;
        txtEtageBezeichnung.Text = etage.Name;
        sperrUpdate = false;
    }

    private void ZeigeWe(Unit we)
    {
        sperrUpdate = true;
        aktuellerRaum = null;
        aktuelleWe = we;
        aktuelleEtage = null;
        pnlLeerhinweis.Visible = false;
        pnlRaumEigenschaften.Visible = false;
        pnlEtageEigenschaften.Visible = false;
        pnlWeEigenschaften.Visible = true;
        txtWeBezeichnung.Text = we.Name;
        // Clamps to 1..999 only for display. Count 0 shows as 1 without changing the model,
        // because the handlers are locked.
        nudWeAnzahl.Value = Math.Min(nudWeAnzahl.Maximum, Math.Max(nudWeAnzahl.Minimum, we.Count));
        // A unit without a fuse shows "40 A" but keeps its empty value until the user edits the
        // box.
        cbxWeAbsicherung.Text = string.IsNullOrEmpty(we.Fuse) ? "40 A" : we.Fuse;
        sperrUpdate = false;
    }

    private void ZeigeRaum(Appliance raum)
    {
        sperrUpdate = true;
        aktuellerRaum = raum;
        aktuelleWe = null;
        aktuelleEtage = null;
        pnlLeerhinweis.Visible = false;
        pnlEtageEigenschaften.Visible = false;
        pnlWeEigenschaften.Visible = false;
        pnlRaumEigenschaften.Visible = true;
        // Looks the room name up case-insensitively among the catalog names in the list.
        int index = -1;
        for (int i = 0; i < cbxRaumTyp.Items.Count; i++)
        {
            if (string.Equals((string)cbxRaumTyp.Items[i], raum.Name, StringComparison.OrdinalIgnoreCase))
            {
                index = i;
                break;
            }
        }
        if (index >= 0)
        {
            cbxRaumTyp.SelectedIndex = index;
        }
        else
        {
            // An unknown name is shown as free text with no selection. That way the text handler,
            // not the catalog handler, deals with later edits.
            cbxRaumTyp.SelectedIndex = -1;
            cbxRaumTyp.Text = raum.Name ?? "";
        }
        nudRaumAnzahl.Value = Math.Min(nudRaumAnzahl.Maximum, Math.Max(nudRaumAnzahl.Minimum, raum.Quantity));
        // Runs under the lock. WaehleGeraet still writes the matched item's values into the room,
        // which brings Model in line with the list text without marking a change.
        WaehleGeraet(raum.Model, raum.Power);
        sperrUpdate = false;
    }

    /// <summary>
    /// Finds the device list entry for a room in three steps. First it compares the model text
    /// case-insensitively with each item's ToString, then it compares kilowatts within 1e-6. If
    /// both fail, it appends a new HeaterOutput for that power. For example, 7.2 kW with no match
    /// adds a new last item and selects it. The selected item's values are then copied into
    /// aktuellerRaum, if a room is bound.
    /// </summary>
    private void WaehleGeraet(string modell, double leistung)
    {
        int index = -1;
        if (!string.IsNullOrEmpty(modell))
        {
            for (int i = 0; i < cbxRaumGeraet.Items.Count; i++)
            {
                if (string.Equals(cbxRaumGeraet.Items[i]?.ToString(), modell, StringComparison.OrdinalIgnoreCase))
                {
                    index = i;
                    break;
                }
            }
        }
        if (index < 0)
        {
            for (int i = 0; i < cbxRaumGeraet.Items.Count; i++)
            {
                if (cbxRaumGeraet.Items[i] is HeaterOutput ausgabe && Math.Abs(ausgabe.Kilowatts - leistung) < 1e-06)
                {
                    index = i;
                    break;
                }
            }
        }
        if (index < 0)
        {
            // The appended entry stays in the list for the rest of the session, so later rooms
            // with the same power match it.
            cbxRaumGeraet.Items.Add(new HeaterOutput(leistung));
            index = cbxRaumGeraet.Items.Count - 1;
        }
        cbxRaumGeraet.SelectedIndex = index;
        // aktuellerRaum is null when this is called for something other than a bound room. In that
        // case only the list selection changes.
        if (aktuellerRaum is not null && cbxRaumGeraet.SelectedItem is HeaterOutput gewaehlt)
        {
            aktuellerRaum.Power = gewaehlt.Kilowatts;
            aktuellerRaum.Model = gewaehlt.ToString();
            aktuellerRaum.Instant = gewaehlt.IsInstant;
        }
    }

    // ------------------------------------------------------------------ Einträge bearbeiten

    private void EtageHinzufuegen()
    {
        // Eingabe returns null on cancel. An empty text is accepted as a name.
        string? name = Eingabe("Neue Etage", "Bezeichnung der Etage:", "Neue Etage");
        if (name is null) { return; }
        var etage = new Floor();
        etage.Name = name;
        // Every new floor starts with one unit, which lets AusgewaehlteWe resolve the floor to
        // that unit for "+ Raum".
        etage.Units.Add(Unit.CreateUnit("WE 1"));
        projekt.Floors.Add(etage);
        AlsGeaendertMarkieren();
        // Rebuild, then reselect the new object by reference, then recalculate. Selection needs
        // the rebuilt nodes to exist.
        BaumAufbauen(false);
        WaehleKnoten(etage);
        Berechnen();
    }

    private void WeHinzufuegen()
    {
        // A floor, a unit or a room selection all resolve to their floor.
        Floor? etage = AusgewaehlteEtage();
        if (etage is null)
        {
            MessageBox.Show(this, "Bitte zuerst eine Etage auswählen.", "+ WE", MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }
        // Suggests the next number. A floor with two units proposes "WE 3".
        int nummer = etage.Units.Count + 1;
        string? name = Eingabe("Neue Wohneinheit", "Bezeichnung der Wohneinheit:", "WE " + nummer.ToString());
        if (name is null) { return; }
        Unit we = Unit.CreateUnit(name);
        etage.Units.Add(we);
        AlsGeaendertMarkieren();
        BaumAufbauen(false);
        WaehleKnoten(we);
        Berechnen();
    }

    private void RaumHinzufuegen()
    {
        Unit? we = AusgewaehlteWe();
        if (we is null)
        {
            MessageBox.Show(this, "Bitte zuerst eine Wohneinheit (WE) auswählen.", "+ Raum", MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }
        // A new room takes every default from the first catalog entry, so ApplianceType.Catalog
        // must not be empty.
        var raum = new Appliance();
        raum.Name = ApplianceType.Catalog[0].Name;
        raum.Quantity = 1;
        raum.Power = ApplianceType.Catalog[0].Power;
        raum.Model = ApplianceType.Catalog[0].Model;
        raum.Instant = ApplianceType.Catalog[0].IsInstant;
        we.Appliances.Add(raum);
        AlsGeaendertMarkieren();
        BaumAufbauen(false);
        WaehleKnoten(raum);
        Berechnen();
    }

    private void EintraegeUmbenennen()
    {
        // Only units, floors and the project root are renamed here. Room names come from the room
        // type box.
        TreeNode? knoten = baumWE.SelectedNode;
        if (knoten?.Tag is Unit we)
        {
            string? name = Eingabe("Wohneinheit umbenennen", "Neue Bezeichnung:", we.Name);
            if (name is null) { return; }
            we.Name = name;
            knoten.Text = name;
            // When the panel is visible and the text differs, this assignment fires the box's
            // TextChanged handler. That handler writes the name again and rebuilds the node text
            // with count and warning.
            if (pnlWeEigenschaften.Visible) { txtWeBezeichnung.Text = name; }
            AlsGeaendertMarkieren();
            return;
        }
        if (knoten?.Tag is Floor etage)
        {
            string? name = Eingabe("Etage umbenennen", "Neue Bezeichnung:", etage.Name);
            if (name is null) { return; }
            etage.Name = name;
            knoten.Text = name;
            if (pnlEtageEigenschaften.Visible) { txtEtageBezeichnung.Text = name; }
            AlsGeaendertMarkieren();
            return;
        }
        if (knoten?.Tag is Project)
        {
            string? name = Eingabe("Projekt umbenennen", "Neuer Projektname:", projekt.Name);
            if (name is null) { return; }
            projekt.Name = name;
            // This assignment fires the name box handler as well, which stores the name and
            // updates the root node text.
            projektNameBox.Text = name;
            knoten.Text = ProjektKnotenText();
            AlsGeaendertMarkieren();
            return;
        }
        // Both room nodes and an empty selection end here.
        MessageBox.Show(this, "Räume werden im Detailbereich umbenannt.", "Umbenennen", MessageBoxButtons.OK, MessageBoxIcon.Information);
    }

    /// <summary>
    /// Removes the selected object from the collection of its parent, found through the parent
    /// node's Tag. The root node is never removed. After the rebuild nothing is selected, so the
    /// empty hint shows.
    /// </summary>
    private void EintraegeEntfernen()
    {
        TreeNode? knoten = baumWE.SelectedNode;
        if (knoten is null) { return; }
        if (knoten.Tag is Appliance raum)
        {
            if (MessageBox.Show(this, "Raum löschen?", "Bestätigen", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) { return; }
            (knoten.Parent?.Tag as Unit)?.Appliances.Remove(raum);
        }
        else if (knoten.Tag is Unit we)
        {
            if (MessageBox.Show(this, "Wohneinheit \"" + we.Name + "\" mit allen Räumen löschen?", "Bestätigen", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) { return; }
            (knoten.Parent?.Tag as Floor)?.Units.Remove(we);
        }
        else if (knoten.Tag is Floor etage)
        {
            if (MessageBox.Show(this, "Etage \"" + etage.Name + "\" mit allen Wohneinheiten löschen?", "Bestätigen", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) { return; }
            projekt.Floors.Remove(etage);
        }
        else
        {
            return;
        }
        AlsGeaendertMarkieren();
        BaumAufbauen(false);
        Berechnen();
    }

    /// <summary>
    /// A copied unit joins the same floor. A copied floor is appended at the end of the project. In
    /// both cases the copy is selected afterwards.
    /// </summary>
    private void EintragKopieren()
    {
        TreeNode? knoten = baumWE.SelectedNode;
        if (knoten?.Tag is Unit we)
        {
            if (knoten.Parent?.Tag is not Floor etage) { return; }
            Unit kopie = KopiereWe(we, we.Name + " (Kopie)");
            etage.Units.Add(kopie);
            AlsGeaendertMarkieren();
            BaumAufbauen(false);
            WaehleKnoten(kopie);
            Berechnen();
            return;
        }
        if (knoten?.Tag is Floor quelle)
        {
            Floor kopie = KopiereEtage(quelle, quelle.Name + " (Kopie)");
            projekt.Floors.Add(kopie);
            AlsGeaendertMarkieren();
            BaumAufbauen(false);
            WaehleKnoten(kopie);
            Berechnen();
        }
    }

    /// <summary>
    /// Builds new Appliance objects instead of sharing them, so later edits to the copy leave the
    /// source unit unchanged.
    /// </summary>
    private static Unit KopiereWe(Unit quelle, string name)
    {
        var kopie = new Unit();
        kopie.Name = name;
        kopie.Count = quelle.Count;
        kopie.Fuse = quelle.Fuse;
        foreach (Appliance raum in quelle.Appliances)
        {
            var raumKopie = new Appliance();
            raumKopie.Name = raum.Name;
            raumKopie.Quantity = raum.Quantity;
            raumKopie.Power = raum.Power;
            raumKopie.Model = raum.Model;
            raumKopie.Instant = raum.Instant;
            kopie.Appliances.Add(raumKopie);
        }
        return kopie;
    }

    /// <summary>
    /// Only the floor gets the " (Kopie)" suffix. The copied units keep their names.
    /// </summary>
    private static Floor KopiereEtage(Floor quelle, string name)
    {
        var kopie = new Floor();
        kopie.Name = name;
        foreach (Unit we in quelle.Units)
        {
            kopie.Units.Add(KopiereWe(we, we.Name));
        }
        return kopie;
    }

    /// <summary>
    /// Walks up from the selected node: a floor itself, a unit's parent, or a room's grandparent.
    /// The root and an empty selection give null.
    /// </summary>
    private Floor? AusgewaehlteEtage()
    {
        TreeNode? knoten = baumWE.SelectedNode;
        if (knoten is null) { return null; }
        if (knoten.Tag is Floor etage) { return etage; }
        if (knoten.Tag is Unit && knoten.Parent?.Tag is Floor elternEtage) { return elternEtage; }
        if (knoten.Tag is Appliance && knoten.Parent?.Tag is Unit && knoten.Parent?.Parent?.Tag is Floor grossEtage) { return grossEtage; }
        return null;
    }

    private Unit? AusgewaehlteWe()
    {
        TreeNode? knoten = baumWE.SelectedNode;
        if (knoten is null) { return null; }
        if (knoten.Tag is Unit we) { return we; }
        if (knoten.Tag is Appliance && knoten.Parent?.Tag is Unit elternWe) { return elternWe; }
        // A floor with exactly one unit stands for that unit. This lets "+ Raum" work right after
        // "+ Etage".
        if (knoten.Tag is Floor etage && etage.Units.Count == 1) { return etage.Units[0]; }
        return null;
    }

    /// <summary>
    /// The three overloads compare Tag by reference, so they find exactly the node built for that
    /// object. Setting SelectedNode fires AfterSelect, which shows the matching panel.
    /// </summary>
    private void WaehleKnoten(Floor etage)
    {
        foreach (TreeNode wurzel in baumWE.Nodes)
        {
            foreach (TreeNode etageKnoten in wurzel.Nodes)
            {
                if (etageKnoten.Tag == etage)
                {
                    baumWE.SelectedNode = etageKnoten;
                    return;
                }
            }
        }
    }

    private void WaehleKnoten(Unit we)
    {
        foreach (TreeNode wurzel in baumWE.Nodes)
        {
            foreach (TreeNode etageKnoten in wurzel.Nodes)
            {
                foreach (TreeNode weKnoten in etageKnoten.Nodes)
                {
                    if (weKnoten.Tag == we)
                    {
                        baumWE.SelectedNode = weKnoten;
                        return;
                    }
                }
            }
        }
    }

    private void WaehleKnoten(Appliance raum)
    {
        foreach (TreeNode wurzel in baumWE.Nodes)
        {
            foreach (TreeNode etageKnoten in wurzel.Nodes)
            {
                foreach (TreeNode weKnoten in etageKnoten.Nodes)
                {
                    foreach (TreeNode raumKnoten in weKnoten.Nodes)
                    {
                        if (raumKnoten.Tag == raum)
                        {
                            baumWE.SelectedNode = raumKnoten;
                            return;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Modal prompt that returns the entered text, or null on Abbruch or Escape. Enter presses OK.
    /// </summary>
    private static string? Eingabe(string titel, string frage, string vorgabe)
    {
        using var dlg = new Form { Text = titel, FormBorderStyle = FormBorderStyle.FixedDialog, StartPosition = FormStartPosition.CenterParent, MaximizeBox = false, MinimizeBox = false, ClientSize = new Size(360, 130), Font = new Font("Segoe UI", 9f) };
        var lblFrage = new Label { Text = frage, Location = new Point(12, 12), AutoSize = true };
        var txtAntwort = new TextBox { Text = vorgabe, Location = new Point(12, 38), Width = 336 };
        var btnOk = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(190, 80), Width = 75 };
        var btnAbbruch = new Button { Text = "Abbruch", DialogResult = DialogResult.Cancel, Location = new Point(273, 80), Width = 75 };
        dlg.Controls.AddRange(new Control[] { lblFrage, txtAntwort, btnOk, btnAbbruch });
        dlg.AcceptButton = btnOk;
        dlg.CancelButton = btnAbbruch;
        return dlg.ShowDialog() == DialogResult.OK ? txtAntwort.Text : null;
    }

    // ------------------------------------------------------------------ Berechnung und Status

    private void Berechnen()
    {
        // Guards against a call before any project exists.
        if (projekt is null) { return; }
        Estimate ergebnis = Pricing.BuildEstimate(projekt);
        int weGesamt = 0;
        foreach (Floor etage in projekt.Floors)
        {
            foreach (Unit we in etage.Units)
            {
                // Negative unit counts add nothing to the total.
                weGesamt += Math.Max(0, we.Count);
            }
        }
        lblWe.Text = string.Format("Wohneinheiten (WE) gesamt: {0}", weGesamt);
        lblCluster.Text = string.Format(CultureInfo.CurrentCulture, "Cluster (Raumtyp × Geräteleistung): {0}", ergebnis.Items.Count);
        lblInstalliert.Text = string.Format(CultureInfo.CurrentCulture, "{0:N1} kW", ergebnis.InstalledPower);
        sperrUpdate = true;
        // Under the lock, the box's lower bound follows the controller count. A lower Version is
        // raised to it: Version 1 with three controllers becomes 3. This raise does not mark the
        // project as changed.
        strangeBox.Minimum = ergebnis.ControllerCount;
        if (projekt.Version < ergebnis.ControllerCount)
        {
            strangeBox.Value = ergebnis.ControllerCount;
            projekt.Version = ergebnis.ControllerCount;
        }
        sperrUpdate = false;
        // Gets the Version after any raise, so the offer panel never sees fewer strands than
        // controllers.
        angebotPanel.UpdateSummary(ergebnis.ConsumerCount, ergebnis.OverloadedUnits, projekt.Version, ergebnis.ControllerCount);
        // Refreshes the warning state of every unit node after the estimate was recalculated.
        AktualisiereWeKnoten();
        // The order must match the variant row index in ErstelleZusammenfassung: index 0
        // PracticePower, 1 TextbookPower, 2 DinPower, 3 GroupControlPower, 4 ControllerPower. Only
        // indexes 2 and 4 have labels, so only DinPower and ControllerPower are shown.
        var werte = new double[] { ergebnis.PracticePower, ergebnis.TextbookPower, ergebnis.DinPower, ergebnis.GroupControlPower, ergebnis.ControllerPower };
        for (int i = 0; i < 5; i++)
        {
            if (variantenSummen[i] is null) { continue; }
            variantenSummen[i].Text = string.Format(CultureInfo.CurrentCulture, "{0:N1} kW", werte[i]);
            // With no installed power, the deviation is shown as "–", because a percentage would
            // divide by zero.
            if (Math.Abs(ergebnis.InstalledPower) < 1e-09)
            {
                variantenAbweichungen[i].Text = "–";
            }
            else
            {
                // Percentage of deviation from the installed total. Installed 200 kW and a variant
                // of 80 kW give "-60,0 %" under a German culture, and a larger value gets a
                // leading "+".
                double delta = (werte[i] - ergebnis.InstalledPower) / ergebnis.InstalledPower * 100d;
                variantenAbweichungen[i].Text = string.Format(CultureInfo.CurrentCulture, "{0:+0.0;-0.0;0.0} %", delta);
            }
        }
    }

    private void Drucken()
    {
        // Builds a fresh estimate, so the report matches the current project even without a prior
        // Berechnen.
        Estimate ergebnis = Pricing.BuildEstimate(projekt);
        ReportPrinter.ShowPrintPreview(this, projekt, ergebnis);
    }

    /// <summary>
    /// Every edit path calls this, which sets the flag that FortfahrenWennGeaendert checks.
    /// </summary>
    private void AlsGeaendertMarkieren()
    {
        geaendert = true;
        StatusMeldung("Ungespeicherte Änderungen.");
    }

    /// <summary>
    /// Does nothing while the status label does not exist yet.
    /// </summary>
    private void StatusMeldung(string text)
    {
        if (statusLabel is not null) { statusLabel.Text = text; }
    }
}
