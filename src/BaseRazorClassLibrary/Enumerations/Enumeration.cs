/*
 * Gives the base for the class-based enumerations: each value holds an Id and a Name, and the
 * values of a type are its public static fields, found by reflection.
 */
using System.Reflection;

namespace BaseRazorClassLibrary.Enumerations;

/// <summary>
/// A named value with an id; the values of a kind are its public static fields.
/// </summary>
public abstract class Enumeration : IComparable
{
    public int Id { get; }

    public string Name { get; }

    protected Enumeration(int id, string name)
    {
        Id = id;
        Name = name;
    }

    public override string ToString() => Name;

    /// <summary>
    /// Both the runtime type and the Id must match, so AlertStatus.Active and
    /// SubscriptionStatus.Active, both with Id 1, are not equal.
    /// </summary>
    public override bool Equals(object obj) =>
        obj is Enumeration other && GetType() == other.GetType() && Id == other.Id;

    public override int GetHashCode() => Id.GetHashCode();

    public int CompareTo(object obj) => Id.CompareTo(((Enumeration)obj).Id);
}

public abstract class Enumeration<T> : Enumeration where T : Enumeration<T>
{
    protected Enumeration(int id, string name) : base(id, name) { }

    /// <summary>
    /// Reflects over T on every call and skips any public static field that is not a T.
    /// </summary>
    public static IEnumerable<T> List() =>
        typeof(T).GetFields(BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly)
            .Select(field => field.GetValue(null))
            .OfType<T>();

    public static T FromName(string name) =>
        List().FirstOrDefault(item => string.Equals(item.Name, name, StringComparison.OrdinalIgnoreCase));

    public static T FromId(int id) => List().FirstOrDefault(item => item.Id == id);
}
