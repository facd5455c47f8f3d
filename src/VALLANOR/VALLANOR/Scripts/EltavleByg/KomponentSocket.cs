/*
 * Socket subclass that, on the server only, records which Komponent it holds and rebroadcasts
 * socketing and desocketing through static events that carry both the socket and the component.
 */
using System;
using Godot;
using Syvelio.Interaction.Common;

namespace VALLANOR.VALLANOR.Scripts.EltavleByg;

[GlobalClass]
public partial class KomponentSocket : Syvelio.Interaction.InteractionAreas.Socket
{
    public static Action<KomponentSocket, Komponent> OnSocketKomponentSocket;
    public static Action<KomponentSocket, Komponent> OnDesocketKomponentSocket;
    public Komponent ConnectedKomponent;

    public override void _EnterTree()
    {
        base._EnterTree();
        if (Multiplayer.IsServer())
        {
            OnSocketInteractable += OnOnSocketInteractable;
            OnDesocket += OnOnDesocket;
        }
    }

    private void OnOnSocketInteractable(Interactable interactable)
    {
        ConnectedKomponent = interactable as Komponent;
        OnSocketKomponentSocket?.Invoke(this, interactable as Komponent);
    }

    private void OnOnDesocket()
    {
        // The event fires before ConnectedKomponent is cleared, so listeners still receive the
        // component that just left.
        OnDesocketKomponentSocket?.Invoke(this, ConnectedKomponent);
        ConnectedKomponent = null;
    }
}
