using System.Windows.Forms;

namespace Syvolio.HomeDJ.Configurator;

internal sealed class ConfiguratorPageDeck : TabControl
{
	private const int TCM_ADJUSTRECT = 0x1328;

	// The step pages fill the whole client area; no tab strip is shown.
	public override Rectangle DisplayRectangle => ClientRectangle;

	protected override void WndProc(ref Message message)
	{
		if (message.Msg == TCM_ADJUSTRECT && !DesignMode)
		{
			message.Result = IntPtr.Zero;
			return;
		}

		base.WndProc(ref message);
	}
}
