/*
 * Allows or blocks scanning on an assigned SimplewireScanner by setting its CanScan flag when the
 * action is performed.
 */
using VALLANOR.VALLANOR.Tools.MSBox;
using Syvelio.Foundation.Debug;
using Godot;
using Syvelio.Authoring.Actions;

namespace VALLANOR.VALLANOR.Scripts.Authoring.Actions;

[GlobalClass]
public partial class SetSimplewireScannerStateAction: SyvelioAction
{
    [Export] private SimplewireScanner _simplewireScanner;
    [Export] private bool _canScan;
    
    public override void _Ready()
    {
        base._Ready();
        // Called after base._Ready, so the base action is set up before the scanner reference is
        // checked.
        AssertionExceptionCustom.AssertNotNull(this, _simplewireScanner);
    }

    public override void Perform()
    {
        _simplewireScanner.CanScan = _canScan;
    }
}
