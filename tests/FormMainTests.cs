using System.Linq;
using System.Windows.Forms;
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
                    Assert.Equal(5, ide.Main.Controls.OfType<ToolStrip>().Count(t => !(t is MenuStrip) && !(t is StatusStrip) && t.Visible));
                    Assert.True(ide.Main.IsMdiContainer);
                    Assert.True(ide.Main._projectFrom.Visible);
                    Assert.True(ide.Main._messageInfoFrom.Visible);
                    ToolStripMenuItem help = (ToolStripMenuItem)menu.Items["menuHelp"];
                    Assert.False(help.DropDownItems["testToolStripMenuItem"].Available);
                });
            }
        }
    }
}
