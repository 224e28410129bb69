/*
 * Tests of the Evledor add-on's partner-folder features: the default company paths and per-user
 * preferences, the partner folder derived from the partner's type and code, the settings page
 * bound to the three paths, and the CFM tab of the partner screen. Tests that build forms or
 * controls run their body through Host.OnUiThread, and the others call the add-on directly.
 * Persistence goes through PUnitOfWork units that the test commits itself. XpoTool.UserParamExists
 * then shows whether a preference row is stored for the connected user, which tells apart a value
 * only held in memory from one written to the database.
 */
using DevExpress.XtraTab;
using RenneBex;
using Rennovel.Framework.Business;
using Rennovel.Framework.Business.XPO;
using Rennovel.Framework.Commons.XPO;
using Rennovel.Framework.Controls;
using Rennovel.Framework.Interfaces.Enums;
using Rennovel.Framework.Models.Entities;
using Rennovel.Gescom.Evledor.Controls;
using Rennovel.Gescom.Evledor.Helpers;
using Rennovel.Gescom.Evledor.Models.Extensions;
using Rennovel.Gescom.Evledor.ViewModels.Extensions;
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Evledor.Tests
{
    public class EvledorTests
    {
        /// <summary>
        /// The three per-user preferences. Tests check with Assert.All or DoesNotContain whether a
        /// stored row exists for each of them.
        /// </summary>
        private static readonly string[] UserParameterNames = { "SplitterPosition", "PreviewActivated", "ViewState" };

        [Fact]
        public void CompanyPathDefaultsFillOnlyTheEmptyPaths()
        {
            ParameterExtension parameters = new ParameterExtension();
            // A path that is already set must survive. TemplatePath is set to the empty string, to
            // check that "" counts as unset, just like a path never assigned
            // (SupplierRootDirPath).
            parameters.CompanyParameter.CustomerRootDirPath = @"D:\clients";
            parameters.CompanyParameter.TemplatePath = "";

            // The call fills in defaults and also registers this object as the one the add-on
            // hands back later.
            Host.AddOn.SetDefaultValueToParameters(parameters);

            Assert.Same(parameters, Host.AddOn.GetExtensionParameterObject());
            Assert.Equal(@"D:\clients", parameters.CompanyParameter.CustomerRootDirPath);
            // The template default stays under C:\customers even though the customer root was set
            // to D:\clients, so this default does not follow the chosen customer root.
            Assert.Equal(@"C:\customers\!templates", parameters.CompanyParameter.TemplatePath);
            Assert.Equal(@"C:\suppliers", parameters.CompanyParameter.SupplierRootDirPath);
        }

        [Fact]
        public void UserDefaultsAreWrittenOnlyWhereTheUserHasNone()
        {
            // The company root folder is not needed here, so it is discarded.
            ParameterExtension parameters = Host.NewCompany(out _);
            // The user already has a splitter position, loaded by the host.
            using (PUnitOfWork uow = new PUnitOfWork())
            {
                // A stored row for the splitter position, written and committed before the
                // defaults run.
                ParametersHelpers.Instance.SetUserParameter(250f, uow, "SplitterPosition");
                uow.CommitChanges();
            }
            // Mirrors in memory what the host would have loaded for this stored row.
            parameters.UserParameter.SplitterPosition = 250;

            using (PUnitOfWork uow = new PUnitOfWork())
            {
                // The defaults run in their own unit of work. Their rows are only stored once it
                // is committed.
                Host.AddOn.SetDefaultValueToUserParameters(parameters, uow);
                uow.CommitChanges();
            }

            // The existing 250 is kept. Only the two preferences the user lacked get their
            // defaults: true and Docked.
            Assert.Equal(250f, parameters.UserParameter.SplitterPosition);
            Assert.True(parameters.UserParameter.PreviewActivated);
            Assert.Equal(ViewState.Docked, parameters.UserParameter.ViewState);
            // All three rows exist afterwards: the one written above plus the two written by the
            // defaults.
            Assert.All(UserParameterNames, name => Assert.True(XpoTool.Instance.UserParamExists(name, AppGescom.ConnectedUser.Oid)));
        }

        [Fact]
        public void PartnerFolderFollowsThePartnerTypeAndTemplatesSkipHiddenFiles()
        {
            ParameterExtension parameters = Host.NewCompany(out string root);
            string templates = parameters.CompanyParameter.TemplatePath;
            // The template folder holds one visible file and one hidden lock file, which the
            // listing must leave out.
            Directory.CreateDirectory(templates);
            File.WriteAllText(Path.Combine(templates, "Devis.txt"), "");
            string hidden = Path.Combine(templates, ".~lock.Devis.txt#");
            File.WriteAllText(hidden, "");
            File.SetAttributes(hidden, FileAttributes.Hidden);

            PartnerViewModelExtension supplier = Host.LoadPartner(Host.NewPartner("F01", EPartnerType.Supplier, true));
            PartnerViewModelExtension customer = Host.LoadPartner(Host.NewPartner("C01", EPartnerType.Customer, true));

            // The folder sits under the root of the partner's type, named after the code, and
            // loading the partner creates it.
            Assert.Equal(Path.Combine(root, "suppliers", "F01"), supplier.PartnerDirPath);
            Assert.True(Directory.Exists(supplier.PartnerDirPath));
            Assert.Equal(Path.Combine(root, "customers", "C01"), customer.PartnerDirPath);
            Assert.True(Directory.Exists(customer.PartnerDirPath));
            // Only the visible template is listed. The hidden lock file is dropped.
            Assert.Equal(new[] { "Devis.txt" }, customer.FilesInfos.Select(f => f.Name));
            // A partner without a code gets no folder, rather than the root of all customers.
            Assert.Null(Host.LoadPartner(Host.NewPartner("", EPartnerType.Customer, true)).PartnerDirPath);
        }

        [Fact]
        public void CfmTabOfANewPartnerIsEnabledOnceItIsSaved()
        {
            Host.OnUiThread(() =>
            {
                // The root folder is used to check where the template copy lands.
                ParameterExtension parameters = Host.NewCompany(out string root);
                Directory.CreateDirectory(parameters.CompanyParameter.TemplatePath);
                File.WriteAllText(Path.Combine(parameters.CompanyParameter.TemplatePath, "Devis.txt"), "");
                // A new customer with no code yet. Its CFM tab has no folder to show.
                Partner partner = Host.NewPartner("", EPartnerType.Customer, false);
                PartnerViewModelExtension vm = Host.LoadPartner(partner);
                using (Form form = Host.OpenPartnerScreen(vm, out XtraTabControl tabs))
                {
                    XtraTabPage cfm = (XtraTabPage)tabs.TabPages["CFM"];
                    // Disabled while the partner has no code.
                    Assert.False(cfm.PageEnabled);

                    // The code is typed on the screen, then the partner is saved.
                    partner.Code = "N01";
                    ((PUnitOfWork)partner.Session).CommitChanges();
                    // The order matters: the code is set, the session is committed, and only then
                    // is the view model told of the save, which is what enables the tab.
                    vm.OnEntitySaved();

                    Assert.True(cfm.PageEnabled);
                    tabs.SelectedTab = cfm;
                    ShellListView list = Host.Find<ShellListView>(form);
                    ((ToolStripDropDownButton)Host.Find<ToolStrip>(form).Items["btnTemplates"]).DropDownItems[0].PerformClick();
                    Assert.True(File.Exists(Path.Combine(root, "customers", "N01", "Devis.txt")));
                    // The list may show the copied file only later, so the test polls it instead
                    // of reading it at once.
                    Assert.True(Host.WaitFor(() => list.Items.Cast<ListViewItem>().Any(i => i.Text.StartsWith("Devis"))));
                }
            });
        }

        [Fact]
        public void SettingsPageEditsTheThreePaths()
        {
            Host.OnUiThread(() =>
            {
                ParameterExtension parameters = Host.NewCompany(out string root);
                // The page is bound to the same parameters object it edits, so each edit shows up
                // in CompanyParameter with no save step.
                ParameterControl page = new ParameterControl();
                page.SetDataSource(parameters);
                using (Form form = new Form())
                {
                    form.Controls.Add(page);
                    form.Show();
                    PButtonEdit customers = Host.Find<PButtonEdit>(page, "btnCustomerPath");
                    PButtonEdit suppliers = Host.Find<PButtonEdit>(page, "btnSupplierPath");
                    PButtonEdit templates = Host.Find<PButtonEdit>(page, "btnTemplatePath");
                    // Before any edit, the button shows the customer root that NewCompany set
                    // under its root folder.
                    Assert.Equal(Path.Combine(root, "customers"), customers.EditValue);

                    customers.EditValue = "/srv/clients";
                    suppliers.EditValue = "/srv/fournisseurs";
                    templates.EditValue = "/srv/modeles";

                    // Each of the three buttons writes back to its own path.
                    Assert.Equal("/srv/clients", parameters.CompanyParameter.CustomerRootDirPath);
                    Assert.Equal("/srv/fournisseurs", parameters.CompanyParameter.SupplierRootDirPath);
                    Assert.Equal("/srv/modeles", parameters.CompanyParameter.TemplatePath);
                }
            });
        }

        [Fact]
        public void CfmTabShowsThePartnerFolderAndCopiesATemplateIn()
        {
            Host.OnUiThread(() =>
            {
                ParameterExtension parameters = Host.NewCompany(out string root);
                using (PUnitOfWork uow = new PUnitOfWork())
                {
                    // Writing the user defaults gives the Docked view state, which the view-state
                    // check below relies on.
                    Host.AddOn.SetDefaultValueToUserParameters(parameters, uow);
                    uow.CommitChanges();
                }
                Directory.CreateDirectory(parameters.CompanyParameter.TemplatePath);
                // The text "modèle" tells the template's copy apart from the file that is
                // overwritten below.
                File.WriteAllText(Path.Combine(parameters.CompanyParameter.TemplatePath, "Devis.txt"), "modèle");
                string folder = Path.Combine(root, "customers", "C02");
                // The partner folder already exists and holds a file before the screen opens, so
                // the list must show existing content.
                Directory.CreateDirectory(folder);
                File.WriteAllText(Path.Combine(folder, "notes.txt"), "");
                PartnerViewModelExtension vm = Host.LoadPartner(Host.NewPartner("C02", EPartnerType.Customer, true));
                using (Form form = Host.OpenPartnerScreen(vm, out XtraTabControl tabs))
                {
                    tabs.SelectedTab = tabs.TabPages["CFM"];
                    ShellListView list = Host.Find<ShellListView>(form);
                    Assert.True(Host.WaitFor(() => list.Items.Cast<ListViewItem>().Any(i => i.Text.StartsWith("notes"))));
                    // The default view state (Docked) shows the list as details.
                    Assert.Equal(ViewState.Details, list.ViewState);

                    ToolStripDropDownButton templates = (ToolStripDropDownButton)Host.Find<ToolStrip>(form).Items["btnTemplates"];
                    // Single also checks that the one template is the only entry in the menu.
                    ToolStripItem devis = templates.DropDownItems.Cast<ToolStripItem>().Single();
                    Assert.Equal("Devis.txt", devis.Text);
                    // The first click copies Devis.txt into the folder. The test then changes that
                    // copy's content, and the second click must not overwrite it.
                    devis.PerformClick();
                    File.WriteAllText(Path.Combine(folder, "Devis.txt"), "rempli");
                    devis.PerformClick();

                    Assert.Equal("rempli", File.ReadAllText(Path.Combine(folder, "Devis.txt")));
                    // Instead, the second copy gets the free name "Devis (2).txt" and keeps the
                    // template's content.
                    Assert.Equal("modèle", File.ReadAllText(Path.Combine(folder, "Devis (2).txt")));
                    Assert.True(Host.WaitFor(() => list.Items.Cast<ListViewItem>().Any(i => i.Text.StartsWith("Devis (2)"))));
                }
            });
        }

        [Fact]
        public void CfmTabAppliesTheUserPreferencesAndSavesTheUsersChanges()
        {
            Host.OnUiThread(() =>
            {
                ParameterExtension parameters = Host.NewCompany(out _);
                // The host loaded this user's preferences; no row is stored yet.
                parameters.UserParameter.ViewState = ViewState.LargeIcons;
                parameters.UserParameter.SplitterPosition = 300;
                parameters.UserParameter.PreviewActivated = false;
                Guid user = AppGescom.ConnectedUser.Oid;
                PartnerViewModelExtension vm = Host.LoadPartner(Host.NewPartner("C03", EPartnerType.Customer, true));
                using (Form form = Host.OpenPartnerScreen(vm, out XtraTabControl tabs))
                {
                    tabs.SelectedTab = tabs.TabPages["CFM"];
                    ShellListView list = Host.Find<ShellListView>(form);
                    SplitContainer split = Host.Find<SplitContainer>(form);
                    ToolStrip bar = Host.Find<ToolStrip>(form);
                    // The screen applies all three preferences: large icons, a 300-pixel splitter,
                    // and the preview hidden (panel 2 collapsed).
                    Assert.Equal(ViewState.LargeIcons, list.ViewState);
                    Assert.Equal(300, split.SplitterDistance);
                    Assert.True(split.Panel2Collapsed);
                    Assert.DoesNotContain(UserParameterNames, name => XpoTool.Instance.UserParamExists(name, user));

                    // Toggles the preview on, moves the splitter and picks the Tile view, each as
                    // a user would.
                    bar.Items["btnPreview"].PerformClick();
                    split.SplitterDistance = 250;
                    ((ToolStripDropDownButton)bar.Items["btnViewState"]).DropDownItems.Cast<ToolStripItem>().Single(i => i.Text == "Tile").PerformClick();

                    Assert.False(split.Panel2Collapsed);
                    Assert.Equal(ViewState.Tile, list.ViewState);
                    // Each change reaches the in-memory preferences. The splitter distance is
                    // stored as a float, 250f.
                    Assert.True(parameters.UserParameter.PreviewActivated);
                    Assert.Equal(250f, parameters.UserParameter.SplitterPosition);
                    Assert.Equal(ViewState.Tile, parameters.UserParameter.ViewState);
                    // The rows now exist even though the test committed nothing, so the screen
                    // stores each change itself.
                    Assert.All(UserParameterNames, name => Assert.True(XpoTool.Instance.UserParamExists(name, user)));
                }
            });
        }
    }
}
