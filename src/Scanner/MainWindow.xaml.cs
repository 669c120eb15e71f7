/*
 * Runs a hardware scan on a background task when the window loads or when rescan is clicked. It
 * keeps both the resulting report object and its indented JSON text, then rebuilds the results
 * panel's chips, badges, insight cards and detail cards from the report through formatter helpers.
 * The JSON string is what every later action uses: saving to disk, showing and copying it in a
 * dialog, and handing it to transfer windows. A transfer session returned by one transfer window
 * is passed into the next one, and a successful scan clears it. When screenshot paths are
 * configured, the window is placed off-screen and, after the first scan, renders itself or a
 * transfer window to PNG files and then closes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Microsoft.Win32;
using BririDor.Hardware.Json;
using BririDor.Hardware.Windows;
using BririDor.Hardware.Windows.Presentation;
using BririDor.Hardware.Windows.Transfer;

namespace BririDor.Scanner
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Report from the latest successful scan; it stays null until ScanAsync has built one.
        /// </summary>
        private JObj _report;
        /// <summary>
        /// Indented JSON of _report. The upgrade and phone handlers return early while this is
        /// null, so they do nothing before a scan has produced text.
        /// </summary>
        private string _json;
        /// <summary>
        /// Path of the last successful save, read by OpenFolder_Click. It is not cleared by a
        /// rescan.
        /// </summary>
        private string _lastSavedPath;

        private readonly BririDorApiClient _api = new BririDorApiClient(App.ApiBaseUrl);
        /// <summary>
        /// Session handed from one TransferWindow to the next so repeated transfers continue it.
        /// ScanAsync sets it to null after each scan because it was tied to the previous JSON.
        /// </summary>
        private TransferSession _transferSession;

        public MainWindow()
        {
            InitializeComponent();
            Title = "BririDor hardverfelmérő 0.8.0";

            // In screenshot mode the window is moved far off-screen and hidden from the taskbar,
            // so it is still shown and laid out for rendering without being visible.
            if (App.ScreenshotPath != null)
            {
                WindowStartupLocation = WindowStartupLocation.Manual;
                Left = -20000;
                Top = 0;
                ShowInTaskbar = false;
            }
        }

        /// <summary>
        /// async void is required by the event handler signature. The scan steps inside ScanAsync's
        /// try block report failures in the error panel instead of throwing here.
        /// </summary>
        private async void Window_Loaded(object sender, RoutedEventArgs e) => await ScanAsync();

        private async void Rescan_Click(object sender, RoutedEventArgs e) => await ScanAsync();

        private async Task ScanAsync()
        {
            // Actions stay disabled for the whole scan so none of them reads a report that is
            // being replaced. On failure only the rescan button is re-enabled.
            SetButtons(enabled: false);
            OpenFolderButton.Visibility = Visibility.Collapsed;
            StatusText.Text = "";
            ShowPanel(ScanningPanel);
            try
            {
                var builder = new ReportBuilder();
                // Build runs on a thread-pool thread so the UI keeps responding while the scanning
                // panel is shown.
                var work = Task.Run(() => builder.Build());
                // Awaiting a 700 ms delay alongside the work keeps the scanning panel visible for
                // at least that long. A 200 ms scan still shows for 700 ms, while a 3 s scan shows
                // for 3 s. If Build throws, WhenAll rethrows and the catch block shows the
                // message.
                await Task.WhenAll(work, Task.Delay(700));
                // Reading Result does not block here because WhenAll has already completed the
                // task.
                _report = work.Result;
                _json = JsonWriter.Serialize(_report, indent: true);
                _transferSession = null;
                Render(_report);
                ShowPanel(ResultsPanel);
                StatusText.Text = "A felmérés kész.";
                SetButtons(enabled: true);

                if (App.TransferScreenshotPath != null)
                {
                    // Transfer screenshot mode opens a transfer window with no session and no
                    // target, off-screen like the main window.
                    var transfer = new TransferWindow(_json, _api, null, null) { WindowStartupLocation = WindowStartupLocation.Manual, Left = -20000, Top = 0, ShowInTaskbar = false };
                    transfer.Show();
                    await transfer.AcceptAsync();
                    // Yielding at ApplicationIdle priority lets pending layout and rendering
                    // finish first, so the captured element has real ActualWidth and ActualHeight
                    // values.
                    await Dispatcher.InvokeAsync(() => { }, DispatcherPriority.ApplicationIdle);
                    SavePng((FrameworkElement)transfer.Content, App.TransferScreenshotPath, Res("CardBrush"));
                    transfer.Close();
                    // Both windows close after the capture, and the return skips the ordinary
                    // screenshot branch below.
                    Close();
                    return;
                }

                if (App.ScreenshotPath != null)
                {
                    await Dispatcher.InvokeAsync(() => { }, DispatcherPriority.ApplicationIdle);
                    SaveScreenshots(App.ScreenshotPath);
                    Close();
                }
            }
            catch (Exception ex)
            {
                // Only the exception message is shown. The other action buttons stay disabled
                // because SetButtons(true) was not reached.
                ErrorText.Text = ex.Message;
                ShowPanel(ErrorPanel);
                RescanButton.IsEnabled = true;
            }
        }

        /// <summary>
        /// Toggles all five action buttons together. The open-folder button is controlled
        /// separately through its visibility.
        /// </summary>
        private void SetButtons(bool enabled)
        {
            RescanButton.IsEnabled = enabled;
            JsonButton.IsEnabled = enabled;
            SaveButton.IsEnabled = enabled;
            PhoneButton.IsEnabled = enabled;
            UpgradeButton.IsEnabled = enabled;
        }

        private void Upgrade_Click(object sender, RoutedEventArgs e)
        {
            if (_json == null) return;
            var upgrade = new UpgradeWindow { Owner = this };
            // A confirmed dialog and a non-null target are both required. Cancelling leaves the
            // stored session untouched.
            if (upgrade.ShowDialog() != true || upgrade.Target == null) return;
            var transfer = new TransferWindow(_json, _api, _transferSession, upgrade.Target) { Owner = this };
            transfer.ShowDialog();
            // Whatever session the transfer window ends with replaces the stored one, so the next
            // Phone or Upgrade click continues from it.
            _transferSession = transfer.Session;
        }

        private void Phone_Click(object sender, RoutedEventArgs e)
        {
            if (_json == null) return;
            // Same flow as Upgrade_Click but with a null target, and with no choice dialog first.
            var transfer = new TransferWindow(_json, _api, _transferSession, null) { Owner = this };
            transfer.ShowDialog();
            _transferSession = transfer.Session;
        }

        private void ShowPanel(FrameworkElement panel)
        {
            // Makes exactly the given panel visible and collapses the other two. Passing any other
            // element would collapse all three.
            foreach (FrameworkElement p in new FrameworkElement[] { ScanningPanel, ResultsPanel, ErrorPanel })
            {
                p.Visibility = p == panel ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Rebuilds every dynamic part from the report. Each container is cleared first, so a
        /// rescan replaces cards instead of appending duplicates.
        /// </summary>
        private void Render(JObj r)
        {
            bool admin = ReportFormatter.Elevated(r);
            ModeText.Text = admin ? "Rendszergazda mód" : "Normál mód";
            // A translucent green badge is used when elevated and a faint white one otherwise.
            // Alpha 85 is about one third opacity, and alpha 38 is about 15 percent.
            ModeBadge.Background = admin
                ? new SolidColorBrush(Color.FromArgb(85, 34, 197, 94))
                : new SolidColorBrush(Color.FromArgb(38, 255, 255, 255));

            MachineTitle.Text = ReportFormatter.MachineName(r);
            MachineSubtitle.Text = ReportFormatter.MachineSubtitle(r) ?? "";

            // Fejlec-csipek
            HeroChips.Children.Clear();
            // Up to four summary chips are added, and a helper returning null or empty text gets
            // no chip.
            foreach (string chip in new[] { ReportFormatter.CpuShort(r), ReportFormatter.GpuShort(r), ReportFormatter.MemoryShort(r), ReportFormatter.StorageShort(r) })
            {
                if (!string.IsNullOrEmpty(chip)) HeroChips.Children.Add(Chip(chip));
            }

            // Windows 11 fejlécbadge
            Win11Text.Text = ReportFormatter.Win11(r, out var win11Ok);
            // The nullable result is mapped to a palette kind: true gives "ok", false gives
            // "failing", and null gives "unknown", which falls through to Palette's neutral
            // default.
            string win11Kind = win11Ok == true ? "ok" : (win11Ok == false ? "failing" : "unknown");
            var (win11Bg, win11Fg) = Palette(win11Kind);
            Win11Badge.Background = Res(win11Bg);
            Win11Text.Foreground = Res(win11Fg);
            Win11Label.Foreground = Res(win11Fg);

            // Tanácsok
            InsightsPanel.Children.Clear();
            foreach (Insight insight in Insights.From(r))
            {
                InsightsPanel.Children.Add(InsightCard(insight));
            }

            // Oszlopok
            LeftColumn.Children.Clear();
            RightColumn.Children.Clear();
            WidePanel.Children.Clear();

            // Each CPU line becomes its own Body text block inside one card.
            LeftColumn.Children.Add(Card("Processzor", ReportFormatter.Cpus(r).Select(Body)));

            var memory = new List<UIElement> { Body(ReportFormatter.Memory(r)) };
            // Module lines are shown muted under the memory summary line.
            memory.AddRange(ReportFormatter.MemoryModules(r).Select(Muted));
            LeftColumn.Children.Add(Card("Memória", memory));

            LeftColumn.Children.Add(Card("Alaplap", Body(ReportFormatter.Motherboard(r))));

            // The activation text is capitalized. A null value stays null, which Muted turns into
            // an empty line.
            LeftColumn.Children.Add(Card("Rendszer",
                Body(ReportFormatter.Os(r)),
                Muted(Capitalize(ReportFormatter.Activation(r)))));

            RightColumn.Children.Add(Card("Videokártya", ReportFormatter.Gpus(r).Select(Body)));

            // ToList<UIElement> widens the element type so the muted note below can be appended to
            // the check rows.
            var checks = ReportFormatter.Win11Checks(r).Select(CheckRow).ToList<UIElement>();
            checks.Add(Muted("A processzor ellenőrzése egyelőre közelítő; a végleges döntést a BririDor szervere hozza."));
            RightColumn.Children.Add(Card("Windows 11-követelmények", checks));

            RightColumn.Children.Add(Card("Hálózat", Body(ReportFormatter.Network(r))));

            // Battery and display cards appear only for laptops. A missing battery value shows a
            // placeholder, and the display card is skipped when the list is empty.
            if (ReportFormatter.IsLaptop(r))
            {
                RightColumn.Children.Add(Card("Akkumulátor", Body(ReportFormatter.Battery(r) ?? "Nincs adat")));

                var displays = ReportFormatter.Displays(r);
                if (displays.Count > 0)
                {
                    RightColumn.Children.Add(Card("Beépített kijelző", displays.Select(Body)));
                }
            }

            var disks = ReportFormatter.Disks(r);
            var diskElements = new List<UIElement>();
            for (int i = 0; i < disks.Count; i++)
            {
                // A 1-pixel separator goes before every disk except the first, so three disks give
                // disk, line, disk, line, disk.
                if (i > 0)
                {
                    diskElements.Add(new Border { Height = 1, Background = Res("BorderBrush"), Margin = new Thickness(0, 12, 0, 0) });
                }
                diskElements.Add(DiskRow(disks[i]));
            }
            // Titles of disks whose data needs elevation are collected into one comma-separated
            // note placed after all rows.
            var limited = disks.Where(d => d.NeedsElevation).Select(d => d.Title).ToList();
            if (limited.Count > 0)
            {
                var note = Muted(string.Join(", ", limited) + ": az üzemóra és a SMART-adatok rendszergazdaként látszanak (lásd fent).");
                note.Margin = new Thickness(0, 14, 0, 0);
                diskElements.Add(note);
            }
            WidePanel.Children.Add(Card("Meghajtók", diskElements));

            // Duration is formatted to one decimal with the formatter's Hu culture, so 3.46
            // becomes 3.5 written with that culture's decimal separator.
            FooterText.Text = "A jelentés nem tartalmaz sorozatszámot, gépnevet, felhasználónevet, MAC-címet vagy termékkulcsot. · Felmérés: "
                              + ReportFormatter.DurationSeconds(r).ToString("0.0", ReportFormatter.Hu) + " mp · BririDor 0.8.0";
        }

        // ------------------------------------------------------------------ Felépítők

        private Border Card(string title, IEnumerable<UIElement> content)
        {
            // The title is upper-cased with the Hu culture so that culture's case rules apply.
            var stack = new StackPanel();
            stack.Children.Add(new TextBlock { Text = title.ToUpper(ReportFormatter.Hu), Style = GetStyle("CardTitle") });
            foreach (UIElement element in content)
            {
                // Null elements are skipped, so callers may pass optional rows without filtering
                // them first.
                if (element != null) stack.Children.Add(element);
            }
            return new Border { Style = GetStyle("Card"), Child = stack };
        }

        /// <summary>
        /// The cast selects the IEnumerable overload; without it the call would resolve to this
        /// params overload again.
        /// </summary>
        private Border Card(string title, params UIElement[] content) => Card(title, (IEnumerable<UIElement>)content);

        /// <summary>
        /// Null or empty text shows an en dash placeholder, unlike Muted, which shows an empty
        /// line.
        /// </summary>
        private TextBlock Body(string text) => new TextBlock { Text = string.IsNullOrEmpty(text) ? "–" : text, Style = GetStyle("Body") };

        private TextBlock Muted(string text) => new TextBlock { Text = text ?? "", Style = GetStyle("Muted") };

        private Border Chip(string text)
        {
            return new Border
            {
                Background = Res("AccentSoftBrush"),
                CornerRadius = new CornerRadius(14),
                Padding = new Thickness(11, 5, 11, 5),
                Margin = new Thickness(0, 0, 8, 8),
                Child = new TextBlock { Text = text, Foreground = Res("AccentBrush"), FontSize = 12.5, FontWeight = FontWeights.SemiBold },
            };
        }

        /// <summary>
        /// Builds a small right-aligned status label whose colors come from Palette, so unknown
        /// kinds render neutral.
        /// </summary>
        private Border Pill(string text, string kind)
        {
            var (bg, fg) = Palette(kind);
            return new Border
            {
                Background = Res(bg),
                CornerRadius = new CornerRadius(10),
                Padding = new Thickness(10, 3, 10, 3),
                VerticalAlignment = VerticalAlignment.Top,
                HorizontalAlignment = HorizontalAlignment.Right,
                Margin = new Thickness(12, 0, 0, 0),
                Child = new TextBlock { Text = text, Foreground = Res(fg), FontSize = 12, FontWeight = FontWeights.SemiBold },
            };
        }

        private UIElement DiskRow(DiskLine disk)
        {
            // The star column takes the remaining width for text, and the auto column sizes to the
            // status pill.
            var grid = new Grid { Margin = new Thickness(0, 10, 0, 0) };
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var left = new StackPanel();
            var title = new TextBlock { Style = GetStyle("Body"), Margin = new Thickness(0) };
            title.Inlines.Add(new Run(disk.Title) { FontWeight = FontWeights.SemiBold });
            if (disk.IsSystem)
            {
                title.Inlines.Add(new Run("   rendszerlemez") { Foreground = Res("MutedBrush"), FontSize = 12.5 });
            }
            left.Children.Add(title);
            left.Children.Add(Muted(ReportFormatter.Join(" · ", disk.Kind, disk.Details)));
            // The problems line is added only when at least one problem is listed, joined with
            // commas and shown in the warning color.
            if (disk.Problems.Count > 0)
            {
                left.Children.Add(new TextBlock
                {
                    Text = Capitalize(string.Join(", ", disk.Problems)),
                    Style = GetStyle("Muted"),
                    Foreground = Res("WarnBrush"),
                });
            }
            grid.Children.Add(left);

            // disk.Status is used as the palette kind: "ok", "warning", "failing" and "danger" get
            // their colors, and any other value is neutral.
            var pill = Pill(Capitalize(disk.StatusText), disk.Status);
            Grid.SetColumn(pill, 1);
            grid.Children.Add(pill);

            return grid;
        }

        private UIElement CheckRow(CheckLine check)
        {
            string icon, colorKey;
            // "pass" and "fail" get their own icon and color, and every other result, including
            // null, uses the neutral pair.
            switch (check.Result)
            {
                case "pass": icon = "\uE73E"; colorKey = "OkBrush"; break;      // Accept
                case "fail": icon = "\uE711"; colorKey = "BadBrush"; break;      // Cancel
                default: icon = "\uE946"; colorKey = "NeutralBrush"; break;      // Info
            }

            var row = new DockPanel { Margin = new Thickness(0, 6, 0, 0), LastChildFill = true };
            var dot = new TextBlock { Text = icon, Style = GetStyle("Icon"), Foreground = Res(colorKey), Width = 24 };
            var label = new TextBlock { Text = check.ResultText, Foreground = Res(colorKey), FontSize = 13, VerticalAlignment = VerticalAlignment.Center };
            var name = new TextBlock { Text = check.Name, Style = GetStyle("Body"), Margin = new Thickness(0), VerticalAlignment = VerticalAlignment.Center };

            // Docked children are added before the name, and LastChildFill lets the name take the
            // width left between icon and label.
            DockPanel.SetDock(dot, Dock.Left);
            DockPanel.SetDock(label, Dock.Right);
            row.Children.Add(dot);
            row.Children.Add(label);
            row.Children.Add(name);
            return row;
        }

        private UIElement InsightCard(Insight insight)
        {
            string bg, fg, icon;
            // Level picks colors and icon. Danger and warning share the same icon and differ only
            // in brushes, and unknown levels are neutral.
            switch (insight.Level)
            {
                case "danger": bg = "BadSoftBrush"; fg = "BadBrush"; icon = "\uE7BA"; break;    // Warning
                case "warning": bg = "WarnSoftBrush"; fg = "WarnBrush"; icon = "\uE7BA"; break;
                case "tip": bg = "AccentSoftBrush"; fg = "AccentBrush"; icon = "\uE82F"; break;  // Lightbulb
                default: bg = "NeutralSoftBrush"; fg = "NeutralBrush"; icon = "\uE946"; break;   // Info
            }

            var grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var iconText = new TextBlock { Text = icon, Style = GetStyle("Icon"), FontSize = 18, Foreground = Res(fg), VerticalAlignment = VerticalAlignment.Top, Margin = new Thickness(0, 1, 14, 0) };
            grid.Children.Add(iconText);

            var texts = new StackPanel();
            texts.Children.Add(new TextBlock { Text = insight.Title, FontSize = 14, FontWeight = FontWeights.SemiBold, Foreground = Res("TextBrush"), TextWrapping = TextWrapping.Wrap });
            texts.Children.Add(new TextBlock { Text = insight.Text, Style = GetStyle("Body"), FontSize = 13.5, Margin = new Thickness(0, 3, 0, 0) });
            Grid.SetColumn(texts, 1);
            grid.Children.Add(texts);

            // The relaunch button appears only for insights whose action is "elevate", in the
            // third, auto-sized column.
            if (insight.Action == "elevate")
            {
                var content = new StackPanel { Orientation = Orientation.Horizontal };
                content.Children.Add(new TextBlock { Text = "\uEA18", Style = GetStyle("Icon"), Margin = new Thickness(0, 0, 8, 0) });
                content.Children.Add(new TextBlock { Text = "Újraindítás rendszergazdaként" });
                var button = new Button
                {
                    Content = content,
                    Style = GetStyle("PrimaryButton"),
                    VerticalAlignment = VerticalAlignment.Center,
                    Margin = new Thickness(16, 0, 0, 0),
                };
                button.Click += Elevate_Click;
                Grid.SetColumn(button, 2);
                grid.Children.Add(button);
            }

            return new Border
            {
                Background = Res(bg),
                CornerRadius = new CornerRadius(12),
                Padding = new Thickness(18, 14, 18, 14),
                Margin = new Thickness(0, 0, 0, 14),
                Child = grid,
            };
        }

        // ------------------------------------------------------------------ Gombok

        private void Elevate_Click(object sender, RoutedEventArgs e)
        {
            // On a successful relaunch this instance shuts down so only the new one remains.
            // Otherwise the current report stays on screen and a status message explains it.
            if (Elevation.RelaunchElevated(""))
            {
                Application.Current.Shutdown();
            }
            else
            {
                StatusText.Text = "A rendszergazdai indítás megszakítva – a mostani felmérés megmaradt.";
            }
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            // The default name carries a yyyyMMdd-HHmmss timestamp formatted with the invariant
            // culture, so the digits do not depend on the user's locale.
            var dialog = new SaveFileDialog
            {
                Title = "Jelentés mentése",
                FileName = "briridor-jelentes-" + DateTime.Now.ToString("yyyyMMdd-HHmmss", CultureInfo.InvariantCulture) + ".json",
                DefaultExt = ".json",
                Filter = "BririDor-jelentés (*.json)|*.json",
                InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory),
            };

            if (dialog.ShowDialog(this) == true)
            {
                try
                {
                    // UTF8Encoding(false) writes the JSON without a byte order mark.
                    File.WriteAllText(dialog.FileName, _json, new UTF8Encoding(false));
                    _lastSavedPath = dialog.FileName;
                    StatusText.Text = "Mentve: " + Path.GetFileName(dialog.FileName);
                    // The open-folder button appears only after a successful write. A failed write
                    // leaves the button and _lastSavedPath as they were.
                    OpenFolderButton.Visibility = Visibility.Visible;
                }
                catch (Exception ex)
                {
                    StatusText.Text = "A mentés nem sikerült: " + ex.Message;
                }
            }
        }

        private void OpenFolder_Click(object sender, RoutedEventArgs e)
        {
            // The existence check covers a file moved or deleted after saving, in which case the
            // click does nothing.
            if (_lastSavedPath != null && File.Exists(_lastSavedPath))
            {
                // Explorer's /select switch opens the containing folder with the file highlighted.
                // The quotes keep paths with spaces intact.
                Process.Start("explorer.exe", "/select,\"" + _lastSavedPath + "\"");
            }
        }

        private void ShowJson_Click(object sender, RoutedEventArgs e)
        {
            var hint = new TextBlock
            {
                Text = "Pontosan ezt tartalmazza a jelentés. Nincs benne sorozatszám, gépnév, felhasználónév, MAC-cím, termékkulcs, telepített szoftver vagy fájl.",
                Style = GetStyle("Muted"),
                Margin = new Thickness(18, 14, 18, 10),
            };
            // Shows exactly the stored JSON text, read-only, with scrolling in both directions.
            var box = new TextBox
            {
                Text = _json,
                IsReadOnly = true,
                FontFamily = (FontFamily)FindResource("MonoFont"),
                FontSize = 12.5,
                BorderThickness = new Thickness(0, 1, 0, 1),
                BorderBrush = Res("BorderBrush"),
                Padding = new Thickness(14, 10, 14, 10),
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
            };
            var copy = new Button { Content = "Másolás vágólapra", Style = GetStyle("SecondaryButton") };
            // Clipboard access can throw while another process holds the clipboard. The button
            // text reports either outcome, and the text can be copied again.
            copy.Click += (s, a) =>
            {
                try { Clipboard.SetText(_json); copy.Content = "Kimásolva ✓"; }
                catch (Exception) { copy.Content = "A vágólap foglalt, próbáld újra"; }
            };

            var bottom = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                HorizontalAlignment = HorizontalAlignment.Right,
                Margin = new Thickness(18, 10, 18, 12),
            };
            bottom.Children.Add(copy);

            var panel = new DockPanel();
            DockPanel.SetDock(hint, Dock.Top);
            DockPanel.SetDock(bottom, Dock.Bottom);
            panel.Children.Add(hint);
            panel.Children.Add(bottom);
            // The box is added last so it fills the space between the hint on top and the button
            // row at the bottom.
            panel.Children.Add(box);

            var window = new Window
            {
                Title = "Mit tartalmaz a jelentés?",
                Owner = this,
                Width = 760,
                Height = 660,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                Background = Res("CardBrush"),
                FontFamily = (FontFamily)FindResource("UiFont"),
                Content = panel,
            };
            window.ShowDialog();
        }

        // ------------------------------------------------------------------ Képernyőmentés

        private void SaveScreenshots(string path)
        {
            // Writes the visible window content to the given path. ResultsPanel's content element
            // goes to a sibling file with a "-full" suffix, so "shot.png" also produces
            // "shot-full.png" in the same folder.
            var bg = Res("BgBrush");
            SavePng((FrameworkElement)Content, path, bg);

            if (ResultsPanel.Content is FrameworkElement full)
            {
                // GetDirectoryName returns null for a root path, so "." is used instead.
                string fullPath = Path.Combine(
                    Path.GetDirectoryName(Path.GetFullPath(path)) ?? ".",
                    Path.GetFileNameWithoutExtension(path) + "-full" + Path.GetExtension(path));
                SavePng(full, fullPath, bg);
            }
        }

        private static void SavePng(FrameworkElement element, string path, Brush background)
        {
            // Sizes are rounded up so fractional layout widths are not clipped; 812.4 becomes 813.
            // An element that was never laid out has zero size, and nothing is written.
            int pixelWidth = (int)Math.Ceiling(element.ActualWidth);
            int pixelHeight = (int)Math.Ceiling(element.ActualHeight);
            if (pixelWidth <= 0 || pixelHeight <= 0) return;

            var visual = new DrawingVisual();
            using (DrawingContext context = visual.RenderOpen())
            {
                // The background is painted before the element's VisualBrush so any transparent
                // areas of the element come out in the window's colors instead of transparent
                // pixels.
                context.DrawRectangle(background, null, new Rect(0, 0, pixelWidth, pixelHeight));
                context.DrawRectangle(new VisualBrush(element), null, new Rect(0, 0, pixelWidth, pixelHeight));
            }
            // At 96 DPI one device-independent unit equals one pixel, matching the sizes computed
            // above.
            var bitmap = new RenderTargetBitmap(pixelWidth, pixelHeight, 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(visual);

            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmap));
            // File.Create overwrites an existing file at the path.
            using (var stream = File.Create(path))
            {
                encoder.Save(stream);
            }
        }

        // ------------------------------------------------------------------ Segédek

        private Brush Res(string key) => (Brush)FindResource(key);

        /// <summary>
        /// FindResource throws when the key is missing, and the cast throws when the resource has
        /// another type. The same holds for Res above.
        /// </summary>
        private Style GetStyle(string key) => (Style)FindResource(key);

        /// <summary>
        /// Maps a status kind to a pair of brush resource keys. "failing" and "danger" share the
        /// bad colors, and any other kind, including null, falls back to neutral.
        /// </summary>
        private static (string bg, string fg) Palette(string kind)
        {
            switch (kind)
            {
                case "ok": return ("OkSoftBrush", "OkBrush");
                case "warning": return ("WarnSoftBrush", "WarnBrush");
                case "failing":
                case "danger": return ("BadSoftBrush", "BadBrush");
                default: return ("NeutralSoftBrush", "NeutralBrush");
            }
        }

        /// <summary>
        /// Only the first character is upper-cased with the Hu culture, and the rest is left as it
        /// is. Null or empty input is returned unchanged.
        /// </summary>
        private static string Capitalize(string s) => string.IsNullOrEmpty(s) ? s : char.ToUpper(s[0], ReportFormatter.Hu) + s.Substring(1);
    }
}
