/*
 * Holds at most one cross-room session at a time and notifies listeners when it appears or goes
 * away. Register refuses a second session until the first is unregistered, and Unregister only
 * accepts the exact instance currently held, compared by reference. The field is updated before
 * each event fires, so handlers calling GetCurrentSessionOrNull already see the new state.
 */
using System;

namespace Syvelio.CrossRoom
{
    public class CrossRoomFeaturesService : ICrossRoomFeaturesService
    {
        /// <summary>
        /// Null means nothing is registered; Register accepts a null session, which leaves this
        /// null so a later Register still succeeds.
        /// </summary>
        private ICrossRoomSession _currentCrossRoomSession;
        
        public event Action<ICrossRoomSession> CrossRoomFeaturesBecameAvailable;
        public event Action CrossRoomFeaturesBecameUnavailable;

        public ICrossRoomSession GetCurrentSessionOrNull()
        {
            return _currentCrossRoomSession;
        }

        public void Register(ICrossRoomSession session)
        {
            if (_currentCrossRoomSession != null)
            {
                throw new InvalidOperationException(
                    $"Tried to register {nameof(ICrossRoomSession)}, but there was already something registered.");
            }

            _currentCrossRoomSession = session;
            // Handlers get the session directly, so they need not query this service again.
            CrossRoomFeaturesBecameAvailable?.Invoke(session);
        }

        public void Unregister(ICrossRoomSession features)
        {
            // Reference comparison; Unregister(null) with nothing registered passes and still
            // raises the unavailable event.
            if (_currentCrossRoomSession != features)
            {
                throw new InvalidOperationException(
                    $"Tried to unregister {nameof(ICrossRoomSession)}, but it was not the currently registered one.");
            }

            _currentCrossRoomSession = null;
            CrossRoomFeaturesBecameUnavailable?.Invoke();
        }
    }
}
