/*
 * Turns a project's floors, units and appliances into a load estimate, and saves or loads projects
 * as JSON. BuildEstimate makes two passes over the floors and units. The first pass merges
 * appliances with the same name and power into LineItem rows, multiplied by each unit's count. The
 * second pass counts units whose summed power exceeds their fuse limit, using ExceedsLoadLimit and
 * ParseRatedCurrent. Each row gets three demand factors, one of them interpolated from FactorTable
 * by SimultaneityFactor, and Estimate holds their sums plus a controller count. Load moves
 * appliances stored directly on a floor into a new unit.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace App.Dle;

/// <summary>
/// One grouped row of the estimate: all appliances sharing a name and power, with each factor and
/// the power it yields from Total.
/// </summary>
public class LineItem
{
    public string Description { get; set; } = "";
    public double UnitPower { get; set; }
    public int Quantity { get; set; }
    public double Total => Quantity * UnitPower;
    public double PracticeFactor { get; set; }
    public double TextbookFactor { get; set; }
    public double DinFactor { get; set; }
    public double PracticePower { get; set; }
    public double TextbookPower { get; set; }
    public double DinPower { get; set; }
    public double GroupControlPower { get; set; }
    public int FullLoadCount { get; set; }
    public double ControllerPower { get; set; }
}

/// <summary>
/// Project-wide sums of the LineItem values, filled by BuildEstimate; a null project leaves every
/// number at zero and Items empty.
/// </summary>
public class Estimate
{
    public double InstalledPower { get; set; }
    public int ConsumerCount { get; set; }
    public int OverloadedUnits { get; set; }
    public int ControllerCount { get; set; }
    public double PracticePower { get; set; }
    public double TextbookPower { get; set; }
    public double DinPower { get; set; }
    public double GroupControlPower { get; set; }
    public double ControllerPower { get; set; }
    public List<LineItem> Items { get; set; } = new List<LineItem>();
}

public static class Pricing
{
    public const double ReserveRate = 0.25;
    public const double MinShareRate = 0.10;

    /// <summary>Ermittelt aus einer Absicherungsangabe (z.B. „65A“, „40 A“) den Nennstrom in A.</summary>
    public static double ParseRatedCurrent(string? text)
    {
        // Falls back to 35 A for empty text, for text without digits and for a parse result that
        // is not positive.
        if (string.IsNullOrWhiteSpace(text))
        {
            return 35;
        }

        System.Text.StringBuilder digits = new System.Text.StringBuilder();
        bool hasDigit = false;
        string trimmed = text.Trim();
        // Skips everything before the first digit, keeps digits, turns a comma or dot after a
        // digit into a dot, and stops at the first other character after a digit, so "40 A" gives
        // 40 and "2,5 A" gives 2.5.
        for (int i = 0; i < trimmed.Length; i++)
        {
            char ch = trimmed[i];
            if (char.IsDigit(ch))
            {
                digits.Append(ch);
                hasDigit = true;
            }
            else if ((ch == ',' || ch == '.') && hasDigit)
            {
                digits.Append('.');
            }
            else if (hasDigit)
            {
                break;
            }
        }

        if (digits.Length == 0)
        {
            return 35;
        }

        // A second separator, as in "1.2.3", makes TryParse fail and yields 35, as does a result
        // of 0.
        return double.TryParse(digits.ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out double value) && value > 0
            ? value
            : 35;
    }

    /// <summary>Prüft, ob die summierte Geräteleistung einer Wohnung die Leistung ihrer Absicherung (400 V, 3-phasig) übersteigt.</summary>
    public static bool ExceedsLoadLimit(Unit? unit)
    {
        if (unit?.Appliances == null)
        {
            return false;
        }

        // The unit's Count is not applied here; the caller multiplies by it. Negative quantities
        // add nothing.
        double demand = 0;
        foreach (Appliance appliance in unit.Appliances)
        {
            demand += appliance.Power * Math.Max(0, appliance.Quantity);
        }

        // Current times √3 times 0.4 is three-phase power at 0.4 kV; the default 35 A gives about
        // 24.25.
        double limit = ParseRatedCurrent(unit.Fuse) * Math.Sqrt(3) * 0.4;
        // The small tolerance keeps a demand that equals the limit, apart from rounding, from
        // counting as an overload.
        return demand > limit + 1e-9;
    }

    /// <summary>Gleichzeitigkeitsfaktor für eine Geräteanzahl, logarithmisch aus der Stützstellentabelle interpoliert.</summary>
    private static double SimultaneityFactor(double count)
    {
        // Counts of one or fewer, including zero, use factor 1.
        if (count <= 1)
        {
            return 1;
        }

        (int, double)[] table = FactorTable;
        // From the last support point (100) on, the line through the last two points is extended
        // on a log scale and floored at 0.05; 200 devices give 0.143 + 1.943 × (0.143 − 0.177) ≈
        // 0.077.
        if (count >= table[^1].Item1)
        {
            (int prevCount, double prevFactor) = table[^2];
            (int lastCount, double lastFactor) = table[^1];
            double step = (Math.Log(count) - Math.Log(lastCount)) / (Math.Log(lastCount) - Math.Log(prevCount));
            return Math.Max(0.05, lastFactor + step * (lastFactor - prevFactor));
        }

        // Finds the first support point at or above count and interpolates linearly in log(count);
        // 8 devices lie between 6 and 10 with ratio ≈ 0.563, giving 0.519 − 0.563 × 0.024 ≈ 0.505.
        for (int i = 0; i < table.Length - 1; i++)
        {
            (int lowerCount, double lowerFactor) = table[i];
            (int upperCount, double upperFactor) = table[i + 1];
            if (count <= upperCount)
            {
                double ratio = (Math.Log(count) - Math.Log(lowerCount)) / (Math.Log(upperCount) - Math.Log(lowerCount));
                return lowerFactor + ratio * (upperFactor - lowerFactor);
            }
        }

        return table[0].Item2;
    }

    /// <summary>Fasst die Geräte des Projekts nach Bezeichnung und Leistung zusammen und berechnet die Kennwerte.</summary>
    public static Estimate BuildEstimate(Project? project)
    {
        var estimate = new Estimate();
        if (project == null)
        {
            return estimate;
        }

        // Geräte gleicher Bezeichnung und Leistung werden zu einer Zeile zusammengefasst.
        var groups = new Dictionary<(string, double), LineItem>();
        foreach (Floor floor in project.Floors)
        {
            if (floor?.Units == null)
            {
                continue;
            }

            foreach (Unit unit in floor.Units)
            {
                if (unit?.Appliances == null)
                {
                    continue;
                }

                // Anzahl gleichartiger Wohnungen; negative Werte zählen als 0.
                int unitCount = Math.Max(0, unit.Count);
                foreach (Appliance appliance in unit.Appliances)
                {
                    if (appliance == null)
                    {
                        continue;
                    }

                    // The appliance quantity is multiplied by the unit count, so 2 appliances in a
                    // unit with Count 3 add 6 to the row.
                    int count = Math.Max(0, appliance.Quantity) * unitCount;
                    if (appliance.Instant)
                    {
                        // Only instant appliances count toward ConsumerCount, but every appliance
                        // is still grouped and summed below.
                        estimate.ConsumerCount += count;
                    }

                    // The key compares power as an exact double, so slightly different values
                    // become separate rows; a null name merges with an empty name.
                    var key = (appliance.Name ?? "", appliance.Power);
                    if (!groups.TryGetValue(key, out LineItem? item))
                    {
                        item = new LineItem { Description = appliance.Name ?? "", UnitPower = appliance.Power };
                        groups[key] = item;
                    }

                    item.Quantity += count;
                }
            }
        }

        foreach (LineItem item in groups.Values)
        {
            // Rows with quantity zero add nothing to the sums and keep factors of 0, but still
            // appear in Items.
            if (item.Quantity <= 0)
            {
                continue;
            }

            double quantity = item.Quantity;
            double total = item.Total;
            estimate.InstalledPower += total;
            // ϕ falls toward 0.03 as quantity grows: 1 device gives 1.0, 4 give about 0.5.
            item.PracticeFactor = Math.Min(1.0, 0.03 + 0.5 / quantity + 0.47 / Math.Sqrt(quantity));
            item.PracticePower = total * item.PracticeFactor;
            // ϕ is 1.0 for up to 1 device and tends toward MinShareRate, e.g. 9 devices give
            // 0.4.
            item.TextbookFactor = Math.Min(1.0, MinShareRate + 0.9 / Math.Sqrt(quantity));
            item.TextbookPower = total * item.TextbookFactor;
            item.DinFactor = SimultaneityFactor(quantity);
            item.DinPower = total * item.DinFactor;
            // Group control power is fixed at three quarters of the practice power.
            item.GroupControlPower = item.PracticePower * 0.75;
            // One tenth of the devices, rounded up, are taken as running at full load: 25 devices
            // give 3, and a single device gives 1.
            item.FullLoadCount = (int)Math.Ceiling(quantity * MinShareRate);
            item.ControllerPower = item.FullLoadCount * item.UnitPower;
            estimate.PracticePower += item.PracticePower;
            estimate.TextbookPower += item.TextbookPower;
            estimate.DinPower += item.DinPower;
            estimate.GroupControlPower += item.GroupControlPower;
            estimate.ControllerPower += item.ControllerPower;
        }

        // Wohnungen zählen, deren Geräteleistung die Absicherung übersteigt (siehe ExceedsLoadLimit).
        int overloadedUnits = 0;
        // A second pass over the same floors, this time judging whole units; each overloaded unit
        // adds its Count.
        foreach (Floor floor in project.Floors)
        {
            if (floor?.Units == null)
            {
                continue;
            }

            foreach (Unit unit in floor.Units)
            {
                if (unit != null && ExceedsLoadLimit(unit))
                {
                    overloadedUnits += Math.Max(0, unit.Count);
                }
            }
        }

        estimate.OverloadedUnits = overloadedUnits;

        // Je angefangene 30 Geräte einer, mindestens einer.
        estimate.ControllerCount = Math.Max(1, (int)Math.Ceiling((estimate.ConsumerCount + overloadedUnits) / 30.0));
        // Rows are sorted by their installed power, largest first.
        estimate.Items = groups.Values.OrderByDescending(entry => entry.Total).ToList();
        return estimate;
    }

    /// <summary>Stützstellen: Geräteanzahl und zugehöriger Gleichzeitigkeitsfaktor.</summary>
    private static readonly (int, double)[] FactorTable = { (1, 1.0), (2, 0.75), (3, 0.655), (4, 0.607), (5, 0.557), (6, 0.519), (10, 0.495), (15, 0.412), (25, 0.317), (40, 0.248), (70, 0.177), (100, 0.143) };
}

public static class ProjectStorage
{
    public static void Save(Project project, string path)
    {
        // Uses camelCase names and indented output; Load reads with the same options, so the names
        // match.
        string json = System.Text.Json.JsonSerializer.Serialize(project, Options);
        File.WriteAllText(path, json);
    }

    public static Project Load(string path)
    {
        string json = File.ReadAllText(path);
        // A file holding JSON null yields a new project named "Neues Projekt" instead of null.
        Project project = System.Text.Json.JsonSerializer.Deserialize<Project>(json, Options) ?? Project.CreateProject("Neues Projekt");
        foreach (Floor floor in project.Floors)
        {
            // A floor with no units but with appliances of its own gets them moved into one new
            // unit "WE 1". The floor's list is then cleared, so later code finds appliances only
            // under units.
            if (floor.Units.Count == 0)
            {
                if (floor.Appliances?.Count > 0)
                {
                    var unit = new Unit();
                    unit.Name = "WE 1";
                    unit.Appliances = floor.Appliances;
                    floor.Units.Add(unit);
                    floor.Appliances = null;
                }
            }
        }

        return project;
    }

    private static readonly System.Text.Json.JsonSerializerOptions Options =
        new() { WriteIndented = true, PropertyNamingPolicy = System.Text.Json.JsonNamingPolicy.CamelCase };
}
