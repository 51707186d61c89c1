// A plain stand-in for Revit's API (Autodesk.Revit.DB.CategorySet): only the members the add-in calls.
using System.Collections;
using System.Collections.Generic;

namespace Autodesk.Revit.DB;

/// <summary>A set of categories, each held once (by id).</summary>
public class CategorySet : IEnumerable
{
    private readonly List<Category> _categories = new();

    /// <summary>An empty set.</summary>
    public CategorySet()
    {
    }

    /// <summary>Whether the set holds no category.</summary>
    public bool IsEmpty => _categories.Count == 0;

    /// <summary>Adds the category; false when it was already in the set.</summary>
    public bool Insert(Category category)
    {
        if (category is null || Contains(category))
        {
            return false;
        }
        _categories.Add(category);
        return true;
    }

    /// <summary>Whether a category with the same id is in the set.</summary>
    public bool Contains(Category category) =>
        category is not null && _categories.Exists(held => held.Id == category.Id);

    public IEnumerator GetEnumerator() => _categories.GetEnumerator();

    /// <summary>A copy of the set, so a binding keeps what it was given.</summary>
    internal CategorySet Copy()
    {
        var copy = new CategorySet();
        copy._categories.AddRange(_categories);
        return copy;
    }
}
