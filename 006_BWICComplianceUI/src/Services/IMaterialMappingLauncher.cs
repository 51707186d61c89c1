using System.Threading.Tasks;

namespace BWICCompliance.UI.Services;

/// <summary>
/// Starts Map Materials from the library, for the model that is open.
/// </summary>
public interface IMaterialMappingLauncher
{
    /// <summary>
    /// Runs Map Materials to its end. Resolves to how many mappings were saved.
    /// </summary>
    /// <exception cref="System.InvalidOperationException">
    /// No model is open, or nothing could be read from it; the message is for the user.
    /// </exception>
    Task<int> MapMaterialsAsync();
}
