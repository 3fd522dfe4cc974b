// Stand-in for MelonLoader, the loader that creates the mod and drives it: the mod base class with
// the calls the loader makes, a console logger, in-memory preferences and the MelonInfo attribute.
using System;

namespace MelonLoader
{
    public abstract class MelonMod
    {
        protected MelonMod() => LoggerInstance = new MelonLogger.Instance(GetType().Name);
        public MelonLogger.Instance LoggerInstance { get; }
        public virtual void OnInitializeMelon() { }
        public virtual void OnUpdate() { }
        public virtual void OnSceneWasInitialized(int buildIndex, string sceneName) { }
        public virtual void OnSceneWasUnloaded(int buildIndex, string sceneName) { }
    }

    public static class MelonLogger
    {
        public sealed class Instance
        {
            private readonly string _name;
            public Instance(string name) => _name = name;
            public void Msg(string text) => Console.WriteLine($"[{_name}] {text}");
        }
    }

    public static class MelonPreferences
    {
        public static MelonPreferences_Category CreateCategory(string identifier) => new();
    }

    public sealed class MelonPreferences_Category
    {
        public MelonPreferences_Entry<T> CreateEntry<T>(string identifier, T defaultValue) => new() { Value = defaultValue };
    }

    public sealed class MelonPreferences_Entry<T> { public T Value = default!; }

    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class MelonInfoAttribute : Attribute
    {
        public MelonInfoAttribute(Type type, string name, string version, string author) { }
    }
}
