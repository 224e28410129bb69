/*
 * Serves as the extension entry point and holds the parameter set in one static field, so every
 * instance and other classes, such as the partner view model, read the same object. The host hands
 * in the parameter object, which is stored and given default folder paths where they are empty.
 * User-level defaults are then written through the parameter helper and mirrored in memory.
 * SetDefaultValueToUserParameters reads the static field, so the parameter object must be set
 * before it is called.
 */
using Rennovel.Framework.API.Extensions.Interfaces;
using Rennovel.Framework.API.Extensions.Interfaces.Parameters;
using Rennovel.Framework.Business;
using Rennovel.Framework.Business.XPO;
using Rennovel.Framework.Commons.XPO;
using Rennovel.Gescom.Evledor.Helpers;
using Rennovel.Gescom.Evledor.Models.Extensions;
using Rennovel.Gescom.Evledor.Models.Extensions.Parameters;

namespace Rennovel.Gescom.Evledor
{
    public class Evledor : IApiAppExtension
    {
        public Evledor()
        {
        }

        public static ParameterExtension ParametersExtensions { get => _parametersExtensions; set => _parametersExtensions = value; }
        /// <summary>
        /// Default splitter distance, written both to storage and to the in-memory user parameter
        /// when the user has none saved.
        /// </summary>
        private const int BASE_SPLITTER_POSITION = 400;

        private static ParameterExtension _parametersExtensions;

        public object GetExtensionParameterObject()
        {
            return ParametersExtensions;
        }

        public void Initialize(PUnitOfWork uow)
        {
            
        }

        public void SetDefaultValueToParameters(IParameterExtension extension)
        {
            SetParameterExtension(extension);
            // Each path is filled only when it is null or empty, so values already loaded are
            // kept.
            if (string.IsNullOrEmpty(_parametersExtensions.CompanyParameter.CustomerRootDirPath))
            {
                _parametersExtensions.CompanyParameter.CustomerRootDirPath = "C:\\customers";
            }
            if (string.IsNullOrEmpty(_parametersExtensions.CompanyParameter.TemplatePath))
            {
                _parametersExtensions.CompanyParameter.TemplatePath = "C:\\customers\\!templates";
            }
            if (string.IsNullOrEmpty(_parametersExtensions.CompanyParameter.SupplierRootDirPath))
            {
                _parametersExtensions.CompanyParameter.SupplierRootDirPath = "C:\\suppliers";
            }
        }

        public void SetDefaultValueToUserParameters(IParameterExtension obj, PUnitOfWork uow)
        {
            // Checks which of the three settings already exist for the connected user. A missing
            // one is stored with a default and copied into the shared object; existing ones are
            // left untouched.
            bool hasSplitterPosition = XpoTool.Instance.UserParamExists("SplitterPosition", AppGescom.ConnectedUser?.Oid);
            bool hasPreviewActivated = XpoTool.Instance.UserParamExists("PreviewActivated", AppGescom.ConnectedUser?.Oid);
            bool hasViewState = XpoTool.Instance.UserParamExists("ViewState", AppGescom.ConnectedUser?.Oid);

            if (!hasSplitterPosition)
            {
                ParametersHelpers.Instance
                    .SetUserParameter(BASE_SPLITTER_POSITION, uow, nameof(UserParameterExtension.SplitterPosition));

                _parametersExtensions.UserParameter.SplitterPosition = BASE_SPLITTER_POSITION;
            }

            if (!hasPreviewActivated)
            {
                ParametersHelpers.Instance.SetUserParameter(true, uow, nameof(UserParameterExtension.PreviewActivated));
                _parametersExtensions.UserParameter.PreviewActivated = true;
            }

            if (!hasViewState)
            {
                ParametersHelpers.Instance.SetUserParameter(RenneBex.ViewState.Docked, uow, nameof(UserParameterExtension.ViewState));
                _parametersExtensions.UserParameter.ViewState = RenneBex.ViewState.Docked;
            }

        }

        public void SetParameterExtension(IParameterExtension extension)
        {
            // A hard cast, so an extension of any other type throws InvalidCastException here.
            ParametersExtensions = (ParameterExtension)extension;
        }

        public bool Start()
        {
            return true;
        }

        public bool Stop()
        {
            return true;
        }
    }
}
