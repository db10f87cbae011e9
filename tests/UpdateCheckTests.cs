/*
 * Checks the update prompt shown when the main window opens, serving each configuration through
 * Ui.Serve and reading any message box that appears.
 */
using System;
using System.IO;
using Xunit;

namespace BraladexTests
{
    public class UpdateCheckTests : IDisposable
    {
        /// <summary>
        /// Caption and text joined by a newline, as MessageBox returns them.
        /// </summary>
        const string Question = "update avaiable\nupdate of this software is avaiable, do you want to download?";

        public void Dispose() => Ui.CloseAll();

        [Fact]
        public void StartAsksToDownloadANewerVersion()
        {
            // The config_v2.json beside the tests is served unchanged and must bring up the
            // prompt.
            Ui.Serve(File.ReadAllText("config_v2.json"));
            Ui.OpenMain(keepServed: true);

            Assert.Equal(Question, Ui.MessageBox(10));
        }

        /// <summary>
        /// Each row differs from the others in one field: a version code of 8, enable set to false,
        /// a link not over http, or no file at all.
        /// </summary>
        [Theory]
        [InlineData("{\"grbl_uploader\": {\"latestVersionCode\": 8, \"enable\": true, \"link\": \"http://updates.example/a.zip\"}}")]
        [InlineData("{\"grbl_uploader\": {\"latestVersionCode\": 9, \"enable\": false, \"link\": \"http://updates.example/a.zip\"}}")]
        [InlineData("{\"grbl_uploader\": {\"latestVersionCode\": 9, \"enable\": true, \"link\": \"ftp://updates.example/a.zip\"}}")]
        [InlineData(null)]
        public void StartAsksNothingOtherwise(string served)
        {
            Ui.Serve(served);
            Ui.OpenMain(keepServed: true);

            // Waits three seconds and expects no box.
            Assert.Null(Ui.MessageBox(3));
        }
    }
}
