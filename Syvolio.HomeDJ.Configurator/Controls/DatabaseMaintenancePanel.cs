/*
 * Lets the user back up or restore one of four local databases, or run one of three cleanups. Each
 * button handler gathers its file choice and confirmation on the UI thread and captures the
 * selected values. It then passes the repository call to Run, which executes it on a worker thread
 * with every action disabled and shows the returned text or the error. Combo box positions are
 * cast straight to LocalDatabaseSelection and DatabaseCleanup, so each item's position decides
 * which enum value is passed.
 */
using Privelix.LocalStorage;

namespace Syvolio.HomeDJ.Configurator.Controls;

internal sealed class DatabaseMaintenancePanel : UserControl {
	private readonly IDatabaseMaintenanceRepository repository = new DatabaseMaintenanceRepository(null);
	private readonly ComboBox database = new() { DropDownStyle = ComboBoxStyle.DropDownList, Width = 180 };
	private readonly ComboBox cleanup = new() { DropDownStyle = ComboBoxStyle.DropDownList, Width = 270 };
	private readonly Label status = new() { AutoSize = true, MaximumSize = new Size(480, 0) };
	private readonly FlowLayoutPanel actions = new() { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, WrapContents = false, AutoScroll = true, Padding = new Padding(12) };

	public DatabaseMaintenancePanel() {
		Dock = DockStyle.Fill;
		// Item positions become LocalDatabaseSelection values through Selected, so reordering
		// these names changes which database is targeted.
		database.Items.AddRange(["media-index.db", "scanner.db", "analysis.db", "settings.db"]); database.SelectedIndex = 0;
		// The clean handler casts the selected position to DatabaseCleanup, so this order is
		// significant.
		cleanup.Items.AddRange(["Clear analysis (regenerate fingerprints)", "Reset catalog for a fresh scan", "Clear scan history and queued work"]); cleanup.SelectedIndex = 0;
		var backup = new Button { Text = "Back up selected database…", AutoSize = true };
		var restore = new Button { Text = "Restore selected database…", AutoSize = true };
		var clean = new Button { Text = "Run selected cleanup…", AutoSize = true };
		actions.Controls.AddRange([
			new Label { Text = "Database backups and maintenance", AutoSize = true }, database, backup, restore,
			new Label { Text = "Cleanup scope", AutoSize = true }, cleanup, clean,
			new Label { Text = "Restore and cleanup require HomeServer, scanning and synchronization to be stopped.\r\nA safety backup is created before changes. Original music files are preserved.", AutoSize = true, MaximumSize = new Size(480, 0) },
			status]);
		Controls.Add(actions);
		actions.ClientSizeChanged += (_, _) => {
			// Fits the combo boxes and labels to the visible width, less padding and a 24-pixel
			// allowance, never below 100; e.g. a 600-pixel client width with 24 pixels of
			// horizontal padding gives 552.
			int width = Math.Max(100, actions.ClientSize.Width - actions.Padding.Horizontal - 24);
			database.Width = cleanup.Width = width;
			foreach (Control control in actions.Controls) if (control is Label label) label.MaximumSize = new Size(width, 0);
		};
		// The suggested name inserts a timestamp before the extension, so media-index.db becomes
		// media-index-yyyyMMdd-HHmmss.db with the current time.
		backup.Click += async (_, _) => {
			using SaveFileDialog dialog = new() { Filter = "SQLite backup (*.db)|*.db", FileName = database.Text.Replace(".db", $"-{DateTime.Now:yyyyMMdd-HHmmss}.db") };
			if (dialog.ShowDialog(this) != DialogResult.OK) return;
			// The selection is read here on the UI thread because the lambda passed to Run
			// executes on a worker thread.
			var selected = Selected;
			await Run(() => { repository.Backup(selected, dialog.FileName); return $"Backup saved: {dialog.FileName}"; });
		};
		restore.Click += async (_, _) => {
			using OpenFileDialog dialog = new() { Filter = "SQLite backup (*.db)|*.db|All files (*.*)|*.*" };
			// Returns unless a file is picked and the overwrite is confirmed; either refusal
			// leaves the database untouched.
			if (dialog.ShowDialog(this) != DialogResult.OK || MessageBox.Show(this, $"Replace {database.Text} with this backup?\r\n{dialog.FileName}\r\nThe current database will be backed up first.", "Restore database", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes) return;
			var selected = Selected;
			// Restore returns the path of the backup made of the replaced database, which becomes
			// the status text.
			await Run(() => $"Restored. Previous database backup: {repository.Restore(selected, dialog.FileName)}");
		};
		clean.Click += async (_, _) => {
			// The cleanup choice is captured before the dialog and the worker thread, as a plain
			// enum value.
			var selected = (DatabaseCleanup)cleanup.SelectedIndex;
			if (MessageBox.Show(this, $"{cleanup.Text}?\r\nA safety backup will be created first.", "Database cleanup", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes) return;
			// Clear returns the path of its safety backup, shown in the status.
			await Run(() => $"Cleanup completed. Safety backup: {repository.Clear(selected)}");
		};
	}

	private LocalDatabaseSelection Selected => (LocalDatabaseSelection)database.SelectedIndex;

	/// <summary>
	/// Disables the whole actions panel so a second operation cannot start while one is running.
	/// The operation's returned string becomes the status; an exception's message goes to both the
	/// status label and a message box, and the finally block always re-enables the panel.
	/// </summary>
	private async Task Run(Func<string> operation) {
		actions.Enabled = false; status.Text = "Working…";
		try { status.Text = await Task.Run(operation); }
		catch (Exception error) { status.Text = error.Message; MessageBox.Show(this, error.Message, "Database maintenance", MessageBoxButtons.OK, MessageBoxIcon.Error); }
		finally { actions.Enabled = true; }
	}
}
