/*
 * Exercises project-level features reached through AGP: locale settings stored as JSON, the list
 * of linked databases, and the XML and JSON forms of a menu entry. The first two tests put a new
 * AGPProject in the static AGPVars.PROJ, so each starts empty and nothing carries over from
 * another test.
 */
using System.IO;
using System.Xml.Serialization;
using Newtonsoft.Json;
using Xunit;

namespace EW.Tests
{
    public class ProjectTests
    {
        [Fact]
        public void LocalesAreSavedLoadedAndDeleted()
        {
            // The project is kept so the error text left by a rejected save can be checked later.
            var proj = AGPVars.PROJ = new AGPProject();
            var agp = new AGP();
            Assert.True(agp.SaveLocale("en-US", "{\"decimal_point\": \".\", \"grouping\": 3, \"use_grouping\": true}"));
            Assert.True(agp.SaveLocale("fr-FR", "{\"decimal_point\": \",\"}"));
            Assert.Equal("en-US,fr-FR", agp.GetLocales());
            // Locale names match without regard to case, and the stored JSON comes back compacted
            // with its whitespace removed.
            Assert.Equal("{\"decimal_point\":\".\",\"grouping\":3,\"use_grouping\":true}", agp.LoadLocale("EN-us"));

            // Saving under a differently cased name replaces the en-US entry instead of adding a
            // third.
            Assert.True(agp.SaveLocale("EN-US", "{\"grouping\": 2}"));
            Assert.Equal("en-US,fr-FR", agp.GetLocales());
            Assert.Contains("\"grouping\":2", agp.LoadLocale("en-US"));

            // A nested object is refused and the reason is left in ProjErr; an empty locale name
            // is refused too.
            Assert.False(agp.SaveLocale("en-US", "{\"nested\": {\"a\": 1}}"));
            Assert.NotEmpty(proj.ProjErr);
            Assert.False(agp.SaveLocale("", "{}"));

            // Deletion also ignores case, so the second call finds nothing and returns false.
            Assert.True(agp.DeleteLocale("fr-fr"));
            Assert.False(agp.DeleteLocale("fr-FR"));
            Assert.Equal("en-US", agp.GetLocales());
        }

        [Fact]
        public void LinkedDatabasesAreReachedThroughAGP()
        {
            AGPVars.PROJ = new AGPProject();
            var dbs = new AGP().Databases;
            dbs.Add("sales");
            dbs.Add("hr");
            Assert.Equal(2, dbs.Count());
            // Seq counts from 1 in insertion order, and Item ignores case and returns the same
            // instance.
            Assert.Equal("hr", dbs.Seq(2).DBID);
            Assert.Same(dbs.Seq(1), dbs.Item("SALES"));
            dbs.Delete("sales");
            Assert.False(dbs.DBExist("sales"));
            Assert.True(dbs.DBExist("hr"));
            Assert.Equal(1, dbs.Count());
        }

        [Fact]
        public void MenuIsWrittenAsXmlAttributesAndJson()
        {
            var serializer = new XmlSerializer(typeof(AGPMenu));
            // Booleans in the XML are the attribute values "1" and "0".
            var menu = (AGPMenu)serializer.Deserialize(new StringReader("<AGPMenu MenuID=\"3\" MenuParentID=\"-1\" MenuText=\"Orders\" MenuGroup=\"1\" MenuShow=\"0\" />"));
            Assert.Equal(3, menu.MenuId);
            Assert.Equal(-1, menu.MenuParentId);
            Assert.True(menu.MenuGroup);
            Assert.False(menu.MenuShow);

            var xml = new StringWriter();
            serializer.Serialize(xml, menu);
            Assert.Contains("MenuParentID=\"-1\"", xml.ToString());
            Assert.Contains("MenuGroup=\"1\"", xml.ToString());
            Assert.Contains("MenuShow=\"0\"", xml.ToString());

            // The converter writes the same "1"/"0" strings in JSON, while the IDs stay numbers
            // and no _Serialized member appears.
            string json = JsonConvert.SerializeObject(menu, new BoolToStringConverter());
            Assert.Contains("\"MenuId\":3", json);
            Assert.Contains("\"MenuParentId\":-1", json);
            Assert.Contains("\"MenuGroup\":\"1\"", json);
            Assert.Contains("\"MenuShow\":\"0\"", json);
            Assert.DoesNotContain("_Serialized", json);
        }
    }
}
