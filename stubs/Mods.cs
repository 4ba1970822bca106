// Stands in for the game's mod loading and for the host itself: it loads a mod folder as the game does, builds a colony and plays it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using RimWorld;
using UnityEngine;

namespace Verse
{
    public class ModContentPack
    {
        public string PackageId;

        public ModContentPack(string rootDir) =>
            PackageId = (string)XDocument.Load(Path.Combine(rootDir, "About", "About.xml")).Root.Element("packageId");
    }

    public abstract class Mod
    {
        ModSettings modSettings;
        public ModContentPack Content { get; }

        public Mod(ModContentPack content) => Content = content;

        string SettingsFile => Path.Combine(LoadedModManager.ConfigFolder, $"Mod_{Content.PackageId}_{GetType().Name}.xml");

        /// <summary>Made once, from the settings file when there is one.</summary>
        public T GetSettings<T>() where T : ModSettings, new()
        {
            // When a later call asks for a different settings type, the cast below throws here;
            // the game instead logs an error and returns null.
            if (modSettings == null)
            {
                modSettings = new T();
                if (File.Exists(SettingsFile)) Scribe.LoadFile(SettingsFile, modSettings.ExposeData);
            }
            return (T)modSettings;
        }

        public void WriteSettings()
        {
            Directory.CreateDirectory(LoadedModManager.ConfigFolder);
            if (modSettings != null) Scribe.SaveFile(SettingsFile, modSettings.ExposeData);
        }

        public virtual void DoSettingsWindowContents(Rect inRect) { }
        public virtual string SettingsCategory() => "";
    }

    public abstract class ModSettings : IExposable
    {
        public virtual void ExposeData() { }
    }

    /// <summary>The window that shows one mod's settings; closing it writes them.</summary>
    public class Dialog_ModSettings : Window
    {
        readonly Mod mod;

        public Dialog_ModSettings(Mod mod)
        {
            this.mod = mod;
            doCloseButton = true;
        }

        public override void DoWindowContents(Rect inRect)
        {
            Widgets.Label(new Rect(inRect.x, inRect.y, inRect.width, 35f), mod.SettingsCategory());
            mod.DoSettingsWindowContents(new Rect(inRect.x, inRect.y + 40f, inRect.width, inRect.height - 100f));
        }

        public override void PostClose() => mod.WriteSettings();
    }

    public static class LoadedModManager
    {
        public static readonly List<Mod> mods = new List<Mod>();
        public static readonly List<Assembly> modAssemblies = new List<Assembly>();
        public static string ConfigFolder = Path.Combine(Path.GetTempPath(), "GameStandIn", "Config");

        public static T GetMod<T>() where T : Mod => mods.OfType<T>().FirstOrDefault();
    }

    /// <summary>Reads defs from XML: an element a def, named by its class; child elements set fields by name.</summary>
    public static class DefLoader
    {
        static readonly List<Def> all = new List<Def>();
        static readonly List<Action> crossRefs = new List<Action>();

        public static void Load(XDocument doc)
        {
            foreach (var el in doc.Root.Elements())
            {
                Type type = GenTypes.Named(el.Name.LocalName);
                if (type == null || !typeof(Def).IsAssignableFrom(type)) Log.Error("No def class " + el.Name.LocalName);
                else Add((Def)ReadObject(el, type));
            }
        }

        /// <summary>Def references are resolved once all defs are read.</summary>
        public static void ResolveReferences()
        {
            foreach (var resolve in crossRefs) resolve();
            crossRefs.Clear();
        }

        public static void Add(Def def)
        {
            all.Add(def);
            for (Type t = def.GetType(); t != typeof(object); t = t.BaseType)
                ((IList)typeof(DefDatabase<>).MakeGenericType(t).GetProperty("AllDefsListForReading").GetValue(null)).Add(def);
        }

        public static Def NamedDef(string defName, Type type)
        {
            Def def = all.FirstOrDefault(d => d.defName == defName && type.IsInstanceOfType(d));
            if (def == null) Log.Error($"No {type.Name} named {defName}");
            return def;
        }

        /// <summary>
        /// Only field elements and the Class attribute are read, so Name, ParentName and Abstract
        /// have no effect and defs do not inherit from one another as they do in the game.
        /// </summary>
        static object ReadObject(XElement el, Type type)
        {
            string className = (string)el.Attribute("Class");
            if (className != null) type = GenTypes.Named(className) ?? throw new ArgumentException("No class " + className);
            object obj = Activator.CreateInstance(type, true);
            foreach (var child in el.Elements())
            {
                FieldInfo field = type.GetField(child.Name.LocalName, BindingFlags.Public | BindingFlags.Instance);
                if (field == null) Log.Warning($"{type.Name} has no field {child.Name.LocalName}; passed over");
                else ReadValue(child, field.FieldType, value => field.SetValue(obj, value));
            }
            return obj;
        }

        static void ReadValue(XElement el, Type type, Action<object> set)
        {
            if (typeof(Def).IsAssignableFrom(type))
            {
                string defName = el.Value.Trim();
                crossRefs.Add(() => set(NamedDef(defName, type)));
            }
            else if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(type);
                set(list);
                foreach (var li in el.Elements("li")) ReadValue(li, type.GetGenericArguments()[0], value => list.Add(value));
            }
            else if (el.HasElements || el.Attribute("Class") != null || type.IsClass && type != typeof(string) && type != typeof(Type)) set(ReadObject(el, type));
            else set(ParseHelper.FromString(el.Value, type));
        }
    }

    /// <summary>The host: plays the game's part around the mod.</summary>
    public static class Host
    {
        public static Game game;
        /// <summary>Where letters, messages, windows and the log are shown as they come.</summary>
        public static TextWriter Out = TextWriter.Null;

        public static void Show(string text) => Out.WriteLine(text);

        /// <summary>
        /// Loads a mod folder as the game does: its Mod classes are made (with their content pack),
        /// then the core defs and the mod's defs are read, its Keyed texts, the [DefOf] fields are
        /// filled and the [StaticConstructorOnStartup] classes started.
        /// </summary>
        public static void LoadMod(string folder)
        {
            var pack = new ModContentPack(folder);
            string assemblies = Path.Combine(folder, "Assemblies");
            foreach (string dll in Directory.Exists(assemblies) ? Directory.GetFiles(assemblies, "*.dll") : new string[0])
            {
                LoadedModManager.modAssemblies.Add(LoadAssembly(dll));
            }
            var types = LoadedModManager.modAssemblies.SelectMany(a => a.GetTypes()).ToList();
            foreach (var type in types.Where(t => typeof(Mod).IsAssignableFrom(t) && !t.IsAbstract))
                LoadedModManager.mods.Add((Mod)Activator.CreateInstance(type, pack));

            var stand = typeof(Host).Assembly;
            foreach (string resource in stand.GetManifestResourceNames().Where(n => n.StartsWith("Core.")))
                using (var stream = stand.GetManifestResourceStream(resource)) DefLoader.Load(XDocument.Load(stream));
            string defs = Path.Combine(folder, "Defs");
            foreach (string file in Directory.Exists(defs) ? Directory.GetFiles(defs, "*.xml", SearchOption.AllDirectories).OrderBy(f => f) : Enumerable.Empty<string>())
                DefLoader.Load(XDocument.Load(file));
            DefLoader.ResolveReferences();

            string keyed = Path.Combine(folder, "Languages", "English", "Keyed");
            foreach (string file in Directory.Exists(keyed) ? Directory.GetFiles(keyed, "*.xml") : new string[0])
                foreach (var el in XDocument.Load(file).Root.Elements()) Translator.keyed[el.Name.LocalName] = el.Value;

            types.AddRange(stand.GetTypes());
            foreach (var type in types.Where(t => t.IsDefined(typeof(DefOfAttribute))))
                foreach (var field in type.GetFields(BindingFlags.Public | BindingFlags.Static))
                    field.SetValue(null, DefLoader.NamedDef(field.Name, field.FieldType));
            foreach (var type in types.Where(t => t.IsDefined(typeof(StaticConstructorOnStartupAttribute))))
                RuntimeHelpers.RunClassConstructor(type.TypeHandle);
        }

        /// <summary>An assembly the process already has, or can find, under that name is used as it is; else the file is loaded.</summary>
        static Assembly LoadAssembly(string dll)
        {
            var name = AssemblyName.GetAssemblyName(dll);
            try { return Assembly.Load(new AssemblyName(name.Name)); }
            catch (FileNotFoundException) { return Assembly.LoadFrom(dll); }
        }

        /// <summary>A new game on one map: three colonists of both genders, a wild animal, a hostile raider and a mechanoid.</summary>
        public static Map NewColony()
        {
            game = new Game { storyteller = new Storyteller(DefDatabase<StorytellerDef>.AllDefsListForReading.First()) };
            var map = new Map { Tile = 24130, itemWealth = 4000f };
            map.weatherManager.curWeather = DefDatabase<WeatherDef>.AllDefsListForReading.First();
            FactionManager factions = game.factionManager;
            Pawn Make(string kind, Faction faction, Gender gender, string name) => new Pawn(DefDatabase<PawnKindDef>.GetNamed(kind), faction, gender, name);
            map.mapPawns.AllPawnsSpawned.AddRange(new[]
            {
                Make("Colonist", factions.OfPlayer, Gender.Male, "Ash Moor"),
                Make("Colonist", factions.OfPlayer, Gender.Female, "Bree Hall"),
                Make("Colonist", factions.OfPlayer, Gender.Female, "Cora Lind"),
                Make("Deer", null, Gender.Male, "Deer"),
                Make("Raider", factions.allFactions.First(f => f.def.permanentEnemy && !f.def.mechanoid), Gender.Male, "Vex Crane"),
                Make("Walker", Faction.OfMechanoids, Gender.None, "Walker"),
            });
            game.maps.Add(map);
            return map;
        }

        public static void Tick(int ticks)
        {
            for (int i = 0; i < ticks; i++) game.Tick();
        }

        public static void SaveGame(string path) => Scribe.SaveFile(path, game.ExposeData);

        /// <summary>After a load each condition's Init runs again, as on a reload in the game.</summary>
        public static void LoadGame(string path)
        {
            Scribe.LoadFile(path, game.ExposeData);
            foreach (var map in game.maps)
                foreach (var condition in map.gameConditionManager.activeConditions) condition.Init();
        }

        /// <summary>Opens the settings window of the mod listed under that category.</summary>
        public static Dialog_ModSettings OpenModSettings(string category)
        {
            var window = new Dialog_ModSettings(LoadedModManager.mods.First(m => m.SettingsCategory() == category));
            Find.WindowStack.Add(window);
            return window;
        }
    }
}
