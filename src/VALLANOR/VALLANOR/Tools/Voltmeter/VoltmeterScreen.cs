/*
 * Shows the voltmeter reading in an exported Label and, once the node is ready, registers that
 * label's Text as a synchronised property.
 */
using Godot;
using Syvelio.Foundation.Debug;
using Syvelio.Synchronisation;
using System.Collections.Generic;

namespace VALLANOR.VALLANOR.Tools.Voltmeter
{
    public partial class VoltmeterScreen : Control, ISynchronizable
    {
        [Export] public Label MeasurementLabel;
        
        public override void _Ready()
        {
            base._Ready();
            AssertionExceptionCustom.AssertNotNull(this, MeasurementLabel);

            // The synchronizer is created after the label assertion because the yielded property
            // is bound to MeasurementLabel.
            SynchronizationUtils.CreateSynchronizer(this, GetSynchronizableProperties());
        }
        
        public IEnumerable<SynchronizableProperty> GetSynchronizableProperties()
        {
            yield return new(Label.PropertyName.Text, false, MeasurementLabel);
        }
    }
}
