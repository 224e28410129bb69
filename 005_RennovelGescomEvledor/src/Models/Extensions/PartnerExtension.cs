/*
 * Registers a partner entity extension that adds no properties and copies nothing when an entity
 * is cloned, since both overrides are empty.
 */
using Rennovel.Framework.API.Entities;
using Rennovel.Framework.API.Extensions.Interfaces;
using Rennovel.Framework.Commons.XPO;
using Rennovel.Framework.Models.Interfaces.BusinessObject;

namespace Rennovel.Gescom.Evledor.Models.Extensions
{
    public class PartnerExtension : EntityExtension, IPartnerExtension
    {
        public override void Clone(in PXPBaseObject instanceSource, PXPBaseObject instanceTarget)
        {
        }

        public override void SetupNewProperties()
        {
        }
    }
}
