/*
 * Checks that InventoryService turns each request method into its own event. Retrieve, state
 * request and clear each reach only their own listener, in call order, and the deposit listener
 * stays silent.
 */
using System.Collections.Generic;
using Godot;
using Syvelio.Inventory;
using Xunit;

namespace Syvelio.Tests.Inventory;

public class InventoryTests
{
    [Fact]
    public void InventoryServiceRelaysEachRequestToItsOwnListeners()
    {
        // The hotbar and clipboard ask through this service; the tracker and status listen.
        IInventoryService service = new InventoryService();
        var heard = new List<string>();
        service.OnRetrieveItem += e => heard.Add($"retrieve {e.UserId} {e.InteractorPosition}");
        service.OnCurrentItemsRequested += () => heard.Add("state");
        service.OnClearInventoryItems += e => heard.Add($"clear {e.UserId}");
        service.OnDepositItem += e => heard.Add("deposit");

        service.RetrieveItem("u1", null!, new Vector3(1, 2, 3));
        service.RequestInventoryStateForUser();
        service.ClearInventoryItems("u2");

        // The retrieve event carries the user id and the interactor position unchanged.
        Assert.Equal(new[] { $"retrieve u1 {new Vector3(1, 2, 3)}", "state", "clear u2" }, heard);
    }
}
