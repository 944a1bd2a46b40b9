/*
 * Runs a step-by-step remote-work setup wizard. The Next button moves a static Stage through
 * hardware diagnostics, network diagnostics, a check of the required packages with optional
 * installation, saving a report image to the desktop, and exit. Each check runs on a pool thread
 * through Task.Run and sends every UI change back with Invoke. Each check adds one top-level tree
 * node and one SummaryDiag entry at the same index: 0 hardware, 1 network, 2 software. Downloads
 * use WebClient; their completion handlers complete a shared TaskCompletionSource that the
 * awaiting code waits on. The package handler then starts SetupAsync, which takes the head of
 * queueToInstall and runs installers one at a time. Results collect in the static ReportDiag,
 * which is serialized, encrypted and stored as a JPEG comment in the saved report.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.Management;
using System.Windows.Forms;
using System.Net;
using System.Linq;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using Microsoft.Win32;
using System.Security.Principal;
using System.Collections;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using System.Security;
using System.Text.RegularExpressions;
using Microsoft.VisualBasic.Devices;

namespace SELLALIN
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Network pass limits. Average RTT and jitter are in milliseconds and are compared with
        /// the ping series. The loss limit is a percentage. minSpeedDown is compared with the speed
        /// computed from the measurement download. Going past any one of them marks the network
        /// node as failing and adds a detail line to the network summary.
        /// </summary>
        public static readonly double maxRtt = 120.0,
                                      maxJitter = 70.0,
                                      maxLost = 5.0,
                                      minSpeedDown = 10.0;

        /// <summary>
        /// Compared with the number of cores summed over every processor object that WMI reports,
        /// so two 2-core sockets count as 4 and pass.
        /// </summary>
        public static readonly uint minCPUCores = 4;
        /// <summary>
        /// minRAMSize is in decimal bytes (4,000,000,000) and is compared with total physical
        /// memory. minOSBuild is 10 &lt;&lt; 10 = 10240 and is compared with the third part of the
        /// OS version: "10.0.19045" gives 19045 and passes; "6.1.7601" gives 7601 and fails.
        /// </summary>
        public static readonly ulong minRAMSize = 4UL * 1000000000,
                                     minOSBuild = 10UL << 10;

        /// <summary>
        /// Host name resolved through DNS as the first network step. If it cannot be resolved, the
        /// ping series and the speed test are skipped altogether.
        /// </summary>
        public static readonly string hostReference = "remote.obmeno.ru";

        /// <summary>
        /// Wizard step shared by the whole form. 0 is diagnostics, 1 means installation is offered,
        /// 2 saves the report and 3 exits. button1_Click and button2_Click_2 branch on it and
        /// advance it, and treeViewDiag_AfterSelect only reacts from 2 on.
        /// </summary>
        public static int Stage = 0;
        /// <summary>
        /// Reason texts with the thresholds built in when the type is initialised. For example, the
        /// RAM line computes 4,000,000,000 / 1,000,000,000 = 4 and reads "4ГБ and more". Entry 3 is
        /// an empty string.
        /// </summary>
        public static string[] StateReason = new string[]
        {
            "Cистемные требования удовлетворительны",
            $" - недостаточно мощный процессор, требуется не менее {minCPUCores.ToString()} ядер",
            $" - недостаточно оперативной памяти, требуется {Math.Truncate((decimal)minRAMSize / 1000000000).ToString()}ГБ и более",
            "",
            $" - устаревшая версия операционной системы, требуется не ниже Windows 10"
        };
        /// <summary>
        /// Entries are chosen by position: mostly through enumMessages casts, and directly as 0
        /// (intro page) and 16 (only the headset failed). In the templates, {0} takes an extra
        /// sentence and {1} takes the detail lines, each starting with a newline and "   - ".
        /// Entries 1 to 7 cover the hardware failure combinations; 8 to 16 cover the other
        /// outcomes.
        /// </summary>
        public static string[] StateMessage = new string[]
        {
            string.Join("\n", new string[] {
                "Для успешной проверки совместимости рабочего места требованиям удаленной работы",
                "в компании ПАО \"PELTEMEX\" рекомендуется закрыть запущенные программы, остановить",
                "загрузки по сети (Внимание! Возможно отключение удаленных сеансов и сетей VPN)",
                "и подключить исправную USB-аудиогарнитуру."
            }),
            string.Join("\n", new string[] {
                "Недостаточная производительность оборудования может стать причиной неприемлемо медленной работы корпоративных приложений",
                "компании. Рекомендуется произвести переоснащение оборудования или использовать другое, более мощное оборудование.",
                "{0}",
                "Подробно:{1}"
            }),
            string.Join("\n", new string[] {
                "Недостаточный объем оперативной памяти может стать причиной неприемлемо медленной работы корпоративных приложений",
                "компании. Рекомендуется произвести переоснащение оборудования или использовать другое, более мощное оборудование.",
                "{0}",
                "Подробно:{1}"
            }),
            string.Join("\n", new string[] {
                "Недостаточная производительность оборудования может стать причиной неприемлемо медленной работы корпоративных",
                "приложений компании. Рекомендуется произвести переоснащение оборудования или использовать другое, более мощное",
                "оборудование. {0}",
                "Подробно:{1}"
            }),
            string.Join("\n", new string[] {
                "Используется неподдерживаемая версия операционной системы, что может стать причиной нарушения безопасной работы",
                "в корпоративных приложениях компании. Рекомендуется перейти на использование поддерживаемых версий операционных",
                "систем Windows, Linux или MacOS. {0}",
                "Подробно:{1}"
            }),
            string.Join("\n", new string[] {
                "Используется неподдерживаемая версия операционной системы на устаревшем оборудовании, что может стать причиной",
                "небезопасной и неприемлемо медленной работы в корпоративных приложениях. Рекомендуется более современное",
                "оборудование с актуальной версией операционной системы. {0}",
                "Подробно:{1}"
            }),
            string.Join("\n", new string[] {
                "Используется неподдерживаемая версия операционной системы на оборудовании с недостаточным объемом оперативной",
                "памяти, что может стать причиной небезопасной и неприемлемо медленной работы в корпоративных приложениях.",
                "Рекомендуется оборудование с актуальной версией операционной системы и достаточным объемом оперативной памяти.",
                "{0}",
                "Подробно:{1}"
            }),
            string.Join("\n", new string[] {
                "Используется неподдерживаемая операционная система на устаревшем оборудовании с недостаточным объемом",
                "оперативной памяти, что повлечет за собой небезопасную и неприемлемо медленную работу в корпоративных",
                "приложениях. Рекомендуется более современное оборудование с актуальной версией операционной системы.",
                "{0}",
                "Подробно:{1}"
            }),
            string.Join("\n", new string[] {
                "Оборудование рабочего места готово для удаленной работы в ПАО \"PELTEMEX\".",
                "Рекомендуется поддерживать в актуальном состоянии операционную систему и",
                "антивирусные программы."
            }),
            string.Join("\n", new string[] {
                "Не удалось определить IP-адрес - это может быть связано как с неправильными настройками сети передачи",
                "данных, так и сбоем её работы. Рекомендуется проверить настройки сети, восстановить соединение."
            }),
            string.Join("\n", new string[] {
                "Обнаружены неудовлетворительные сетевые параметры для удаленной работы в корпоративных приложениях.",
                "Рекомендуется обратиться к провайдеру сети передачи данных или выбрать другой способ подключения.",
                "Подробно:{0}"
            }),
            string.Join("\n", new string[] {
                "Сетевые параметры совместимы для удаленной работы в корпоративных приложениях",
                "Рекомендуется отдавать предпочтение немобильным сетям передачи данных."
            }),
            string.Join("\n", new string[] {
                "Диагностика и настройка рабочего места успешно завершена!"
            }),
            string.Join("\n", new string[] {
                "Диагностика и настройка рабочего места завершена. Обнаружены нарушения требований к рабочему месту."
            }),
            string.Join("\n", new string[] {
                "Программы для удаленной работы отсутствуют или устарели. Выберите кнопку \"Установить\" для их",
                "установки или обновления, \"Пропустить\" - для отказа от установки."
            }),
            string.Join("\n", new string[] {
                "К тому же - не удалось обнаружить USB аудиогарнитуру.."
            }),
            string.Join("\n", new string[] {
                "Оборудование рабочего места почти готово для удаленной работы в ПАО \"PELTEMEX\",",
                "однако, есть проблемы.{0}",
                "Подробно:{1}"
            })
        };
        /// <summary>
        /// Background worker used only to refresh the installation progress label and bar on the UI
        /// thread. SetupAsync waits until it is idle before starting it again, because
        /// RunWorkerAsync on a busy worker throws.
        /// </summary>
        private BackgroundWorker worker;
        /// <summary>
        /// Once countInstalledSucc plus countInstalledFail equals requiredToInstall.Count,
        /// SetupAsync treats the installation phase as finished and shows the final result.
        /// </summary>
        public static int countInstalledSucc = 0;
        public static int countInstalledFail = 0;
        /// <summary>
        /// Display names of the current download and the current installation, used in the progress
        /// label texts.
        /// </summary>
        public static string Downloading = "";
        public static string Installing = "";
        /// <summary>
        /// Average bytes per second of the current download since its first progress event. After
        /// the measurement download, CheckNetworking converts the last value into the reported
        /// speed.
        /// </summary>
        public static double BytesPerSecond = 0;
        public static double _SpeedDownload = 0;
        /// <summary>
        /// Set when the first requirement's product is found to need installing. From then on,
        /// every later requirement except the VPN entry is queued even if its version is current.
        /// </summary>
        public static bool forceReinstallRequired = false;
        /// <summary>
        /// Index 0 is the hardware summary, 1 the network summary and 2 the software summary,
        /// mirroring the top tree nodes. The AfterSelect handler and the final weight loops index
        /// this list by node index, so the order of the Insert calls matters.
        /// </summary>
        public static List<string> SummaryDiag = new List<string>();
        /// <summary>
        /// Every item the check pass found to need installing. Its count is the denominator of the
        /// install percentage and the target for the success and failure counters.
        /// </summary>
        public static List<SetupInfo> requiredToInstall = new List<SetupInfo>();
        /// <summary>
        /// Holds at most one entry: the installation currently running. SetupAsync waits until it
        /// is empty, adds its own item, and clears it once the product is verified or given up.
        /// </summary>
        public static List<SetupInfo> preparedToInstall = new List<SetupInfo>();
        /// <summary>
        /// Same items in the same order as requiredToInstall. Each finished package download makes
        /// SetupAsync remove the head of this list and install it.
        /// </summary>
        public static List<SetupInfo> queueToInstall = new List<SetupInfo>();
        /// <summary>
        /// Order values 0, 1 and 2 are each item's child-node index under tree node 2 and its slot
        /// in the report. Removals in button1_Click renumber the surviving item to keep this true.
        /// For the msi item, the Args text is not used: SetupAsync builds the msiexec arguments
        /// itself.
        /// </summary>
        public static List<SetupInfo> Requirements = new List<SetupInfo>
        {
            new SetupInfo("CitrixWorkspace", "Citrix Workspace", "Citrix Workspace 2203", "22.3.5000.5107",
                          "https://remote.obmeno.ru/download/citrix-workspace-app.zip",
                          "cwa-install-bootstrap.exe",
                          $"{Environment.SystemDirectory}\\WindowsPowerShell\\v1.0\\powershell.exe -noprofile -executionpolicy bypass -file {Environment.GetEnvironmentVariable("Temp")}\\cwa-installer.ps1",
                          "citrix-workspace-app.zip",
                          "cwa-install-bootstrap.exe", "exe", 0,
                          new string[]{
                              "citrix-workspace-app.zip", "ReceiverCleanupUtility.exe",
                              "CitrixWorkspaceApp_setup.exe", "cwa-installer.ps1",
                              "cwa-install-bootstrap.exe"
                          }),
            new SetupInfo("CitrixHdxRtme", "Citrix HDX RealTime Media Engine", "Citrix HDX RealTime Media Engine 2.9.700", "2.9.700.3000",
                          "https://remote.obmeno.ru/download/HDXRealTimeMediaEngineForWindows.zip",
                          "HDX_RealTime_Media_Engine_2.9.700_for_Windows.msi", "/i {0} /quiet /qn /norestart ALLUSERS = 1", "HDXRealTimeMediaEngineForWindows.zip",
                          "HDX_RealTime_Media_Engine_2.9.700_for_Windows.msi", "msi", 1,
                          new string[]{"HDXRealTimeMediaEngineForWindows.zip", "HDX_RealTime_Media_Engine_2.9.700_for_Windows.msi"}
                          ),
            new SetupInfo("CiscoAnyConnect", "Cisco AnyConnect", "Cisco AnyConnect Secure Mobility Client", "4.10.08029", "https://remote.obmeno.ru/download/cisco-any-connect.zip",
                          "cac-install-bootstrap.exe", $"{Environment.SystemDirectory}\\WindowsPowerShell\\v1.0\\powershell.exe -noprofile -executionpolicy bypass -file {Environment.GetEnvironmentVariable("Temp")}\\cac-installer.ps1",
                          "cisco-any-connect.zip", "cac-install-bootstrap.exe", "exe", 2,
                          new string[]{
                              "cisco-any-connect.zip", "class2root.crt", "WinCAG2.crt",
                              "cp_obmeno_inside_3.xml", "anyconnect-win-4.10.08029-core-vpn-predeploy-k9.msi",
                              "cac-installer.ps1", "cac-install-bootstrap.exe"
                        })
        };
        /// <summary>
        /// Created when the type is initialised with Requirements.Count, which is 3 at that point,
        /// before button1_Click removes any requirement.
        /// </summary>
        public static Report ReportDiag = new Report(Requirements.Count, System.Environment.MachineName, System.Environment.UserName);
        /// <summary>
        /// Completion source for the download in progress. SpeedMeasurement and SoftwarePackage
        /// replace it before starting a download, the matching completion handler completes it, and
        /// startDownload awaits it.
        /// </summary>
        private System.Threading.Tasks.TaskCompletionSource<bool> _tcs;
        /// <summary>
        /// Log file in the temp folder. The StreamWriter path constructor overwrites the file on
        /// every start; log flushes after each line, and the exit paths close it.
        /// </summary>
        public static StreamWriter Writer = new StreamWriter(Path.Combine(Path.GetTempPath(), "byod-compatibility-wizard.log"));
        /// <summary>
        /// Package downloaded only to time throughput. It is saved to the temp folder under
        /// SourceName and deleted again in CheckNetworking; it is never installed.
        /// </summary>
        public static SetupInfo DataForDownloadSpeedMeasurementOnly = new SetupInfo("SpeedMeasurement", "Измерение скорости загрузки", "Измерение скорости загрузки", "0.2",
                                                                "https://remote.obmeno.ru/download/byod-speed-meter-do-not-delete.zip",
                                                            "Download Speed Measurement", "",
                                                            "byod-speed-meter-do-not-delete.zip",
                                                            "byod-speed-meter.tmp", "tmp", 0, new string[] { "byod-speed-meter-do-not-delete.zip" });

        /// <summary>
        /// Start time of the current download; the default value means no progress event has
        /// arrived yet. Both completion handlers reset it, so each download is timed from its own
        /// first event.
        /// </summary>
        public static DateTime datetimeStartDownloading;

        /// <summary>
        /// Builds the first page only while Stage is 0: the intro text, the list of two connection
        /// modes and the initial state of the Next button. The worker and tree handlers are wired
        /// in every case.
        /// </summary>
        public Form1()
        {
            InitializeComponent();
            if (Stage == 0)
            {
                Text = String.Format("Мастер настройки удаленной работы в ПАО \"PELTEMEX\" v{0}", Application.ProductVersion);
                label1.Text = StateMessage[Stage];
                label1.Visible = true;
                label1.BringToFront();
                label1.Font = new System.Drawing.Font("Calibri", 12.0f);
                label2.Visible = false;
                label3.Visible = false;
                progressBar1.Visible = false;
                progressBar2.Visible = false;
                treeViewDiag.Visible = false;
                // The tree uses imageList1. The checks set image 0 while a check is running, 1
                // when it passes and 2 when it fails.
                treeViewDiag.ImageList = imageList1;
                _SpeedDownload = 0;
                // The keys are what setRemoteWorkConfig copies into the report and what
                // button1_Click compares to decide which requirements to drop. The first mode is
                // checked by default, so Next starts enabled.
                KeyValuePair<string, string> ctx = new KeyValuePair<string, string>("CitrixWorkspace", "Виртуальное рабочее место VDI (Citrix WorkSpace)");
                KeyValuePair<string, string> vpn = new KeyValuePair<string, string>("CiscoAnyConnect", "Удаленное подключение     VPN (Cisco AnyConnect)");
                checkedListBox1.Items.Add(ctx, true);
                checkedListBox1.Items.Add(vpn, false);
                checkedListBox1.DisplayMember = "Value";
                checkedListBox1.ValueMember = "Key";
                button1.Enabled = setRemoteWorkConfig(checkedListBox1, ReportDiag);
            }
            worker = new BackgroundWorker();
            worker.WorkerReportsProgress = true;
            worker.WorkerSupportsCancellation = true;
            worker.DoWork += new DoWorkEventHandler(worker_DoWork);
            worker.ProgressChanged += new ProgressChangedEventHandler(worker_ProgressChanged);
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);
            treeViewDiag.BeforeSelect += new TreeViewCancelEventHandler(treeViewDiagBeforeSelect);
            treeViewDiag.BeforeExpand += new TreeViewCancelEventHandler(treeViewDiagBeforeExpand);
        }
        /// <summary>
        /// Copies the keys of the checked items into a four-slot array, drops the unused empty
        /// slots and stores the result in the report. Returns true when at least one mode is
        /// checked. For example, with only the second item checked the result is a single VPN key
        /// and true; with none checked it is an empty array and false, which disables Next. More
        /// than four checked items would overflow the array.
        /// </summary>
        public bool setRemoteWorkConfig(CheckedListBox clb, Report rpt)
        {
            clb.ClearSelected();
            string[] modes = new string[] { "", "", "", "" };
            for (int i = 0; i < clb.CheckedItems.Count; i++)
            {
                modes[i] = ((KeyValuePair<string, string>)clb.CheckedItems[i]).Key;
            }
            rpt.RemoteConnectionModes = Array.FindAll<string>(modes, element => !element.Equals(""));
            return rpt.RemoteConnectionModes.Length != 0;
        }
        /// <summary>
        /// Renders text to a new bitmap, black on white with the default control font unless
        /// overridden. The size comes from MeasureString on a throwaway 1x1 bitmap. minSize can
        /// only enlarge each dimension: a measured 300x40 with a minimum of 200x100 becomes
        /// 300x100. The caller owns and disposes the returned image.
        /// </summary>
        public static Image DrawText(String text,
                                     Font fontOptional = null,
                                     Color? textColorOptional = null,
                                     Color? backColorOptional = null,
                                     Size? minSizeOptional = null)
        {
            Font font = Control.DefaultFont;
            if (fontOptional != null)
            {
                font = fontOptional;
            }
            Color textColor = Color.Black;
            if (textColorOptional != null)
            {
                textColor = (Color)textColorOptional;
            }
            Color backColor = Color.White;
            if (backColorOptional != null)
            {
                backColor = (Color)backColorOptional;
            }
            Size minSize = Size.Empty;
            if (minSizeOptional != null)
            {
                minSize = (Size)minSizeOptional;
            }
            SizeF stringSize = new SizeF();
            using (Image img = new Bitmap(1, 1))
            using (Graphics drawing = Graphics.FromImage(img))
            {
                stringSize = drawing.MeasureString(text, font);
                if (!minSize.IsEmpty)
                {
                    stringSize.Width = stringSize.Width > minSize.Width ? stringSize.Width : minSize.Width;
                    stringSize.Height = stringSize.Height > minSize.Height ? stringSize.Height : minSize.Height;
                }
            }
            // The float size is truncated to whole pixels, so a measured width of 301.7 becomes
            // 301.
            Image image = new Bitmap((int)stringSize.Width, (int)stringSize.Height);
            using (var graph = Graphics.FromImage(image))
            {
                graph.Clear(backColor);
                using (System.Drawing.Brush fontBrush = new SolidBrush(textColor))
                {
                    graph.DrawString(text, font, fontBrush, 0, 0);
                    graph.Save();
                }
            }
            return image;
        }

        /// <summary>
        /// Attaches a JPEG comment by round-tripping through the WPF codecs. It saves to JPEG in
        /// memory, decodes, replaces the comment, re-encodes the first frame and loads the result
        /// back as a GDI+ image. The input image is disposed, so callers must only use the returned
        /// one.
        /// </summary>
        public static Image SetImageComment(Image image, string comment)
        {
                using (var ms = new MemoryStream())
                {
                    image.Save(ms, ImageFormat.Jpeg);

                    ms.Position = 0;
                    var decoder = new JpegBitmapDecoder(ms, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);

                    // The decoded metadata can be null, in which case a fresh JPEG metadata
                    // container receives the comment instead.
                    var metadata = decoder.Metadata == null ? new BitmapMetadata("jpg") : decoder.Metadata;
                    metadata.Comment = comment;

                    var oldFrame = decoder.Frames[0];
                    var encoder = new JpegBitmapEncoder();
                    // Re-encodes the first frame with its own thumbnail and colour contexts but
                    // the changed metadata, so only the comment differs from the decoded frame.
                    encoder.Frames.Add(BitmapFrame.Create(oldFrame, oldFrame.Thumbnail, metadata, oldFrame.ColorContexts));

                    // Not placed in a using block because Image.FromStream needs its stream to
                    // stay open for as long as the image is used.
                    var outputStream = new MemoryStream();
                    encoder.Save(outputStream);

                    outputStream.Position = 0;
                    image.Dispose();
                    image = null;

                    return Image.FromStream(outputStream);
                }
            
        }
        /// <summary>
        /// Writes a timestamped line to the console and to the log file. Flushing after each line
        /// keeps the file complete if the process ends abruptly. The null check covers a writer
        /// that was never created.
        /// </summary>
        private static void log(String text)
        {
            Console.WriteLine("[" + DateTime.Now + "]: " + text);
            if (Writer != null)
            {
                Writer.WriteLine("[" + DateTime.Now + "]: " + text);
                Writer.Flush();
            }
        }
        /// <summary>
        /// Both BeforeExpand and BeforeSelect only log the child count of the node; any exception
        /// is logged rather than thrown into the tree control.
        /// </summary>
        private void treeViewDiagBeforeExpand(Object sender, TreeViewCancelEventArgs e)
        {
            try
            {
                log($"treeview before expand {e.Node.Nodes.Count}");
            }
            catch (Exception ex)
            {
                log("[error]: treeviewBeforeExpand - " + ex.Message);
            }
        }
        private void treeViewDiagBeforeSelect(Object sender, TreeViewCancelEventArgs e)
        {
            try
            {
                log($"treeview before select {e.Node.Nodes.Count}");
            }
            catch (Exception ex)
            {
                log("[error]: treeviewBeforeSelect - " + ex.Message);
            }
        }
        /// <summary>
        /// Runs on a pool thread, so InvokeRequired is true and the progress update moves to the UI
        /// thread. The percentage uses integer division before conversion: 3 required and 1
        /// installed gives 100*1/3 = 33, shown as "33%". Zero required shows 100.
        /// </summary>
        private void worker_DoWork(Object sender, DoWorkEventArgs e)
        {
            if (InvokeRequired)
            {
                Invoke(new Action(() =>
                {
                    log($"worker_DoWork with invoke - required to install {requiredToInstall.Count().ToString()}, installed {countInstalledSucc.ToString()}");
                    progressBar2.Visible = true;
                    label3.Visible = true;
                    int total = requiredToInstall.Count();
                    double progress = total == 0 ? 100 : 100 * countInstalledSucc / total;
                    progressBar2.Value = (int)progress;
                    label3.Text = "Установка " + Installing + " ... " + Math.Truncate(progress).ToString() + "%";
                }));
            }
        }
        /// <summary>
        /// Moves the reported percentage into the install progress bar, going through Invoke only
        /// when called off the UI thread.
        /// </summary>
        private void worker_ProgressChanged(Object sender, ProgressChangedEventArgs e)
        {
            if (InvokeRequired)
            {
                Invoke(new Action(() =>
                {
                    progressBar2.Value = e.ProgressPercentage;
                }));
            }
            else
            {
                progressBar2.Value = e.ProgressPercentage;
            }
        }
        /// <summary>
        /// When called off the UI thread, logs the counters and keeps the install progress label
        /// and bar visible after each worker run.
        /// </summary>
        private void worker_RunWorkerCompleted(Object sender, RunWorkerCompletedEventArgs e)
        {
            if (InvokeRequired)
            {
                Invoke(new Action(() =>
                {
                    log($"runWorkerCompleted with invoke - required to install {requiredToInstall.Count().ToString()}, installed {countInstalledSucc.ToString()}");
                    progressBar2.Visible = true;
                    label3.Visible = true;
                }));
            }
        }
        /// <summary>
        /// Stage machine behind the Next button. Stage 0 runs the three checks in order and then
        /// either offers installation (Stage 1) or jumps straight to Stage 2. Stage 1 installs,
        /// Stage 2 saves the report and Stage 3 exits. Because this is an async event handler, code
        /// after each await runs back on the UI thread.
        /// </summary>
        public async void button1_Click(Object sender, EventArgs e)
        {
            if (Stage == 0)
            {
                label1.Font = new System.Drawing.Font("Calibri", 10.0f);
                label1.Padding = new Padding(8, 0, 0, 0);
                label1.Text = "";
                label1.SendToBack();
                label1.Visible = false;
                button1.Enabled = false;
                treeViewDiag.Visible = true;
                groupBox1.Visible = false;
                int winVer = 0;
                // Reads the OS version through WMI and takes its first dotted part as the major
                // number. "6.1.7601" gives 6, which is below 10 and swaps the first requirement to
                // the older package with its own archive and file list. "10.0.19045" gives 10 and
                // keeps the default package.
                var cuttedVersion = new ManagementObjectSearcher("SELECT * FROM Win32_OperatingSystem").Get()
                     .OfType<ManagementObject>().Select(x => x.GetPropertyValue("Version"))
                     .First().ToString().Split('.');
                winVer = int.Parse(cuttedVersion[0]);
                if (winVer < 10) {
                    SetupInfo citrixInfo = Requirements.ElementAt(0);
                    citrixInfo.DisplayName = "Citrix Workspace 1912";
                    citrixInfo.Version = "19.12.3000.6";
                    citrixInfo.Url = "https://remote.obmeno.ru/download/citrix-workspace-aw7.zip";
                    citrixInfo.Files = new string[] {
                              "citrix-workspace-aw7.zip", "ReceiverCleanupUtility.exe",
                              "CitrixWorkspaceApp_setup.exe", "cwa-installer.ps1",
                              "cwa-install-bootstrap.exe"
                    };
                    citrixInfo.SourceName = "citrix-workspace-aw7.zip";
                    // The changed entry is assigned back into the list so that Requirements holds
                    // the new name, version, URL and file set.
                    Requirements[0] = citrixInfo;
                }

                // Reached with exactly one mode, since Next is enabled only when at least one is
                // checked; with two modes nothing is removed. VPN only: index 1 is removed before
                // index 0 so that index 0 still refers to the first entry. The surviving VPN item
                // is then renumbered to Order 0, because Order is its tree child index and report
                // slot. Otherwise only the VPN entry at index 2 is removed.
                if (ReportDiag.RemoteConnectionModes.Length < 2)
                {
                    if (ReportDiag.RemoteConnectionModes[0] == "CiscoAnyConnect")
                    {
                        Requirements.RemoveAt(1);
                        Requirements.RemoveAt(0);
                        SetupInfo info = Requirements.ElementAt(0);
                        info.Order = 0;
                        Requirements[0] = info;
                        log("Citrix components do not required..");
                    }
                    else
                    {
                        Requirements.RemoveAt(2);
                        log("Cisco AnyConnect component do not required..");
                    }
                }
                // Task.Run with an async lambda unwraps the inner task, so each await waits for
                // the whole check. The checks run on pool threads, which is why they wrap UI work
                // in Invoke. They must run in this order: hardware creates node 0, network node 1
                // and software node 2, and SummaryDiag indexes follow the same order.
                await Task.Run(() => 
                    checkSystemSettings(treeViewDiag)
                );
                await Task.Run(() =>
                    CheckNetworking(treeViewDiag)
                );
                await Task.Run(() =>
                    InstallationAsync(Requirements, treeViewDiag, true)
                );
                // No installation has run yet, so the counts are equal only when nothing needs
                // installing (0 == 0). The two increments skip Stage 1 and land on Stage 2, the
                // report step.
                if (requiredToInstall.Count() == countInstalledSucc)
                {
                    log($"installation - required to install {requiredToInstall.Count()}, installed {countInstalledSucc}");
                    Stage++;
                    Stage++;
                    button1.Text = "Сохранить отчет";
                    button1.Visible = true;
                    button2.Text = "Завершить";
                    button2.Visible = true;
                    label4.Visible = true;
                    label4.Text = "Отчет будет сохранен на рабочий стол в виде report_<дата>_<время>.jpg";
                }
                else
                {
                    // Something needs installing. The install prompt is inserted at SummaryDiag
                    // index 2 and shown, Next becomes the install button and the skip button
                    // appears, and Stage becomes 1.
                    label1.BringToFront();
                    SummaryDiag.Insert(2, StateMessage[(int)enumMessages.InstallationRequired]);
                    label1.Visible = true;
                    label1.Text = SummaryDiag[2];
                    button1.Enabled = true;
                    button1.Text = "Установить";
                    button2.Visible = true;
                    Stage++;
                }
            }
            else if (Stage == 1)
            {
                // Runs the download pass with checkOnly false; the await ends once every download
                // has finished. Installation goes on in SetupAsync. button1 stays disabled until
                // SetupAsync has counted every queued item as a success or a failure, so the
                // report cannot be saved while installation is still running.
                label1.Text = "";
                label1.SendToBack();
                label1.Visible = false;
                button1.Enabled = false;
                button2.Text = "Завершить";
                button2.Visible = true;
                await Task.Run(() =>
                    InstallationAsync(Requirements, treeViewDiag, false)
                );
                button1.Visible = true;
                label4.Visible = true;
                label4.Text = "Отчет будет сохранен на Рабочий Стол в виде byod_<дата>_<время>.jpg";
                Stage++;
            }
            else if (Stage == 2)
            {
                // Saves the report. The serialized report is passed through Randomizer.Encrypt,
                // and that text becomes the JPEG comment. The visible picture is the Briefly
                // summary drawn in Consolas 12. The file name carries the timestamp as
                // yyyyMMdd_HHmmss_ffff (date, time, then four digits of fractional seconds), and
                // the file goes to the desktop.
                button1.Enabled = false;
                button2.Visible = false;
                ReportDiag.Timestamp = DateTime.Now;
                String json = ReportDiag.Serialize();
                String encryptXml = Randomizer.Encrypt(json);
                String decryptXml = Randomizer.Decrypt(encryptXml);
                String briefString = ReportDiag.Briefly(SummaryDiag);
                Font reportFont = new Font("Consolas", 12.0f);
                Image image = Form1.SetImageComment(DrawText(briefString, reportFont), encryptXml);
                String reportName = "byod_report_" + ReportDiag.Timestamp.ToString("yyyyMMdd_HHmmss_ffff") + ".jpg";
                String reportPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), reportName);
                image.Save(reportPath, ImageFormat.Jpeg);
                log($"report saved as {reportPath}");
                image.Dispose();
                button1.Text = "Завершить";
                button1.Visible = true;
                button1.Enabled = true;
                label4.Text = "Отчет \"" + reportName + "\" сохранен на Рабочий Стол.\nОтправьте его в службу поддержки по e-mail.";
                Stage++;
            }
            else if (Stage == 3)
            {
                // Final stage: flushes and closes the log, disposes the worker and ends the
                // application.
                Stage++;
                log("done all works - stage 3");
                Writer.Flush();
                Writer.Close();
                worker.Dispose();
                Application.Exit();
                Close();
            }
        }
        /// <summary>
        /// Progress events arrive on WebClient's context, so the work is queued to the UI thread
        /// with BeginInvoke. The first event only records the start time, shows the bar and zeroes
        /// the rate. Later events average bytes over elapsed time: 5,242,880 bytes after 4 s gives
        /// 1,310,720 B/s, and 1,310,720 × 8.38861 / 1,048,576 is shown as "10.49". Zero elapsed
        /// seconds are skipped to avoid dividing by zero.
        /// </summary>
        private void client_DownloadProgressChanged(Object sender, DownloadProgressChangedEventArgs e)
        {
            BeginInvoke((MethodInvoker)delegate
            {
                if (datetimeStartDownloading == default(DateTime))
                {
                    datetimeStartDownloading = DateTime.Now;
                    label2.Visible = true;
                    progressBar1.Visible = true;
                    BytesPerSecond = 0;
                }
                else
                {
                    TimeSpan timespan = DateTime.Now - datetimeStartDownloading;
                    if (timespan.TotalSeconds > 0)
                    {
                        BytesPerSecond = e.BytesReceived / timespan.TotalSeconds;
                        String spd = (BytesPerSecond * 8.38861 / (1024 * 1024)).ToString("F2");
                        label2.Text = Downloading + " ... " + e.ProgressPercentage.ToString() + "% [ " + spd + "Мбит\\с ]";
                        progressBar1.Value = e.ProgressPercentage;
                    }
                }
            });
        }
        /// <summary>
        /// Hardware check. It adds tree node 0 and one child each for CPU, RAM, OS and USB audio,
        /// and records each value in ReportDiag. Every failure is collected in incompatibles, keyed
        /// by its message enum, with the value to print. At the end it inserts the combined summary
        /// at SummaryDiag index 0 and collapses node 0 with a one-line result. The delays only pace
        /// how the tree fills in.
        /// </summary>
        public async Task checkSystemSettings(TreeView tv)
        {
            IDictionary<enumMessages, string> incompatibles = new Dictionary<enumMessages, string>();
            UInt64 Build = 0;
            if (InvokeRequired)
            {
                Invoke(new Action(() =>
                {
                    TreeNode node0 = new TreeNode() { Text = "Совместимость оборудования", ImageIndex = 0, SelectedImageIndex = 0 };
                    tv.Nodes.Add(node0);
                    label3.Text = "Выясняем системные характеристики...";
                    progressBar2.Style = ProgressBarStyle.Marquee;
                    label3.Visible = true;
                    progressBar2.Visible = true;
                }));
            }
            // Caption and Version come from separate WMI queries; First throws if WMI returns no
            // operating system object.
            string cuttedName = (String)new ManagementObjectSearcher("SELECT * FROM Win32_OperatingSystem").Get()
                .OfType<ManagementObject>().Select(x => x.GetPropertyValue("Caption"))
                .First();

            string version = (String)new ManagementObjectSearcher("SELECT * FROM Win32_OperatingSystem").Get()
                .OfType<ManagementObject>().Select(x => x.GetPropertyValue("Version"))
                .First();

            bool is64bit = Environment.Is64BitOperatingSystem;
            string[] cuttedVersion = version.Split('.');
            try
            {
                // The build is the third dotted part of the version. Fewer than three parts, or a
                // non-numeric part, gives 0, which then fails the OS check.
                Build = ulong.Parse(cuttedVersion.Length < 3 || cuttedVersion[2] == null ? "0" : cuttedVersion[2]);
            }
            catch (FormatException) { Build = 0; }
            uint coreCount = 0;
            foreach (var item in new System.Management.ManagementObjectSearcher("Select * from Win32_Processor").Get())
            {
                coreCount += uint.Parse(item["NumberOfCores"].ToString());
            }
            // Status 2 marks failure and 1 a pass. 4 cores is not below 4, so it passes and the
            // text reads "CPU - 4 ядра". The switch picks the Russian plural form: 1 gives "ядро",
            // 2 to 4 give "ядра", anything else "ядер".
            int CoreStatus = coreCount < minCPUCores ? 2 : 1;
            string TextCPU = string.Format("CPU - {0} {1}", coreCount, coreCount switch { 1 => "ядро", uint n when (n >= 2 && n <= 4) => "ядра", _ => "ядер" });
            ReportDiag.CPUCores = coreCount;
            await Task.Delay(934);
            if (InvokeRequired)
            {
                Invoke(new Action(() =>
                {
                    TreeNode node1 = new TreeNode() { Text = TextCPU, ImageIndex = CoreStatus, SelectedImageIndex = CoreStatus };
                    tv.Nodes[0].Nodes.Add(node1);
                    tv.Nodes[0].Expand();
                }));
            }
            if (coreCount < minCPUCores)
            {
                incompatibles[enumMessages.IncompatibleCPU] = coreCount.ToString();
            }
            // Total physical memory in bytes. The text truncates decimal gigabytes: 8,589,934,592
            // bytes is 8.59, shown as "8Гб". A machine reporting 3,999,000,000 bytes fails and
            // shows "3".
            ulong ram = new ComputerInfo().TotalPhysicalMemory;
            ReportDiag.RAM = ram;
            int RamStatus = ram < minRAMSize ? 2 : 1;
            String TextRAM = "RAM - " + Math.Truncate((decimal)ram / 1000000000).ToString() + "Гб";
            await Task.Delay(634);
            if (InvokeRequired)
            {
                Invoke(new Action(() =>
                {
                    TreeNode node2 = new TreeNode() { Text = TextRAM, ImageIndex = RamStatus, SelectedImageIndex = RamStatus };
                    tv.Nodes[0].Nodes.Add(node2);
                }));
            }
            if (ram < minRAMSize)
            {
                incompatibles[enumMessages.IncompatibleRAM] = Math.Truncate((decimal)ram / 1000000000).ToString();
            }
            // Compares the build parsed above with minOSBuild (10240); ReportDiag.OS keeps the
            // caption with the full version in brackets.
            int OsStatus = Build < minOSBuild ? 2 : 1;
            ReportDiag.OS = String.Format("{0} [{1}]", cuttedName, version);
            String TextOS = "ОС - " + ReportDiag.OS;
            String TextOSShort = String.Format("ОС - Windows {0}", version);
            await Task.Delay(334);
            if (InvokeRequired)
            {
                Invoke(new Action(() =>
                {
                    TreeNode node3 = new TreeNode() { Text = TextOS, ImageIndex = OsStatus, SelectedImageIndex = OsStatus };
                    tv.Nodes[0].Nodes.Add(node3);
                }));
            }
            if (Build < minOSBuild)
            {
                incompatibles[enumMessages.IncompatibleOS] = ReportDiag.OS;
            }
            // Looks for devices handled by the usbaudio driver; only the first device found is
            // checked. The helpers' "-" result is what the code below treats as a missing input or
            // output side.
            String query = "SELECT * FROM Win32_PnPEntity WHERE Service='usbaudio'";
            List<String> devices = new List<String>();
            foreach (var item in new ManagementObjectSearcher(query).Get())
            {
                devices.Add(item["Name"].ToString());
                log("found USB audio device: " + item["Name"].ToString());
            }
            String inputAudio = devices.Count > 0 ? Win32.GetAudioDeviceConnectedInput(devices[0], Writer) : "-";
            String outputAudio = devices.Count > 0 ? Win32.GetAudioDeviceConnectedOutput(devices[0], Writer) : "-";
            // Fails when either side is "-". With no device at all both sides are "-", so the
            // report shows the headset as not detected.
            int usbAudioStatus = (inputAudio == "-" || outputAudio == "-") ? 2 : 1;
            ReportDiag.UsbAudio = devices.Count > 0 ? (devices[0] + ": Вход - " + inputAudio + ", Выход - " + outputAudio) : "USB гарнитура не обнаружена";
            String TextUsbAudioStatus = "Звук - " + ReportDiag.UsbAudio;
            String TextUsbAudioStatusShort = "Звук - " + (devices.Count > 0 ? devices[0] : "USB гарнитура не обнаружена");
            if (InvokeRequired)
            {
                Invoke(new Action(() =>
                {
                    TreeNode nodeStateUsbAudio = new TreeNode() { Text = TextUsbAudioStatus, ImageIndex = usbAudioStatus, SelectedImageIndex = usbAudioStatus };
                    tv.Nodes[0].Nodes.Add(nodeStateUsbAudio);
                }));
            }
            // Picks the audio detail text by which side is missing: both, only the microphone, or
            // only the headphones.
            if (usbAudioStatus == 2)
            {
                if (inputAudio == "-" && outputAudio == "-")
                {
                    incompatibles[enumMessages.IncompatibleUsbAudio] = "микрофон и наушники не обнаружены";
                }
                else
                if (inputAudio == "-" && outputAudio != "-")
                {
                    incompatibles[enumMessages.IncompatibleUsbAudio] = "микрофон не обнаружен";
                }
                else
                if (inputAudio != "-" && outputAudio == "-")
                {
                    incompatibles[enumMessages.IncompatibleUsbAudio] = "наушники не обнаружены";
                }
            }
            // Any entry fails node 0, including an audio problem on its own.
            int StatusSystem = incompatibles.Count > 0 ? 2 : 1;
            await Task.Delay(1234);
            if (InvokeRequired)
            {
                Invoke(new Action(() =>
                {
                    label3.Visible = false;
                    progressBar2.Visible = false;
                    // The message index is the sum of the enum values of the CPU, RAM and OS
                    // entries present, which selects one of StateMessage entries 1 to 7. If only
                    // audio failed, the sum is 0 and entry 16 is used without the headset
                    // sentence, since the audio detail line already appears in {1}. Otherwise a
                    // failed audio check appends the "headset also not found" sentence as {0}.
                    int messageIndex = 0;
                    if (incompatibles.Count == 0)
                    {
                        SummaryDiag.Insert(0, StateMessage[(int)enumMessages.CompatibleSystem]);
                    }
                    else
                    {
                        // One detail line per failed category, in the order CPU, RAM, OS, audio,
                        // each showing the measured value against its limit; for RAM that is "(<
                        // 4)".
                        String details = String.Format("{0}{1}{2}{3}",
                                                incompatibles.ContainsKey(enumMessages.IncompatibleCPU) ? String.Format("\n   - максимальное доступное количество ядер CPU - {0} (< {1})", incompatibles[enumMessages.IncompatibleCPU], minCPUCores) : "",
                                                incompatibles.ContainsKey(enumMessages.IncompatibleRAM) ? "\n   - oбъем оперативной памяти, ГБ - " + incompatibles[enumMessages.IncompatibleRAM] + " (< " + Math.Truncate((decimal)minRAMSize / 1000000000).ToString() + ")" : "",
                                                incompatibles.ContainsKey(enumMessages.IncompatibleOS) ? String.Format("\n   - ОС {0} (< Windows 10 [10.0.{1}])", incompatibles[enumMessages.IncompatibleOS], minOSBuild) : "",
                                                incompatibles.ContainsKey(enumMessages.IncompatibleUsbAudio) ? "\n   - Звук - " + incompatibles[enumMessages.IncompatibleUsbAudio] : "");
                        messageIndex = ((incompatibles.ContainsKey(enumMessages.IncompatibleCPU) ? (int)enumMessages.IncompatibleCPU : 0) + (incompatibles.ContainsKey(enumMessages.IncompatibleRAM) ? (int)enumMessages.IncompatibleRAM : 0) + (incompatibles.ContainsKey(enumMessages.IncompatibleOS) ? (int)enumMessages.IncompatibleOS : 0));
                        String messageExtension = incompatibles.ContainsKey(enumMessages.IncompatibleUsbAudio) ? StateMessage[(int)enumMessages.IncompatibleUsbAudio] : "";
                        if (messageIndex == 0) messageIndex = 16;
                        if (messageIndex == 16) messageExtension = "";
                        String summary = String.Format(StateMessage[messageIndex], messageExtension, details);
                        SummaryDiag.Insert(0, summary);
                    }
                    // After the children are filled in, the parent node takes the overall icon and
                    // a single-line summary joining the short texts of all four checks.
                    tv.Nodes[0].ImageIndex = StatusSystem;
                    tv.Nodes[0].SelectedImageIndex = StatusSystem;
                    tv.Nodes[0].Collapse();
                    String mess = "Оборудование " + (StatusSystem > 1 ? "не" : "") + " в норме:";
                    tv.Nodes[0].Text = mess + " " + TextCPU + ", " + TextRAM + ", " + TextOSShort + ", " + TextUsbAudioStatusShort;
                }));
            }
        }
        /// <summary>
        /// Network check. It adds tree node 1, resolves the reference host, gets the public IP,
        /// runs a 32-packet ping series and times the measurement download. It fills ReportDiag's
        /// network fields and inserts the network summary at SummaryDiag index 1. If DNS resolution
        /// fails, it only records that failure.
        /// </summary>
        public async Task CheckNetworking(TreeView tv)
        {
            if (InvokeRequired)
            {
                Invoke(new Action(() =>
                {
                    TreeNode node2 = new TreeNode() { Text = "Диагностика сети", ImageIndex = 0, SelectedImageIndex = 0 };
                    tv.Nodes.Add(node2);
                    label3.Text = "Тестируем целостность и качество сети...";
                    label3.Visible = true;
                    progressBar2.Visible = true;
                    progressBar2.Style = ProgressBarStyle.Marquee;
                }));
            }
            string resolvedIP = null;
            try
            {
                // Takes the first resolved address. An exception or an empty address list leaves
                // resolvedIP null and leads to the DNS failure branch.
                resolvedIP = System.Net.Dns.GetHostEntry(hostReference).AddressList.ToArray().ElementAt(0).ToString();
                log("dns resolving: " + hostReference + " - " + resolvedIP);
            }
            catch (Exception exc)
            {
                log("[error]: dns resolving " + hostReference + " - " + exc.Message);
            }
            // DNS failure: node 1 is marked failed with a single explanatory child, and the DNS
            // message goes to SummaryDiag index 1. No ping or speed test runs, so the network
            // values in ReportDiag are not set by this method.
            if (resolvedIP == null)
            {
                if (InvokeRequired)
                {
                    Invoke(new Action(() =>
                    {
                        label2.Visible = false;
                        label3.Visible = false;
                        progressBar2.Visible = false;
                        tv.Nodes[1].ImageIndex = 2;
                        tv.Nodes[1].SelectedImageIndex = 2;
                        tv.Nodes[1].Text = "Проблемы с сетью - не определяется IP-адрес узла диагностики";
                        TreeNode node1 = new TreeNode() { Text = "не определяется IP-адрес узла диагностики", ImageIndex = 2, SelectedImageIndex = 2 };
                        tv.Nodes[1].Nodes.Add(node1);
                        tv.Nodes[1].Expand();
                        SummaryDiag.Insert(1, StateMessage[(int)enumMessages.NetworkDnsError]);
                    }));
                }
                await Task.Delay(1234);
                if (InvokeRequired)
                {
                    Invoke(new Action(() =>
                    {
                        tv.Nodes[1].Collapse();
                    }));
                }
            }
            else
            {
                log("check network environment");
                // Asks a public IP echo service for the external address; any failure stores "?"
                // instead.
                await Task.Run(() =>
                {
                    try
                    {
                        var wc = new WebClient();
                        ReportDiag.IPAddress = wc.DownloadString("http://ipinfo.io/ip");
                    }
                    catch (Exception exc)
                    {
                        log("[error]: network environment checking: " + exc.Message);
                        ReportDiag.IPAddress = "?";
                    }
                });
                log("ping start");
                // Runs a 32-packet ping series to the diagnostic host on a pool thread. The reply
                // provides the sent, failed and successful counts and the RTT statistics used
                // below.
                ObmenoSystemNetUtilsPing.PingSeriesReply reply = await Task.Run(() =>
                    ObmenoSystemNetUtilsPing.Execute("pki.obmeno.ru", 32)
                );
                log("ping done");
                // Loss percentage from failures over packets sent. If nothing was sent, loss is
                // treated as 100 so the check fails: for example, 32 sent and 0 failed gives 0,
                // while 0 sent gives 100.
                var lost = reply.Times > 0 ? (double)(reply.Failure * 100 / reply.Times) : 100;
                ReportDiag.PacketLost = lost;
                ReportDiag.Jitter = reply.Jitter;
                ReportDiag.RttAvg = reply.RttAvg;
                ReportDiag.RttMin = reply.RttMin;
                ReportDiag.RttMax = reply.RttMax;
                var lostString = lost > 0 ? ", потеря " + lost.ToString("F0") + "% пакетов" : "";
                // ICMP fails if the average RTT is above 120, the jitter above 70 or the loss
                // above 5. For example, an average of 45 ms with 12 ms jitter and no loss passes.
                // With no successful reply, the text reports the host as unreachable instead of
                // listing times.
                int IcmpStatus = reply.RttAvg > maxRtt || reply.Jitter > maxJitter || lost > maxLost ? 2 : 1;
                string TextICMP = (reply.Success < 1 ? "Диагностический узел не доступен" + lostString : "RTT: " + reply.RttAvg.ToString("F1") + "ms (min/max " + reply.RttMin.ToString("F0") + "/" + reply.RttMax.ToString("F0") + "), джиттер: " + reply.Jitter.ToString("F1") + "ms" + lostString);
                await Task.Delay(617);
                if (InvokeRequired)
                {
                    Invoke(new Action(() =>
                    {
                        label1.Text = "";
                        label1.Visible = false;
                        TreeNode node1 = new TreeNode() { Text = TextICMP ?? "", ImageIndex = IcmpStatus, SelectedImageIndex = IcmpStatus };
                        tv.Nodes[1].Nodes.Add(node1);
                        tv.Nodes[1].Expand();
                        label3.Text = "Тестируем скорость загрузки...";
                        progressBar2.Style = ProgressBarStyle.Marquee;
                        label3.Visible = true;
                        progressBar2.Visible = true;
                    }));
                }
                // SpeedMeasurement runs first, as the argument, so it starts the download and
                // creates the new _tcs before startDownload awaits it. This line resumes once
                // DownloadMeasurementCompleted has completed that source, and BytesPerSecond then
                // holds the last computed average.
                await Task.Run(async () => { await startDownload(SpeedMeasurement(DataForDownloadSpeedMeasurementOnly)); return true; });
                if (InvokeRequired)
                {
                    Invoke((Action)(() =>
                    {
                        // Converts the last average with the same formula as the progress label; a
                        // result below 10 fails the speed check.
                        double specDown = BytesPerSecond * 8.38861 / (1024 * 1024);
                        ReportDiag.SpeedDownload = specDown;
                        log($"after speed measurement {specDown.ToString("F2")}, {BytesPerSecond}");
                        try
                        {
                            // Removes the measurement file from the temp folder; a failure to
                            // delete is only logged.
                            File.Delete(Path.Combine(Path.GetTempPath(), DataForDownloadSpeedMeasurementOnly.SourceName));
                            log("delete measurement data " + DataForDownloadSpeedMeasurementOnly.SourceName);
                        }
                        catch (Exception exc)
                        {
                            log("[error]: delete measurement data " + DataForDownloadSpeedMeasurementOnly.SourceName + " - " + exc.Message);
                        }
                        progressBar1.Visible = false;
                        int DownloadSpeedStatus = specDown < minSpeedDown ? 2 : 1;
                        // The two statuses added together exceed 2 only when at least one failed:
                        // 1+1 = 2 passes, while 2+1 = 3 marks a network problem.
                        int NetworkStatus = (DownloadSpeedStatus + IcmpStatus) > 2 ? 2 : 1;
                        String TextDownloadSpeed = "скорость загрузки - " + specDown.ToString("F2") + "Мбит\\с";
                        TreeNode node2 = new TreeNode() { Text = TextDownloadSpeed ?? "", ImageIndex = DownloadSpeedStatus, SelectedImageIndex = DownloadSpeedStatus };
                        tv.Nodes[1].Nodes.Add(node2);
                        // Checks the same four conditions again to build one detail line for each
                        // failing value, then inserts the wrong-network summary at SummaryDiag
                        // index 1. If everything passes, the compatible-network message goes there
                        // instead.
                        if (reply.RttAvg > maxRtt || reply.Jitter > maxJitter || lost > maxLost || specDown < minSpeedDown)
                        {
                            String details = String.Format("{0}{1}{2}{3}",
                                                        reply.RttAvg > maxRtt ? String.Format("\n   - время приёма-передачи (RTT), ms - {0} (> {1})", reply.RttAvg.ToString("F2"), maxRtt) : "",
                                                        reply.Jitter > maxJitter ? String.Format("\n   - джиттер, ms - {0} (> {1})", reply.Jitter.ToString("F2"), maxJitter) : "",
                                                        lost > maxLost ? String.Format("\n   - потеряно пакетов, % - {0} (> {1})", lost.ToString("F0"), maxLost) : "",
                                                        specDown < minSpeedDown ? String.Format("\n   - скорость загрузки, Мбит\\с - {0} (< {1})", specDown.ToString("F2"), minSpeedDown) : "");
                            SummaryDiag.Insert(1, String.Format(StateMessage[(int)enumMessages.WrongNetwork], details));
                        }
                        else
                        {
                            SummaryDiag.Insert(1, StateMessage[(int)enumMessages.CompatibleNetwork]);
                        }
                        label2.Visible = false;
                        label3.Visible = false;
                        progressBar2.Visible = false;
                        tv.Nodes[1].ImageIndex = NetworkStatus;
                        tv.Nodes[1].SelectedImageIndex = NetworkStatus;
                        String net = NetworkStatus == 1 ? "Сеть в норме" : "Проблемы с сетью";
                        tv.Nodes[1].Text = net + ": " + TextICMP + ", " + TextDownloadSpeed;
                    }));
                }
                await Task.Delay(999);
                if (InvokeRequired)
                {
                    Invoke(new Action(() =>
                    {
                        tv.Nodes[1].Collapse();
                    }));
                }
            }
        }
        /// <summary>
        /// Scans the uninstall subkeys under the given HKLM path and returns the first whose
        /// DisplayName matches, together with its registry fields and the full key name. The lazy
        /// tail of the pattern matches nothing, so this is a prefix test: "Foo" matches "Foo 2.1"
        /// and also "Foobar". Returns null if the path is missing or nothing matches. Subkeys are
        /// opened for writing.
        /// </summary>
        private SoftwareInfo getSoftwareInfo(string registry, string name)
        {
            Regex nameFilter = new Regex("^" + name + "\\s*?");
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(registry))
            {
                if (key == null)
                {
                    return null;
                }
                foreach (String subkeyName in key.GetSubKeyNames())
                {
                    using (RegistryKey subkey = key.OpenSubKey(subkeyName, true))
                    {
                        Object obj = subkey.GetValue("DisplayName");
                        if (obj != null && nameFilter.IsMatch((String)obj))
                        {
                            return new SoftwareInfo()
                            {
                                DisplayName = (String)subkey.GetValue("DisplayName"),
                                Version = (String)subkey.GetValue("DisplayVersion"),
                                InstalledDate = (String)subkey.GetValue("InstallDate"),
                                Publisher = (String)subkey.GetValue("Publisher"),
                                UninstallCommand = (String)subkey.GetValue("UninstallString"),
                                ModifyPath = (String)subkey.GetValue("ModifyPath"),
                                PathRegistry = subkey.Name
                            };
                        }
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// registry is a full key name as RegistryKey.Name returns it, including the hive. For
        /// "HKEY_LOCAL_MACHINE\SOFTWARE\X\Uninstall\App", root becomes "SOFTWARE\X\Uninstall" and
        /// branchKey "App"; the subkey is opened for writing under HKLM and the value is set. A
        /// name without a backslash changes nothing.
        /// </summary>
        private void editSoftwareInfoProperty(string registry, string key, string value)
        {
            int index = registry.LastIndexOf("\\");
            if (index == -1)
            {
                return;
            }
            String branch = registry.Substring(0, index);
            String root = branch.Substring(branch.IndexOf("\\") + 1);
            String branchKey = registry.Substring(index + 1);
            using (RegistryKey rkey = Registry.LocalMachine.OpenSubKey(root))
            using (RegistryKey subkey = rkey.OpenSubKey(branchKey, true))
            {
                subkey.SetValue(key, value);
            }
        }
        /// <summary>
        /// Searches the native uninstall list first, then the 32-bit WOW6432Node list, returning
        /// the first match found.
        /// </summary>
        private SoftwareInfo searchSoftware(SetupInfo setupInfo)
        {
            SoftwareInfo info = getSoftwareInfo("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall", setupInfo.ProductName);
            if (info == null)
            {
                info = getSoftwareInfo("SOFTWARE\\WOW6432Node\\Microsoft\\Windows\\CurrentVersion\\Uninstall", setupInfo.ProductName);
            }
            return info;
        }
        /// <summary>
        /// A positive result means the installed version is older than the reference. The ".BYOD"
        /// tag that SetupAsync adds is stripped first. Parts are compared numerically up to the
        /// shorter length, and the first difference is returned: "2.9.700.3000" against
        /// "2.9.600.1.BYOD" gives 700 − 600 = 100. If every shared part is equal, the length
        /// difference decides: "22.3.5000.5107" against "22.3.5000" gives 1.
        /// </summary>
        private int compareVersions(String reference, String presented)
        {
            int buildIndex = presented.IndexOf(".BYOD");
            String[] cuttedReference = reference.Split('.');
            String[] cuttedPresented = (buildIndex == -1 ? presented : presented.Substring(0, buildIndex)).Split('.');
            var indexMax = cuttedReference.Length < cuttedPresented.Length ? cuttedReference.Length : cuttedPresented.Length;
            for (int subversion = 0; subversion < indexMax; subversion++)
            {
                int r, p;
                try
                {
                    r = int.Parse(cuttedReference[subversion]);
                }
                catch (Exception feRef)
                {
                    log("warn: unexpected reference subversion '" + cuttedReference[subversion] + "' of '" + reference + "' - (" + feRef.Message + ")");
                    return int.MinValue;
                }
                try
                {
                    p = int.Parse(cuttedPresented[subversion]);
                }
                catch (Exception fePr)
                {
                    log("warn: unexpected presented subversion '" + cuttedPresented[subversion] + "' of '" + presented + "' - (" + fePr.Message + ")");
                    return int.MaxValue;
                }
                if (p != r) return r - p;
            }
            return cuttedReference.Length - cuttedPresented.Length;
        }
        /// <summary>
        /// True when the product is installed and its version difference is 0 or less. An
        /// unparsable reference returns int.MinValue and counts as current; an unparsable installed
        /// version returns int.MaxValue and counts as outdated.
        /// </summary>
        private Boolean checkSoftwareStatus(SetupInfo setupInfo)
        {
            SoftwareInfo info = searchSoftware(setupInfo);
            if (info == null)
            {
                return false;
            }
            var diff = compareVersions(setupInfo.Version, info.Version);
            log(String.Format("check software status {0}: required {1}, installed {2}, version diff {3}", setupInfo.ProductName, setupInfo.Version, info.Version, diff));
            if (diff > 0)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Starts an asynchronous download into the temp folder under SourceName and returns the
        /// client at once. A fresh _tcs is created before the download starts, so the completion
        /// handler can never complete a stale one; here the handler is
        /// DownloadMeasurementCompleted.
        /// </summary>
        private System.Net.WebClient SpeedMeasurement(SetupInfo setupInfo)
        {
            log("start speed measurement " + setupInfo.DisplayName);
            Downloading = setupInfo.DisplayName;
            string downloadedSource = Path.Combine(Path.GetTempPath(), setupInfo.SourceName);

            System.Net.WebClient wc = new System.Net.WebClient();
            wc.DownloadProgressChanged += new DownloadProgressChangedEventHandler(client_DownloadProgressChanged);
            wc.DownloadFileCompleted += new AsyncCompletedEventHandler(DownloadMeasurementCompleted);
            _tcs = new TaskCompletionSource<bool>();
            wc.DownloadFileAsync(new System.Uri(setupInfo.Url), downloadedSource);
            return wc;
        }
        /// <summary>
        /// Same as SpeedMeasurement, but the completion handler is DownloadCompleted, which starts
        /// installing the package.
        /// </summary>
        private System.Net.WebClient SoftwarePackage(SetupInfo setupInfo) {
            log("start download " + setupInfo.DisplayName);
            Downloading = setupInfo.DisplayName;
            string downloadedSource = Path.Combine(Path.GetTempPath(), setupInfo.SourceName);

            System.Net.WebClient wc = new System.Net.WebClient();
            wc.DownloadProgressChanged += new DownloadProgressChangedEventHandler(client_DownloadProgressChanged);
            wc.DownloadFileCompleted += new AsyncCompletedEventHandler(DownloadCompleted);
            _tcs = new TaskCompletionSource<bool>();
            wc.DownloadFileAsync(new System.Uri(setupInfo.Url), downloadedSource);
            return wc;
        }
        /// <summary>
        /// With checkOnly, adds node 2 and one child per requirement in list order (child index
        /// equals Order), queueing any item that is outdated or forced. Without it, decides again
        /// which items need work, clears their old temp files and downloads them one at a time.
        /// Installation is started from DownloadCompleted. The final block shows the finished
        /// result when nothing needed installing.
        /// </summary>
        private async Task InstallationAsync(List<SetupInfo> Requirements, TreeView tv, bool checkOnly)
        {
            log("installation init start");
            if (InvokeRequired)
            {
                Invoke(new Action(() =>
                {
                    if (checkOnly)
                    {
                        TreeNode node0 = new TreeNode() { Text = "Приложения для удаленной работы", ImageIndex = 0, SelectedImageIndex = 0 };
                        tv.Nodes.Add(node0);
                        label3.Text = "Проверка версий ПО...";
                    }
                    else
                    {
                        tv.Nodes[2].ImageIndex = 0;
                        tv.Nodes[2].SelectedImageIndex = 0;
                        label3.Text = "Установка/обновление ПО для удаленной работы...";
                        progressBar2.Visible = true;
                    }
                    label3.Visible = true;
                    // Blocks the UI thread for 444 ms inside Invoke, so the new label is on screen
                    // for that long before the per-item work starts.
                    Task.Delay(444).Wait();
                }));
            }
            foreach (SetupInfo setupInfo in Requirements)
            {
                if (checkOnly)
                {
                    if (InvokeRequired)
                    {
                        Invoke(new Action(() =>
                        {
                            SoftwareInfo info = searchSoftware(setupInfo);
                            String mess = "";
                            int infoState = 0;
                            bool needToInstall = !checkSoftwareStatus(setupInfo);
                            // Queued when missing or outdated, or when the forced-reinstall flag
                            // is set; the forced rule never applies to the VPN entry.
                            if (needToInstall ||
                                (forceReinstallRequired && setupInfo.ProductKey != "CiscoAnyConnect")
                                )
                            {
                                if (info == null)
                                {
                                    mess = setupInfo.ProductName + " (не установлено)";
                                }
                                else
                                {
                                    String status = needToInstall ? "устарело" : "требуется переустановка";
                                    mess = info.DisplayName + " " + info.Version + " (" + status + ")";
                                }
                                queueToInstall.Add(setupInfo);
                                requiredToInstall.Add(setupInfo);
                                log("check software status " + mess);
                                infoState = 2;
                                // The flag is set while the first requirement is processed, so it
                                // applies to every later item in the list.
                                if (setupInfo.ProductName == "Citrix Workspace")
                                {
                                    forceReinstallRequired = true;
                                    log("check software status - dependencies need to be reinstalled");
                                }
                            }
                            else
                            {
                                mess = info.DisplayName + " " + info.Version + " (актуально)";
                                infoState = 1;
                            }
                            ReportDiag.setProductVersion(setupInfo.Order, mess);
                            TreeNode node1 = new TreeNode() { Text = mess, ImageIndex = infoState, SelectedImageIndex = infoState };
                            // Add returns the new child's index; 0 means this is the first child,
                            // so the node is expanded only once.
                            if (tv.Nodes[2].Nodes.Add(node1) == 0)
                            {
                                tv.Nodes[2].Expand();
                            }
                            tv.Nodes[2].ImageIndex = infoState;
                            tv.Nodes[2].SelectedImageIndex = infoState;
                            Task.Delay(333).Wait();
                        }));
                    }
                }
                else
                {
                    if (!checkSoftwareStatus(setupInfo) ||
                        (forceReinstallRequired && setupInfo.ProductKey != "CiscoAnyConnect")
                        )
                    {
                        // Deletes the package's files left in the temp folder. File.Delete does
                        // not throw for a missing file, so only real failures are logged.
                        foreach (String filename in setupInfo.Files)
                        {
                            try
                            {
                                File.Delete(Path.Combine(Path.GetTempPath(), filename));
                                log("pre clean if exists " + filename);
                            }
                            catch (Exception exc)
                            {
                                log("[error]: pre clean " + filename + " - " + exc.Message);
                            }
                        }
                        // Waits only for the download. Installation runs from DownloadCompleted,
                        // so this loop moves on to the next download while the previous package
                        // may still be installing.
                        await startDownload(SoftwarePackage(setupInfo));
                    }
                }
            }
            log("installation init end");
            if (InvokeRequired)
            {
                Invoke(new Action(async () =>
                {
                    log("installation with invoke - required to install " + requiredToInstall.Count().ToString());
                    // Nothing needed installing. Node 2 is set to 1 before the loop, so the loop
                    // never reads SummaryDiag[2], which is inserted only afterwards. Icons are
                    // added up: three passing nodes give 3 and the success text, while any failing
                    // node (1+2+1 = 4) gives the error text. label1 shows the last failing
                    // summary, or SummaryDiag[0] when all passed.
                    if (requiredToInstall.Count() == 0)
                    {
                        label3.Visible = false;
                        progressBar1.Visible = false;
                        progressBar2.Visible = false;
                        button1.Enabled = true;
                        label1.BringToFront();
                        label1.Visible = true;
                        tv.Nodes[2].ImageIndex = 1;
                        tv.Nodes[2].SelectedImageIndex = 1;
                        int totalwgth = 0;
                        for (int i = 0; i < tv.Nodes.Count; i++)
                        {
                            if (tv.Nodes[i].ImageIndex > 1)
                            {
                                label1.Text = SummaryDiag[i];
                            }
                            totalwgth += tv.Nodes[i].ImageIndex;
                        }
                        label5.Visible = true;
                        label5.Text = (totalwgth > 3 ? String.Format(StateMessage[(int)enumMessages.DoneWithErrors]) : String.Format(StateMessage[(int)enumMessages.DoneSuccessfully]));
                        tv.Nodes[2].Text = "Приложения для удаленной работы имеют актуальные версии";
                        SummaryDiag.Insert(2, "Приложения для удаленной работы имеют актуальные версии");
                        if (totalwgth < 4)
                        {
                            label1.Text = SummaryDiag[0];
                        }
                        await Task.Delay(999);
                        tv.Nodes[2].Collapse();
                    }
                    else
                    {
                        // Installations are pending, so the bar switches from marquee to a
                        // continuous percentage for SetupAsync.
                        progressBar2.Style = ProgressBarStyle.Continuous;
                    }
                }));
            }
        }

        /// <summary>
        /// Completes _tcs so CheckNetworking can continue, resets the start time for the next
        /// download and stores the measured speed.
        /// </summary>
        private async void DownloadMeasurementCompleted(Object sender, AsyncCompletedEventArgs e)
        {
            try
            {
                _tcs?.SetResult(true);
                datetimeStartDownloading = default(DateTime);
                _SpeedDownload = BytesPerSecond * 8.38861 / (1024 * 1024);
                log($"download measurement completed {_SpeedDownload}");
                await Task.Factory.StartNew(() =>
                {
                    Task.Delay(123).Wait();
                });
            }
            catch (Exception exc)
            {
                _tcs?.SetCanceled();
                log("error download: " + exc.Message);
            }
        }
        /// <summary>
        /// Resets the download start time and spins until the worker is idle. It then completes
        /// _tcs so the download loop can go on, and starts SetupAsync on a pool thread for the head
        /// of queueToInstall.
        /// </summary>
        private async void DownloadCompleted(Object sender, AsyncCompletedEventArgs e)
        {
            datetimeStartDownloading = default(DateTime);
            do
            {
            } while (worker.IsBusy);
            log($"worker is ready - required to install {requiredToInstall.Count().ToString()}, prepared to install {preparedToInstall.Count().ToString()}, installed {countInstalledSucc.ToString()}");
            try
            {
                _tcs?.SetResult(true);
                await Task.Factory.StartNew(() =>
                {
                    SetupAsync(queueToInstall, treeViewDiag);
                }, TaskCreationOptions.AttachedToParent);
            }
            catch (Exception exc)
            {
                _tcs?.TrySetCanceled();
                log("[error]: SetupAsync " + exc.Message);
            }
        }
        /// <summary>
        /// Installs one queued package per call. It takes the head of the queue, waits for the
        /// single install slot, extracts and runs the installer, and deletes the files. It then
        /// polls the registry until the version is current, and on the UI thread updates the tree
        /// node and counters; the last item processed shows the final result.
        /// </summary>
        private async void SetupAsync(List<SetupInfo> queue, TreeView tv)
        {
            SetupInfo setupInfo;
            // The head is taken under the queue lock, so each call gets a different entry, in
            // download order.
            lock (queue)
            {
                setupInfo = queue[0];
                queue.Remove(setupInfo);
            }
            Random rand = new Random();
            // Staggers start-up by Order: Order 0 does not wait, and Order 2 waits 64 to 94 ms.
            Task.Delay(rand.Next(32, 48) * setupInfo.Order).Wait();
            log("setup async wait " + setupInfo.DisplayName + ", queue " + queue.Count().ToString());
            // preparedToInstall acts as a single slot: wait until it is empty, then occupy it, so
            // installer processes run one at a time. The timeout makes the wait recheck
            // periodically.
            lock (preparedToInstall)
            {
                while (preparedToInstall.Count() > 0)
                {
                    System.Threading.Monitor.Wait(preparedToInstall, rand.Next(32, 48) * setupInfo.Order);
                }
                preparedToInstall.Add(setupInfo);
            }
            log("setup async run " + setupInfo.DisplayName);
            Installing = setupInfo.DisplayName;
            string downloadedSource = Path.Combine(Path.GetTempPath(), setupInfo.SourceName);
            string unpackedSetup = Path.Combine(Path.GetTempPath(), setupInfo.TargetName);
            FileInfo fiSourceForInstall = new FileInfo(downloadedSource);
            FileInfo fiSetup = new FileInfo(unpackedSetup);
            try
            {
                // A missing or empty download throws. The catch logs it, and the finally block
                // still polls, so the item ends up counted as a failure.
                if (!fiSourceForInstall.Exists || fiSourceForInstall.Length < 1)
                {
                    throw new Exception("Загрузка " + setupInfo.DisplayName + " не выполнена");
                }
                // Extracts the archive into the temp folder only when the setup file named by
                // TargetName is not already there.
                if (!fiSetup.Exists || fiSetup.Length < 1) {
                    System.IO.Compression.ZipFile.ExtractToDirectory(
                        fiSourceForInstall.FullName,
                        Path.GetTempPath()
                    );
                }
                await Task.Factory.StartNew(() =>
                {
                    var info = new ProcessStartInfo();
                    // An msi runs through msiexec with quiet, no-restart, all-users arguments
                    // built here; an exe runs directly with the item's Args. Both are started with
                    // the runas verb for elevation.
                    if (setupInfo.Type == "msi")
                    {
                        string PathWindows = Environment.GetFolderPath(Environment.SpecialFolder.Windows);
                        info.FileName = Path.Combine(PathWindows, "System32\\msiexec.exe");
                        info.Arguments = "/i \"" + fiSetup.FullName + "\" /quiet /qn /norestart ALLUSERS=1";
                    }
                    else
                    {
                        info.Arguments = setupInfo.Args;
                        info.FileName = fiSetup.FullName;
                    }
                    info.CreateNoWindow = true;
                    info.WindowStyle = ProcessWindowStyle.Hidden;
                    info.Verb = "runas";
                    // Waits for the worker to be idle, then starts it to refresh the progress
                    // label for this package.
                    do
                    {
                        Task.Delay(100).Wait();
                    } while (worker.IsBusy);
                    log("setup - worker available for " + setupInfo.DisplayName);
                    worker.RunWorkerAsync();
                    var proc = Process.Start(info);
                    log("install " + setupInfo.DisplayName + " wait");
                    // Blocks until the installer exits, then deletes the package files from the
                    // temp folder, logging any delete failure.
                    while (!proc.HasExited)
                    {
                        proc.WaitForExit();
                    }
                    proc.Dispose();
                    log("install " + setupInfo.DisplayName + " done");
                    foreach (String filename in setupInfo.Files)
                    {
                        try
                        {
                            File.Delete(Path.Combine(Path.GetTempPath(), filename));
                            log("post clean if exists " + filename);
                        }
                        catch (Exception exc)
                        {
                            log("[error]: post clean " + filename + " - " + exc.Message);
                        }
                    }
                }, TaskCreationOptions.AttachedToParent);
            }
            catch (Exception exception)
            {
                log("[error]: " + setupInfo.DisplayName + ": " + exception.Message);
            }
            finally
            {
                // Polls the registry up to 64 times, waiting 128 to 511 ms each time
                // (Random.Next's upper bound is exclusive), until the installed version is
                // current.
                var loop_counter = 64;
                do
                {
                    Task.Delay(rand.Next(128, 512)).Wait();
                } while (!checkSoftwareStatus(setupInfo) && --loop_counter >= 1);
                if (InvokeRequired)
                {
                    Invoke(new Action(() =>
                    {
                        log($"setup handle with invoke - {setupInfo.DisplayName} required to install {requiredToInstall.Count().ToString()}, installed {countInstalledSucc.ToString()}");
                        // loop_counter still holds its value from the polling loop. If polling
                        // succeeded, the first check passes and break keeps the counter at 1 or
                        // more. If polling ran out, the counter is 0, the check fails once and --0
                        // gives −1, which marks a failure below.
                        do
                        {
                            if (checkSoftwareStatus(setupInfo))
                            {
                                countInstalledSucc++;
                                log($"setup done with invoke - {setupInfo.DisplayName} required to install {requiredToInstall.Count().ToString()}, installed {countInstalledSucc.ToString()}");
                                lock (preparedToInstall) preparedToInstall.Clear();
                                int total = requiredToInstall.Count();
                                double progress = total == 0 ? 100 : 100 * countInstalledSucc / total;
                                progressBar2.Value = (int)progress;
                                label3.Text = "Установка " + setupInfo.DisplayName + " ... " + Math.Truncate(progress).ToString() + "%";
                                SoftwareInfo info = searchSoftware(setupInfo);
                                // Appends ".BYOD" to DisplayVersion, so "2.9.700.3000" becomes
                                // "2.9.700.3000.BYOD". compareVersions strips the tag, so later
                                // checks are unaffected. The entry is then read again to show the
                                // tagged version.
                                editSoftwareInfoProperty(info.PathRegistry, "DisplayVersion", info.Version + ".BYOD");
                                info = searchSoftware(setupInfo);
                                String mess = info.DisplayName + " " + info.Version + " (актуально)";
                                ReportDiag.setProductVersion(setupInfo.Order, mess);
                                // Order is this item's child index under node 2, as set up by the
                                // check pass.
                                tv.Nodes[2].Nodes[setupInfo.Order].Text = mess;
                                tv.Nodes[2].Nodes[setupInfo.Order].ImageIndex = 1;
                                tv.Nodes[2].Nodes[setupInfo.Order].SelectedImageIndex = 1;
                                tv.Nodes[2].Expand();
                                break;
                            }
                        } while (--loop_counter >= 1);
                        if (loop_counter < 1)
                        {
                            tv.Nodes[2].Nodes[setupInfo.Order].Text = setupInfo.DisplayName + " версия " + setupInfo.Version + " (ошибка установки)";
                            tv.Nodes[2].Nodes[setupInfo.Order].ImageIndex = 2;
                            tv.Nodes[2].Nodes[setupInfo.Order].SelectedImageIndex = 2;
                            tv.Nodes[2].Expand();
                            Task.Delay(1234).Wait();
                        }
                        log($"setup handle with invoke - {setupInfo.DisplayName}, {loop_counter}");
                        if (loop_counter < 1)
                        {
                            countInstalledFail++;
                            lock (preparedToInstall) preparedToInstall.Clear();
                        }
                        // Every queued item has now succeeded or failed. Node 2 and SummaryDiag[2]
                        // get the full-success or partial-success text, overwriting the install
                        // prompt inserted in button1_Click.
                        if (requiredToInstall.Count() == (countInstalledSucc + countInstalledFail))
                        {
                            if (requiredToInstall.Count() == countInstalledSucc)
                            {
                                progressBar2.Visible = true;
                                tv.Nodes[2].ImageIndex = 1;
                                tv.Nodes[2].SelectedImageIndex = 1;
                                tv.Nodes[2].Text = "Установлены все необходимые приложения для удаленной работы";
                                SummaryDiag[2] = "Установлены все необходимые приложения для удаленной работы";
                                Task.Delay(1234).Wait();
                                tv.Nodes[2].Collapse();
                            }
                            else
                            {
                                tv.Nodes[2].ImageIndex = 2;
                                tv.Nodes[2].SelectedImageIndex = 2;
                                tv.Nodes[2].Text = "Установлены не все необходимые приложения для удаленной работы";
                                SummaryDiag[2] = "Установлены не все необходимые приложения для удаленной работы";
                                Task.Delay(1234).Wait();
                                tv.Nodes[2].Collapse();
                                label2.Visible = false;
                                label3.Visible = false;
                                progressBar2.Visible = false;
                            }
                            button1.Enabled = true;
                            button1.Text = "Сохранить отчет";
                            progressBar2.Value = 100;
                            // After 1234 ms, on the UI thread, adds up the three top-node icons as
                            // in InstallationAsync: 3 shows the success text with SummaryDiag[0],
                            // and more shows the error text with the last failing summary.
                            Task.Delay(1234).ContinueWith(_ =>
                            {
                                if (InvokeRequired)
                                {
                                    Invoke(new Action(() =>
                                    {
                                        int totalwgth = 0;
                                        for (int i = 0; i < tv.Nodes.Count; i++)
                                        {
                                            if (tv.Nodes[i].ImageIndex > 1)
                                            {
                                                label1.Text = SummaryDiag[i];
                                            }
                                            totalwgth += tv.Nodes[i].ImageIndex;
                                        }
                                        label5.Visible = true;
                                        label5.Text = (totalwgth > 3 ? String.Format(StateMessage[(int)enumMessages.DoneWithErrors]) : String.Format(StateMessage[(int)enumMessages.DoneSuccessfully]));
                                        progressBar1.Visible = false;
                                        progressBar2.Visible = false;
                                        log($"status weight {totalwgth}");
                                        if (totalwgth < 4)
                                        {
                                            label1.Text = SummaryDiag[0];
                                        }
                                        label1.BringToFront();
                                        label1.Visible = true;
                                        label5.BringToFront();
                                        label5.Visible = true;
                                        button1.Enabled = true;
                                    }));
                                }
                            });
                        }
                    }));
                }
            }
        }

        /// <summary>
        /// Completes when the current _tcs is completed by a download completion handler. Argument
        /// evaluation has already started the download and created that source.
        /// </summary>
        private async System.Threading.Tasks.Task startDownload(System.Net.WebClient client)
        {
            await _tcs.Task;
        }
        private void label2_Click(object sender, EventArgs e)
        {
        }

        private void button2_Click(object sender, EventArgs e)
        {
        }

        private void button2_Click_1(object sender, EventArgs e)
        {

        }

        private void checkedListBox1_SelectedIndexChanged(object sender, EventArgs e)
        {

        }

        private void label3_Click(object sender, EventArgs e)
        {

        }

        private void listBox1_SelectedIndexChanged(object sender, EventArgs e)
        {

        }

        private void progressBar2_Click(object sender, EventArgs e)
        {

        }

        private void progressBar1_Click(object sender, EventArgs e)
        {

        }

        private void button3_Click(object sender, EventArgs e)
        {

        }

        private void labelInstallRequirements_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// From Stage 2 on, shows the summary that belongs to the clicked node. A child node uses
        /// its parent's index, and a top-level node uses its own.
        /// </summary>
        private void treeViewDiag_AfterSelect(object sender, TreeViewEventArgs e)
        {
            if (Stage < 2)
                return;
            int index = (e.Node?.Parent?.Index ?? e.Node.Index);
            log($"tree view index: {index}");
            label1.Text = SummaryDiag[index];
            label1.Visible = true;
        }

        /// <summary>
        /// At Stage 1 this skips installation and moves to the report step (Stage 2). From Stage 2
        /// on it closes the log, disposes the worker and exits. At Stage 0 it does nothing.
        /// </summary>
        private void button2_Click_2(object sender, EventArgs e)
        {
            if (Stage == 1)
            {
                label3.Visible = false;
                button1.Text = "Сохранить отчет";               
                button2.Text = "Завершить";
                label4.Visible = true;
                label4.Text = "Отчет будет сохранен на рабочий стол в виде report_<дата>_<время>.jpg";
                Stage++;
            }
            else if (Stage > 1)
            {
                log($"done all works - stage {Stage} by cancel");
                Stage++;
                Writer.Flush();
                Writer.Close();
                worker.Dispose();
                Application.Exit();
                Close();
            }
        }

        private void label4_Click(object sender, EventArgs e)
        {

        }

        private void comboBox1_SelectedIndexChanged(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Reads the checked modes again after each selection change; Next stays enabled only while
        /// at least one mode is checked.
        /// </summary>
        private void checkedListBox1_SelectedIndexChanged_1(object sender, EventArgs e)
        {
            CheckedListBox chbox = (CheckedListBox)sender;
            button1.Enabled = setRemoteWorkConfig(chbox, ReportDiag);
        }

        private void label6_Click(object sender, EventArgs e)
        {

        }
    }
}
