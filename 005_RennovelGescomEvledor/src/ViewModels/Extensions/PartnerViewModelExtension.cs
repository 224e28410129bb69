/*
 * Extends the partner edit view model with a working folder for the partner and a list of template
 * files. Loading an entity records whether it is new, works out and creates the partner's folder,
 * and gathers the non-hidden files from the template folder. Saving raises EntitySaved and, for a
 * partner that was new when loaded, works out the folder again. Each Save method persists one user
 * setting in its own committed unit of work, then updates the shared in-memory copy held by
 * Evledor.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using Rennovel.Gescom.Evledor.Controls;
using Rennovel.Gescom.Evledor.Helpers;
using Rennovel.Framework.API.Extensions.Interfaces;
using Rennovel.Framework.API.Extensions.ViewModels;
using Rennovel.Framework.Commons.XPO;
using Rennovel.Framework.Interfaces.Enums;
using Rennovel.Framework.Models.Entities;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Rennovel.Gescom.Evledor.ViewModels.Extensions
{
    public class PartnerViewModelExtension : SingleViewModelExtension<Partner>, IPartnerExtension
    {
        /// <summary>
        /// Filled by LoadTemplates and read by the edit view, which passes it to the file manager
        /// control.
        /// </summary>
        private List<FileInfo> _filesInfos;

        private string _partnerDirPath;

        /// <summary>
        /// Set when a new partner is loaded, so OnEntitySaved works out its folder once it is saved
        /// (its code may be typed after loading).
        /// </summary>
        private bool _resetCustomerDir = false;

        public PartnerViewModelExtension() : base()
        {
            _filesInfos = new List<FileInfo>();
        }

        public List<FileInfo> FilesInfos { get => _filesInfos; set => _filesInfos = value; }
        public Partner Partner { get { return EntityExtension.Entity as Partner; ; } }

        /// <summary>
        /// Virtual and marked bindable so that the POCO proxy built by Create raises change
        /// notification. An instance made with new would not notify bound controls.
        /// </summary>
        [BindableProperty]
        public virtual string PartnerDirPath
        {
            get
            {
                return _partnerDirPath;
            }
            set
            {
                if (_partnerDirPath != value)
                {
                    _partnerDirPath = value;
                }
            }
        }

        public static PartnerViewModelExtension Create() => ViewModelSource.Create(() => new PartnerViewModelExtension());

        public override void OnAfterEntityLoaded()
        {
            base.OnAfterEntityLoaded();
            bool isNew = ViewModel.IsNew();
            // Set before SetPartnerDirPath so that a later save knows to try again. A new partner
            // often has no code yet, and SetPartnerDirPath then leaves the path unset.
            _resetCustomerDir = isNew;
            SetPartnerDirPath();
            LoadTemplates();
        }
        public override void OnEntitySaved()
        {
            base.OnEntitySaved();
            // Raised before the path is worked out again, so handlers run while PartnerDirPath may
            // still be empty. The flag is never cleared, so every later save recomputes the path.
            EntitySaved?.Invoke(this, new EventArgs());
            if (_resetCustomerDir)
            {
                SetPartnerDirPath();
            }
        }
        public event EventHandler EntitySaved;

        public void SavePreviewParameter(bool preview)
        {
            using var uow = new PUnitOfWork();
            ParametersHelpers.Instance.SetUserParameter(preview, uow, nameof(Models.Extensions.Parameters.UserParameterExtension.PreviewActivated));
            // Committed before the in-memory value is updated, so a failing commit throws before
            // the shared object changes.
            uow.CommitChanges();
            Evledor.ParametersExtensions.UserParameter.PreviewActivated = preview;
        }
        public void SaveSplitterPositionParameter(float distance)
        {
            using var uow = new PUnitOfWork();
            ParametersHelpers.Instance.SetUserParameter(distance, uow, nameof(Models.Extensions.Parameters.UserParameterExtension.SplitterPosition));
            uow.CommitChanges();
            Evledor.ParametersExtensions.UserParameter.SplitterPosition = distance;
        }
        public void SaveViewStateParameter(RenneBex.ViewState state)
        {
            using var uow = new PUnitOfWork();
            ParametersHelpers.Instance.SetUserParameter(state, uow, nameof(Models.Extensions.Parameters.UserParameterExtension.ViewState));
            uow.CommitChanges();
            Evledor.ParametersExtensions.UserParameter.ViewState = state;
        }

        void LoadTemplates()
        {
            string directoryPath = Evledor.ParametersExtensions.CompanyParameter.TemplatePath;
            if (System.IO.Directory.Exists(directoryPath))
            {
                DirectoryInfo dirInfo = new DirectoryInfo(directoryPath);
                FileInfo[] filesInfos = dirInfo.GetFiles();
                // Hidden files are skipped. Files are appended to FilesInfos, which is not cleared
                // first.
                foreach (FileInfo fileInfo in filesInfos.Where(x => !x.Attributes.HasFlag(FileAttributes.Hidden)))
                {
                    FileInfo file = new FileInfo(fileInfo.FullName);
                    FilesInfos.Add(file);
                }
            }
        }
        private void SetPartnerDirPath()
        {
            if (Partner == null)
                return;
            string code = Partner.Code;
            if (!string.IsNullOrEmpty(code))
            {
                string path;
                // Suppliers use the supplier root and every other type uses the customer root. For
                // example, code C001 on a customer gives the customer root combined with C001.
                if (Partner.Type.Equals(EPartnerType.Supplier))
                    path = System.IO.Path.Combine(Evledor.ParametersExtensions.CompanyParameter.SupplierRootDirPath, code);
                else
                    path = System.IO.Path.Combine(Evledor.ParametersExtensions.CompanyParameter.CustomerRootDirPath, code);
                try
                {
                    // Any error while creating the folder is ignored, and the path is assigned
                    // regardless.
                    if (!System.IO.Directory.Exists(path))
                        System.IO.Directory.CreateDirectory(path);
                }
                catch { }
                // Set once the folder is made, so a view bound to the path finds it.
                PartnerDirPath = path;
            }
        }
    }
}
