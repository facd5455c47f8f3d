/*
 * Value-equal record pairing a server address with its port number.
 */
using System.Runtime.InteropServices;

namespace Syvelio.Foundation;

[StructLayout(LayoutKind.Auto)]
public sealed record ServerInfo(
    string Address,
    int Port
);
