// Stands in for the game's saving and loading (Scribe): an XML file written and read back in the game's passes.
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace Verse
{
    public interface IExposable
    {
        void ExposeData();
    }

    public enum LoadSaveMode { Inactive, Saving, LoadingVars, ResolvingCrossRefs, PostLoadInit }

    public enum LookMode { Value, Deep, Def }

    public static class Scribe
    {
        public static LoadSaveMode mode = LoadSaveMode.Inactive;
        static XElement cur;

        public static void SaveFile(string path, Action expose)
        {
            mode = LoadSaveMode.Saving;
            cur = new XElement("savegame");
            try { expose(); new XDocument(cur).Save(path); }
            finally { mode = LoadSaveMode.Inactive; }
        }

        /// <summary>Reads the file into the values, then passes again to resolve references and to finish loading.</summary>
        public static void LoadFile(string path, Action expose)
        {
            try
            {
                foreach (var pass in new[] { LoadSaveMode.LoadingVars, LoadSaveMode.ResolvingCrossRefs, LoadSaveMode.PostLoadInit })
                {
                    mode = pass;
                    cur = XDocument.Load(path).Root;
                    expose();
                }
            }
            finally { mode = LoadSaveMode.Inactive; }
        }

        /// <summary>Runs expose inside the child node of that name.</summary>
        public static void Node(string label, Action expose)
        {
            XElement parent = cur;
            if (mode == LoadSaveMode.Saving) parent.Add(cur = new XElement(label));
            else if (mode == LoadSaveMode.LoadingVars) cur = parent.Element(label);
            if (cur != null) expose();
            cur = parent;
        }

        internal static XElement Child(string label) => cur.Element(label);

        internal static void Write(XElement el) => cur.Add(el);

        internal static XElement WriteItem(string label, object item, LookMode lookMode)
        {
            var el = new XElement(label);
            if (item == null) el.SetAttributeValue("IsNull", "True");
            else if (lookMode == LookMode.Def) el.Value = ((Def)item).defName;
            else if (lookMode != LookMode.Deep) el.Value = ParseHelper.ToText(item);
            else
            {
                // When saving, the game writes the Class attribute only if the item's type differs
                // from the declared type, and without a Verse or RimWorld namespace. This stub
                // always writes it, with the full name.
                el.SetAttributeValue("Class", item.GetType().FullName);
                XElement parent = cur;
                cur = el;
                ((IExposable)item).ExposeData();
                cur = parent;
            }
            return el;
        }

        internal static object ReadItem(XElement el, Type type, LookMode lookMode)
        {
            if ((string)el.Attribute("IsNull") == "True") return null;
            if (lookMode == LookMode.Def) return DefLoader.NamedDef(el.Value, type);
            if (lookMode != LookMode.Deep) return ParseHelper.FromString(el.Value, type);
            var item = (IExposable)Activator.CreateInstance(GenTypes.Named((string)el.Attribute("Class")) ?? type, true);
            XElement parent = cur;
            cur = el;
            item.ExposeData();
            cur = parent;
            return item;
        }
    }

    public static class Scribe_Values
    {
        /// <summary>A value equal to the default is not written; a missing key loads as the default.</summary>
        public static void Look<T>(ref T value, string label, T defaultValue = default, bool forceSave = false)
        {
            if (Scribe.mode == LoadSaveMode.Saving && (forceSave || !Equals(value, defaultValue)))
                Scribe.Write(Scribe.WriteItem(label, value, LookMode.Value));
            else if (Scribe.mode == LoadSaveMode.LoadingVars)
            {
                var el = Scribe.Child(label);
                value = el == null ? defaultValue : (T)Scribe.ReadItem(el, typeof(T), LookMode.Value);
            }
        }
    }

    public static class Scribe_Defs
    {
        public static void Look<T>(ref T value, string label) where T : Def, new()
        {
            if (Scribe.mode == LoadSaveMode.Saving && value != null)
                Scribe.Write(Scribe.WriteItem(label, value, LookMode.Def));
            else if (Scribe.mode == LoadSaveMode.LoadingVars)
            {
                var el = Scribe.Child(label);
                value = el == null ? null : (T)Scribe.ReadItem(el, typeof(T), LookMode.Def);
            }
        }
    }

    public static class Scribe_Deep
    {
        public static void Look<T>(ref T target, string label)
        {
            if (Scribe.mode == LoadSaveMode.Saving && target != null)
                Scribe.Write(Scribe.WriteItem(label, target, LookMode.Deep));
            else if (Scribe.mode == LoadSaveMode.LoadingVars)
            {
                var el = Scribe.Child(label);
                target = el == null ? default : (T)Scribe.ReadItem(el, typeof(T), LookMode.Deep);
            }
            else if (Scribe.mode != LoadSaveMode.Inactive)
                (target as IExposable)?.ExposeData();
        }
    }

    public static class Scribe_Collections
    {
        public static void Look<T>(ref List<T> list, string label, LookMode lookMode)
        {
            if (Scribe.mode == LoadSaveMode.Saving && list != null)
            {
                var el = new XElement(label);
                foreach (var item in list) el.Add(Scribe.WriteItem("li", item, lookMode));
                Scribe.Write(el);
            }
            else if (Scribe.mode == LoadSaveMode.LoadingVars)
            {
                var el = Scribe.Child(label);
                list = el == null ? null : new List<T>();
                foreach (var li in el?.Elements("li") ?? new XElement[0]) list.Add((T)Scribe.ReadItem(li, typeof(T), lookMode));
            }
            else if (Scribe.mode != LoadSaveMode.Inactive && lookMode == LookMode.Deep && list != null)
                foreach (var item in list) (item as IExposable)?.ExposeData();
        }
    }
}
