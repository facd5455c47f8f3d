/*
 * Lays out components along a mounting plate between a start and an end marker, running on the
 * server only. Static events from Komponent, KomponentSocket and EltavleWireEnd drive it. Grabbing
 * a component moves and sizes the empty _currentSocket into the first gap wide enough for it.
 * Socketing adds a fresh empty socket after a short delay, and desocketing frees that socket and
 * re-places the empty one. OnMontagePladeUpdated is raised after each socket or desocket.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Godot;
using Syvelio.Foundation.Debug;
using Syvelio.Foundation.Observability;
using Syvelio.Utilities;

namespace VALLANOR.VALLANOR.Scripts.EltavleByg;

[GlobalClass]
public partial class MontagePlade : Node3D
{
    public static Action OnMontagePladeUpdated;
    /// <summary>
    /// Slack used in the overlap test, so a component that ends within 0.01 of the next occupied
    /// span's start still fits before it.
    /// </summary>
    private const float ErrorTolerance = 0.01f;
    [Export] private PackedScene _socketScene;
    [Export] private Node3D _startPosition;
    [Export] private Node3D _endPosition;
    [Export] private float _gapBetweenComponents = 0.01f;
    public readonly List<KomponentSocket> Sockets = new();
    private float _currentComponentWidth;
    private Komponent _heldInteractable;
    private KomponentSocket _currentSocket;

    public override void _Ready()
    {
        base._Ready();
        AssertionExceptionCustom.AssertNotNull(this, _socketScene);
        AssertionExceptionCustom.AssertNotNull(this, _startPosition);
        AssertionExceptionCustom.AssertNotNull(this, _endPosition);

        // Clients neither process nor subscribe, so all socket bookkeeping happens on the server.
        if (!Multiplayer.IsServer())
        {
            SetProcess(false);
            return;
        }

        Komponent.OnInteractKomponent += OnInteract;
        Komponent.OnInteractStopKomponent += OnInteractStop;
        KomponentSocket.OnSocketKomponentSocket += OnSocket;
        KomponentSocket.OnDesocketKomponentSocket += OnDesocket;
        EltavleWireEnd.OnWirePickedUp += OnWirePickedUp;
        EltavleWireEnd.OnWireDropped += OnWireDropped;

        CreateSocket();
    }

    public override void _ExitTree()
    {
        // These handlers sit on static events, so they must be detached here or the removed node
        // would keep receiving calls.
        base._ExitTree();
        if (!Multiplayer.IsServer())
        {
            return;
        }

        Komponent.OnInteractKomponent -= OnInteract;
        Komponent.OnInteractStopKomponent -= OnInteractStop;
        KomponentSocket.OnSocketKomponentSocket -= OnSocket;
        KomponentSocket.OnDesocketKomponentSocket -= OnDesocket;
        EltavleWireEnd.OnWirePickedUp -= OnWirePickedUp;
        EltavleWireEnd.OnWireDropped -= OnWireDropped;
    }

    private void OnInteract(Komponent komponent)
    {
        _heldInteractable = komponent;
        UpdateCurrentSocket(komponent);
        // Wire sockets on a held component stay off until OnSocket turns them on after it has been
        // placed.
        komponent.SetWireSocketsActivation(false);
    }

    private void UpdateCurrentSocket(Komponent komponent)
    {
        // Only the empty current socket is moved, and it is disabled when no gap between the
        // markers can take this component's width.
        var socket = _currentSocket;
        if (!TryGetFirstPositionWhereSocketWillFit(komponent, out var StartPositionX))
        {
            socket.Enabled = false;
            return;
        }

        socket.Enabled = true;

        if (socket.ServerSocketedInteractable != null)
        {
            Log.Write("Socketed", LogLevel.Error);
            return;
        }

        // The start marker's transform supplies orientation and Y/Z. Only X is replaced with the
        // centre of the free gap, and the box is widened to the component's width so later fits
        // measure the real span.
        socket.GlobalTransform = _startPosition.GlobalTransform;
        var position = socket.GlobalPosition;
        var kompWidth = GetEltavleKomponentWidth(komponent);
        position.X = StartPositionX;
        socket.GlobalPosition = position;
        ModifySocketShape(socket, kompWidth);
    }

    private void OnInteractStop(Komponent interactable)
    {
        if (_heldInteractable != null)
        {
            // Releasing re-enables the newest socket, which UpdateCurrentSocket may have disabled
            // for lack of room.
            Sockets.Last().Enabled = true;
            _heldInteractable = null;
        }
    }

    private async void OnSocket(KomponentSocket komponentSocket, Komponent komponent)
    {
        // Ignores sockets belonging to other plates and anything socketed that isn't a Komponent.
        if (komponent == null || !Sockets.Contains(komponentSocket))
        {
            return;
        }

        _currentComponentWidth += _gapBetweenComponents + GetEltavleKomponentWidth(komponent);

        // During the wait the socket may be desocketed and removed, so membership is checked again
        // before adding the next empty socket.
        await Task.Delay(100);
        if (!Sockets.Contains(komponentSocket))
        {
            return;
        }

        CreateSocket();
        komponent.SetWireSocketsActivation(true);
        OnMontagePladeUpdated?.Invoke();
    }

    private void OnDesocket(KomponentSocket komponentSocket, Komponent komponent)
    {
        if (!Sockets.Contains(komponentSocket))
        {
            return;
        }

        // Uses the socket's box width, which ModifySocketShape set to the component's width.
        _currentComponentWidth -= _gapBetweenComponents + GetSocketWidth(komponentSocket);

        DestroySocket(komponentSocket);
        // If the removed socket was the empty one offered for placement, a new one takes its
        // place.
        if (_currentSocket == komponentSocket)
        {
            CreateSocket();
        }

        if (_heldInteractable == null)
        {
            Log.Write("No interactable held.", LogLevel.Error);
            return;
        }

        // Freed space can allow an earlier position for the component still in hand.
        UpdateCurrentSocket(_heldInteractable);

        OnMontagePladeUpdated?.Invoke();
    }

    private void OnWirePickedUp()
    {
        // Components sitting in sockets are disabled while a wire end is carried; OnWireDropped
        // re-enables the same set.
        foreach (var socket in Sockets)
        {
            if (socket.ServerSocketedInteractable != null)
            {
                socket.ServerSocketedInteractable.Enabled = false;
            }
        }
    }

    private void OnWireDropped()
    {
        foreach (var socket in Sockets)
        {
            if (socket.ServerSocketedInteractable != null)
            {
                socket.ServerSocketedInteractable.Enabled = true;
            }
        }
    }

    private void CreateSocket()
    {
        var socket = _socketScene.Instantiate<KomponentSocket>();
        AddChild(socket);
        Sockets.Add(socket);

        _currentSocket = socket;
    }

    private void DestroySocket(KomponentSocket komponentSocket)
    {
        Sockets.Remove(komponentSocket);
        komponentSocket.QueueFree();
    }

    private bool TryGetFirstPositionWhereSocketWillFit(Komponent komponent, out float positionX)
    {
        positionX = float.NegativeInfinity;
        var kompWidth = GetEltavleKomponentWidth(komponent);

        var nextComponentPositionX = _startPosition.GlobalPosition.X;

        // Each filled socket becomes an X span from its left edge to its right edge plus the gap;
        // empty sockets are skipped.
        var occupiedSpaces = new List<Vector2>();
        foreach (var socket in Sockets)
        {
            var socketPositionX = socket.GlobalPosition.X;
            var socketWidth = GetSocketWidth(socket);
            if (socket.ServerSocketedInteractable != null)
            {
                occupiedSpaces.Add(new Vector2(socketPositionX - socketWidth / 2,
                    socketPositionX + socketWidth / 2 + _gapBetweenComponents));
            }
        }

        //Sort the occupied spaces from low to high
        for (var i = 0; i < occupiedSpaces.Count - 1; i++)
        {
            for (var j = i + 1; j < occupiedSpaces.Count; j++)
            {
                if (occupiedSpaces[i].X > occupiedSpaces[j].X)
                {
                    (occupiedSpaces[i], occupiedSpaces[j]) = (occupiedSpaces[j], occupiedSpaces[i]);
                }
            }
        }

        //Find Nextposition
        for (var i = 0; i < occupiedSpaces.Count; i++)
        {
            // The candidate start jumps to the end of any span it would run into. Example: start
            // 0, width 0.1, gap 0.01, span (0, 0.11): 0.11 ≥ 0.01, so the start becomes 0.11; with
            // the end marker at 1 it fits, and the centre returned is 0.16.
            if (nextComponentPositionX + kompWidth + _gapBetweenComponents >= occupiedSpaces[i].X + ErrorTolerance)
            {
                nextComponentPositionX = occupiedSpaces[i].Y;
            }
        }

        // Fails when the component plus its trailing gap would reach the end marker.
        if (nextComponentPositionX + kompWidth + _gapBetweenComponents >= _endPosition.GlobalPosition.X)
        {
            return false;
        }

        // Sockets are placed by their centre, so half the width is added to the left edge.
        positionX = nextComponentPositionX + kompWidth / 2;
        return true;
    }

    private float GetSocketWidth(Syvelio.Interaction.InteractionAreas.Socket socket)
    {
        return GetSocketShape(socket).Size.X;
    }

    public void ModifySocketShape(KomponentSocket socket, float newWidth)
    {
        // Duplicating the box before resizing limits the new width to this socket's
        // CollisionShape3D. The first direct CollisionShape3D child must hold a BoxShape3D.
        var children = HierarchyUtils.GetChildrenOfType<CollisionShape3D>(socket, recursive: false);
        var collisionShape = children[0];
        var box = (BoxShape3D)(collisionShape.Shape as BoxShape3D).Duplicate();
        var size = box.Size;
        size.X = newWidth;
        box.Size = size;
        collisionShape.Shape = box;
    }

    private BoxShape3D GetSocketShape(Syvelio.Interaction.InteractionAreas.Socket socket)
    {
        return HierarchyUtils.GetChildrenOfType<CollisionShape3D>(socket, recursive: false)[0].Shape as BoxShape3D;
    }

    /// <summary>
    /// Width is the X size of the box on the first direct CollisionShape3D child, the same measure
    /// used for socket boxes.
    /// </summary>
    private static float GetEltavleKomponentWidth(Komponent komponent)
    {
        var shapes = HierarchyUtils.GetChildrenOfType<CollisionShape3D>(komponent, recursive: false);
        return (shapes[0].Shape as BoxShape3D).Size.X;
    }
}
