/*
 * Checks that the HTML pages copied beside the test binaries contain, for each panel, the message
 * scheme prefix, every script function the plug-in calls and every message it handles. Each test
 * case names one page, and its functions and messages are given as space-separated lists. The
 * checks are plain substring searches over the raw file text, so they only hold if the page keeps
 * the exact spelling they look for.
 */
using System;
using System.IO;
using Xunit;

namespace Cephalopod.Tests
{
    /// <summary>The pages beside the plug-in hold every function the panels call and send every message they handle.</summary>
    public class PageTests
    {
        /// <summary>
        /// Reads from the html folder under the test run's base directory, so a page missing from
        /// the build output makes the test throw rather than fail an assertion.
        /// </summary>
        static string Page(string name) => File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "html", name));

        [Theory]
        [InlineData("Cephalopod_Lensing_Interface.html", "ceph:lensing?",
            "SetCurrentLensLength SetAspectRatioDisplay SetLensGroupDisplay SetFilmGateDisplay SetCurrentFilmGate CreateSavedView ClearAllSavedViews SetLensInterfaceState",
            "setinitialstates lenslength lensgroup aspectratio filmgate fgwidth fgheight savecurrentview exportsavedviews restoresavedview update newsvname svchangegate svchangelens svcopy svdelete")]
        [InlineData("Cephalopod_Sections_Interface.html", "ceph:sections?",
            "CreateDraftingPlaneStrip RemoveDraftingPlaneStrip UpdateDraftingPlaneState UpdateDraftingPlaneName SetInterfaceState UpdateDraftingPlaneDepth UpdateDetailScales UpdateDisplayTypes UpdateClippingPlaneSelectedState ClearAllClippingPlaneSelectedState",
            "setinitialstates loaddocclippings getscales getdispmodes newname newdepth setview enableclipping deleteclipping createdetail")]
        public void PageHasThePanelsFunctionsAndMessages(string file, string scheme, string functions, string messages)
        {
            string page = Page(file);
            Assert.Contains(scheme, page);
            // Searches for the declaration form "function Name(", so a function written with a
            // space before the parenthesis, or as an arrow function, counts as missing.
            foreach (var function in functions.Split(' '))
                Assert.Contains("function " + function + "(", page);
            // Requires single quotes and no space after send(, so send("x" or send( 'x' would not
            // match.
            foreach (var message in messages.Split(' '))
                Assert.Contains("send('" + message + "'", page);
        }
    }
}
