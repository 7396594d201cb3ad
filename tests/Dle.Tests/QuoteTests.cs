/*
 * Checks QuoteBuilder item quantities and totals for given heater, device and strand counts, and
 * checks that DleOverviewPanel switches between its empty hint and the quote as the heater count
 * changes between zero and more.
 */
using System.Reflection;
using System.Windows.Forms;
using App.Dle;
using Xunit;

namespace Dle.Tests
{
    public class QuoteTests
    {
        [Fact]
        public void QuantitiesFollowHeatersDevicesAndStrands()
        {
            Assert.Equal(2, QuoteBuilder.Build(14).Items[1].Quantity);        // software extensions
            Assert.Equal(1, QuoteBuilder.Build(25, 6).Items[2].Quantity);     // 31 devices: one more strand
            Assert.Equal(2, QuoteBuilder.Build(3, 0, 3).Items[2].Quantity);   // minStrands raises the strands
            Assert.Equal(2, QuoteBuilder.Build(11).Items[5].Quantity);        // support units
            Quote none = QuoteBuilder.Build(0);
            // With no heaters, only the first and last items stay at quantity 1.
            Assert.Equal(new[] { 1, 0, 0, 0, 0, 0, 1 }, System.Array.ConvertAll(none.Items, i => i.Quantity));
        }

        [Fact]
        public void VatIsRoundedToCents()
        {
            Quote quote = QuoteBuilder.Build(9);
            Assert.Equal(4547, quote.NetTotal);
            // 4547 × 0.19 = 863.93, so the VAT is already whole cents here; the gross total is
            // compared within six decimals.
            Assert.Equal(863.93, quote.Vat);
            Assert.Equal(5410.93, quote.GrossTotal, 6);
        }

        [Fact]
        public void PanelShowsTheHintWithoutHeatersAndTheQuoteWithThem()
        {
            T Field<T>(DleOverviewPanel panel, string name) =>
                (T)typeof(DleOverviewPanel).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic)!.GetValue(panel);
            using var form = new Form();
            var panel = new DleOverviewPanel { Dock = DockStyle.Fill };
            form.Controls.Add(panel);
            form.Show();

            // At zero heaters the hint shows in place of the quote panel.
            panel.UpdateSummary(0);
            Assert.True(Field<Label>(panel, "emptyHintLabel").Visible);
            Assert.False(Field<Panel>(panel, "quotePanel").Visible);

            panel.UpdateSummary(3);
            Assert.False(Field<Label>(panel, "emptyHintLabel").Visible);
            Assert.True(Field<Panel>(panel, "quotePanel").Visible);
            Assert.Equal("3,268.00 €", Field<Label>(panel, "netTotalLabel").Text);
        }
    }
}
