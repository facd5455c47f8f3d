/*
 * Compares a Counter's current count against an inspector-set target using the chosen comparison,
 * so authoring logic can query it through Evaluate; _Ready asserts the counter reference is
 * assigned before Evaluate relies on it.
 */
using Godot;
using Syvelio.Authoring.Predicates;
using Syvelio.Foundation.Debug;
using System;

namespace VALLANOR.VALLANOR.Scripts.Authoring.Predicates
{
    [GlobalClass]
    public partial class CounterPredicate : SyvelioPredicate
    {
        [Export] private Counter _counter;
        /// <summary>
        /// Defaults to -1; Above and Below compare strictly, so with a target of 3 a count of 3
        /// fails both.
        /// </summary>
        [Export] private int _desiredCount = -1;
        [Export] private ComparisonType _comparisonType;

        private enum ComparisonType
        {
            Equals,
            Above,
            Below,
        }

        public override void _Ready()
        {
            base._Ready();
            AssertionExceptionCustom.AssertNotNull(this, _counter);
        }

        public override bool Evaluate()
        {
            return _comparisonType switch
            {
                ComparisonType.Equals => _counter.CurrentCount == _desiredCount,
                ComparisonType.Above => _counter.CurrentCount > _desiredCount,
                ComparisonType.Below => _counter.CurrentCount < _desiredCount,
                _ => throw new ArgumentOutOfRangeException(),
            };
        }
    }
}
