using Godot;

namespace Syvelio.UI.Pointer;

/// <summary>
/// One pointer event (enter, exit, press, release, move) of a <see cref="UiPointerBase"/>. It is a Godot
/// object so that it can travel as a signal argument. The static builders report it twice: through the
/// pointer's PointingEvent signal, and through the target's PointerEvent signal when the target has one.
/// </summary>
public partial class XrPointerEvent : RefCounted
{
    public enum Type
    {
        Entered,
        Exited,
        Pressed,
        Released,
        Moved
    }

    /// <summary>
    /// The values are cast to InputEvent.Device, so they follow the order of <see cref="LaserPointerTypes"/>.
    /// </summary>
    public enum DeviceType
    {
        PcDevice = 0,
        LeftDevice = 1,
        RightDevice = 2
    }

    public Type EventType { get; private set; }
    public Node3D Pointer { get; private set; } = null!;
    public Node3D Target { get; private set; } = null!;
    public Vector3 Position { get; private set; }

    /// <summary>
    /// The previous hit point; it equals Position for every event but Moved.
    /// </summary>
    public Vector3 LastPosition { get; private set; }

    public DeviceType Device { get; private set; }

    public static void Entered(Node3D pointer, Node3D target, Vector3 at, DeviceType device) =>
        Report(Type.Entered, pointer, target, at, at, device);

    public static void Exited(Node3D pointer, Node3D target, Vector3 at, DeviceType device) =>
        Report(Type.Exited, pointer, target, at, at, device);

    public static void Pressed(Node3D pointer, Node3D target, Vector3 at, DeviceType device) =>
        Report(Type.Pressed, pointer, target, at, at, device);

    public static void Released(Node3D pointer, Node3D target, Vector3 at, DeviceType device) =>
        Report(Type.Released, pointer, target, at, at, device);

    public static void Moved(Node3D pointer, Node3D target, Vector3 to, Vector3 from, DeviceType device) =>
        Report(Type.Moved, pointer, target, to, from, device);

    private static void Report(Type type, Node3D pointer, Node3D target, Vector3 at, Vector3 last, DeviceType device)
    {
        var @event = new XrPointerEvent
        {
            EventType = type, Pointer = pointer, Target = target, Position = at, LastPosition = last, Device = device
        };

        pointer.EmitSignal(UiPointerBase.SignalName.PointingEvent, @event);
        // A target that was freed since the last frame (an exit to a removed element) gets nothing.
        if (IsInstanceValid(target) && target.HasSignal(Viewport2DIn3DStaticBody.SignalName.PointerEvent))
        {
            target.EmitSignal(Viewport2DIn3DStaticBody.SignalName.PointerEvent, @event);
        }
    }
}
