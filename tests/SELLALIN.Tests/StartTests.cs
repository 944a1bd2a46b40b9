/*
 * Checks the first stage of a fresh wizard: its two mode entries, the default check on the first,
 * and how the report's modes and the Next button follow the checks. Then it checks that clicking
 * the tree shows a section summary in label1 only from stage 2 on.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace SELLALIN.Tests
{
    public class StartTests
    {
        [Fact]
        public void Start_offers_both_modes_and_needs_one_checked()
        {
            using (var wizard = Wizard.Start())
            {
                var modes = wizard.Control<CheckedListBox>("checkedListBox1");
                var next = wizard.Control<Button>("button1");
                wizard.Invoke(() =>
                {
                    // Items are KeyValuePair entries whose Key is the mode name stored in the
                    // report.
                    var items = modes.Items.Cast<KeyValuePair<string, string>>().Select(i => i.Key).ToArray();
                    Assert.Equal(new[] { "CitrixWorkspace", "CiscoAnyConnect" }, items);
                    Assert.True(modes.GetItemChecked(0));
                    Assert.False(modes.GetItemChecked(1));
                    Assert.Equal(Form1.StateMessage[0], wizard.Control<Label>("label1").Text);
                    Assert.Equal(new[] { "CitrixWorkspace" }, Form1.ReportDiag.RemoteConnectionModes);
                    Assert.True(next.Enabled);

                    modes.SetItemChecked(1, true);
                    // Calling setRemoteWorkConfig directly copies both checked modes into
                    // ReportDiag and returns true here.
                    Assert.True(wizard.Form.setRemoteWorkConfig(modes, Form1.ReportDiag));
                    Assert.Equal(new[] { "CitrixWorkspace", "CiscoAnyConnect" }, Form1.ReportDiag.RemoteConnectionModes);

                    modes.SetItemChecked(0, false);
                    modes.SetItemChecked(1, false);
                    // After both boxes are cleared and the selection moves, the report holds no
                    // modes and Next is disabled, so the wizard cannot go on with nothing chosen.
                    modes.SelectedIndex = 0;
                    Assert.Empty(Form1.ReportDiag.RemoteConnectionModes);
                    Assert.False(next.Enabled);
                });
            }
        }

        [Fact]
        public void Tree_click_shows_the_section_summary_from_stage_2_on()
        {
            using (var wizard = Wizard.Start())
            {
                var tree = wizard.Control<TreeView>("treeViewDiag");
                var label = wizard.Control<Label>("label1");
                try
                {
                    wizard.Invoke(() =>
                    {
                        // Summaries go in at indexes 0 to 2, one per root node, and the finally
                        // block removes them so later tests see SummaryDiag as before.
                        Form1.SummaryDiag.InsertRange(0, new[] { "hardware summary", "network summary", "software summary" });
                        foreach (string section in new[] { "hardware", "network", "software" })
                            tree.Nodes.Add(section).Nodes.Add(section + " detail");
                        tree.Visible = true;

                        Form1.Stage = 1;
                        tree.SelectedNode = tree.Nodes[0].Nodes[0];
                        // At stage 1 a node click leaves the label on the first state message.
                        Assert.Equal(Form1.StateMessage[0], label.Text);

                        Form1.Stage = 2;
                        tree.SelectedNode = tree.Nodes[1].Nodes[0];
                        // From stage 2 on, a child node shows its root's summary and a root node
                        // shows its own.
                        Assert.Equal("network summary", label.Text);
                        tree.SelectedNode = tree.Nodes[2];
                        Assert.Equal("software summary", label.Text);
                    });
                }
                finally
                {
                    Form1.SummaryDiag.RemoveRange(0, 3);
                }
            }
        }
    }
}
