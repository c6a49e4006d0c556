// Stand-in for the SQLite.Net library (see SQLite.Net.csproj): the column attributes that src/ uses.
namespace SQLite.Net.Attributes
{
    using System;

    /// <summary>
    /// Marks the property that holds the primary key of the table.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class PrimaryKeyAttribute : Attribute
    {
    }

    /// <summary>
    /// Marks an integer primary key that SQLite assigns on insert.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class AutoIncrementAttribute : Attribute
    {
    }

    /// <summary>
    /// Marks a column that must not hold <c>null</c>.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class NotNullAttribute : Attribute
    {
    }

    /// <summary>
    /// Marks a column that gets an index of its own.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class IndexedAttribute : Attribute
    {
    }
}
