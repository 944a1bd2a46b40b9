/*
 * Plain holder for one installed program's details, such as name, version, install date,
 * publisher, uninstall and modify commands and registry path; it has no behavior.
 */
using System;

namespace SELLALIN
{
    public class SoftwareInfo
    {
        public string DisplayName { get; set; }

        public string Version { get; set; }

        public string InstalledDate { get; set; }

        public string Publisher { get; set; }

        public string UninstallCommand { get; set; }

        public string ModifyPath { get; set; }
        public string PathRegistry { get; set; }

        public SoftwareInfo()
        {
        }
    }
}
