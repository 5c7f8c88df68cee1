/*
 * Prints one labelled console line per library helper, each run on its own sample input:
 * metric-prefixed units, a readable memory size, word abbreviation and compaction, an
 * insertion-ordered dictionary, a count throttler and a hex dump. The calls share no state apart
 * from the throttler, whose three calls run in turn on one instance.
 */
using System;
using System.Text;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Strings;

namespace PRIRORA.UtilsLib.Example
{
    /// <summary>
    /// A short tour of a few of the library's helpers, each applied to input of its own.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            Console.WriteLine("Sample rate:  " + MetricUnitsHelper.ToPrefixedUnits(48000, "Hz"));
            Console.WriteLine("Delay:        " + MetricUnitsHelper.ToPrefixedUnits(0.0025, "s"));
            Console.WriteLine("Buffer:       " + MemoryStrings.GetSizeReadable(3670016));

            StringCompactLibrary.AbbreviateWords("Channel Frequency", out var abbreviation);
            Console.WriteLine("Abbreviated:  " + abbreviation);
            Console.WriteLine("Compacted:    " + "Stereo Compressor".Compact(12));

            var routes = new IndexedDictionary<string, int>();
            routes.Add("Bus", 2);
            routes.Add("Aux", 3);
            // Inserting at index 0 puts Main ahead of Bus and Aux, so the printed order follows
            // positions rather than the order of the calls.
            routes.Insert(0, "Main", 1);
            Console.WriteLine("Routes:       " + routes.ToList().AsString(separator: ", "));

            var throttler = new MaxCountThrottler(2);
            // The three ShouldThrottle calls are evaluated left to right on the same throttler,
            // which was built with a count of 2.
            Console.WriteLine("Throttled:    " + string.Join(", ", throttler.ShouldThrottle(), throttler.ShouldThrottle(), throttler.ShouldThrottle()));

            Console.Write(HexDump.Dump(Encoding.ASCII.GetBytes("Hello, utility library!")));
        }
    }
}
