/*
 * Names four states that a connection indicator can display.
 */
namespace Syvolio.HomeDJ.Configurator;

internal enum ConnectionIndicatorState
{
    Connected,
    Attention,
    Error,
    Working,
}
