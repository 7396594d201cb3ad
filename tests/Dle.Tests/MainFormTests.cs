using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using App.Dle;
using Xunit;

namespace Dle.Tests
{
    public class MainFormTests
    {
        /// <summary>Reads one of MainForm's private controls by its field name.</summary>
        private static T Control<T>(MainForm form, string name) =>
            (T)typeof(MainForm).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic)!.GetValue(form);

        [Fact]
        public void StartShowsTheNewDefaultProject()
        {
            using var form = new MainForm();
            TreeNode root = Control<TreeView>(form, "baumWE").Nodes[0];
            Assert.Equal("Projekt: Neues Projekt", root.Text);
            Assert.Equal(new[] { "EG", "1. OG", "2. OG" }, root.Nodes.Cast<TreeNode>().Select(n => n.Text));
            Assert.Equal("63.0 kW", Control<Label>(form, "lblInstalliert").Text);
        }
    }
}
