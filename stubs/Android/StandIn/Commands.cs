// Part of the Android stand-in: the device's typed commands (the Phone program and tests) and the
// printed screen.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;

namespace Android.StandIn
{
    public sealed partial class Device
    {
        private sealed class CommandException : Exception { public CommandException(string m) : base(m) { } }

        /// <summary>
        /// Runs one command (screen, click ID, longclick ID [N], type ID TEXT, key KEYCODE|SCANCODE|ime, check ID, select ID N,
        /// item ID N [CHILD], draw ID X,Y [X,Y …], menu ID, dialog positive|negative|neutral, dialog item N, dialog date YYYY-MM-DD, back,
        /// scan DATA [SYMBOLOGY], start CLASS [key=value|key:int=N|key:bool=B …], quit), waits until the app is idle and returns the screen.
        /// </summary>
        public string Command(string line)
        {
            var words = (line ?? "").Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            string note = null;
            try
            {
                if (words.Length > 0) Execute(words, line.Trim());
            }
            catch (CommandException e) { note = "error: " + e.Message; }
            catch (TimeoutException e) { return e.Message + "\n"; }
            catch (Exception e) { Unhandled(e); }
            var idle = WaitIdle();
            string screen;
            try { screen = Screen(); }
            catch (TimeoutException e) { return e.Message + "\n"; }
            if (!idle) screen = "(still busy after " + IdleTimeout.TotalSeconds + " s)\n" + screen;
            return note == null ? screen : note + "\n" + screen;
        }

        private void Execute(string[] w, string line)
        {
            string Arg(int i) => i < w.Length ? w[i] : throw new CommandException("missing argument for " + w[0]);
            int Num(int i) => int.TryParse(Arg(i), out var n) ? n : throw new CommandException("not a number: " + w[i]);
            switch (w[0].ToLowerInvariant())
            {
                case "screen": case "quit": return;
                case "click": OnUi(() => { var v = Find(Arg(1)); Require(v.Enabled, v); v.PerformClick(); }); return;
                case "longclick":
                    OnUi(() =>
                    {
                        var v = Find(Arg(1));
                        Require(v.Enabled, v);
                        if (w.Length > 2) ClickItem(v, Num(2), true); else v.PerformLongClick();
                    });
                    return;
                case "check": OnUi(() => { var v = Find<CompoundButton>(Arg(1)); Require(v.Enabled, v); v.PerformClick(); }); return;
                case "type":
                {
                    var id = Arg(1);
                    // The text is cut from the raw line after the ID, so inner spaces stay and
                    // only one leading space is dropped: for "type name  Ann" the text is " Ann".
                    var rest = line.Substring(line.IndexOf(id, line.IndexOf(' ')) + id.Length);
                    var text = rest.StartsWith(" ") ? rest.Substring(1) : rest;
                    OnUi(() =>
                    {
                        var found = Find(id);
                        var v = found is SearchView sv ? sv.FindViewById<EditText>(ResourceTable.FrameworkId("id", "search_src_text")) : found as TextView
                            ?? throw new CommandException(id + " is a " + found.TagName);
                        Require(v.Enabled && v.Focusable, v);
                        v.RequestFocus();
                        // The whole text replaces the field's content in one assignment; no key
                        // event is sent for each character as with a device keyboard.
                        v.Text = text;
                    });
                    return;
                }
                case "select":
                    OnUi(() =>
                    {
                        var s = Find<Spinner>(Arg(1));
                        var n = Num(2);
                        Require(s.Enabled, s);
                        if (s.Adapter == null || n < 0 || n >= s.Adapter.Count) throw new CommandException($"{w[1]} has no item {n}");
                        s.SetSelection(n);
                    });
                    return;
                case "item":
                    OnUi(() =>
                    {
                        var v = Find(Arg(1));
                        var n = Num(2);
                        if (w.Length > 3) ClickInRow(v, n, w[3]); else ClickItem(v, n, false);
                    });
                    return;
                case "draw":
                    // One stroke of a finger over the view: down at the first point, moves, up at the last.
                    OnUi(() =>
                    {
                        var v = Find(Arg(1));
                        Require(v.Enabled, v);
                        var points = w.Skip(2).Select(p => p.Split(',')).Select(p => p.Length == 2 && float.TryParse(p[0], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var x)
                            && float.TryParse(p[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var y) ? (x, y) : throw new CommandException("expected X,Y: " + string.Join(",", p))).ToList();
                        if (points.Count == 0) throw new CommandException("missing argument for draw");
                        for (int i = 0; i < points.Count; i++)
                            v.OnTouchEvent(new MotionEvent(i == 0 ? MotionEventActions.Down : MotionEventActions.Move, points[i].x, points[i].y));
                        // Up is sent at the last point after that point's Down or Move, so a
                        // single point gives a tap: Down, then Up at the same place.
                        v.OnTouchEvent(new MotionEvent(MotionEventActions.Up, points[^1].x, points[^1].y));
                    });
                    return;
                case "menu": OnUi(() => ChooseMenu(Arg(1))); return;
                case "dialog": OnUi(() => AnswerDialog(w)); return;
                case "back": SendKey(Keycode.Back); return;
                case "key":
                    if (string.Equals(Arg(1), "ime", StringComparison.OrdinalIgnoreCase))
                    {
                        OnUi(() => (Focused as TextView ?? throw new CommandException("no focused text field")).PressImeAction());
                        return;
                    }
                    // A plain number is sent as a scan code with Keycode.Unknown; any other word
                    // is matched to a Keycode name, ignoring case.
                    if (int.TryParse(Arg(1), out var scanCode)) SendKey(Keycode.Unknown, scanCode);
                    else if (Enum.TryParse<Keycode>(Arg(1), true, out var code)) SendKey(code);
                    else throw new CommandException("unknown key " + w[1]);
                    return;
                case "scan":
                {
                    var data = Arg(1);
                    var symbology = w.Length > 2 ? w[2] : null;
                    if (Scanner.TryGetValue(Android.OS.Build.Manufacturer, out var scanner)) scanner(data, symbology);
                    else Post(() => Wedge(data));
                    return;
                }
                case "start":
                {
                    var name = Arg(1);
                    var type = App.GetTypes().FirstOrDefault(t => typeof(Activity).IsAssignableFrom(t) && (t.FullName == name || t.Name == name))
                        ?? throw new CommandException("no activity " + name);
                    var intent = new Intent(Application.Context, type);
                    foreach (var kv in w.Skip(2))
                    {
                        var eq = kv.IndexOf('=');
                        if (eq <= 0) throw new CommandException("expected key=value: " + kv);
                        // String extras; "name:int=5" and "name:bool=true" give typed ones.
                        var key = kv.Substring(0, eq);
                        var value = kv.Substring(eq + 1);
                        if (key.EndsWith(":int")) intent.PutExtra(key.Substring(0, key.Length - 4), int.TryParse(value, out var i) ? i : throw new CommandException("not an int: " + value));
                        else if (key.EndsWith(":bool")) intent.PutExtra(key.Substring(0, key.Length - 5), bool.TryParse(value, out var b) ? b : throw new CommandException("not a bool: " + value));
                        else intent.PutExtra(key, value);
                    }
                    OnUi(() => Launch(Top, intent, -1));
                    return;
                }
                default: throw new CommandException("unknown command " + w[0]);
            }
        }

        /// <summary>Runs the command's work on the UI thread; wrong input comes back, the app's exceptions go to Unhandled.</summary>
        private static void OnUi(Action work)
        {
            var error = loop.Invoke(() =>
            {
                try { work(); }
                catch (CommandException e) { return e; }
                catch (Exception e) { Unhandled(e); }
                return null;
            });
            if (error != null) throw error;
        }

        private static void Require(bool ok, View v)
        {
            if (!ok) throw new CommandException(ResourceTable.NameOf(v.Id) + " is disabled");
        }

        /// <summary>The front window: the top dialog, else the current activity.</summary>
        private static View FrontContent()
        {
            var dialogs = OpenDialogs();
            return dialogs.Count > 0 ? dialogs[dialogs.Count - 1].Content : Top?.Content;
        }

        private static View Find(string name) => Find<View>(name);

        private static T Find<T>(string name) where T : View
        {
            var id = ResourceTable.IdOf(name);
            if (id == 0) throw new CommandException("no id " + name);
            var v = OnTopFirst(FrontContent()).FirstOrDefault(x => x.Id == id && x.Shown);
            if (v == null) throw new CommandException("no visible view " + name + " on the screen");
            return v as T ?? throw new CommandException($"{name} is a {v.TagName}");
        }

        /// <summary>All(root), but a FrameLayout's children from the last added: it draws them stacked, the last on top, and that one takes the touch.</summary>
        private static IEnumerable<View> OnTopFirst(View root) => root == null ? Enumerable.Empty<View>()
            : new[] { root }.Concat((root is FrameLayout ? root.Children.Reverse() : root.Children).ToList().SelectMany(OnTopFirst));

        private static void ClickItem(View v, int n, bool longClick)
        {
            switch (v)
            {
                case ListView list:
                    if (list.Adapter == null || n < 0 || n >= list.Adapter.Count) throw new CommandException("no row " + n);
                    list.ClickRow(n, longClick);
                    break;
                case AutoCompleteTextView auto:
                    if (n < 0 || n >= auto.Offered) throw new CommandException("no drop-down row " + n);
                    auto.Choose(n);
                    break;
                case RecyclerView recycler:
                    var rows = recycler.Rows();
                    if (n < 0 || n >= rows.Count) throw new CommandException("no row " + n);
                    if (longClick) rows[n].ItemView.PerformLongClick(); else rows[n].ItemView.PerformClick();
                    break;
                case Spinner s:
                    if (s.Adapter == null || n < 0 || n >= s.Adapter.Count) throw new CommandException("no item " + n);
                    s.SetSelection(n);
                    break;
                default: throw new CommandException(ResourceTable.NameOf(v.Id) + " is not a list");
            }
        }

        /// <summary>`item ID N CHILD`: a tap on the view CHILD inside row N (a check box in a list row, say).</summary>
        private static void ClickInRow(View v, int n, string child)
        {
            View row;
            switch (v)
            {
                // A list row is built afresh with GetView(n, null, list), so the tap lands on a
                // new row view and not on one already shown, unlike a ListView on a device.
                case ListView list when list.Adapter != null && n >= 0 && n < list.Adapter.Count: row = list.Adapter.GetView(n, null, list); break;
                case RecyclerView recycler:
                    var rows = recycler.Rows();
                    row = n >= 0 && n < rows.Count ? rows[n].ItemView : throw new CommandException("no row " + n);
                    break;
                default: throw new CommandException("no row " + n + " in " + ResourceTable.NameOf(v.Id));
            }
            var id = ResourceTable.IdOf(child);
            var target = All(row).FirstOrDefault(x => x.Id == id && id != 0 && x.Shown) ?? throw new CommandException("no visible " + child + " in row " + n);
            Require(target.Enabled, target);
            target.PerformClick();
        }

        private static void ChooseMenu(string name)
        {
            var top = Top ?? throw new CommandException("no activity");
            if (OpenDialogs().Any()) throw new CommandException("a dialog is open");
            var menu = top.OptionsMenu ??= new Menu();
            top.OnPrepareOptionsMenu(menu);
            var id = ResourceTable.IdOf(name);
            var item = menu.Items.FirstOrDefault(i => i.ItemId == id && i.ItemId != 0);
            if (item == null && (name == "home" || name == "up" || name == "android:home") && top.ActionBar.HomeAsUp)
                item = new MenuItem { ItemId = Android.Resource.Id.Home, Title = "up" };
            if (item == null || !item.Visible) throw new CommandException("no menu item " + name);
            if (!item.Enabled) throw new CommandException("menu item " + name + " is disabled");
            top.OnMenuItemSelected(0, item);
        }

        private static void AnswerDialog(string[] w)
        {
            var dialog = OpenDialogs().LastOrDefault() ?? throw new CommandException("no dialog is open");
            var what = w.Length > 1 ? w[1].ToLowerInvariant() : throw new CommandException("dialog positive|negative|neutral|item N");
            if (what == "item")
            {
                var list = All(dialog.Content).OfType<ListView>().FirstOrDefault(l => l.Shown) ?? throw new CommandException("the dialog has no list");
                ClickItem(list, w.Length > 2 && int.TryParse(w[2], out var n) ? n : throw new CommandException("dialog item N"), false);
                return;
            }
            if (what == "date" && dialog is DatePickerDialog picker)
            {
                if (w.Length < 3 || !DateTime.TryParse(w[2], out var date)) throw new CommandException("dialog date YYYY-MM-DD");
                // DatePickerDialog months count from 0 as on Android, hence Month - 1; the date
                // itself is read by DateTime.TryParse in the current culture.
                picker.SetDate(date.Year, date.Month - 1, date.Day);
                return;
            }
            var which = what == "positive" ? -1 : what == "negative" ? -2 : what == "neutral" ? -3 : throw new CommandException("dialog positive|negative|neutral|item N");
            if (!(dialog is AlertDialog alert) || !alert.Press(which)) throw new CommandException("the dialog has no " + what + " button");
        }

        /// <summary>A keyboard-wedge scanner: each character as a key typed into the focused view, then Enter.</summary>
        private static void Wedge(string data)
        {
            foreach (var c in data)
            {
                // Only digits and ASCII letters get their own key code (for 'b', A + 1); any other
                // character gives Keycode.Unknown.
                var code = char.IsDigit(c) ? Keycode.Num0 + (c - '0') : char.IsLetter(c) && c < 128 ? Keycode.A + (char.ToUpperInvariant(c) - 'A') : Keycode.Unknown;
                var down = new KeyEvent(KeyEventActions.Down, code);
                // Into a focused EditText the character is appended straight to Text with no key
                // events, unlike a real wedge scanner, which types through key events; Enter is
                // always dispatched afterwards.
                if (Focused is EditText edit) edit.Text += c;
                else { DispatchKey(down); DispatchKey(new KeyEvent(KeyEventActions.Up, code)); }
            }
            DispatchKey(new KeyEvent(KeyEventActions.Down, Keycode.Enter));
            DispatchKey(new KeyEvent(KeyEventActions.Up, Keycode.Enter));
        }

        // ---- the screen ----

        /// <summary>The screen as text: activity and title, menu, views, lists, dialogs, and what happened since the last screen.</summary>
        public string Screen()
        {
            var sb = new StringBuilder();
            loop.Invoke(() =>
            {
                // Drawing asks the app's adapters for rows; what they throw is the app's crash.
                try { Draw(sb); } catch (Exception e) { Unhandled(e); sb.AppendLine("(drawing failed)"); }
                return 0;
            });
            lock (newToasts) { foreach (var t in newToasts) sb.AppendLine("toast: " + t); newToasts.Clear(); }
            lock (newInstalls) { foreach (var i in newInstalls) sb.AppendLine("installer: " + i); newInstalls.Clear(); }
            lock (newErrors) { foreach (var e in newErrors) sb.AppendLine("FATAL EXCEPTION: " + e.GetType().FullName + ": " + e.Message); newErrors.Clear(); }
            return sb.ToString();
        }

        private void Draw(StringBuilder sb)
        {
            var top = Top;
            if (top == null)
            {
                sb.AppendLine(BootMessage ?? "(no activity: the app is closed)");
                return;
            }
            sb.AppendLine($"== {top.GetType().FullName} \"{top.Title}\" ==");
            var items = top.OptionsMenu?.Items.Where(i => i.Visible).Select(i => $"{ResourceTable.NameOf(i.ItemId)} \"{i.Title}\"").ToList() ?? new List<string>();
            if (top.ActionBar.HomeAsUp) items.Insert(0, "up (android:home)");
            if (items.Count > 0) sb.AppendLine("menu: " + string.Join(", ", items));
            DrawView(sb, top.Content, 0);
            foreach (var d in OpenDialogs())
            {
                sb.AppendLine($"-- dialog{(d is ProgressDialog ? " (progress)" : "")}: \"{d.Title}\" --");
                if (!string.IsNullOrEmpty(d.Message)) sb.AppendLine("  " + d.Message.Replace("\n", "\n  "));
                if (d.Describe() != null) sb.AppendLine("  " + d.Describe());
                DrawView(sb, d.Content, 1);
                if (d is AlertDialog a && a.Buttons.Count > 0)
                    sb.AppendLine("  buttons: " + string.Join("  ", a.Buttons.OrderBy(b => -b.Which).Select(b => $"[{(b.Which == -1 ? "positive" : b.Which == -2 ? "negative" : "neutral")}: {b.Text}]")));
            }
        }

        private static void DrawView(StringBuilder sb, View v, int depth)
        {
            // Gone and invisible views are left out together with all their children.
            if (v == null || v.Visibility != ViewStates.Visible) return;
            v.DrawIfInvalid();
            var name = ResourceTable.NameOf(v.Id);
            var desc = v.Describe();
            if (v.Drawn.Lines.Count > 0) desc = (desc + $" (drawn: {v.Drawn.Lines.Count} lines)").TrimStart();
            var show = name.Length > 0 || desc.Length > 0;
            if (show)
            {
                sb.Append(' ', depth * 2).Append(name.Length > 0 ? name : "-").Append(' ').Append(v.TagName);
                if (desc.Length > 0) sb.Append(' ').Append(desc);
                if (!v.Enabled) sb.Append(" (disabled)");
                if (v.HasFocus) sb.Append(" (focused)");
                sb.AppendLine();
            }
            var inner = show ? depth + 1 : depth;
            switch (v)
            {
                case AdapterView list when list is ListView lv && lv.Adapter != null:
                    // Every adapter row is built and printed, not just the rows a device screen
                    // would fit.
                    for (int i = 0; i < lv.Adapter.Count; i++) sb.Append(' ', inner * 2).AppendLine($"[{i}] {RowText(lv.Adapter.GetView(i, null, lv))}");
                    return;
                case AutoCompleteTextView auto when auto.HasFocus && auto.Offered > 0:
                    for (int i = 0; i < auto.Offered; i++) sb.Append(' ', inner * 2).AppendLine($"[{i}] {auto.Adapter.GetItem(i)}");
                    return;
                case RecyclerView recycler:
                    var rows = recycler.Rows();
                    for (int i = 0; i < rows.Count; i++) sb.Append(' ', inner * 2).AppendLine($"[{i}] {RowText(rows[i].ItemView)}");
                    return;
                case SearchView search:
                    var src = search.Children.First();
                    if (!search.Iconified) sb.Append(' ', inner * 2).AppendLine("query " + TextView.Quote(((TextView)src).Text) + (src.HasFocus ? " (focused)" : ""));
                    return;
            }
            foreach (var c in v.Children) DrawView(sb, c, inner);
        }

        /// <summary>A list row on one line: its visible texts and check marks.</summary>
        private static string RowText(View row)
        {
            var parts = All(row).Where(x => x.Shown && x.Describe().Length > 0 && !(x is ViewGroup)).Select(x =>
            {
                var n = ResourceTable.NameOf(x.Id);
                return (n.Length > 0 && !n.StartsWith("android:") ? n + "=" : "") + x.Describe();
            });
            return string.Join(" | ", parts);
        }
    }
}
