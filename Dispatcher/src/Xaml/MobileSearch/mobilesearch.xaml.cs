/*
 * Phone search page bound to the cached MobileSearchVM; after base initialization it marks the
 * Agreement panel as already agreed.
 */
using System;
using Dispatcher.Controls;
using Dispatcher.Controls.Inputs;

using Garvifen.Common.BusinessObjects;


namespace Dispatcher.Xaml.MobileSearch
{
    public partial class MobileSearch : PageWithAgreement
    {
        public MobileSearch()
        {
            InitializeComponent();
        }

        protected override void OnInitialized(EventArgs e)
        {
            DataContext = VariableCachedData.ModelFor<MobileSearchVM>();
            base.OnInitialized(e);
            Agreement.IsAgreed = true;
        }
    }
}
