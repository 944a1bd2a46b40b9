/*
 * Builds one fully populated Report and checks its outputs: the tab-separated header and row from
 * Serialize, the sectioned text from Briefly, the Randomizer encryption round trip, and the image
 * size Form1.DrawText produces for the brief text.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Xunit;

namespace SELLALIN.Tests
{
    public class ReportTests
    {
        private static Report Filled()
        {
            var report = new Report(3, "pc-01", "ivanov")
            {
                CPUCores = 4,
                RAM = 8_589_934_592,
                OS = "Windows 10 Pro [10.0.19045]",
                UsbAudio = "Jabra EVOLVE 20: Вход - Микрофон, Выход - Динамики",
                RttAvg = 12.5,
                RttMin = 10,
                RttMax = 15,
                Jitter = 1.5,
                PacketLost = 3,
                SpeedDownload = 10,
                IPAddress = "127.0.0.1",
                Timestamp = new DateTime(2026, 12, 13, 10, 20, 30, 400),
                RemoteConnectionModes = new[] { "CitrixWorkspace", "CiscoAnyConnect" }
            };
            // Slot 1 stays unset and serializes as an empty entry between separators, as row[15]
            // shows.
            report.setProductVersion(0, "Citrix Workspace 2203 22.3.5000.5107.BYOD (актуально)");
            report.setProductVersion(2, "Cisco AnyConnect (не установлено)");
            return report;
        }

        [Fact]
        public void Serialize_writes_a_header_and_a_row_of_the_same_columns()
        {
            string[] lines = Filled().Serialize().Split('\n');
            // Exactly one header line and one data line, with no trailing newline, since a final
            // newline would add a third, empty element.
            Assert.Equal(2, lines.Length);
            string[] header = lines[0].Split('\t');
            string[] row = lines[1].Split('\t');
            Assert.Equal(header.Length, row.Length);
            Assert.Equal("4", row[0]);
            // RAM appears as 8 for 8589934592 bytes, that is 8 × 1024³.
            Assert.Equal("8", row[1]);
            Assert.Equal("Windows 10 Pro [10.0.19045]", row[2]);
            // Numbers use the current culture's F2 format, so under a comma-decimal culture 12.5
            // becomes 12,50; the expected value is formatted the same way.
            Assert.Equal(12.5.ToString("F2"), row[4]);
            Assert.Equal(10.0.ToString("F2"), row[9]);
            Assert.Equal("127.0.0.1", row[10]);
            Assert.Equal("pc-01", row[11]);
            Assert.Equal("CitrixWorkspace | CiscoAnyConnect", row[14]);
            // Product slots join with " | ", so the empty slot 1 yields two spaces between bars.
            Assert.Equal("Citrix Workspace 2203 22.3.5000.5107.BYOD (актуально) |  | Cisco AnyConnect (не установлено)", row[15]);
        }

        [Fact]
        public void Briefly_puts_each_summary_under_its_section()
        {
            var summaries = new List<string> { "hardware ok\nsecond line", "network ok", "software ok" };
            string brief = Filled().Briefly(summaries);
            int system = brief.IndexOf("Системные параметры:"), network = brief.IndexOf("Сетевые параметры:"),
                software = brief.IndexOf("Программы и компоненты:");
            // Each summary line is wrapped in tabs and ended by a newline, and must fall between
            // its own heading and the next one.
            Assert.InRange(brief.IndexOf("\thardware ok\t\n\tsecond line\t\n"), system, network);
            Assert.InRange(brief.IndexOf("\tnetwork ok\t\n"), network, software);
            Assert.True(brief.IndexOf("\tsoftware ok\t\n") > software);
            // Connection modes join with " , " in the brief, unlike " | " in the serialized row.
            Assert.Contains("\t Способ подключения: CitrixWorkspace , CiscoAnyConnect", brief);
            Assert.Contains("ОЗУ, Гб: 8", brief);
        }

        [Fact]
        public void Encrypted_report_decrypts_to_the_same_text()
        {
            string json = Filled().Serialize();
            string encrypted = Randomizer.Encrypt(json);
            Assert.NotEqual(json, encrypted);
            Assert.Equal(json, Randomizer.Decrypt(encrypted));
        }

        [Fact]
        public void DrawText_makes_an_image_at_least_the_text_and_the_minimum_size()
        {
            string brief = Filled().Briefly(new List<string> { "a", "b", "c" });
            var font = new Font(FontFamily.GenericMonospace, 12.0f);
            SizeF text;
            // The 1×1 bitmap only supplies a Graphics object to measure the text with the same
            // font.
            using (var bitmap = new Bitmap(1, 1))
            using (var graphics = Graphics.FromImage(bitmap))
                text = graphics.MeasureString(brief, font);
            using (Image image = Form1.DrawText(brief, font))
            {
                // The image size is the measured size cast to int, so fractions are dropped, e.g.
                // 412.7 wide gives 412.
                Assert.Equal((int)text.Width, image.Width);
                Assert.Equal((int)text.Height, image.Height);
            }
            using (Image image = Form1.DrawText("x", font, minSizeOptional: new Size(300, 200)))
            {
                // For short text the minimum size wins in both dimensions.
                Assert.Equal(new Size(300, 200), image.Size);
            }
        }
    }
}
