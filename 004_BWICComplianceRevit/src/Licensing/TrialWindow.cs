/*
 * Builds, in code, a WPF dialog that collects a work email, a name and an optional company, then
 * asks the licence service to start a trial. The constructor stacks a heading, three labelled text
 * boxes made by Field, a privacy note, a status line and the Cancel and Start buttons. Nothing is
 * sent until OnStartClicked runs. It checks the email's shape, disables input through SetBusy,
 * awaits StartTrialAsync and stores the outcome in Result. A licensed outcome closes the dialog
 * with DialogResult true; any other outcome shows its message and re-enables the form for another
 * try.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using DalviRo.Licensing;

namespace BWICCompliance.Revit.Licensing;

/// <summary>
/// The in-product "start your trial" page.
///
/// This is the place an email address is collected, so it says plainly what the
/// address is for. Opening the window sends nothing; only the start button does.
/// </summary>
internal sealed class TrialWindow : Window
{
    /// <summary>
    /// The licence service is called in one place only, StartTrialAsync in OnStartClicked.
    /// </summary>
    private readonly RaldaLiaLicenseService _licence;

    private readonly TextBox _email;
    private readonly TextBox _name;
    private readonly TextBox _company;
    private readonly TextBlock _status;
    private readonly Button _start;
    private readonly Button _cancel;

    public TrialWindow(RaldaLiaLicenseService licence, string productDisplayName)
    {
        _licence = licence ?? throw new ArgumentNullException(nameof(licence));

        Title = "Syvonor — Free trial";
        Width = 460;
        SizeToContent = SizeToContent.Height;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;
        ResizeMode = ResizeMode.NoResize;
        ShowInTaskbar = false;

        var content = new StackPanel { Margin = new Thickness(20) };

        content.Children.Add(new TextBlock
        {
            Text = "Syvonor",
            FontSize = 18,
            FontWeight = FontWeights.Bold,
            Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(31, 59, 87)),
            Margin = new Thickness(0, 0, 0, 4),
        });
        content.Children.Add(new TextBlock
        {
            Text = "Start your 14-day free trial of " + productDisplayName,
            FontSize = 13,
            Margin = new Thickness(0, 0, 0, 2),
        });
        content.Children.Add(new TextBlock
        {
            Text = "Every feature is included. No payment details required.",
            FontSize = 11.5,
            Foreground = System.Windows.Media.Brushes.DimGray,
            Margin = new Thickness(0, 0, 0, 16),
        });

        _email = Field(content, "Work email:", first: true);
        _name = Field(content, "Your name:");
        _company = Field(content, "Company (optional):");

        content.Children.Add(new TextBlock
        {
            Text = "We use your email to send you the licence key and important product updates. You can ask us to delete it at any time: info@syvonor.example.",
            FontSize = 10.5,
            Foreground = System.Windows.Media.Brushes.Gray,
            TextWrapping = TextWrapping.Wrap,
            Margin = new Thickness(0, 10, 0, 0),
        });

        _status = new TextBlock
        {
            Margin = new Thickness(0, 12, 0, 0),
            TextWrapping = TextWrapping.Wrap,
            Foreground = System.Windows.Media.Brushes.DarkRed,
        };
        content.Children.Add(_status);

        _cancel = new Button
        {
            Content = "Cancel",
            Width = 80,
            Height = 28,
            Margin = new Thickness(0, 0, 8, 0),
            IsCancel = true,
        };
        // Setting DialogResult ends a modal dialog with false, and Result stays null because no
        // request was made.
        _cancel.Click += (_, __) => { DialogResult = false; Close(); };

        _start = new Button
        {
            Content = "Start free trial",
            Width = 120,
            Height = 28,
            IsDefault = true,
        };
        // Start is the default button, so pressing Enter in any field also submits the form.
        _start.Click += OnStartClicked;

        var buttons = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            HorizontalAlignment = System.Windows.HorizontalAlignment.Right,
            Margin = new Thickness(0, 16, 0, 0),
        };
        buttons.Children.Add(_cancel);
        buttons.Children.Add(_start);
        content.Children.Add(buttons);

        Content = content;
        // Focus is set on Loaded rather than in the constructor, because the text box cannot take
        // focus before it is part of a shown window.
        Loaded += (_, __) => _email.Focus();
    }

    /// <summary>
    /// The outcome, valid once this window has been closed.
    /// </summary>
    public TrialResult Result { get; private set; }

    /// <summary>
    /// Make this window modal to Revit rather than to the desktop.
    /// </summary>
    public void SetOwnerWindow(IntPtr ownerHandle)
    {
        // A zero handle is ignored, so the window then has no native owner.
        if (ownerHandle != IntPtr.Zero)
        {
            new WindowInteropHelper(this).Owner = ownerHandle;
        }
    }

    /// <summary>
    /// Adds a label and a text box to the parent and returns the box. Only the first label drops
    /// its 10-unit top gap, so the fields are spaced evenly below the intro text.
    /// </summary>
    private static TextBox Field(Panel parent, string label, bool first = false)
    {
        parent.Children.Add(new TextBlock
        {
            Text = label,
            Margin = new Thickness(0, first ? 0 : 10, 0, 4),
        });
        var box = new TextBox
        {
            Height = 28,
            VerticalContentAlignment = System.Windows.VerticalAlignment.Center,
            Padding = new Thickness(4, 0, 4, 0),
        };
        parent.Children.Add(box);
        return box;
    }

    private async void OnStartClicked(object sender, RoutedEventArgs e)
    {
        var email = _email.Text.Trim();
        if (email.Length < 5 || email.IndexOf('@') < 1 || email.IndexOf('.') < 0)
        {
            _status.Foreground = System.Windows.Media.Brushes.DarkRed;
            _status.Text = "Please enter a valid email address.";
            _email.Focus();
            return;
        }

        SetBusy(true);
        _status.Foreground = System.Windows.Media.Brushes.DimGray;
        _status.Text = "Starting your trial…";

        // ConfigureAwait(true) resumes on the window's thread, which the following lines need
        // because they set Result, DialogResult and the status controls.
        var result = await _licence.StartTrialAsync(
            email,
            _name.Text,
            _company.Text).ConfigureAwait(true);

        Result = result;

        if (result.IsLicensed)
        {
            DialogResult = true;
            Close();
            return;
        }

        _status.Foreground = System.Windows.Media.Brushes.DarkRed;
        _status.Text = result.Message;
        SetBusy(false);
    }

    private void SetBusy(bool busy)
    {
        _start.IsEnabled = !busy;
        _email.IsEnabled = !busy;
        _name.IsEnabled = !busy;
        _company.IsEnabled = !busy;
        // Cancel stays enabled while busy, so the user can close the window while the request is
        // still pending.
        _cancel.IsEnabled = true;
        Cursor = busy ? System.Windows.Input.Cursors.Wait : null;
    }
}
