/*
 * Reports whether the installation tester's screen raised TestParamsPanelPressed: the handler sets
 * a flag, Evaluate returns it, and every _Process call clears it, so a press stays visible only
 * until this node's next process step.
 */
using Godot;
using Godot.Collections;
using Syvelio.Authoring.Predicates;
using Syvelio.Foundation.Debug;
using VALLANOR.VALLANOR.Tools.Installationtester;

namespace VALLANOR.VALLANOR.Scripts.Authoring.Predicates
{
    [GlobalClass]
    public partial class InstallationTesterTestParamsPanelPressedPredicate : SyvelioPredicate
    {
        [Export]
        private InstallationTester _installationTester;
        
        private bool _pressed;

        public override void _Ready()
        {
            base._Ready();
            // Must run before subscribing, because the next line dereferences the exported tester.
            AssertionExceptionCustom.AssertNotNull(this, _installationTester);
            _installationTester.Screen.TestParamsPanelPressed += Pressed;
        }

        public override void _ExitTree()
        {
            base._ExitTree();
            // The tester may be freed first, so this check avoids unsubscribing through a freed
            // object.
            if (GodotObject.IsInstanceValid(_installationTester))
            {
                _installationTester.Screen.TestParamsPanelPressed -= Pressed;
            }
        }

        public override void _Process(double delta)
        {
            base._Process(delta);
            _pressed = false;
        }

        private void Pressed()
        {
            _pressed = true;
        }

        public override bool Evaluate()
        {
            return _pressed;
        }
    }
}
