// A dialog that lists the names of the licensed features.
namespace Valdetra.Common.Views
{
    using System.Collections.Generic;
    using System.Windows;

    public partial class FeatureListView : Window
    {
        public FeatureListView(List<string> featureNames)
        {
            InitializeComponent();
            FeatureList.ItemsSource = featureNames;
        }
    }
}
