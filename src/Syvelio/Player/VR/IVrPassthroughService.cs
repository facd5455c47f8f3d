/*
 * Declares a settable passthrough flag together with a bool change event.
 */
using System;

namespace Syvelio.Player.VR;

public interface IVrPassthroughService
{
    bool IsPassthroughEnabled { get; set; }
    event Action<bool> PassthroughEnabledChanged;
}
