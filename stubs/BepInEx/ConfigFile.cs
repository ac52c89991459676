// Stand-in for BepInEx's config: an entry starts at its default, and its Value can be set.
namespace BepInEx.Configuration;

public class ConfigFile
{
    public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
    {
        return new ConfigEntry<T> { Value = defaultValue };
    }
}

public class ConfigEntry<T>
{
    public T Value { get; set; }
}
