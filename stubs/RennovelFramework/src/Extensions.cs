// Stand-in for the ERP host framework: the base classes of the add-on's migration, entity, view-model
// and view extensions.
using DevExpress.Utils.MVVM;
using DevExpress.Xpo;
using Rennovel.Framework.Commons.XPO;
using Rennovel.Framework.Models.Interfaces.BusinessObject;
using System.Collections.Generic;

namespace Rennovel.Framework.API.Extensions
{
    public abstract class MigrationUpdateBase
    {
        protected MigrationUpdateBase(UnitOfWork uow)
        {
            UnitOfWork = uow;
        }

        protected UnitOfWork UnitOfWork { get; }

        /// <summary>Brings the add-on's data from the given version to the current one.</summary>
        public abstract void LaunchMigration(int version);
    }
}

namespace Rennovel.Framework.API.Entities
{
    /// <summary>The add-on's part of a host entity.</summary>
    public abstract class EntityExtension
    {
        /// <summary>The host entity this extension belongs to.</summary>
        public IBusinessObject Entity { get; set; }

        public abstract void Clone(in PXPBaseObject instanceSource, PXPBaseObject instanceTarget);

        public abstract void SetupNewProperties();
    }
}

namespace Rennovel.Framework.API.Extensions.ViewModels
{
    using Rennovel.Framework.API.Entities;

    /// <summary>The host's view model of one entity, as far as extensions see it.</summary>
    public class SingleViewModel<TEntity> where TEntity : PXPBaseObject
    {
        public TEntity Entity { get; set; }

        /// <summary>True while the entity has not been saved.</summary>
        public bool IsNew()
        {
            return Entity.Session.IsNewObject(Entity);
        }
    }

    /// <summary>The add-on's part of a host view model; the host sets the entity parts and calls the On* hooks.</summary>
    public class SingleViewModelExtension<TEntity> where TEntity : PXPBaseObject
    {
        private MVVMContext _mvvmContext;

        public EntityExtension EntityExtension { get; set; }

        public SingleViewModel<TEntity> ViewModel { get; set; }

        /// <summary>The context whose bindings read and write this extension.</summary>
        public MVVMContext MvvmContext => _mvvmContext ??= new MVVMContext { ViewModel = this };

        /// <summary>Called by the host once the entity is loaded.</summary>
        public virtual void OnAfterEntityLoaded() { }

        /// <summary>Called by the host once the entity is saved.</summary>
        public virtual void OnEntitySaved() { }
    }
}

namespace Rennovel.Framework.API.Extensions.Views
{
    /// <summary>The add-on's part of the host's partner edit view.</summary>
    public class PartnerEditViewExtension<TVM> where TVM : class
    {
        public PartnerEditViewExtension()
        {
        }

        public PartnerEditViewExtension(TVM viewModelExtension, MVVMContext mvvmContext)
        {
            ViewModelExtension = viewModelExtension;
            MvvmContext = mvvmContext;
        }

        public TVM ViewModelExtension { get; set; }

        public MVVMContext MvvmContext { get; set; }

        /// <summary>Name of the host's contact-details tab page.</summary>
        public string TabCoordonnesName => "tabCoordonnes";

        /// <summary>Called by the host to collect the extension's tab pages, which it then adds to its tab control.</summary>
        public virtual void CreateTabs(List<object> tabs) { }

        /// <summary>Called by the host once the view is shown.</summary>
        public virtual void OnShown() { }
    }
}
