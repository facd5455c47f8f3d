using System;
using Syvelio.Foundation;
using Syvelio.Foundation.Debug;
using Syvelio.Foundation.DependencyInversion.Services;
using Syvelio.Foundation.Observability;
using Syvelio.Utilities;
using Xunit;

namespace Syvelio.Tests.Foundation;

public class FoundationTests {
    private interface IUnregisteredService { }
    private interface IRegisteredService { }
    private class RegisteredService : IRegisteredService { }

    [Fact]
    public void LogSendsEachLevelToItsConsoleCallAndWritesOnlyOnceMessagesOnce() {
        var lines = RecordingConsole.Instance.Lines;
        var id = Guid.NewGuid().ToString();
        Log.Write("error " + id, LogLevel.Error);
        Log.Write("warning " + id, LogLevel.Warning, LogContext.Server);
        Log.Write("info " + id);
        Log.Write("once " + id, LogLevel.Info, onlyOnce: true);
        Log.Write("once " + id, LogLevel.Info, onlyOnce: true);

        lock (lines) {
            Assert.Contains("error: error " + id, lines);
            Assert.Contains("warning: [Server] warning " + id, lines);
            Assert.Contains("info: info " + id, lines);
            Assert.Single(lines, l => l == "info: once " + id);
        }
    }

    [Fact]
    public void ServiceLocatorReturnsTheRegisteredInstanceAndThrowsNamingAMissingService() {
        var service = new RegisteredService();
        AppServiceLocator.Register<IRegisteredService>(service);
        AppServiceLocator.Register<IRegisteredService>(new RegisteredService());

        Assert.Same(service, AppServiceLocator.Get<IRegisteredService>());
        Assert.False(AppServiceLocator.IsServiceRegistered<IUnregisteredService>());
        var error = Assert.Throws<InvalidOperationException>(() => AppServiceLocator.Get<IUnregisteredService>());
        Assert.Contains(nameof(IUnregisteredService), error.Message);
    }

    [Fact]
    public void AssertsThrowNamingTheOwnerAndWhatWasNullOrEmpty() {
        var owner = new FoundationTests();
        object? missing = null;
        int[] empty = Array.Empty<int>();

        var notNull = Assert.Throws<AssertionException>(() => AssertionExceptionCustom.AssertNotNull(owner, missing));
        Assert.Contains(nameof(FoundationTests), notNull.Message);
        Assert.Contains(nameof(missing), notNull.Message);
        var notEmpty = Assert.Throws<AssertionException>(() => owner.AssertArrayNotNullOrEmpty(empty));
        Assert.Contains(nameof(empty), notEmpty.Message);
        owner.AssertNotNull(owner);
        AssertionExceptionCustom.AssertArrayNotNullOrEmpty(owner, new[] { 1 });
    }

    [Fact]
    public void SessionModeFactoriesBuildTheRecordsTheAppSwitchesOn() {
        var direct = SessionMode.Direct("Default", new ServerInfo("127.0.0.1", 5556));
        var lanHost = SessionMode.LanHost("Training");

        Assert.Equal("Default", direct.RoomName);
        Assert.Null(direct.DesiredSpawnPointGroup);
        Assert.Equal("Default", lanHost.RoomName);
        Assert.Equal("Training", lanHost.SessionTitle);
        Assert.IsNotType<SessionModeWithCrossRoomFeatures>(SessionMode.None);
    }

    [Fact]
    public void VersionCompareOrdersNumericSegmentsAndIsUnsureOfOthers() {
        Assert.Equal(VersionUtils.ComparisonResult.Less, VersionUtils.Compare("1.2.3", "1.10"));
        Assert.Equal(VersionUtils.ComparisonResult.Greater, VersionUtils.Compare("2.0.1", "2.0"));
        Assert.Equal(VersionUtils.ComparisonResult.Equal, VersionUtils.Compare("3.1", "3.1"));
        Assert.Equal(VersionUtils.ComparisonResult.NotSure, VersionUtils.Compare("3.x", "3.1"));
    }
}
