/*
 * Stands in for the game: its start on a mod folder (defs, Keyed strings, DefOf classes, static
 * constructors), its log, translation table, save store, long events and the Find registry.
 * Written from what src/ calls, not from the game's own code.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using RimWorld.Planet;

namespace Verse
{
    [AttributeUsage(AttributeTargets.Class)]
    public class DefOf : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public class StaticConstructorOnStartup : Attribute { }

    public static class GameStart
    {
        /// <summary>
        /// Does the game's part for one mod folder: loads its defs and Keyed strings, binds every
        /// [DefOf] class by field name and runs the mod's [StaticConstructorOnStartup] classes.
        /// </summary>
        public static void LoadMod(string modFolder, Assembly modAssembly)
        {
            Assembly[] assemblies = { typeof(Def).Assembly, modAssembly };
            var loaded = new List<(Def def, XElement xml)>();
            string defsDir = Path.Combine(modFolder, "Defs");
            foreach (string file in Directory.GetFiles(defsDir, "*.xml", SearchOption.AllDirectories))
            {
                foreach (XElement element in XDocument.Load(file).Root.Elements())
                {
                    Type type = assemblies.SelectMany(a => a.GetTypes()).First(t => t.Name == element.Name.LocalName);
                    var def = (Def)Activator.CreateInstance(type);
                    Def.database.Add(def);
                    loaded.Add((def, element));
                }
            }
            // Fields are set once every def exists, so defs may name each other in any order.
            foreach (var (def, xml) in loaded)
            {
                foreach (XElement child in xml.Elements())
                {
                    FieldInfo field = def.GetType().GetField(child.Name.LocalName);
                    field.SetValue(def, ParseValue(field.FieldType, child));
                }
            }

            foreach (string file in Directory.GetFiles(Path.Combine(modFolder, "Languages", "English", "Keyed"), "*.xml"))
            {
                foreach (XElement element in XDocument.Load(file).Root.Elements())
                    Translator.keyed[element.Name.LocalName] = element.Value;
            }

            foreach (Type type in assemblies.SelectMany(a => a.GetTypes()).Where(t => t.IsDefined(typeof(DefOf))))
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => typeof(Def).IsAssignableFrom(f.FieldType)))
                {
                    Def def = Def.database.FirstOrDefault(d => d.defName == field.Name && field.FieldType.IsInstanceOfType(d));
                    // The game's own defs that the mod names are made here, as the game ships them.
                    if (def == null && type.Assembly == typeof(Def).Assembly)
                    {
                        def = (Def)Activator.CreateInstance(field.FieldType);
                        def.defName = field.Name;
                        Def.database.Add(def);
                    }
                    field.SetValue(null, def);
                }
            }

            foreach (Type type in modAssembly.GetTypes().Where(t => t.IsDefined(typeof(StaticConstructorOnStartup))))
                RuntimeHelpers.RunClassConstructor(type.TypeHandle);
        }

        private static object ParseValue(Type type, XElement xml)
        {
            if (typeof(Def).IsAssignableFrom(type))
                return Def.database.First(d => d.defName == xml.Value && type.IsInstanceOfType(d));
            if (type == typeof(Type))
                return AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(xml.Value)).First(t => t != null);
            if (type.IsEnum)
                return Enum.Parse(type, xml.Value);
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (System.Collections.IList)Activator.CreateInstance(type);
                foreach (XElement li in xml.Elements("li"))
                    list.Add(ParseValue(type.GetGenericArguments()[0], li));
                return list;
            }
            return Convert.ChangeType(xml.Value, type, CultureInfo.InvariantCulture);
        }
    }

    public static class DefOfHelper
    {
        /// <summary>
        /// Does nothing, while the game's version logs a warning when a DefOf class is used before
        /// its fields are bound.
        /// </summary>
        public static void EnsureInitializedInCtor(Type defOf) { }
    }

    public static class Log
    {
        public static readonly List<string> Messages = new List<string>();

        /// <summary>
        /// Messages are only collected for the caller to print. The game writes them to its log.
        /// </summary>
        public static void Message(string text) => Messages.Add(text);
    }

    public struct NamedArgument
    {
        public object arg;
        public string label;

        public NamedArgument(object arg, string label)
        {
            this.arg = arg;
            this.label = label;
        }

        public static implicit operator NamedArgument(string value) => new NamedArgument(value, null);
    }

    public static class NamedArgumentUtility
    {
        public static NamedArgument Named(this object arg, string label) => new NamedArgument(arg, label);
    }

    public static class Translator
    {
        internal static readonly Dictionary<string, string> keyed = new Dictionary<string, string>();

        public static bool CanTranslate(this string key) => keyed.ContainsKey(key);

        /// <summary>The Keyed text with {0}, {1}... and {LABEL} filled; a missing key gives the key.</summary>
        public static string Translate(this string key, params NamedArgument[] args)
        {
            if (!keyed.TryGetValue(key, out string text)) return key;
            for (int i = 0; i < args.Length; i++)
            {
                string value = args[i].arg is Pawn pawn ? pawn.NameShortColored : args[i].arg?.ToString();
                text = text.Replace("{" + i + "}", value);
                if (args[i].label != null) text = text.Replace("{" + args[i].label + "}", value);
            }
            return text;
        }
    }

    public interface IExposable
    {
        void ExposeData();
    }

    public enum LoadSaveMode { Inactive, Saving, LoadingVars }

    /// <summary>A plain save store: one object's values by label.</summary>
    public static class Scribe
    {
        public static LoadSaveMode mode;
        internal static Dictionary<string, object> values;

        /// <summary>
        /// Values go to an in-memory dictionary for one object per call, not to a save file as in
        /// the game.
        /// </summary>
        public static Dictionary<string, object> Save(IExposable obj)
        {
            values = new Dictionary<string, object>();
            mode = LoadSaveMode.Saving;
            obj.ExposeData();
            mode = LoadSaveMode.Inactive;
            return values;
        }

        public static void Load(IExposable obj, Dictionary<string, object> saved)
        {
            values = saved;
            mode = LoadSaveMode.LoadingVars;
            obj.ExposeData();
            mode = LoadSaveMode.Inactive;
        }
    }

    public static class Scribe_Values
    {
        /// <summary>
        /// Stores every value on save, while the game's Look skips a value equal to defaultValue
        /// unless forceSave is set. This stub has no forceSave.
        /// </summary>
        public static void Look<T>(ref T value, string label, T defaultValue = default)
        {
            if (Scribe.mode == LoadSaveMode.Saving)
                Scribe.values[label] = value;
            else if (Scribe.mode == LoadSaveMode.LoadingVars)
                value = Scribe.values.TryGetValue(label, out object saved) ? (T)saved : defaultValue;
        }
    }

    public static class LongEventHandler
    {
        /// <summary>No long event runs in the stand-in, so the action runs at once.</summary>
        public static void ExecuteWhenFinished(Action action) => action();
    }

    public class TickManager
    {
        public int TicksGame;
    }

    public static class Find
    {
        public static readonly TickManager TickManager = new TickManager();
        public static readonly WorldPawns WorldPawns = new WorldPawns();
        public static readonly LetterStack LetterStack = new LetterStack();
        public static readonly List<Map> Maps = new List<Map>();

        public static Map AnyPlayerHomeMap => Maps.FirstOrDefault(m => m.IsPlayerHome);
    }
}
