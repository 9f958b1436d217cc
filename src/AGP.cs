/*
 * Prepares a project for code generation and copies its supporting files. It makes table, chart
 * and field variable names unique, decides whether a table is generated for a control, and copies
 * the database file, CSS, logo, favicon and language files into the output folders. It also
 * resolves output paths from folder controls, evaluates condition expressions parsed by Esprima
 * against control, project, database, table and field properties, and reads and writes the
 * project's locales as JSON. Copy steps share Project.ControlList. A test run registers "@" items
 * there, and a later real run copies a file only when the matching item's ItemGen allows it.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Text.RegularExpressions;
using AspNetMaker2020.Properties;
using Esprima.Ast;
using Esprima;
using System.Data.SqlTypes;
using AspNetMaker2020.ThirdParty;

namespace EW
{
public partial class AGP
{
	// Check table name and variable for uniqueness
	void CheckTblVar(bool CheckCtrl = false)
	{
		// Table variables are compared ignoring case (sci), while chart and field variables
		// further down are compared case-sensitively (sc).
		var sci = StringComparison.CurrentCultureIgnoreCase;
		var sc = StringComparison.CurrentCulture;
		// Non-generated tables sort first. A clashing table is renamed as soon as it is visited,
		// so when a generated and a non-generated table collide, the non-generated one takes the
		// suffix and the generated one keeps its name.
		var tbls = Project.DB._Tables.FindAll(x => x.TblLoaded && (x.TblReportType != "custom" || x.IncludeFiles)).OrderBy(y => y.TblGen ? 1 : 0).ToList();
		int i = 0;
		string sTblVar = string.Empty;
		string sCaption = string.Empty;
		string sClassName = string.Empty;
		foreach (var Tbl in tbls)
		{
			i = 1;
			sTblVar = Tbl.TblVar;
			sCaption = Tbl.TblCaption;
			sClassName = common.ToPascalCase(sTblVar);
			// A clash is another table with the same variable, or a variable equal to the database
			// variable, or another table whose variable is this one with a leading underscore, or
			// the same PascalCase class name. The TblName check keeps a table from clashing with
			// itself.
			var clash = tbls.Find(x => x.TblName != Tbl.TblName && (sTblVar.Equals(x.TblVar, sci) || sTblVar.Equals(Project.DB.DBVar, sci) || ("_" + sTblVar).Equals(x.TblVar, sci) || sClassName.Equals(common.ToPascalCase(x.TblVar), sci)));
			while (clash != null)
			{
				// Suffixes start at 2. For example, a clashing "orders" tries "orders2", then
				// "orders3", and so on, with the caption becoming "Orders 2" and so on.
				i++;
				sTblVar = Tbl.TblVar + i;
				sCaption = Tbl.TblCaption + " " + i;
				sClassName = common.ToPascalCase(sTblVar);
				clash = tbls.Find(x => x.TblName != Tbl.TblName && (sTblVar.Equals(x.TblVar, sci) || sTblVar.Equals(Project.DB.DBVar, sci) || ("_" + sTblVar).Equals(x.TblVar, sci) || sClassName.Equals(common.ToPascalCase(x.TblVar), sci)));
			}
			if (sTblVar != Tbl.TblVar)
			{
				// The caption is replaced only while it still equals the default made from the
				// table name, so a caption the user has edited survives the rename.
				if (Tbl.TblCaption == common.caption(Tbl.TblName))
				{
					Tbl.TblCaption = sCaption;
				}
				Tbl.TblVar = sTblVar;
			}
		}

		// This pass looks at table and report controls in the "_views" folder, each id once. A
		// generated table whose variable ends with such an id must not get a class name equal to
		// another loaded table's class name joined with that id's PascalCase form.
		if (CheckCtrl)
		{
			var viewIds = new List<string>();
			foreach (var c in Project.Controls)
			{
				if ((c.CtrlType == "table" || c.CtrlType == "report") && c.CtrlOFolderID == "_views" && !viewIds.Contains(c.CtrlID))
					viewIds.Add(c.CtrlID);
			}
			foreach (var id in viewIds)
			{
				tbls = Project.DB._Tables.FindAll(x => x.TblGen && x.TblVar.EndsWith(id, sci));
				// tbls now holds only the matching generated tables, and tbls2 holds every loaded
				// table to compare against.
				var tbls2 = Project.DB._Tables.FindAll(x => x.TblLoaded);
				foreach (var Tbl in tbls)
				{
					i = 1;
					sTblVar = Tbl.TblVar;
					sClassName = common.ToPascalCase(sTblVar);
					var clash = tbls2.Find(x => x.TblName != Tbl.TblName && sClassName.Equals(common.ToPascalCase(x.TblVar) + common.ToPascalCase(id), sci));
					while (clash != null)
					{
						i++;
						sTblVar = Tbl.TblVar + i;
						sClassName = common.ToPascalCase(sTblVar);
						clash = tbls2.Find(x => x.TblName != Tbl.TblName && sClassName.Equals(common.ToPascalCase(x.TblVar) + common.ToPascalCase(id), sci));
					}
					if (sTblVar != Tbl.TblVar)
						Tbl.TblVar = sTblVar;
				}
			}
		}
		// sWrkVs holds the variables of all loaded generated tables. sExVs is rebuilt for each
		// table from its own variable, its PascalCase and camelCase forms, and the same forms for
		// generated master and detail tables linked to it.
		string wrkvar = "";
		var sWrkVs = Project.DB._Tables.FindAll(x => x.TblLoaded && x.TblGen).Select(x => x.TblVar).ToList();
		var sExVs = new List<string>();
		foreach (AGPTable Tbl in Project.DB._Tables)
		{
			if (Tbl.TblLoaded && (Tbl.TblGen || !string.IsNullOrEmpty(Tbl.TblSysGenUnits)))
			{
				i = 0;
				sExVs.Clear();
				sExVs.Add(Tbl.TblVar);
				string s = common.ToPascalCase(Tbl.TblVar);
				// When the PascalCase form equals the variable itself, the form reserved is the
				// variable with a leading underscore.
				if (s == Tbl.TblVar) s = "_" + s;
				if (!sExVs.Contains(s)) sExVs.Add(s);
				s = common.ToCamelCase(Tbl.TblVar);
				if (!sExVs.Contains(s)) sExVs.Add(s);
				foreach (var md in Project.MasterDetails)
				{
					// Self-referencing master/detail links, where master and detail are the same
					// table, are skipped.
					if (md.DetailTable == Tbl.TblName && md.MasterTable != Tbl.TblName)
					{
						var m = Project.DB.TableItem(md.MasterTable);
						if (m != null && m.TblGen)
						{
							if (!sExVs.Contains(m.TblVar)) sExVs.Add(m.TblVar);
							s = common.ToPascalCase(m.TblVar);
							if (s == m.TblVar) s = "_" + s;
							if (!sExVs.Contains(s)) sExVs.Add(s);
							s = common.ToCamelCase(m.TblVar);
							if (!sExVs.Contains(s)) sExVs.Add(s);
						}
					}
					if (md.MasterTable == Tbl.TblName && md.DetailTable != Tbl.TblName)
					{
						var d = Project.DB.TableItem(md.DetailTable);
						if (d != null && d.TblGen)
						{
							if (!sExVs.Contains(d.TblVar)) sExVs.Add(d.TblVar);
							s = common.ToPascalCase(d.TblVar);
							if (s == d.TblVar) s = "_" + s;
							if (!sExVs.Contains(s)) sExVs.Add(s);
							s = common.ToCamelCase(d.TblVar);
							if (!sExVs.Contains(s)) sExVs.Add(s);
						}
					}
				}

				//ensures that the variable name does not equal to other variable names in a table
				foreach (AGPChart Chart in Tbl._Charts)
				{
					// A chart variable gets a numeric suffix starting at 2 until it matches
					// neither list. The result is added to sExVs so later charts and fields of the
					// same table avoid it.
					wrkvar = Chart.ChartVar;
					i = 1;
					while (sExVs.Exists(v => v.Equals(wrkvar, sc)) || sWrkVs.Exists(v => v.Equals(wrkvar, sc)))
					{
						i++;
						wrkvar = Chart.ChartVar + i;
					}
					if (wrkvar != Chart.ChartVar)
						Chart.ChartVar = wrkvar;

					// add to external variable list
					sExVs.Add(Chart.ChartVar);
				}
				foreach (AGPField Fld in Tbl._Fields)
				{
					// Only FldVar is renamed, as "x_" plus the suffixed parameter. For example,
					// FldParm "orders" clashing with a table variable gives FldVar "x_orders2",
					// and FldParm itself stays "orders".
					wrkvar = Fld.FldParm;
					i = 1;
					while (sExVs.Exists(v => v.Equals(wrkvar, sc)) || sWrkVs.Exists(v => v.Equals(wrkvar, sc)))
					{
						i++;
						wrkvar = Fld.FldParm + i;
					}
					if (wrkvar != Fld.FldParm)
						Fld.FldVar = "x_" + wrkvar;

					// add to external variable list
					sExVs.Add(Fld.FldParm);
				}
			}
		}
	}

	/// <summary>
	/// Builds the comma-separated control-id list that GenTableUnit reads back from TblSysGenUnits.
	/// </summary>
	private string AddSysGenUnits(string units, string id) {
		List<string> list = units.Split(',').ToList();
		if (!list.Contains(id))
			list.Add(id);
		// Empty entries, from an empty units string or from doubled commas, are dropped,
		// and duplicates are removed. For example, ",a,,a" with id "b" becomes "a,b".
		list = list.Where(s => !string.IsNullOrEmpty(s)).Distinct().ToList();
		return String.Join(",", list);
	}

	// Check the generation state of a table
	private bool GenTableUnit(AGPTable Tbl, AGPControl Ctrl) {
		// A table listed for this control in TblSysGenUnits is treated as generated even when
		// TblGen is false.
		bool gen = Tbl.TblGen;
		if (!string.IsNullOrEmpty(Tbl.TblSysGenUnits)) {
			string[] units = Tbl.TblSysGenUnits.Split(',');
			foreach (string item in units) {
				if (item == Ctrl.CtrlID) {
					gen = true;
					break;
				}
			}
		}
		// Even when marked for generation, a table counts only when its type suits the control:
		// table controls take TABLE, VIEW, CUSTOMVIEW or LINKTABLE, and report controls take
		// REPORT.
		if (gen) {
			if (Ctrl.CtrlType == "table" && (Tbl.TblType == "TABLE" || Tbl.TblType == "VIEW" || Tbl.TblType == "CUSTOMVIEW" || Tbl.TblType == "LINKTABLE"))
				gen = true;
			else if (Ctrl.CtrlType == "report" && Tbl.TblType == "REPORT")
				gen = true;
			else
				gen = false;
		}
		if (gen) {
			// The table is made the database's current item before the control's condition is
			// checked; no table argument is passed to CheckCond, and the extension is passed only
			// when CtrlExt names one.
			Project.DB.SetTableItem(Tbl.TblName);
			gen = CheckCond(Ctrl.CtrlCond, extCond: string.IsNullOrEmpty(Ctrl.CtrlExt) ? null : Project.ExtensionItem(Ctrl.CtrlExt));
		}
		return gen;
	}

	/// <summary>
	/// Returns 0 when the database file was copied or nothing needed copying, and returns 1 after
	/// setting Project.ProjErr when a copy fails.
	/// </summary>
	int GenDB(AGPDatabase_base DBObj, bool testrun)
	{
		string upPath = string.IsNullOrEmpty(DBObj.DBPath) ? string.Empty : DBObj.DBPath;
		string destFolder = string.Empty;
		string sourcePath = Project.AppRootFolder.Trim();
		string uploadPath = string.IsNullOrEmpty(Project.UploadPath) ? string.Empty : Project.UploadPath;
		// A leading "~" and one slash after it are removed, so "~/uploads" becomes "uploads",
		// relative to the wwwroot folder.
		if (uploadPath.Length >= 1 && uploadPath.Substring(0, 1) == "~") {
			uploadPath = uploadPath.Substring(1);
			if (uploadPath.Length >= 1 && (uploadPath.Substring(0, 1) == "/" || uploadPath.Substring(0, 1) == @"\"))
				uploadPath = uploadPath.Substring(1);
		}
		// The upload folder is created only for a local relative path; URLs and UNC paths are left
		// alone.
		if (!string.IsNullOrEmpty(uploadPath) && !uploadPath.Contains("://") && !uploadPath.StartsWith(@"\\")) {
			destFolder = common.CombinePath(common.CombinePath(sourcePath, GetFolderByID("_wwwroot")), uploadPath);
			common.ForceFolder(destFolder);
		}
		string auditTrailPath = string.IsNullOrEmpty(Project.AuditTrailPath) ? string.Empty : Project.AuditTrailPath.Trim();
		if (auditTrailPath.Length >= 1 && auditTrailPath.Substring(0, 1) == "~") {
			auditTrailPath = auditTrailPath.Substring(1);
			if (auditTrailPath.Length >= 1 && (auditTrailPath.Substring(0, 1) == "/" || auditTrailPath.Substring(0, 1) == @"\"))
				auditTrailPath = auditTrailPath.Substring(1);
		}
		if (!string.IsNullOrEmpty(auditTrailPath)) {
			destFolder = common.CombinePath(common.CombinePath(sourcePath, GetFolderByID("_wwwroot")), auditTrailPath);
			common.ForceFolder(destFolder);
		}
		string dbFile = string.Empty;
		// destFolder is reset to the application root before the database destination is worked
		// out.
		destFolder = sourcePath;
		string destPath = string.Empty;
		if (upPath.Length >= 1 && upPath.Substring(0, 1) == "~") {
			upPath = upPath.Substring(1);
			if (upPath.Length >= 1 && (upPath.Substring(0, 1) == "/" || upPath.Substring(0, 1) == @"\"))
				upPath = upPath.Substring(1);
		}
		upPath = common.IncludeTrailingDelimiter(GetFolderByID("_wwwroot")) + upPath;
		// Access and SQLite use the physical file path. For other types, a file is taken from the
		// connection string only when it has both AttachDbFilename and \SQLExpress, for example
		// "AttachDbFilename=C:\data\app.mdf;" yields "C:\data\app.mdf".
		if (DBObj.DBType?.ToUpperInvariant() == "ACCESS" || DBObj.DBType?.ToUpperInvariant() == "SQLITE") {
			dbFile = DBObj.DBPhyPath;
		} else if (!string.IsNullOrEmpty(DBObj.DBConnstr)) {
			int i1 = DBObj.DBConnstr.IndexOf("AttachDbFilename", StringComparison.InvariantCultureIgnoreCase);
			int i2 = DBObj.DBConnstr.IndexOf("\\SQLExpress", StringComparison.InvariantCultureIgnoreCase);
			if (i1 >= 0 && i2 >= 0) {
				// i2 is reused for the first "=" after AttachDbFilename, and i3 marks the next
				// ";". The value runs between them, or to the end when no ";" follows.
				i2 = DBObj.DBConnstr.IndexOf("=", i1);
				int i3 = DBObj.DBConnstr.IndexOf(";", i1);
				if (i2 >= 0) {
					if (i3 >= 0) {
						dbFile = DBObj.DBConnstr.Substring(i2 + 1, i3 - i2 - 1);
					} else {
						dbFile = DBObj.DBConnstr.Substring(i2 + 1);
					}
				}
			}
		}
		string dbfilename = common.GetFileName(dbFile);
		if (!string.IsNullOrEmpty(upPath)) {
			destFolder = common.CombinePath(destFolder, upPath);
		}
		destPath = common.CombinePath(destFolder, dbfilename);
		if (System.IO.File.Exists(dbFile)) {
			// Nothing is copied when the destination path is UNC or contains ":", as a drive path
			// does.
			if (!upPath.StartsWith(@"\\") && upPath.IndexOf(@":") < 0) {
				common.ForceFolder(destFolder);
				bool copyFile = false;
				if (!string.IsNullOrEmpty(destFolder) && Directory.Exists(destFolder)) {
					// A source that is already the destination file is not copied.
					if (Path.GetFullPath(dbFile) != Path.GetFullPath(destPath)) {
						string DBID = DBObj.DBID;
						if (string.IsNullOrEmpty(DBID))
							DBID = "db";
						// The ControlList key is "@" plus the lowercased DBID, or "@db" when DBID
						// is empty. A test run registers it, and a real run copies only when that
						// item exists with ItemGen set.
						DBID = "@" + DBID.ToLowerInvariant();
						if (testrun) {
							Project.ControlList.Add(DBID, dbfilename, true, "Copy database");
							Project.ControlList.Item(DBID).ItemHasHeaderFooter = false;
						} else {
							if (Project.ControlList.ItemExist(DBID))
								copyFile = Project.ControlList.Item(DBID).ItemGen;
							if (copyFile) {
								UpdateProgress();
							}
						}
					}
				}
				try {
					if (copyFile && !testrun) {
						System.IO.File.Copy(dbFile, destPath, true);
						// For a lowercase ".mdf" file the matching log file is copied too, so
						// "app.mdf" also brings "app_log.ldf" when it exists.
						if (dbFile.EndsWith(".mdf")) {
							dbFile = dbFile.Substring(0, dbFile.Length - 4) + "_log.ldf";
							destPath = destPath.Substring(0, destPath.Length - 4) + "_log.ldf";
							if (System.IO.File.Exists(dbFile))
								System.IO.File.Copy(dbFile, destPath, true);
						}
					}
				} catch (Exception e) {
					// The reported name comes from destPath, which points at the log file when
					// that second copy is the one that failed.
					string filename = common.GetFileName(destPath);
					Project.ProjErr = "Failed to copy file '" + filename + "'. Error: " + e.Message + ".";
					return 1;
				}
			}
		}
		return 0;
	}

	void LoadProjectVariables()
	{
		// Only AGPVars.p_sOverwriteAll is reset; no other variable is touched.
		AGPVars.p_sOverwriteAll = string.Empty;
	}

	/// <summary>
	/// Public entry that hands the expression and context straight to CheckCond.
	/// </summary>
	public bool EvaluateCondition(string str, AGPTable currentTable = null, AGPField currentField = null, AGPExtension ext = null)
	{
		return CheckCond(str, currentTable, currentField, ext);
	}

	/// <summary>
	/// Walks an Esprima syntax tree recursively. Statements, logical, comparison and unary nodes
	/// return bool, member nodes return the property value or null, identifiers return their name
	/// and literals their value. Any other node type returns true.
	/// </summary>
	object GetCondExpr(Node item, AGPTable currentTable = null, AGPField currentField = null, AGPExtension ext = null) {
		// A statement with no child nodes counts as true, and the first child that is null or
		// false makes it false.
		if (item.Type == Nodes.ExpressionStatement) { // A statement, all child nodes must be true
			bool result = true;
			foreach (Node item2 in item.ChildNodes) {
				object o = GetCondExpr(item2, currentTable, currentField, ext);
				result = o != null && (bool) o;
				if (!result)
					return false;
			}
			return result;
		}
		if (item.Type == Nodes.LogicalExpression) { // Logical operation, e.g. &&, ||
			BinaryExpression item2 = (BinaryExpression) item;
			if (item2.Operator == BinaryOperator.LogicalAnd) {
				// Both sides are always evaluated, with no short-circuit, and each must produce a
				// bool. Other logical operators fall through to true.
				bool b1 = (bool) GetCondExpr(item2.Left, currentTable, currentField, ext);
				bool b2 = (bool) GetCondExpr(item2.Right, currentTable, currentField, ext);
				return b1 && b2;
			} else if (item2.Operator == BinaryOperator.LogicalOr) {
				bool b1 = (bool) GetCondExpr(item2.Left, currentTable, currentField, ext);
				bool b2 = (bool) GetCondExpr(item2.Right, currentTable, currentField, ext);
				return b1 || b2;
			}
			return true;
		}
		if (item.Type == Nodes.BinaryExpression) { // Comparison, e.g. ==, <, >
			BinaryExpression item2 = (BinaryExpression) item;
			object o1 = GetCondExpr(item2.Left, currentTable, currentField, ext);
			object o2 = GetCondExpr(item2.Right, currentTable, currentField, ext);
			// Esprima reads numeric literals as double, so an int property compared with a literal
			// is brought to double first; for example an int 3 against 3.0 becomes 3.0 == 3.0.
			if (o1 is int && o2 is double)
				o1 = Convert.ToDouble(o1);
			else if (o1 is double && o2 is int)
				o2 = Convert.ToDouble(o2);
			// These two null checks apply to every operator, so null != null returns true and null
			// != 1 returns false.
			if (o1 == null && o2 == null) { // Equal
				return true;
			}
			if (o1 != null && o2 == null || o1 == null && o2 != null) { // Not equal
				return false;
			}
			// Operands of different runtime types are never equal here, so a string "1" compared
			// with the number 1 yields false. Ordering operators convert both sides to double; a
			// conversion failure makes the comparison true.
			if (o1.GetType() == o2.GetType()) {
				try {
					// Operators not listed here, such as === or +, leave the switch and reach the
					// final return true.
					switch (item2.Operator) {
						case BinaryOperator.Equal:
							// Equality compares string forms, so two doubles are equal when
							// Convert.ToString prints them the same.
							return Convert.ToString(o1) == Convert.ToString(o2);
						case BinaryOperator.NotEqual:
							return Convert.ToString(o1) != Convert.ToString(o2);
						case BinaryOperator.Less:
							return Convert.ToDouble(o1) < Convert.ToDouble(o2);
						case BinaryOperator.LessOrEqual:
							return Convert.ToDouble(o1) <= Convert.ToDouble(o2);
						case BinaryOperator.Greater:
							return Convert.ToDouble(o1) > Convert.ToDouble(o2);
						case BinaryOperator.GreaterOrEqual:
							return Convert.ToDouble(o1) >= Convert.ToDouble(o2);
					}
				} catch {
					return true;
				}
			} else {
				return false;
			}
		}
		if (item.Type == Nodes.MemberExpression) { // Object property, e.g. Ctrl.TYPE, TABLE.TableType
			MemberExpression item2 = (MemberExpression) item;
			// The object name is matched ignoring case, but the property name is looked up with
			// case-sensitive reflection. An unknown object name gives null.
			string sObj = (string) GetCondExpr(item2.Object, currentTable, currentField, ext);
			string prp = (string) GetCondExpr(item2.Property, currentTable, currentField, ext);
			PropertyInfo pi = null;
			object pv = null;
			switch (sObj.ToLowerInvariant()) {
				case "ctrl": // Control
					pi = Project.CurrentControl().GetType().GetProperty(prp);
					if (pi != null)
						pv = pi.GetValue(Project.CurrentControl(), null);
					break;
				case "proj": // Project
					// A Project property is found first by reflection, then in Project.Properties
					// by Id, then in the extension's project properties. Stored values are
					// converted with common.cData for script use.
					pi = Project.GetType().GetProperty(prp);
					if (pi != null) {
						pv = pi.GetValue(Project, null);
					} else { // Look in project properties
						AGPProject.AGProperty p = Project.Properties.Find(x => x.Id == prp);
						if (p != null) {
							pv = common.cData(p.Value, p.Type, forScript: true);
						} else if (ext != null) {
							AGPExtension.AGExtProperty p2 = ext.PROJ?.Properties.Find(x => x.Id == prp);
							if (p2 != null) {
								pv = common.cData(p2.Value, p2.Type, forScript: true);
							}
						}
					}
					break;
				case "db": // Database
					// The database has no project-level property list, so only reflection and the
					// extension's database properties are searched.
					pi = Project.DB.GetType().GetProperty(prp);
					if (pi != null) {
						pv = pi.GetValue(Project.DB, null);
					} else { // Look in database properties
						if (ext != null) {
							AGPExtension.AGExtProperty p = ext.PROJ?.DB?.Properties.Find(x => x.Id == prp);
							if (p != null) {
								pv = common.cData(p.Value, p.Type, forScript: true);
							}
						}
					}
					break;
				case "table": // Table
					// With no table passed in, the database's current table is used.
					var tbl = currentTable != null ? currentTable : Project.DB.CurrentTableItem;
					pi = tbl.GetType().GetProperty(prp);
					if (pi != null)
						pv = pi.GetValue(tbl, null);
					else if (ext != null) {
						AGPExtension.AGExtProperty p = ext.PROJ?.DB?.TableItem(tbl.TblName)?.Properties.Find(x => x.Id == prp);
						if (p != null) {
							pv = common.cData(p.Value, p.Type, forScript: true);
						}
					}
					break;
				case "field": // Field
					var tbl2 = currentTable != null ? currentTable : Project.DB.CurrentTableItem;
					// With no field passed in, the chosen table's current field is used. The
					// extension lookup goes by table name and then field name.
					var fld = currentField != null ? currentField : tbl2.CurrentFieldItem;
					pi = fld.GetType().GetProperty(prp);
					if (pi != null) {
						pv = pi.GetValue(fld, null);
					} else if (ext != null) {
						AGPExtension.AGExtProperty p = ext.PROJ?.DB?.TableItem(tbl2.TblName)?.FieldItem(fld.FldName)?.Properties.Find(x => x.Id == prp);
						if (p != null) {
							pv = common.cData(p.Value, p.Type, forScript: true);
						}
					}
					break;
			}
			return pv;
		}
		if (item.Type == Nodes.UnaryExpression) { // Invert boolean expression, e.g. !
			UnaryExpression item2 = (UnaryExpression) item;
			object o = GetCondExpr(item2.Argument, currentTable, currentField, ext);
			// A null operand counts as false. Any operator other than ! returns the converted bool
			// unchanged.
			bool b = o != null && Convert.ToBoolean(o);
			return item2.Operator == UnaryOperator.LogicalNot ? !b : b;
		}
		if (item.Type == Nodes.Identifier) { // An identifier, e.g Ctrl, PROJ, TABLE
			Identifier item2 = (Identifier) item;
			// An identifier yields its name as a string, which the member case uses as the object
			// or property name.
			return item2.Name;
		}
		if (item.Type == Nodes.Literal) { // A literal, e.g. string, number	
			Literal item2 = (Literal) item;
			return item2.Value;
		}
		return true; // Unknown type
	}

	void CreateOutputFolders() {
		// Controls are read one-based through ControlItem. Folder controls are skipped when their
		// output folder is empty or "_security", or when CtrlOFolderJson contains "{".
		for(int i = 1; i <= Project.ControlCount; i++) {
			var c = Project.ControlItem(i);
			if (c.CtrlType.ToLowerInvariant() == "folder" && !string.IsNullOrEmpty(c.CtrlOFolder) && c.CtrlOFolder != "_security" && !c.CtrlOFolderJson.Contains("{"))
				OutDSN(c.CtrlOFolder, testrun: false);
		}
	}

	// Get value from a string of data
	string getstr(ref string s, string delim) {
		string result;
		// Splits off the text before the first delimiter. For example, s = "a,b,c" with ","
		// returns "a" and leaves s as "b,c". With no delimiter it returns all of s and empties it.
		int intCommaPos = s.IndexOf(delim);
		if (intCommaPos >= 0) {
			result = s.Substring(0, intCommaPos);
			s = s.Substring(intCommaPos + delim.Length);
		} else {
			result = s;
			s = "";
		}
		return result;
	}

	// Get folder by id
	string GetFolder(string Id, string Folder)
	{
		// For example, Id "_images" with Folder "icons" gives the _images output folder plus
		// "/icons". An empty Id returns Folder as it is.
		string imgFolder = string.Empty;
		if (!string.IsNullOrEmpty(Id)) {
			imgFolder = GetFolderByID(Id);
			if (Folder != string.Empty) {
				if (!imgFolder.EndsWith("\\") && !imgFolder.EndsWith("/"))
					imgFolder += "/";
				imgFolder += Folder;
			}
		} else {
			imgFolder = Folder;
		}
		return imgFolder;
	}

	// Get folder path by control id
	string GetFolderByID(string Id, AGPExtension Ext = null, List<AGPControl> Controls = null)
	{
		// Search specified control list (base or extension) first
		var ctrls = Controls == null ? Project.Controls : Controls;
		if (Ext != null) {
			string templatePath = common.GetCurrentTemplateFolder(Ext.Name);
			string file = common.CombinePath(templatePath, "control.xml");
			// The extension's control.xml is loaded into Project.ExtControls. When it loads, the
			// extension controls are searched first and the base controls second. When it fails,
			// the default search below runs instead.
			if (Project.LoadControls(file, ref Project.ExtControls, ref Project.ExtControlFileMetaData, false)) {
				ctrls = Project.ExtControls;

				// Search in specified (either base or extension) control list
				var result2 = GetFolderByID(Id, null, ctrls);
				if (!string.IsNullOrEmpty(result2))
					return result2;

				// Search in base control list
				return GetFolderByID(Id);
			}
		}

		// Default
		for (int i = 1; i <= ctrls.Count; i++) {
			AGPControl control = ctrls[i - 1];
			string ctrlType = control.CtrlType.ToLowerInvariant();
			string ctrlId = control.CtrlID.ToLowerInvariant();
			string sId = Id.ToLowerInvariant();
			// The first folder control whose id equals Id, or is followed by "/" in Id, wins,
			// ignoring case. The remainder is appended in lowercase, so "_images/Icons" with
			// output folder "images" gives "images/icons".
			if (ctrlType == "folder" && (ctrlId == sId || System.Text.RegularExpressions.Regex.IsMatch(sId, "^" + ctrlId + "/"))) {
				string result = control.CtrlOFolder;
				string s = sId.Substring(ctrlId.Length);
				if (!string.IsNullOrEmpty(s))
					result += s;
				return result;
			}
		}
		return string.Empty;
	}

	int GenMisc(bool testrun)
	{
		// Counts items registered during a test run. In a real run, CSS and logo copies add
		// nothing, while favicon, language and locale files add whatever their helpers report.
		int retval = 0;
		// CSS
		string fromPath = string.Empty;
		string destPath = "";
		string destDir = "";
		string filename;
		if (!string.IsNullOrEmpty(Project.CSS)) {
			filename = common.GetFileName(Project.CSS);
			destDir = GetFolderByID("_css");
			destPath = OutDSN(destDir, filename, testrun);
			// CSS is copied only when its source path differs from the destination. A real run
			// also checks that the source still exists.
			if (Project.CSS != destPath) {
				if (testrun) {
					Project.ControlList.Add("@cssfile", destPath, true, "Copy user CSS");
					Project.ControlList.Item("@cssfile").ItemHasHeaderFooter = false;
					retval++;
				} else {
					bool bCopyFile = true;

					//in-script override
					if (Project.ControlList.ItemExist("@cssfile"))
						bCopyFile = Project.ControlList.Item("@cssfile").ItemGen;
					if (bCopyFile && System.IO.File.Exists(Project.CSS)) {
						Progress.SendMessage("Copying css " + filename + "...\r\n", false);
						System.IO.File.Copy(Project.CSS, destPath, true);
						WriteGenLog(destPath);
						UpdateProgress();
					}
				}
			}
		}
		// Header Logo
		fromPath = Project.HeaderLogo;
		if (!string.IsNullOrEmpty(fromPath) && System.IO.File.Exists(fromPath)) {
			filename = common.GetFileName(fromPath);
			if (testrun) {
				// The logo is registered with only its file name, and its existence was already
				// checked above, so the real run copies without checking again.
				Project.ControlList.Add("@logo", filename, true, "Copy logo");
				Project.ControlList.Item("@logo").ItemHasHeaderFooter = false;
				retval++;
			} else {
				destDir = GetFolderByID("_images");
				destPath = OutDSN(destDir, filename, testrun);
				bool bCopyFile = true;

				// In-script override
				if (Project.ControlList.ItemExist("@logo"))
					bCopyFile = Project.ControlList.Item("@logo").ItemGen;
				if (bCopyFile) {
					Progress.SendMessage("Copying logo...\r\n", false);
					System.IO.File.Copy(fromPath, destPath, true);
					UpdateProgress();
				}
			}
		}

		// Favicon
		fromPath = Project.FavIcon;
		if (!string.IsNullOrEmpty(fromPath)) {
			destDir = GetFolderByID("_wwwroot");
			if (CopyFileToDest("@favicon", "Copying favicon...", "Copy favicon", fromPath, destDir, testrun))
				retval++;
		}
		// The language folder is read from the registry default on every call.
		AGPVars.LanguageFolder = common.LoadRegDefault("LanguageFolder");
		destDir = GetFolderByID("_language");
		string langfile = string.Empty;
		// Multi-language projects take a comma-separated list of files, and the rest take the
		// single default file. Each file yields a language file and a locale file.
		if (Project.MultiLanguage)
			langfile = Project.LanguageFiles;
		else
			langfile = Project.DefaultLanguageFile;
		if (!string.IsNullOrEmpty(langfile)) {
			string[] langs = langfile.Split(new char[]{','});
			for (int i = 0; i < langs.Length; i++) {
				string filelang = AGPVars.doublequote(langs[i]);
				string id = Project.Language.GetFileId(filelang);
				if (CreateLangFile("@lang_" + filelang, "Creating language file " + filelang + "...", "Create language file", AGPVars.LanguageFolder + "\\" + filelang, destDir, filelang, testrun, Project.MultiLanguage))
					retval++;
				if (CreateLocaleFile(id, testrun))
					retval++;
			}
		}

		return retval;
	} // end GenMisc

	public string GetLocales() {
		// Returns the locale ids joined by commas, or an empty string when there are none.
		return string.Join(",", Project.Locales.Select(l => l.Id).ToArray());
	}

	public bool DeleteLocale(string localeId) {
		if (string.IsNullOrEmpty(localeId))
			return false;
		// Matching ignores case, and only the first match is removed.
		var locale = Project.Locales.Find(p => p.Id.ToLowerInvariant() == localeId.ToLowerInvariant());
		if (locale != null) {
			return Project.Locales.Remove(locale);
		}
		return false;
	}

	public string LoadLocale(string localeId) {
		if (string.IsNullOrEmpty(localeId))
			return string.Empty;
		var locale = Project.Locales.Find(p => p.Id.ToLowerInvariant() == localeId.ToLowerInvariant());
		if (locale != null) {
			try {
				// Returns the locale serialized as JSON text. It returns empty when the id is
				// blank or not found, and also on a serialization error, which is stored in
				// Project.ProjErr.
				return JsonConvert.SerializeObject(locale.ToJson());
			} catch (Exception e) {
				Project.ProjErr = e.Message;
				return string.Empty;
			}
		}
		return string.Empty;
	}

	// Save JSON to global locales
	public bool SaveLocale(string localeId, string json) {
		if (string.IsNullOrEmpty(localeId) || string.IsNullOrEmpty(json))
			return false;
		try {
			// Parsing comes first, so invalid JSON leaves the locales unchanged. A new locale is
			// added before its properties are set, so a value that is not a JValue, such as a
			// nested object, leaves it added with only some properties.
			JObject obj = JObject.Parse(json);
			var locale = Project.Locales.Find(p => p.Id.ToLowerInvariant() == localeId.ToLowerInvariant());
			if (locale == null) {
				locale = new AGPLocale();
				locale.Id = localeId;
				Project.Locales.Add(locale);
			}
			foreach (KeyValuePair<string, JToken> item in obj) {
				locale.SetProperty(item.Key, (JValue) item.Value);
			}
		} catch (Exception e) {
			Project.ProjErr = e.Message;
			return false;
		}
		return true;
	}
}
}
