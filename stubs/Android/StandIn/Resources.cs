// Part of the Android stand-in: the device's side of resources. It maps the app's generated
// resource ids (_Microsoft.Android.Resource.Designer.ResourceConstant) to names, reads
// Resources/values/*.xml, inflates Resources/layout/*.xml and Resources/menu/*.xml, and reads the manifest.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Content;
using Android.Views;
using Android.Widget;

namespace Android.StandIn
{
    internal static class ResourceTable
    {
        internal static readonly XNamespace A = "http://schemas.android.com/apk/res/android";
        private static readonly Dictionary<int, (string Type, string Name)> names = new Dictionary<int, (string, string)>();
        private static readonly Dictionary<(string, string), int> ids = new Dictionary<(string, string), int>();
        private static readonly Dictionary<string, string> strings = new Dictionary<string, string>();
        private static readonly Dictionary<string, string[]> arrays = new Dictionary<string, string[]>();
        private static readonly Dictionary<(string, string), int> framework = new Dictionary<(string, string), int>
        {
            { ("id", "home"), Android.Resource.Id.Home },
            { ("id", "text1"), Android.Resource.Id.Text1 },
            { ("id", "search_src_text"), 0x01020301 },
            { ("layout", "simple_list_item_1"), Android.Resource.Layout.SimpleListItem1 },
            { ("layout", "simple_spinner_item"), Android.Resource.Layout.SimpleSpinnerItem },
            { ("layout", "simple_spinner_dropdown_item"), Android.Resource.Layout.SimpleSpinnerDropDownItem },
            { ("layout", "simple_dropdown_item_1line"), Android.Resource.Layout.SimpleDropDownItem1Line },
            { ("drawable", "ic_dialog_alert"), Android.Resource.Drawable.IcDialogAlert },
        };
        internal static string Dir;

        internal static void Load(Assembly app)
        {
            Dir = Path.Combine(Path.GetDirectoryName(app.Location), "Resources");
            var constants = app.GetType("_Microsoft.Android.Resource.Designer.ResourceConstant");
            if (constants != null)
                foreach (var kind in constants.GetNestedTypes())
                    foreach (var f in kind.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.IsLiteral && f.FieldType == typeof(int)))
                    {
                        var key = (kind.Name.ToLowerInvariant(), f.Name);
                        var id = (int)f.GetRawConstantValue();
                        names[id] = key;
                        ids[key] = id;
                    }
            var values = Path.Combine(Dir, "values");
            if (!Directory.Exists(values)) return;
            foreach (var file in Directory.GetFiles(values, "*.xml"))
                foreach (var e in XDocument.Load(file).Root.Elements())
                {
                    var name = (string)e.Attribute("name");
                    if (name == null) continue;
                    switch (e.Name.LocalName)
                    {
                        case "string": strings[name] = Unescape(e.Value); break;
                        case "string-array": case "integer-array": case "array":
                            // String, integer and plain arrays are all kept as strings, and
                            // GetArray looks them up only under the array type.
                            arrays[name] = e.Elements("item").Select(i => Unescape(i.Value)).ToArray(); break;
                    }
                }
        }

        /// <summary>Android's string escapes: surrounding quotes, \' \" \n \t \@ \?.</summary>
        private static string Unescape(string s)
        {
            s = s.Trim();
            if (s.Length >= 2 && s[0] == '"' && s[s.Length - 1] == '"') s = s.Substring(1, s.Length - 2);
            var sb = new System.Text.StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] == '\\' && i + 1 < s.Length)
                {
                    var c = s[++i];
                    sb.Append(c == 'n' ? '\n' : c == 't' ? '\t' : c);
                }
                else sb.Append(s[i]);
            }
            return sb.ToString();
        }

        private static string Name(int id, string type)
        {
            if (names.TryGetValue(id, out var n) && n.Type == type) return n.Name;
            throw new InvalidOperationException($"Resources$NotFoundException: {type} resource ID #0x{id:x}");
        }

        internal static string GetString(int id)
        {
            var name = Name(id, "string");
            if (!strings.TryGetValue(name, out var s)) throw new InvalidOperationException("Resources$NotFoundException: no value for @string/" + name);
            return Text(s);
        }

        internal static string[] GetArray(int id)
        {
            var name = Name(id, "array");
            if (!arrays.TryGetValue(name, out var a)) throw new InvalidOperationException("Resources$NotFoundException: no value for @array/" + name);
            return a.Select(Text).ToArray();
        }

        /// <summary>A text attribute: "@string/x" (also in values) resolves, anything else is literal.</summary>
        internal static string Text(string value)
        {
            if (value == null || !value.StartsWith("@string/")) return value;
            // A @string/ name that is not in values stays as literal text instead of failing as on
            // Android; a string that refers to another string resolves in turn.
            return strings.TryGetValue(value.Substring(8), out var s) ? Text(s) : value;
        }

        internal static int Find(string type, string name) => ids.TryGetValue((type, name), out var id) ? id : 0;

        internal static int FrameworkId(string type, string name) => framework.TryGetValue((type, name), out var id) ? id : 0;

        /// <summary>The id for "@+id/x", "@id/x", "@android:id/x", "@layout/x", "@drawable/x"...</summary>
        internal static int Ref(string value)
        {
            if (string.IsNullOrEmpty(value) || value[0] != '@') return 0;
            var v = value.Substring(1).TrimStart('+');
            var android = v.StartsWith("android:");
            if (android) v = v.Substring(8);
            var slash = v.IndexOf('/');
            if (slash < 0) return 0;
            var type = v.Substring(0, slash);
            var name = v.Substring(slash + 1);
            return android ? FrameworkId(type, name) : Find(type, name);
        }

        /// <summary>The name of an id for the screen ("saveBtn", "android:text1"); empty when unknown.</summary>
        internal static string NameOf(int id)
        {
            if (id == 0) return "";
            if (names.TryGetValue(id, out var n)) return n.Name;
            var f = framework.FirstOrDefault(kv => kv.Value == id);
            return f.Value == id ? "android:" + f.Key.Item2 : "0x" + id.ToString("x");
        }

        /// <summary>The id a command names: an app id or "android:name" / a framework name.</summary>
        internal static int IdOf(string name)
        {
            if (name.StartsWith("android:")) return FrameworkId("id", name.Substring(8));
            var id = Find("id", name);
            return id != 0 ? id : FrameworkId("id", name);
        }
    }

    internal static class AppManifest
    {
        internal static string Package = "app";
        internal static string VersionName = "1.0";
        internal static HashSet<string> Permissions = new HashSet<string>();

        internal static void Load(string appDir)
        {
            var path = Path.Combine(appDir, "Properties", "AndroidManifest.xml");
            if (!File.Exists(path)) return;
            var root = XDocument.Load(path).Root;
            Package = (string)root.Attribute("package") ?? Package;
            VersionName = (string)root.Attribute(ResourceTable.A + "versionName") ?? VersionName;
            Permissions = new HashSet<string>(root.Elements("uses-permission").Select(e => (string)e.Attribute(ResourceTable.A + "name")));
        }
    }

    internal static class LayoutLoader
    {
        private static readonly Dictionary<string, Type> types = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Inflates a layout: the app's Resources/layout/NAME.xml, or a framework row (one TextView text1).</summary>
        internal static View Inflate(Context context, int layoutId)
        {
            // Ids whose top byte is 0x01 are the framework's; every framework layout becomes one
            // TextView with id text1, unlike Android, whose list and spinner layouts differ.
            if (layoutId >> 24 == 0x01)
                return new TextView(context) { Id = Android.Resource.Id.Text1, TagName = "TextView" };
            var name = ResourceTable.NameOf(layoutId);
            var path = Path.Combine(ResourceTable.Dir, "layout", name + ".xml");
            if (!File.Exists(path)) throw new InvalidOperationException($"Resources$NotFoundException: layout {name} (#0x{layoutId:x})");
            return Create(context, XDocument.Load(path).Root);
        }

        private static View Create(Context context, XElement e)
        {
            var tag = e.Name.LocalName;
            if (tag == "include")
            {
                var included = Inflate(context, ResourceTable.Ref((string)e.Attribute("layout")));
                Apply(included, e);
                return included;
            }
            var view = Instantiate(context, tag, e.HasElements);
            view.TagName = tag.Substring(tag.LastIndexOf('.') + 1);
            Apply(view, e);
            if (view is ViewGroup group)
                foreach (var child in e.Elements().Where(c => c.Name.LocalName != "requestFocus"))
                    group.AddChild(Create(context, child));
            return view;
        }

        private static View Instantiate(Context context, string tag, bool hasChildren)
        {
            Type type;
            lock (types)
                if (!types.TryGetValue(tag, out type))
                {
                    var candidates = tag.Contains('.') ? new[] { tag } : new[] { "Android.Widget." + tag, "Android.Views." + tag };
                    type = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException x) { return x.Types.Where(t => t != null); } })
                        .FirstOrDefault(t => typeof(View).IsAssignableFrom(t) && !t.IsAbstract && candidates.Any(c => string.Equals(c, t.FullName, StringComparison.OrdinalIgnoreCase)));
                    types[tag] = type;
                }
            if (type != null) return (View)Activator.CreateInstance(type, context);
            // A framework view the app never names (ScrollView, TableLayout, Space, ...): a plain container or view.
            return hasChildren || tag.EndsWith("Layout") || tag.EndsWith("ScrollView") ? new ViewGroup(context) : new View(context);
        }

        private static void Apply(View view, XElement e)
        {
            string Attr(string n) => (string)e.Attribute(ResourceTable.A + n);
            var id = ResourceTable.Ref(Attr("id"));
            if (id != 0) view.Id = id;
            switch (Attr("visibility"))
            {
                case "gone": view.Visibility = ViewStates.Gone; break;
                case "invisible": view.Visibility = ViewStates.Invisible; break;
            }
            if (Attr("enabled") == "false") view.Enabled = false;
            if (Attr("focusable") == "false" || Attr("focusableInTouchMode") == "false") view.NotFocusable = true;
            if (view is TextView text)
            {
                if (Attr("text") != null) text.Text = ResourceTable.Text(Attr("text"));
                if (Attr("hint") != null) text.Hint = ResourceTable.Text(Attr("hint"));
                var ime = Attr("imeOptions");
                // Only a single action such as "actionDone" is read; a value joined with | fails
                // to parse and the option is left unchanged.
                if (ime != null && ime.StartsWith("action") && Enum.TryParse<Android.Views.InputMethods.ImeAction>(ime.Substring(6), true, out var action)) text.ImeOptions = action;
            }
            if (view is CompoundButton button && Attr("checked") == "true") button.Checked = true;
            if (view is ImageView image && Attr("src") != null) image.Image = ResourceTable.Ref(Attr("src"));
            var entries = ResourceTable.Ref(Attr("entries"));
            if (entries != 0)
            {
                if (view is Spinner spinner) spinner.Adapter = ArrayAdapter.CreateFromResource(view.Context, entries, Android.Resource.Layout.SimpleSpinnerItem);
                if (view is ListView list) list.Adapter = ArrayAdapter.CreateFromResource(view.Context, entries, Android.Resource.Layout.SimpleListItem1);
            }
        }

        /// <summary>Adds the items of Resources/menu/NAME.xml (also those in groups and submenus).</summary>
        internal static void InflateMenu(int menuId, Menu menu)
        {
            var name = ResourceTable.NameOf(menuId);
            var path = Path.Combine(ResourceTable.Dir, "menu", name + ".xml");
            if (!File.Exists(path)) throw new InvalidOperationException($"Resources$NotFoundException: menu {name} (#0x{menuId:x})");
            // Descendants flattens groups and submenus into one list of items, and only id, title,
            // visible and enabled are read from each.
            foreach (var item in XDocument.Load(path).Root.Descendants("item"))
                menu.Items.Add(new MenuItem
                {
                    ItemId = ResourceTable.Ref((string)item.Attribute(ResourceTable.A + "id")),
                    Title = ResourceTable.Text((string)item.Attribute(ResourceTable.A + "title")) ?? "",
                    Visible = (string)item.Attribute(ResourceTable.A + "visible") != "false",
                    Enabled = (string)item.Attribute(ResourceTable.A + "enabled") != "false",
                });
        }
    }
}
