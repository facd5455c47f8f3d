/*
 * Extension methods that search a Godot node tree by type, either collecting matching children,
 * optionally through all descendants, or walking up to the nearest matching ancestor.
 */
using Godot;
using System.Collections.Generic;
using System.Linq;

namespace Syvelio.Utilities
{
    public static class HierarchyUtils
    {
        public static T[] GetChildrenOfType<T>(this Node node, bool recursive = false) where T:Node
        {
            var result = new List<T>();

            for (var i = 0; i < node.GetChildCount(); i ++ )
            {
                var child = node.GetChild(i) as T;
                if ( child != null )
                {
                    result.Add(child);
                }

                // Recursion runs for every child, matching or not, so matches under a non-matching
                // child are still found. The order is depth-first: for child A with child B, then
                // child C, all of type T, the result is [A, B, C].
                if ( recursive)
                {
                    var children = GetChildrenOfType<T>(node.GetChild(i), recursive);
                    result.AddRange(children);
                }
            }

            return result.ToArray();
        }

        public static T GetParentOfType<T>(this Node node) where T:Node
        {
            // The search starts at the parent, so the node itself is never returned, and null
            // comes back once the root passes without a match.
            while (true)
            {
                var parent = node.GetParent();

                if ( parent is null )
                {
                    return null;
                }

                if ( parent is T typedParent )
                {
                    return typedParent;
                }
                else
                {
                    node = parent;
                }
            }
        }
    }
}
