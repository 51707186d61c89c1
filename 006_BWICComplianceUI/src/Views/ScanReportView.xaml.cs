using System.Windows.Controls;

namespace BWICCompliance.UI.Views;

/// <summary>The scan report sheet.</summary>
public partial class ScanReportView : UserControl
{
   /// <summary>Builds it.</summary>
   public ScanReportView()
   {
      // Everything this sheet shows is declared in its markup.
      InitializeComponent();
   }
}
