/*
 * Exported resource holding the server URL and access key that are copied into the voice runtime
 * on start.
 */
using Godot;

namespace TordaTix;

[GlobalClass]
public partial class OdinVoiceConfig : Resource
{
    [Export] public string ServerUrl = "https://gateway.odin.4players.io";
    [Export] public string AccessKey = "YOUR_ODIN_ACCESS_KEY";
}
