using System.Windows.Controls;

namespace BWICCompliance.UI.Views;

/// <summary>The project settings sheet.</summary>
public partial class ProjectSettingsView : UserControl
{
   /// <summary>Builds it.</summary>
   public ProjectSettingsView()
   {
      // Layout and bindings come entirely from the markup loaded here.
      InitializeComponent();
   }
}
