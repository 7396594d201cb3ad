/*
 * Defines the serializable project tree, in which a project holds floors, floors hold units and
 * units hold appliances whose values are copied from the appliance-type catalog. The factory
 * methods build a starter project of three floors, each with one unit containing one shower.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace App.Dle
{
    /// <summary>Top-level project definition with its floors.</summary>
    public class Project
    {
        public string Name { get; set; } = "Neues Projekt";
        /// <summary>
        /// Stays 1 for new projects and for deserialized ones whose data lacks the field.
        /// </summary>
        public int Version { get; set; } = 1;
        public List<Floor> Floors { get; set; } = new List<Floor>();

        public Project() { }

        /// <summary>Creates a project with typical default floors, each holding one unit.</summary>
        public static Project CreateProject(string name = "Neues Projekt")
        {
            var p = new Project { Name = name };
            foreach (string lvl in new[] { "EG", "1. OG", "2. OG" })
            {
                var f = new Floor { Name = lvl };
                f.Units.Add(Unit.CreateUnit("WE 1"));
                p.Floors.Add(f);
            }
            return p;
        }
    }

    public class Floor
    {
        /// <summary>
        /// Not initialized, so it stays null unless set; with the JsonIgnore condition below, such
        /// floors leave the property out when serialized, and the factory methods put draw points
        /// on units instead.
        /// </summary>
        private List<Appliance> _appliances;

        public string Name { get; set; } = "";
        public List<Unit> Units { get; set; } = new List<Unit>();

        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public List<Appliance> Appliances
        {
            get => _appliances;
            set => _appliances = value;
        }
    }

    /// <summary>Eine Wohneinheit mit ihrer Absicherung und ihren Entnahmestellen.</summary>
    public class Unit
    {
        public string Name { get; set; } = "WE 1";
        public int Count { get; set; } = 1;
        public string Fuse { get; set; } = "40 A";
        public List<Appliance> Appliances { get; set; } = new List<Appliance>();

        /// <summary>Creates a unit with a single shower as its draw point.</summary>
        public static Unit CreateUnit(string name = "WE 1")
        {
            var u = new Unit { Name = name };
            // Relies on the catalog containing "Duschbad"; if the lookup returned null, the
            // property reads below would throw.
            ApplianceType type = ApplianceType.FindByName("Duschbad");
            // Copies the type's values into a new appliance, so later edits to this appliance
            // never touch the shared catalog entry, and its Power becomes 21 rather than the 24.0
            // default.
            u.Appliances.Add(new Appliance
            {
                Name = type.Name,
                Quantity = 1,
                Power = type.Power,
                Model = type.Model,
                Instant = type.IsInstant
            });
            return u;
        }
    }

    /// <summary>Eine Entnahmestelle innerhalb einer Wohneinheit.</summary>
    public class Appliance
    {
        public string Name { get; set; } = "";
        public int Quantity { get; set; } = 1;
        /// <summary>Anschlussleistung der Entnahmestelle (kW).</summary>
        public double Power { get; set; } = 24.0;
        public string Model { get; set; } = "";
        public bool Instant { get; set; }
    }
}
