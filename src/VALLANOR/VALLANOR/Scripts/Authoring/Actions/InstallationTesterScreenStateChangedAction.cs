/*
 * Performing this action raises a static notification for whatever listeners have subscribed.
 */
using Syvelio.Authoring.Actions;
using Godot;

namespace VALLANOR.VALLANOR.Scripts.Authoring.Actions;

[GlobalClass]
public partial class InstallationTesterScreenStateChangedAction : SyvelioAction
{
    public static System.Action OnScreenStateChanged;

    public override void Perform()
    {
        // Does nothing when no listener is subscribed.
        OnScreenStateChanged?.Invoke();
    }
}
