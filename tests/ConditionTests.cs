/*
 * Checks condition evaluation against projects built in memory. Each test assigns AGPVars.PROJ
 * directly, so all tests share that static state, which is why the assembly attribute turns off
 * parallel runs. EvaluateCondition is exercised on expressions over Ctrl, PROJ, DB, TABLE and
 * FIELD, and the condition helpers are checked as project, database and extension settings change.
 */
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EW.Tests
{
    public class ConditionTests
    {
        /// <summary>
        /// Registers the extension on the current AGPVars.PROJ, so it must be called after the test
        /// has set that project.
        /// </summary>
        static AGPExtension Extension(string name, string id, string value, string type)
        {
            var ext = new AGPExtension { Name = name };
            ext.PROJ.Properties.Add(new AGPExtension.AGExtProperty { Id = id, Value = value, Type = type });
            AGPVars.PROJ.Extensions.Add(ext);
            return ext;
        }

        [Fact]
        public void EvaluateConditionReadsEachObjectAndOperator()
        {
            var proj = AGPVars.PROJ = new AGPProject();
            proj.SetCurrentControl(new AGPControl { CtrlID = "list", CtrlType = "table" });
            proj.Properties.Add(new AGPProject.AGProperty { Id = "PageSize", Value = "20", Type = "Integer" });
            proj.DB.DBType = "SQLITE";
            var field = new AGPField { FldName = "OrderID", FldVar = "x_OrderID" };
            var table = new AGPTable { TblName = "orders", TblType = "TABLE", CurrentFieldItem = field };
            table._Fields.Add(field);
            proj.DB._Tables.Add(table);
            proj.DB.SetTableItem("orders");
            var agp = new AGP();

            // An empty condition is expected to hold.
            Assert.True(agp.EvaluateCondition(""));
            Assert.True(agp.EvaluateCondition("Ctrl.CtrlID == 'list' && Ctrl.CtrlType != 'report'"));
            Assert.True(agp.EvaluateCondition("PROJ.PageSize == 20 && PROJ.PageSize < 30"));
            // Both sides fail: PageSize is 20, not below it, and DBType is SQLITE.
            Assert.False(agp.EvaluateCondition("PROJ.PageSize < 20 || DB.DBType != 'SQLITE'"));
            // Statements separated by semicolons must all hold; FldParm is "OrderID" from
            // "x_OrderID", and FldPopCalendar is false by default.
            Assert.True(agp.EvaluateCondition("TABLE.TblType == 'TABLE'; FIELD.FldParm == 'OrderID'; !FIELD.FldPopCalendar"));
            Assert.False(agp.EvaluateCondition("TABLE.TblType == 'TABLE'; FIELD.FldGenerate"));
            // An unknown property is expected to make the condition false rather than throw.
            Assert.False(agp.EvaluateCondition("TABLE.NoSuchProperty == 'x'"));

            var ext = Extension("Cache", "UseCache", "1", "Boolean");
            ext.PROJ.DB.Properties.Add(new AGPExtension.AGExtProperty { Id = "Timeout", Value = "30", Type = "Integer" });
            // With the extension passed, PROJ and DB are expected to read its own properties: "1"
            // as Boolean is true and Timeout is 30.
            Assert.True(agp.EvaluateCondition("PROJ.UseCache && DB.Timeout == 30", ext: ext));
            // Without the extension the same property is not found on the project, so the
            // condition is expected to fail.
            Assert.False(agp.EvaluateCondition("PROJ.UseCache"));
        }

        [Fact]
        public void ConditionChecksTheProjectFeatures()
        {
            var proj = AGPVars.PROJ = new AGPProject();
            var table = new AGPTable { TblName = "places", TblGen = true };
            var field = new AGPField { FldViewTemplate = "not json", FldUseDHTMLEditor = true, FldPopCalendar = true };
            table._Fields.Add(field);
            proj.DB._Tables.Add(table);
            // A view template that is not JSON is expected to give false rather than an error.
            Assert.False(condition.UseGoogleMaps());
            field.FldViewTemplate = "{\"id\": \"GoogleMaps\"}";
            Assert.True(condition.UseGoogleMaps());

            // Expected false until the table is loaded, even though the field asks for the editor.
            Assert.False(condition.UseDHTMLEditor());
            table.TblLoaded = true;
            Assert.True(condition.UseDHTMLEditor());
            // The popup calendar also expects the field to be marked for generation.
            Assert.False(condition.IsPopupCalendar());
            field.FldGenerate = true;
            Assert.True(condition.IsPopupCalendar());

            proj.Properties.Add(new AGPProject.AGProperty { Id = "GoogleClientId", Value = "id" });
            // OAuth2 is expected only once both the client id and the secret are set.
            Assert.False(condition.UseOAuth2());
            proj.Properties.Add(new AGPProject.AGProperty { Id = "GoogleClientSecret", Value = "secret" });
            Assert.True(condition.UseOAuth2());

            Assert.False(condition.UseCsProj());
            proj.Properties.Add(new AGPProject.AGProperty { Id = "UseCsProj", Value = "1", Type = "Boolean" });
            Assert.True(condition.UseCsProj());

            proj.SecChangePwdPage = true;
            proj.SecType = "Windows";
            // A change-password page is expected with security type "Both" but not with "Windows".
            Assert.False(condition.GenChangePwd());
            proj.SecType = "Both";
            Assert.True(condition.GenChangePwd());
        }

        [Fact]
        public void ConditionChecksTheDatabases()
        {
            var proj = AGPVars.PROJ = new AGPProject();
            proj.DB.DBType = "SQLITE";
            Assert.False(condition.IsMySQL());
            Assert.True(condition.UseADOdb());

            proj.AddLinkDb("sales");
            proj.LinkDBItem("sales").DBDBMSName = "MySQL 8";
            // A linked database whose DBMS name mentions MySQL is expected to make IsMySQL true
            // although the main database is SQLite.
            Assert.True(condition.IsMySQL());

            proj.DB.DBType = "MYSQL";
            proj.Properties.Add(new AGPProject.AGProperty { Id = "UseADOdb", Value = "0", Type = "Boolean" });
            Assert.False(condition.UseADOdb());
            proj.AddLinkDb("hr");
            // After UseADOdb is switched off, adding a linked database is expected to turn it back
            // on.
            Assert.True(condition.UseADOdb());
        }

        [Fact]
        public void ConditionReadsTheExtensions()
        {
            var proj = AGPVars.PROJ = new AGPProject();
            Assert.False(condition.IsReCaptcha());
            // With no extensions these defaults are expected.
            Assert.Equal("aftershock", condition.CaptchaFont());
            Assert.Equal("DejaVuSerif", condition.PdfFont());
            Assert.Equal("CPDF", condition.PdfBackend());

            Extension("ASPNETCaptcha", "UseReCaptcha", "True", "Boolean");
            Assert.True(condition.IsReCaptcha());
            Extension("CAPTCHA", "Font", "bold.ttf", "String");
            // The font file name is expected without its extension.
            Assert.Equal("bold", condition.CaptchaFont());

            var pdf = Extension("DOMPDF", "PdfFont", "Courier", "String");
            pdf.PROJ.Properties.Add(new AGPExtension.AGExtProperty { Id = "PdfBackend", Value = "TCPDF", Type = "String" });
            // The backend is expected to stay CPDF while the font is Courier, and again with a
            // UTF-8 charset; Arial with "CPDF" set is expected to give TCPDF.
            Assert.Equal("CPDF", condition.PdfBackend());
            Assert.False(condition.UseTCPDF());
            proj.CharSet = "UTF-8";
            Assert.Equal("DejaVuSerif", condition.PdfFont());
            pdf.PROJ.Properties[0].Value = "Arial";
            pdf.PROJ.Properties[1].Value = "CPDF";
            Assert.Equal("TCPDF", condition.PdfBackend());
        }
    }
}
