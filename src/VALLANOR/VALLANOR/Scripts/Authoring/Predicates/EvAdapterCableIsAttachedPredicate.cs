/*
 * Reports whether the exported EvAdapterCable is attached; _Ready asserts the cable reference is
 * assigned so Evaluate can read it directly.
 */
using VALLANOR.VALLANOR.Tools.Installationtester;
using Godot;
using Syvelio.Authoring.Predicates;
using Syvelio.Foundation.Debug;

namespace VALLANOR.VALLANOR.Scripts.Authoring.Predicates
{
    [GlobalClass]
    public partial class EvAdapterCableIsAttachedPredicate : SyvelioPredicate
    {
        [Export] private EvAdapterCable _evAdapterCable;

        public override void _Ready()
        {
            base._Ready();
            AssertionExceptionCustom.AssertNotNull(this, _evAdapterCable);
        }

        public override bool Evaluate()
        {
            return _evAdapterCable.IsAttached;
        }
    }
}
