/*
 * WPF user control code-behind; its constructor just loads the XAML-defined layout.
 */
using System.Windows.Controls;

namespace BWICCompliance.UI.Views;

public partial class AssessmentHistoryView : UserControl {
  public AssessmentHistoryView() {
    InitializeComponent();
  }
}
