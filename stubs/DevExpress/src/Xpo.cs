// Stand-in for the called members of DevExpress.Xpo: a session knows which of its objects are not saved yet.
using System;
using System.Collections.Generic;

namespace DevExpress.Xpo
{
    public class Session : IDisposable
    {
        internal readonly HashSet<object> NewObjects = new HashSet<object>();

        public bool IsNewObject(object theObject)
        {
            return NewObjects.Contains(theObject);
        }

        // The stand-in holds no connection, so there is nothing to release.
        public void Dispose() { }
    }

    public class UnitOfWork : Session
    {
        /// <summary>Saves the new objects, which then are no longer new.</summary>
        public virtual void CommitChanges()
        {
            NewObjects.Clear();
        }
    }

    public class XPBaseObject
    {
        public XPBaseObject(Session session)
        {
            Session = session;
            session.NewObjects.Add(this);
        }

        public Session Session { get; }
    }
}
