/*
 * Checks VersionUtils.Compare. Dotted segments compare as numbers (2 < 10, so 1.2.3 < 1.10), a
 * longer version with an equal prefix is greater, and a non-numeric segment gives NotSure.
 */
using Syvelio.Utilities;
using Xunit;

namespace Syvelio.Tests.Foundation;

public class FoundationTests
{
    [Fact]
    public void VersionCompareOrdersNumericSegmentsAndIsUnsureOfOthers()
    {
        Assert.Equal(VersionUtils.ComparisonResult.Less, VersionUtils.Compare("1.2.3", "1.10"));
        Assert.Equal(VersionUtils.ComparisonResult.Greater, VersionUtils.Compare("2.0.1", "2.0"));
        Assert.Equal(VersionUtils.ComparisonResult.Equal, VersionUtils.Compare("3.1", "3.1"));
        Assert.Equal(VersionUtils.ComparisonResult.NotSure, VersionUtils.Compare("3.x", "3.1"));
    }
}
