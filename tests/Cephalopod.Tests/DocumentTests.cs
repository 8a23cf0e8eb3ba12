/*
 * Checks that the plug-in's document data survives a save, using a Session driven by command
 * lines. A scene is built and saved, the document is replaced with New, and then the file is
 * opened or imported to see what comes back. Every check reads the text the commands print, such
 * as page messages and the cephPrint listings. One test writes a raw file by hand so that the
 * reader meets a chunk it must not load.
 */
using System;
using System.IO;
using Xunit;

namespace Cephalopod.Tests
{
    /// <summary>The plug-in's document data, saved with the file and read back when it opens.</summary>
    public class DocumentTests
    {
        /// <summary>
        /// A fresh GUID in the name keeps each test's file apart from every other test's.
        /// </summary>
        static string TempFile() => Path.Combine(Path.GetTempPath(), "ceph-" + Guid.NewGuid() + ".3dm");

        /// <summary>A file with Super 35, two saved views and a clipping plane, saved from a session with the lens panel open.</summary>
        static Session SavedScene(string file)
        {
            var rhino = Session.Start();
            // The panel is opened first so the page messages have a panel to act on. Two saved
            // views are then made on the Super 35 gate, at 35 mm and then at 85 mm, before the
            // save.
            rhino.Run("CephLensPanel", "ClippingPlane Cut", "ceph:lensing?filmgate=Spr%2035", "ceph:lensing?lenslength=35",
                "ceph:lensing?savecurrentview=1", "ceph:lensing?lenslength=85", "ceph:lensing?savecurrentview=1", "Save " + file);
            return rhino;
        }

        [Fact]
        public void OpenBringsBackGateSavedViewsAndPlanes()
        {
            string file = TempFile();
            var rhino = SavedScene(file);
            // New drops what is in memory, so anything the next steps show must come from the
            // file.
            rhino.Run("New");

            string page = rhino.Run("Open " + file);
            Assert.Contains("Stored Film Gate: Super 35", page);
            Assert.Contains("\"Gate\":\"Spr 35\",\"FocalLength\":85.00", page);
            Assert.Contains("Film Gate: Super 35 (W:24.89 H:18.66)", rhino.Run("cephPrintSavedInfo"));
            string views = rhino.Run("CephPrintSavedViews");
            Assert.Contains("2 Saved Views", views);
            Assert.Contains("Saved View Super 35 35", views);
            Assert.Contains("Saved View Super 35 85", views);
            // Replacing \r makes the check hold with either line ending; the plane keeps its name,
            // Cut.
            Assert.StartsWith("1 Clipping Planes\nCut ", rhino.Run("CephPrintClippingPlanes").Replace("\r", ""));
        }

        [Fact]
        public void ImportLoadsObjectsButNeitherGateNorSavedViews()
        {
            string file = TempFile();
            var rhino = SavedScene(file);
            rhino.Run("New");

            rhino.Run("Import " + file);
            // Import brings in the clipping plane but leaves the gate at its DSLR default and adds
            // no saved views.
            Assert.Contains("Film Gate: DSLR", rhino.Run("cephPrintSavedInfo"));
            Assert.Contains("0 Saved Views", rhino.Run("CephPrintSavedViews"));
            Assert.StartsWith("1 Clipping Planes\nCut ", rhino.Run("CephPrintClippingPlanes").Replace("\r", ""));
        }

        [Fact]
        public void NewClearsSavedViewsAndResetsTheGate()
        {
            var rhino = SavedScene(TempFile());
            rhino.Run("New");
            Assert.Contains("0 Saved Views", rhino.Run("CephPrintSavedViews"));
            Assert.Contains("Film Gate: DSLR (W:36 H:24)", rhino.Run("cephPrintSavedInfo"));
            Assert.Contains("0 Clipping Planes", rhino.Run("CephPrintClippingPlanes"));
        }

        [Fact]
        public void DataOfAnotherChunkVersionIsNotLoaded()
        {
            // A file in the stand-in's format whose Cephalopod chunk says version 2.0.
            string file = TempFile();
            using (var writer = new BinaryWriter(File.Create(file)))
            {
                writer.Write("RhinoStandIn3dm");
                writer.Write(0);
                writer.Write(1);
                // The chunk is tagged with the plug-in's own GUID, so the unknown version reaches
                // this plug-in's reader.
                writer.Write(typeof(CephalopodPlugin).GUID.ToString());
                writer.Write(8);
                writer.Write(2);
                writer.Write(0);
            }
            var rhino = Session.Start();
            string output = rhino.Run("Open " + file);
            // The reader is reached, as its message shows, yet no gate is stored and no exception
            // text reaches the output.
            Assert.Contains("Reading Cephalopod Saved Data", output);
            Assert.DoesNotContain("Stored Film Gate", output);
            Assert.DoesNotContain("Exception", output);
        }

        [Fact]
        public void DefaultsSavedComeBackAsDefaults()
        {
            string file = TempFile();
            var rhino = Session.Start();
            // The file is saved with everything at its defaults, and the gate is then changed to
            // Super 16. Opening the file restores DSLR, so defaults written to the file override a
            // change made after the save.
            rhino.Run("Save " + file, "ceph:lensing?filmgate=Spr%2016", "Open " + file);
            Assert.Contains("Film Gate: DSLR (W:36 H:24)", rhino.Run("cephPrintSavedInfo"));
            Assert.Contains("0 Saved Views", rhino.Run("CephPrintSavedViews"));
        }
    }
}
