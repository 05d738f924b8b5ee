/*
 * Sets the view model as DataContext before InitializeComponent, so the XAML bindings resolve
 * against it.
 */
using System.Windows.Controls;
using Microsoft.Practices.Composite.Presentation.Commands;

namespace Prism.Modules.File
{
    public partial class MainView : UserControl
    {
        public MainView(IMainViewModel model)
        {
            DataContext = model;
            InitializeComponent();
        }
    }
}
