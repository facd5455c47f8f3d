/*
 * Once the local player joins a session, drives the player origin around a square of four corner
 * points at a fixed height and turns the camera's yaw toward the corner being approached.
 * Processing stays off until the join handler builds the corner list; each frame then moves toward
 * one corner and, on arrival, advances the index in a cycle.
 */
using Godot;
using Godot.Collections;
using System;
using Syvelio.Foundation;
using Syvelio.Foundation.DependencyInversion.Services;
using Syvelio.Foundation.Debug;

namespace Syvelio.Utilities;

public partial class LoopingPlayerMovement : Node
{
  [Export]
  private Node3D _playerOrigin;
  [Export]
  private Node3D _camera;

  [Export]
  private float _moveSpeed = 2F;
  [Export]
  private float _sideLength = 2.38F;
  [Export]
  private float _rotationSpeed = 2F;

  private Array<Vector3> _positions = new Array<Vector3>();
  /// <summary>
  /// Starts at 1 because index 0 is the origin's own starting spot.
  /// </summary>
  private int _targetIndex = 1;
  private float _baseY;

  public override void _Ready()
  {
    SetProcess(false);

    AssertionExceptionCustom.AssertNotNull(this, _playerOrigin);
    AssertionExceptionCustom.AssertNotNull(this, _camera);

    AppServiceLocator.Get<ILocalPlayerInfoService>().OnLocalPlayerJoinSession += OnPlayerJoinedSession;
  }

  private void OnPlayerJoinedSession(SessionMode sessionInfo)
  {
    _baseY = _playerOrigin.GlobalPosition.Y;

    Vector3 start = WithY(_playerOrigin.GlobalPosition);
    // Corners run along the origin's basis forward (-Z), then its -X; with side 2.38 the path is a
    // 2.38 by 2.38 square that closes back at start.
    Vector3 second = WithY(start + -_playerOrigin.Transform.Basis.Z * _sideLength);
    Vector3 third = WithY(second + -_playerOrigin.Transform.Basis.X * _sideLength);
    Vector3 fourth = WithY(start + -_playerOrigin.Transform.Basis.X * _sideLength);

    _positions.Clear();

    _positions.Add(start);
    _positions.Add(second);
    _positions.Add(third);
    _positions.Add(fourth);

    SetProcess(true);
  }

  public override void _Process(double delta)
  {
    if (_positions.Count == 0)
      return;

    float dt = (float)delta;
    _playerOrigin.GlobalPosition = WithY(_playerOrigin.GlobalPosition);
    Vector3 currentTarget = _positions[_targetIndex];
    Vector3 nextPos = _playerOrigin.GlobalPosition.MoveToward(currentTarget, _moveSpeed * dt);
    nextPos = WithY(nextPos);
    _playerOrigin.GlobalPosition = nextPos;
    Vector3 dir = currentTarget - _playerOrigin.GlobalPosition;
    dir.Y = 0;

    if (dir.LengthSquared() > 0.0001F)
    {
      // Yaw is measured from -Z toward +X and then negated for the camera; the 0.0001 check above
      // skips this when the target is nearly reached and the direction is undefined.
      float targetYaw = Mathf.Atan2(dir.X, -dir.Z);
      Vector3 cameraGlobalRotation = _camera.GlobalRotation;
      cameraGlobalRotation.Y = Mathf.LerpAngle(cameraGlobalRotation.Y, -targetYaw, _rotationSpeed * dt);
      _camera.GlobalRotation = cameraGlobalRotation;
    }

    // Within 0.02 units the index moves on; with four corners it goes 1, 2, 3, 0, 1.
    if (_playerOrigin.GlobalPosition.DistanceTo(currentTarget) < 0.02F)
      _targetIndex = (_targetIndex + 1) % _positions.Count;
  }

  private Vector3 WithY(Vector3 v) => new Vector3(v.X, _baseY, v.Z);
}
