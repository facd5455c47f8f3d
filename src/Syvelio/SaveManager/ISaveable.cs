using System;
using System.Collections.Generic;
using Godot;
using Godot.Collections;

namespace Syvelio.SaveManager;

/// <summary>
/// Save and Load go together. Keys written by Save must be the keys Load reads.
/// </summary>
public interface ISaveable
{
    /// <summary>
    /// Allows users to define objects that can be restored later. Called from the Player VM.
    /// For save Value can be something like JSON, please note it should not be too big, as we have a WebSocket constraint.
    /// </summary>
    /// <returns></returns>
    /// <exception cref="InvalidOperationException">If saving is decided to abstracted later on.</exception>
    IEnumerable<SaveValue> Save();

    /// <summary>
    /// Called from the Player VM. Use values from <see cref="Save()"/>, and try to restore the state that was emitted later.
    /// This is also ran for new players joining the same session.
    /// </summary>
    /// <param name="savedState"></param>
    /// <exception cref="InvalidOperationException">
    /// If load logic is abstracted later on. So that users don't need to worry about too many connecting things.
    /// Also, if node doesn't find associated savedState.
    /// </exception>
    void Load(Godot.Collections.Dictionary<string, Variant> savedState);
}
