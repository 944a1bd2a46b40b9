/*
 * Holds one device's diagnostic results and renders them as text in two forms. A caller constructs
 * it with the number of tracked programs, fills the properties and per-program versions through
 * setProductVersion, and then calls Serialize for a two-line tab-separated record or Briefly for a
 * readable report with section messages. Both renderers read the same fields, so the software
 * array's length, fixed at construction, must cover every index callers use.
 */
using System;
using System.Collections.Generic;

namespace SELLALIN
{
    /// <summary>
    /// Класс Report - по сути объект хранит информацию о результатах диагностика (так "системные параметры", "сеть" и тд)
    /// а также хранит сообщения для пользователя для этих параметров (например Совместим или Несовместим)
    /// в конечном итоге из объектов класса Report создается xml файл с результатами диагностика
    /// </summary>
    public class Report : IReport
    {
        private uint _cpuCores;
        private ulong _ram;
        private string _os;
        /// <summary>
        /// Audio device text is kept here in addition to the IReport members and appears in both
        /// outputs.
        /// </summary>
        private string _usbAudio;
        private double _rttAvg;
        private long _rttMax;
        private long _rttMin;
        private double _jitter;
        private double _packetLost;
        private double _speedDownload;
        private DateTime _timestamp;
        private string _hostname;
        private string _username;
        private string _ipaddress;
        /// <summary>
        /// One entry per tracked program; its length comes from the constructor unless the Software
        /// setter replaces the array.
        /// </summary>
        private string[] _software;
        //Текст сообщений для пользователя:
        private string _summarySystem;
        private string _summaryNet;
        private string _summarySoftware;

        /// <summary>
        /// Starts as an empty array, so joining it in either renderer gives an empty string rather
        /// than failing.
        /// </summary>
        private string[] _remoteConnectionModes;

        public uint CPUCores { get => _cpuCores; set => _cpuCores = value; }
        public ulong RAM { get => _ram; set => _ram = value; }
        public string OS { get => _os; set => _os = value; }
        public string UsbAudio { get => _usbAudio; set => _usbAudio = value; }
        public double RttAvg { get => _rttAvg; set => _rttAvg = value; }
        public long RttMax { get => _rttMax; set => _rttMax = value; }
        public long RttMin { get => _rttMin; set => _rttMin = value; }
        public double Jitter { get => _jitter; set => _jitter = value; }
        public double PacketLost { get => _packetLost; set => _packetLost = value; }
        public double SpeedDownload { get => _speedDownload; set => _speedDownload = value; }
        public DateTime Timestamp { get => _timestamp; set => _timestamp = value; }
        public string Hostname { get => _hostname; set => _hostname = value; }
        public string Username { get => _username; set => _username = value; }
        public string IPAddress { get => _ipaddress; set => _ipaddress = value; }
        public string[] Software { get => _software; set => _software = value; }
        public string SummarySystem { get => _summarySystem; set => _summarySystem = value; }
        public string SummaryNet { get => _summaryNet; set => _summaryNet = value; }
        public string SummarySoftware { get => _summarySoftware; set => _summarySoftware = value; }
        public string[] RemoteConnectionModes { get => _remoteConnectionModes; set => _remoteConnectionModes = value; }

        /// <summary>
        /// Конструктор класса Report
        /// </summary>
        /// <param name="requirements">Количество ПО (элементов в массиве ниже)</param>
        
        public Report(int requirements, string hostname, string username)
        {
            _hostname = hostname;
            _username = username;
            _software = new string[requirements];
            _remoteConnectionModes = new string[0];
            // заранее обнуляем массив, чтобы сериализация не сбоила
            for (int i = 0; i < requirements; i++)
            {
                _software[i] = "";
            }
        }

        /// <summary>
        /// Метод для записи установленной версии в массив _software
        /// </summary>
        public void setProductVersion(int productIndex, string value)
        {
            // productIndex must lie between 0 and requirements minus 1, or an
            // IndexOutOfRangeException is thrown; a later call for the same index overwrites the
            // earlier value.
            _software[productIndex] = value;
        }


        /// <summary>
        /// Формирование "Большого" xml файла для базы данных
        /// картинка в base64 прилагается на уровень ниже
        /// </summary>
        public string Serialize()
        {
            // Builds one header line and one value line, both tab-separated with sixteen columns
            // in matching order.
            string software = "";
            string header, DBReport;

            foreach (string s in _software)
            {
                software += s + " | ";
            }
            // Each program adds its text plus " | ", so the last three characters are cut: for
            // {"A", "B"} the string "A | B | " becomes "A | B". With no programs it stays empty
            // and nothing is removed.
            if (software.Length > 0)
                software = software.Remove(software.Length - 3);

            header = string.Join("\t",
                new string[]
                {
                    @"Количество ядер, шт.", @"ОЗУ, Гб", @"ОС", @"USB аудиогарнитура",
                    @"rtt avg, ms", @"rtt min, ms", @"rtt max, ms", @"jitter, ms", @"Потеряно пакетов, %",
                    @"Скорость загрузки, Мбит/с", @"IP адрес", @"Имя компьютера", @"Имя пользователя", @"Дата", 
                    @"Способы удаленного подключения", @"Программы и компоненты"
                });

            // Values follow the header's order, including rtt min before rtt max. RAM is divided
            // as integers first, so it is cut to whole units of 10^9 bytes: 8,589,934,592 gives 8.
            // Doubles keep two decimals in the current culture, and the timestamp uses an ISO 8601
            // style pattern with its offset.
            DBReport = string.Join("\t",
                new string[]
                {
                    string.Format("{0}", _cpuCores),
                    string.Format("{0}", Math.Truncate((decimal)(_ram/1000000000UL))),
                    _os ?? "", _usbAudio ??"",

                    _rttAvg.ToString(@"F2") ?? "",
                    string.Format("{0}", _rttMin),
                    string.Format("{0}", _rttMax),
                    (_jitter).ToString(@"F2") ?? "",
                    string.Format("{0}", _packetLost),

                    _speedDownload.ToString(@"F2") ?? "",
                    _ipaddress ?? "",
                    _hostname ?? "",
                    _username ?? "",
                    _timestamp.ToString("yyyy-MM-ddTHH:mm:ss.fffK") ?? "",
                    
                    string.Join(" | ", _remoteConnectionModes)  ?? "",
                    software ?? "",
                });


            // A single newline, not CRLF, separates header and values.
            return string.Join("\n", new string[] { header, DBReport });
        }

        /// <summary>
        /// "Кратенький" xml файл для Excel (или ручного анализа диагностики)
        /// </summary>
        public string Briefly(List<string> SummaryDiag)
        {
            // SummaryDiag must hold at least three strings: system messages at index 0, network at
            // 1 and software at 2; fewer throws ArgumentOutOfRangeException.
            string software = "", SystemMessages = "", NetMessages = "", SoftMessages = "";
            string remoteMethod;

            // Each message line becomes its own tab-wrapped line ending in a newline; an empty
            // string still yields one line of two tabs.
            foreach (string s in SummaryDiag[0].Split('\n'))
            {
                SystemMessages += "\t" + s + "\t\n";
            }

            foreach (string s in SummaryDiag[1].Split('\n'))
            {
                NetMessages += "\t" + s + "\t\n";
            }

            foreach (string s in SummaryDiag[2].Split('\n'))
            {
                SoftMessages += "\t" + s + "\t\n";
            }

            // Program versions get a two-tab indent so they sit under their section heading.
            foreach (string s in _software)
            {
                software += "\t\t" + s + "\t\n";
            }

            // Modes are listed on one line separated by " , "; with none, the line ends right
            // after its label.
            remoteMethod = string.Join(" , ", _remoteConnectionModes);

            

            // Sections come in fixed order: system values and messages, network values and
            // messages, remote work, then program versions followed by software messages, with
            // blank lines at both ends. Message blocks already end in a newline, so joining them
            // adds a blank line before the next divider.
            return string.Join("\n", new string[]
                {
                    @"", @"",
                    "\t\tОтчет диагностики устройства BYOD создан " + _timestamp.ToString("dd.MM.yyyy HH:mm:ss K") + "\t\t\t",
                    "\t---------------------------------------------------------------------------------\t",
                    "\t      Системные параметры:",
                    string.Format("\t Количество ядер ЦПУ, шт.: {0}", _cpuCores),
                    string.Format("\t                  ОЗУ, Гб: {0}", Math.Truncate((decimal)(_ram/1000000000UL))),
                    "\t     Операционная Система: " + _os,
                    "\t    Звуковое оборудование: " + _usbAudio + "\t",
                    "",
                     SystemMessages ?? "",
                     "\t---------------------------------------------------------------------------------\t",
                     "\t        Сетевые параметры:",
                     "\t   Прием-передача срд, мс: " + _rttAvg.ToString("F2"),
                     string.Format("\t   Прием-передача min, мс: {0}", _rttMin),
                     string.Format("\t   Прием-передача max, мс: {0}", _rttMax),
                     "\t              Джиттер, мс: " + _jitter.ToString("F2"),
                     string.Format("\t      Потеряно пакетов, %: {0}", _packetLost),
                     "\tСкорость загрузки, Мбит/с: " + _speedDownload.ToString("F2"),
                    "",
                     NetMessages ?? "",
                     "\t---------------------------------------------------------------------------------\t",
                     "\t   Удаленная работа:",
                     "\t Способ подключения: " + remoteMethod,
                     "\t---------------------------------------------------------------------------------\t",
                     "\t   Программы и компоненты:",
                     software ?? "",
                     SoftMessages ?? "",
                     "\t---------------------------------------------------------------------------------\t",
                     @"", @""
                });
        }
    }
}
