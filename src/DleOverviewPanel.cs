/*
 * A WinForms panel showing a one-line count summary and, when controllable DLE exist, a fixed
 * seven-article price quote table with net, VAT and gross totals. The constructor builds the
 * three-row layout and the quote table once, storing the changeable cells in fields. UpdateSummary
 * later rewrites the summary text, switches between the empty hint and the table, and fills those
 * stored cells from QuoteBuilder.Build. The hint label and the quote panel share one content cell,
 * and their visibility is kept opposite.
 */
using System.Drawing;
using System.Windows.Forms;

namespace App.Dle
{
	/// <summary>
	/// Angebots-Panel für den Verbund-Controller.
	/// </summary>
	public class DleOverviewPanel : Panel
	{
		private Label summaryLabel;
		private Label emptyHintLabel;
		private Panel quotePanel;
		/// <summary>
		/// Index i holds the cell for article row i + 1. CreateQuotePanel fills these arrays, and
		/// UpdateSummary writes Items[0..6] of the quote into them, so the quote items must come in
		/// the same order as the rows.
		/// </summary>
		private readonly Label[] quantityLabels = new Label[7];
		private readonly Label[] totalLabels = new Label[7];
		private Label netTotalLabel;
		private Label vatLabel;
		private Label grossTotalLabel;

		public DleOverviewPanel()
		{
			BackColor = Color.FromArgb(240, 248, 255);
			InitializeLayout();
		}

		private void InitializeLayout()
		{
			TableLayoutPanel layout = new TableLayoutPanel
			{
				Dock = DockStyle.Fill,
				RowCount = 3,
				ColumnCount = 1,
				Padding = new Padding(6, 4, 6, 4)
			};
			// Fixed 24 px for the title and 20 px for the summary line; the quote area takes the
			// rest.
			layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 24f));
			layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 20f));
			layout.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
			Label titleLabel = new Label
			{
				Text = "EisBär DLE-Controller – Verbundsteuerung",
				Font = new Font("Segoe UI", 9.5f, FontStyle.Bold),
				Dock = DockStyle.Fill,
				TextAlign = ContentAlignment.MiddleLeft
			};
			// Steuerbare-DLE-Zeile
			summaryLabel = new Label
			{
				Text = "Steuerbare DLE gesamt: –",
				Font = new Font("Segoe UI", 9f),
				Dock = DockStyle.Fill,
				TextAlign = ContentAlignment.MiddleLeft
			};
			Panel contentPanel = new Panel
			{
				Dock = DockStyle.Fill
			};
			// Besides building the table, this call fills the label arrays and total fields that
			// UpdateSummary writes to. The table stays hidden until UpdateSummary sees at least
			// one DLE.
			quotePanel = this.CreateQuotePanel();
			quotePanel.Dock = DockStyle.Fill;
			quotePanel.Visible = false;
			emptyHintLabel = new Label
			{
				Text = "Keine steuerbaren DLE vorhanden – bitte Telnovex ISX Geräte auswählen.",
				Font = new Font("Segoe UI", 9f, FontStyle.Italic),
				ForeColor = Color.Gray,
				Dock = DockStyle.Fill,
				TextAlign = ContentAlignment.MiddleCenter,
				Visible = true
			};
			// Both children are docked Fill in the same panel, so only their Visible flags decide
			// which one is seen.
			contentPanel.Controls.Add(quotePanel);
			contentPanel.Controls.Add(emptyHintLabel);
			// Zeile 0: Titel
			layout.Controls.Add(titleLabel, 0, 0);
			// Zeile 1: Steuerbare-DLE-Zähler
			layout.Controls.Add(summaryLabel, 0, 1);
			// Zeile 2: Angebotstabelle
			layout.Controls.Add(contentPanel, 0, 2);
			Controls.Add(layout);
		}

		private Panel CreateQuotePanel()
		{
			Panel p = new Panel { BackColor = Color.White };
			// Row 0 is the header, rows 1 to 7 are the articles, and rows 8 to 10 are net, VAT and
			// gross.
			TableLayoutPanel tlp = new TableLayoutPanel
			{
				Dock = DockStyle.Fill,
				ColumnCount = 6,
				RowCount = 11, // 1 Header + 7 Artikel + 3 Summen
				BackColor = Color.White,
				CellBorderStyle = TableLayoutPanelCellBorderStyle.Single
			};
			tlp.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 28f));
			tlp.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 65f));
			// The description column gets all width left after the five fixed columns.
			tlp.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
			tlp.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 40f));
			tlp.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 75f));
			tlp.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 85f));
			// Every row gets an equal share, 100/11 ≈ 9.09 % of the height.
			for (int i = 0; i < 11; i++) tlp.RowStyles.Add(new RowStyle(SizeType.Percent, 100f / 11f));
			// Kopfzeile
			Color hd = Color.FromArgb(205, 210, 220);
			tlp.Controls.Add(CreateHeaderCell("Pos.", hd, ContentAlignment.MiddleCenter), 0, 0);
			tlp.Controls.Add(CreateHeaderCell("Art.-Nr.", hd), 1, 0);
			tlp.Controls.Add(CreateHeaderCell("Bezeichnung", hd), 2, 0);
			tlp.Controls.Add(CreateHeaderCell("Anz", hd, ContentAlignment.MiddleRight), 3, 0);
			tlp.Controls.Add(CreateHeaderCell("EP €", hd, ContentAlignment.MiddleRight), 4, 0);
			tlp.Controls.Add(CreateHeaderCell("GP €", hd, ContentAlignment.MiddleRight), 5, 0);
			// Artikelzeilen
			string[] nr = { "0400-80", "0400-81", "0400-82", "0400-88", "0400-83", "0400-66", "0400-65" };
			// nr, bz and ep are parallel arrays indexed by article, so an entry must be moved in
			// all three together.
			string[] bz = {
				"DLE Controller 6, Hutschienenmontage, inkl. Netzteil",
				"Softwareerweiterung +6 DLE (auf max. 30 DLE)",
				"Installationsstrang-Erweiterung +30 Modbusgeräte",
				"Wohnungszähler 65A direktmessend, Modbus",
				"Inbetriebnahme / Programmierung je DLE (Modbus)",
				"Inbetriebnahmeunterstützung telefonisch / Fernwartung",
				"Netzanalyse-Messgerät inkl. Einrichtung"
			};
			// These unit prices only feed the EP column. The line totals and sums shown come from
			// QuoteBuilder, so a change here does not change them.
			double[] ep = { 2199, 499, 2199, 299, 130, 260, 419 };
			for (int idx = 0; idx < 7; idx++)
			{
				int r = idx + 1;
				// Even rows are white and odd rows are light grey, e.g. Pos. 1 white and Pos. 2
				// shaded.
				Color bg = idx % 2 == 0 ? Color.White : Color.FromArgb(248, 249, 252);
				tlp.Controls.Add(CreateCell((idx + 1).ToString(), bg, ContentAlignment.MiddleCenter, false), 0, r);
				tlp.Controls.Add(CreateCell(nr[idx], bg, ContentAlignment.MiddleLeft, false), 1, r);
				tlp.Controls.Add(CreateCell(bz[idx], bg, ContentAlignment.MiddleLeft, false), 2, r);
				quantityLabels[idx] = CreateCell("–", bg, ContentAlignment.MiddleRight, false);
				tlp.Controls.Add(quantityLabels[idx], 3, r);
				// N2 with the current culture gives two decimals and group separators, e.g. 2199
				// becomes "2.199,00 €" under German settings.
				tlp.Controls.Add(CreateCell(ep[idx].ToString("N2", System.Globalization.CultureInfo.CurrentCulture) + " €", bg, ContentAlignment.MiddleRight, false), 4, r);
				totalLabels[idx] = CreateCell("–", bg, ContentAlignment.MiddleRight, false);
				tlp.Controls.Add(totalLabels[idx], 5, r);
			}
			// Summe netto
			Color sd = Color.FromArgb(232, 236, 245);
			// The caption spans columns 0 to 4 and the amount sits alone in column 5.
			AddSummaryCaption(tlp, "Summe netto", sd, 8);
			netTotalLabel = CreateCell("–", sd, ContentAlignment.MiddleRight, bold: true);
			tlp.Controls.Add(netTotalLabel, 5, 8);
			// MwSt
			AddSummaryCaption(tlp, "USt 19,00 %", sd, 9);
			// The rate in the caption is fixed text, and the amount shown here is taken from the
			// quote's Vat value.
			vatLabel = CreateCell("–", sd, ContentAlignment.MiddleRight, false);
			tlp.Controls.Add(vatLabel, 5, 9);
			// Gesamt
			Color gd = Color.FromArgb(195, 220, 200);
			AddSummaryCaption(tlp, "Gesamtbetrag", gd, 10);
			grossTotalLabel = CreateCell("–", gd, ContentAlignment.MiddleRight, bold: true);
			tlp.Controls.Add(grossTotalLabel, 5, 10);
			p.Controls.Add(tlp);
			return p;
		}

		private static Label CreateHeaderCell(string text, Color backColor, ContentAlignment alignment = ContentAlignment.MiddleLeft)
		{
			return new Label
			{
				Text = text,
				Dock = DockStyle.Fill,
				TextAlign = alignment,
				BackColor = backColor,
				Font = new Font("Segoe UI", 8f, FontStyle.Bold),
				Padding = new Padding(2, 0, 2, 0)
			};
		}

		private static Label CreateCell(string text, Color backColor, ContentAlignment alignment = ContentAlignment.MiddleLeft, bool bold = false)
		{
			return new Label
			{
				Text = text,
				Dock = DockStyle.Fill,
				TextAlign = alignment,
				BackColor = backColor,
				Font = new Font("Segoe UI", 8f, bold ? FontStyle.Bold : FontStyle.Regular),
				Padding = new Padding(2, 0, 2, 0)
			};
		}

		/// <summary>
		/// The label is added at column 0 and then spans five columns, so only column 5 stays free
		/// for the value.
		/// </summary>
		private static void AddSummaryCaption(TableLayoutPanel table, string text, Color backColor, int row)
		{
			Label lbl = new Label
			{
				Text = text,
				Dock = DockStyle.Fill,
				TextAlign = ContentAlignment.MiddleRight,
				BackColor = backColor,
				Font = new Font("Segoe UI", 8f, FontStyle.Bold),
				Padding = new Padding(2, 0, 6, 0)
			};
			table.Controls.Add(lbl, 0, row);
			table.SetColumnSpan(lbl, 5);
		}

		/// <summary>
		/// The defaults let callers pass just the DLE count, which gives no meter section and one
		/// installation strand.
		/// </summary>
		public void UpdateSummary(int dleCount, int meterCount = 0, int strandCount = 1, int requiredStrandCount = 1)
		{
			string status = $"Steuerbare DLE: {dleCount}";
			// The meter part appears only for a positive count, so zero or negative counts leave
			// it out.
			if (meterCount > 0)
				status += $"   |   Wohnungszähler: {meterCount}";
			// The larger of the two strand counts is shown, e.g. strandCount 1 and
			// requiredStrandCount 2 display 2.
			int installAnzeige = System.Math.Max(strandCount, requiredStrandCount);
			status += $"   |   Installationsstränge: {installAnzeige}";
			summaryLabel.Text = status;
			// Zero or negative counts show the hint and return early. The hidden table keeps
			// whatever values it had before.
			bool hasDle = dleCount > 0;
			emptyHintLabel.Visible = !hasDle;
			quotePanel.Visible = hasDle;
			if (!hasDle)
				return;
			// Only strandCount goes into the quote, so the displayed strand count may exceed the
			// one priced.
			Quote result = QuoteBuilder.Build(dleCount, meterCount, strandCount);
			for (int i = 0; i < 7; i++)
			{
				// The loop reads seven items, so the quote must hold at least seven entries.
				quantityLabels[i].Text = result.Items[i].Quantity.ToString();
				totalLabels[i].Text = result.Items[i].Total.ToString("N2", System.Globalization.CultureInfo.CurrentCulture) + " €";
			}
			netTotalLabel.Text = result.NetTotal.ToString("N2", System.Globalization.CultureInfo.CurrentCulture) + " €";
			vatLabel.Text = result.Vat.ToString("N2", System.Globalization.CultureInfo.CurrentCulture) + " €";
			grossTotalLabel.Text = result.GrossTotal.ToString("N2", System.Globalization.CultureInfo.CurrentCulture) + " €";
		}
	}
}
