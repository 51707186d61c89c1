// A plain stand-in for Revit's API (Autodesk.Revit.UI.TaskDialog): only the members the add-in calls.
using System;
using System.Collections.Generic;
using System.Text;

namespace Autodesk.Revit.UI;

/// <summary>
/// Revit's message dialog. Here nobody can answer it: <see cref="Show()"/> prints the dialog to standard output and
/// answers as if the user closed it without choosing: <see cref="TaskDialogResult.Close"/> when the dialog shows a
/// Close button (it does when it has no other button and no command link, as in Revit), otherwise
/// <see cref="TaskDialogResult.Cancel"/>.
/// </summary>
public class TaskDialog
{
    private readonly List<(TaskDialogCommandLinkId Id, string Text, string SupportingText)> _links = new();

    /// <summary>A dialog whose window is titled <paramref name="title"/>.</summary>
    public TaskDialog(string title)
    {
        Title = title ?? string.Empty;
    }

    /// <summary>The window title.</summary>
    public string Title { get; }

    /// <summary>The large line at the top.</summary>
    public string MainInstruction { get; set; } = string.Empty;

    /// <summary>The text under the instruction.</summary>
    public string MainContent { get; set; } = string.Empty;

    /// <summary>The text shown when the user expands the details.</summary>
    public string ExpandedContent { get; set; } = string.Empty;

    /// <summary>The line at the bottom.</summary>
    public string FooterText { get; set; } = string.Empty;

    /// <summary>The standard buttons shown.</summary>
    public TaskDialogCommonButtons CommonButtons { get; set; }

    /// <summary>The button that has the focus when the dialog opens.</summary>
    public TaskDialogResult DefaultButton { get; set; }

    /// <summary>Adds a command link captioned <paramref name="mainInstruction"/>.</summary>
    public void AddCommandLink(TaskDialogCommandLinkId id, string mainInstruction) =>
        AddCommandLink(id, mainInstruction, string.Empty);

    /// <summary>Adds a command link captioned <paramref name="mainInstruction"/>, with <paramref name="supportingText"/> under it.</summary>
    public void AddCommandLink(TaskDialogCommandLinkId id, string mainInstruction, string supportingText)
    {
        if (string.IsNullOrEmpty(mainInstruction))
        {
            throw new ArgumentException("A command link needs a caption.", nameof(mainInstruction));
        }
        _links.RemoveAll(link => link.Id == id);
        _links.Add((id, mainInstruction, supportingText ?? string.Empty));
    }

    /// <summary>Shows a dialog titled <paramref name="title"/> with <paramref name="mainInstruction"/> and a Close button.</summary>
    public static TaskDialogResult Show(string title, string mainInstruction) =>
        new TaskDialog(title) { MainInstruction = mainInstruction }.Show();

    /// <summary>Prints the dialog to standard output and answers as if the user closed it.</summary>
    public TaskDialogResult Show()
    {
        var showsClose = (CommonButtons & TaskDialogCommonButtons.Close) != 0
                         || (CommonButtons == TaskDialogCommonButtons.None && _links.Count == 0);
        var answer = showsClose ? TaskDialogResult.Close : TaskDialogResult.Cancel;

        var text = new StringBuilder();
        text.Append("[TaskDialog] ").Append(Title).AppendLine();
        AppendSection(text, MainInstruction);
        AppendSection(text, MainContent);
        foreach (var link in _links)
        {
            text.Append("  > ").Append(link.Text);
            if (link.SupportingText.Length > 0)
            {
                text.Append(" (").Append(link.SupportingText).Append(')');
            }
            text.AppendLine();
        }
        if (!string.IsNullOrEmpty(ExpandedContent))
        {
            text.AppendLine("  Details:");
            AppendSection(text, ExpandedContent);
        }
        AppendSection(text, FooterText);
        text.Append("  -> ").Append(answer).AppendLine(" (closed: nobody is here to choose)");
        Console.Out.Write(text.ToString());
        return answer;
    }

    private static void AppendSection(StringBuilder text, string section)
    {
        if (string.IsNullOrEmpty(section))
        {
            return;
        }
        foreach (var line in section.Replace("\r\n", "\n").Split('\n'))
        {
            text.Append("  ").Append(line).AppendLine();
        }
    }
}
