/*
 * Authoring action that, when performed, replaces a referenced Label's text with a string set in
 * the editor.
 */
using Godot;
using Syvelio.Authoring.Actions;
using Syvelio.Foundation.Debug;

namespace VALLANOR.VALLANOR.Scripts.Authoring.Actions
{
    [GlobalClass]
    public partial class SetLabelTextAction : SyvelioAction
    {
        /// <summary>
        /// This defaults to empty, so performing an action that was never given text clears the
        /// label.
        /// </summary>
        [Export] private string _string = "";
        [Export] private Label _label;


        public override void _Ready()
        {
            base._Ready();
            // This check is needed because Perform writes to the label without a null check.
            AssertionExceptionCustom.AssertNotNull(this, _label);
        }
        
        public override void Perform()
        {
            _label.Text = _string;
        }
    }
}
