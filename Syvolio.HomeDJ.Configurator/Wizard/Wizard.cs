/*
 * Page-by-page wizard; ShowPage makes exactly one of the Pages visible and updates the buttons.
 * Next lets the current page's CloseFromNext handler pick the target or stay, then shows that page
 * and raises its ShowFromNext, or closes the form past the end. Back and the first page shown on
 * load raise no page event. Cancel closes the form unless a CloseFromCancel handler cancels.
 */
using System.ComponentModel;

namespace Syvolio.HomeDJ.Configurator.Wizard;

/// <summary>Event data of a page leaving: the page to go to, -1 to stay.</summary>
public class PageEventArgs : EventArgs
{
    public PageEventArgs(int pageIndex) { PageIndex = pageIndex; }

    public int PageIndex { get; set; }
}

/// <summary>One page of a <see cref="Wizard"/>.</summary>
public class WizardPage : Panel
{
    public bool IsFinishPage { get; set; }

    public event PageEventHandler CloseFromNext;
    public event EventHandler ShowFromNext;

    internal void RaiseCloseFromNext(PageEventArgs e) => CloseFromNext?.Invoke(this, e);
    internal void RaiseShowFromNext() => ShowFromNext?.Invoke(this, EventArgs.Empty);
}

/// <summary>Shows its pages one at a time above Back, Next (Finish) and Cancel.</summary>
public class Wizard : UserControl
{
    private readonly FlowLayoutPanel _buttons = new() { Dock = DockStyle.Bottom, Height = 48, FlowDirection = FlowDirection.RightToLeft, Padding = new Padding(8) };
    private readonly Button _back = new() { Name = "_back", Text = "< Back", AutoSize = true };
    private readonly Button _next = new() { Name = "_next", Text = "Next >", AutoSize = true };
    private readonly Button _cancel = new() { Name = "_cancel", Text = "Cancel", AutoSize = true };
    private int _index = -1;

    public Wizard()
    {
        // With right-to-left flow the first control added sits at the right, so the buttons read
        // Back, Next, Cancel from the left.
        _buttons.Controls.AddRange(new Control[] { _cancel, _next, _back });
        Controls.Add(_buttons);
        _back.Click += (_, _) => ShowPage(_index - 1, false);
        _next.Click += (_, _) => Next();
        _cancel.Click += (_, _) =>
        {
            var args = new CancelEventArgs();
            CloseFromCancel?.Invoke(this, args);
            if (!args.Cancel)
                FindForm()?.Close();
        };
    }

    public List<WizardPage> Pages { get; } = new();
    public bool CloseOnLastPage { get; set; } = true;
    public bool NextEnabled { get => _next.Enabled; set => _next.Enabled = value; }
    public bool BackEnabled { get => _back.Enabled; set => _back.Enabled = value; }
    public bool CancelEnabled { get => _cancel.Enabled; set => _cancel.Enabled = value; }

    public event CancelEventHandler CloseFromCancel;

    protected override void OnControlAdded(ControlEventArgs e)
    {
        base.OnControlAdded(e);
        _buttons.SendToBack(); // docked first, below the pages
    }

    protected override void OnLoad(EventArgs e)
    {
        base.OnLoad(e);
        if (_index < 0 && Pages.Count > 0)
            ShowPage(0, false);
    }

    private void Next()
    {
        // Defaults to the following page; the handler may set another index, or -1 to stay.
        var args = new PageEventArgs(_index + 1);
        Pages[_index].RaiseCloseFromNext(args);
        // The handler may have closed and disposed the form, in which case nothing more is
        // touched.
        if (args.PageIndex < 0 || IsDisposed)
            return;
        if (args.PageIndex < Pages.Count)
            ShowPage(args.PageIndex, true);
        else if (CloseOnLastPage)
            FindForm()?.Close();
    }

    private void ShowPage(int index, bool fromNext)
    {
        _index = index;
        for (int i = 0; i < Pages.Count; i++)
            Pages[i].Visible = i == index;
        _back.Enabled = index > 0;
        // Re-enabled on each page change, so a page that disabled Next does not leave it off for
        // the next page.
        _next.Enabled = true;
        // Finish shows on a page marked IsFinishPage or on the last page; Next past the end closes
        // the form when CloseOnLastPage is set.
        _next.Text = Pages[index].IsFinishPage || index == Pages.Count - 1 ? "Finish" : "Next >";
        if (fromNext)
            Pages[index].RaiseShowFromNext();
    }
}
