/*
 * Makes a colored spool that shows a destroy interactable while any wire end is held and a spawn
 * interactable otherwise. _Ready tints every child mesh to match the exported color and subscribes
 * to the static pick-up and drop events of wire ends. It also hooks the destroy interactable to
 * TryDestroyWire, which frees the held wire and raises the drop event so spools switch back.
 */
using Godot;
using Syvelio.Foundation.Debug;
using Syvelio.Interaction.Common;
using Syvelio.Utilities;

namespace VALLANOR.VALLANOR.Scripts.EltavleByg;

[GlobalClass]
public partial class WireSpool : Node3D
{
    [Export] private Interactable _destroyInteractable;
    [Export] private Interactable _spawnInteractable;
    [Export] private EltavleWire.EltavleWireColor _color;

    /// <summary>
    /// Lambdas are kept in fields so _ExitTree can remove the same delegate instances from the
    /// static events.
    /// </summary>
    private System.Action _onWirePickedUp;
    private System.Action _onWireDropped;

    public EltavleWire.EltavleWireColor GetColor() => _color;

    public override void _Ready()
    {
        base._Ready();

        AssertionExceptionCustom.AssertNotNull(this, _spawnInteractable);
        AssertionExceptionCustom.AssertNotNull(this, _destroyInteractable);

        _destroyInteractable.OnStart += TryDestroyWire;

        _onWirePickedUp = () => Activate(true);
        _onWireDropped = () => Activate(false);
        EltavleWireEnd.OnWirePickedUp += _onWirePickedUp;
        EltavleWireEnd.OnWireDropped += _onWireDropped;

        foreach (var mesh in this.GetChildrenOfType<MeshInstance3D>(true))
        {
            // A fresh material per mesh, set as an override, replaces whatever material the mesh
            // had.
            var newMaterial = new StandardMaterial3D();
            {
                // A color outside the six listed values throws here during _Ready.
                newMaterial.AlbedoColor = _color switch
                {
                    EltavleWire.EltavleWireColor.Blue => Colors.Blue,
                    EltavleWire.EltavleWireColor.Green => Colors.Green,
                    EltavleWire.EltavleWireColor.Brown => Colors.Brown,
                    EltavleWire.EltavleWireColor.Black => Colors.Black,
                    EltavleWire.EltavleWireColor.Gray => Colors.Gray,
                    EltavleWire.EltavleWireColor.Red => Colors.Red,
                    _ => throw new System.ArgumentOutOfRangeException(nameof(_color), _color, null)
                };
            }
            mesh.MaterialOverride = newMaterial;
        }
    }

    public override void _ExitTree()
    {
        base._ExitTree();
        
        // The events are static, so without removal they would keep calling into a freed spool.
        EltavleWireEnd.OnWirePickedUp -= _onWirePickedUp;
        EltavleWireEnd.OnWireDropped -= _onWireDropped;
    }

    /// <summary>
    /// true while a wire is held, which enables and shows only destroy; false does the reverse.
    /// </summary>
    private void Activate(bool activate)
    {
        _destroyInteractable.Enabled = activate;
        _destroyInteractable.SetVisible(activate);
        _spawnInteractable.Enabled = !activate;
        _spawnInteractable.SetVisible(!activate);
    }

    private void TryDestroyWire()
    {
        // Does nothing when no wire end is held.
        if (EltavleWireEnd.CurrentlyHeldWireEnd == null) return;
        var parentWire = EltavleWireEnd.CurrentlyHeldWireEnd.GetParent<EltavleWire>();
        var children = parentWire.GetChildrenOfType<EltavleWireEnd>(false);
        // Each end of the wire is reported to sockets before the wire is queued for freeing.
        foreach (var end in children)
            WireSocket.OnInteractableDestroyed?.Invoke(end);
        parentWire.QueueFree();
        EltavleWireEnd.CurrentlyHeldWireEnd = null;
        // Clears the held end and raises the drop event so every subscribed spool, this one
        // included, turns spawn back on.
        EltavleWireEnd.OnWireDropped?.Invoke();
    }
}
