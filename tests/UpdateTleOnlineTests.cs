/*
 * Feeds both TLE downloaders, SatelliteManager.UpdateTleOnline and
 * Workflow.UpdateTleOnline.UpdateTle, with text from URLs that NewUpdateRoot sets up. It then
 * checks which .tle files appear in the root's Tle folder: one per complete named three-line
 * block, named after its first line. A URL that fails makes the result false, but later URLs are
 * still written.
 */
using System;
using System.IO;
using System.Linq;
using BackgroundControl.SatTrack;
using Xunit;
using static BackgroundControl.Tests.TestSupport;

namespace BackgroundControl.Tests
{
    public class UpdateTleOnlineTests
    {
        /// <summary>
        /// Read in threes, this is SAT A, a block whose name line is empty, and SAT B; only the two
        /// named blocks become files.
        /// </summary>
        private const string Blocks = "SAT A\nA1\nA2\n\nX1\nX2\nSAT B\nB1\nB2\n";

        private static string[] TleFiles(string root)
        {
            // The names are sorted because Directory.GetFiles returns files in no fixed order.
            return Directory.GetFiles(Path.Combine(root, "Tle")).Select(Path.GetFileName).OrderBy(n => n).ToArray();
        }

        [Fact]
        public void SatelliteManagerVersionWritesEachNamedBlockInsideTle()
        {
            // A name starting with ..\ must not put a file above Tle, the slash in SL-16 R/B
            // becomes an underscore, and PART, which lacks its second line, is dropped.
            string root = NewUpdateRoot(Url(Blocks + "..\\OUTSIDE\nO1\nO2\nSL-16 R/B\nR1\nR2\nPART\nP1\n"));
            Assert.True(SatelliteManager.UpdateTleOnline());

            Assert.Equal(new[] { "SAT A.tle", "SAT B.tle", "SL-16 R_B.tle" }, TleFiles(root));
            Assert.Equal(new[] { "SAT B", "B1", "B2" }, File.ReadAllLines(Path.Combine(root, "Tle", "SAT B.tle")));
            Assert.False(File.Exists(Path.Combine(root, "OUTSIDE.tle")));

            // A closed port and a blank line are skipped, the later URL is still read, and the result is false.
            root = NewUpdateRoot(Url(null), "", Url(Blocks));
            Assert.False(SatelliteManager.UpdateTleOnline());
            Assert.Equal(new[] { "SAT A.tle", "SAT B.tle" }, TleFiles(root));
        }

        [Fact]
        public void WorkflowVersionWritesEachNamedBlockWithASafeFileName()
        {
            string root = NewUpdateRoot(Url(Blocks + "SAT/C\nC1\nC2\nPART\nP1\n"));
            // This version also turns the slash in SAT/C into an underscore and writes nothing for
            // the short PART block.
            Assert.True(new Workflow.UpdateTleOnline().UpdateTle());

            Assert.Equal(new[] { "SAT A.tle", "SAT B.tle", "SAT_C.tle" }, TleFiles(root));
            Assert.Equal(new[] { "SAT A", "A1", "A2" }, File.ReadAllLines(Path.Combine(root, "Tle", "SAT A.tle")));

            root = NewUpdateRoot(Url(null), "", Url(Blocks));
            Assert.False(new Workflow.UpdateTleOnline().UpdateTle());
            Assert.Equal(new[] { "SAT A.tle", "SAT B.tle" }, TleFiles(root));
        }
    }
}
