using Godot;
using Syvelio.Interaction.Common;

namespace Syvelio.Interaction.Interactors;

public partial class PcRayRemoteInteractor : RemoteInteractor;
