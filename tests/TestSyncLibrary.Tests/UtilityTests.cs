/*
 * Exercises three utility actions, each on a fresh test database: error-log posting to a
 * date-named text file, image listing filtered by status and by file presence, and item style
 * storage. Each test instance owns one TestDatabase and one uniquely named temporary folder, and
 * Dispose releases both. Tests seed rows through repositories and Seed helpers, call the action
 * under test, then read the results back through the same action.
 */
using System.Globalization;
using TestSyncLibrary.Actions.ErrorLogActions;
using TestSyncLibrary.Actions.ImageActions;
using TestSyncLibrary.Actions.ItemActions;
using TestSyncLibrary.Repository;
using TestSyncLibrary.Repository.Models;
using Xunit;

namespace TestSyncLibrary.Tests
{
    /// <summary>
    /// Utilities (P25): the dated error log file, the image list and item styles.
    /// </summary>
    public class UtilityTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new class instance for every test, so each test starts from an empty
        /// database.
        /// </summary>
        private readonly TestDatabase _test = new TestDatabase();
        /// <summary>
        /// The folder name is unique per instance and ends in a separator, so file names can be
        /// appended by plain concatenation. Nothing creates the folder until a test does.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "j12-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;

        public void Dispose()
        {
            _test.Dispose();
            // Only the image test creates the folder, and Directory.Delete throws on a missing
            // path, so the existence check is needed.
            if (Directory.Exists(_folder)) Directory.Delete(_folder, true);
        }

        [Fact]
        public void ErrorLogPostAppendsToTheDatedFile()
        {
            var action = new ErrorLogAction(null, null);
            string folder = "errorlog-" + Guid.NewGuid().ToString("N") + Path.DirectorySeparatorChar;
            // The expected path is the application base directory, then the relative folder, then
            // the prefix, an underscore and the current date as eight invariant digits in year,
            // month, day order, then .txt.
            string file = AppDomain.CurrentDomain.BaseDirectory + folder + "Client_" + DateTime.Now.ToString("yyyyMMdd", CultureInfo.InvariantCulture) + ".txt";
            try
            {
                var first = action.Post(new ErrorLogRequest { FileName = "app.js", FunctionName = "load", ErrorDescription = "first failure" }, folder, "Client");
                action.Post(new ErrorLogRequest { FileName = "app.js", FunctionName = "save", ErrorDescription = "second failure" }, folder, "Client");
                // No function name: nothing is written.
                var unnamed = action.Post(new ErrorLogRequest { ErrorDescription = "lost" }, folder, "Client");

                Assert.Equal("200", first.StatusCode);
                // An entry without a function name returns a response whose status code is left
                // null, not an error code.
                Assert.Null(unnamed.StatusCode);
                string text = File.ReadAllText(file);
                // Comparing the positions of the two descriptions proves that the second post
                // appended to the file instead of overwriting it.
                Assert.True(text.IndexOf("first failure") < text.IndexOf("second failure"));
                Assert.Contains("Function Name: save", text);
                Assert.DoesNotContain("lost", text);
            }
            finally
            {
                // The log is written under the base directory, not the temp folder, so it is
                // removed here even when an assertion fails.
                Directory.Delete(AppDomain.CurrentDomain.BaseDirectory + folder, true);
            }
        }

        [Fact]
        public void ImageGetListsLiveImagesWhoseFilesExist()
        {
            Directory.CreateDirectory(_folder + "img");
            foreach (var name in new[] { "logo.png", "layout1.png", "gone.png" })
            {
                File.WriteAllText(_folder + "img/" + name, "png");
            }
            var images = new ImageRepository(_test.Db);
            images.Add(new Image { Name = "logo.png", URL = "img", Status = Seed.Live });
            images.Add(new Image { Name = "layout1.png", URL = "img", Status = Seed.Live });
            images.Add(new Image { Name = "gone.png", URL = "img", Status = Seed.Deleted });
            // Only logo.png may be listed. gone.png is deleted, nofile.png has no file on disk,
            // and layout1.png, although live and present, must also be left out.
            images.Add(new Image { Name = "nofile.png", URL = "img", Status = Seed.Live });

            // The files were written under UIPath, in the subfolder named by each row's URL.
            var response = new ImageAction(_test.Db, null).Get(new ImageRequest { UIPath = _folder });

            Assert.Equal("200", response.StatusCode);
            Assert.Equal("logo.png", Assert.Single(response.Images).Name);
            // Without a UI path no file can be found, so no image is listed.
            Assert.Empty(new ImageAction(_test.Db, null).Get(new ImageRequest()).Images);
        }

        [Fact]
        public void ItemStyleResolvesColourAndImage()
        {
            // Styling needs a full chain: an enterprise perspective, a meta item in it and an item
            // of that meta item.
            int ep = Seed.EnterprisePerspective(_test.Db, "Host", "Main", out _);
            int metaItemId = Seed.MetaItem(_test.Db, "Application", Seed.MetaItemType(_test.Db, "Object"), ep);
            int itemId = Seed.Item(_test.Db, metaItemId, "CRM");
            int imageId = new ImageRepository(_test.Db).Add(new Image { Name = "app.png", URL = "img", Status = Seed.Live }).Id;
            var action = new ItemAction(_test.Db, null);

            // The style arrives as a JSON string. ShapeId 77 matches no shape row, because no
            // shape is seeded.
            Assert.Equal("200", action.Put(new ItemStyleRequest { Id = itemId, Style = "{\"Color\":\"#336699\",\"ImageId\":" + imageId + ",\"ShapeId\":77}" }).StatusCode);
            var item = action.Get(new ItemRequest { Id = itemId }).Item;

            Assert.Equal("#336699", item.Color);
            // ImageId resolves to the stored image row, so the item reads back that image's name.
            Assert.Equal("app.png", item.Image.Name);
            // An unknown shape id gives an empty shape.
            Assert.Null(item.Shape.Id);
        }
    }
}
