/*
 * Compares dotted version strings segment by segment as integers, recursing on the remaining
 * segments after each tie. E.g. "1.2" vs "1.10" gives Less; "1.2" vs "1.2.0" gives Less since the
 * shorter runs out first; a non-numeric segment reached before any difference gives NotSure.
 */
using Godot;
using Godot.Collections;
using System;

namespace Syvelio.Utilities;

public static class VersionUtils
{
  public enum ComparisonResult
  {
    Less = 0,
    Equal = 1,
    Greater = 2,
    NotSure = 3
  }

  public static ComparisonResult Compare(string versionA, string versionB)
  {
    string[] competitorSegments = versionA.Split('.');
    string[] builtInSegments = versionB.Split('.');
    return CompareSegments(competitorSegments, builtInSegments);
  }

  private static ComparisonResult CompareSegments(string[] a, string[] b)
  {
    if (a.Length == 0 && b.Length == 0)
      return ComparisonResult.Equal;
    if (b.Length == 0)
      return ComparisonResult.Greater;
    if (a.Length == 0)
      return ComparisonResult.Less;
    if (!int.TryParse(a[0], out int num) || !int.TryParse(b[0], out int result))
      return ComparisonResult.NotSure;
    if (num < result)
      return ComparisonResult.Less;
    return num > result ? ComparisonResult.Greater : CompareSegments(a[1..], b[1..]);
  }
}
