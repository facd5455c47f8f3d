using System.Linq;
using Godot;

namespace TordaTix
{
    /// <summary>
    /// Audio Stream player that plays a microphone's audio input.
    /// </summary>
    [Icon("./Icons/mic.svg")]
    [GlobalClass]
    public partial class SyvelioMicrophoneStreamPlayer : AudioStreamPlayer
    {
        /// <summary>
        /// Name of the stream method that starts capturing.
        /// </summary>
        private static readonly StringName MethodNameStartCapture = "start_microphone_capture";

        /// <summary>
        /// Name of the stream method that stops capturing.
        /// </summary>
        private static readonly StringName MethodNameStopCapture = "stop_microphone_capture";

        /// <summary>
        /// Name of the stream method that reports whether it is capturing.
        /// </summary>
        private static readonly StringName MethodNameIsActive = "is_microphone_active";

        /// <summary>
        /// Class name of the SyvelioMicrophoneStream
        /// </summary>
        private const string ClassNameSyvelioMicrophoneStream = "SyvelioMicrophoneStream";

        /// <summary>
        /// Android record permission. 
        /// </summary>
        private const string AndroidRecordPermission = "android.permission.RECORD_AUDIO";

        [Export] private bool _startCaptureOnReady = true;
        [Export] private bool _stopCaptureOnExit = true;
        [Export] private bool _requestPermission = true;

        public override void _Ready()
        {
            base._Ready();

            // An unset stream, or one of another class, is replaced, so the capture calls go to a
            // SyvelioMicrophoneStream.
            if (Stream == null || !Stream.IsClass(ClassNameSyvelioMicrophoneStream))
            {
                TordaTixLogger.Print("Overriding stream with a new SyvelioMicrophoneStream");
                // The cast yields null if the class is not registered, and later Stream.Call
                // would then fail.
                Stream = ClassDB.Instantiate(ClassNameSyvelioMicrophoneStream).AsGodotObject() as AudioStream;
            }

            if (_startCaptureOnReady)
            {
                TryStartCapture();
            }
        }

        public override void _ExitTree()
        {
            // Capture is stopped before playback so the stream no longer records once the node
            // leaves the tree.
            if (_stopCaptureOnExit)
            {
                TryStopCapture();
                Stop();
            }

            base._ExitTree();
        }


        /// <summary>
        /// Tries to start capturing audio from the microphone. Returns true
        /// if the microphone started capturing. Returns false if the microphone
        /// was not able to start beginning capture. 
        /// </summary>
        /// <returns>True if the capture has started.</returns>
        public bool TryStartCapture()
        {
            // On Android without the permission, this returns false at once and capture starts
            // later from the permission callback instead.
            if (IsAndroidRecordPermissionRequired())
            {
                // The handler is added on every call that needs permission and never removed, so
                // repeated calls before a grant add it again and each copy retries capture.
                Engine.GetMainLoop().OnRequestPermissionsResult += OnOnRequestPermissionsResult;
                OS.RequestPermission(AndroidRecordPermission);
                return false;
            }

            // Playback only begins once the stream reports that capture really started.
            var captureStarted = Stream.Call(MethodNameStartCapture).AsBool();
            if (captureStarted)
            {
                Play();
            }

            return captureStarted;
        }

        /// <summary>
        /// If the current build is for Android and its dependents, and the permission property
        /// is set to true, but the current application is not granted RECORD_AUDIO, this
        /// will return true. This can be used to request permission for it.
        /// </summary>
        /// <returns> If true, android permissions have not been granted, but should. </returns>
        private bool IsAndroidRecordPermissionRequired()
        {
            // Editor runs are excluded even on Android, and the check is skipped entirely when
            // permission requests are turned off.
            return _requestPermission && OS.HasFeature("android") &&
                   !OS.HasFeature("editor") &&
                   !OS.GetGrantedPermissions().Contains(AndroidRecordPermission);
        }

        /// <summary>
        /// Called either when it is granted the RECORD_AUDIO permission or the user denies it. If
        /// the permission is granted, then try to re-initialize.
        /// </summary>
        /// <param name="permission"> The permission name.</param>
        /// <param name="granted"> If granted, this will be true.</param>
        private void OnOnRequestPermissionsResult(string permission, bool granted)
        {
            // Results for other permissions and denials are ignored; a denial leaves capture off
            // with no retry.
            if (permission == AndroidRecordPermission && granted)
            {
                TryStartCapture();
            }
        }

        /// <summary>
        /// Tries to stop recording audio.
        /// </summary>
        /// <returns>True if the microphone was stopped from capturing.</returns>
        public bool TryStopCapture()
        {
            // Assumes Stream is set; with a null stream this call throws.
            return Stream.Call(MethodNameStopCapture).AsBool();
        }

        /// <summary>
        /// Get if the microphone is currently capturing or not.
        /// </summary>
        /// <returns>True if the microphone is capturing</returns>
        public bool IsCapturing()
        {
            return Stream.Call(MethodNameIsActive).AsBool();
        }
    }
}
