/*
 * Prints and previews a report of a project and its estimate. Both entry points store the project
 * and estimate in static fields and build a PrintDocument whose PrintPage handler calls DrawPage
 * once per page. Each call lays out the whole report from top to bottom as one tall page and clips
 * it to the slice for the current page. FitRow finds the first row that crosses the bottom of that
 * slice and records where the next page starts. The table helpers call FitRow before drawing and
 * return the y just below what they drew, so the layout code chains their results.
 */
using System;
using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;

namespace App.Dle
{
    /// <summary>
    /// Druck-Export der Gleichzeitigkeitsberechnung – Papierausgabe mit Briefkopf,
    /// Raumübersicht, Berechnungsvarianten und Verbundsteuerung.
    /// </summary>
    public static class ReportPrinter
    {
        /// <summary>
        /// Shared by the entry points and DrawPage, which reads them on every page. Each entry
        /// point sets them before building its document, so pages draw the values from the latest
        /// call.
        /// </summary>
        private static Project project;
        private static Estimate estimate;
        /// <summary>
        /// The report is laid out as one long page. The page being drawn (from 1) shows it moved up
        /// by pageOffset; nextPageOffset is where the next page goes on, or NaN while all fits.
        /// BeginPrint starts each print at the first page.
        /// </summary>
        private static int pageNumber;
        private static float pageOffset, nextPageOffset;

        /// <summary>
        /// Printing starts only when the dialog returns OK.
        /// </summary>
        public static void ShowPrintDialog(Form owner, Project currentProject, Estimate currentEstimate)
        {
            project = currentProject;
            estimate = currentEstimate;
            var document = new PrintDocument { DocumentName = "DLE – " + currentProject.Name };
            document.BeginPrint += delegate { pageNumber = 1; pageOffset = 0; };
            // HasMorePages takes DrawPage's result, so output stops after a page on which no row
            // overflowed.
            document.PrintPage += delegate (object sender, PrintPageEventArgs args) { args.HasMorePages = DrawPage(args.Graphics, args.MarginBounds); };
            // Page ranges and selection are switched off, so the report is always printed whole.
            using (var dialog = new PrintDialog { Document = document, AllowSomePages = false, AllowSelection = false, UseEXDialog = true })
                if (dialog.ShowDialog(owner) == DialogResult.OK)
                    document.Print();
        }

        /// <summary>
        /// Shows the report in a modal window with a print button and a close button. The preview
        /// control renders its pages through the same BeginPrint and PrintPage handlers used for
        /// printing.
        /// </summary>
        public static void ShowPrintPreview(Form owner, Project currentProject, Estimate currentEstimate)
        {
            project = currentProject;
            estimate = currentEstimate;
            var document = new PrintDocument { DocumentName = "DLE – " + currentProject.Name };
            document.BeginPrint += delegate { pageNumber = 1; pageOffset = 0; };
            document.PrintPage += delegate (object sender, PrintPageEventArgs args) { args.HasMorePages = DrawPage(args.Graphics, args.MarginBounds); };

            // The font is disposed at the end of the method, after the finally block has disposed
            // the form that uses it.
            using var previewFont = new Font("Segoe UI", 9F);
            var previewForm = new Form
            {
                Text = "Druckvorschau – Durchlauferhitzer (DLE) Gleichzeitigkeit",
                StartPosition = FormStartPosition.CenterParent,
                Size = new Size(920, 1040),
                MinimumSize = new Size(700, 600),
                Font = previewFont
            };
            try
            {
                var toolbar = new Panel { Dock = DockStyle.Top, Height = 42, BackColor = SystemColors.Control };
                var printButton = new Button { Text = "Drucken …", Width = 100, Height = 30, Location = new Point(8, 6) };
                var closeButton = new Button { Text = "Schließen", Width = 90, Height = 30, Location = new Point(116, 6) };
                printButton.Click += delegate
                {
                    // Prints a fresh document of the same project and estimate, so the output
                    // matches the preview; the previewed document keeps the preview's controller.
                    ShowPrintDialog(previewForm, project, estimate);
                };
                closeButton.Click += delegate { previewForm.Close(); };
                toolbar.Controls.Add(printButton);
                toolbar.Controls.Add(closeButton);
                var preview = new PrintPreviewControl { Dock = DockStyle.Fill, Document = document };
                previewForm.Controls.Add(preview);
                // The toolbar is added after the fill control, so it is docked first and takes the
                // top strip, and the preview fills the rest.
                previewForm.Controls.Add(toolbar);
                // Blocks until the preview window closes; the finally block then disposes the
                // window and its controls.
                previewForm.ShowDialog(owner);
            }
            finally { previewForm.Dispose(); }
        }

        // ---------- Seite: Briefkopf, Raumübersicht, Berechnungsvarianten, Verbundsteuerung ----------
        /// <summary>Draws the page pageNumber and returns whether another page follows.</summary>
        private static bool DrawPage(Graphics graphics, Rectangle bounds)
        {
            // All coordinates are in page units inside the margins, on the long page. y moves down
            // as each block is drawn; this page shows what lies between the top margin and the
            // footer once moved up by pageOffset.
            float left = bounds.Left, y = bounds.Top, width = bounds.Width, bottom = bounds.Bottom, rowHeight = 15f;
            // Reset for each page. It stays NaN unless FitRow meets a row that does not fit, and
            // that decides the return value at the end.
            nextPageOffset = float.NaN;
            // Clips from the top margin down to the footer rule 16 units above the bottom margin,
            // so body rows never draw over the footer.
            graphics.SetClip(new RectangleF(0, bounds.Top, bounds.Right + bounds.Left, bottom - 16 - bounds.Top));
            // Shifts the long page up: a row laid out at y is drawn at y − pageOffset, so with
            // pageOffset 890 a row at 990 lands at 100.
            graphics.TranslateTransform(0, -pageOffset);
            var culture = System.Globalization.CultureInfo.CurrentCulture;
            // Fonts, pens and brushes are created again on every page and disposed when that page
            // is done.
            using (var companyFont = new Font("Segoe UI", 8.5f, FontStyle.Bold))
            using (var headerFont = new Font("Segoe UI", 8.5f))
            using (var titleFont = new Font("Segoe UI", 12f, FontStyle.Bold))
            using (var sectionFont = new Font("Segoe UI", 9f, FontStyle.Bold))
            using (var boldSmallFont = new Font("Segoe UI", 7.5f, FontStyle.Bold))
            using (var smallFont = new Font("Segoe UI", 7.5f))
            using (var footerFont = new Font("Segoe UI", 6.5f))
            using (var thinPen = new Pen(Color.Black, 0.3f))
            using (var accentPen = new Pen(Color.FromArgb(0, 70, 130), 1.2f))
            using (var gridPen = new Pen(Color.LightGray, 0.3f))
            using (var accentBrush = new SolidBrush(Color.FromArgb(0, 70, 130)))
            using (var headerBrush = new SolidBrush(Color.FromArgb(215, 218, 225)))
            using (var totalBrush = new SolidBrush(Color.FromArgb(190, 220, 200)))
            using (var baseBrush = new SolidBrush(Color.FromArgb(205, 207, 215)))
            {
                using var rightAlign = new StringFormat { Alignment = StringAlignment.Far };

                // The company stays on the left, while the project name and date are right-aligned
                // on the same two lines, which are 12 units apart.
                graphics.DrawString("Musterfirma KG", companyFont, Brushes.Black, left, y);
                graphics.DrawString("Gebäudesystemtechnik EIB/KNX  ·  Musterweg 1  ·  D-12345 Musterstadt  ·  www.musterfirma.example",
                             headerFont, Brushes.DimGray, left, y + 12);
                graphics.DrawString(project.Name, companyFont, Brushes.Black,
                             new RectangleF(left, y, width, 13), rightAlign);
                graphics.DrawString("Datum: " + DateTime.Now.ToString("dd.MM.yyyy", culture), headerFont, Brushes.DimGray,
                             new RectangleF(left, y + 12, width, 13), rightAlign);
                y += 28;
                graphics.DrawLine(thinPen, left, y, left + width, y);
                y += 7;

                graphics.DrawString("Gleichzeitigkeitsberechnung – Dezentrale elektrische Trinkwassererwärmung", titleFont, accentBrush, left, y);
                y += 20;
                graphics.DrawLine(accentPen, left, y, left + width, y);
                y += 9;

                // Counts are clamped at 0, so a negative unit count does not lower the total.
                int unitTotal = 0;
                foreach (var countFloor in project.Floors)
                    foreach (var countUnit in countFloor.Units)
                        unitTotal += Math.Max(0, countUnit.Count);

                // Installed power is shown with one decimal place in the current culture; the
                // cluster figure is the number of estimate items.
                graphics.DrawString(string.Format(culture,
                    "WE gesamt: {0}     |     Installierte Gesamtleistung: {1:N1} kW     |     Steuerbare DLE: {2}     |     Cluster: {3}",
                    unitTotal, estimate.InstalledPower, estimate.ConsumerCount, estimate.Items.Count), smallFont, Brushes.Black, left, y);
                y += 13;

                // Shows the larger of project.Version and estimate.ControllerCount.
                int lineCount = Math.Max(project.Version, estimate.ControllerCount);
                string lineText = string.Format("Installationsstränge: {0}", lineCount);
                // The meter count is appended only when at least one unit is counted in
                // OverloadedUnits.
                if (estimate.OverloadedUnits > 0)
                    lineText += string.Format("     |     Wohnungszähler (400-88): {0}", estimate.OverloadedUnits);
                graphics.DrawString(lineText, smallFont, Brushes.Black, left, y);
                y += 13;

                // From here on, every row goes through FitRow and may move to a later page. The
                // letterhead and summary lines above appear only on the first page, because each
                // later page is shifted up past them.
                y = DrawSectionHeader(graphics, left, y, width, "Raumübersicht", sectionFont, headerBrush, rowHeight);

                // The name column gets whatever width is left after the indent and the fixed
                // count, model and power columns; the power column ends at the right margin.
                float unitIndent = 12f, applianceIndent = 26f, powerWidth = 56f, modelWidth = 130f, countWidth = 34f;
                float nameWidth = width - applianceIndent - countWidth - modelWidth - powerWidth;

                using (SolidBrush floorBrush = new SolidBrush(Color.FromArgb(212, 216, 228)))
                using (SolidBrush unitBrush = new SolidBrush(Color.FromArgb(232, 241, 250)))
                {
                    // Names and models too long for their cells end in an ellipsis and do not wrap
                    // into the next row.
                    using var trimFormat = new StringFormat { Trimming = StringTrimming.EllipsisCharacter };

                    // Nesting is shown by indent: a full-width floor row, then each unit indented
                    // 12 units, then its appliances indented 26 units.
                    foreach (Floor floor in project.Floors)
                    {
                        // Called before each row is filled, so a row that would cross the page
                        // bottom is clipped here and drawn on the next page.
                        FitRow(graphics, y, rowHeight);
                        graphics.FillRectangle(floorBrush, left, y, width, rowHeight);
                        graphics.DrawRectangle(gridPen, left, y, width, rowHeight);
                        graphics.DrawString(floor.Name, boldSmallFont, Brushes.Black, left + 4, y + 2);
                        y += rowHeight;

                        foreach (Unit unit in floor.Units)
                        {
                            // With a Count above 1 the multiplier is shown before the fuse, for
                            // example "Name  (×3, fuse)"; otherwise only the fuse is shown.
                            string unitText = unit.Count > 1 ? string.Format("{0}  (×{1}, {2})", unit.Name, unit.Count, unit.Fuse)
                                                   : string.Format("{0}  ({1})", unit.Name, unit.Fuse);
                            FitRow(graphics, y, rowHeight);
                            graphics.FillRectangle(unitBrush, left + unitIndent, y, width - unitIndent, rowHeight);
                            graphics.DrawRectangle(gridPen, left + unitIndent, y, width - unitIndent, rowHeight);
                            graphics.DrawString(unitText, boldSmallFont, Brushes.Black, left + unitIndent + 4, y + 2);
                            y += rowHeight;

                            // Restarts for each unit, so the first appliance row of every unit is
                            // white.
                            bool alternate = false;
                            foreach (Appliance appliance in unit.Appliances)
                            {
                                // Rows with quantity 0 are skipped without toggling the stripe, so
                                // the shading still alternates on the printed rows.
                                if (appliance.Quantity == 0) continue;
                                using (SolidBrush rowBrush = alternate
                                    ? new SolidBrush(Color.FromArgb(248, 249, 252))
                                    : new SolidBrush(Color.White))
                                {
                                    FitRow(graphics, y, rowHeight);
                                    graphics.FillRectangle(rowBrush, left + applianceIndent, y, width - applianceIndent, rowHeight);
                                    graphics.DrawRectangle(gridPen, left + applianceIndent, y, width - applianceIndent, rowHeight);

                                    // Without a model, a label is built from the power with at
                                    // most one decimal place, for example 21 becomes "E-DLH 21
                                    // kW".
                                    string model = !string.IsNullOrEmpty(appliance.Model)
                                        ? appliance.Model
                                        : string.Format(culture, "E-DLH {0:0.#} kW", appliance.Power);
                                    // The unit multiplier is at least 1, so a unit with Count 0
                                    // still lists its appliances once. For example, Quantity 2 in
                                    // a unit with Count 3 prints "6×" and 6 × Power in the power
                                    // column.
                                    int count = appliance.Quantity * Math.Max(1, unit.Count);

                                    graphics.DrawString(appliance.Name, smallFont, Brushes.Black,
                                                 new RectangleF(left + applianceIndent + 3, y + 1, nameWidth - 3, rowHeight - 2), trimFormat);
                                    graphics.DrawString(count + "×", smallFont, Brushes.Black,
                                                 new RectangleF(left + applianceIndent + nameWidth, y + 1, countWidth, rowHeight - 2), rightAlign);
                                    graphics.DrawString(model, smallFont, Brushes.Black,
                                                 new RectangleF(left + applianceIndent + nameWidth + countWidth + 2, y + 1, modelWidth - 4, rowHeight - 2), trimFormat);
                                    graphics.DrawString((count * appliance.Power).ToString("N1", culture) + " kW", smallFont, Brushes.Black,
                                                 new RectangleF(left + width - powerWidth, y + 1, powerWidth - 2, rowHeight - 2), rightAlign);
                                    y += rowHeight;
                                    alternate = !alternate;
                                }
                            }
                        }
                    }
                }

                y += 18;

                y = DrawSectionHeader(graphics, left, y, width, "Berechnungsvarianten – gleichzeitige Leistung", sectionFont, headerBrush, rowHeight);

                // The variant name takes the width left over after two 63-unit columns for the sum
                // and the difference.
                float[] variantWidths = new[] { width - 126f, 63, 63 };
                float[] variantColumns = ComputeColumnPositions(left, variantWidths);
                y = DrawTableRow(graphics, y, variantColumns, variantWidths, rowHeight, new[] { "Berechnungsvariante", "Σ kW", "Δ zu P_inst" },
                      boldSmallFont, headerBrush, gridPen, new[] { false, true, true });
                // The base row lists the installed power itself, so it shows "(Basis)" where the
                // other rows show a percentage.
                y = DrawTableRow(graphics, y, variantColumns, variantWidths, rowHeight,
                      new[] { "Installierte Gesamtleistung  (Basis)", estimate.InstalledPower.ToString("N1", culture) + " kW", "(Basis)" },
                      boldSmallFont, baseBrush, gridPen, new[] { false, true, true });

                string[] variantNames = new[] {
                    "Formel aus der Praxis  (ϕ = 0,03 + 0,5/N + 0,47/√N)",
                    "Lehrbuchansatz  (ϕ = 0,1 + 0,9/√N)",
                    "DIN 18015-1 / VDN  (Warmwasser und Allgemein)",
                    "Verbundsteuerung  (V1 · 0,75)",
                    "EisBär DLE-Controller  (Warmwasser und Allgemein)"
                };
                // Names, values and colours are parallel arrays read by the same index i.
                double[] variantValues = new[] { estimate.PracticePower, estimate.TextbookPower, estimate.DinPower, estimate.GroupControlPower, estimate.ControllerPower };
                Color[] variantColors = { Color.White, Color.FromArgb(255, 250, 220),
                               Color.FromArgb(220, 235, 255), Color.FromArgb(210, 235, 210),
                               Color.FromArgb(195, 225, 195) };

                for (int i = 0; i < 5; i++)
                {
                    if (i == 0 || i == 1 || i == 3) continue;
                    // The difference is taken relative to the installed power. With 100 kW
                    // installed and a variant of 60 kW, this gives "-40.0 %" (the decimal mark
                    // follows the culture). An installed power that is near zero prints "–" so
                    // that it is never used as a divisor.
                    string delta = Math.Abs(estimate.InstalledPower) < 1e-9 ? "–"
                        : (string.Format(culture, "{0:+0.0;-0.0;0.0} %", (variantValues[i] - estimate.InstalledPower) / estimate.InstalledPower * 100));
                    using (SolidBrush variantBrush = new SolidBrush(variantColors[i]))
                        y = DrawTableRow(graphics, y, variantColumns, variantWidths, rowHeight, new[] { variantNames[i], variantValues[i].ToString("N1", culture) + " kW", delta },
                              smallFont, variantBrush, gridPen, new[] { false, true, true });
                }

                y += 18;

                // The controller section and its quote are printed only when there is at least one
                // controllable consumer.
                if (estimate.ConsumerCount > 0)
                {
                    y = DrawSectionHeader(graphics, left, y, width, string.Format("EisBär DLE-Controller – Verbundsteuerung  ({0} steuerbare DLE)", estimate.ConsumerCount), sectionFont, headerBrush, rowHeight);

                    // The description column takes the width left after the five fixed columns.
                    float[] quoteWidths = new[] { 24f, 58f, width - 24f - 58f - 36f - 64f - 70f, 36f, 64f, 70f };
                    float[] quoteColumns = ComputeColumnPositions(left, quoteWidths);
                    y = DrawTableRow(graphics, y, quoteColumns, quoteWidths, rowHeight,
                          new[] { "Pos.", "Art.-Nr.", "Bezeichnung", "Anz.", "EP €", "GP €" },
                          boldSmallFont, headerBrush, gridPen, new[] { true, false, false, true, true, true });

                    // The quote is built from the consumer count, OverloadedUnits and
                    // project.Version, and its items are listed in the order returned.
                    Quote quote = QuoteBuilder.Build(estimate.ConsumerCount, estimate.OverloadedUnits, project.Version);
                    // Item rows alternate white and light grey, starting with white.
                    bool alternateQuote = false;
                    foreach (QuoteItem item in quote.Items)
                    {
                        using (SolidBrush itemBrush = alternateQuote ? new SolidBrush(Color.FromArgb(248, 249, 252)) : new SolidBrush(Color.White))
                        {
                            y = DrawTableRow(graphics, y, quoteColumns, quoteWidths, rowHeight,
                                  new[] { item.Position.ToString(), item.ArticleNumber, item.Description, item.Quantity.ToString(),
                                          item.UnitPrice.ToString("N2", culture) + " €", item.Total.ToString("N2", culture) + " €" },
                                  smallFont, itemBrush, gridPen, new[] { true, false, false, true, true, true });
                            alternateQuote = !alternateQuote;
                        }
                    }

                    // The label cell spans the first five columns, so each summary value sits
                    // exactly in the total-price column at quoteColumns[5].
                    float labelWidth = width - quoteWidths[5];
                    using (SolidBrush sumBrush = new SolidBrush(Color.FromArgb(232, 236, 245)))
                    {
                        // Net, VAT and gross rows each pass through FitRow like the item rows, so
                        // they too can move to the next page.
                        y = DrawSummaryRow(graphics, y, left, labelWidth, quoteColumns[5], quoteWidths[5], rowHeight, "Summe netto", quote.NetTotal.ToString("N2", culture) + " €",
                              boldSmallFont, sumBrush, gridPen, rightAlign);
                        y = DrawSummaryRow(graphics, y, left, labelWidth, quoteColumns[5], quoteWidths[5], rowHeight, "USt 19,00 %", quote.Vat.ToString("N2", culture) + " €",
                              smallFont, sumBrush, gridPen, rightAlign);
                        y = DrawSummaryRow(graphics, y, left, labelWidth, quoteColumns[5], quoteWidths[5], rowHeight, "Gesamtbetrag", quote.GrossTotal.ToString("N2", culture) + " €",
                              boldSmallFont, totalBrush, gridPen, rightAlign);
                    }
                }

                // The footer is pinned to the bottom margin of each page; a row that would run into
                // it goes on the next page.
                graphics.ResetTransform();
                graphics.ResetClip();
                float footerY = bottom - 16;
                graphics.DrawLine(thinPen, left, footerY, left + width, footerY);
                footerY += 3;
                graphics.DrawString("© 2026 Musterfirma KG · Gebäudesystemtechnik EIB/KNX · Musterweg 1 · D-12345 Musterstadt · www.musterfirma.example",
                             footerFont, Brushes.DimGray, left, footerY);
                // pageNumber is the page being drawn, counted from 1 after BeginPrint.
                graphics.DrawString("Seite " + pageNumber, footerFont, Brushes.DimGray,
                             new RectangleF(left, footerY, width, 11), rightAlign);
            }
            // The next PrintPage call draws the following page, starting where FitRow broke this
            // one. A NaN offset means everything fitted, so the method returns false and printing
            // ends.
            pageNumber++;
            pageOffset = nextPageOffset;
            return !float.IsNaN(nextPageOffset);
        }

        // ---------- Hilfsmethoden ----------
        /// <summary>
        /// Called before a row is drawn. The first row that would cross the bottom of the page's
        /// clip ends the page: it and all below it are clipped away and start the next page.
        /// </summary>
        private static void FitRow(Graphics g, float y, float height)
        {
            // After the first overflow the clip has already been shortened, and the NaN test keeps
            // later rows from moving the break.
            RectangleF area = g.ClipBounds;
            if (float.IsNaN(nextPageOffset) && y + height > area.Bottom)
            {
                // On page 1, with pageOffset 0 and a clip from 100 to 1000, a row at y 990 with
                // height 15 reaches 1005. This sets nextPageOffset to 890, so on page 2 that row
                // is drawn at 100, the top margin.
                nextPageOffset = pageOffset + y - area.Top;
                // Ends the clip just above this row, so it and every row after it stay blank on
                // this page.
                g.SetClip(new RectangleF(area.Left, area.Top, area.Width, y - area.Top));
            }
        }

        /// <summary>
        /// Turns widths into left edges by a running sum: start 50 with widths {24, 58, 100} gives
        /// {50, 74, 132}.
        /// </summary>
        private static float[] ComputeColumnPositions(float start, float[] widths)
        {
            var positions = new float[widths.Length];
            float x = start;
            for (int i = 0; i < widths.Length; i++)
            {
                positions[i] = x;
                x += widths[i];
            }
            return positions;
        }

        private static float DrawSectionHeader(Graphics g, float x, float y, float width, string text, Font font, Brush background, float rowHeight)
        {
            // The header band is one unit taller than a row, and the 3-unit gap after it keeps the
            // following row clear of the band.
            FitRow(g, y, rowHeight + 1);
            g.FillRectangle(background, x, y, width, rowHeight + 1);
            g.DrawString(text, font, Brushes.Black, x + 4, y + 1);
            return y + rowHeight + 4;
        }

        /// <summary>
        /// Cells are drawn left to right. The columns and widths arrays must hold at least as many
        /// entries as cells.
        /// </summary>
        private static float DrawTableRow(Graphics g, float y, float[] columns, float[] widths, float rowHeight,
                                string[] cells, Font font, Brush background, Pen border, bool[] alignRight)
        {
            FitRow(g, y, rowHeight);
            for (int i = 0; i < cells.Length; i++)
            {
                g.FillRectangle(background, columns[i], y, widths[i], rowHeight);
                g.DrawRectangle(border, columns[i], y, widths[i], rowHeight);
                // A null or short alignRight array leaves the remaining cells left-aligned.
                if (alignRight != null && i < alignRight.Length && alignRight[i])
                {
                    // Right-aligned text ends 3 units before the cell border.
                    using var format = new StringFormat { Alignment = StringAlignment.Far };
                    g.DrawString(cells[i], font, Brushes.Black, new RectangleF(columns[i], y + 1, widths[i] - 3, rowHeight - 2), format);
                }
                else
                {
                    g.DrawString(cells[i], font, Brushes.Black, columns[i] + 3, y + 2);
                }
            }
            return y + rowHeight;
        }

        /// <summary>
        /// Draws a label cell and a value cell that may be apart. Both texts use the passed format,
        /// which the report sets to right alignment.
        /// </summary>
        private static float DrawSummaryRow(Graphics g, float y, float labelX, float labelWidth, float valueX, float valueWidth, float rowHeight,
                                string label, string value, Font font, Brush background, Pen border, StringFormat format)
        {
            FitRow(g, y, rowHeight);
            g.FillRectangle(background, labelX, y, labelWidth, rowHeight);
            g.DrawRectangle(border, labelX, y, labelWidth, rowHeight);
            g.DrawString(label, font, Brushes.Black, new RectangleF(labelX, y + 1, labelWidth - 3, rowHeight - 2), format);
            g.FillRectangle(background, valueX, y, valueWidth, rowHeight);
            g.DrawRectangle(border, valueX, y, valueWidth, rowHeight);
            g.DrawString(value, font, Brushes.Black, new RectangleF(valueX, y + 1, valueWidth - 3, rowHeight - 2), format);
            return y + rowHeight;
        }
    }
}
