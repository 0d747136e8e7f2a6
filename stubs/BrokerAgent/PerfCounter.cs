// Stand-in of the broker agent's performance counters (Obrotro.Cds.BrokerAgent.Pal.PerfCounter). Counters
// are created under their display names and found under the PAL's names; SysStat's thread samples the
// machine's figures from /proc about once a second, and each counter reads the latest sample.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace Obrotro.Cds.BrokerAgent.Pal.PerfCounter
{
    public interface IPerformanceCounter
    {
        float NextValue();
    }

    public class PerformanceCounterFactory
    {
        // The PAL's name of each counter, under the display name it is created with.
        private static readonly Dictionary<string, string> palNames = new Dictionary<string, string>
        {
            { "% Processor Time", "ProcessorPercentTime" },
            { "% Memory Usage", "MemoryPercentUsage" },
            { "Total Disk Queue Length", "DiskTotalQueueLength" },
            { "Avg. Disk sec/Transfer", "DiskAverageSecondsPerTransfer" },
        };

        public IPerformanceCounter NewInstance(string category, string counter, string instance)
        {
            var created = new PerformanceCounter(palNames.GetValueOrDefault(counter, counter));
            PerformanceCounters.GetInstance().Add(category, created.Name, instance, created);
            return created;
        }
    }

    public class PerformanceCounters
    {
        private static readonly PerformanceCounters instance = new PerformanceCounters();
        private readonly ConcurrentDictionary<string, IPerformanceCounter> counters = new ConcurrentDictionary<string, IPerformanceCounter>();

        public static PerformanceCounters GetInstance()
        {
            return instance;
        }

        internal void Add(string category, string counter, string instanceName, IPerformanceCounter performanceCounter)
        {
            counters[Key(category, counter, instanceName)] = performanceCounter;
        }

        private static string Key(string category, string counter, string instanceName)
        {
            return category + "\\" + counter + "\\" + instanceName;
        }

        public IPerformanceCounter FindPerformanceCounter(string category, string counter)
        {
            return FindPerformanceCounter(category, counter, "");
        }

        /// <summary>The counter created under that name, or null.</summary>
        public IPerformanceCounter FindPerformanceCounter(string category, string counter, string instanceName)
        {
            return counters.GetValueOrDefault(Key(category, counter, instanceName));
        }
    }

    internal class PerformanceCounter : IPerformanceCounter
    {
        public PerformanceCounter(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public float NextValue()
        {
            return SysStat.Values.GetValueOrDefault(Name);
        }
    }

    public class SysStat
    {
        // The latest sample of each figure, under the PAL's counter names.
        internal static readonly ConcurrentDictionary<string, float> Values = new ConcurrentDictionary<string, float>();

        private readonly ManualResetEventSlim stopping = new ManualResetEventSlim();
        private Thread thread;
        private long lastCpuTotal, lastCpuIdle, lastDiskTransfers, lastDiskMilliseconds;

        public void Start()
        {
            Sample();
            thread = new Thread(() =>
            {
                while (!stopping.Wait(1000))
                {
                    Sample();
                }
            }) { IsBackground = true, Name = "SysStat" };
            thread.Start();
        }

        public void Stop()
        {
            stopping.Set();
            thread?.Join();
        }

        // Each figure over the time since the last sample (since boot at the first).
        private void Sample()
        {
            // Processor: the share of time busy (all but idle and iowait) in /proc/stat's cpu line.
            long[] cpu = File.ReadLines("/proc/stat").First().Split(' ', StringSplitOptions.RemoveEmptyEntries).Skip(1).Take(8).Select(long.Parse).ToArray();
            long cpuTotal = cpu.Sum(), cpuIdle = cpu[3] + cpu[4];
            if (cpuTotal > lastCpuTotal)
            {
                Values["ProcessorPercentTime"] = 100f * (1 - (float)(cpuIdle - lastCpuIdle) / (cpuTotal - lastCpuTotal));
            }
            (lastCpuTotal, lastCpuIdle) = (cpuTotal, cpuIdle);

            // Memory: the share of MemTotal that is not MemAvailable.
            Dictionary<string, long> memory = File.ReadLines("/proc/meminfo").Select(line => line.Split(':'))
                .ToDictionary(field => field[0], field => long.Parse(field[1].Trim().Split(' ')[0]));
            Values["MemoryPercentUsage"] = 100f * (memory["MemTotal"] - memory["MemAvailable"]) / memory["MemTotal"];

            // Disks: I/Os in progress, and time spent a transfer, over whole disks (those in /sys/block).
            long transfers = 0, milliseconds = 0, queue = 0;
            foreach (string[] disk in File.ReadLines("/proc/diskstats").Select(line => line.Split(' ', StringSplitOptions.RemoveEmptyEntries))
                .Where(disk => Directory.Exists("/sys/block/" + disk[2])))
            {
                transfers += long.Parse(disk[3]) + long.Parse(disk[7]);
                milliseconds += long.Parse(disk[6]) + long.Parse(disk[10]);
                queue += long.Parse(disk[11]);
            }
            Values["DiskTotalQueueLength"] = queue;
            Values["DiskAverageSecondsPerTransfer"] = transfers > lastDiskTransfers
                ? (milliseconds - lastDiskMilliseconds) / 1000f / (transfers - lastDiskTransfers) : 0;
            (lastDiskTransfers, lastDiskMilliseconds) = (transfers, milliseconds);
        }
    }
}
