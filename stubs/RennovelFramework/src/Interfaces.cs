// Stand-in for the ERP host framework: the interfaces an add-on implements.
using Rennovel.Framework.API.Extensions.Interfaces.Parameters;
using Rennovel.Framework.Commons.XPO;
using System.ComponentModel;

namespace Rennovel.Framework.API.Extensions.Interfaces
{
    /// <summary>The add-on's entry point, called by the host.</summary>
    public interface IApiAppExtension
    {
        object GetExtensionParameterObject();
        void Initialize(PUnitOfWork uow);
        void SetDefaultValueToParameters(IParameterExtension extension);
        void SetDefaultValueToUserParameters(IParameterExtension extension, PUnitOfWork uow);
        void SetParameterExtension(IParameterExtension extension);
        bool Start();
        bool Stop();
    }

    /// <summary>The add-on's database migration step.</summary>
    public interface IApiMigrationUpdate
    {
        void LaunchMigration(int version);
    }

    /// <summary>Marks the add-on's extensions of the partner entity, view model and view.</summary>
    public interface IPartnerExtension
    {
    }

    /// <summary>A settings page the host shows under ParameterName, bound to the add-on's parameters.</summary>
    public interface IParameterControlExtension
    {
        string ParameterName { get; }
        void SetDataSource(object dataSource);
    }
}

namespace Rennovel.Framework.API.Extensions.Interfaces.Parameters
{
    /// <summary>The add-on's parameters, as the host stores and hands them back.</summary>
    public interface IParameterExtension
    {
        IBlobParameterExtension BlobParameterExtension { get; set; }
        ICompanyParameterExtension CompanyParameterExtension { get; set; }
        IUserParameterExtension UserParameterExtension { get; set; }
    }

    public interface IBlobParameterExtension : INotifyPropertyChanged
    {
    }

    public interface ICompanyParameterExtension : INotifyPropertyChanged
    {
    }

    public interface IUserParameterExtension : INotifyPropertyChanged
    {
    }
}
