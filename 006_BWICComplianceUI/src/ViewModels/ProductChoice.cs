using System.Collections.Generic;
using BWICCompliance.Core.Model.Library;

namespace BWICCompliance.UI.ViewModels;

/// <summary>
/// One selectable product in a list, backed by a shared list of selected product ids.
/// </summary>
public sealed class ProductChoice
{
    /// <summary>
    /// The list is shared with other choices and the caller, so selection state lives only there;
    /// this class keeps no copy of its own.
    /// </summary>
    private readonly IList<string> _selectedIds;

    public ProductChoice(Product product, IList<string> selectedIds)
    {
        Product = product ?? throw new ArgumentNullException(nameof(product));
        _selectedIds = selectedIds ?? throw new ArgumentNullException(nameof(selectedIds));
    }

    /// <summary>The product this choice stands for.</summary>
    public Product Product { get; }

    /// <summary>The text shown for the product.</summary>
    public string Label => Product.Name;

    /// <summary>True when the product's id is in the selected ids; setting it adds or removes the id.</summary>
    public bool IsSelected
    {
        get => _selectedIds.Contains(Product.Id);
        set
        {
            // Checking Contains first keeps each id in the list at most once, even when the same
            // choice is ticked twice.
            if (value && !_selectedIds.Contains(Product.Id))
            {
                _selectedIds.Add(Product.Id);
                return;
            }
            // Unticking removes one occurrence of the id; removing an id that is absent does
            // nothing.
            if (!value)
                _selectedIds.Remove(Product.Id);
        }
    }
}
