/*
 * Localizer keeps one global current instance, picked from the two built-in singletons. Setting it
 * switches the calling thread's UI culture and raises InstanceChanged. Each subclass supplies a
 * culture and a FormatTime that shows the two largest time units. The base class formats byte
 * counts in powers of 1024. Other threads must call SetupThread after an instance is set to pick
 * up its culture.
 */
using System;
using System.Threading;
using System.Globalization;

namespace TransferLibrary
{
    public abstract class Localizer
    {
        public abstract CultureInfo Culture { get; }

        private static Localizer instance;
        public static Localizer Instance
        {
            get
            {
                return instance;
            }
            set
            {
                instance = value;

                // Only the assigning thread changes culture here. A null value is stored first and
                // then throws on reading Culture, so the event is not raised.
                Thread.CurrentThread.CurrentUICulture = value.Culture;

                if (InstanceChanged != null)
                {
                    // Handlers get a null sender and null args, so they must read Instance
                    // themselves.
                    InstanceChanged(null, null);
                }
            }
        }

        public static void SetupThread()
        {
            // Requires Instance to have been set, since instance starts out null.
            Thread.CurrentThread.CurrentUICulture = instance.Culture;
        }

        public static EventHandler InstanceChanged;

        public static readonly Localizer Czech = new CzechLocalizer();
        public static readonly Localizer English = new EnglishLocalizer();

        private class CzechLocalizer : Localizer
        {
            public override CultureInfo Culture
            {
                get
                {
                    return CultureInfo.GetCultureInfo("cs-CZ");
                }
            }

            public override string FormatTime(TimeSpan time)
            {
                int days = time.Days;
                // Years count as 365 days and months as 30. For example, 400 days gives 1 year and
                // 35 % 30... no: 35 / 30 = 1 month, so "1 r, 1 měs".
                if (days > 365 * 10) return "∞";
                if (days >= 365) return days / 365 + " r, " + (days % 365) / 30 + " měs";
                if (days > 30) return days / 30 + " měs, " + days % 30 + " d";
                int hours = time.Hours;
                // Hours, Minutes and Seconds are the components of the span, each below its next
                // unit, not totals.
                if (days >= 1) return days + " d, " + hours + " hod";
                int mins = time.Minutes;
                if (hours >= 1) return hours + " hod " + mins + " min";
                int secs = time.Seconds;
                if (mins >= 1) return mins + " min " + secs + " s";
                return secs + " s";
            }

        }

        private class EnglishLocalizer : Localizer
        {
            public override CultureInfo Culture
            {
                get
                {
                    // The English variant uses the invariant culture rather than a specific
                    // English one.
                    return CultureInfo.InvariantCulture;
                }
            }

            public override string FormatTime(TimeSpan time)
            {
                int days = time.Days;
                if (days > 365 * 10) return "∞";
                if (days >= 365) return days / 365 + " y., " + (days % 365) / 30 + " mon.";
                if (days > 30) return days / 30 + " mon., " + days % 30 + " d.";
                int hours = time.Hours;
                if (days >= 1) return days + " d., " + hours + " hr.";
                int mins = time.Minutes;
                if (hours >= 1) return hours + " hr. " + mins + " min";
                int secs = time.Seconds;
                if (mins >= 1) return mins + " min " + secs + " s";
                return secs + " s";
            }

        }

        private static readonly string[] byteUnits = new string[] { " B", " kB", " MB", " GB", " TB" };
        private static readonly string[] isoByteUnits = new string[] { " B", " KiB", " MiB", " GiB", " TiB" };

        public string FormatBytes(long bytes)
        {
            return FormatBytes(bytes, byteUnits, 1024);
        }

        public string FormatBytesIso(long bytes)
        {
            return FormatBytes(bytes, isoByteUnits, 1024);
        }

        /// <summary>
        /// For 1536 bytes, 1536 ≥ 1024 so it becomes 1.5 with the next unit, and 1.5 &lt; 10 prints
        /// "1.5 kB". The formatting uses the thread's current culture.
        /// </summary>
        private string FormatBytes(long bytes, string[] units, int multiplier)
        {
            double value = bytes;
            for (int i = 0; i < units.Length; i++)
            {
                if (value < 10) return value.ToString("0.##") + units[i];
                if (value < 100) return value.ToString("0.#") + units[i];
                if (value < multiplier) return value.ToString("0") + units[i];
                value /= multiplier;
            }
            // Reached only when the value is still at least 1024 in the last unit. The loop has
            // divided once too many times, so it multiplies back, e.g. 2048 TB.
            return (value * multiplier).ToString("0") + units[units.Length - 1];
        }

        public abstract string FormatTime(TimeSpan time);

    }
}
