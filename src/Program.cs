using System;
using System.Windows.Forms;

namespace SELLALIN
{
    /// <summary>
    /// Основной класс программы
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// Начало выполнения программы
        /// </summary>
        [STAThread]
        private static void Main()
        {
            // SetCompatibleTextRenderingDefault must run before any window is created, or it
            // throws InvalidOperationException.
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new Form1());
        }
    }
}
