/*
 * Names the kinds of event messages the program can report; the Incompatible values cover every
 * combination of failing CPU, RAM and OS checks, beside network, completion, installation and USB
 * audio outcomes.
 */
namespace SELLALIN
{
    /// <summary>
    /// Перечисление типов возможных сообщений о произошедших событиях
    /// </summary>
    public enum enumMessages
    {
        Start,
        IncompatibleCPU,
        IncompatibleRAM,
        IncompatibleCPURAM,
        IncompatibleOS,
        IncompatibleCPUOS,
        IncompatibleRAMOS,
        IncompatibleCPURAMOS,
        CompatibleSystem,
        NetworkDnsError,
        WrongNetwork,
        CompatibleNetwork,
        DoneSuccessfully,
        DoneWithErrors,
        InstallationRequired,
        IncompatibleUsbAudio
    }
}
