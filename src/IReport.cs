/*
 * Declares the diagnostic values a report carries: CPU, RAM and OS, network timing and loss,
 * download speed, host, user and address, installed software and remote connection modes.
 */
using System;

namespace SELLALIN
{
    public interface IReport
    {
        uint CPUCores { get; set; }
        ulong RAM { get; set; }
        string OS { get; set; }

        double RttAvg { get; set; }
        long RttMax { get; set; }
        long RttMin { get; set; }
        double Jitter { get; set; }
        double PacketLost { get; set; }

        double SpeedDownload { get; set; }

        DateTime Timestamp { get; set; }
        string Hostname { get; set; }
        string Username { get; set; }
        string IPAddress { get; set; }

        string[] Software { get; set; }

        string[] RemoteConnectionModes { get; set; }
    }
}
