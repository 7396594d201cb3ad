/*
 * Checks the model and its storage: the default project built by CreateProject, saving to and
 * loading from JSON, reading a file in the older layout, rejecting text that is not JSON, and
 * looking up heaters and appliance types by name or power. The storage tests work on temporary
 * files and compare the raw JSON text as well as the loaded objects.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using App.Dle;
using Xunit;

namespace Dle.Tests
{
    public class ModelTests
    {
        [Fact]
        public void NewProjectHasThreeFloorsWithOneShowerUnitEach()
        {
            Project project = Project.CreateProject();
            Assert.Equal(new[] { "EG", "1. OG", "2. OG" }, project.Floors.Select(f => f.Name));
            foreach (Floor floor in project.Floors)
            {
                Unit unit = Assert.Single(floor.Units);
                Assert.Equal("WE 1", unit.Name);
                Appliance shower = Assert.Single(unit.Appliances);
                // Every default unit holds one instant 21 kW shower with the same model text.
                Assert.Equal(("Duschbad", 1, 21.0, "Clage ISX 21 kW", true), (shower.Name, shower.Quantity, shower.Power, shower.Model, shower.Instant));
            }
        }

        [Fact]
        public void SaveThenLoadGivesTheSameProjectInCamelCase()
        {
            string first = Path.GetTempFileName(), second = Path.GetTempFileName();
            Project project = Project.CreateProject("Haus A");
            project.Version = 3;
            project.Floors[1].Units[0].Count = 4;
            project.Floors[1].Units[0].Fuse = "50 A";
            ProjectStorage.Save(project, first);
            // Saving a loaded copy must give byte-for-byte the same text, so a field that the
            // loader drops or changes makes the two files differ.
            ProjectStorage.Save(ProjectStorage.Load(first), second);

            string json = File.ReadAllText(first);
            Assert.Equal(json, File.ReadAllText(second));
            using JsonDocument document = JsonDocument.Parse(json);
            Assert.Equal("Haus A", document.RootElement.GetProperty("name").GetString());
            JsonElement floor = document.RootElement.GetProperty("floors")[0];
            Assert.True(floor.TryGetProperty("units", out _));
            // Property names are written in camelCase, and a floor stores its devices under
            // "units" only, never in a floor-level "appliances" list.
            Assert.False(floor.TryGetProperty("appliances", out _));
        }

        [Fact]
        public void OldFileWithAppliancesOnTheFloorLoadsThemIntoUnitWe1()
        {
            string path = Path.GetTempFileName();
            // Appliances listed straight on the floor are the older layout.
            File.WriteAllText(path, "{\"name\":\"Alt\",\"floors\":[{\"name\":\"EG\",\"appliances\":[{\"name\":\"Küchenzeile\",\"quantity\":2,\"power\":11}]}]}");
            Floor floor = Assert.Single(ProjectStorage.Load(path).Floors);
            Unit unit = Assert.Single(floor.Units);
            Assert.Equal("WE 1", unit.Name);
            Assert.Equal(("Küchenzeile", 2, 11.0), (unit.Appliances[0].Name, unit.Appliances[0].Quantity, unit.Appliances[0].Power));
            // After loading, the floor-level list is left null so that a later save writes only
            // units.
            Assert.Null(floor.Appliances);
        }

        [Fact]
        public void FileThatIsNotJsonThrows()
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, "{ not json");
            // ThrowsAny also accepts exceptions derived from JsonException.
            Assert.ThrowsAny<JsonException>(() => ProjectStorage.Load(path));
        }

        [Fact]
        public void CatalogLookups()
        {
            HeaterModel heater = HeaterCatalog.FindByPower(24);
            Assert.Equal("E-DLH 24 kW", heater.Name);
            // The 24 kW heater found by power is not an instant model.
            Assert.False(heater.IsInstant);
            // Name lookups ignore case and return null for a name not in the catalogue.
            Assert.Equal(18, HeaterCatalog.FindByName("clage isx 18 KW").Power);
            Assert.Null(HeaterCatalog.FindByName("Boiler"));
            Assert.Equal(11, ApplianceType.FindByName("KÜCHENZEILE").Power);
            Assert.Null(ApplianceType.FindByName("Sauna"));
            Assert.Equal("E-DLH 11 kW", new HeaterOutput(11).ToString());
        }
    }
}
