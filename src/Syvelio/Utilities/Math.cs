/*
 * Frame-rate aware smoothing helpers: two critically damped spring steps that move a float or
 * Vector3 toward a target while carrying a velocity across calls, and an exponential blend of one
 * transform toward another. Callers keep the velocity variable between frames and pass it by ref
 * so each step continues the previous motion.
 */
using Godot;
using Godot.Collections;
using System;

namespace Syvelio.Utilities;

public static class Math
{
  public static float SmoothDampFloat(
    float current,
    float target,
    ref float currentVelocity,
    float smoothTime,
    float maxSpeed,
    float deltaTime)
  {
    smoothTime = Mathf.Max(0.0001F, smoothTime);
    float omega = 2F / smoothTime;
    float x = omega * deltaTime;
    // Polynomial approximation of e^-x; e.g. smoothTime 0.5 gives omega 4, and deltaTime 0.1 gives
    // x 0.4 and exp about 0.670.
    float exp = 1F / (1F + x + 0.48F * x * x + 0.235F * x * x * x);
    float change = current - target;
    float originalTo = target;

    // Limits how far the target can be from current, so the move per step is capped by maxSpeed
    // times smoothTime.
    var maxChange = maxSpeed * smoothTime;
    change = Mathf.Clamp(change, -maxChange, maxChange);
    target = current - change;

    float temp = (currentVelocity + omega * change) * deltaTime;
    currentVelocity = (currentVelocity - omega * temp) * exp;
    float output = target + (change + temp) * exp;
    bool originalMinusCurrentPositive = (originalTo - current) > 0.0F;
    bool OutputPositive = output > originalTo;

    // Both flags match exactly when output has passed the original target on its far side, so the
    // result snaps to the target and the velocity becomes zero.
    if (originalMinusCurrentPositive == OutputPositive)
    {
      output = originalTo;
      currentVelocity = (output - originalTo) / deltaTime;
    }
    return output;
  }

  public static Vector3 SmoothDampVector3(
      Vector3 current,
      Vector3 target,
      ref Vector3 currentVelocity,
      float smoothTime,
      float deltaTime)
  {
    // With infinite maxSpeed the length clamp below never triggers.
    float maxSpeed = float.PositiveInfinity;
    smoothTime = Mathf.Max(0.0001F, smoothTime);
    float omega = 2F / smoothTime;
    float x = omega * deltaTime;
    float exp = 1F / (1F + x + 0.48F * x * x + 0.235F * x * x * x);

    // Calculate the difference in position
    float changeX = current.X - target.X;
    float changeY = current.Y - target.Y;
    float changeZ = current.Z - target.Z;
    Vector3 originalTo = target;

    // Calculate the max change allowed
    float maxChange = maxSpeed * smoothTime;
    float maxChangeSquared = maxChange * maxChange;
    float sqrDistance = changeX * changeX + changeY * changeY + changeZ * changeZ;
    if (sqrDistance > maxChangeSquared)
    {
      float magnitude = Mathf.Sqrt(sqrDistance);
      changeX = changeX / magnitude * maxChange;
      changeY = changeY / magnitude * maxChange;
      changeZ = changeZ / magnitude * maxChange;
    }

    // Adjust target based on the maximum speed
    target.X = current.X - changeX;
    target.Y = current.Y - changeY;
    target.Z = current.Z - changeZ;

    // Perform the damping
    float temp_X = (currentVelocity.X + omega * changeX) * deltaTime;
    float temp_Y = (currentVelocity.Y + omega * changeY) * deltaTime;
    float temp_Z = (currentVelocity.Z + omega * changeZ) * deltaTime;

    currentVelocity.X = (currentVelocity.X - omega * temp_X) * exp;
    currentVelocity.Y = (currentVelocity.Y - omega * temp_Y) * exp;
    currentVelocity.Z = (currentVelocity.Z - omega * temp_Z) * exp;

    float outputX = target.X + (changeX + temp_X) * exp;
    float outputY = target.Y + (changeY + temp_Y) * exp;
    float outputZ = target.Z + (changeZ + temp_Z) * exp;

    // Prevent overshooting the target
    float origMinusCurrent_x = originalTo.X - current.X;
    float origMinusCurrent_y = originalTo.Y - current.Y;
    float origMinusCurrent_z = originalTo.Z - current.Z;
    float outMinusOrig_x = outputX - originalTo.X;
    float outMinusOrig_y = outputY - originalTo.Y;
    float outMinusOrig_z = outputZ - originalTo.Z;

    // A positive dot product means the output lies beyond the target along the current-to-target
    // direction.
    if (origMinusCurrent_x * outMinusOrig_x + origMinusCurrent_y * outMinusOrig_y + origMinusCurrent_z * outMinusOrig_z > 0)
    {
      // Set output to original target if overshooting
      outputX = originalTo.X;
      outputY = originalTo.Y;
      outputZ = originalTo.Z;

      // Recalculate the velocity to match the change
      currentVelocity.X = (outputX - originalTo.X) / deltaTime;
      currentVelocity.Y = (outputY - originalTo.Y) / deltaTime;
      currentVelocity.Z = (outputZ - originalTo.Z) / deltaTime;
    }

    // Return the final smoothed position
    return new Vector3(outputX, outputY, outputZ);
  }

  public static Transform3D SmoothTowards(Transform3D current, Transform3D target, double delta, float smoothRate = 18F)
  {
    // 1 - e^(-rate*delta) keeps the blend independent of frame rate; at rate 18 and delta 1/60 the
    // amount is about 0.26 per frame.
    float amount = 1F - Mathf.Exp(-smoothRate * (float)delta);
    current.Origin = current.Origin.Lerp(target.Origin, amount);
    Quaternion qA = current.Basis.Orthonormalized().GetRotationQuaternion();
    Quaternion qB = target.Basis.Orthonormalized().GetRotationQuaternion();
    // A basis built from a quaternion is a pure rotation, so any scale in current is dropped.
    current.Basis = new Basis(qA.Slerp(qB, amount));
    return current;
  }
}
