/*
 * Runs the generator from the command line: it reads the project file given as the single
 * argument, makes it the shared AGPVars.PROJ, resolves its relative paths against the project
 * file's folder, loads the controls from control.xml in the configured template folder and calls
 * Generate. Exit code 2 means wrong arguments, 1 a failed load or generation with ProjErr printed
 * to standard error, and 0 success.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace EW
{
    static class Program
    {
        // AGP.exe <project file>: generates the project
        [STAThread]
        internal static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("Usage: AGP.exe <project file>");
                return 2;
            }
            string folder = Path.GetDirectoryName(Path.GetFullPath(args[0]));
            AGPProject proj;
            using (var stream = File.OpenRead(args[0]))
                proj = (AGPProject)new XmlSerializer(typeof(AGPProject)).Deserialize(stream);
            AGPVars.PROJ = proj;
            proj.AppRootFolder = FullPath(folder, proj.AppRootFolder);
            proj.CSS = FullPath(folder, proj.CSS);
            proj.HeaderLogo = FullPath(folder, proj.HeaderLogo);
            proj.FavIcon = FullPath(folder, proj.FavIcon);
            proj.DB.DBPhyPath = FullPath(folder, proj.DB.DBPhyPath);
            foreach (var db in proj.LinkDBs)
                db.DBPhyPath = FullPath(folder, db.DBPhyPath);

            var metaData = new Dictionary<string, string>();
            string controlFile = common.CombinePath(common.LoadRegDefault("TemplateFolder"), "control.xml");
            // Starts at 1 so a failed control load reports failure without running Generate.
            int result = 1;
            try
            {
                if (proj.LoadControls(controlFile, ref proj.Controls, ref metaData, true))
                    result = new AGP().Generate();
            }
            catch (Exception e)
            {
                proj.ProjErr = e.Message;
            }
            if (result != 0)
                Console.Error.WriteLine(proj.ProjErr);
            return result;
        }

        // A path in the project file is taken against the project file's folder
        static string FullPath(string folder, string path)
        {
            // An empty path stays empty; "out" with folder "/p" gives "/p/out", and an absolute
            // path is kept since Path.Combine returns it unchanged.
            return string.IsNullOrEmpty(path) ? path : Path.GetFullPath(Path.Combine(folder, common.LocalPath(path)));
        }
    }
}
