// Stand-in for the vendors' bootstrap installers (cwa-/cac-install-bootstrap.exe) and for msiexec.exe.
// It "installs" the product file named by `/i <file>` (msiexec) or `-file <script>` (bootstrap): that
// file's Name=Value lines go into the registry's Uninstall key, where Form1.searchSoftware looks.
using System;
using System.IO;
using System.Linq;
using Microsoft.Win32;

internal static class Program
{
    private static int Main(string[] args)
    {
        int at = Array.FindIndex(args, a => a == "/i" || a.Equals("-file", StringComparison.OrdinalIgnoreCase));
        if (at < 0 || at + 1 >= args.Length)
        {
            Console.Error.WriteLine("usage: /i <file.msi> | -file <script.ps1>");
            return 1639;
        }
        string product = args[at + 1];
        if (!File.Exists(product))
        {
            // Under Mono the command line's Windows folders are empty: the file lies beside this exe.
            string beside = Path.GetDirectoryName(typeof(Program).Assembly.Location);
            product = Path.Combine(beside, product.Split('\\', '/').Last());
        }
        if (!File.Exists(product))
        {
            Console.Error.WriteLine("not found: " + args[at + 1]);
            return 1619;
        }
        string uninstall = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\" + Path.GetFileNameWithoutExtension(product);
        using (RegistryKey key = Registry.LocalMachine.CreateSubKey(uninstall))
        {
            foreach (string[] pair in File.ReadAllLines(product).Select(l => l.Split(new[] { '=' }, 2)).Where(p => p.Length == 2))
            {
                key.SetValue(pair[0].Trim(), pair[1].Trim());
            }
        }
        Console.WriteLine("installed " + product);
        return 0;
    }
}
