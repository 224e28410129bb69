// Plays the ERP host's part for the add-on: a connected user, the add-on's start-up calls with
// default parameters, the add-on's settings page, and a partner screen with the add-on's tabs.
using DevExpress.XtraTab;
using Rennovel.Framework.API.Extensions.Interfaces.Parameters;
using Rennovel.Framework.API.Extensions.ViewModels;
using Rennovel.Framework.Business;
using Rennovel.Framework.Commons.XPO;
using Rennovel.Framework.Controls;
using Rennovel.Framework.Interfaces.Enums;
using Rennovel.Framework.Models.Entities;
using Rennovel.Gescom.Evledor;
using Rennovel.Gescom.Evledor.Controls;
using Rennovel.Gescom.Evledor.Models.Extensions;
using Rennovel.Gescom.Evledor.ViewModels.Extensions;
using Rennovel.Gescom.Evledor.Views.Extensions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace EvledorHost
{
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            // The default company paths are C:\...; off Windows they are relative names, so they
            // are made inside this folder.
            string workDir = Path.Combine(Path.GetTempPath(), "EvledorHost");
            Directory.CreateDirectory(workDir);
            Directory.SetCurrentDirectory(workDir);
            Application.EnableVisualStyles();

            PUnitOfWork session = new PUnitOfWork();
            AppGescom.ConnectedUser = new User(session);
            Partner partner = new Partner(session) { Code = "C0001", Type = EPartnerType.Customer };
            session.CommitChanges();

            Evledor addOn = new Evledor();
            using (PUnitOfWork uow = new PUnitOfWork())
            {
                addOn.Initialize(uow);
                addOn.SetDefaultValueToParameters(new ParameterExtension());
                addOn.SetDefaultValueToUserParameters((IParameterExtension)addOn.GetExtensionParameterObject(), uow);
                uow.CommitChanges();
            }
            addOn.Start();

            // A template as the company would keep one in its templates folder.
            string templatePath = Evledor.ParametersExtensions.CompanyParameter.TemplatePath;
            Directory.CreateDirectory(templatePath);
            File.WriteAllText(Path.Combine(templatePath, "Devis.txt"), "Devis\r\n");

            SettingsScreen(addOn).Show();
            Application.Run(PartnerScreen(partner));
            addOn.Stop();
        }

        private static Form SettingsScreen(Evledor addOn)
        {
            ParameterControl page = new ParameterControl { Dock = DockStyle.Fill };
            page.SetDataSource(addOn.GetExtensionParameterObject());
            Form form = new Form { Text = "Paramètres - " + page.ParameterName, ClientSize = page.Size };
            form.Controls.Add(page);
            return form;
        }

        /// <summary>
        /// The host's partner screen: its own contact tab, and each extension tab placed before
        /// the tab it names.
        /// </summary>
        private static Form PartnerScreen(Partner partner)
        {
            PartnerViewModelExtension vm = PartnerViewModelExtension.Create();
            vm.EntityExtension = new PartnerExtension { Entity = partner };
            vm.ViewModel = new SingleViewModel<Partner> { Entity = partner };
            vm.OnAfterEntityLoaded();
            PartnerEditViewExtension view = new PartnerEditViewExtension(vm, vm.MvvmContext);

            XtraTabControl tabControl = new XtraTabControl { Dock = DockStyle.Fill };
            XtraTabPage contactTab = new XtraTabPage { Name = view.TabCoordonnesName, Text = "Coordonnées" };
            contactTab.Controls.Add(new Label { Text = "Code : " + partner.Code, AutoSize = true });
            tabControl.TabPages.Add(contactTab);
            List<object> tabs = new List<object>();
            view.CreateTabs(tabs);
            foreach (PXtraTabPage page in tabs)
            {
                int before = tabControl.TabPages.IndexOfKey(page.BeforeTabName);
                if (before < 0)
                    tabControl.TabPages.Add(page);
                else
                    tabControl.TabPages.Insert(before, page);
            }
            tabControl.SelectedTab = contactTab;

            Form form = new Form { Text = "Partenaire " + partner.Code, Width = 1100, Height = 700 };
            form.Controls.Add(tabControl);
            form.Shown += (s, e) =>
            {
                view.OnShown();
                // Opens the add-on's tab, as the user would by clicking it.
                tabControl.SelectedTab = tabControl.TabPages["CFM"];
            };
            return form;
        }
    }
}
