/*
 * Sends a series of echo requests to one host, one at a time, and turns the outcomes into a
 * PingSeriesReply that is printed and returned. Execute issues each asynchronous send and blocks
 * on an AutoResetEvent until PingCompletedCallback has recorded the result in the static lists and
 * counters and signalled back. When the number of completions reaches the requested count, the
 * callback builds the summary and resets that shared state for the next series.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace SELLALIN
{
  class ObmenoSystemNetUtilsPing
  {
    /// <summary>
    /// Round-trip times of successful replies in arrival order; cleared when a series completes.
    /// </summary>
    public static List<Int64> rtt = new List<Int64>();
    /// <summary>
    /// Absolute differences between consecutive entries of rtt; their mean becomes Jitter.
    /// </summary>
    public static List<Int64> dif = new List<Int64>();
    public static int success = 0;
    public static int failure = 0;
    /// <summary>
    /// Time of the first completion in the current series; default(DateTime) means no completion
    /// has arrived yet.
    /// </summary>
    public static DateTime dateTime;
    /// <summary>
    /// Completions seen so far in the current series, successful or not.
    /// </summary>
    public static int idx = 0;
    /// <summary>
    /// Completion count that closes a series; Execute overwrites it with times.
    /// </summary>
    public static int count = 9;

    /// <summary>
    /// Summary of the last finished series, written by the callback and copied by Execute.
    /// </summary>
    public static PingSeriesReply pingSeriesReply;

    /// <summary>
    /// If times is zero or less, no ping is sent and the returned copy is whatever pingSeriesReply
    /// last held.
    /// </summary>
    public static PingSeriesReply Execute(string host, int times)
    {
      AutoResetEvent waiter = new AutoResetEvent(false);
      Ping sender = new Ping();
      sender.PingCompleted += new PingCompletedEventHandler(PingCompletedCallback);
      string data = "aaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaa";      
      byte[] buffer = Encoding.ASCII.GetBytes(data);
      int timeout = 1234;
      int interval = 234;
      // TTL of 64 with the don't-fragment flag set.
      PingOptions options = new PingOptions(64, true);

      count = times;
      for (int i = 0; i < count; i++)
      {
        try
        {
          // The waiter passed as user state is what the callback sets, so WaitOne keeps the sends
          // strictly one after another.
          sender.SendAsync(host, timeout, buffer, options, waiter);
          waiter.WaitOne();
          Task.Delay(interval).Wait();
        }
        catch (Exception e)
        {
          // When sending throws, the request is cancelled and the loop moves on without waiting
          // for a callback.
          sender.SendAsyncCancel();
          Console.WriteLine("pingSender: " + e.Message);
        }
      }
      waiter.Dispose();
      sender.Dispose();
      // The copy is taken after the last wait, so it holds the summary the callback built on the
      // final completion.
      PingSeriesReply pingSeriesReplyInternal = new PingSeriesReply(pingSeriesReply);
      ShowSummary(pingSeriesReplyInternal);
      return pingSeriesReplyInternal;
    }

    private static void PingCompletedCallback(object sender, PingCompletedEventArgs e)
    {
      // Time is measured from the first completion, so the series time does not include the first
      // round trip.
      if (dateTime == default(DateTime))
      {
        dateTime = DateTime.Now;
      }

      if (e.Cancelled)
      {
        Console.WriteLine("Ping canceled.");
      }
      PingReply reply = e.Reply;

      if ((reply == null) || (reply.Status != IPStatus.Success))
      {
        failure++;
        Console.Write("?");
      }
      else
      {
        rtt.Add(reply.RoundtripTime);
        // Before Add, rtt held exactly success entries, so rtt[success] is the value just added;
        // RTTs 10, 14, 11 give differences 4 and 3 and a jitter of 3.5.
        if (success > 0)
          dif.Add(Math.Abs(rtt[success] - rtt[success-1]));
        success++;
        Console.Write(".");
      }

      idx++;
      if (idx >= count)
      {
        // Average, max and min are -1 when nothing succeeded, jitter is 0 with fewer than two
        // successes, and idx is reported as Times.
        pingSeriesReply = new PingSeriesReply(success, failure, success > 0 ? rtt.Average() : -1,
            success > 0 ? rtt.Max() : -1, success > 0 ? rtt.Min() : -1, dif.Count() == 0 ? 0 : dif.Average(), (DateTime.Now - dateTime).TotalMilliseconds,
            reply == null ? "pki.example" : reply.Address.ToString(), idx);

        // Reset so the next Execute starts from empty lists, zero counters and no start time.
        idx = 0;
        rtt.Clear();
        dif.Clear();
        success = 0;
        failure = 0;
        dateTime = default(DateTime);
      }

      // Let the main thread resume, once for every completion, cancelled and failed ones too.
      // UserToken is the AutoResetEvent object that the main thread is waiting for.
      ((AutoResetEvent)e.UserState).Set();
    }

    public static void ShowSummary(PingSeriesReply reply)
    {
      // Loss uses integer division, so 1 failure out of 3 prints 33.
      Console.WriteLine("\n--- {0} ping statistics ---\n{1} packet(s) transmitted, {2} received, {3}% packet loss, time {4}ms", 
          reply.Address, reply.Times, reply.Success, reply.Times > 0 ? ((reply.Failure*100)/reply.Times).ToString("F0") : "100", reply.Time.ToString("F0"));
      if (reply.Success > 0)
        Console.WriteLine("rtt min / avg / max / jitter = {0} / {1} / {2} / {3}", 
            reply.RttMin, reply.RttAvg.ToString("F2"), reply.RttMax, reply.Jitter.ToString("F2"));
    }

    /// <summary>
    /// Snapshot of one series' statistics; its fields are set only by the constructors.
    /// </summary>
    public struct PingSeriesReply : IPingSeriesReply
    {
      public PingSeriesReply(int success, int failure, double rttAvg, long rttMax, long rttMin, double jitter, double time, string address, int times)
      {
        _success = success;
        _failure = failure;
        _rttAvg = rttAvg;
        _rttMax = rttMax;
        _rttMin = rttMin;
        _jitter = jitter;
        _time = time;
        _address = address;
        _times = times;
      }

      public PingSeriesReply(PingSeriesReply reply)
      {
        _success = reply.Success;
        _failure = reply.Failure;
        _rttAvg = reply.RttAvg;
        _rttMax = reply.RttMax;
        _rttMin = reply.RttMin;
        _jitter = reply.Jitter;
        _time = reply.Time;
        _address = reply.Address;
        _times = reply.Times;
      }

      private int _success;
      public int Success
      {
        get { return _success; }
      }

      private int _failure;
      public int Failure
      {
        get { return _failure; }
      }

      private double _rttAvg;
      public double RttAvg
      {
        get { return _rttAvg; }
      }

      private long _rttMax;
      public long RttMax
      {
        get { return _rttMax; }
      }

      private long _rttMin;
      public long RttMin
      {
        get { return _rttMin; }
      }

      private double _jitter;
      public double Jitter
      {
        get { return _jitter; }
      }

      private double _time;
      public double Time
      {
        get { return _time; }
      }

      private string _address;
      public string Address
      {
        get { return _address; }
      }

      private int _times;
      public int Times
      {
        get { return _times; }
      }
    }

    public interface IPingSeriesReply
    {
      int Success { get; }
      int Failure { get; }
      double RttAvg { get; }
      long RttMax { get; }
      long RttMin { get; }
      double Jitter { get; }
      double Time { get; }
      string Address { get; }
      int Times { get; }
    }
  }
}
