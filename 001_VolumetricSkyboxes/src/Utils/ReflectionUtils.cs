/*
 * Reads instance fields and properties of any access level by name, through reflection on the
 * object's runtime type.
 */
using System.Reflection;

namespace VolumetricSkyboxes.Utils;

/// <summary>
/// Reads members that the game does not expose.
/// </summary>
public static class ReflectionUtils
{
    private const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

    /// <summary>
    /// GetField on the runtime type finds its own private fields but not a base class's; an unknown
    /// name throws NullReferenceException.
    /// </summary>
    public static T GetPrivate<T>(this object obj, string name)
        => (T)obj.GetType().GetField(name, Flags)!.GetValue(obj);

    public static T GetPrivateProperty<T>(object obj, string name)
        => (T)obj.GetType().GetProperty(name, Flags)!.GetValue(obj);
}
