/*
 * Plugs a migration step into the framework's migration base using the given unit of work.
 * LaunchMigration does nothing for any version.
 */
using DevExpress.Xpo;
using Rennovel.Framework.API.Extensions;
using Rennovel.Framework.API.Extensions.Interfaces;

namespace Rennovel.Gescom.Evledor.DatabaseUpdate
{
    public class MigrationUpdate : MigrationUpdateBase, IApiMigrationUpdate
    {
        public MigrationUpdate(UnitOfWork uow) : base(uow)
        {
        }

        public override void LaunchMigration(int version)
        {
        }
    }
}
