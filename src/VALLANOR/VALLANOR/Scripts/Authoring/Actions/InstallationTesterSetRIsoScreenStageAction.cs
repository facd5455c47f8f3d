using System.ComponentModel;
using VALLANOR.VALLANOR.Tools.Installationtester;
using VALLANOR.VALLANOR.Tools.Installationtester.Screens;
using Godot;
using Godot.Bridge;
using Syvelio.Authoring.Actions;

namespace VALLANOR.VALLANOR.Scripts.Authoring.Actions;

[GlobalClass]
[ScriptPath("res://VALLANOR/Scripts/Authoring/Actions/InstallationTesterSetRIsoScreenStageAction.cs")]
public class InstallationTesterSetRIsoScreenStageAction : SyvelioAction
{
    #region Exportvariablen

    [Export] private InstallationTester _installationTester;

    [Export] private InstallationTesterRIsoScreen.ScreenStage _stage;

    #endregion

    #region Manuelle Methoden

    public override void Perform()
    {
        // Dereferences the tester and its screen without a check, so an action left without a
        // tester in the editor fails here when triggered rather than being skipped.
        _installationTester.Screen.RIsoScreen.CurrentStage = _stage;
    }

    #endregion

    #region Godot-Methodenrückrufe

    /// <summary>
    /// Hides the base name tables so Perform and both fields can be looked up by name.
    /// </summary>
    public new class MethodName : SyvelioAction.MethodName
    {
        public new static readonly global::Godot.StringName Perform = "Perform";
    }

    public new class PropertyName : SyvelioAction.PropertyName
    {
        public static readonly global::Godot.StringName _installationTester = "_installationTester";
        /// <summary>
        /// These names must match the field names exactly, because saving, restoring and the
        /// property list all look the fields up by them.
        /// </summary>
        public static readonly global::Godot.StringName _stage = "_stage";
    }

    public new class SignalName : SyvelioAction.SignalName
    {
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    internal static global::System.Collections.Generic.List<global::Godot.Bridge.MethodInfo>
        GetGodotMethodList()
    {
        var methods = new global::System.Collections.Generic.List<global::Godot.Bridge.MethodInfo>(1);
        methods.Add(new global::Godot.Bridge.MethodInfo(name: MethodName.Perform,
            returnVal: new global::Godot.Bridge.PropertyInfo(
                name: "",
                type: Variant.Type.Nil,
                hint: PropertyHint.None,
                hintString:"", usage: PropertyUsageFlags.Default, exported: false),
            flags: MethodFlags.Normal,
            arguments: null,
            defaultArguments: null));
        return methods;
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    internal static global::System.Collections.Generic.List<global::Godot.Bridge.PropertyInfo>
        GetGodotPropertyList()
    {
        var properties = new global::System.Collections.Generic.List<global::Godot.Bridge.PropertyInfo>();
        // The NodeType hint limits the inspector picker to InstallationTester nodes, so the field
        // cannot be assigned some other node type.
        properties.Add(new(type: Variant.Type.Object, name: PropertyName._installationTester,
            hint: PropertyHint.NodeType, hintString: "InstallationTester",
            usage: PropertyUsageFlags.Default | PropertyUsageFlags.ScriptVariable, exported: true));
        // The hint string lists the editor's choices by position, so its order must match the
        // ScreenStage values; a reordered or added stage needs this string changed too.
        properties.Add(new(type: Variant.Type.Int, name: PropertyName._stage, hint: PropertyHint.Enum,
            hintString: "Default,Preparing,Measuring",
            usage: PropertyUsageFlags.Default | PropertyUsageFlags.ScriptVariable, exported: true));
        return properties;
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    protected override void SaveGodotObjectData(GodotSerializationInfo info)
    {
        // Base data is saved first and restored first below, so the fields inherited from
        // SyvelioAction come back along with these two.
        base.SaveGodotObjectData(info);
        info.AddProperty(PropertyName._installationTester, Variant.From(_installationTester));
        info.AddProperty(PropertyName._stage, Variant.From(_stage));
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    protected override void RestoreGodotObjectData(GodotSerializationInfo info)
    {
        base.RestoreGodotObjectData(info);
        // Each field is restored only when the saved data holds it, so a missing entry keeps the
        // field's current value instead of resetting it.
        if (info.TryGetProperty(PropertyName._installationTester, out var _installationTesterValue))
            this._installationTester = _installationTesterValue.As<InstallationTester>();
        if (info.TryGetProperty(PropertyName._stage, out var _stageValue))
            this._stage = _stageValue.As<InstallationTesterRIsoScreen.ScreenStage>();
    }

    #endregion
}
