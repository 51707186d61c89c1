// A plain stand-in for Revit's API (Autodesk.Revit.DB.DefinitionFile): only the members the add-in calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace Autodesk.Revit.DB;

/// <summary>
/// A shared-parameter file: groups of parameter definitions, kept in Revit's tab-separated text format
/// (*META / *GROUP / *PARAM header lines, then META, GROUP and PARAM rows). Every change is written back
/// to the file at once, as Revit does.
/// </summary>
public class DefinitionFile
{
    private static readonly (string Word, ForgeTypeId Spec)[] DataTypes =
    {
        ("TEXT", SpecTypeId.String.Text),
        ("LENGTH", SpecTypeId.Length),
        ("YESNO", SpecTypeId.Boolean.YesNo),
        ("NUMBER", SpecTypeId.Number),
        ("INTEGER", SpecTypeId.Integer),
    };

    private DefinitionFile(string path)
    {
        FilePath = path;
        Groups = new DefinitionGroups(this);
    }

    /// <summary>The groups in the file.</summary>
    public DefinitionGroups Groups { get; }

    /// <summary>Where the file is.</summary>
    internal string FilePath { get; }

    /// <summary>
    /// Reads the shared-parameter file at <paramref name="path"/>; null when no path is set or the file does
    /// not exist (as Revit's OpenSharedParameterFile answers). An empty file is an empty definition file.
    /// </summary>
    internal static DefinitionFile? Open(string? path)
    {
        if (string.IsNullOrWhiteSpace(path) || !File.Exists(path))
        {
            return null;
        }
        var file = new DefinitionFile(path);
        var groups = new Dictionary<int, DefinitionGroup>();
        var lineNumber = 0;
        foreach (var line in File.ReadAllLines(path))
        {
            lineNumber++;
            if (line.Length == 0 || line.StartsWith("#", StringComparison.Ordinal) || line.StartsWith("*", StringComparison.Ordinal))
            {
                continue;
            }
            var cells = line.Split('\t');
            switch (cells[0])
            {
                case "META":
                    break;
                case "GROUP" when cells.Length >= 3:
                    var id = int.Parse(cells[1], CultureInfo.InvariantCulture);
                    groups[id] = file.Groups.Add(id, cells[2]);
                    break;
                case "PARAM" when cells.Length >= 6:
                    var groupId = int.Parse(cells[5], CultureInfo.InvariantCulture);
                    if (!groups.TryGetValue(groupId, out var group))
                    {
                        throw new InvalidDataException($"{path}:{lineNumber}: parameter '{cells[2]}' is in group {groupId}, which the file does not declare.");
                    }
                    group.Definitions.Add(new ExternalDefinition(
                        cells[2],
                        SpecOf(cells[3]),
                        Guid.Parse(cells[1]),
                        cells.Length <= 6 || cells[6] != "0",
                        cells.Length > 7 ? cells[7] : string.Empty,
                        cells.Length <= 8 || cells[8] != "0"));
                    break;
                default:
                    throw new InvalidDataException($"{path}:{lineNumber}: this is not a line of a shared-parameter file.");
            }
        }
        return file;
    }

    /// <summary>Writes every group and definition back to the file.</summary>
    internal void Save()
    {
        var text = new StringBuilder();
        text.Append("# This is a Revit shared parameter file.\n");
        text.Append("# Do not edit manually.\n");
        text.Append("*META\tVERSION\tMINVERSION\n");
        text.Append("META\t2\t1\n");
        text.Append("*GROUP\tID\tNAME\n");
        foreach (var group in Groups.All)
        {
            text.Append("GROUP\t").Append(group.Id.ToString(CultureInfo.InvariantCulture)).Append('\t').Append(group.Name).Append('\n');
        }
        text.Append("*PARAM\tGUID\tNAME\tDATATYPE\tDATACATEGORY\tGROUP\tVISIBLE\tDESCRIPTION\tUSERMODIFIABLE\tHIDEWHENNOVALUE\n");
        foreach (var group in Groups.All)
        {
            foreach (var definition in group.Definitions.All)
            {
                text.Append("PARAM\t").Append(definition.Guid.ToString("D")).Append('\t').Append(definition.Name).Append('\t')
                    .Append(WordOf(definition.GetDataType())).Append("\t\t")
                    .Append(group.Id.ToString(CultureInfo.InvariantCulture)).Append('\t')
                    .Append(definition.Visible ? '1' : '0').Append('\t')
                    .Append(definition.Description.Replace('\t', ' ').Replace('\n', ' ')).Append('\t')
                    .Append(definition.UserModifiable ? '1' : '0').Append("\t0\n");
            }
        }
        File.WriteAllText(FilePath, text.ToString(), Encoding.UTF8);
    }

    private static ForgeTypeId SpecOf(string word)
    {
        foreach (var (known, spec) in DataTypes)
        {
            if (string.Equals(known, word, StringComparison.OrdinalIgnoreCase))
            {
                return spec;
            }
        }
        throw new InvalidDataException($"'{word}' is not a shared-parameter data type this stand-in knows (TEXT, LENGTH, YESNO, NUMBER, INTEGER).");
    }

    private static string WordOf(ForgeTypeId spec)
    {
        foreach (var (word, known) in DataTypes)
        {
            if (known == spec)
            {
                return word;
            }
        }
        throw new ArgumentException($"The data type '{spec}' cannot be written to a shared-parameter file here.");
    }
}
