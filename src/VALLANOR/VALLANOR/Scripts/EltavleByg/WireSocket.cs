/*
 * A socket for wire ends. While a wire is carried it is enabled only if IsOnEltavle is set, and
 * dropping a wire disables it. It passes its own socket and desocket events on to the held
 * EltavleWireEnd, and it gives routing points flattened onto its own X. All handlers are hooked in
 * _EnterTree and removed in _ExitTree.
 */
using System.Collections.Generic;
using System.Linq;
using Godot;
using Syvelio.Foundation.Debug;
using Syvelio.Interaction.Common;
using Syvelio.Interaction.InteractionAreas;
using Syvelio.Utilities;

namespace VALLANOR.VALLANOR.Scripts.EltavleByg;

[GlobalClass]
public partial class WireSocket : Socket
{
    public bool IsOnEltavle;
    /// <summary>
    /// The event is static and shared by every WireSocket. Invoking it makes each socket check
    /// whether it holds that interactable and, if so, desocket it.
    /// </summary>
    public static System.Action<Interactable> OnInteractableDestroyed;
    
    /// <summary>
    /// This buffer is reused by GetConnectionPointPositions and cleared on each call, so a returned
    /// sequence changes on the next call.
    /// </summary>
    private readonly List<Vector3> _wireConnectionPointsPositions = new();
    private EltavleWireEnd _socketedWireEnd;
    
    [Export]
    private Node3D WireConnectionPointsParent;
    
    [Export]
    public bool IsTopSide;

    private Node3D[] _wireConnectionPoints;
    
    public override void _EnterTree()
    {
        base._EnterTree();

        AssertionExceptionCustom.AssertNotNull(this, WireConnectionPointsParent);
        // The child order here sets the order of the points returned by
        // GetConnectionPointPositions.
        _wireConnectionPoints =  WireConnectionPointsParent.GetChildrenOfType<Node3D>(false);
        
        EltavleWireEnd.OnWirePickedUp += OnWirePickedUp;
        EltavleWireEnd.OnWireDropped += OnWireDropped;
        OnInteractableDestroyed += TryDesocket;
        OnSocket += SetupSocketedWire;
        OnDesocket += SetupDesocketedWire;
    }

    public override void _ExitTree()
    {
        base._ExitTree();

        EltavleWireEnd.OnWirePickedUp -= OnWirePickedUp;
        EltavleWireEnd.OnWireDropped -= OnWireDropped;
        OnInteractableDestroyed -= TryDesocket;
        OnSocket -= SetupSocketedWire;
        OnDesocket -= SetupDesocketedWire;
    }

    private void SetupSocketedWire()
    {
        // The reference is stored before the wire end is notified. The direct cast requires the
        // socketed interactable to be an EltavleWireEnd.
        _socketedWireEnd = (EltavleWireEnd)ServerSocketedInteractable;
        _socketedWireEnd?.OnSocketed?.Invoke(this);
    }

    private void SetupDesocketedWire()
    {
        // The wire end is notified before the reference is cleared, so its handler runs while this
        // socket still tracks it.
        _socketedWireEnd?.OnDesocketed?.Invoke();
        _socketedWireEnd = null;
    }

    private void TryDesocket(Interactable obj)
    {
        if (ServerSocketedInteractable == obj)
        {
            ServerDesocketInteractable();
        }
    }

    private void OnWireDropped()
    {
        Enabled = false;
    }

    private void OnWirePickedUp()
    {
        Enabled = IsOnEltavle;
    }

    /// <summary>
    ///  Need to clone points since they are modified.
    /// </summary>
    public IEnumerable<Vector3> GetConnectionPointPositions(bool reverseOrder, bool selectFirstOnly)
    {
        _wireConnectionPointsPositions.Clear();
        
        // Only the first point is used here, and First throws if there are no points. Every
        // point's X is replaced by the socket's global X: with the socket at X 5, point (3,1,2)
        // becomes (5,1,2).
        if (selectFirstOnly)
        {
            var point = _wireConnectionPoints.First().GlobalPosition;
            point.X = GlobalPosition.X;
            _wireConnectionPointsPositions.Add(point);
            return _wireConnectionPointsPositions;
        }
        
        // The reverse loop walks from the last child to the first. With points A, B, C it yields
        // C, B, A.
        if (reverseOrder)
        {
            for (int i = _wireConnectionPoints.Length - 1; i >= 0; i--)
            {
                var point = _wireConnectionPoints[i].GlobalPosition;
                point.X = GlobalPosition.X;
                _wireConnectionPointsPositions.Add(point);
            }
            
            return _wireConnectionPointsPositions;
        }
        
        for (var i = 0; i < _wireConnectionPoints.Length; i++)
        {
            var point = _wireConnectionPoints[i].GlobalPosition;
            point.X = GlobalPosition.X;
            _wireConnectionPointsPositions.Add(point);
        }
        
        return _wireConnectionPointsPositions;
    }
}
