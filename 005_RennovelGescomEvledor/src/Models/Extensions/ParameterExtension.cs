/*
 * Bundles the blob, company and user parameter objects into one parameter set and republishes
 * their change events as its own. Each child setter ignores a reassignment of the same instance,
 * subscribes to the new child's PropertyChanged and then reports its own property name. Clone
 * gives a copy whose company and user parts are separate objects.
 */
using Rennovel.Framework.API.Extensions.Interfaces.Parameters;
using Rennovel.Gescom.Evledor.Models.Extensions.Parameters;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Rennovel.Gescom.Evledor.Models.Extensions
{
    public class ParameterExtension : IParameterExtension, INotifyPropertyChanged, ICloneable
    {
        public ParameterExtension()
        {
            // No blob part exists at first; the company and user parts start as empty objects.
            _blobParameterExtension = null;
            _companyParameterExtension = new CompanyParameterExtension();
            _userParameterExtension = new UserParameterExtension();
        }
        public event PropertyChangedEventHandler PropertyChanged;

        public IBlobParameterExtension BlobParameterExtension { get => _blobParameterExtension; 
            set
            {
                // Compared by reference, so assigning the same instance again raises nothing. Null
                // is accepted and simply not subscribed to.
                if (_blobParameterExtension == value)
                {
                    return;
                }
                _blobParameterExtension = value;
                if (_blobParameterExtension != null)
                {
                    _blobParameterExtension.PropertyChanged += Parameter_PropertyChanged;
                }
                NotifyPropertyChanged();
            } }

        public CompanyParameterExtension CompanyParameter
        {
            get
            {
                // Returns null if the stored company part is some other ICompanyParameterExtension
                // implementation.
                return CompanyParameterExtension as CompanyParameterExtension;
            }
        }

        public ICompanyParameterExtension CompanyParameterExtension { get => _companyParameterExtension; set
            {
                if (_companyParameterExtension == value)
                {
                    return;
                }
                _companyParameterExtension = value;
                if (_companyParameterExtension != null)
                {
                    _companyParameterExtension.PropertyChanged += Parameter_PropertyChanged;
                }
                NotifyPropertyChanged();
            } }
        public UserParameterExtension UserParameter
        {
            get
            {
                return UserParameterExtension as UserParameterExtension;
            }
        }

        public IUserParameterExtension UserParameterExtension { get => _userParameterExtension; set {

                if (_userParameterExtension == value)
                {
                    return;
                }
                _userParameterExtension = value;
                if (_userParameterExtension != null)
                {
                    _userParameterExtension.PropertyChanged += Parameter_PropertyChanged;
                }
                NotifyPropertyChanged();
            } }

        private IBlobParameterExtension _blobParameterExtension;
        private ICompanyParameterExtension _companyParameterExtension;
        private IUserParameterExtension _userParameterExtension;

        public object Clone()
        {
            // Built through the setters, so the copy subscribes to its own cloned children, while
            // the blob part is shared rather than copied. UserParameter and CompanyParameter must
            // be non-null, or the Clone calls throw.
            return new ParameterExtension()
            {
                UserParameterExtension = (UserParameterExtension)UserParameter.Clone(),
                CompanyParameterExtension = (CompanyParameterExtension)CompanyParameter.Clone(),
                BlobParameterExtension = BlobParameterExtension,
            };
        }

        /// <summary>
        /// CallerMemberName supplies the calling property's name, for example
        /// UserParameterExtension when called from that setter.
        /// </summary>
        public void NotifyPropertyChanged([CallerMemberName]string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Relays the child's property name unchanged. For example, a TemplatePath change on the
        /// company part raises TemplatePath on this object, not CompanyParameterExtension.
        /// </summary>
        private void Parameter_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            NotifyPropertyChanged(e.PropertyName);
        }
    }
}
