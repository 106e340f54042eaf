/*
 * Two checks on how the IDE starts. The first starts a real session and reads the main window's
 * menu bar, tool strips and docked project and message windows on its UI thread. The second
 * deletes the project type's registry key, runs the program's private association setup by
 * reflection, and reads back the shell open command that setup wrote.
 */
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using IDE;
using Microsoft.Win32;
using Xunit;

namespace Tests
{
    public class FormMainTests
    {
        [Fact]
        public void StartsWithMenusToolbarsAndDockedWindows()
        {
            using (IdeSession ide = new IdeSession())
            {
                ide.Run(() =>
                {
                    MenuStrip menu = ide.Main.Controls.OfType<MenuStrip>().Single();
                    string[] top = menu.Items.Cast<ToolStripItem>().Select(i => i.Name).ToArray();
                    Assert.Equal(new[] { "menuFile", "menuEdit", "menuView", "menuProject", "menuBuild", "menuDebug", "menuOption", "menuTool", "menuWindow", "menuHelp" }, top);
                    Assert.All(menu.Items.Cast<ToolStripItem>(), i => Assert.False(string.IsNullOrEmpty(i.Text)));
                    // MenuStrip and StatusStrip both derive from ToolStrip, so they are excluded
                    // here; otherwise the menu bar and any status bar would count among the five
                    // visible tool strips.
                    Assert.Equal(5, ide.Main.Controls.OfType<ToolStrip>().Count(t => !(t is MenuStrip) && !(t is StatusStrip) && t.Visible));
                    Assert.True(ide.Main.IsMdiContainer);
                    Assert.True(ide.Main._projectFrom.Visible);
                    Assert.True(ide.Main._messageInfoFrom.Visible);
                    ToolStripMenuItem help = (ToolStripMenuItem)menu.Items["menuHelp"];
                    Assert.False(help.DropDownItems["testToolStripMenuItem"].Available);
                });
            }
        }

        [Fact]
        public void TheRegisteredOpenCommandQuotesTheProjectPath()
        {
            // as at each start, on a machine where the project type is not registered yet
            Registry.ClassesRoot.DeleteSubKeyTree(Project.REGISTRY_KEY_NAME, false);
            // SetupFileAssociated is private and static, so it is reached by reflection and
            // invoked with no target and no arguments.
            typeof(FormMain).Assembly.GetType("IDE.Program").GetMethod("SetupFileAssociated", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            using (RegistryKey command = Registry.ClassesRoot.OpenSubKey(Project.REGISTRY_KEY_NAME + "\\Shell\\Open\\Command"))
            {
                // Both the executable path and %1 are in quotes, so paths with spaces each reach
                // the program as one argument.
                Assert.Equal("\"" + Application.ExecutablePath + "\" \"%1\"", command.GetValue(""));
            }
        }
    }
}
