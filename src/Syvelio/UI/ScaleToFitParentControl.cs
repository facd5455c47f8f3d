using Godot;
using Syvelio.Foundation.Debug;

namespace Syvelio.UI
{
    /// <summary>
    /// Scales this control so that it fits within the parent's bounds, with a set amount of padding on each side.
    /// This is useful for UI elements that need to fit within a parent container and be centered without taking up the entire space, like a video.
    /// </summary>
    public partial class ScaleToFitParentControl : Godot.Control
    {
        [Export] private float _padding;
        private Godot.Control _parent = null!;

        /// <summary>
        /// Runs on every tree entry, so the handlers are added again each time the node re-enters;
        /// nothing here removes them.
        /// </summary>
        public override void _EnterTree()
        {
            _parent = GetParent<Godot.Control>();
            AssertionExceptionCustom.AssertNotNull(this, _parent);
            Resized += UpdateScale;
            // Listening to the parent too keeps the fit correct when the container resizes, not
            // only when this control does.
            _parent.Resized += UpdateScale;
            UpdateScale();
        }

        private void UpdateScale()
        {
            AssertionExceptionCustom.AssertNotNull(this, _parent);
            Scale = Godot.Vector2.One * CalculateScale(_parent.Size, Size, _padding);
        }

        private static float CalculateScale(Godot.Vector2 parentSize, Godot.Vector2 size, float padding)
        {
            // A zero-sized control has no ratio to compute, so it keeps scale 1 rather than
            // dividing by zero.
            if (size.X == 0 || size.Y == 0)
            {
                return 1;
            }

            var targetSize = parentSize - new Godot.Vector2(2 * padding, 2 * padding);
            // Padding that leaves no room collapses the control to scale 0.
            if (targetSize.X <= 0 || targetSize.Y <= 0)
            {
                return 0;
            }

            // Uniform scale by the tighter axis, e.g. parent 500x300, padding 10, size 240x100
            // gives target 480x280, ratios 2 and 2.8, scale 2.
            var ratioVector = targetSize / size;
            return Godot.Mathf.Min(ratioVector.X, ratioVector.Y);
        }
    }
}
