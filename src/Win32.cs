using System;
using System.IO;
using System.Runtime.InteropServices;

namespace SELLALIN
{
    /// <summary>
    /// Класс, в котором описаны структуры и функции аудиовыодов (структуры WAVEOUTCAPS и WAVEINCAPS, функции waveOutGetDevCaps и waveInGetDevCaps)
    /// </summary>
    public class Win32
    {

        /// <summary>
        /// Функция для получения количества аудиовыходов
        /// </summary>
        /// <returns>Количество аудиовыходов</returns>
        [DllImport("winmm.dll", SetLastError = true)]
        private static extern uint waveOutGetNumDevs();

        /// <summary>
        /// Функция для получения количества аудиовходов
        /// </summary>
        /// <returns>Количество аудиовходов</returns>
        [DllImport("winmm.dll", SetLastError = true)]
        private static extern uint waveInGetNumDevs();


        /// <summary>
        /// Функция для получения имени аудиовыхода
        /// </summary>
        /// <param name="hwo">Номер аудиовыхода</param>
        /// <param name="pwoc">Ссылка для инициализации структуры выходов</param>
        /// <param name="cbwoc">Размер структуры выходов</param>
        /// <returns>Если функция выполняется успешно, возвращается 0, в противном случае код ошибки</returns>
        [DllImport("winmm.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern uint waveOutGetDevCaps(
           uint hwo,
           ref WAVEOUTCAPS pwoc,
           uint cbwoc);

        /// <summary>
        /// Функция для получения имени аудиовхода
        /// </summary>
        /// <param name="hwi">Номер аудиовхода</param>
        /// <param name="pwic">Ссылка для инициализации структуры входов</param>
        /// <param name="cbwic">Размер структуры входов</param>
        /// <returns>Если функция выполняется успешно, возвращается 0, в противном случае код ошибки</returns>
        [DllImport("winmm.dll", SetLastError = true)]
        public static extern uint waveInGetDevCaps(
           uint hwi,
           ref WAVEINCAPS pwic,
           uint cbwic);

        /// <summary>
        /// Структура, хранящая идентификатор, имя и характеристики аудиовходов
        /// </summary>
        public struct WAVEINCAPS
        {
            /// <summary>
            /// Field order and types must follow the native layout, because the struct is filled by
            /// the API through ref.
            /// </summary>
            public ushort wMid; //идентификатор производителя устройства
            public ushort wPid; //идентификатор устройства
            public uint vDriverVersion; //версия драйвера устройства
            /// <summary>
            /// No CharSet is set on this struct or on waveInGetDevCaps, so both default to ANSI.
            /// They must stay in step for the size passed as cbwic to match what the function
            /// expects.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string szPname; //название устройства
            public uint dwFormats; //формат устройства
            public ushort wChannels; //количество каналов
        }


        /// <summary>
        /// Структура, хранящая идентификатор, имя и характеристики аудиовыходов
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct WAVEOUTCAPS
        {
            public ushort wMid; //идентификатор производителя устройства
            public ushort wPid; //идентификатор устройства
            public uint vDriverVersion; //версия драйвера устройства
            /// <summary>
            /// CharSet.Auto here and on waveOutGetDevCaps must agree, or Marshal.SizeOf and the
            /// real string width differ. The name holds at most 31 characters plus the terminator.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string szPname; //название устройства
            public uint dwFormats; //формат устройства
            public ushort wChannels; //количество каналов
            public ushort wReserved1; //зарезервировано
            public uint dwSupport; //поддержка функций
        }

        /// <summary>
        /// A null writer is allowed; the text then goes only to the console.
        /// </summary>
        private static void log(StreamWriter writer, string text) {
            Console.WriteLine(string.Format("[{0}]: {1}", DateTime.Now, text));
            if (writer != null)
            {
                writer.WriteLine(string.Format("[{0}]: {1}", DateTime.Now, text));
            }
        }

        public static string[] GetSoundDevicesWithConnectedOutput(StreamWriter writer)
        {
            uint outputs;

            outputs = waveOutGetNumDevs(); //получаем количество аудиовыходов
            // Slots follow device IDs. Any device whose caps query fails keeps a null entry
            // instead of being skipped from the array.
            string[] devices = new string[outputs];


            // One struct is reused for every device. Each successful call overwrites it
            // completely.
            WAVEOUTCAPS woc = new WAVEOUTCAPS();
            for (uint k = 0; k < outputs; k++) //пробегаемся по всем аудиовыходам
            {
                if (waveOutGetDevCaps(k, ref woc, (uint)Marshal.SizeOf(woc)) != 0) //получаем информацию о каждом устройстве
                    continue;

                devices[k] = woc.szPname; // добавляем имя устройства
                log(writer, "sound device connected output: " + woc.szPname);
            }

            return devices; //возвращаем массив найденных устройств    
        }

        public static string[] GetSoundDevicesWithConnectedInput(StreamWriter writer)
        {
            uint inputs;

            inputs = waveInGetNumDevs(); //получаем количество аудиовходов
            // Same rule as the output list: the index is the device ID, and failed queries leave
            // null.
            string[] devices = new string[inputs];


            WAVEINCAPS wic = new WAVEINCAPS();
            for (uint k = 0; k < inputs; k++) //пробегаемся по всем аудиовходам
            {
                if (waveInGetDevCaps(k, ref wic, (uint)Marshal.SizeOf(wic)) != 0) //получаем информацию о каждом устройстве
                    continue;

                devices[k] = wic.szPname; // добавляем имя устройства
                log(writer, "sound device connected output: " + wic.szPname);
            }

            return devices; //возвращаем массив найденных устройств    
        }

        /// <summary>
        /// Returns the text before " (" when the part inside the parentheses occurs in device,
        /// otherwise "". Example: link "Speakers (USB Audio Device)" and device "USB Audio Device"
        /// give Pos1 9, Pos2 26 and a 16-character subStr, so the result is "Speakers".
        /// </summary>
        public static string GetLink(string device, string link)
        {
            int Pos1 = link.IndexOf("("); // позиция открывающей скобочки в строке
            if (Pos1 < 0)
                return "";                // нет открывающей скобочки - вернуть пустую строку
            int Pos2 = link.IndexOf(")", Pos1); // позиция закрывающей скобочки после открывающей
            // Names cut off at 31 characters can lose the closing bracket, so the rest of the
            // string is used instead.
            if (Pos2 < 0)
                Pos2 = link.Length;  // нет закрывающей - вернем до конца строки включительно
            int CountSymbols = Pos2 - Pos1 - 1; // количество символов в подстроке, которую выделим
            // Empty brackets give an empty subStr, and Contains("") is true, so such a name
            // matches any device.
            string subStr = link.Substring(Pos1 + 1, CountSymbols); // используем метод объекта link для извлечения части строки
            // Pos1 - 1 assumes one space before the bracket. A bracket at position 0 yields "",
            // which callers read as no match.
            if (device.Contains(subStr)) return link.Substring(0, Math.Max(Pos1 - 1, 0)); // метод вернет подстроку, 
                                                                             // начиная с позиции 0, исключая разделитель и всё описание (Pos2)

            return "";
        }

        /// <summary>
        /// Returns the name prefix of the first output whose bracketed part appears in deviceName,
        /// or "-" when none does. A null deviceName throws inside GetLink.
        /// </summary>
        public static string GetAudioDeviceConnectedOutput(string deviceName, StreamWriter writer)
        {
            uint outputs;

            outputs = waveOutGetNumDevs(); //получаем количество аудиовыходов
            WAVEOUTCAPS woc = new WAVEOUTCAPS();

            for (uint k = 0; k < outputs; k++) //пробегаемся по всем аудиовыходам
            {
                if (waveOutGetDevCaps(k, ref woc, (uint)Marshal.SizeOf(woc)) != 0) //получаем информацию о каждом устройстве
                    continue;

                log(writer, "audio connected output: " + woc.szPname);

                // A failed caps query skips the device, so a matching device that fails the query
                // can never be returned.
                var keyPhrase = GetLink(deviceName, woc.szPname);

                if (keyPhrase != "")
                {
                    log(writer, "audio connected output: found key phrase " + keyPhrase);
                    return keyPhrase;
                }
            }
            return "-";
        }

        /// <summary>
        /// Same search as the output version but over inputs; "-" means nothing matched.
        /// </summary>
        public static string GetAudioDeviceConnectedInput(string deviceName, StreamWriter writer)
        {
            uint inputs;

            inputs = waveInGetNumDevs(); //получаем количество аудиовходов
            WAVEINCAPS wic = new WAVEINCAPS();

            for (uint k = 0; k < inputs; k++) //пробегаемся по всем аудиовходам
            {
                if (waveInGetDevCaps(k, ref wic, (uint)Marshal.SizeOf(wic)) != 0) //получаем информацию о каждом устройстве
                    continue;

                log(writer, "audio connected input: " + wic.szPname);

                var keyPhrase = GetLink(deviceName, wic.szPname);

                if (keyPhrase != "")
                {
                    log(writer, "audio connected input: found key phrase " + keyPhrase);
                    return keyPhrase;
                }
            }
            return "-";
        }
    }
}
