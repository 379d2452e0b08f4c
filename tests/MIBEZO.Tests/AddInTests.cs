using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace MIBEZO.Tests
{
    public class AddInTests
    {
        static string[] Under(ToolStripMenuItem menu, string category)
        {
            ToolStripMenuItem group = menu.DropDownItems.OfType<ToolStripMenuItem>().Single(m => m.Text == category);
            return group.DropDownItems.OfType<ToolStripMenuItem>().Select(m => m.Text).ToArray();
        }

        /// <summary>
        /// The add-in projects copy their DLLs into the program's Plugins folder; the manager looks
        /// beside the running assembly, so that folder is copied next to the tests.
        /// </summary>
        static void CopyProgramPlugins()
        {
            string here = AppDomain.CurrentDomain.BaseDirectory;
            string config = new DirectoryInfo(here).Parent.Name;
            string source = Path.GetFullPath(Path.Combine(here, "..", "..", "..", "..", "..", "MIBEZO", "bin", config, "net48", "Plugins"));
            string target = Path.Combine(here, "Plugins");
            Directory.CreateDirectory(target);
            foreach (string dll in Directory.GetFiles(source, "*.dll"))
                File.Copy(dll, Path.Combine(target, Path.GetFileName(dll)), true);
        }

        [Fact]
        public void TheManagerLoadsBothAddInsFromThePluginsFolder()
        {
            TestEnvironment.FreshAppData();
            CopyProgramPlugins();
            using (var main = new MainForm(null))
            {
                // The main window loads the add-ins at start and lists them in its Add-Ins menu,
                // each under its category.
                ToolStripMenuItem addIns = main.MainMenuStrip.Items.OfType<ToolStripMenuItem>()
                    .Single(m => m.Text.Replace("&", "") == "Add-Ins");
                Assert.Equal(new[] { "Collapse Simulation" }, Under(addIns, "Tools"));
                Assert.Equal(new[] { "Sample Add-In" }, Under(addIns, "Samples"));
            }
        }
    }
}
