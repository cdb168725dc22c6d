// Part of the stand-in for the Windows host (src/WinUI): what a user does at the screen, done on the element
// tree: read the current page, type, tap, go to a route, go back. Used by Program.cs and the tests.
using System.Collections;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows.Input;
using Microsoft.Maui.Controls.Internals;

namespace LantaVia.Host;

public sealed partial class HeadlessApp
{
    // The page the user sees: the top modal page, else Shell's current page.
    public Page? CurrentPage => Window.Navigation.ModalStack.LastOrDefault() ?? Shell.Navigation.ModalStack.LastOrDefault() ?? Shell.CurrentPage;

    // One part of the screen, its elements and list rows.
    public sealed record Section(string Title, Element Root, List<Node> Nodes);

    // The screen in display order: the page, Shell's flyout (the sidebar), open popups (oldest first); list rows are
    // numbered on from one section to the next.
    public List<Section> Screen(bool includeHidden = false)
    {
        // The app may change its tree on another thread while it is read; such a read is done again.
        for (var attempt = 1; ; attempt++)
            try { return ReadScreen(includeHidden); }
            catch (InvalidOperationException) when (attempt < 10) { Thread.Sleep(20); }
    }

    List<Section> ReadScreen(bool includeHidden)
    {
        var roots = new List<(string, Element)>();
        if (CurrentPage is { } p) roots.Add(($"page {p.GetType().FullName}  route {Shell.CurrentState?.Location}  title '{p.Title}'", p));
        if (Shell.FlyoutBehavior != FlyoutBehavior.Disabled && Shell.FlyoutContent is Element f) roots.Add(("flyout", f));
        roots.AddRange(PopupRoots);
        var rows = 0;
        var list = new List<Section>();
        foreach (var (title, root) in roots)
        {
            var nodes = Walk(root, includeHidden, rows);
            rows = nodes.Select(n => n.Row).Append(rows).Max();
            list.Add(new Section(title, root, nodes));
        }
        return list;
    }

    // An element met on a walk: its x:Name (else StyleId/AutomationId), and the list row it sits in (0: none).
    public sealed record Node(Element Element, int Row, string? Name);

    static readonly FieldInfo? NameScopeValues = typeof(NameScope).GetField("_values", BindingFlags.NonPublic | BindingFlags.Instance);

    // The visible elements under root (hidden ones only if named); list rows are numbered from 1 on the walk.
    public List<Node> Walk(Element root, bool includeHidden = false, int rows = 0)
    {
        var names = new Dictionary<object, string>(ReferenceEqualityComparer.Instance);
        var list = new List<Node>();
        void Visit(Element e, int row)
        {
            // x:Name is kept in the NameScope of its XAML root (page, view, template content)
            if (NameScope.GetNameScope(e) is NameScope ns && NameScopeValues?.GetValue(ns) is IDictionary d)
                foreach (DictionaryEntry kv in d) names.TryAdd(kv.Key, (string)kv.Value!);
            var name = names.GetValueOrDefault(e) ?? (e.StyleId is { Length: > 0 } id && id != e.GetType().FullName ? id : e.AutomationId);
            var hidden = !includeHidden && e is VisualElement { IsVisible: false };
            if (!hidden || name != null) list.Add(new Node(e, row, name));
            if (hidden) return;
            if (e is ItemsView or ListView) foreach (var v in Rows(e)) Visit(v, ++rows);
            else if (IsList(e)) foreach (var c in ((Layout)e).Children.OfType<Element>()) Visit(c, ++rows);
            else foreach (var c in (e is IVisualTreeElement t ? t.GetVisualChildren().OfType<Element>() : []).Concat(((IElementController)e).LogicalChildren).Distinct()) Visit(c, row);
        }
        Visit(root, 0);
        return list;
    }

    // List rows, made once per item from the ItemTemplate, bound to the item and parented to the list.
    readonly ConditionalWeakTable<Element, Dictionary<object, View>> _rows = new();
    IEnumerable<View> Rows(Element list)
    {
        var (source, template) = list is ItemsView iv ? (iv.ItemsSource, iv.ItemTemplate) : (((ListView)list).ItemsSource, ((ListView)list).ItemTemplate);
        var items = source?.Cast<object>() ?? [];
        if (list is GroupableItemsView { IsGrouped: true }) items = items.SelectMany(g => (g as IEnumerable)?.Cast<object>() ?? [g]);
        var cache = _rows.GetOrCreateValue(list);
        foreach (var item in items.ToList())
        {
            if (!cache.TryGetValue(item, out var view))
            {
                var content = (template is DataTemplateSelector sel ? sel.SelectTemplate(item, list) : template)?.CreateContent();
                view = content as View ?? (content as ViewCell)?.View ?? new Label { Text = (content as TextCell)?.Text ?? item.ToString() };
                view.BindingContext = item;
                view.Parent = list;
                Attach(view);
                cache[item] = view;
            }
            yield return view;
        }
    }

    static bool IsList(Element e) => e is ItemsView or ListView || e is Layout l && BindableLayout.GetItemsSource(l) != null;

    // What the user sees: page type, route, title, elements with a name or text, list rows, open popups.
    public string Show()
    {
        var sb = new StringBuilder();
        foreach (var s in Screen()) ShowSection(s, sb);
        sb.AppendLine("routes: " + string.Join(" ", Shell.Items.SelectMany(i => i.Items).SelectMany(x => x.Items).Select(c => "//" + c.Route)));
        return sb.ToString();
    }

    // A section's title, then its elements one a line; a list row's elements on one line after its number.
    static void ShowSection(Section s, StringBuilder sb)
    {
        var lines = new List<string> { s.Title };
        var lastRow = 0;
        foreach (var n in s.Nodes)
        {
            if (n.Element == s.Root || n.Row != 0 && n.Element is VisualElement { IsVisible: false } || Describe(n.Element, n.Name, n.Row != 0) is not { } d) continue;
            if (n.Row != 0 && n.Row == lastRow) lines[^1] += " | " + d;
            else lines.Add(n.Row == 0 ? "  " + d : $"    [{n.Row}] {d}");
            lastRow = IsList(n.Element) ? 0 : n.Row;
        }
        foreach (var l in lines) sb.AppendLine(l);
    }

    // One element as text, or null when it is nothing a user would read or touch.
    public static string? Describe(Element e, string? name, bool compact = false)
    {
        var state = e switch
        {
            Entry en => $"'{en.Text}'{(string.IsNullOrEmpty(en.Placeholder) ? "" : $" placeholder '{en.Placeholder}'")}{(en.IsPassword ? " password" : "")}",
            CheckBox c => c.IsChecked ? "checked" : "unchecked",
            Switch sw => sw.IsToggled ? "on" : "off",
            Picker p => $"selected '{p.Items.ElementAtOrDefault(p.SelectedIndex)}' of {p.Items.Count}",
            ProgressBar pb => $"progress {pb.Progress:0.##}",
            ActivityIndicator ai => ai.IsRunning ? "running" : null,
            WebView wv => $"source {(wv.Source as UrlWebViewSource)?.Url ?? wv.Source?.GetType().Name}",
            _ when IsList(e) => $"{((e as ItemsView)?.ItemsSource ?? (e as ListView)?.ItemsSource ?? BindableLayout.GetItemsSource(e))?.Cast<object>().Count() ?? 0} rows",
            _ => TextOf(e) is { } t ? $"'{t}'" : null
        };
        var tappable = FindTap(e, true) != null;
        if (name == null && (state == null || e is Layout or ContentView or Border or ScrollView && !IsList(e)) && !tappable) return null;
        var flags = (e is VisualElement { IsVisible: false } ? " (hidden)" : "") + (e is VisualElement { IsEnabled: false } ? " (disabled)" : "") + (tappable && e is not Button ? " [tap]" : "");
        var head = compact && (name != null || state != null) ? name : $"{e.GetType().Name}{(name != null ? " " + name : "")}";
        return $"{head}{(head != null && state != null ? " " : "")}{state}{flags}";
    }

    // The visible text or caption of an element, if any.
    public static string? TextOf(Element e) => e switch
    {
        Label l => l.FormattedText is { } f ? string.Concat(f.Spans.Select(s => s.Text)) : l.Text,
        Button b => b.Text,
        InputView iv => iv.Text,
        _ => null
    };

    // A visible element by name, else by text or placeholder (exact, then contained); in row n if given; popups first.
    public Element Find(string target, int row = 0, bool includeHidden = false)
    {
        bool Eq(string? a) => string.Equals(a?.Trim(), target, StringComparison.OrdinalIgnoreCase);
        var screen = Screen(includeHidden); // popups (topmost first), then the page, then the flyout
        foreach (var s in screen.Where(s => s.Title.StartsWith("popup")).Reverse().Concat(screen.Where(s => !s.Title.StartsWith("popup"))))
        {
            var nodes = s.Nodes.Where(n => (row == 0 || n.Row == row) && (includeHidden || n.Element is not VisualElement { IsVisible: false })).ToList();
            var hit = nodes.FirstOrDefault(n => Eq(n.Name) || Eq(n.Element.StyleId) || Eq(n.Element.AutomationId))
                ?? nodes.FirstOrDefault(n => Eq(TextOf(n.Element)) || n.Element is Entry en && Eq(en.Placeholder))
                ?? nodes.FirstOrDefault(n => TextOf(n.Element)?.Contains(target, StringComparison.OrdinalIgnoreCase) == true);
            if (hit != null) return hit.Element;
        }
        throw new InvalidOperationException($"no element '{target}'{(row != 0 ? $" in row {row}" : "")} on {CurrentPage?.GetType().Name}");
    }

    // The view of list row n (numbered as Show prints them).
    public View Row(int row) => Screen().SelectMany(s => s.Nodes).FirstOrDefault(n => n.Row == row)?.Element as View
        ?? throw new InvalidOperationException($"no row {row} on {CurrentPage?.GetType().Name}");

    // Types into an entry; sets a Picker (item text, or number from 1) or a SelectedIndex (tab view, from 0).
    public string Type(string target, string text, int row = 0)
    {
        var e = Find(target, row);
        if (e is InputView iv) iv.Text = text;
        else if (e is Picker p)
        {
            var i = p.Items.ToList().FindIndex(x => string.Equals(x, text, StringComparison.OrdinalIgnoreCase));
            p.SelectedIndex = i >= 0 ? i : int.TryParse(text, out var n) ? n - 1 : throw new InvalidOperationException($"'{text}' is not one of: {string.Join(", ", p.Items)}");
        }
        else if (e.GetType().GetProperty("SelectedIndex") is { PropertyType.Name: "Int32" } si && int.TryParse(text, out var k)) si.SetValue(e, k);
        else throw new InvalidOperationException($"cannot type into {e.GetType().Name}");
        return $"typed into {e.GetType().Name} {target}";
    }

    // Clicks a button, toggles a checkbox/switch, else fires the nearest tap gesture or behavior Command, else selects the row.
    public string Tap(string? target, int row = 0)
    {
        var e = target is { Length: > 0 } ? Find(target, row) : Row(row);
        if (e is VisualElement { IsEnabled: false }) throw new InvalidOperationException($"{e.GetType().Name} '{target}' is disabled");
        if (e is Button b) b.SendClicked();
        else if (e is ImageButton ib) ib.SendClicked();
        else if (e is CheckBox c) c.IsChecked = !c.IsChecked;
        else if (e is Switch sw) sw.IsToggled = !sw.IsToggled;
        else if (FindTap(e, false) is { } fire) fire();
        else if (SelectRow(e)) return $"selected the row of {e.GetType().Name}";
        else throw new InvalidOperationException($"nothing to tap on {e.GetType().Name} '{target}'");
        return $"tapped {e.GetType().Name} {(target is { Length: > 0 } ? target : $"row {row}")}";
    }

    static readonly MethodInfo? SendTapped = typeof(TapGestureRecognizer).GetMethod("SendTapped", BindingFlags.Instance | BindingFlags.NonPublic);

    // The tap action of the element or (unless only) of its nearest ancestor below a list or page.
    static Action? FindTap(Element e, bool only)
    {
        for (Element? x = e; x is View v && (x == e || x is not (ItemsView or ListView)); x = x.Parent)
        {
            if (v.GestureRecognizers.OfType<TapGestureRecognizer>().ToList() is { Count: > 0 } taps)
                return () => taps.ForEach(g => SendTapped!.Invoke(g, [v, null])); // raises Tapped and runs Command
            foreach (var bh in v.Behaviors)
                if (bh.GetType().GetProperty("Command")?.GetValue(bh) is ICommand cmd)
                {
                    var arg = bh.GetType().GetProperty("CommandParameter")?.GetValue(bh);
                    return () => { if (cmd.CanExecute(arg)) cmd.Execute(arg); };
                }
            if (only) break;
        }
        return null;
    }

    // Selects the CollectionView/ListView row that e sits in, if the list allows selection.
    static bool SelectRow(Element e)
    {
        var x = e;
        while (x.Parent is { } p && p is not (ItemsView or ListView)) x = p;
        switch (x.Parent)
        {
            case SelectableItemsView s when s.SelectionMode != SelectionMode.None: s.SelectedItem = x.BindingContext; return true;
            case ListView lv: lv.SelectedItem = x.BindingContext; return true;
            default: return false;
        }
    }

    public Task GoTo(string route) => Shell.GoToAsync(route);

    // The back button (or Esc): closes the top popup if it may be, pops a modal page, else lets Shell go back.
    public async Task<bool> Back()
    {
        if (DismissTopPopup()) return true;
        if (CurrentPage?.Navigation.ModalStack.Count > 0) { await CurrentPage.Navigation.PopModalAsync(); return true; }
        if (Shell.SendBackButtonPressed()) return true;
        if (Shell.Navigation.NavigationStack.Count <= 1) return false;
        await Shell.GoToAsync("..");
        return true;
    }
}
