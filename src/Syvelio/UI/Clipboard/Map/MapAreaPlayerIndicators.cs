using System.Collections.Generic;
using System.Linq;
using Godot;
using Syvelio.CrossRoom;
using Syvelio.Foundation.Debug;
using Syvelio.Foundation.DependencyInversion.Services;

namespace Syvelio.UI.Clipboard.Map;

 /// <summary>
 ///     Un componente que se encarga de mostrar indicadores de jugadores en el área de aparición del mapa de la sala.
 /// </summary>
 [GlobalClass]
 public partial class MapAreaPlayerIndicators : Node2D
 {
  [Export] private StringName _spawnPointGroup;
  [Export] private float _playerIndicatorSpacing = 60f;
  [Export] private string _roomName;
  [Export] private PackedScene _playerIndicatorScene;
  private readonly HashSet<CrossRoomPlayer> _playersInArea = [];

  private readonly Dictionary<CrossRoomPlayer, MapPlayerIndicator> _playerIndicators = [];

  private IMapService _mapService;

  /// <summary>
  ///     Identificador del grupo al que pertenecen los puntos de aparición del mapa.
  /// </summary>
  public StringName SpawnPointGroup => _spawnPointGroup;

  public override void _Ready()
  {
   AssertionExceptionCustom.AssertNotNull(this, _spawnPointGroup);
   AssertionExceptionCustom.AssertNotNull(this, _playerIndicatorScene);

   _mapService = AppServiceLocator.Get<IMapService>();

   VisibilityChanged += OnVisibilityChanged;

   // Polling runs only while visible; OnVisibilityChanged keeps this in step afterwards.
   SetProcess(Visible);
  }

  public override void _Process(double delta)
  {
   DetectPlayersInArea();
   UpdatePlayerIndicators();
  }

  /// <summary>
  ///     Detecta los jugadores en el área y actualiza la lista de jugadores en el área.
  ///     <see cref="_playersInArea" />
  /// </summary>
  private void DetectPlayersInArea()
  {
   // Rebuilt each frame from the map service, so the set holds only the players currently in the
   // area.
   _playersInArea.Clear();

   var playersInArea = _mapService.GetPlayersInArea(_roomName, _spawnPointGroup);
   foreach (var player in playersInArea) _playersInArea.Add(player);
  }

  private void UpdatePlayerIndicators()
  {
   // Players that still have an indicator but are no longer in the area.
   var departedPlayers =
    (from key in _playerIndicators.Keys where !_playersInArea.Contains(key) select key).ToArray();
   // Players in the area that have no indicator yet.
   var arrivedPlayers = 
    (from key in _playersInArea where !_playerIndicators.ContainsKey(key) select key).ToArray();

   foreach (var player in departedPlayers)
   {
    // QueueFree frees the node at frame end, and the entry is dropped now, so a returning player
    // gets a new indicator.
    _playerIndicators[player].QueueFree();
    _playerIndicators.Remove(player);
   }

   foreach (var player in arrivedPlayers)
   {
    var playerIndicator = CreatePlayerIndicator(player);
    AddChild(playerIndicator);
    _playerIndicators.Add(player, playerIndicator);
   }

   // Positions are recomputed only when membership changed, not every frame.
   if (departedPlayers.Length > 0 || arrivedPlayers.Length > 0)
    RearrangePlayerIndicators(); 
  }

  private void RearrangePlayerIndicators()
  {
   var playerIndicators = _playerIndicators.Values.ToArray();

   // The slot follows the dictionary's value order, so removing a player can move others to new
   // slots.
   for (var i = 0; i < playerIndicators.Length; i++) playerIndicators[i].Position = CalculatePlayerIndicatorPosition(i);
  }

  private Vector2 CalculatePlayerIndicatorPosition(int index)
  {
   // Slot 0 is the centre. Ring n holds 6n slots, so slots 1-6 form ring 1 and 7-18 form ring 2.
   if (index == 0) return Vector2.Zero;

   var currentCircle = 0;
   var currentMaxNodes = 1;
   var totalNodes = 1;

   while (index >= totalNodes)
   {
    currentCircle++;
    currentMaxNodes = currentCircle * 6;
    totalNodes += currentMaxNodes;
   }

   // Example: index 7 gives totalNodes 19 and ring 2 with 12 slots, so indexInCircle is 0, angle 0
   // and radius 2 * spacing (120 by default).
   var indexInCircle = index - (totalNodes - currentMaxNodes);

   var angleStep = 2 * Mathf.Pi / currentMaxNodes;
   var angle = indexInCircle * angleStep;

   var radius = currentCircle * _playerIndicatorSpacing;
   return Vector2.FromAngle(angle) * radius;
  }

  /// <summary>
  ///     Al evento activar o desactivar visibilidad, se activa o desactiva el procesamiento de
  ///     <see cref="MapAreaPlayerIndicators" />
  /// </summary>
  private void OnVisibilityChanged()
  {
   SetProcess(Visible);
  }

  private MapPlayerIndicator CreatePlayerIndicator(CrossRoomPlayer player)
  {
   var playerIndicatorNode2d = _playerIndicatorScene.Instantiate<MapPlayerIndicator>();

   // Only the player's name is copied to the indicator when it is created.
   playerIndicatorNode2d.SetPlayerName(player.PlayerName);

   return playerIndicatorNode2d;
  }
 }
