/*
 * Drives the wizard through two button presses against the local server and installer: the first
 * runs the network and program checks until the button reads Установить, the second installs what
 * is missing, and the tests then read ReportDiag, the tree and the registry's Uninstall key. A
 * folder named like a download makes one install fail, to show the next program still installs
 * while the window keeps answering.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace SELLALIN.Tests
{
    /// <summary>
    /// Needs the stand-ins that wizard.sh starts: /etc/hosts, the server on 127.0.0.1, System32/msiexec.exe
    /// under the current folder, and a MONO_REGISTRY_PATH and TMPDIR of the run's own.
    /// </summary>
    public class NetworkTests
    {
        [Fact]
        public void Wizard_checks_the_network_then_installs_the_missing_programs()
        {
            using (var wizard = Wizard.Start())
            {
                var next = wizard.Control<Button>("button1");
                var tree = wizard.Control<TreeView>("treeViewDiag");
                wizard.Invoke(() => next.PerformClick());
                wizard.WaitUntil(() => next.Enabled && next.Text == "Установить");

                // ipinfo.io resolves to this machine, so /ip answers with the loopback address the
                // wizard connected from.
                Assert.Equal("127.0.0.1", Form1.ReportDiag.IPAddress);
                Assert.Equal(0, Form1.ReportDiag.PacketLost);
                Assert.InRange(Form1.ReportDiag.RttAvg, Form1.ReportDiag.RttMin, Form1.ReportDiag.RttMax);
                // A transfer over loopback is expected to exceed the wizard's minimum download
                // speed.
                Assert.True(Form1.ReportDiag.SpeedDownload > Form1.minSpeedDown);
                wizard.Invoke(() =>
                {
                    Assert.StartsWith("Сеть в норме: RTT: ", tree.Nodes[1].Text);
                    // Only the Citrix programs are listed because only the CitrixWorkspace mode
                    // starts checked.
                    Assert.Equal(new[] { "Citrix Workspace (не установлено)", "Citrix HDX RealTime Media Engine (не установлено)" },
                                 tree.Nodes[2].Nodes.Cast<TreeNode>().Select(n => n.Text));
                });

                wizard.Invoke(() => next.PerformClick());
                wizard.WaitUntil(() => tree.Nodes[2].Text == "Установлены все необходимые приложения для удаленной работы");

                string[] installed = { "Citrix Workspace 1912 19.12.3000.6.BYOD", "Citrix HDX RealTime Media Engine 2.9.700 2.9.700.3000.BYOD" };
                using (RegistryKey uninstall = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall"))
                {
                    // Ordering by length makes the comparison independent of subkey enumeration
                    // order, since the Workspace entry is shorter than the HDX one.
                    Assert.Equal(installed, uninstall.GetSubKeyNames().Select(uninstall.OpenSubKey)
                        .Select(k => k.GetValue("DisplayName") + " " + k.GetValue("DisplayVersion")).OrderBy(s => s.Length));
                }
                // Each program has one Software slot; the trailing empty string is the third slot,
                // which nothing fills in this run.
                Assert.Equal(installed.Select(s => s + " (актуально)").Append(""), Form1.ReportDiag.Software);
            }
        }

        [Fact]
        public void A_failed_installation_leaves_the_next_program_to_install()
        {
            // A folder of the zip's name: the download of Citrix Workspace cannot be written.
            string blocked = Path.Combine(Path.GetTempPath(), "citrix-workspace-aw7.zip");
            // Path.GetTempPath follows the run's TMPDIR; the directory stays there for the whole
            // wizard run and is removed afterwards so a later run can download the zip.
            Directory.CreateDirectory(blocked);
            try
            {
                using (var wizard = Wizard.Start())
                {
                    var next = wizard.Control<Button>("button1");
                    var tree = wizard.Control<TreeView>("treeViewDiag");
                    wizard.Invoke(() => next.PerformClick());
                    wizard.WaitUntil(() => next.Enabled && next.Text == "Установить");
                    wizard.Invoke(() => next.PerformClick());
                    // The wizard waits for the failed program off the UI thread: the window keeps answering.
                    DateTime answered = DateTime.Now;
                    TimeSpan longest = TimeSpan.Zero;
                    wizard.WaitUntil(() =>
                    {
                        // Each poll runs on the UI thread about every 250 ms, so the largest gap
                        // between polls shows how long the window went without answering; more
                        // than 5 s fails the test.
                        longest = DateTime.Now - answered > longest ? DateTime.Now - answered : longest;
                        answered = DateTime.Now;
                        return next.Enabled && next.Text == "Сохранить отчет";
                    });
                    Assert.InRange(longest.TotalSeconds, 0, 5);

                    wizard.Invoke(() =>
                    {
                        Assert.Equal("Установлены не все необходимые приложения для удаленной работы", tree.Nodes[2].Text);
                        // The failed program shows its name and version with an error mark, while
                        // the HDX engine after it still installs and reads as current.
                        Assert.Equal(new[] { "Citrix Workspace 1912 версия 19.12.3000.6 (ошибка установки)",
                                             "Citrix HDX RealTime Media Engine 2.9.700 2.9.700.3000.BYOD (актуально)" },
                                     tree.Nodes[2].Nodes.Cast<TreeNode>().Select(n => n.Text));
                    });
                }
            }
            finally
            {
                Directory.Delete(blocked);
            }
        }

        [Fact]
        public void Ping_series_counts_answers_and_their_times()
        {
            // Four echo requests to loopback should all succeed, with the average round trip
            // between the fastest and slowest.
            ObmenoSystemNetUtilsPing.PingSeriesReply reply = ObmenoSystemNetUtilsPing.Execute("127.0.0.1", 4);
            Assert.Equal(4, reply.Times);
            Assert.Equal(4, reply.Success);
            Assert.Equal(0, reply.Failure);
            Assert.Equal("127.0.0.1", reply.Address);
            Assert.InRange(reply.RttAvg, reply.RttMin, reply.RttMax);
        }
    }
}
