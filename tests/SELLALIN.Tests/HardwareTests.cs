/*
 * Runs the hardware check once per sound fixture, with the WMI searcher's ALSA lookup pointed at a
 * test folder, then compares ReportDiag with values read from this machine and checks the hardware
 * node, its sound child's text and icon, and the summary. A missing headset and a headset without
 * a microphone give status 2 and a summary line, and a full headset gives status 1 and no sound
 * line.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;

namespace SELLALIN.Tests
{
    public class HardwareTests
    {
        /// <summary>
        /// The asound fixture folders are looked up beside the test assembly.
        /// </summary>
        private static readonly string Data = Path.GetDirectoryName(typeof(HardwareTests).Assembly.Location);

        [Theory]
        [InlineData("none", "USB гарнитура не обнаружена", 2, "\n   - Звук - микрофон и наушники не обнаружены")]
        [InlineData("headset", "Logitech USB Headset H340: Вход - USB Audio, Выход - USB Audio", 1, null)]
        [InlineData("headset-no-mic", "Logitech USB Headset H340: Вход - -, Выход - USB Audio", 2, "\n   - Звук - микрофон не обнаружен")]
        public async Task Hardware_check_reports_this_machine_and_its_sound(string asound, string sound, int soundStatus, string soundSummary)
        {
            // SoundCards reads PROC_ASOUND/cards, so each case gets its own card list; with no
            // cards file the list is empty.
            Environment.SetEnvironmentVariable("PROC_ASOUND", Path.Combine(Data, "asound", asound));
            try
            {
                using (var wizard = Wizard.Start())
                {
                    var tree = wizard.Control<TreeView>("treeViewDiag");
                    await Task.Run(() => wizard.Form.checkSystemSettings(tree));

                    // The first line of /proc/meminfo is MemTotal in kB, so the second field times
                    // 1024 gives bytes, e.g. 16318748 kB becomes 16710397952.
                    ulong memTotal = ulong.Parse(File.ReadLines("/proc/meminfo").First().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)[1]) * 1024;
                    string name = File.ReadLines("/etc/os-release").First(l => l.StartsWith("PRETTY_NAME=")).Substring(12).Trim('"');
                    string version = Environment.OSVersion.Version.ToString();
                    // The searcher reports Environment.ProcessorCount as NumberOfCores, so the two
                    // must match.
                    Assert.Equal((uint)Environment.ProcessorCount, Form1.ReportDiag.CPUCores);
                    Assert.Equal(memTotal, Form1.ReportDiag.RAM);
                    Assert.Equal($"{name} [{version}]", Form1.ReportDiag.OS);
                    Assert.Equal(sound, Form1.ReportDiag.UsbAudio);
                    wizard.Invoke(() =>
                    {
                        TreeNode hardware = tree.Nodes[0];
                        Assert.StartsWith("Оборудование не в норме: CPU - ", hardware.Text);
                        // Only the device name before the colon appears in the node's title, e.g.
                        // Logitech USB Headset H340; the no-headset text has no colon and appears
                        // whole.
                        Assert.EndsWith($"ОС - Windows {version}, Звук - " + sound.Split(':')[0], hardware.Text);
                        Assert.Equal("Звук - " + sound, hardware.Nodes[3].Text);
                        Assert.Equal(soundStatus, hardware.Nodes[3].ImageIndex);
                        // A Linux version counts as older than Windows 10.
                        Assert.Equal(2, hardware.Nodes[2].ImageIndex);
                        Assert.Contains($"\n   - ОС {name} [{version}] (< Windows 10", Form1.SummaryDiag[0]);
                        if (soundSummary != null)
                            Assert.Contains(soundSummary, Form1.SummaryDiag[0]);
                        else
                            Assert.DoesNotContain("Звук", Form1.SummaryDiag[0]);
                    });
                }
            }
            finally
            {
                // Cleared even on failure, so later tests read the default /proc/asound.
                Environment.SetEnvironmentVariable("PROC_ASOUND", null);
            }
        }
    }
}
