using System;
using System.IO;
using System.Linq;
using Esprima;

namespace EW
{
public partial class AGP
{
	public AGPProject Project { get { return AGPVars.PROJ; } }
	internal AGPStatus Progress = new AGPStatus();
	public AGPDatabases Databases = new AGPDatabases();
	int itemsDone = 0;

	// Generates the project: a test run lists what is to be done, then the real run does it
	public int Generate()
	{
		LoadProjectVariables();
		CheckTblVar(true);
		Project.ControlList = new AGPControlList();
		foreach (var c in Project.Controls.Where(x => x.CtrlType == "table" || x.CtrlType == "report")) {
			Project.SetCurrentControl(c);
			foreach (var Tbl in Project.DB._Tables.Where(x => x.TblLoaded && GenTableUnit(x, c)))
				Project.ControlList.Add(c.CtrlID + "/" + Tbl.TblName, Tbl.TblVar, true, c.CtrlID);
		}
		GenAllDB(true);
		GenMisc(true);
		itemsDone = 0;
		Progress.ShowStatus2(Project.MainFormHandle, "Generating...");
		try {
			CreateOutputFolders();
			// No template engine is in this program: a table unit is reported, not written
			foreach (var item in Project.ControlList.Where(x => !x.Id.StartsWith("@") && x.ItemGen)) {
				Progress.SendMessage("Generating " + item.Description + " unit of " + item.Name + "...\r\n", false);
				UpdateProgress();
			}
			if (GenAllDB(false) != 0)
				return 1;
			GenMisc(false);
		} finally {
			Progress.CloseStatus();
		}
		return 0;
	}

	// The main database, then each linked database while none fails
	int GenAllDB(bool testrun)
	{
		int result = GenDB(Project.DB, testrun);
		for (int i = 1; i <= Databases.Count() && result == 0; i++) {
			var db = Databases.Seq(i);
			Project.curLinkDBName = db.DBID;
			Project.curLinkDBSeq = i.ToString();
			result = GenDB(db, testrun);
		}
		return result;
	}

	bool CheckCond(string str, AGPTable currentTable = null, AGPField currentField = null, AGPExtension extCond = null)
	{
		if (string.IsNullOrEmpty(str))
			return true;
		var script = new JavaScriptParser().ParseScript(str);
		return script.Body.All(s => (bool) GetCondExpr(s, currentTable, currentField, extCond));
	}

	// Output path under the application root; a real run creates the folder
	string OutDSN(string folder, string file = "", bool testrun = false)
	{
		string dir = common.CombinePath(Project.AppRootFolder, folder);
		if (!testrun)
			common.ForceFolder(dir);
		return common.CombinePath(dir, file);
	}

	void UpdateProgress()
	{
		Progress.DispStatus(++itemsDone + " item(s) done");
	}

	// Each file written is listed in generate.log in the application root
	void WriteGenLog(string path)
	{
		File.AppendAllText(common.CombinePath(Project.AppRootFolder, "generate.log"), path + Environment.NewLine);
	}

	// A test run lists the item; a real run writes it when the item is listed and still marked
	// to generate
	bool GenItem(string id, string msg, string desc, string destPath, bool testrun, Action write)
	{
		if (testrun) {
			Project.ControlList.Add(id, destPath, true, desc);
			Project.ControlList.Item(id).ItemHasHeaderFooter = false;
			return true;
		}
		if (!Project.ControlList.ItemExist(id) || !Project.ControlList.Item(id).ItemGen)
			return false;
		Progress.SendMessage(msg + "\r\n", false);
		write();
		WriteGenLog(destPath);
		UpdateProgress();
		return true;
	}

	bool CopyFileToDest(string id, string msg, string desc, string from, string destDir, bool testrun)
	{
		if (!File.Exists(from))
			return false;
		string destPath = OutDSN(destDir, common.GetFileName(from), testrun);
		return GenItem(id, msg, desc, destPath, testrun, () => File.Copy(from, destPath, true));
	}

	bool CreateLangFile(string id, string msg, string desc, string from, string destDir, string file, bool testrun, bool multiLanguage)
	{
		from = common.LocalPath(from);
		if (!File.Exists(from))
			return false;
		string destPath = OutDSN(destDir, file, testrun);
		return GenItem(id, msg, desc, destPath, testrun, () => File.Copy(from, destPath, true));
	}

	// The locale is written as <id>.json beside the language files
	bool CreateLocaleFile(string id, bool testrun)
	{
		string json = LoadLocale(id);
		if (string.IsNullOrEmpty(json))
			return false;
		string destPath = OutDSN(GetFolderByID("_language"), id + ".json", testrun);
		return GenItem("@locale_" + id, "Creating locale file " + id + ".json...", "Create locale file", destPath, testrun, () => File.WriteAllText(destPath, json));
	}
}
}
