using System.Windows.Controls;

namespace BWICCompliance.UI.Views;

/// <summary>The Tested Details library sheet.</summary>
public partial class TestedDetailsLibraryView : UserControl
{
   /// <summary>Builds it.</summary>
   public TestedDetailsLibraryView()
   {
      // Contents and bindings live in the markup this call loads.
      InitializeComponent();
   }
}
