namespace BWICCompliance.UI.ViewModels;

/// <summary>
/// One entry of the Qualification Configuration window's problem panel.
/// </summary>
public sealed class ProblemViewModel
{
    public ProblemViewModel(Core.Services.ValidationProblem problem)
    {
        // Values are copied once here, so later changes to the problem are not shown.
        ArgumentNullException.ThrowIfNull(problem);
        IsError = problem.IsError;
        Message = problem.Message;
    }

    /// <summary>True when the problem is an error; false when it is a warning.</summary>
    public bool IsError { get; }

    /// <summary>The exact user-facing message the checker reported.</summary>
    public string Message { get; }

    /// <summary>The marker drawn before the message: ✕ for an error, ⚠ for a warning.</summary>
    public string Marker => IsError ? "✕" : "⚠";
}
