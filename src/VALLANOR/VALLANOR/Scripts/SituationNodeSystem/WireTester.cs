/*
 * Measures resistance between two wire ends and shows the result on the installation tester's R200
 * screen. Inspector flags checked in _Process fire a test measurement or a short-circuit
 * selection, and each flag is reset so the action runs once. TryDoMeasurement fills PointA and
 * PointB from the probe sockets before calling DoMeasurement, which needs both points set. After
 * writing the result, it logs the expected short-circuit connection and the path that WireHelper
 * traversed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALLANOR.VALLANOR.Scripts.EltavleByg;
using VALLANOR.VALLANOR.Scripts.Helper;
using VALLANOR.VALLANOR.Tools.Installationtester;
using VALLANOR.VALLANOR.Tools.Probes;
using Godot;
using Syvelio.Foundation.Observability;
using Syvelio.Utilities;

namespace VALLANOR.VALLANOR.Scripts.SituationNodeSystem;

[GlobalClass]
public partial class WireTester : Node
{
    /// <summary>
    /// DoTest, DoShortCircuit and DoRandomShortCircuit are one-shot triggers, cleared in _Process
    /// before their action runs.
    /// </summary>
    [Export] public bool DoTest = false;
    [Export] public WireEnd PointA;
    [Export] public WireEnd PointB;

    [Export] public bool DoShortCircuit = false;
    [Export] public bool DoRandomShortCircuit = false;

    /// <summary>
    /// _targetIndex and _color are used only by the DoShortCircuit trigger; _shortCircuitType is
    /// used by both short-circuit triggers.
    /// </summary>
    [Export] private int _targetIndex;
    [Export] private ShortCircuitExercise.ShortCircuitType _shortCircuitType;
    [Export] private int _color;
    [Export] private InstallationTester _installationTester;
    [Export] private ShortCircuitExercise _shortCircuitExercise;

    /// <summary>
    /// Visited (outlet, color, outlet) triples passed to WireHelper; replaced with a new set before
    /// each measurement.
    /// </summary>
    private HashSet<Tuple<Outlet, WireEnd.WireColor, Outlet>> _checkedWires = new();
    /// <summary>
    /// Maps each (outlet, color) to the outlets reached from it, filled by WireHelper and used only
    /// to build the logged path.
    /// </summary>
    private readonly Dictionary<Tuple<Outlet, WireEnd.WireColor>, HashSet<Outlet>> _successfulTraversal = new();

    public override void _Process(double delta)
    {
        base._Process(delta);
        if (DoTest)
        {
            DoTest = false;
            DoMeasurement();
        }

        if (DoShortCircuit)
        {
            DoShortCircuit = false;
            _shortCircuitExercise.SelectWire(_targetIndex, _shortCircuitType, _color);
        }
        
        if (DoRandomShortCircuit)
        {
            DoRandomShortCircuit = false;
            _shortCircuitExercise.SelectRandomOutlet(_shortCircuitType);
        }
    }

    public bool TryDoMeasurement()
    {
        bool endFound = false;
        bool secondEndFound = false;

        // Probes with no socket are skipped. The first socket holding wire ends sets PointA, and
        // each later one overwrites PointB, so with three sockets the last one wins.
        foreach (Probe probe in _installationTester.CurrentProcedureProbes)
        {
            if (ProbeHelper.TryGetSocket(_installationTester, probe, out ProbeSocket? probeSocket))
            {
                WireEnd[] wireEnds = probeSocket.GetChildrenOfType<WireEnd>();
                if (wireEnds.Any())
                {
                    if (!endFound)
                    {
                        endFound = true;
                        PointA = wireEnds.First();
                    }
                    else
                    {
                        secondEndFound = true;
                        PointB = wireEnds.First();
                    }
                }
                else
                {
                    // A socket with no wire end aborts at once, and PointA may already have been
                    // changed by then.
                    return false;
                }
            }
        }

        // Without wire ends in at least two sockets there is nothing to measure between.
        if (!secondEndFound)
        {
            return false;
        }

        DoMeasurement();

        return true;
    }

    private void DoMeasurement()
    {
        // Fresh state stops wires visited in an earlier measurement from blocking this traversal.
        _checkedWires = new();
        _successfulTraversal.Clear();
        bool success = WireHelper.MeasureResistance(PointA.Situation, PointA, PointB, _checkedWires, _successfulTraversal,
                out float resistance);
        if (success)
        {
            // F3 gives three decimals, so 0.1234 shows as 0.123.
            _installationTester.Screen.R200Screen.SetResistance(resistance.ToString("F3"));
        }
        else
        {
            _installationTester.Screen.R200Screen.SetResistance(">200MΩ");
        }
        
        // Returning here skips the path logging, but the resistance has already been written to
        // the screen.
        if (WireEnd.ShortCircuitConnectionSingleton == null || WireEnd.ShortCircuitConnectionSingleton.NextSituation == null)
        {
            Log.Write("There should be a short circuit.", LogLevel.Error, LogContext.None);
            return;
        }
        
        (Outlet, WireEnd.WireColor, WireEnd.WireColor) shortCircuitWire = _shortCircuitExercise.SelectedWire;

        // When PointA has no next situation, the log shows Outlet.None as the target.
        Outlet targetedOutlet = PointA.NextSituation?.OutletId ?? Outlet.None;
        // This is logged text only; it is built as "fromOutlet>toOutlet colorA>colorB via
        // outlet/nextOutlet(color/color)".
        string desiredConnection = $"{PointA.Situation.OutletId}>{targetedOutlet} {PointA.Color}>{PointB.Color} via {WireEnd.ShortCircuitConnectionSingleton.Situation.OutletId}/{WireEnd.ShortCircuitConnectionSingleton.NextSituation.OutletId}({shortCircuitWire.Item2}/{shortCircuitWire.Item3})";
        Log.Write("Desired connection: " + desiredConnection, LogLevel.Info, LogContext.None);
        Log.Write($"Result: {success} Resistance: {resistance}", LogLevel.Info, LogContext.None);
        if (success && _successfulTraversal.Count > 0)
        {
            // The path starts at the first entry's outlet and color, and each color change inserts
            // "(old->new)". For example, (A1, c1)->{A2} followed by (A2, c2)->{A3} yields
            // "A1->A2(c1->c2)->A3".
            WireEnd.WireColor currentColor = _successfulTraversal.First().Key.Item2;
            string line = "";
            line += $"{(_successfulTraversal.First().Key.Item1)}";
            foreach (KeyValuePair<Tuple<Outlet, WireEnd.WireColor>, HashSet<Outlet>> item in _successfulTraversal)
            {
                // Entries with empty sets are skipped entirely, so they never trigger a
                // color-change marker.
                if (item.Value.Count > 0)
                {
                    WireEnd.WireColor color = item.Key.Item2;
                    if (currentColor != color)
                    {
                        line += $"({currentColor}->{color})";
                        currentColor = color;
                    }

                    foreach (Outlet outlet in item.Value)
                    {
                        line += $"->{outlet}";
                    }
                }
            }

            if (line != "")
            {
                Log.Write("Path: " + line, LogLevel.Info, LogContext.None);
            }
        }
    }
}
