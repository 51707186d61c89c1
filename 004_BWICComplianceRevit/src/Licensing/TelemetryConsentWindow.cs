using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using BWICCompliance.Core.Model.Telemetry;
using BWICCompliance.Core.Ports.Data;

namespace BWICCompliance.Revit.Licensing;

/// <summary>
/// The ask: Syvonor may send usage and diagnostics signals, and a person may
/// say no to either without giving anything up. Shown at most once per notice
/// version; the answers can be changed afterwards from Help.
/// </summary>
internal sealed class TelemetryConsentWindow : Window
{
    /// <summary>The version of this ask. Changing the wording raises this and the user is asked again.</summary>
    public const string NoticeVersion = "2026-10";

    private readonly CheckBox _usage;
    private readonly CheckBox _diagnostics;

    public TelemetryConsentWindow(string productDisplayName, TelemetryConsent current)
    {
        // The current consent seeds the boxes, so it is required.
        if (current == null) throw new ArgumentNullException(nameof(current));

        Title = "Syvonor — Usage data";
        Width = 560;
        SizeToContent = SizeToContent.Height;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;
        ResizeMode = ResizeMode.NoResize;
        ShowInTaskbar = false;

        var panel = new StackPanel { Margin = new Thickness(24) };

        panel.Children.Add(new TextBlock
        {
            Text = "Syvonor",
            FontSize = 18,
            FontWeight = FontWeights.Bold,
            Foreground = new SolidColorBrush(Color.FromRgb(0x1f, 0x3b, 0x57)),
            Margin = new Thickness(0, 0, 0, 2),
        });
        panel.Children.Add(new TextBlock
        {
            Text = productDisplayName + " can send us two things, and neither is about your models.",
            FontSize = 13,
            TextWrapping = TextWrapping.Wrap,
            Margin = new Thickness(0, 0, 0, 16),
        });

        // Both boxes start from the stored answer, so reopening from Help shows the last choice.
        _usage = Switch(
            panel,
            "Which commands I use",
            "The name of the button pressed, whether it succeeded, your Revit version and the plug-in version. It tells us what is worth improving, and when we can stop supporting a version of Revit.",
            current.UsageAllowed);

        _diagnostics = Switch(
            panel,
            "When something goes wrong",
            "The type of error and the place in our code where it happened. It is what lets us fix a fault before you have to write and report it.",
            current.DiagnosticsAllowed);

        var note = new TextBlock
        {
            TextWrapping = TextWrapping.Wrap,
            Margin = new Thickness(0, 12, 0, 0),
            Foreground = new SolidColorBrush(Color.FromRgb(0x44, 0x44, 0x44)),
        };
        note.Inlines.Add(new System.Windows.Documents.Run("We never receive "));
        note.Inlines.Add(new System.Windows.Documents.Bold(new System.Windows.Documents.Run("file or project names, paths, family, type, parameter or level names, email addresses, your machine name or your own name")));
        note.Inlines.Add(new System.Windows.Documents.Run(". Everything that is sent passes through a filter that removes them, and anything that does not come out clean is not sent at all. Your computer is identified by a code that cannot be traced back to a person."));
        panel.Children.Add(note);

        panel.Children.Add(new TextBlock
        {
            Text = "You can change your mind at any time: open Help and press Usage and diagnostic data.",
            TextWrapping = TextWrapping.Wrap,
            Margin = new Thickness(0, 10, 0, 18),
            Foreground = new SolidColorBrush(Color.FromRgb(0x66, 0x66, 0x66)),
        });

        // The button that refuses is as plain to find as the one that agrees.
        var row = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };

        // This sits left of the agree button and is given a larger MinWidth.
        var offButton = new Button
        {
            Content = "Do not send anything",
            Padding = new Thickness(14, 6, 14, 6),
            Margin = new Thickness(0, 0, 8, 0),
            MinWidth = 150,
        };
        // Both boxes are cleared before closing, so Chosen is all off whatever was ticked.
        offButton.Click += (_, __) =>
        {
            _usage.IsChecked = false;
            _diagnostics.IsChecked = false;
            DialogResult = true;
        };

        // IsDefault lets Enter press this button.
        var onButton = new Button
        {
            Content = "That's fine",
            Padding = new Thickness(14, 6, 14, 6),
            MinWidth = 110,
            IsDefault = true,
        };
        // The boxes are kept as they are, so "That's fine" saves what is ticked, not necessarily
        // both on.
        onButton.Click += (_, __) => { DialogResult = true; };

        row.Children.Add(offButton);
        row.Children.Add(onButton);
        panel.Children.Add(row);

        Content = panel;
    }

    /// <summary>What the person chose.</summary>
    public TelemetryConsent Chosen =>
        new TelemetryConsent(_usage.IsChecked == true, _diagnostics.IsChecked == true);

    /// <summary>Parents this window to Revit's main window, so it does not open behind it.</summary>
    public void SetOwnerWindow(IntPtr ownerHandle)
    {
        // With a zero handle no owner is set, and CenterOwner then has nothing to centre on.
        if (ownerHandle == IntPtr.Zero) return;
        new System.Windows.Interop.WindowInteropHelper(this).Owner = ownerHandle;
    }

    /// <summary>
    /// Asks, at most once, for this notice version. Safe to call on every
    /// startup: a user already asked is not asked again, and a storage
    /// failure never delays Revit.
    /// </summary>
    public static bool ShowIfNeeded(ITelemetryConsentStore store, string productDisplayName, IntPtr ownerHandle = default)
    {
        if (store == null) return false;

        try
        {
            // Only an exact match with NoticeVersion skips the ask. Null or any older string asks
            // again.
            if (store.AcceptedVersion() == NoticeVersion) return false;
        }
        catch
        {
            // If the stored version cannot be read, no dialog is shown.
            return false;
        }

        return Show(store, productDisplayName, ownerHandle);
    }

    /// <summary>Asks now and saves the answer. Used from Help, and by <see cref="ShowIfNeeded"/>.</summary>
    public static bool Show(ITelemetryConsentStore store, string productDisplayName, IntPtr ownerHandle = default)
    {
        if (store == null) return false;

        try
        {
            // Load runs inside the try, so a failure there also returns false and nothing is
            // saved.
            var window = new TelemetryConsentWindow(productDisplayName, store.Load());
            window.SetOwnerWindow(ownerHandle);
            // ShowDialog's result is ignored. Closing from the title bar still saves Chosen with
            // the boxes as they stand.
            window.ShowDialog();
            // Saving with NoticeVersion is what stops ShowIfNeeded asking again for this version.
            store.Save(window.Chosen, NoticeVersion, DateTimeOffset.UtcNow);
            return true;
        }
        catch
        {
            // No dialog is not a reason to hold Revit open.
            return false;
        }
    }

    /// <summary>
    /// The box and its detail text are added to the parent in turn, so the order of the calls sets
    /// the order on screen.
    /// </summary>
    private static CheckBox Switch(Panel parent, string title, string detail, bool on)
    {
        var check = new CheckBox
        {
            IsChecked = on,
            Margin = new Thickness(0, 0, 0, 2),
            Content = new TextBlock
            {
                Text = title,
                FontWeight = FontWeights.SemiBold,
            },
        };
        parent.Children.Add(check);

        // The left margin of 22 indents the detail under the box's label.
        parent.Children.Add(new TextBlock
        {
            Text = detail,
            TextWrapping = TextWrapping.Wrap,
            Margin = new Thickness(22, 0, 0, 12),
            Foreground = new SolidColorBrush(Color.FromRgb(0x55, 0x55, 0x55)),
        });

        return check;
    }
}
