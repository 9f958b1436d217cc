/*
 * Holds the project model that Program.Main fills by deserializing the project file with
 * XmlSerializer: AGPProject is the root, with the main database, linked databases, tables, fields,
 * charts, extensions and locales beneath it. Members marked XmlIgnore are run-time state (loaded
 * controls, current control and table, the list a test run builds, the last error) and are neither
 * read from nor written to the project file. Lookups by name return null when nothing matches;
 * extension and linked-database names ignore case, while the others compare exactly. ControlItem
 * and LinkDBSeq take indexes from 1 to the count.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Serialization;

using Newtonsoft.Json.Linq;

namespace EW
{
    public class AGPProject
    {
        /// <summary>
        /// A named setting whose Type is one of the names common.cData converts on ("Boolean",
        /// "Integer", "Float"); any other type leaves Value as text.
        /// </summary>
        public class AGProperty
        {
            public string Id { get; set; } = string.Empty;
            public string Value { get; set; } = string.Empty;
            public string Type { get; set; } = string.Empty;
        }

        public AGPDatabase DB { get; set; } = new AGPDatabase();
        public List<AGPLinkDatabase> LinkDBs { get; set; } = new List<AGPLinkDatabase>();
        public List<AGProperty> Properties { get; set; } = new List<AGProperty>();
        public List<AGPMasterDetail> MasterDetails { get; set; } = new List<AGPMasterDetail>();
        public List<AGPExtension> Extensions { get; set; } = new List<AGPExtension>();
        public List<AGPLocale> Locales { get; set; } = new List<AGPLocale>();
        /// <summary>
        /// Program.Main resolves this against the project file's folder, and every output path from
        /// OutDSN and the generate.log lie under it.
        /// </summary>
        public string AppRootFolder { get; set; } = string.Empty;
        public string UploadPath { get; set; } = string.Empty;
        public string AuditTrailPath { get; set; } = string.Empty;
        /// <summary>
        /// CSS, HeaderLogo and FavIcon are also made absolute by Program.Main, so a relative path
        /// in the project file means relative to that file.
        /// </summary>
        public string CSS { get; set; } = string.Empty;
        public string HeaderLogo { get; set; } = string.Empty;
        public string FavIcon { get; set; } = string.Empty;
        public bool MultiLanguage { get; set; }
        public string LanguageFiles { get; set; } = string.Empty;
        public string DefaultLanguageFile { get; set; } = string.Empty;
        public bool SecChangePwdPage { get; set; }
        public bool MD5Password { get; set; }
        public string SecType { get; set; } = string.Empty;
        public string CharSet { get; set; } = string.Empty;
        /// <summary>
        /// Never loaded from the file, so it stays 0 unless set in code; it is only passed on to
        /// the progress status.
        /// </summary>
        [XmlIgnore]
        public int MainFormHandle { get; set; }
        [XmlIgnore]
        public bool Cancelled { get; set; }
        /// <summary>
        /// Set by LoadControls or by Program.Main when something fails; Main prints it whenever the
        /// run does not return 0.
        /// </summary>
        [XmlIgnore]
        public string ProjErr { get; set; } = string.Empty;
        /// <summary>
        /// Generate replaces this with an empty list at the start of every run, so items from an
        /// earlier project never carry over.
        /// </summary>
        [XmlIgnore]
        public AGPControlList ControlList { get; set; } = new AGPControlList();
        [XmlIgnore]
        public AGPLanguage Language { get; set; } = new AGPLanguage();

        /// <summary>
        /// A public field rather than a property, because Program.Main passes it by ref to
        /// LoadControls and C# cannot pass a property by ref.
        /// </summary>
        [XmlIgnore]
        public List<AGPControl> Controls = new List<AGPControl>();
        [XmlIgnore]
        public List<AGPControl> ExtControls = new List<AGPControl>();
        [XmlIgnore]
        public Dictionary<string, string> ExtControlFileMetaData = new Dictionary<string, string>();
        /// <summary>
        /// Generate sets this to each table or report control in turn before testing the tables
        /// against it.
        /// </summary>
        AGPControl currentControl = null;

        public AGProperty PropertyItem(string id)
        {
            // Exact-case match; with duplicate ids the first one listed wins.
            return Properties.Find(p => p.Id == id);
        }

        public AGPExtension ExtensionItem(string name)
        {
            return Extensions.Find(e => e.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
        }

        public int ControlCount
        {
            get { return Controls.Count; }
        }

        // One-based, as the control loops count
        public AGPControl ControlItem(int i)
        {
            // ControlItem(1) gives Controls[0]; 0 or anything above ControlCount throws
            // ArgumentOutOfRangeException.
            return Controls[i - 1];
        }

        public AGPControl CurrentControl()
        {
            return currentControl;
        }

        public void SetCurrentControl(AGPControl ctrl)
        {
            currentControl = ctrl;
        }

        // Reads a control file: its controls go into the list and the attributes of its root
        // element into the metadata
        public bool LoadControls(string file, ref List<AGPControl> controls, ref Dictionary<string, string> metaData, bool setError)
        {
            try
            {
                // The document is loaded first so the root's own element name can be handed to the
                // serializer, which would otherwise expect a root named ArrayOfAGPControl.
                XElement root = XDocument.Load(file).Root;
                var serializer = new XmlSerializer(typeof(List<AGPControl>), new XmlRootAttribute(root.Name.LocalName));
                controls = (List<AGPControl>)serializer.Deserialize(root.CreateReader());
                // Attribute names lose their namespace, so two attributes with the same local name
                // would throw here and land in the catch.
                metaData = root.Attributes().ToDictionary(a => a.Name.LocalName, a => a.Value);
                return true;
            }
            catch (Exception e)
            {
                // Any failure returns false; setError only decides whether the message is kept for
                // the caller to print.
                if (setError)
                    ProjErr = "Failed to load controls from '" + file + "'. Error: " + e.Message;
                return false;
            }
        }

        #region Linked databases

        [XmlIgnore]
        public string curLinkDBName { get; set; } = string.Empty;
        [XmlIgnore]
        public string curLinkDBSeq { get; set; } = string.Empty;

        public void AddLinkDb(string name)
        {
            // No duplicate check: adding a name twice gives two entries, and lookups then find
            // only the first.
            LinkDBs.Add(new AGPLinkDatabase { DBID = name });
        }

        public int LinkDBCount
        {
            get { return LinkDBs.Count; }
        }

        public void DeleteLinkDb(string name)
        {
            // When the name is absent, Remove is given null, finds nothing and leaves the list
            // unchanged.
            LinkDBs.Remove(LinkDBItem(name));
        }

        public AGPLinkDatabase LinkDBItem(string name)
        {
            return LinkDBs.Find(d => d.DBID.Equals(name, StringComparison.OrdinalIgnoreCase));
        }

        public bool LinkDBExist(string name)
        {
            return LinkDBItem(name) != null;
        }

        // One-based, as ControlItem
        public AGPLinkDatabase LinkDBSeq(int i)
        {
            return LinkDBs[i - 1];
        }

        #endregion
    }

    public class AGPMasterDetail
    {
        public string MasterTable { get; set; } = string.Empty;
        public string DetailTable { get; set; } = string.Empty;
    }

    /// <summary>
    /// Each instance comes from one element of control.xml, its values from that element's
    /// attributes; Generate builds table units only for CtrlType "table" or "report".
    /// </summary>
    public class AGPControl
    {
        [XmlAttribute]
        public string CtrlID { get; set; } = string.Empty;
        [XmlAttribute]
        public string CtrlType { get; set; } = string.Empty;
        [XmlAttribute]
        public string CtrlOFolder { get; set; } = string.Empty;
        [XmlAttribute]
        public string CtrlOFolderID { get; set; } = string.Empty;
        [XmlAttribute]
        public string CtrlOFolderJson { get; set; } = string.Empty;
        [XmlAttribute]
        public string CtrlCond { get; set; } = string.Empty;
        [XmlAttribute]
        public string CtrlExt { get; set; } = string.Empty;
    }

    // What a test run lists, and what the real run then does
    public class AGPControlList : List<AGPControlList.ListItem>
    {
        public class ListItem
        {
            public string Id { get; set; }
            public string Name { get; set; }
            public string Description { get; set; }
            /// <summary>
            /// A real run writes an item only when this is still true, so clearing it after the
            /// test run skips that item.
            /// </summary>
            public bool ItemGen { get; set; }
            /// <summary>
            /// GenItem sets this to false for the files it copies or writes; table units keep the
            /// default.
            /// </summary>
            public bool ItemHasHeaderFooter { get; set; } = true;
        }

        public void Add(string id, string name, bool gen, string description)
        {
            // Generate passes the table variable as name and the control id as description, so a
            // unit shows as "list" of "orders".
            Add(new ListItem { Id = id, Name = name, ItemGen = gen, Description = description });
        }

        public ListItem Item(string id)
        {
            return Find(i => i.Id == id);
        }

        public bool ItemExist(string id)
        {
            return Item(id) != null;
        }
    }

    public class AGPLanguage
    {
        // The id that a language file declares on its root element
        public string GetFileId(string file)
        {
            // CombinePath trims a leading separator from the file name, so "/english.xml" still
            // resolves inside the language folder.
            string path = common.CombinePath(AGPVars.LanguageFolder, file);
            // A missing file and a root without an id attribute both give an empty string; the
            // cast of a missing attribute yields null, which ?? replaces.
            return File.Exists(path) ? (string)XDocument.Load(path).Root.Attribute("id") ?? string.Empty : string.Empty;
        }
    }

    /// <summary>
    /// Fields shared by the main and the linked databases; Program.Main makes DBPhyPath absolute
    /// for each of them.
    /// </summary>
    public class AGPDatabase_base
    {
        public string DBID { get; set; } = string.Empty;
        public string DBPath { get; set; } = string.Empty;
        public string DBPhyPath { get; set; } = string.Empty;
        public string DBConnstr { get; set; } = string.Empty;
        public string DBType { get; set; } = string.Empty;
        public string DBDBMSName { get; set; } = string.Empty;
    }

    public class AGPDatabase : AGPDatabase_base
    {
        public List<AGPTable> _Tables { get; set; } = new List<AGPTable>();
        public string DBVar { get; set; } = string.Empty;
        [XmlIgnore]
        public AGPTable CurrentTableItem { get; set; }

        public AGPTable TableItem(string name)
        {
            return _Tables.Find(t => t.TblName == name);
        }

        public void SetTableItem(string name)
        {
            CurrentTableItem = TableItem(name);
        }
    }

    public class AGPLinkDatabase : AGPDatabase_base
    {
    }

    public class AGPTable
    {
        public string TblName { get; set; } = string.Empty;
        public string TblVar { get; set; } = string.Empty;
        public string TblCaption { get; set; } = string.Empty;
        public string TblType { get; set; } = string.Empty;
        public bool TblGen { get; set; }
        /// <summary>
        /// Generate considers only loaded tables when it lists table units.
        /// </summary>
        public bool TblLoaded { get; set; }
        public string TblReportType { get; set; } = string.Empty;
        public bool IncludeFiles { get; set; }
        public string TblSysGenUnits { get; set; } = string.Empty;
        public List<AGPField> _Fields { get; set; } = new List<AGPField>();
        public List<AGPChart> _Charts { get; set; } = new List<AGPChart>();
        [XmlIgnore]
        public AGPField CurrentFieldItem { get; set; }
    }

    public class AGPField
    {
        public string FldName { get; set; } = string.Empty;
        public string FldVar { get; set; } = string.Empty;
        // The field's name in parameters: its variable without the "x_" prefix
        public string FldParm
        {
            // "x_OrderID" gives "OrderID"; a variable without the lowercase prefix, such as
            // "X_Id", is returned unchanged.
            get { return FldVar.StartsWith("x_") ? FldVar.Substring(2) : FldVar; }
        }
        public string FldViewTemplate { get; set; } = string.Empty;
        public bool FldUseDHTMLEditor { get; set; }
        public bool FldGenerate { get; set; }
        public bool FldPopCalendar { get; set; }
    }

    public class AGPChart
    {
        public string ChartVar { get; set; } = string.Empty;
    }

    /// <summary>
    /// An extension's own settings, kept in a tree that mirrors the project: project, database,
    /// tables and fields each with their property list; ExtensionItem finds it by Name ignoring
    /// case.
    /// </summary>
    public class AGPExtension
    {
        public class AGExtProperty : AGPProject.AGProperty
        {
        }
        public class ExtProject
        {
            public List<AGExtProperty> Properties { get; set; } = new List<AGExtProperty>();
            public ExtDatabase DB { get; set; } = new ExtDatabase();
        }
        public class ExtDatabase
        {
            public List<AGExtProperty> Properties { get; set; } = new List<AGExtProperty>();
            public List<ExtTable> Tables { get; set; } = new List<ExtTable>();
            public ExtTable TableItem(string name)
            {
                return Tables.Find(t => t.TblName == name);
            }
        }
        public class ExtTable
        {
            public string TblName { get; set; } = string.Empty;
            public List<AGExtProperty> Properties { get; set; } = new List<AGExtProperty>();
            public List<ExtField> Fields { get; set; } = new List<ExtField>();
            public ExtField FieldItem(string name)
            {
                return Fields.Find(f => f.FldName == name);
            }
        }
        public class ExtField
        {
            public string FldName { get; set; } = string.Empty;
            public List<AGExtProperty> Properties { get; set; } = new List<AGExtProperty>();
        }

        public string Name { get; set; } = string.Empty;
        public ExtProject PROJ { get; set; } = new ExtProject();
    }

    public class AGPLocale
    {
        public string Id { get; set; } = string.Empty;
        public List<AGPProject.AGProperty> Properties { get; set; } = new List<AGPProject.AGProperty>();

        public void SetProperty(string name, JValue value)
        {
            // An existing id is updated in place and a new one is appended, so ids stay unique and
            // ToJson never sees a repeated property name, which JObject would reject.
            AGPProject.AGProperty p = Properties.Find(x => x.Id == name);
            if (p == null)
            {
                p = new AGPProject.AGProperty { Id = name };
                Properties.Add(p);
            }
            // The value is stored as invariant text and the type as the JTokenType name: true
            // gives "True" and "Boolean", 1.5 gives "1.5" and "Float", whatever the machine's
            // culture.
            p.Value = Convert.ToString(value.Value, CultureInfo.InvariantCulture);
            p.Type = value.Type.ToString();
        }

        public JObject ToJson()
        {
            // Because the stored type names match those cData switches on, each value comes back
            // typed: "True" with "Boolean" turns into true, written as {"use_grouping":true}, in
            // list order.
            return new JObject(Properties.Select(p => new JProperty(p.Id, common.cData(p.Value, p.Type, true))));
        }
    }
}
