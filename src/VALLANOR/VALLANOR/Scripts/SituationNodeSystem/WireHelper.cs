/*
 * Searches for a path of same-colored wires between two wire ends across outlets, then adds up the
 * resistance along that path. TryGetConnection and TryGetConnectionViaNexus call each other in
 * turn: the first crosses pointA's wire to the situation on its other side, and the second tries
 * each same-colored wire at that situation. checkedWires stops a wire from being crossed again in
 * either direction. successfulTraversal records the next outlet chosen for each outlet and color;
 * an entry is added on the way in and removed on backtracking. The static FoundShortCircuit flag,
 * reset by MeasureResistance, allows at most one short circuit jump per measurement.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALLANOR.VALLANOR.Scripts.Helper;
using Godot;
using Syvelio.Foundation.Observability;

namespace VALLANOR.VALLANOR.Scripts.SituationNodeSystem;

public static class WireHelper
{
    /// <summary>
    /// Set once a short circuit jump is taken and left set after backtracking, so no later step in
    /// the same search takes another jump.
    /// </summary>
    static bool FoundShortCircuit = false;
    public static bool MeasureResistance(Situation from, WireEnd pointA, WireEnd pointB, HashSet<Tuple<Outlet, WireEnd.WireColor, Outlet>> checkedWires, Dictionary<Tuple<Outlet, WireEnd.WireColor>, HashSet<Outlet>> successfulTraversal, out float resistance)
    {
        FoundShortCircuit = false;
        var success = TryGetConnection(from, pointA, pointB, checkedWires, successfulTraversal);
        float totalResistance = 0;
        if (success)
        {
            var s = "";
            // The first entry gives the starting outlet and color, and each later entry adds the
            // resistance from current to its single target.
            var colorOfCurrentPath = successfulTraversal.First().Key.Item2;
            var current = successfulTraversal.First().Key.Item1;
            s += $"{current}";
            foreach (var keyValuePair in successfulTraversal)
            {
                // Backtracking empties a set but leaves its key in place, so an empty entry adds
                // no step.
                if (keyValuePair.Value.Count == 0)
                    continue;
                if (keyValuePair.Value.Count > 1)
                {
                    Log.Write("More than one direction detected. The current should only follow one path.", LogLevel.Error);
                    continue;
                }
                var next = keyValuePair.Value.First();
                var currentColor = keyValuePair.Key.Item2;
                // A change of color marks the short circuit jump, which adds no resistance and
                // only moves current to next.
                if (colorOfCurrentPath != currentColor)
                {
                    colorOfCurrentPath = currentColor;
                    s += $"(ShortCircuit)";
                    current = next;
                    continue;
                }
                var resistanceBetweenTwoConnectedOutlets = current.ResistanceBetweenTwoConnectedOutlets(next);
                totalResistance += resistanceBetweenTwoConnectedOutlets;
                s += $"({resistanceBetweenTwoConnectedOutlets}){next}";
                current = next;
            }
            GD.Print(s);
        }
        // A failed search reports infinite resistance.
        resistance = success ? totalResistance : float.PositiveInfinity;
        return success;
    }

    public static bool TryGetConnection(Situation from, WireEnd pointA, WireEnd pointB, HashSet<Tuple<Outlet, WireEnd.WireColor, Outlet>> checkedWires, Dictionary<Tuple<Outlet, WireEnd.WireColor>, HashSet<Outlet>> successfulTraversal)
    {
        // Define from and to.
        var source = from;
        // Coming from the wire's own Situation the step crosses to NextSituation, otherwise it
        // crosses back to Situation. A null target is a wire with no far end.
        var target = from == pointA.Situation ? pointA.NextSituation : pointA.Situation;
        if (target is null)
            return false;
        
        // Add current condition to checked wires so that we can't make this step twice.
        var connectionForwards = new Tuple<Outlet, WireEnd.WireColor, Outlet>(source.OutletId, pointA.Color, target.OutletId);
        var connectionBackwards = new Tuple<Outlet, WireEnd.WireColor, Outlet>(target.OutletId, pointA.Color, source.OutletId);

        
        
        var shortCircuitConnection = pointA.ShortCircuitConnection;
        var currentTraversal = new Tuple<Outlet, WireEnd.WireColor>(source.OutletId, pointA.Color);
        // TryAdd keeps any existing set, so steps from the same outlet and color share one set of
        // targets.
        successfulTraversal.TryAdd(currentTraversal, new HashSet<Outlet>());
        successfulTraversal.TryGetValue(currentTraversal, out var outlets);
        
        // pointA is the short circuit.
        if (shortCircuitConnection is not null && !FoundShortCircuit)
        {
            // Add target to result.
            outlets.Add(target.OutletId);
            FoundShortCircuit = true;
            GD.Print("Short circuit");
            // The linked end must touch the current source situation.
            if (source != shortCircuitConnection.Situation && source != shortCircuitConnection.NextSituation)
            {
                Log.Write("Short circuit wire is not configured correctly", LogLevel.Error);
                return false;
            }
            if (TryGetConnectionViaNexus(null, target, shortCircuitConnection, pointB, checkedWires, successfulTraversal, true))
                return true;
            // Remove target from result.
            outlets.Remove(target.OutletId);
        }
        
        
        // Notice the circular case, where you get from outlet A via some wires to outlet B, and then back to A by going along B's wires.
        if (!checkedWires.Add(connectionForwards) || !checkedWires.Add(connectionBackwards))
        {
            GD.Print($"Trying to do circular traversal: {connectionForwards}");
            return false;
        }
        
        
        GD.Print($"Checking connection: {connectionForwards}");
        // Add target to result.
        outlets.Add(target.OutletId);
        
        // Check if the correct wire has been reached.
        if (pointA == pointB || pointA.OtherWireEnd == pointB)
            return true;
        

        if (TryGetConnectionViaNexus(source, target, pointA, pointB, checkedWires, successfulTraversal))
            return true;

        GD.Print($"Dead end: {connectionForwards}");
        // Remove target from result.
        outlets.Remove(target.OutletId);
        return false;
    }
    
    private static bool TryGetConnectionViaNexus(Situation fromNexus, Situation nexus, WireEnd pointA, WireEnd pointB, HashSet<Tuple<Outlet, WireEnd.WireColor, Outlet>> checkedWires, Dictionary<Tuple<Outlet, WireEnd.WireColor>, HashSet<Outlet>> successfulTraversal, bool ignoreSplit = false)
    {
        // A split situation blocks the search, except for the short circuit jump.
        if (!ignoreSplit && nexus.CurrentSituationState == SituationState.Split)
        {
            GD.Print($"Encountered split: {nexus.OutletId}");
            return false;
        }
        
        // Check if right wires are available.
        nexus.TryGetWires(pointA.Color, out var wireEnds);
        foreach (var wireEnd in wireEnds)
        {
            // Don't repeat check.
            if (wireEnd == pointA)
                continue;
            // Don't check wires of source.
            if (wireEnd.Situation == fromNexus || wireEnd.NextSituation == fromNexus)
                continue;
                
            // The first successful branch ends the search, and the remaining wires are not tried.
            if (TryGetConnection(nexus, wireEnd, pointB, checkedWires, successfulTraversal))
                return true;
        }

        return false;
    }
}
