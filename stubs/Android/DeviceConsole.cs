// Stand-in for the device's screen, keys and scanners: a console that prints the screen as text and acts on it, one command a line
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Android.Views;
using Android.Widget;

namespace Android.App
{
    public static class DeviceConsole
    {
        public const string Help = "commands: type <view> <text> | click <view> | longclick <view> | touch <view> <x> <y> [<x> <y> ...] (a stroke: down, moves, up) | pick <view> <row number or text> | longpick <view> <row> | key <enter|back|tab|del|menu|num0..num9|...>"
            + " | button <dialog button text> | item <dialog item row> | scan <code> (PDA) | camera <code> (camera scanner) | scale <line> (Bluetooth scale sends a line) | photo <file> (camera or gallery answer) | wait <text> | quit; <view> = id name, #number or text, <view>@<row> inside a list row; empty line = screen";
        static int toastsShown;

        public static void Run(TextReader input, TextWriter output)
        {
            output.WriteLine(Help);
            output.Write(Do(""));
            for (string line; !Host.Killed && (line = input.ReadLine()) != null && line.Trim() != "quit";)
            {
                try { output.Write(Do(line)); } catch (Exception e) { output.WriteLine("! " + e.Message); }
                output.Flush();
            }
        }

        public static string Do(string line)
        {
            var p = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            string cmd = p.Length > 0 ? p[0].ToLowerInvariant() : "", rest = p.Length > 1 ? p[1] : "";
            string[] vr = rest.Split(' ', 2);
            string arg2 = vr.Length > 1 ? vr[1] : "";
            bool acted = true;
            switch (cmd)
            {
                case "": break;
                case "type": acted = Host.Type(Find(vr[0]), arg2); break;
                case "click": acted = Host.Click(Find(rest)); break;
                case "longclick": acted = Host.LongClick(Find(rest)); break;
                case "touch": acted = Host.Touch(Find(vr[0]), arg2.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(float.Parse).ToArray()); break;
                case "pick": { var v = (AdapterView)Find(vr[0]); acted = Host.Pick(v, Row(v, arg2)); break; }
                case "longpick": { var v = (AdapterView)Find(vr[0]); acted = Host.LongPick(v, Row(v, arg2)); break; }
                case "key": Host.Key(Enum.Parse<Keycode>(rest, true)); break;
                case "button": Host.Run(() => { var d = (AlertDialog)Host.Dialog; d.Press(d.Buttons.First(b => b.text == rest || b.which.ToString().Equals(rest, StringComparison.OrdinalIgnoreCase)).which); }); break;
                case "item": Host.Run(() => ((AlertDialog)Host.Dialog).Pick(int.Parse(rest))); break;
                case "scan": Host.ScanPda(rest); break;
                case "camera": Host.AnswerScan(rest); break;
                case "scale": Host.Scale(rest); break;
                case "photo": Photo(rest); break;
                case "wait": if (!Host.WaitFor(() => Screen(false).Contains(rest), 30000)) return "! not on screen: " + rest + "\n" + Screen(true); break;
                default: return "! " + Help + "\n";
            }
            Thread.Sleep(cmd == "" || cmd == "wait" ? 0 : 300);
            Host.Run(() => { });
            return (acted ? "" : "! no effect\n") + Screen(true);
        }

        static void Photo(string file)
        {
            var req = Host.Run(() => Host.Outside.Last());
            if (req.Intent.Action == Android.Provider.MediaStore.ActionImageCapture) File.Copy(file, ((Android.Net.Uri)req.Intent.Extras.Get(Android.Provider.MediaStore.ExtraOutput)).Path, true);
            Host.Answer(req, Result.Ok, new Android.Content.Intent().SetData(Android.Net.Uri.FromFile(new Java.IO.File(file))));
        }

        static List<View> Views() => Host.Run(() =>
        {
            var list = new List<View>();
            void Walk(View v)
            {
                if (v == null) return;
                list.Add(v);
                if (v is ViewGroup g && v is not AdapterView) for (int i = 0; i < g.ChildCount; i++) Walk(g.GetChildAt(i));
            }
            Walk(Host.Current?.Content);
            Walk((Host.Dialog as AlertDialog)?.View);
            return list;
        });

        static View Find(string key)
        {
            var views = Views();
            int at = key.LastIndexOf('@');
            string name = at > 0 ? key.Substring(0, at) : key;
            if (at > 0 && int.TryParse(key.Substring(at + 1), out int row)) return Host.Run(() => views.OfType<AdapterView>().Where(a => a is not Spinner && row < a.ChildCount)
                .SelectMany(a => All(a.GetChildAt(row))).FirstOrDefault(v => Host.ResName(v.Id) == name || v is TextView t && t.Text == name)) ?? throw new ArgumentException("no view " + key);
            if (key.StartsWith("#") && int.TryParse(key.Substring(1), out int n)) return views[n];
            return Host.Find(key) ?? Host.Run(() => views.LastOrDefault(v => v.IsShown && v is TextView t && t.Text == key)) ?? throw new ArgumentException("no view " + key);
        }

        static IEnumerable<View> All(View v) => v is ViewGroup g ? Enumerable.Range(0, g.ChildCount).SelectMany(i => All(g.GetChildAt(i))).Prepend(v) : new[] { v };

        static int Row(AdapterView v, string row) => int.TryParse(row, out int n) ? n : Host.Run(() =>
            (v is Spinner s ? DropDown(s) : Enumerable.Range(0, v.ChildCount).Select(v.GetChildAt)).Select(RowText).ToList().FindIndex(t => t == row || t.StartsWith(row + " |"))) is int i and >= 0 ? i : throw new ArgumentException("no row " + row);

        static IEnumerable<View> DropDown(Spinner s) => Enumerable.Range(0, s.Count).Select(i => s.Adapter.GetDropDownView(i, null, s));

        static string Label(string s) => s != null && s.StartsWith("@string/") ? Host.GetString(Host.ResId("string", Host.Ref(s))) : s;

        static string RowText(View v)
        {
            var parts = new List<string>();
            void Walk(View x)
            {
                if (x is CompoundButton c) parts.Add((c.Checked ? "[x] " : "[ ] ") + c.Text);
                else if (x is TextView t && t.Text != "") parts.Add(t.Text);
                if (x is ViewGroup g) for (int i = 0; i < g.ChildCount; i++) Walk(g.GetChildAt(i));
            }
            Walk(v);
            return string.Join(" | ", parts);
        }

        public static string Screen(bool newToasts = false) => Host.Run(() =>
        {
            var sb = new StringBuilder();
            var a = Host.Current;
            sb.AppendLine(a == null ? "== (no activity) ==" : $"== {Label(a.Title)} ({a.GetType().Name}) ==");
            var views = Views();
            var dialogView = (Host.Dialog as AlertDialog)?.View;
            for (int i = 0; i < views.Count; i++)
            {
                var v = views[i];
                if (v == dialogView) Dialog(sb);
                string id = Host.ResName(v.Id);
                string text = v is TextView tv ? tv.Text : v is Android.Webkit.WebView w ? w.Content : null;
                if (id == null && string.IsNullOrEmpty(text) && v is not AdapterView && v is not EditText) continue;
                sb.Append($" #{i} {v.GetType().Name} {id}");
                if (text != null) sb.Append($" \"{text.Replace("\n", "\\n")}\"");
                if (v is TextView h && h.Text == "" && !string.IsNullOrEmpty(h.Hint)) sb.Append($" (hint {h.Hint})");
                if (v is CompoundButton c) sb.Append(c.Checked ? " [x]" : " [ ]");
                if (v is ProgressBar pb) sb.Append($" {pb.Progress}/{pb.Max}");
                if (!v.IsShown) sb.Append(" (" + (v.Visibility == ViewStates.Visible ? "hidden" : v.Visibility.ToString().ToLowerInvariant()) + ")");
                if (!v.Enabled) sb.Append(" (disabled)");
                if (v.IsFocused) sb.Append(" (focus)");
                sb.AppendLine();
                if (v is Spinner s)
                {
                    var rows = DropDown(s).ToList();
                    for (int r = 0; r < rows.Count; r++) sb.AppendLine($"     {(r == s.SelectedItemPosition ? ">" : " ")}{r}: {RowText(rows[r])}");
                }
                else if (v is AdapterView av)
                    for (int r = 0; r < av.ChildCount; r++) sb.AppendLine($"      {r}: {RowText(av.GetChildAt(r))}");
            }
            if (Host.Dialog != null && dialogView == null) Dialog(sb);
            lock (Host.Toasts)
            {
                foreach (var t in Host.Toasts.Skip(newToasts ? toastsShown : Math.Max(0, Host.Toasts.Count - 3))) sb.AppendLine(" toast: " + t);
                if (newToasts) toastsShown = Host.Toasts.Count;
            }
            foreach (var o in Host.Outside) sb.AppendLine($" outside: {o.Intent.Action} {o.Intent.Data} {o.Intent.Type}");
            if (Host.PendingScan?.Task.IsCompleted == false) sb.AppendLine(" camera scanner open: camera <code>");
            return sb.ToString();
        });

        static void Dialog(StringBuilder sb)
        {
            var d = Host.Dialog;
            if (d is AlertDialog ad)
            {
                sb.AppendLine($" -- dialog: {ad.Title} {ad.Message?.Replace("\r", "").Replace("\n", "\\n")}");
                for (int i = 0; i < (ad.Items?.Length ?? 0); i++) sb.AppendLine($"      item {i}: {ad.Items[i]}");
                sb.AppendLine("    buttons: " + string.Join(" ", ad.Buttons.Select(b => $"[{b.text}]")));
            }
            else if (d is DatePickerDialog dp) sb.AppendLine($" -- date dialog: {dp.Date:yyyy-MM-dd}");
            else sb.AppendLine(" -- dialog: " + d.GetType().Name);
        }
    }
}
