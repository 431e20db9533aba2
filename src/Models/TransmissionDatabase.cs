/*
 * Keeps a case-insensitive registry of ten named transmission stages, from direct drive up to a
 * 160:1 strain-wave drive, and hands out copies of them by name.
 */
using System;
using System.Collections.Generic;

namespace RobotExporterGH.Models
{
    /// <summary>
    /// Common transmission stages used by hobbyist + research robots.
    /// </summary>
    public static class TransmissionDatabase
    {
        /// <summary>
        /// Ratios above 1 are reductions. Through Transmission.Apply, harmonic_100to1 turns a motor
        /// MaxForce of 1 into 1 × 100 × 0.78 = 78 at the joint and divides MaxVelocity by 100.
        /// </summary>
        public static Dictionary<string, Transmission> Transmissions = new Dictionary<string, Transmission>(StringComparer.OrdinalIgnoreCase)
        {
            { "direct",            new Transmission("direct",            1.0,   0.99, "Direct drive (no transmission)") },
            { "belt_2to1",         new Transmission("belt_2to1",         2.0,   0.92, "GT2 timing belt 2:1 reduction") },
            { "belt_3to1",         new Transmission("belt_3to1",         3.0,   0.92, "GT2 timing belt 3:1 reduction") },
            { "belt_4to1",         new Transmission("belt_4to1",         4.0,   0.90, "GT2 timing belt 4:1 reduction") },
            { "gear_pair_5to1",    new Transmission("gear_pair_5to1",    5.0,   0.90, "Printed spur gear pair 5:1") },
            { "gear_pair_10to1",   new Transmission("gear_pair_10to1",  10.0,   0.88, "Printed spur gear pair 10:1") },
            { "planetary_27to1",   new Transmission("planetary_27to1",   27.0,  0.82, "Common stepper planetary 27:1") },
            { "harmonic_50to1",    new Transmission("harmonic_50to1",    50.0,  0.78, "Strain-wave harmonic drive 50:1") },
            { "harmonic_100to1",   new Transmission("harmonic_100to1", 100.0,  0.78, "Strain-wave harmonic drive 100:1") },
            { "harmonic_160to1",   new Transmission("harmonic_160to1", 160.0,  0.75, "Strain-wave harmonic drive 160:1") },
        };

        public static Transmission GetTransmission(string name)
        {
            // The name must be non-null, and spaces become underscores. The copy carries only the
            // name, ratio, efficiency and description, so ReflectedInertia and Backlash start at
            // zero on the result.
            if (Transmissions.TryGetValue(name.Replace(" ", "_"), out Transmission t))
                return new Transmission(t.Name, t.Ratio, t.Efficiency, t.Description);
            return null;
        }

        /// <summary>
        /// Returns a live view of the keys rather than a snapshot.
        /// </summary>
        public static IEnumerable<string> GetTransmissionNames() => Transmissions.Keys;
    }
}
