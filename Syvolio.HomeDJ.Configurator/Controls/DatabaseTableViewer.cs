/*
 * Shows rows of a chosen table from one of four local databases in a read-only virtual grid,
 * loading them in pages of 250 on worker threads. The grid asks for cell values on demand; missing
 * pages are queued, at most two repository reads run at once, and up to twelve loaded pages stay
 * cached. Changing database, table or search text (after a 350 ms pause) leads to ResetRows, which
 * cancels pending work, bumps a generation counter and clears the caches so late results from
 * earlier requests are thrown away. The row count grows as pages arrive, plus one placeholder row
 * while more data may exist.
 */
using System.Data;
using Privelix.LocalStorage;

namespace Syvolio.HomeDJ.Configurator.Controls;

internal sealed class DatabaseTableViewer : UserControl {
	private const int PageSize = 250;
	private readonly IDatabaseBrowserRepository repository = new DatabaseBrowserRepository(null);
	private readonly ComboBox database = new() { DropDownStyle = ComboBoxStyle.DropDownList, Width = 100 };
	private readonly ComboBox table = new() { DropDownStyle = ComboBoxStyle.DropDownList, Width = 180 };
	private readonly TextBox search = new() { Width = 180, AccessibleName = "Search table…" };
	private readonly Label status = new() { Dock = DockStyle.Bottom, Height = 26, Text = "Read-only. Select a database and table." };
	private readonly Label rowCount = new() { Dock = DockStyle.Top, Height = 25, Text = "Total rows: 0", Padding = new Padding(4, 3, 0, 0) };
	private readonly DataGridView grid = new() { Dock = DockStyle.Fill, ReadOnly = true, VirtualMode = true, AllowUserToAddRows = false, AllowUserToDeleteRows = false, RowHeadersVisible = false, AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.None };
	private readonly System.Windows.Forms.Timer debounce = new() { Interval = 350 };
	/// <summary>
	/// Allows two concurrent repository reads, shared by page loads and count queries.
	/// </summary>
	private readonly SemaphoreSlim readers = new(2);
	/// <summary>
	/// Cached pages keyed by page index; each DataTable is disposed when evicted, reset or on
	/// disposal.
	/// </summary>
	private readonly Dictionary<int, DataTable> pages = [];
	/// <summary>
	/// Pages with a read in flight, so repeated cell requests do not queue duplicates.
	/// </summary>
	private readonly HashSet<int> loading = [];
	/// <summary>
	/// Pages whose read threw; they are not retried until ResetRows clears this set.
	/// </summary>
	private readonly HashSet<int> failed = [];
	private LocalDatabaseSelection Selected => (LocalDatabaseSelection)database.SelectedIndex;
	/// <summary>
	/// Replaced on every reset; each read captures the token current when it was queued.
	/// </summary>
	private CancellationTokenSource refresh = new();
	/// <summary>
	/// knownRows is the highest row count reached by any loaded page of the current generation.
	/// </summary>
	private int generation, knownRows;
	/// <summary>
	/// initialized defers the first load until the control becomes visible; more tells whether the
	/// furthest page reported further rows.
	/// </summary>
	private bool initialized, more = true;

	public DatabaseTableViewer() {
		Dock = DockStyle.Fill;
		var filters = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, WrapContents = true };
		var refreshButton = new Button { Text = "Refresh", AutoSize = true };
		filters.Controls.AddRange([database, table, search, refreshButton]);
		Controls.Add(grid); Controls.Add(status); Controls.Add(rowCount); Controls.Add(filters);
		database.Items.AddRange(["media-index.db", "scanner.db", "analysis.db", "settings.db"]); database.SelectedIndex = 0;
		database.SelectedIndexChanged += async (_, _) => await LoadTables();
		table.SelectedIndexChanged += (_, _) => ResetRows();
		// Each keystroke restarts the timer, so the reload fires only 350 ms after typing stops.
		search.TextChanged += (_, _) => { debounce.Stop(); debounce.Start(); };
		debounce.Tick += (_, _) => { debounce.Stop(); ResetRows(); };
		refreshButton.Click += async (_, _) => await LoadTables();
		VisibleChanged += async (_, _) => { if (Visible && !initialized) { initialized = true; await LoadTables(); } };
		grid.CellValueNeeded += (_, e) => {
			// Row 600 maps to page 2, offset 100; if that page is missing or shorter than the
			// offset, an ellipsis is shown and the page is queued.
			int pageIndex = e.RowIndex / PageSize;
			if (pages.TryGetValue(pageIndex, out var page) && e.RowIndex % PageSize < page.Rows.Count) e.Value = page.Rows[e.RowIndex % PageSize][e.ColumnIndex];
			else { e.Value = "…"; QueuePage(pageIndex); }
		};
		grid.Scroll += (_, _) => {
			// With 500 known rows, once the view's bottom reaches row 470 the page after the last
			// known row, 500 / 250 = 2, is queued.
			if (more && grid.FirstDisplayedScrollingRowIndex >= 0 && grid.FirstDisplayedScrollingRowIndex + grid.DisplayedRowCount(false) >= knownRows - 30) QueuePage(knownRows / PageSize);
		};
	}

	private async Task LoadTables() {
		try {
			var selected = Selected;
			var names = await Task.Run(() => repository.Tables(selected));
			// Drops the result if the control was disposed or the user switched database during
			// the await.
			if (IsDisposed || selected != Selected) return;
			string previous = table.Text;
			table.Items.Clear(); table.Items.AddRange([.. names.Cast<object>()]);
			// Keeps the previously selected table when the new list contains it, otherwise picks
			// the first, or none for an empty list.
			table.SelectedIndex = names.Contains(previous) ? table.Items.IndexOf(previous) : names.Count > 0 ? 0 : -1;
			ResetRows();
			if (names.Count == 0) status.Text = "Database has not been initialized yet.";
		} catch (Exception ex) { if (!IsDisposed) status.Text = ex.Message; }
	}

	private void ResetRows() {
		// Cancelling the token and incrementing generation makes every in-flight page or count
		// from the previous query discard its result.
		refresh.Cancel(); refresh.Dispose(); refresh = new CancellationTokenSource(); generation++;
		foreach (var page in pages.Values) page.Dispose(); pages.Clear(); loading.Clear(); failed.Clear();
		// Columns are cleared so the first page of the new query rebuilds them from its own
		// schema.
		knownRows = 0; more = true; grid.RowCount = 0; grid.Columns.Clear(); rowCount.Text = "Total rows: 0";
		if (table.SelectedIndex >= 0) { QueuePage(0); QueueCount(); }
	}

	/// <summary>
	/// Table, search text, database and token are captured before any await, so later UI changes
	/// cannot alter this request.
	/// </summary>
	private async void QueueCount() {
		int request = generation;
		string name = table.Text, query = search.Text;
		var selected = Selected;
		var cancellation = refresh.Token;
		string prefix = string.IsNullOrEmpty(query) ? "Total rows: " : "Matching rows: ";
		rowCount.Text = prefix + "counting…";
		try {
			// Waits for a read slot; cancellation during the wait ends the count silently.
			await readers.WaitAsync(cancellation);
			long count;
			try { count = await Task.Run(() => repository.Count(selected, name, query, cancellation), cancellation); }
			finally { readers.Release(); }
			// The count is shown only if no reset happened while it ran.
			if (!IsDisposed && request == generation && !cancellation.IsCancellationRequested) rowCount.Text = prefix + count.ToString("N0");
		} catch (OperationCanceledException) { }
		catch (Exception ex) { if (!IsDisposed && request == generation) { rowCount.Text = prefix + "unavailable"; status.Text = ex.Message; } }
	}

	private async void QueuePage(int page) {
		// Ignores pages already cached, in flight or failed, and does nothing without a selected
		// table.
		if (IsDisposed || table.SelectedIndex < 0 || pages.ContainsKey(page) || loading.Contains(page) || failed.Contains(page)) return;
		// Failure marking and removal from loading apply only while this request is still current,
		// because after a reset the same index may belong to a newer load.
		int request = generation;
		string name = table.Text, query = search.Text;
		var selected = Selected;
		var cancellation = refresh.Token;
		loading.Add(page);
		try {
			await readers.WaitAsync(cancellation);
			DatabasePage result;
			try { result = await Task.Run(() => repository.Read(selected, name, page * PageSize, PageSize, query, cancellation), cancellation); }
			finally { readers.Release(); }
			// Stale pages are disposed rather than cached.
			if (IsDisposed || cancellation.IsCancellationRequested || request != generation) { result.Rows.Dispose(); return; }
			// Columns come from the first page that arrives after a reset; created_at and
			// updated_at get wider columns and show Unknown for null.
			if (grid.Columns.Count == 0) foreach (DataColumn column in result.Rows.Columns) {
				bool timestamp = column.ColumnName is "created_at" or "updated_at";
				var gridColumn = new DataGridViewTextBoxColumn { Name = column.ColumnName, HeaderText = column.ColumnName, Width = timestamp ? 200 : 170, SortMode = DataGridViewColumnSortMode.NotSortable };
				if (timestamp) { gridColumn.DefaultCellStyle.NullValue = "Unknown"; gridColumn.HeaderCell.ToolTipText = "Local time on the computer that wrote the record. Older dates may be unknown."; }
				grid.Columns.Add(gridColumn);
			}
			pages[page] = result.Rows;
			// Evicts the cached page farthest from the one just loaded; with pages 0 to 11 cached,
			// loading page 12 evicts page 0.
			while (pages.Count > 12) {
				int victim = pages.Keys.Where(key => key != page).OrderByDescending(key => Math.Abs(key - page)).First();
				pages[victim].Dispose(); pages.Remove(victim);
			}
			// Page 2 with 100 rows gives 600; knownRows rises only when this is not below it, so
			// an earlier page arriving late never shrinks the grid.
			int last = (page * PageSize) + result.Rows.Rows.Count;
			if (last >= knownRows) { knownRows = last; more = result.More; }
			// The extra row sits at index knownRows, so requesting its cells queues the next page.
			grid.RowCount = knownRows + (more ? 1 : 0);
			grid.Invalidate(); status.Text = $"Loaded {knownRows}{(more ? " rows; scroll to load more." : " rows.")} Read-only; long text is previewed and BLOBs show their size.";
		} catch (OperationCanceledException) { }
		catch (Exception ex) { if (!IsDisposed && request == generation) { failed.Add(page); status.Text = ex.Message; } }
		finally { if (request == generation) loading.Remove(page); }
	}
	/// <summary>
	/// Cancels outstanding reads and releases the timer, token source and cached pages.
	/// </summary>
	protected override void Dispose(bool disposing) { if (disposing) { debounce.Dispose(); refresh.Cancel(); refresh.Dispose(); foreach (var page in pages.Values) page.Dispose(); } base.Dispose(disposing); }
}
