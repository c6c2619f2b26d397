/*
 * Exercises SatelliteManager's display side with no database. Satellites added from the UI appear
 * as points in the map and globe trackers and as a track line in the globe's active graphics
 * layer. They are then removed, or moved by a TimeManager clock. The trackers are read from the
 * manager's fields by name and the line layer from the globe scene, so each test checks what the
 * controls themselves hold.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using BackgroundControl.DataCache;
using BackgroundControl.LayerMangement;
using BackgroundControl.SatTrack;
using BackgroundControl.SatTrack.Entities;
using BackgroundControl.TimeManagement;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Controls;
using ESRI.ArcGIS.GlobeCore;
using ESRI.ArcGIS.Geometry;
using Xunit;
using static BackgroundControl.Tests.TestSupport;

namespace BackgroundControl.Tests
{
    public class SatelliteManagerTests
    {
        private readonly AxGlobeControl globe = new AxGlobeControl();
        private readonly SatelliteManager manager;

        public SatelliteManagerTests()
        {
            // xUnit builds a new instance for each test, so every test has its own globe and
            // manager.
            manager = new SatelliteManager(new AxMapControl(), globe, null);
        }

        private GraphicTrackerClass MapTracker
        {
            get { return Field<GraphicTrackerClass>(manager, "mapSatTracker"); }
        }

        private GraphicTrackerClass GlobeTracker
        {
            get { return Field<GraphicTrackerClass>(manager, "globeSatTracker"); }
        }

        private GlobeGraphicsLayerClass LineLayer
        {
            // Track lines are read from the globe scene's active graphics layer, cast to the class
            // that exposes its Elements.
            get { return (GlobeGraphicsLayerClass)globe.Globe.GlobeDisplay.Scene.ActiveGraphicsLayer; }
        }

        [Fact]
        public void AddSatFromUIShowsPointsAndTrackLine()
        {
            satellite sat = manager.AddSatFromUI(Info("90001", "SAT A"), Orbit(SatA));

            foreach (GraphicTrackerClass tracker in new[] { MapTracker, GlobeTracker })
            {
                TrackerElement point = tracker.Elements.Values.Single();
                // Both trackers place the point at the first two values of the track's current
                // position, X then Y.
                Assert.Equal(sat.Track.curPosition[0], point.X);
                Assert.Equal(sat.Track.curPosition[1], point.Y);
                Assert.True(point.Visible);
            }
            GlobeElement line = LineLayer.Elements.Values.Single();
            Assert.Equal("90001", line.Name);
            Assert.True(line.Visible);
            // Two hours, one point a second.
            Assert.Equal(7200, ((PolylineClass)line.Element.Geometry).Points.Count);
        }

        [Fact]
        public void AddSatFromUIReturnsNullForAnOrbitThatCannotBeComputed()
        {
            // Swapping 15.05000000 for 0.00000000 keeps the line the same length, so only the
            // value breaks the orbit. AddSatFromUI then returns null instead of throwing.
            satOrbit orbit = new satOrbit("BROKEN", SatB[1], SatB[2].Replace("15.05000000", " 0.00000000"));
            Assert.Null(manager.AddSatFromUI(Info("90002", "BROKEN"), orbit));
        }

        [Fact]
        public void DeleteSatRemovesPointsAndLineAndTheSatelliteCanComeBack()
        {
            manager.AddSatFromUI(Info("90001", "SAT A"), Orbit(SatA));
            manager.DeleteSat("90001");
            Assert.Empty(MapTracker.Elements);
            Assert.Empty(GlobeTracker.Elements);
            Assert.Empty(LineLayer.Elements);

            // Re-adding 90001 must succeed and produce a single line, not a second one beside a
            // leftover.
            Assert.NotNull(manager.AddSatFromUI(Info("90001", "SAT A"), Orbit(SatA)));
            Assert.Single(LineLayer.Elements);
        }

        [Fact]
        public void RunningTimeMovesEachSatellitesOwnPointForwardAndBackward()
        {
            DataCache.DataCache cache = new DataCache.DataCache();
            cache.SatelliteCollection.Add("90001", manager.AddSatFromUI(Info("90001", "SAT A"), Orbit(SatA)));
            cache.SatelliteCollection.Add("90002", manager.AddSatFromUI(Info("90002", "SAT B"), Orbit(SatB)));
            // The TimeManager gets a Windows Forms timer, the manager, and the cache that holds
            // both satellites under their IDs.
            TimeManager time = new TimeManager(new Timer(), manager, new LayerManager(), cache);
            DateTime start = DateTime.Now;
            double[] before = PointsAtTheirTracks(cache);

            time.Start(start, TimeFlowSpeed.FifteenMinutes);
            // Pump(500) gives the clock time to tick before it is stopped; a Windows Forms timer
            // raises Tick through the message loop.
            Pump(500);
            time.Stop();
            DateTime forwardEnd = time.CurrentTime;
            double[] forward = PointsAtTheirTracks(cache);
            Assert.True(forwardEnd > start);
            // The points must have left where they stood, and PointsAtTheirTracks has already
            // checked that each still sits on its own track.
            Assert.NotEqual(before, forward);

            // The backward run starts where the forward run stopped, so the clock must end before
            // forwardEnd.
            time.Start(forwardEnd, TimeFlowSpeed.FifteenMinutes, TimeFlowDirection.Backward);
            Pump(500);
            time.Stop();
            Assert.True(time.CurrentTime < forwardEnd);
            Assert.NotEqual(forward, PointsAtTheirTracks(cache));
        }

        /// <summary>Checks each satellite's points stand at its track's current position; returns them.</summary>
        private double[] PointsAtTheirTracks(DataCache.DataCache cache)
        {
            satellite[] sats = cache.SatelliteCollection.ToArray();
            for (int id = 0; id < sats.Length; id++)
                foreach (GraphicTrackerClass tracker in new[] { MapTracker, GlobeTracker })
                {
                    // Tracker element id is matched with the id-th satellite in the cache, so this
                    // relies on element IDs following the order in which the satellites were
                    // added.
                    Assert.Equal(sats[id].Track.curPosition[0], tracker.Elements[id].X);
                    Assert.Equal(sats[id].Track.curPosition[1], tracker.Elements[id].Y);
                }
            // The result lists X and Y for each satellite in turn (x0, y0, x1, y1 for two), so
            // whole runs can be compared as arrays.
            return sats.SelectMany(sat => sat.Track.curPosition.Take(2)).ToArray();
        }
    }
}
