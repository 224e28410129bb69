/*
 * Holds the company-wide folder paths for customers, suppliers and templates. It raises
 * PropertyChanged only when a path really changes and gives a copy through Clone.
 */
using Rennovel.Framework.API.Extensions.Interfaces.Parameters;
using System;
using System.Runtime.CompilerServices;
using System.ComponentModel;

namespace Rennovel.Gescom.Evledor.Models.Extensions.Parameters
{
    public class CompanyParameterExtension : ICompanyParameterExtension, INotifyPropertyChanged, ICloneable
    {
        private string _customerRootDirPath;
        private string _supplierRootDirPath;
        private string _templatePath;
        public event PropertyChangedEventHandler PropertyChanged;

        public string CustomerRootDirPath { 
            get => _customerRootDirPath; 
            set { 
                // Strings are compared by value, so setting the same text again raises no event.
                // Null and empty count as different values.
                if (value != CustomerRootDirPath)
                {
                    _customerRootDirPath = value;
                    NotifyPropertyChanged();
                }
            } 
        }

        public string SupplierRootDirPath
        {
            get => _supplierRootDirPath;
            set
            {
                if (value != _supplierRootDirPath)
                {
                    _supplierRootDirPath = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public string TemplatePath { get => _templatePath; 
            set { 

                if (value != TemplatePath)
                {
                    _templatePath = value;
                    NotifyPropertyChanged();
                }
            } }

        public object Clone()
        {
            // The new instance raises change events while it is being filled, but nothing is
            // subscribed to it yet.
            return new CompanyParameterExtension { TemplatePath = TemplatePath, SupplierRootDirPath = SupplierRootDirPath, CustomerRootDirPath = CustomerRootDirPath };
        }

        /// <summary>
        /// The property name comes from CallerMemberName, so each setter reports its own name.
        /// </summary>
        public void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
