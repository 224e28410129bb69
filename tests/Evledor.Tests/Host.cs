/*
 * Sets up the add-on the way its host application does and drives its screens in tests. NewCompany
 * connects a new user and points the company's customer, supplier and template paths into a unique
 * temporary folder before the add-on applies its defaults. NewPartner and LoadPartner build a
 * partner and its loaded view model, which OpenPartnerScreen turns into a shown form with the
 * add-on's tabs placed among the screen's tabs. WinForms work goes through OnUiThread, which
 * queues it to the one STA thread the static initializer starts; Find and WaitFor search the
 * control tree and pump messages while a test waits.
 */
using DevExpress.XtraTab;
using Rennovel.Framework.API.Extensions.ViewModels;
using Rennovel.Framework.Business;
using Rennovel.Framework.Commons.XPO;
using Rennovel.Framework.Controls;
using Rennovel.Framework.Interfaces.Enums;
using Rennovel.Framework.Models.Entities;
using Rennovel.Gescom.Evledor.Models.Extensions;
using Rennovel.Gescom.Evledor.ViewModels.Extensions;
using Rennovel.Gescom.Evledor.Views.Extensions;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Evledor.Tests
{
    /// <summary>
    /// Joins the add-on as the ERP host does: a connected user, the add-on's parameters, and the
    /// partner screen with the add-on's tabs.
    /// </summary>
    internal static class Host
    {
        /// <summary>
        /// One instance is shared by every test; NewCompany hands each new parameter set to it.
        /// </summary>
        public static Rennovel.Gescom.Evledor.Evledor AddOn = new Rennovel.Gescom.Evledor.Evledor();

        /// <summary>A new connected user, and company paths under a new temporary folder.</summary>
        public static ParameterExtension NewCompany(out string root)
        {
            // The "N" format gives 32 hex digits without hyphens, so each call gets its own root;
            // only paths are built here, no folder is created.
            root = Path.Combine(Path.GetTempPath(), "evledor-" + Guid.NewGuid().ToString("N"));
            AppGescom.ConnectedUser = new User(new PUnitOfWork());
            ParameterExtension parameters = new ParameterExtension();
            parameters.CompanyParameter.CustomerRootDirPath = Path.Combine(root, "customers");
            parameters.CompanyParameter.SupplierRootDirPath = Path.Combine(root, "suppliers");
            parameters.CompanyParameter.TemplatePath = Path.Combine(root, "templates");
            AddOn.SetDefaultValueToParameters(parameters);
            return parameters;
        }

        public static Partner NewPartner(string code, EPartnerType type, bool saved)
        {
            PUnitOfWork uow = new PUnitOfWork();
            Partner partner = new Partner(uow) { Code = code, Type = type };
            // With saved false the partner exists only in its unit of work and is never committed.
            if (saved)
                uow.CommitChanges();
            return partner;
        }

        public static PartnerViewModelExtension LoadPartner(Partner partner)
        {
            PartnerViewModelExtension vm = PartnerViewModelExtension.Create();
            vm.EntityExtension = new PartnerExtension { Entity = partner };
            vm.ViewModel = new SingleViewModel<Partner> { Entity = partner };
            // Called only after both EntityExtension and ViewModel hold the partner.
            vm.OnAfterEntityLoaded();
            return vm;
        }

        /// <summary>The partner screen, shown on its contact tab; the add-on's tab is "CFM".</summary>
        public static Form OpenPartnerScreen(PartnerViewModelExtension vm, out XtraTabControl tabControl)
        {
            PartnerEditViewExtension view = new PartnerEditViewExtension(vm, vm.MvvmContext);
            tabControl = new XtraTabControl { Dock = DockStyle.Fill };
            // The contact tab must already be in the collection so that IndexOfKey can find a
            // page's BeforeTabName when it names this tab.
            XtraTabPage contactTab = new XtraTabPage { Name = view.TabCoordonnesName };
            tabControl.TabPages.Add(contactTab);
            List<object> tabs = new List<object>();
            view.CreateTabs(tabs);
            foreach (PXtraTabPage page in tabs)
                tabControl.TabPages.Insert(tabControl.TabPages.IndexOfKey(page.BeforeTabName), page);
            tabControl.SelectedTab = contactTab;
            Form form = new Form { Width = 1000, Height = 600 };
            form.Controls.Add(tabControl);
            form.Show();
            view.OnShown();
            return form;
        }

        public static T Find<T>(Control root, string name = null) where T : Control
        {
            // Depth-first: the root is tested before its children, children in order, and the
            // first match wins; null when nothing matches, and a null name accepts any control of
            // type T.
            return root is T found && (name == null || found.Name == name) ? found
                : root.Controls.Cast<Control>().Select(c => Find<T>(c, name)).FirstOrDefault(c => c != null);
        }

        /// <summary>Lets the UI thread work until the condition holds or ten seconds pass.</summary>
        public static bool WaitFor(Func<bool> condition)
        {
            DateTime end = DateTime.Now.AddSeconds(10);
            while (!condition() && DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            // The condition is checked once more so the result reflects the state at the deadline.
            return condition();
        }

        /// <summary>
        /// The one STA thread all UI tests share, as an application has one UI thread (the
        /// library keeps per-process windows for its change notification).
        /// </summary>
        private static readonly BlockingCollection<Action> UiWork = StartUiThread();

        private static BlockingCollection<Action> StartUiThread()
        {
            BlockingCollection<Action> work = new BlockingCollection<Action>();
            // The queue's consuming enumerable blocks while empty, so the thread runs actions one
            // after another for the life of the process; as a background thread it does not keep
            // the process alive.
            Thread thread = new Thread(() => { foreach (Action action in work.GetConsumingEnumerable()) action(); }) { IsBackground = true };
            // The apartment state has to be set before Start.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            return work;
        }

        /// <summary>Runs WinForms code on the UI thread and rethrows what it threw.</summary>
        public static void OnUiThread(Action action)
        {
            Exception error = null;
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                UiWork.Add(() =>
                {
                    try { action(); }
                    catch (Exception e) { error = e; }
                    finally { done.Set(); }
                });
                // The caller blocks until the action has run; its exception, captured in the
                // closure, is rethrown on the caller's thread with the original stack trace.
                done.Wait();
            }
            if (error != null)
                ExceptionDispatchInfo.Capture(error).Throw();
        }
    }
}
