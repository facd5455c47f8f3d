namespace Syvelio.CloudV2.Auth
{
    // A simplified version of `Syvelio.CloudV2.Models.GetSpecificDeviceEnrollmentResponseY_Attributes` with a `ready` flag.
    // Allows client code to undertand if the enrollment is no longer pending because another game client has
    // finalized it first.
    public enum EnrollmentStatus
    {
        /// <summary>
        /// Still waiting for the enrollment to be finalized.
        /// </summary>
        Pending,
        Ready,
        /// <summary>
        /// The enrollment is no longer pending because it was already completed elsewhere.
        /// </summary>
        AlreadyEnrolled
    }
}
