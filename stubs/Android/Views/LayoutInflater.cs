// Stand-in for the Android platform (Mono.Android): Android.Views.LayoutInflater.
// Reads the app's own layout XML (Resources/layout/<name>.xml, copied to the output) and creates the views named
// there; ids come from the app's Resource.Id by name (AndroidStub.Device.ResourceId).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Content;

namespace Android.Views
{
    public class InflateException : Exception
    {
        public InflateException(string message) : base(message) { }
        public InflateException(string message, Exception inner) : base(message, inner) { }
    }

    public class LayoutInflater : Java.Lang.Object
    {
        private static readonly object Gate = new object();
        private static Dictionary<string, Type> _viewTypes;

        protected LayoutInflater(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        /// <summary>
        /// Makes a new inflater on every call, where Android returns the context's layout inflater
        /// service.
        /// </summary>
        public static LayoutInflater From(Context context) => new LayoutInflater(context);

        public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);

        /// <summary>
        /// With attachToRoot false, the root is not used at all here, whereas Android still builds
        /// the new view's layout parameters from it.
        /// </summary>
        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            var rootEl = LoadLayout(resource);
            if (rootEl.Name.LocalName == "merge")
            {
                if (root == null || !attachToRoot)
                    throw new InflateException("<merge /> can be used only with a valid ViewGroup root and attachToRoot=true");
                AddChildren(rootEl, root);
                return root;
            }
            var view = CreateViewTree(rootEl);
            if (root != null && attachToRoot)
            {
                root.AddView(view);
                return root;
            }
            return view;
        }

        /// <summary>
        /// Reads the layout as plain XML from the resource folder by the resource's name, not as
        /// compiled binary XML from the package.
        /// </summary>
        internal static XElement LoadLayout(int resource)
        {
            var name = AndroidStub.Device.ResourceName(resource)
                ?? throw new InflateException($"Resource ID #0x{resource:x} is not a layout");
            var file = Path.Combine(AndroidStub.Device.ResourceDir, "layout", name + ".xml");
            if (!File.Exists(file))
                throw new InflateException($"Layout resource not found: layout/{name}.xml ({file})");
            return XDocument.Load(file).Root;
        }

        private View CreateViewTree(XElement el)
        {
            var view = CreateView(el);
            view.OnInflate(el, this);
            if (view is ViewGroup group)
                AddChildren(el, group);
            else if (el.HasElements)
                throw new InflateException($"<{el.Name.LocalName}> is not a ViewGroup but has children");
            return view;
        }

        private void AddChildren(XElement parentEl, ViewGroup parent)
        {
            foreach (var child in parentEl.Elements())
            {
                switch (child.Name.LocalName)
                {
                    case "include":
                        Include(child, parent);
                        break;
                    case "requestFocus":
                        parent.RequestFocus();
                        break;
                    default:
                        parent.AddView(CreateViewTree(child));
                        break;
                }
            }
        }

        /// <summary>
        /// Of the include tag's own attributes, only id and visibility are applied here; Android
        /// also applies its layout_width and layout_height.
        /// </summary>
        private void Include(XElement el, ViewGroup parent)
        {
            var layout = el.Attribute("layout")?.Value;
            var id = AndroidStub.Xml.RefName(layout, "layout");
            if (id == 0) throw new InflateException($"<include> with unknown layout \"{layout}\"");
            var included = LoadLayout(id);
            if (included.Name.LocalName == "merge")
            {
                AddChildren(included, parent);
                return;
            }
            var view = CreateViewTree(included);
            var overrideId = AndroidStub.Xml.IdOf(el);
            if (overrideId != 0) view.Id = overrideId;
            var visibility = AndroidStub.Xml.Attr(el, "visibility");
            if (visibility != null) view.Visibility = AndroidStub.Xml.Visibility(visibility);
            parent.AddView(view);
        }

        /// <summary>
        /// Uses a (Context) or parameterless constructor, where Android requires the (Context,
        /// AttributeSet) one; attributes are applied afterwards through OnInflate.
        /// </summary>
        private View CreateView(XElement el)
        {
            var tag = el.Name.LocalName;
            if (tag == "view") tag = el.Attribute("class")?.Value ?? tag;
            var type = FindViewType(tag) ?? throw new InflateException($"Binary XML: Error inflating class {tag}");
            var ctor = type.GetConstructor(new[] { typeof(Context) });
            try
            {
                if (ctor != null) return (View)ctor.Invoke(new object[] { Context });
                var plain = type.GetConstructor(Type.EmptyTypes)
                    ?? throw new InflateException($"Binary XML: class {tag} has no (Context) constructor");
                return (View)plain.Invoke(null);
            }
            catch (TargetInvocationException e)
            {
                throw new InflateException($"Binary XML: Error inflating class {tag}", e.InnerException);
            }
        }

        /// <summary>
        /// Unlike Android's Java class lookup, a tag without a dot is tried in the Android.Widget,
        /// Android.Views and Android.Webkit namespaces, and a dotted name is tried with a leading
        /// com.github. or com. removed, then as written; names match .NET full names without regard
        /// to case.
        /// </summary>
        private static IEnumerable<string> CandidateNames(string tag)
        {
            if (!tag.Contains('.'))
            {
                yield return "Android.Widget." + tag;
                yield return "Android.Views." + tag;
                yield return "Android.Webkit." + tag;
                yield break;
            }
            if (tag.StartsWith("com.github.", StringComparison.OrdinalIgnoreCase))
                yield return tag.Substring("com.github.".Length);
            else if (tag.StartsWith("com.", StringComparison.OrdinalIgnoreCase))
                yield return tag.Substring("com.".Length);
            yield return tag;
        }

        private static Type FindViewType(string tag)
        {
            lock (Gate)
            {
                for (int attempt = 0; attempt < 2; attempt++)
                {
                    if (_viewTypes == null || attempt == 1) _viewTypes = ScanViewTypes(loadReferences: attempt == 1);
                    foreach (var name in CandidateNames(tag))
                        if (_viewTypes.TryGetValue(name, out var t)) return t;
                }
                return null;
            }
        }

        private static Dictionary<string, Type> ScanViewTypes(bool loadReferences)
        {
            if (loadReferences)
            {
                foreach (var asm in AppDomain.CurrentDomain.GetAssemblies().ToList())
                    foreach (var reference in asm.GetReferencedAssemblies())
                        try { Assembly.Load(reference); } catch { }
            }
            var map = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try { types = asm.GetTypes(); }
                catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                catch { continue; }
                foreach (var t in types)
                    if (t.IsClass && !t.IsAbstract && t.IsPublic && typeof(View).IsAssignableFrom(t) && t.FullName != null)
                        map.TryAdd(t.FullName, t);
            }
            return map;
        }
    }

    public partial class View
    {
        /// <summary>Applies the XML attributes of the element the view was inflated from.</summary>
        internal virtual void OnInflate(XElement el, LayoutInflater inflater)
        {
            var id = AndroidStub.Xml.IdOf(el);
            if (id != 0) Id = id;
            var enabled = AndroidStub.Xml.Attr(el, "enabled");
            if (enabled != null) Enabled = bool.Parse(enabled);
            var visibility = AndroidStub.Xml.Attr(el, "visibility");
            if (visibility != null) Visibility = AndroidStub.Xml.Visibility(visibility);
        }
    }
}

namespace AndroidStub
{
    using Android.Views;

    /// <summary>Reading of the app's resource XML (android:/app: attributes, @string/@id/... references).</summary>
    internal static class Xml
    {
        private static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";
        private static readonly XNamespace AppNs = "http://schemas.android.com/apk/res-auto";

        /// <summary>android:name, else app:name.</summary>
        public static string Attr(XElement el, string name)
            => el.Attribute(AndroidNs + name)?.Value ?? el.Attribute(AppNs + name)?.Value;

        /// <summary>The resource id of "@kind/name" ("@+id/name" too); 0 if absent or unknown.</summary>
        public static int RefName(string value, string kind)
        {
            if (string.IsNullOrEmpty(value) || !value.StartsWith("@")) return 0;
            var v = value.TrimStart('@', '+');
            var slash = v.IndexOf('/');
            if (slash < 0 || v.Substring(0, slash) != kind) return 0;
            return Device.ResourceId(kind, v.Substring(slash + 1));
        }

        public static int IdOf(XElement el) => RefName(Attr(el, "id"), "id");

        public static int Ref(XElement el, string name, string kind) => RefName(Attr(el, name), kind);

        /// <summary>A text attribute: a literal or "@string/name".</summary>
        public static string Text(XElement el, string name)
        {
            var value = Attr(el, name);
            if (value == null) return null;
            if (value.StartsWith("@string/")) return Device.GetString(RefName(value, "string"));
            if (value.StartsWith("\\@") || value.StartsWith("\\?")) return value.Substring(1);
            return value;
        }

        public static bool Bool(XElement el, string name, bool def)
        {
            var value = Attr(el, name);
            return value == null ? def : bool.Parse(value);
        }

        public static ViewStates Visibility(string value) => value switch
        {
            "invisible" => ViewStates.Invisible,
            "gone" => ViewStates.Gone,
            _ => ViewStates.Visible,
        };
    }
}
