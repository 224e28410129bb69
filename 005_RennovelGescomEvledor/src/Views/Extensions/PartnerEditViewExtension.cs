/*
 * Adds a customer file manager tab to the partner edit view and wires it to the partner view
 * model. CreateTabs builds the tab, binds the control's folder path to the view model's and hands
 * over the template list. For an unsaved partner, it keeps the tab disabled until EntitySaved
 * fires. OnShown then hooks tab changes so the control loads its preferences when its tab is
 * selected, and it relies on CreateTabs having set tabPage.
 */
using DevExpress.XtraTab;
using Rennovel.Framework.Controls;
using Rennovel.Gescom.Evledor.ViewModels.Extensions;
using Rennovel.Framework.API.Extensions.Interfaces;
using Rennovel.Framework.API.Extensions.Views;
using Rennovel.Gescom.Evledor.Controls;
using Rennovel.Framework.Models.Entities;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using DevExpress.Utils.MVVM;


namespace Rennovel.Gescom.Evledor.Views.Extensions
{
    public class PartnerEditViewExtension : PartnerEditViewExtension<PartnerViewModelExtension>, IPartnerExtension
    {
        private CustomerFileManager customerFileManagerTab;
        private PXtraTabPage tabPage;
        public PartnerEditViewExtension() : base()
        {
            Init();
        }
        public PartnerEditViewExtension(PartnerViewModelExtension vm, MVVMContext context) : base(vm, context)
        {
            Init();
        }
        public override void CreateTabs(List<object> tabs)
        {
            tabPage = new PXtraTabPage();
            tabPage.Name = "CFM";
            tabPage.Text = "CFM";
            // Places the new tab ahead of the tab named by TabCoordonnesName. The page is added
            // even when no partner is available, and it then stays empty.
            tabPage.BeforeTabName = TabCoordonnesName;
            tabs.Add(tabPage);
            
            Partner partner = ViewModelExtension.EntityExtension.Entity as Partner;
            if (partner is not null)
            {
                customerFileManagerTab = new CustomerFileManager(partner, ViewModelExtension);
                customerFileManagerTab.Dock = DockStyle.Fill;

                // Keeps the control's PartnerDirPath in step with the view model's, so the folder
                // worked out after a new partner is saved reaches the control.
                ViewModelExtension.MvvmContext.SetBinding(customerFileManagerTab,
                        x => x.PartnerDirPath,
                        x => x.PartnerDirPath);
                if (partner.Session.IsNewObject(partner))
                {
                    tabPage.PageEnabled = false;
                    ViewModelExtension.EntitySaved += ViewModelExtension_EntitySaved;
                }

                LoadTemplates();
                tabPage.Controls.Add(customerFileManagerTab);
            }
            base.CreateTabs(tabs);
        }
        public override void OnShown()
        {
            base.OnShown();
            tabPage.TabControl.SelectedPageChanged += TabControl_SelectedPageChanged;
            
        }
        private void Init()
        {
        }
        private void LoadTemplates()
        {
            // Skipped when there are no templates, so the control is never called with an empty
            // list.
            if (ViewModelExtension.FilesInfos is not null && ViewModelExtension.FilesInfos.Count > 0)
            {
                customerFileManagerTab.OnTemplatesLoaded(ViewModelExtension.FilesInfos);
            }
        }
        private void TabControl_SelectedPageChanged(object sender, TabPageChangedEventArgs e)
        {
            // Matches the Name given in CreateTabs. The null check covers the case where no
            // partner was available.
            if (e.Page.Name == "CFM" && customerFileManagerTab is not null)
            {
                customerFileManagerTab.InitPreferences();
            }
        }
        private void ViewModelExtension_EntitySaved(object sender, EventArgs e)
        {
            tabPage.PageEnabled = true;
        }
    }
}
