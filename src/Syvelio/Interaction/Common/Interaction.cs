using Godot;
using System.Collections.Generic;

namespace Syvelio.Interaction.Common;

[GlobalClass]
public abstract partial class Interaction : Node, Syvelio.Synchronisation.ISynchronizable
{
    /// <summary>
    /// When any peer begins to interact with this object.
    /// </summary>
    [Signal]
    public delegate void OnStartEventHandler();
    
    /// <summary>
    /// When any peer stops interacting with this object.
    /// </summary>
    [Signal]
    public delegate void OnStopEventHandler();
    
    /// <summary>
    /// True if this interacting is currently being interacted with.
    /// </summary>
    public bool IsBeingInteractedWith { get; private set; }
    
    /// <summary>
    /// The interactable that owns this interaction.
    /// </summary>
    public Interactable Interactable { get; private set; }

    /// <summary>
    /// Called on every peer, but sockets are shown and OnStart is emitted only on the server; the
    /// start hook and the flag run everywhere.
    /// </summary>
    public void StartInteraction(Interactable self, Transform3D interactorGlobalTransform, Vector3 globalPosition)
    {
        if (Multiplayer.IsServer())
        {
            //Find and visualize all the sockets we're part of.
            foreach (var group in self.GetGroups())
            {
                // Any node in a group this interactable belongs to is told to show itself, so
                // group membership is what links an object to its sockets.
                GetTree().CallGroup(group, InteractionAreas.Socket.MethodName.VisualiseSocket, true);
            }
            EmitSignalOnStart();
        }
        // The hook runs before IsBeingInteractedWith turns true, so overrides still see the
        // previous state.
        InteractionStart(self, interactorGlobalTransform, globalPosition);
        IsBeingInteractedWith = true;
    }

    /// <summary>
    /// Unlike StartInteraction, nothing here is gated on the server: every peer that calls this
    /// hides sockets and emits OnStop.
    /// </summary>
    public void StopInteraction(Interactable self, Transform3D? interactorTransformAtTriggerRelease)
    {
        //Find and hide all the sockets we're part of.
        foreach (var group in self.GetGroups())
        {
            GetTree().CallGroup(group, InteractionAreas.Socket.MethodName.VisualiseSocket, false);
        }
        // The stop hook runs before the flag is cleared, so overrides still see
        // IsBeingInteractedWith as true.
        InteractionStopServer(self, interactorTransformAtTriggerRelease);
        EmitSignalOnStop();
        IsBeingInteractedWith = false;
    }
    
    public virtual void InteractionInitialize(Interactable self)
    {
        Interactable = self;
    }

    public virtual void InteractionUninitialize(Interactable self)
    {
        
    }
    
    protected virtual void InteractionStart(Interactable self, Transform3D interactorGlobalTransform, Vector3 hitGlobalPosition)
    {
        
    }
    
    /// <summary>
    /// This is called when being ticked by the manipulating peer, but any change sent only reaches the server.
    /// </summary>
    public virtual void InteractionProcess(Interactable self, RemoteInteractor interactor, double delta)
    {

    }

    public virtual void InteractionPostProcess(Interactable self, double delta)
    {
        
    }
    
    protected virtual void InteractionStopServer(Interactable self, Transform3D? interactorTransformAtTriggerRelease)
    {
        
    }

    /// <summary>
    /// Matches by node path, so the request is only honoured while the interactable stays at the
    /// path it had when requested.
    /// </summary>
    public virtual bool IsRequestedBy(RemoteInteractor interactor, Interactable self)
    {
        return interactor.ManipulateRequest == self.GetPath();
    }

    public abstract void ApplyValues(Interactable self, double delta);

    public abstract IEnumerable<Syvelio.Synchronisation.SynchronizableProperty> GetSynchronizableProperties();
    
    /// <summary>
    /// False by default; derived interactions override this to ask for more frequent replication.
    /// </summary>
    public virtual bool RequiresHighFrequencyReplication => false;
}
