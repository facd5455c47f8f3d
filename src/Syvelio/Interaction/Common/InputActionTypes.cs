/*
 * Bit flags for input actions, combinable with |: VR clicks use bits 0–4, VR touches use bits 5–9,
 * and PC actions use bits 10–12.
 */
using System;

namespace Syvelio.Interaction.Common;

[Flags]
public enum InputActionTypes {
    None               = 0,
    VrGripClick        = (1 << 0),
    VrTriggerClick     = (1 << 1),
    VrAXClick          = (1 << 2),
    VrBYClick          = (1 << 3),
    VrPrimaryJoystickClick = (1 << 4),
    
    /// <summary>
    /// Each touch flag is its click flag shifted five more bits; for example, VrGripClick is 1 and
    /// VrGripTouch is 32.
    /// </summary>
    VrGripTouch        = (1 << 5),  
    VrTriggerTouch     = (1 << 6),  
    VrAXTouch          = (1 << 7),  
    VrBYTouch          = (1 << 8),  
    VrPrimaryJoystickTouch = (1 << 9),
    
    PcPrimary          = (1 << 10),
    PcSecondary        = (1 << 11),
    PcEscape           = (1 << 12)
}
