// Stand-in for the ERP host framework: its unit of work, entities, connected user and per-user
// parameter store (kept in memory).
using DevExpress.Xpo;
using Rennovel.Framework.Commons.XPO;
using Rennovel.Framework.Models.Entities;
using Rennovel.Framework.Models.Interfaces.BusinessObject;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Rennovel.Framework.Models.Interfaces.BusinessObject
{
    public interface IBusinessObject
    {
        Guid Oid { get; }
    }
}

namespace Rennovel.Framework.Commons.XPO
{
    public class PXPBaseObject : XPBaseObject, IBusinessObject
    {
        public PXPBaseObject(Session session) : base(session)
        {
        }

        public Guid Oid { get; } = Guid.NewGuid();
    }

    /// <summary>A unit of work whose parameter writes take effect when it commits.</summary>
    public class PUnitOfWork : UnitOfWork
    {
        private readonly List<Action> _pendingWrites = new List<Action>();

        internal void AddPendingWrite(Action write)
        {
            _pendingWrites.Add(write);
        }

        public override void CommitChanges()
        {
            base.CommitChanges();
            _pendingWrites.ForEach(write => write());
            _pendingWrites.Clear();
        }
    }
}

namespace Rennovel.Framework.Interfaces.Enums
{
    public enum EPartnerType
    {
        Customer,
        Supplier
    }
}

namespace Rennovel.Framework.Models.Entities
{
    using Rennovel.Framework.Interfaces.Enums;

    public class Partner : PXPBaseObject
    {
        public Partner(Session session) : base(session)
        {
        }

        public string Code { get; set; }

        public EPartnerType Type { get; set; }
    }

    public class User : PXPBaseObject
    {
        public User(Session session) : base(session)
        {
        }
    }
}

namespace Rennovel.Framework.Business
{
    public static class AppGescom
    {
        /// <summary>The user logged in to the host; null before login.</summary>
        public static User ConnectedUser { get; set; }
    }
}

namespace Rennovel.Framework.Business.XPO
{
    using Rennovel.Framework.Business;

    public class XpoTool
    {
        private readonly Dictionary<(Guid?, string), object> _userParameters = new Dictionary<(Guid?, string), object>();

        public static XpoTool Instance { get; } = new XpoTool();

        /// <summary>True when the user has a committed value for the parameter.</summary>
        public bool UserParamExists(string name, Guid? userOid)
        {
            return _userParameters.ContainsKey((userOid, name));
        }

        /// <summary>
        /// Stores the connected user's value of a parameter, converted to the property's type, when the
        /// unit of work commits.
        /// </summary>
        public void CreateOrSetUserParameterExtension(string name, object value, PUnitOfWork uow, PropertyInfo property)
        {
            (Guid?, string) key = (AppGescom.ConnectedUser?.Oid, name);
            object stored = property == null || value == null ? value : Convert.ChangeType(value, property.PropertyType);
            uow.AddPendingWrite(() => _userParameters[key] = stored);
        }
    }
}
