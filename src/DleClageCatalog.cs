/*
 * Holds the fixed catalogs of draw-point types and water heater models. Both catalogs are searched
 * by name with a case-insensitive linear scan that returns null when nothing matches. The Duschbad
 * type's suggested model string equals a HeaterCatalog entry name, so HeaterCatalog.FindByName can
 * resolve it. HeaterOutput turns either a catalog model or a bare kilowatt figure into a
 * displayable output stage.
 */
using System;
using System.Globalization;
using System.Linq;

namespace App.Dle
{
    /// <summary>Eine verbaubare Durchlauferhitzer-Leistungsstufe.</summary>
    public class HeaterOutput
    {
        /// <summary>
        /// Text returned by ToString, taken from the model name or built from the kilowatt value.
        /// </summary>
        private readonly string _label;

        public HeaterOutput(HeaterModel model) { Kilowatts = model.Power; IsInstant = model.IsInstant; _label = model.Name; }
        /// <summary>
        /// A bare power value is never instant and is labelled in the current culture with at most
        /// one decimal, e.g. 3.7 becomes "E-DLH 3,7 kW" under a German culture and 24 becomes
        /// "E-DLH 24 kW".
        /// </summary>
        public HeaterOutput(double kw) { Kilowatts = kw; IsInstant = false; _label = "E-DLH " + kw.ToString("0.#", CultureInfo.CurrentCulture) + " kW"; }
        public double Kilowatts { get; }
        public bool IsInstant { get; }
        public override string ToString() => _label;
    }

    /// <summary>Ein Durchlauferhitzer-Modell aus dem Katalog.</summary>
    public class HeaterModel
    {
        public HeaterModel(string name, double power, bool isInstant = false)
        {
            Name = name;
            Power = power;
            IsInstant = isInstant;
        }

        public string Name { get; }
        public double Power { get; }
        public bool IsInstant { get; }
    }

    /// <summary>Eine Warmwasser-Entnahmestelle im System.</summary>
    public class ApplianceType
    {
        public ApplianceType(string name, double power, string model = "", bool isInstant = false)
        {
            Name = name;
            Power = power;
            Model = model;
            IsInstant = isInstant;
        }

        public string Name { get; }
        /// <summary>Anschlussleistung der Entnahmestelle in kW.</summary>
        public double Power { get; }
        /// <summary>Vorgeschlagenes Gerätemodell für die Entnahmestelle.</summary>
        public string Model { get; }
        public bool IsInstant { get; }

        public static ApplianceType FindByName(string name)
        {
            // Matching ignores case, so "duschbad" finds the Duschbad entry; unknown names yield
            // null, which callers must handle.
            foreach (ApplianceType t in Catalog) if (string.Equals(t.Name, name, StringComparison.OrdinalIgnoreCase)) return t;
            return null;
        }

        public static readonly ApplianceType[] Catalog = new[]
        {
            new ApplianceType("Duschbad", 21, "Clage ISX 21 kW", true),
            new ApplianceType("Küchenzeile", 11, "", false),
            new ApplianceType("Ausgussbecken", 11, "", false),
            new ApplianceType("Handwaschbecken", 3.7, "", false)
        };
    }

    /// <summary>Katalog der verbaubaren Durchlauferhitzer-Modelle.</summary>
    public static class HeaterCatalog
    {
        public static readonly HeaterModel[] Models = new[]
        {
            new HeaterModel("E-DLH 27 kW", 27, false),
            new HeaterModel("E-DLH 24 kW", 24, false),
            new HeaterModel("E-DLH 11 kW", 11, false),
            new HeaterModel("E-DLH 3,7 kW", 3.7, false),
            new HeaterModel("Clage ISX 18 kW", 18, true),
            new HeaterModel("Clage ISX 21 kW", 21, true),
            new HeaterModel("Clage ISX 24 kW", 24, true),
            new HeaterModel("Clage ISX 27 kW", 27, true)
        };

        public static HeaterModel FindByName(string name)
        {
            foreach (HeaterModel m in Models) if (string.Equals(m.Name, name, StringComparison.OrdinalIgnoreCase)) return m;
            return null;
        }

        /// <summary>
        /// Compares within 1e-6 to absorb floating-point noise and returns the first hit in array
        /// order, so 24 or 27 kW yields the E-DLH model rather than the Clage ISX one, 18 yields
        /// the ISX and an unlisted value yields null.
        /// </summary>
        public static HeaterModel FindByPower(double kw) => Models.FirstOrDefault(m => Math.Abs(m.Power - kw) < 1e-6);
    }
}
