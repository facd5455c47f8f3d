/*
 * Holds a fixed table of resistances measured from the cabinet to each outlet, and a map of which
 * outlet feeds each outlet. Outlets fed directly from the cabinet map to Outlet.None.
 * GetWireConnectionString turns that map into a "source til outlet" label, and
 * ResistanceBetweenTwoConnectedOutlets subtracts two cabinet readings to get the value for one
 * wire.
 */
using System;
using System.Globalization;
using VALLANOR.VALLANOR.Scripts.SituationNodeSystem;
using Godot;
using Syvelio.Foundation.Observability;

namespace VALLANOR.VALLANOR.Scripts.Helper;

public static class MeasurementHelper
{
    /// <summary>
    /// Give the resistance when measuring from the cabinet to the given outlet.
    /// </summary>
    public static string ResistanceFromCabinetString(Outlet outlet)
    {
        // CurrentCulture decides the decimal separator, so the same value can print as 0.148 or
        // 0,148 depending on the machine's locale.
        return ResistanceFromCabinet(outlet).ToString(CultureInfo.CurrentCulture);
    }

    /// <summary>
    /// Give the resistance when measuring from the cabinet to the given outlet.
    /// </summary>
    public static float ResistanceFromCabinet(Outlet outlet)
    {
        // Outlet.None reads as 0 because it stands for the cabinet itself; any enum value not
        // listed throws.
        return outlet switch
        {
            Outlet.None => 0,
            Outlet.A1 => 0.092f,
            Outlet.A2 => 0.148f,
            Outlet.A3 => 0.180f,
            Outlet.A4 => 0.236f,
            Outlet.A5 => 0.268f,
            Outlet.A6 => 0.360f,
            Outlet.A7 => 0.488f,
            Outlet.A8 => 0.544f,
            Outlet.B1 => 0.588f,
            Outlet.B2 => 0.584f,
            Outlet.C1 => 0.148f,
            Outlet.C2 => 0.252f,
            Outlet.C3 => 0.208f,
            Outlet.D1 => 0.392f,
            Outlet.D2 => 0.608f,
            Outlet.E => 0.300f,
            Outlet.F => 0.300f,
            Outlet.G1 => 0.080f,
            Outlet.G2 => 0.184f,
            Outlet.G3 => 0.152f,
            Outlet.H1 => 0.288f,
            Outlet.H2 => 0.552f,
            Outlet.I => 0.392f,
            Outlet.J => 0.496f,
            Outlet.K => 0.220f,
            Outlet.L => 0.368f,
            _ => throw new ArgumentOutOfRangeException(nameof(outlet), outlet, null)
        };
    }

    /// <summary>
    /// Get the outlet to which the wire is connected.
    /// </summary>
    public static string GetWireConnectionString(this Outlet outlet)
    {
        // Traced examples: A1 has source None, so the result is "Eltavle til A1"; A3 has source
        // A2, so the result is "A2 til A3".
        Outlet outletSource = GetSourceOutlet(outlet);
        
        string str = "";
        if (outletSource == Outlet.None)
        {
            str = "Eltavle";
        }
        else
        {
            str = $"{outletSource}";
        }

        str += $" til {outlet}";
        return str;
    }
    
    /// <summary>
    /// Get the outlet to which the wire is connected.
    /// </summary>
    private static Outlet GetSourceOutlet(Outlet outlet)
    {
        // Each outlet names a single feeding outlet, so the wiring forms chains that start at the
        // cabinet through A1, G1 and G3. For example, L is fed from F, F from K, K from G3, and G3
        // from the cabinet.
        return outlet switch
        {
            Outlet.None => Outlet.None,
            Outlet.A1 => Outlet.None,
            Outlet.A2 => Outlet.A1,
            Outlet.A3 => Outlet.A2,
            Outlet.A4 => Outlet.A3,
            Outlet.A5 => Outlet.A4,
            Outlet.A6 => Outlet.A5,
            Outlet.A7 => Outlet.A6,
            Outlet.A8 => Outlet.A7,
            Outlet.B1 => Outlet.A8,
            Outlet.G1 => Outlet.None,
            Outlet.C1 => Outlet.G1,
            Outlet.G2 => Outlet.G1,
            Outlet.C2 => Outlet.G2,
            Outlet.H1 => Outlet.G2,
            Outlet.D1 => Outlet.H1,
            Outlet.I => Outlet.H1,
            Outlet.J => Outlet.I,
            Outlet.H2 => Outlet.J,
            Outlet.D2 => Outlet.H2,
            Outlet.G3 => Outlet.None,
            Outlet.C3 => Outlet.G3,
            Outlet.K => Outlet.G3,
            Outlet.E => Outlet.K,
            Outlet.F => Outlet.K,
            Outlet.L => Outlet.F,
            Outlet.B2 => Outlet.H2,
            _ => throw new ArgumentOutOfRangeException(nameof(outlet), outlet, null)
        };
    }

    public static float ResistanceBetweenTwoConnectedOutlets(this Outlet a, Outlet b)
    {
        // The absolute value makes argument order irrelevant. For example, A2 and A3 give |0.180 −
        // 0.148| = 0.032, and None with A1 gives 0.092.
        return Mathf.Abs(ResistanceFromCabinet(b) - ResistanceFromCabinet(a));
    }
}
