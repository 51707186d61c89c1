using System;
using System.Collections.Generic;
using System.Globalization;
using BWICCompliance.Core.Model.Library;
using BWICCompliance.Core.Model.Values;
using CommunityToolkit.Mvvm.ComponentModel;

namespace BWICCompliance.UI.ViewModels;

/// <summary>
/// One service a tested detail was tested with, as the editor shows it: its type, material, shape
/// and the size range it covers.
/// </summary>
/// <remarks>
/// A row read from a stored record keeps that record's service, so what the editor does not show
/// (insulation, wall thickness, separation, notes) is carried through unchanged.
/// </remarks>
public sealed partial class TestedServiceRow : ObservableObject
{
    private readonly ServiceSpec? _original;

    [ObservableProperty]
    private ServiceType _serviceType;

    [ObservableProperty]
    private ServiceMaterial _material;

    [ObservableProperty]
    private ServiceFormFactor _formFactor;

    /// <summary>The document's own words for the material, where the material alone does not carry them.</summary>
    [ObservableProperty]
    private string _materialDetail = string.Empty;

    /// <summary>The smallest size covered, in millimetres, as typed; blank when the document states none.</summary>
    [ObservableProperty]
    private string _minimumSize = string.Empty;

    /// <summary>The largest size covered, in millimetres, as typed; blank when the document states none.</summary>
    [ObservableProperty]
    private string _maximumSize = string.Empty;

    /// <summary>A new, empty service.</summary>
    public TestedServiceRow()
    {
    }

    /// <summary>A service read from a stored record.</summary>
    public TestedServiceRow(ServiceSpec original)
    {
        _original = original ?? throw new ArgumentNullException(nameof(original));
        _serviceType = original.ServiceType;
        _material = original.Material;
        _formFactor = original.FormFactor;
        _materialDetail = original.MaterialDetail ?? string.Empty;
        BoundedSpec size = SizeOf(original);
        _minimumSize = Format(size.Minimum);
        _maximumSize = Format(size.Maximum);
    }

    /// <summary>Every service type, for the pick list.</summary>
    public IReadOnlyList<EnumChoice> ServiceTypes { get; } = EnumChoice.Sorted(Every<ServiceType>(), ServiceType.Unknown);

    /// <summary>Every service material, for the pick list.</summary>
    public IReadOnlyList<EnumChoice> Materials { get; } = EnumChoice.Sorted(Every<ServiceMaterial>(), ServiceMaterial.Unknown);

    /// <summary>Every cross-section, for the pick list.</summary>
    public IReadOnlyList<EnumChoice> FormFactors { get; } = EnumChoice.Sorted(Every<ServiceFormFactor>(), ServiceFormFactor.Unknown);

    /// <summary>
    /// The service as the record states it. The size is the outside diameter of a round service and
    /// the width of any other; the dimension not shown is kept as the stored service had it.
    /// </summary>
    /// <param name="id">The id the service gets when it is new, or when the stored ids are not kept.</param>
    /// <param name="keepIds">Whether a stored service keeps its id and its insulation rules' ids (an edit).</param>
    /// <param name="problem">Why the size could not be read, or null.</param>
    public ServiceSpec ToSpec(string id, bool keepIds, out string? problem)
    {
        problem = null;
        double? minimum = Parse(MinimumSize, "smallest size", ref problem);
        double? maximum = Parse(MaximumSize, "largest size", ref problem);
        var size = BoundedSpec.Create(minimum, maximum);
        bool round = FormFactor == ServiceFormFactor.Circular;

        ServiceSpec? original = _original;
        return new ServiceSpec(
            (keepIds ? original?.Id : null) ?? id,
            ServiceType,
            Material,
            FormFactor,
            round ? size : original?.OuterDiameterMillimetres ?? BoundedSpec.Unbounded,
            round ? original?.WidthMillimetres ?? BoundedSpec.Unbounded : size,
            original?.HeightMillimetres ?? BoundedSpec.Unbounded,
            original?.WallThicknessMillimetres ?? BoundedSpec.Unbounded,
            original?.MaxServicesPerOpening,
            keepIds ? original?.Insulation : original?.Insulation?.Select((rule, index) =>
                rule.WithId(id + "-insulation-" + (index + 1).ToString(CultureInfo.InvariantCulture))).ToList(),
            string.IsNullOrWhiteSpace(MaterialDetail) ? null : MaterialDetail.Trim(),
            original?.Notes,
            original?.ServiceSeparationMillimetres ?? BoundedSpec.Unbounded);
    }

    /// <summary>The size the editor shows for a stored service: its diameter when round, else its width.</summary>
    private static BoundedSpec SizeOf(ServiceSpec service)
        => service.FormFactor == ServiceFormFactor.Circular ? service.OuterDiameterMillimetres : service.WidthMillimetres;

    private static double? Parse(string text, string what, ref string? problem)
    {
        if (string.IsNullOrWhiteSpace(text))
        {
            return null;
        }

        if (double.TryParse(text.Trim(), NumberStyles.Float, CultureInfo.CurrentCulture, out double value)
            || double.TryParse(text.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out value))
        {
            return value;
        }

        problem ??= "The " + what + " '" + text.Trim() + "' is not a number of millimetres.";
        return null;
    }

    private static string Format(double? value)
        => value.HasValue ? value.Value.ToString("0.###", CultureInfo.CurrentCulture) : string.Empty;

    private static IEnumerable<TEnum> Every<TEnum>()
        where TEnum : struct, Enum
        => (TEnum[])Enum.GetValues(typeof(TEnum));
}
