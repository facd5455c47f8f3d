/*
 * Checks the outlet measurement helpers: resistance from the cabinet for each outlet, resistance
 * between connected outlets as the difference of their cabinet values, and the text naming where
 * each outlet's wire comes from. The last test ties these together by reading each outlet's source
 * from its connection string and requiring the outlet's resistance to exceed that source's.
 */
using System;
using System.Globalization;
using VALLANOR.VALLANOR.Scripts.Helper;
using VALLANOR.VALLANOR.Tools.Probes;
using Xunit;

namespace Syvelio.Tests.VALLANOR;

public class MeasurementHelperTests
{
    [Fact]
    public void ResistanceBetweenTwoConnectedOutletsIsTheirCabinetDifferenceEitherWay()
    {
        // WireHelper adds this up hop by hop along a wire chain.
        Assert.Equal(0.088f, Outlet.A3.ResistanceBetweenTwoConnectedOutlets(Outlet.A5), 4);
        // The result is the same in either order, and None counts as the cabinet itself at zero,
        // so from None to A1 it is A1's full 0.092.
        Assert.Equal(0.088f, Outlet.A5.ResistanceBetweenTwoConnectedOutlets(Outlet.A3), 4);
        Assert.Equal(0.092f, Outlet.None.ResistanceBetweenTwoConnectedOutlets(Outlet.A1), 4);
    }

    [Fact]
    public void WireConnectionStringNamesTheSourceOutletOrTheBoard()
    {
        // The short-circuit exercise shows these strings for the shorted wire.
        Assert.Equal("Eltavle til A1", Outlet.A1.GetWireConnectionString());
        // Outlets fed straight from the board name Eltavle as their source; the others name the
        // upstream outlet, as F feeds L and H2 feeds B2.
        Assert.Equal("Eltavle til G3", Outlet.G3.GetWireConnectionString());
        Assert.Equal("F til L", Outlet.L.GetWireConnectionString());
        Assert.Equal("H2 til B2", Outlet.B2.GetWireConnectionString());
        // An outlet value with no defined name throws instead of returning a string.
        Assert.Throws<ArgumentOutOfRangeException>(() => ((Outlet)26).GetWireConnectionString());
    }

    [Fact]
    public void CabinetResistancesFollowTheTableAndRejectUnknownOutlets()
    {
        var culture = CultureInfo.CurrentCulture;
        try
        {
            // The string form follows the current culture, so the invariant culture fixes the
            // decimal point, and the finally block restores the previous culture for later tests.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            Assert.Equal("0.092", MeasurementHelper.ResistanceFromCabinetString(Outlet.A1));
            Assert.Equal("0.608", MeasurementHelper.ResistanceFromCabinetString(Outlet.D2));
            // None yields 0, the cabinet's own value, which the loop below uses as the upstream
            // value for board-fed outlets.
            Assert.Equal("0", MeasurementHelper.ResistanceFromCabinetString(Outlet.None));
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }

        // Further down a chain the resistance from the cabinet only grows.
        foreach (Outlet outlet in Enum.GetValues<Outlet>())
        {
            if (outlet == Outlet.None) continue;
            // The text before " til " is the source: Eltavle maps to None, and anything else
            // parses back to an outlet, so B2 gives H2.
            var source = outlet.GetWireConnectionString().Split(" til ")[0];
            var upstream = source == "Eltavle" ? Outlet.None : Enum.Parse<Outlet>(source);
            // The check is strictly greater, so an outlet equal to its source would fail; the
            // outlet name in the message shows which one.
            Assert.True(MeasurementHelper.ResistanceFromCabinet(outlet) > MeasurementHelper.ResistanceFromCabinet(upstream), $"{outlet}");
        }
        Assert.Throws<ArgumentOutOfRangeException>(() => MeasurementHelper.ResistanceFromCabinet((Outlet)26));
    }
}
