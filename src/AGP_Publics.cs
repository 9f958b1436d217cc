/*
 * Defines the project-facing objects that generator code works with: a menu entry, a status and
 * dialog helper, a link-database wrapper, a JSON converter that writes bools as "1"/"0", and a set
 * of yes/no checks. All of them read or change the shared project in AGPVars.PROJ, and every
 * AGPMenu setter also sets AGPVars.IsDirty. In AGPStatus, a progress dialog must be opened with
 * ShowStatus2 before DispStatus or CloseStatus do anything, because both depend on the handle that
 * call stores. The condition methods only read project properties, extensions, tables and fields.
 * PdfBackend calls PdfFont, so the font choice can change the backend.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Linq;
using System.Diagnostics;
using System.Drawing;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace EW
{
    /// <summary>
    /// Every setter sets AGPVars.IsDirty, even when the value is unchanged. That includes setters
    /// run by XmlSerializer while loading. Int and bool values reach XML only through their string
    /// "_Serialized" twins, because the typed properties are XmlIgnore. JSON skips those twins and
    /// writes the typed properties. String setters turn null into an empty string, so the string
    /// properties never return null.
    /// </summary>
    [Serializable]
    public class AGPMenu
    {
        #region Properties

#pragma warning disable CS0414

        private int _MenuId = 0;
        /// <summary>
        /// Menu ID
        /// </summary>
        [XmlIgnore]
        public int MenuId
        {
            get { return _MenuId; }
            set { AGPVars.IsDirty = true; _MenuId = value; }
        }
        [JsonIgnore]
        [XmlAttribute("MenuID")]
        public string MenuId_Serialized
        {
            get { return MenuId.ToString(); }
            // An empty or null attribute becomes 0, and "12" becomes 12. Text that is not a number
            // makes Convert.ToInt32 throw a FormatException.
            set { MenuId = Convert.ToInt32((string.IsNullOrEmpty(value) ? "0" : value)); }
        }

        private string _MenuText = string.Empty;
        /// <summary>
        /// Caption
        /// </summary>
        [XmlAttribute("MenuText")]
        public string MenuText
        {
            get { return _MenuText; }
            set { AGPVars.IsDirty = true; _MenuText = string.IsNullOrEmpty(value) ? string.Empty : value; }
        }

        /// <summary>
        /// Defaults to -1, so a parent attribute that is absent from the XML stays -1.
        /// </summary>
        private int _MenuParentId = -1;
        /// <summary>
        /// Parent ID
        /// </summary>
        [XmlIgnore]
        public int MenuParentId
        {
            get { return _MenuParentId; }
            set { AGPVars.IsDirty = true; _MenuParentId = value; }
        }
        [JsonIgnore]
        [XmlAttribute("MenuParentID")]
        public string MenuParentId_Serialized
        {
            get { return MenuParentId.ToString(); }
            // An attribute that is present but empty gives 0, not the field's default of -1.
            set { MenuParentId = Convert.ToInt32((string.IsNullOrEmpty(value) ? "0" : value)); }
        }

        private bool _MenuGroup = false;
        /// <summary>
        /// Group
        /// </summary>
        [XmlIgnore]
        public bool MenuGroup
        {
            get { return _MenuGroup; }
            set { AGPVars.IsDirty = true; _MenuGroup = value; }
        }
        [JsonIgnore]
        [XmlAttribute("MenuGroup")]
        public string MenuGroup_Serialized
        {
            get { return MenuGroup ? "1" : "0"; }
            // Only the exact string "1" gives true; "true", "True" or "yes" all give false.
            set { MenuGroup = (value == "1"); }
        }

        private string _MenuSource = string.Empty;
        /// <summary>
        /// Source Table
        /// </summary>
        [XmlAttribute("MenuSource")]
        public string MenuSource
        {
            get { return _MenuSource; }
            set { AGPVars.IsDirty = true; _MenuSource = string.IsNullOrEmpty(value) ? string.Empty : value; }
        }

        private string _MenuExtUrl = string.Empty;
        /// <summary>
        /// External URL
        /// </summary>
        [XmlAttribute("MenuExtUrl")]
        public string MenuExtUrl
        {
            get { return _MenuExtUrl; }
            set { AGPVars.IsDirty = true; _MenuExtUrl = string.IsNullOrEmpty(value) ? string.Empty : value; }
        }

        private int _MenuAnonymous = 0;
        /// <summary>
        /// Special Anonymous User permission
        /// </summary>
        [XmlIgnore]
        public int MenuAnonymous
        {
            get { return _MenuAnonymous; }
            set { AGPVars.IsDirty = true; _MenuAnonymous = value; }
        }
        [JsonIgnore]
        [XmlAttribute("MenuAnonymous")]
        public string MenuAnonymous_Serialized
        {
            get { return MenuAnonymous.ToString(); }
            set { MenuAnonymous = Convert.ToInt32((string.IsNullOrEmpty(value) ? "0" : value)); }
        }

        private string _MenuSecurity = string.Empty;
        /// <summary>
        /// Special security option
        /// </summary>
        [XmlAttribute("MenuSecurity")]
        public string MenuSecurity
        {
            get { return _MenuSecurity; }
            set { AGPVars.IsDirty = true; _MenuSecurity = string.IsNullOrEmpty(value) ? string.Empty : value; }
        }

        private string _MenuUrl = string.Empty;
        /// <summary>
        /// Page URL
        /// </summary>
        [XmlAttribute("MenuUrl")]
        public string MenuUrl
        {
            get { return _MenuUrl; }
            set { AGPVars.IsDirty = true; _MenuUrl = string.IsNullOrEmpty(value) ? string.Empty : value; }
        }

        private string _MenuType = string.Empty;
        /// <summary>
        /// Page Type
        /// </summary>
        [XmlAttribute("MenuType")]
        public string MenuType
        {
            get { return _MenuType; }
            set { AGPVars.IsDirty = true; _MenuType = string.IsNullOrEmpty(value) ? string.Empty : value; }
        }

        private bool _MenuCustomUrl = false;
        [XmlIgnore]
        public bool MenuCustomUrl
        {
            get { return _MenuCustomUrl; }
            set { AGPVars.IsDirty = true; _MenuCustomUrl = value; }
        }
        [JsonIgnore]
        [XmlAttribute("MenuCustomUrl")]
        public string MenuCustomUrl_Serialized
        {
            get { return MenuCustomUrl ? "1" : "0"; }
            set { MenuCustomUrl = (value == "1"); }
        }

        private int _MenuLevel = 0;
        [XmlIgnore]
        public int MenuLevel
        {
            get { return _MenuLevel; }
            set { AGPVars.IsDirty = true; _MenuLevel = value; }
        }
        [JsonIgnore]
        [XmlAttribute("MenuLevel")]
        public string MenuLevel_Serialized
        {
            get { return MenuLevel.ToString(); }
            set { MenuLevel = Convert.ToInt32((string.IsNullOrEmpty(value) ? "0" : value)); }
        }

        /// <summary>
        /// Defaults to true, so an entry with no MenuShow attribute stays visible.
        /// </summary>
        private bool _MenuShow = true;
        [XmlIgnore]
        public bool MenuShow
        {
            get { return _MenuShow; }
            set { AGPVars.IsDirty = true; _MenuShow = value; }
        }
        [JsonIgnore]
        [XmlAttribute("MenuShow")]
        public string MenuShow_Serialized
        {
            get { return MenuShow ? "1" : "0"; }
            set { MenuShow = (value == "1"); }
        }

        private int _MenuDisplayOrder = 0;
        [XmlIgnore]
        public int MenuDisplayOrder
        {
            get { return _MenuDisplayOrder; }
            set { AGPVars.IsDirty = true; _MenuDisplayOrder = value; }
        }
        [JsonIgnore]
        [XmlAttribute("MenuDisplayOrder")]
        public string MenuDisplayOrder_Serialized
        {
            get { return MenuDisplayOrder.ToString(); }
            set { MenuDisplayOrder = Convert.ToInt32((string.IsNullOrEmpty(value) ? "0" : value)); }
        }

        private string _MenuIconClass = string.Empty;
        /// <summary>
        /// Icon CSS Class
        /// </summary>
        [XmlAttribute("MenuIconClass")]
        public string MenuIconClass
        {
            get { return _MenuIconClass; }
            set { AGPVars.IsDirty = true; _MenuIconClass = string.IsNullOrEmpty(value) ? string.Empty : value; }
        }

        private bool _MenuNavbar = false;
        [XmlIgnore]
        public bool MenuNavbar
        {
            get { return _MenuNavbar; }
            set { AGPVars.IsDirty = true; _MenuNavbar = value; }
        }
        [JsonIgnore]
        [XmlAttribute("MenuNavbar")]
        public string MenuNavbar_Serialized
        {
            get { return MenuNavbar ? "1" : "0"; }
            set { MenuNavbar = (value == "1"); }
        }

#pragma warning restore CS0414
        #endregion
    }

    /// <summary>
    /// Opens, updates and closes a progress dialog through static ewUtils objects, and shows button
    /// dialogs through an Ookii TaskDialog. The public methods do not call those objects directly.
    /// They raise events that the constructor wires to this instance's own handlers.
    /// </summary>
    internal class AGPStatus
    {
        public class DisplayStatusEventArgs : System.EventArgs
        {
            public string Message { get; set; }
        }
        public class ShowDialog2EventArgs : System.EventArgs
        {
            public int Handle { get; set; }
            public string Message { get; set; }
        }
        public class ShowDialog3EventArgs : System.EventArgs
        {
            public string Title { get; set; }
            public string Message { get; set; }
            public string Buttons { get; set; }
            public int Result { get; set; }
        }

        public event EventHandler<DisplayStatusEventArgs> DisplayStatusHandler = null;
        public event EventHandler<ShowDialog2EventArgs> ShowDialog2Handler = null;
        public event EventHandler<ShowDialog3EventArgs> ShowDialog3Handler = null;
        public event EventHandler CloseDialogHandler = null;
        /// <summary>
        /// Holds the handle returned by ShowProgress2; 0 means no progress dialog is open.
        /// ShowDialog2 sets it and CloseStatus sets it back to 0.
        /// </summary>
        int phWnd = 0;

        /// <summary>
        /// This and m_progress are static, so all AGPStatus instances share them.
        /// </summary>
        static ewUtils.Send m_send = new ewUtils.Send();
        Ookii.Dialogs.WinForms.TaskDialog tdlg = new Ookii.Dialogs.WinForms.TaskDialog();
        WaitForm form = null;
        Splasher splasher = null;
        static ewUtils.Progress m_progress = new ewUtils.Progress();
        int m_val = 0;
        DateTime m_LastRefreshTime;
        int waitIntervalForSet = 5;
        int waitIntervalForClose = 500;
        /// <summary>
        /// Each event gets this instance's own handler here. Because of that, the null checks in
        /// the raising methods pass unless a handler is later removed from outside.
        /// </summary>
        internal AGPStatus()
        {
            phWnd = 0;
            m_val = 0;
            m_LastRefreshTime = System.DateTime.Now;
            DisplayStatusHandler += new EventHandler<DisplayStatusEventArgs>(this.DisplayStatus);
            ShowDialog2Handler += new EventHandler<ShowDialog2EventArgs>(this.ShowDialog2);
            CloseDialogHandler += new EventHandler(this.CloseDialog);
            ShowDialog3Handler += new EventHandler<ShowDialog3EventArgs>(this.ShowDialog3);
        }
        /// <summary>
        /// Reads AGPVars.PROJ.MainFormHandle, so the project must already be set when this is
        /// called.
        /// </summary>
        internal int SendMessage(string sText, bool IsError = false)
        {
            return m_send.SendMessage(AGPVars.PROJ.MainFormHandle, sText, IsError);
        }
        internal string ExecuteCommand(string sCmd, string sDir)
        {
            using (Process process = new Process())
            {
                // The command is split on spaces without regard to quotes. For example, "tool a
                // b" runs "tool" with the arguments "a b", and a quoted path that contains spaces
                // is broken apart. An empty or all-space command leaves args empty, so args[0]
                // throws.
                string[] args = sCmd.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

                process.StartInfo.FileName = args[0];
                process.StartInfo.Arguments = string.Join(" ", args.Skip(1).ToArray());

                // Standard input is redirected and closed at once, so a child that reads it gets
                // its end; only standard output is read.
                process.StartInfo.RedirectStandardInput = true;
                process.StartInfo.RedirectStandardOutput = true;
                process.StartInfo.CreateNoWindow = true;
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.WorkingDirectory = sDir;
                process.Start();
                process.StandardInput.Close();
                // Read the output
                string output = process.StandardOutput.ReadToEnd();
                // The output is read to the end before waiting. This keeps a child that writes a
                // lot from blocking on a full pipe while this method waits for it to exit.
                process.WaitForExit();
                return output;
            }
        }
        /// <summary>
        /// The message is passed on only while a progress dialog is open. DoEvents still runs every
        /// time, so pending window messages are handled even with no dialog.
        /// </summary>
        internal void DispStatus(string msg)
        {
            if (phWnd != 0) // sel progress modal dialog text
            {
                if (DisplayStatusHandler != null)
                {
                    DisplayStatusEventArgs e = new DisplayStatusEventArgs();
                    e.Message = msg;
                    DisplayStatusHandler(this, e);
                }
            }
            System.Windows.Forms.Application.DoEvents(); // CodeBlocks require this
        }
        public void DisplayStatus(object sender, DisplayStatusEventArgs e)
        {
            m_progress.SetInfo(phWnd, e.Message);
        }
        /// <summary>
        /// lhWnd is passed to ShowDialog2, which casts it to uint and stores the new dialog's
        /// handle in phWnd.
        /// </summary>
        internal void ShowStatus2(int lhWnd, string msg)
        {
            if (ShowDialog2Handler != null)
            {
                ShowDialog2EventArgs e = new ShowDialog2EventArgs();
                e.Handle = lhWnd;
                e.Message = msg;
                ShowDialog2Handler(this, e);
            }
        }
        public void ShowDialog2(object sender, ShowDialog2EventArgs e)
        {
            phWnd = m_progress.ShowProgress2((uint)e.Handle, e.Message);
        }
        /// <summary>
        /// Returns the zero-based index of the clicked button within the comma-separated buttons
        /// string. It returns -1 when no handler is subscribed.
        /// </summary>
        internal int ShowStatus3(string title, string msg, string buttons)
        {
            if (ShowDialog3Handler != null)
            {
                ShowDialog3EventArgs e = new ShowDialog3EventArgs();
                e.Title = title;
                e.Message = msg;
                e.Buttons = buttons;
                ShowDialog3Handler(this, e);
                return e.Result;
            }
            return -1;
        }
        /// <summary>
        /// For example, buttons "Yes,No,Cancel" give three buttons, and clicking "No" sets Result
        /// to 1. Labels are not trimmed, so "Yes, No" gives a button labelled " No". With duplicate
        /// labels, FindIndex returns the first match.
        /// </summary>
        public void ShowDialog3(object sender, ShowDialog3EventArgs e)
        {
            tdlg.WindowTitle = AGPVars.ProductName;
            tdlg.MainInstruction = e.Title;
            tdlg.Content = e.Message;
            List<string> labels = e.Buttons.Split(new[] { ',' }).ToList();
            // tdlg is reused across calls, so old buttons must be cleared first or they would pile
            // up.
            tdlg.Buttons.Clear();
            foreach (string label in labels)
            {
                Ookii.Dialogs.WinForms.TaskDialogButton b = new Ookii.Dialogs.WinForms.TaskDialogButton();
                b.Text = label;
                tdlg.Buttons.Add(b);
            }
            string txt = tdlg.ShowDialog().Text;
            e.Result = labels.FindIndex(s => s == txt);
        }
        /// <summary>
        /// Only reads the project's Cancelled flag; it does not touch or close the progress dialog.
        /// </summary>
        internal bool StatusIsCancelled()
        {
            return AGPVars.PROJ.Cancelled;
        }
        /// <summary>
        /// Does nothing when no dialog is open, so calling it twice is harmless.
        /// </summary>
        internal void CloseStatus()
        {
            if (phWnd != 0) // close progress modal dialog
            {
                if (CloseDialogHandler != null)
                {
                    EventArgs e = new EventArgs();
                    CloseDialogHandler(this, e);
                }
                // Reset only after the handler runs, because CloseDialog needs the current handle
                // to close the dialog. Once it is 0, DispStatus stops forwarding text.
                phWnd = 0;
            }
        }
        public void CloseDialog(object sender, EventArgs e)
        {
            m_progress.CloseProgress(phWnd);
        }
        /// <summary>
        /// Passes phWnd as it is, even when it is 0 because no dialog is open.
        /// </summary>
        internal void BringStatusToFront()
        {
            m_progress.BringToFront(phWnd);
        }
        /// <summary>
        /// The "B" format wraps the 32 hex digits, grouped 8-4-4-4-12, in braces. ToUpperInvariant
        /// makes the letters uppercase.
        /// </summary>
        internal string GetGUID()
        {
            return Guid.NewGuid().ToString("B").ToUpperInvariant();
        }
    }

    /// <summary>
    /// Holds no state of its own: every member forwards to the current AGPVars.PROJ. DefaultMember
    /// marks Item as the default member for late-bound callers. Item, Delete and DBExist take a
    /// string key, while Seq takes an int position.
    /// </summary>
    [System.Reflection.DefaultMember("Item")]
    public class AGPDatabases
    {
        public string curName { get { return AGPVars.PROJ.curLinkDBName; } }
        public string curSeq { get { return AGPVars.PROJ.curLinkDBSeq; } }
        internal AGPDatabases()
        {
        }
        public void Add(string Name)
        {
            AGPVars.PROJ.AddLinkDb(Name);
        }
        public int Count()
        {
            return AGPVars.PROJ.LinkDBCount;
        }
        public void Delete(string Index)
        {
            AGPVars.PROJ.DeleteLinkDb(Index);
        }
        public AGPLinkDatabase Item(string Index)
        {
            return AGPVars.PROJ.LinkDBItem(Index);
        }
        public bool DBExist(string Index)
        {
            return AGPVars.PROJ.LinkDBExist(Index);
        }
        public AGPLinkDatabase Seq(int Index)
        {
            return AGPVars.PROJ.LinkDBSeq(Index);
        }
    } //AGPDatabases Class

    /// <summary>
    /// Convert bool to string when serializing
    /// </summary>
    class BoolToStringConverter : JsonConverter
    {
        /// <summary>
        /// Applies only to plain bool, not bool?. The "1"/"0" it writes matches the string form
        /// AGPMenu uses for XML.
        /// </summary>
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(bool);
        }

        public override bool CanRead
        {
            get { return false; }
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // Never reached, because CanRead is false; Json.NET then reads bools with its default
            // handling.
            throw new NotSupportedException();
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteValue((bool)value ? "1" : "0");
        }
    }
    /// <summary>
    /// Stateless checks on AGPVars.PROJ. Most of them use null-conditional access, so a missing
    /// project gives the default result.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public static class condition
    {
        /// <summary>
        /// Returns true when any field of any table, loaded or not, has a view template that is
        /// JSON with an "id" equal to "googlemaps" in any letter case. For example,
        /// {"id":"GoogleMaps"} counts. An empty template, or any template that cannot be parsed or
        /// cast, counts as false for that field.
        /// </summary>
        public static bool UseGoogleMaps()
        {
            AGPProject proj = AGPVars.PROJ;
            if (proj == null)
                return false;

            return proj.DB._Tables.Any(t =>
                t._Fields.Any(f =>
                    {
                        // Check if field uses Google Maps JavaScript API
                        if (string.IsNullOrEmpty(f.FldViewTemplate)) // no template
                        {
                            return false;
                        }
                        try
                        {
                            JObject objFldViewTemplateProps = (JObject)JsonConvert.DeserializeObject(f.FldViewTemplate); // process as Json data
                            string ID = objFldViewTemplateProps["id"].Value<string>();
                            if (ID?.ToLowerInvariant() == "googlemaps")
                                return true;
                            return false;
                        }
                        catch
                        {
                            return false; // invalid props
                        }
                    }
                )
            );
        }
        /// <summary>
        /// Both properties must exist and both values must turn into non-empty strings.
        /// Convert.ToString turns a null value into an empty string, so a null value gives false,
        /// as does a null project.
        /// </summary>
        public static bool GoogleAuthEnabled()
        {
            AGPProject.AGProperty appId = AGPVars.PROJ?.PropertyItem("GoogleClientId");
            AGPProject.AGProperty appSecret = AGPVars.PROJ?.PropertyItem("GoogleClientSecret");
            if (appId == null || appSecret == null)
            {
                return false; // Not initialized
            }
            else
            {
                string strAppId = Convert.ToString(appId.Value);
                string strAppSecret = Convert.ToString(appSecret.Value);
                return !string.IsNullOrEmpty(strAppId) && !string.IsNullOrEmpty(strAppSecret);
            }
        }
        /// <summary>
        /// Uses the same rule as GoogleAuthEnabled, applied to the two Facebook properties.
        /// </summary>
        public static bool FacebookAuthEnabled()
        {
            AGPProject.AGProperty appId = AGPVars.PROJ?.PropertyItem("FacebookAppId");
            AGPProject.AGProperty appSecret = AGPVars.PROJ?.PropertyItem("FacebookAppSecret");
            if (appId == null || appSecret == null)
            {
                return false; // Not initialized
            }
            else
            {
                string strAppId = Convert.ToString(appId.Value);
                string strAppSecret = Convert.ToString(appSecret.Value);
                return !string.IsNullOrEmpty(strAppId) && !string.IsNullOrEmpty(strAppSecret);
            }
        }
        public static bool UseOAuth2()
        {
            return GoogleAuthEnabled() || FacebookAuthEnabled();
        }
        /// <summary>
        /// If the property is missing, or the project is null, the result is false. Otherwise its
        /// value is converted with common.cData using the property's Type and then cast to bool.
        /// </summary>
        public static bool UseCsProj()
        {
            AGPProject.AGProperty UseCsProj = AGPVars.PROJ?.PropertyItem("UseCsProj");
            if (UseCsProj != null)
                return (bool)common.cData(UseCsProj.Value, UseCsProj.Type, true);
            return false;
        }
        /// <summary>
        /// Upper-cases the type and DBMS name of the main database and looks for "MYSQL" in either.
        /// For example, DBType "MySQL" gives true. If the main database does not match, the first
        /// matching link database ends the loop with true.
        /// </summary>
        public static bool IsMySQL()
        {
            string DBType = AGPVars.PROJ?.DB?.DBType.ToUpperInvariant() ?? string.Empty,
                DBDBMSName = AGPVars.PROJ?.DB?.DBDBMSName.ToUpperInvariant() ?? string.Empty;
            bool IsMySql = (DBType.Contains("MYSQL") || DBDBMSName.Contains("MYSQL"));
            if (!IsMySql && AGPVars.PROJ?.LinkDBs != null)
            {
                foreach (AGPLinkDatabase d in AGPVars.PROJ.LinkDBs)
                {
                    DBType = d.DBType.ToUpperInvariant();
                    DBDBMSName = d.DBDBMSName.ToUpperInvariant();
                    IsMySql = (DBType.Contains("MYSQL") || DBDBMSName.Contains("MYSQL"));
                    if (IsMySql)
                    {
                        break;
                    }
                }
            }
            return IsMySql;
        }
        /// <summary>
        /// A main database that is not MySQL gives true at once; this includes a null project,
        /// whose names become empty strings. For a MySQL main database, the UseADOdb property
        /// decides. If that still gives false, any link database that is not MySQL turns the result
        /// true. Example: a MySQL main database, the property false, and link databases [MySQL, SQL
        /// Server] give true at the second one.
        /// </summary>
        public static bool UseADOdb()
        {
            string DBType = AGPVars.PROJ?.DB?.DBType.ToUpperInvariant() ?? string.Empty,
                DBDBMSName = AGPVars.PROJ?.DB?.DBDBMSName.ToUpperInvariant() ?? string.Empty;
            bool IsMySql = (DBType.Contains("MYSQL") || DBDBMSName.Contains("MYSQL")),
                UseADOdb = !IsMySql;
            if (!UseADOdb)
            {
                AGPProject.AGProperty prop = AGPVars.PROJ?.PropertyItem("UseADOdb");
                if ( prop != null )
                    UseADOdb = (bool)common.cData(prop.Value, prop.Type, true);
            }
            if (!UseADOdb && AGPVars.PROJ?.LinkDBs != null)
            {
                foreach (AGPLinkDatabase d in AGPVars.PROJ.LinkDBs)
                {
                    DBType = d.DBType.ToUpperInvariant();
                    DBDBMSName = d.DBDBMSName.ToUpperInvariant();
                    IsMySql = (DBType.Contains("MYSQL") || DBDBMSName.Contains("MYSQL"));
                    if (!IsMySql)
                    {
                        UseADOdb = true;
                        break;
                    }
                }
            }
            return UseADOdb;
        }
        /// <summary>
        /// Needs either the change-password page or MD5 passwords enabled, and SecType exactly "Use
        /// Table" or "Both". The comparison is case-sensitive, and a null project gives false.
        /// </summary>
        public static bool GenChangePwd()
        {
            return ((AGPVars.PROJ?.SecChangePwdPage ?? false) || (AGPVars.PROJ?.MD5Password ?? false)) &&
                ((AGPVars.PROJ?.SecType == "Use Table") || (AGPVars.PROJ?.SecType == "Both"));
        }
        /// <summary>
        /// Reads the UseReCaptcha property from the ASPNETCaptcha extension's own Properties list.
        /// The result is false when the extension or the property is missing.
        /// </summary>
        public static bool IsReCaptcha()
        {
            AGPExtension ext = AGPVars.PROJ?.ExtensionItem("ASPNETCaptcha");
            if (ext != null)
            {
                AGPExtension.AGExtProperty extprop = ext.PROJ?.Properties.Find(p => p.Id == "UseReCaptcha");
                if (extprop != null)
                    return (bool)common.cData(extprop.Value, extprop.Type, true);
            }
            return false;
        }
        /// <summary>
        /// Starts from "aftershock" and uses the CAPTCHA extension's Font property when one is
        /// present.
        /// </summary>
        public static string CaptchaFont()
        {
            string strFont = "aftershock";
            AGPExtension ext = AGPVars.PROJ?.ExtensionItem("CAPTCHA");
            if (ext != null)
            {
                AGPExtension.AGExtProperty extprop = ext.PROJ?.Properties.Find(p => p.Id == "Font");
                if (extprop != null)
                    strFont = (string)common.cData(extprop.Value, extprop.Type, true);
            }
            // The text after the last dot is dropped: "arial.ttf" becomes "arial" and
            // "my.font.ttf" becomes "my.font". Because the test is > 0, a name starting with its
            // only dot, such as ".ttf", is kept whole.
            if (strFont.LastIndexOf('.') > 0) // strip extension if any
                strFont = strFont.Substring(0, strFont.LastIndexOf('.'));
            return strFont;
        }
        /// <summary>
        /// Looks only at loaded tables; a field's own generate setting is not checked.
        /// </summary>
        public static bool UseDHTMLEditor()
        {
            if (AGPVars.PROJ?.DB != null)
            {
                foreach (AGPTable table in AGPVars.PROJ.DB._Tables)
                {
                    if (table.TblLoaded) // check only loaded tables
                    {
                        foreach (AGPField field in table._Fields)
                        {
                            if (field.FldUseDHTMLEditor)
                                return true;
                        }
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Compares against the result after PdfBackend's font adjustments, not against the raw
        /// extension setting.
        /// </summary>
        public static bool UseTCPDF()
        {
            return (PdfBackend() == "TCPDF");
        }
        /// <summary>
        /// Starts from "TCPDF" and uses the DOMPDF extension's PdfBackend property when one is
        /// present. It then matches the backend to the final font. A font in the list changes TCPDF
        /// to CPDF, and any other font changes CPDF to TCPDF; other backend values pass through
        /// unchanged. For example, with charset utf-8 and font Helvetica, PdfFont returns
        /// DejaVuSerif, which is still in the list, so TCPDF becomes CPDF.
        /// </summary>
        public static string PdfBackend()
        {
            string PdfBackend = "TCPDF";
            AGPExtension ext = AGPVars.PROJ?.ExtensionItem("DOMPDF");
            if (ext != null)
            {
                AGPExtension.AGExtProperty extprop = ext.PROJ?.Properties.Find(p => p.Id == "PdfBackend");
                if (extprop != null)
                    PdfBackend = (string)common.cData(extprop.Value, extprop.Type, true);
            }

            // check non-supported combinations
            string PdfFont = condition.PdfFont();
            if (new List<string> { "Courier", "Helvetica", "Times", "DejaVuSans", "DejaVuSansMono", "DejaVuSerif" }.Contains(PdfFont))
            {
                if (PdfBackend == "TCPDF")
                    PdfBackend = "CPDF";
            }
            else
            {
                if (PdfBackend == "CPDF")
                    PdfBackend = "TCPDF";
            }
            return PdfBackend;
        }
        /// <summary>
        /// Starts from "DejaVuSerif" and uses the DOMPDF extension's PdfFont property when one is
        /// present. The charset is compared without regard to case, but the font names are compared
        /// case-sensitively.
        /// </summary>
        public static string PdfFont()
        {
            string PdfFont = "DejaVuSerif";
            AGPExtension ext = AGPVars.PROJ?.ExtensionItem("DOMPDF");
            if (ext != null)
            {
                AGPExtension.AGExtProperty extprop = ext.PROJ?.Properties.Find(p => p.Id == "PdfFont");
                if (extprop != null)
                    PdfFont = (string)common.cData(extprop.Value, extprop.Type, true);
            }
            string CharSet = AGPVars.PROJ?.CharSet?.ToLowerInvariant() ?? string.Empty;
            // check non-supported combinations
            if (CharSet == "utf-8" && (PdfFont == "Courier" || PdfFont == "Helvetica" || PdfFont == "Times") )
                    PdfFont = "DejaVuSerif";
            return PdfFont;
        }

        /// <summary>
        /// Unlike the other checks, this one reads AGPVars.PROJ.DB directly, so the project and its
        /// database must both be set. It returns true only for a field that is both generated and
        /// set to use a popup calendar, and only in a table marked for generation.
        /// </summary>
        public static bool IsPopupCalendar()
        {
            foreach (AGPTable table in AGPVars.PROJ.DB._Tables)
            {
                if (table.TblGen) // allow generation
                {
                    foreach (AGPField field in table._Fields)
                    {
                        if (field.FldGenerate && field.FldPopCalendar)
                            return true;
                    }
                }
            }
            return false;
        }
    } //condition class
}
