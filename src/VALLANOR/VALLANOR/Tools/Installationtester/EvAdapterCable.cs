/*
 * Models a cable that the player attaches or detaches by interacting, and exposes it as a device
 * condition that holds only after a second of attachment without a disconnect flag.
 */
#nullable enable

using Godot;
using Syvelio.Interaction.Common;
using Syvelio.Synchronisation;

namespace VALLANOR.VALLANOR.Tools.Installationtester;

[GlobalClass]
public partial class EvAdapterCable : Interactable, IExternalDeviceCondition
{
    private bool _isAttached;

    [Synchronize(false)]
    public bool IsAttached
    {
        get { return _isAttached; }
        // Stamps the time only on a false-to-true change, so setting true again keeps the delay
        // running.
        set
        {
            if (_isAttached != value && value)
            {
                _timeOfLastAttachment = Time.GetTicksMsec();
            }

            _isAttached = value;
        }
    }

    [Synchronize(false)]
    public bool HasDisconnected;

    [Synchronize(false)]
    public bool _isActive;

    private ulong _timeOfLastAttachment;

    private const ulong WaitTimeBeforeAttachmentAccepted = 1000;

    public override void _Ready()
    {
        base._Ready();
        OnStart += () => { IsAttached = !IsAttached; };
    }

    public bool ConditionResult()
    {
        // Attached at 5000 ms and read at 5800 gives 800, not above 1000, so false.
        var timeSinceLastAttachment = Time.GetTicksMsec() - _timeOfLastAttachment;
        return IsAttached && !HasDisconnected && timeSinceLastAttachment > WaitTimeBeforeAttachmentAccepted;
    }

    public bool IsActive()
    {
        return _isActive;
    }

    public void SetActive(bool isActive)
    {
        _isActive = isActive;
    }
}
