/*
 * Checks Pricing against projects built in memory: installed power, grouping of devices into
 * estimate items, consumer and controller counts, the simultaneity factor, the fuse load limit and
 * reading a rated current from fuse text. The helpers put each unit on a floor of its own, so
 * floors never mix in these tests.
 */
using System;
using System.Linq;
using App.Dle;
using Xunit;

namespace Dle.Tests
{
    public class PricingTests
    {
        private static Appliance Device(string name, double power, bool instant, int quantity = 1) =>
            new Appliance { Name = name, Power = power, Instant = instant, Quantity = quantity };

        private static Unit UnitOf(int count, params Appliance[] appliances) =>
            new Unit { Count = count, Appliances = appliances.ToList() };

        private static Project ProjectOf(params Unit[] units) =>
            new Project { Floors = units.Select(u => new Floor { Units = { u } }).ToList() };

        [Fact]
        public void DefaultProjectEstimate()
        {
            Estimate estimate = Pricing.BuildEstimate(Project.CreateProject());
            Assert.Equal(63, estimate.InstalledPower, 6);
            // For this project the expected factor is 0.655.
            Assert.Equal(63 * 0.655, estimate.DinPower, 6);
            Assert.Equal(21, estimate.ControllerPower, 6);
            Assert.Equal(3, estimate.ConsumerCount);
            // The three identical showers merge into one item.
            Assert.Single(estimate.Items);
        }

        [Fact]
        public void DevicesGroupByNameAndPowerAcrossFloorsTimesUnitCount()
        {
            Project project = ProjectOf(
                UnitOf(2, Device("Duschbad", 21, true), Device("Küchenzeile", 11, false)),
                UnitOf(1, Device("Duschbad", 21, true, 3)),
                UnitOf(1, Device("Duschbad", 24, true)));
            Estimate estimate = Pricing.BuildEstimate(project);
            // Duschbad at 21 kW: 2 units × 1 + 1 unit × 3 = 5; the 24 kW shower stays its own item
            // because its power differs; Küchenzeile: 2 units × 1 = 2.
            Assert.Equal(new[] { ("Duschbad", 5), ("Duschbad", 1), ("Küchenzeile", 2) },
                estimate.Items.Select(i => (i.Description, i.Quantity)));
            // Only instant devices are consumers: 5 + 1 showers, while the non-instant kitchen
            // devices do not count.
            Assert.Equal(6, estimate.ConsumerCount);
            // Every device counts toward installed power: 105 + 22 + 24 = 151 kW.
            Assert.Equal(5 * 21 + 2 * 11 + 24, estimate.InstalledPower, 6);
        }

        [Fact]
        public void ControllersPerStartedThirtyConsumersAndOverloadedUnits()
        {
            // 28 + 2 consumers; the two units of 21 + 11 kW overload their 40 A fuse and count too.
            Project project = ProjectOf(UnitOf(28, Device("Duschbad", 21, true)),
                UnitOf(2, Device("Duschbad", 21, true), Device("Küchenzeile", 11, false)));
            Estimate estimate = Pricing.BuildEstimate(project);
            // 28 + 2 instant showers give exactly 30 consumers.
            Assert.Equal(30, estimate.ConsumerCount);
            Assert.Equal(2, estimate.OverloadedUnits);
            // 30 consumers alone would still fit one started thirty, so the second controller
            // comes only from the overloaded units.
            Assert.Equal(2, estimate.ControllerCount);
        }

        [Fact]
        public void SimultaneityFactorInterpolatesOnLogScaleAndStopsAtFivePercent()
        {
            double Factor(int count) => Pricing.BuildEstimate(ProjectOf(UnitOf(count, Device("Duschbad", 21, true)))).Items[0].DinFactor;
            // At 8 showers the factor lies between table points and is expected near 0.505; at
            // 1000 it is held at the 5 % floor.
            Assert.Equal(0.505, Factor(8), 3);
            Assert.Equal(0.05, Factor(1000), 6);
        }

        [Fact]
        public void NullProjectGivesAnEmptyEstimate()
        {
            Estimate estimate = Pricing.BuildEstimate(null);
            Assert.Equal(0, estimate.InstalledPower);
            Assert.Equal(0, estimate.ControllerCount);
            Assert.Empty(estimate.Items);
        }

        [Fact]
        public void LoadLimitOfTheFuseAt400VoltsThreePhase()
        {
            Assert.False(Pricing.ExceedsLoadLimit(UnitOf(1, Device("Duschbad", 21, true))));
            Assert.True(Pricing.ExceedsLoadLimit(UnitOf(1, Device("Duschbad", 21, true), Device("Küchenzeile", 11, false))));
            // A power of exactly √3 × 400 V × 40 A lies on the limit and is not treated as
            // exceeding it.
            Assert.False(Pricing.ExceedsLoadLimit(UnitOf(1, Device("Duschbad", 40 * Math.Sqrt(3) * 0.4, true))));
        }

        [Fact]
        public void RatedCurrentIsReadFromTheFuseText()
        {
            Assert.Equal(65, Pricing.ParseRatedCurrent("65A"));
            Assert.Equal(40, Pricing.ParseRatedCurrent("40 A 3-pol"));
            // A comma is read as the decimal separator, and text after the number is ignored.
            Assert.Equal(63.5, Pricing.ParseRatedCurrent("63,5 A"));
            // Empty text, text with no number, or a number that cannot be parsed all fall back to
            // 35 A.
            Assert.Equal(35, Pricing.ParseRatedCurrent(""));
            Assert.Equal(35, Pricing.ParseRatedCurrent("A"));
            Assert.Equal(35, Pricing.ParseRatedCurrent("1.2.3"));
        }
    }
}
