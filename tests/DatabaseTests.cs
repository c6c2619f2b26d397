/*
 * Runs DatabaseManager and the database side of SatelliteManager against a database file that
 * NewDatabase makes for each test. Satellites are stored through the three AddSatIntoDB overloads
 * and read back with GetSatelliteList, GetInfo, GetOrbit and GetSatellite. Further tests delete
 * rows, update info, refuse duplicate and unknown IDs, and link a manager whose first file was
 * missing to a real one.
 */
using System;
using System.Data;
using System.IO;
using BackgroundControl.DataBase;
using BackgroundControl.SatTrack;
using BackgroundControl.SatTrack.Entities;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Controls;
using Xunit;
using static BackgroundControl.Tests.TestSupport;

namespace BackgroundControl.Tests
{
    public class DatabaseTests
    {
        private readonly DatabaseManager database;
        private readonly SatelliteManager manager;

        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own database file,
        /// manager and controls.
        /// </summary>
        public DatabaseTests()
        {
            string path = NewDatabase();
            database = CloseBoxes(() => new DatabaseManager(path));
            manager = new SatelliteManager(new AxMapControl(), new AxGlobeControl(), database);
        }

        [Fact]
        public void EachAddSatIntoDBStoresARowThatReadsBack()
        {
            // The three overloads are used in turn: info with orbit, a satellite already shown by
            // AddSatFromUI, and info with orbit plus an existing track (here SAT A's orbit under
            // the name SAT B, with the track of 90002).
            manager.AddSatIntoDB(Info("90001", "SAT A"), Orbit(SatA));
            satellite shown = manager.AddSatFromUI(Info("90002", "SAT B"), Orbit(SatB));
            manager.AddSatIntoDB(shown);
            manager.AddSatIntoDB(Info("90003", "SAT B"), Orbit(SatA), shown.Track);

            // Two satellites may share a name; the list is keyed by ID.
            var list = database.GetSatelliteList();
            Assert.Equal(3, list.Count);
            Assert.Equal(new[] { "SAT B", "SAT B" }, new[] { list["90002"], list["90003"] });
            // The test passes only an ID and a name, so the nation, launch time and type checked
            // here are the values Info supplies.
            satInfo info = database.GetInfo("90003");
            Assert.Equal(new object[] { "SAT B", "CN", new DateTime(2020, 5, 6, 7, 8, 9), satEnum.Weather },
                new object[] { info.Name, info.Nation, info.LanuchTime, info.Type });
            Assert.Equal(SatB[2], database.GetOrbit("90002").tle.Line2);
            satellite stored = database.GetSatellite("90001");
            Assert.Equal(new[] { "SAT A", SatA[1], SatA[2] },
                new[] { stored.Info.Name, stored.Orbit.tle.Line1, stored.Orbit.tle.Line2 });
        }

        [Fact]
        public void AddSatFromDBShowsAStoredSatellite()
        {
            manager.AddSatIntoDB(Info("90001", "SAT A"), Orbit(SatA));
            // DeleteSat only takes the satellite off the display. The row stays, so AddSatFromDB
            // still finds 90001 and shows it again with one point in each tracker.
            manager.DeleteSat("90001");

            satellite sat = manager.AddSatFromDB("90001");
            Assert.Equal("SAT A", sat.Info.Name);
            Assert.Single(Field<GraphicTrackerClass>(manager, "mapSatTracker").Elements);
            Assert.Single(Field<GraphicTrackerClass>(manager, "globeSatTracker").Elements);
        }

        [Fact]
        public void DeleteSatFromDBRemovesTheRow()
        {
            manager.AddSatIntoDB(Info("90001", "SAT A"), Orbit(SatA));
            manager.DeleteSatFromDB("90001");
            Assert.Empty(database.GetSatelliteList());
            // Once the row is gone, GetInfo throws DataException instead of returning null.
            Assert.Throws<DataException>(() => database.GetInfo("90001"));
        }

        [Fact]
        public void UpdateInfoChangesTypeNameNationAndLaunchTime()
        {
            manager.AddSatIntoDB(Info("90001", "SAT A"), Orbit(SatA));
            DateTime launch = new DateTime(2021, 1, 2, 3, 4, 5);
            // The third constructor argument and DateTime.Now are not among the fields checked
            // below. The orbit, checked last, must be left as it was stored.
            database.UpdateInfo(new satInfo("90001", "RENAMED", 0, "FR", launch, DateTime.Now, satEnum.Science));

            satInfo info = database.GetInfo("90001");
            Assert.Equal(new object[] { "RENAMED", "FR", launch, satEnum.Science },
                new object[] { info.Name, info.Nation, info.LanuchTime, info.Type });
            Assert.Equal(SatA[1], database.GetOrbit("90001").tle.Line1);
        }

        [Fact]
        public void DuplicateAndUnknownIdsAreRefused()
        {
            satellite sat = manager.AddSatFromUI(Info("90001", "SAT A"), Orbit(SatA));
            manager.AddSatIntoDB(sat);
            // A second insert of the same ID throws DataException. The failing calls below must
            // all leave the first row in place, as the final count checks.
            Assert.Throws<DataException>(() => manager.AddSatIntoDB(sat));
            Assert.ThrowsAny<Exception>(() => manager.DeleteSatFromDB("99999"));
            Assert.ThrowsAny<Exception>(() => database.UpdateInfo(Info("99999", "NONE")));
            // AddSatFromDB answers an unknown ID with null, whereas the delete and update calls
            // above throw.
            Assert.Null(manager.AddSatFromDB("99999"));
            Assert.Single(database.GetSatelliteList());
        }

        [Fact]
        public void AMissingFileLeavesNoLinkUntilLinkDataSourceOpensARealOne()
        {
            // This relies on there being no missing.db in the temp directory. The manager is still
            // built, but it reports no link.
            DatabaseManager missing = CloseBoxes(() => new DatabaseManager(Path.Combine(Path.GetTempPath(), "missing.db")));
            Assert.False(missing.GetLinkState());

            string path = NewDatabase();
            // The block ends with return 0 so that it yields a value, like the constructor lambda
            // passed to CloseBoxes above.
            CloseBoxes(() => { missing.LinkDataSource(path); return 0; });
            Assert.True(missing.GetLinkState());
            Assert.NotNull(missing.GetConnection());
            // An empty TB_SatInfo table from Quary shows that the link now reaches the new
            // database and not the missing file.
            Assert.Empty(missing.Quary("Select * From TB_SatInfo").Rows);
        }
    }
}
