/*
 * Runs the whole program on a sample project copied into a fresh temporary folder, then checks the
 * files written under output and the state left in AGPVars.PROJ.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace EW.Tests
{
    public class GenerateTests : IDisposable
    {
        /// <summary>
        /// A new folder for each instance; xUnit builds one instance per test, so every test gets
        /// its own copy and Dispose removes it.
        /// </summary>
        readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        public GenerateTests()
        {
            string sample = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sample");
            foreach (string file in Directory.GetFiles(sample, "*", SearchOption.AllDirectories))
            {
                // Dropping the sample folder's length plus one separator keeps each file's
                // relative path, so subfolders are rebuilt under the new folder.
                string dest = Path.Combine(folder, file.Substring(sample.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(dest));
                File.Copy(file, dest);
            }
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        string Output(string path)
        {
            return Path.Combine(folder, "output", path);
        }

        [Fact]
        public void GenerationWritesTheProject()
        {
            Assert.Equal(0, Program.Main(new[] { Path.Combine(folder, "project.xml") }));

            foreach (string file in new[] { "wwwroot/App_Data/shop.db", "wwwroot/css/site.css", "wwwroot/images/logo.png", "wwwroot/favicon.ico", "lang/english.xml" })
                Assert.True(File.Exists(Output(file)), file);
            // The locale file is expected as compact JSON, with use_grouping typed as a boolean.
            Assert.Equal("{\"decimal_point\":\".\",\"use_grouping\":true}", File.ReadAllText(Output("lang/en-US.json")));

            AGPProject proj = AGPVars.PROJ;
            AGPTable renamed = proj.DB.TableItem("order_details");
            // Names that clash are expected to get a 2 suffix on the variable, and "order_details"
            // a caption of "order_details 2".
            Assert.Equal("order_details2", renamed.TblVar);
            Assert.Equal("order_details 2", renamed.TblCaption);
            Assert.Equal("x_Orders2", proj.DB.TableItem("orders")._Fields[1].FldVar);
            Assert.Equal("OrdersList2", proj.DB.TableItem("OrdersList").TblVar);
            string[] units = proj.ControlList.Where(i => !i.Id.StartsWith("@")).Select(i => i.Id).ToArray();
            // Unit ids are control id, a slash and table name, in control order then table order,
            // with "@" items left out.
            Assert.Equal(new[] { "list/orders", "list/order_details", "list/OrderDetails", "list/OrdersList", "delete/orders", "delete/order_details" }, units);
        }

        [Fact]
        public void FailedDatabaseCopyStopsTheGeneration()
        {
            // A folder stands where the database goes; Mono copies into a folder, so one more
            // level takes the copy's own name
            Directory.CreateDirectory(Output("wwwroot/App_Data/shop.db/shop.db"));
            // The failed copy is expected to return 1, record the error and stop the run before
            // the stylesheet is copied.
            Assert.Equal(1, Program.Main(new[] { Path.Combine(folder, "project.xml") }));
            Assert.StartsWith("Failed to copy file 'shop.db'.", AGPVars.PROJ.ProjErr);
            Assert.False(File.Exists(Output("wwwroot/css/site.css")));
        }
    }
}
