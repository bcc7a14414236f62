namespace Syvolio.HomeDJ.Configurator.Wizard;

/// <summary>
/// Used in page event handling.
/// </summary>
/// <param name="sender">Event sender.</param>
/// <param name="e">Event data.</param>
public delegate void PageEventHandler (object sender, PageEventArgs e);
