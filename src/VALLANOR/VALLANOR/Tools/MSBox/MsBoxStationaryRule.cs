using System.Collections.Generic;
using Godot;
using VALLANOR.VALLANOR.Tools.Installationtester;
using Syvelio.Synchronisation;

namespace VALLANOR.VALLANOR.Tools.MSBox
{
    /// <summary>
    /// MsBox may only be placed on a certain position
    /// There is an area to be targetted for that with a marker
    /// </summary>
    [GlobalClass]
    public partial class MsBoxStationaryRule : Node, ISynchronizable, IExternalDeviceCondition
    {
        /// <summary>
        /// True if the individual which is too complete the task first left the area 
        /// </summary>
        [Synchronize(false)] public bool IsLeftUnmanned;

        /// <summary>
        /// Only changed through SetActive; nothing in this class reads it except IsActive.
        /// </summary>
        [Synchronize(false)] private bool _isActive;
        
        /// <summary>
        /// Reports the public flag as is, so the result is only as current as whoever last set
        /// IsLeftUnmanned.
        /// </summary>
        public bool ConditionResult()
        {
            return IsLeftUnmanned;
        }

        public bool IsActive()
        {
            return _isActive;
        }


        public void SetActive(bool isActive)
        {
            _isActive = isActive;
        }

        /// <summary>
        /// Returns nothing, so the synchronizer created in _Ready gets an empty property list.
        /// </summary>
        public IEnumerable<SynchronizableProperty> GetSynchronizableProperties()
        {
            yield break;
        }

        public override void _Ready()
        {
            base._Ready();

            SynchronizationUtils.CreateSynchronizer<MsBoxStationaryRule>(this, GetSynchronizableProperties());
        }
    }
}
