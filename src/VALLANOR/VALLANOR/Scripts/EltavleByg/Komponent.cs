/*
 * Tracks which MontagePlade a placed part sits on and relays its interaction start and stop
 * through static events. On entering the tree it collects its child WireSocket nodes and asserts
 * there is at least one. On the server only, it forwards OnStart/OnStop to the static events and
 * listens to KomponentSocket socket/desocket events to set or clear MontagePlade.
 * SetWireSocketsActivation sets IsOnEltavle on every collected socket.
 */
using Godot;
using Syvelio.Foundation.Debug;
using Syvelio.Interaction.Common;
using Syvelio.Utilities;

namespace VALLANOR.VALLANOR.Scripts.EltavleByg;

[GlobalClass]
public partial class Komponent : Interactable
{
    #region Events

    public static System.Action<Komponent> OnInteractKomponent;
    public static System.Action<Komponent> OnInteractStopKomponent;

    #endregion

    #region Properties

    private bool _wireConnectionsEnabled;
    public MontagePlade MontagePlade { get; private set; }
    private WireSocket[] _wireSockets;

    #endregion

    #region Enums

    public enum TypesOfKomponent
    {
        KomponentA,
        KomponentB,
        KomponentC,
    }

    #endregion

    #region Editor Properties

    [Export] public TypesOfKomponent KomponentType;

    #endregion

    #region Godot Methods

    public override void _EnterTree()
    {
        base._EnterTree();
        _wireSockets = this.GetChildrenOfType<WireSocket>(false);
        // Fails if no WireSocket children exist, so SetWireSocketsActivation can assume a
        // non-empty array.
        AssertionExceptionCustom.AssertArrayNotNullOrEmpty(this,_wireSockets);
        if (Multiplayer.IsServer())
        {
            OnStart += () => { OnInteractKomponent?.Invoke(this); };
            OnStop += () => { OnInteractStopKomponent?.Invoke(this); };
            // These static events reach every Komponent, so each handler filters by identity, and
            // the matching unsubscribe in _ExitTree keeps the static delegate from holding freed
            // nodes.
            KomponentSocket.OnSocketKomponentSocket += OnSocket;
            KomponentSocket.OnDesocketKomponentSocket += OnDesocket;
        }
    }
    
    public override void _ExitTree()
    {
        base._ExitTree();
        if (Multiplayer.IsServer())
        {
            KomponentSocket.OnSocketKomponentSocket -= OnSocket;
            KomponentSocket.OnDesocketKomponentSocket -= OnDesocket;
        }
    }

    private void OnSocket(KomponentSocket komponentSocket, Komponent komponent)
    {
        // Ignores socket events that concern other components.
        if (komponent == this)
        {
            // Requires the KomponentSocket to be a direct child of a MontagePlade.
            MontagePlade = komponentSocket.GetParent<MontagePlade>();
        }
    }

    private void OnDesocket(KomponentSocket _, Komponent komponent)
    {
        if (komponent == this)
        {
            MontagePlade = null;
        }
    }

    #endregion

    #region Methods

    /// <summary>
    /// Sets IsOnEltavle on each socket gathered in _EnterTree, so it must not be called before the
    /// node has entered the tree.
    /// </summary>
    public void SetWireSocketsActivation(bool enabled)
    {
        foreach (WireSocket socket in _wireSockets)
        {
            socket.IsOnEltavle = enabled;
        }
    }


    #endregion
}
