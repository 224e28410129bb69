/*
 * Provides one lazily created helper that stores a user setting by name, pairing the value with
 * the matching UserParameterExtension property found by reflection.
 */
using Rennovel.Framework.Business;
using Rennovel.Framework.Business.XPO;
using Rennovel.Framework.Commons.XPO;
using Rennovel.Gescom.Evledor.Models.Extensions.Parameters;
using System.Reflection;

namespace Rennovel.Gescom.Evledor.Helpers
{
    public class ParametersHelpers
    {
        static ParametersHelpers _instance;
        private ParametersHelpers() { }
        public static ParametersHelpers Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new ParametersHelpers();
                }
                return _instance;
            }
        }
        public void SetUserParameter(object value, PUnitOfWork uow, string propName)
        {
            // Callers pass nameof a UserParameterExtension property, which keeps the name and the
            // property in step. The unit of work is not committed here; the caller commits it.
            PropertyInfo property = typeof(UserParameterExtension).GetProperty(propName);
            XpoTool.Instance.CreateOrSetUserParameterExtension(propName, value, uow, property);
        }
    }
}
