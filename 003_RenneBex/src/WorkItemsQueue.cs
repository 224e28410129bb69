/*
 * Keeps a list of items that many threads can share as a queue or a stack. Every member locks the
 * same inner list, so adds, removals, indexed reads and dequeues from either end never interleave.
 * Callers can pass each item to a callback while the lock is held, remove items chosen by a
 * predicate, or enumerate a copied snapshot. The work-item subclass adds bulk removal by exact or
 * derived type and by tag, and returns the removed items. Only Clear and the tag removal call
 * Terminate on items before dropping them.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace RenneBex
{
    //-------------------------------------------

    internal class ItemsQueue<T> : IEnumerable<T> where T : class
      //-------------------------------------------
    {
        #region Variables
        //---------------

        protected readonly List<T> m_List = new List<T>();

        #endregion

        #region Delegate


        //-----------------------
        internal delegate void IterateItemsQueueDelegate(T element, object param);

        //-----------------------
        internal delegate bool DetermineRemoveItem(T item, object lParam);

        #endregion


        /// <summary>The method will simply iterate all items with a specific function 'iterateItem'. You do not have to take care of deadlocks of the list.</summary>
        //----------------------------------------------------
        public void IterateList(IterateItemsQueueDelegate method, bool iterateFromBeginning, object param)
            //-------------------
        {
            int i;
            T item;

            T currentItem;
            // The lock is held while the callback runs, so other threads calling any member wait
            // until the whole walk ends. Null entries are skipped and never passed to the
            // callback.
            lock (m_List)
            {
                if (iterateFromBeginning)
                {
                    for (i = 0; i < m_List.Count; i++)
                    {
                        item = m_List[i];

                        if (item == null)
                        {
                            continue;
                        }

                        method(item, param);
                    }
                }
                else
                {
                    // Walking back from Count-1 visits the newest item first, so items A, B, C
                    // added in that order reach the callback as C, B, A.
                    for (i = m_List.Count - 1; i >= 0; i--)
                    {
                        currentItem = m_List[i];

                        if (currentItem == null)
                        {
                            continue;
                        }

                        method(currentItem, param);
                    }
                }
            }
        }

        //-------------------------
        public void Add(T item)
            //----------------
        {
            lock (m_List)
            {
                m_List.Add(item);
            }
        }

        //-------------------------
        public bool Remove(T item)
            //-------------------
        {
            bool removed;
            lock (m_List)
            {
                removed = m_List.Remove(item);
            }

            return removed;
        }

        //-------------------------
        public int Clear()
            //---------------
        {
            int count;
            lock (m_List)
            {
                // Each item is terminated before the list is emptied. The returned count is read
                // before Clear sets it to zero, so it is the number of items dropped.
                foreach (IWorkItem workItem in m_List)
                {
                    workItem.Terminate();
                }

                count = m_List.Count;


                m_List.Clear();
            }
            return count;
        }

        //----------------------
        public T DequeueFirst()
            //---------------
        {
            T item;
            lock (m_List)
            {
                // An empty queue gives null instead of an exception. RemoveAt(0) shifts every
                // remaining item down by one place.
                if (m_List.Count == 0)
                {
                    return null;
                }

                item = m_List[0];
                m_List.RemoveAt(0);
            }
            return item;
        }

        //---------------------
        public T DequeueLast()
            //--------------
        {
            T item;
            lock (m_List)
            {
                // The loop body returns on its first pass, so only the element at Count-1 is
                // taken. With an empty list the loop never runs and null is returned.
                for (int i = m_List.Count - 1; i >= 0; i--)
                {
                    item = m_List[i];
                    m_List.RemoveAt(i);
                    return item;
                }
            }
            return null;
        }

        //--------------------
        public T this[int index] { get
            //-------------------
        {
            T retItem;
            lock (m_List)
            {
                // An index out of range gives null instead of throwing: for a list of three items,
                // both -1 and 3 return null.
                if (index < 0)
                {
                    return null;
                }
                if (index > m_List.Count - 1)
                {
                    return null;
                }
                retItem = m_List[index];
            }
            return retItem;
        } }


        //--------------------
        public int Count { get
            //-------------------
        {
            int count;
            lock (m_List)
            {
                count = m_List.Count;
            }
            return count;
        } }

        //-------------------------
        public int RemoveItems(DetermineRemoveItem determineRemoveItem, object lParam)
            //--------------------
        {
            if (determineRemoveItem == null)
            {
                throw new ArgumentNullException("determineRemoveItem", "The item that should be removed was 'null'");
            }
            int removeCount = 0;

            lock (m_List)
            {
                // The index only moves on when an item is kept, because RemoveAt shifts the next
                // item into slot i. For example, with A, B, C and B removed, C moves to index 1
                // and is tested next. Items removed here are not terminated.
                for (int i = 0; i < m_List.Count; )
                {
                    T currentItem = m_List[i];

                    bool removeIt = determineRemoveItem(currentItem, lParam);

                    if (removeIt)
                    {
                        m_List.RemoveAt(i);
                        removeCount++;
                        continue;
                    }
                    i++;
                }
            }
                

            return removeCount;
        }

        #region IEnumerable methods


        //--------------------
        public IEnumerator<T> GetEnumerator()
            //--------------------
        {
            lock (m_List)
            {
                // Copying under the lock gives the caller a snapshot, so the enumeration runs
                // without the lock. Later adds or removals are not seen and cannot break it.
                return new List<T>(m_List).GetEnumerator();
            }
        }

        //------------------
        IEnumerator IEnumerable.
            //------------------
        GetEnumerator()
        {
            return GetEnumerator();
        }



        #endregion
    }


    //-------------------------------------------

    internal class WorkItemsQueue : ItemsQueue<IWorkItem>
      //----------------------------------------
    {
        //-------------------------
        public List<IWorkItem> RemoveItemsOfType(Type type)
            //--------------
        {
            // By default only items whose runtime type is exactly the given type are removed.
            return RemoveItemsOfType(type, false);
        }

        //-------------------------
        public List<IWorkItem> RemoveItemsOfType(Type type, bool extendingTypesAlso)
            //--------------
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }
            List<IWorkItem> removedItems = new List<IWorkItem>();

            lock(m_List)
            {
              for (int i = 0; i  < m_List.Count; )
              {
                  IWorkItem item = m_List[i];
                  Type iType = item.GetType();
                  // An item of exactly the given type is removed at once. Otherwise, when
                  // extendingTypesAlso is true, an item whose type derives from or implements the
                  // given type is removed as well, so passing a base class also removes instances
                  // of its subclasses. Items removed here are not terminated.
                  if (!iType.Equals(type))
                  {
                      if (!extendingTypesAlso)
                      {
                          i++;
                          continue;
                      }

                      if (!type.IsAssignableFrom(iType))
                      {
                          i++;
                          continue;
                      }
                  }

                  // There is no i++ after a removal, since the next item slides into index i.
                  m_List.RemoveAt(i);
                  removedItems.Add(item);
              }
            }
            return removedItems;
        }

        //-------------------------
        public List<IWorkItem> RemoveItemsWithTag(int tag)
            //--------------
        { 
            List<IWorkItem> removedItems = new List<IWorkItem>();
            lock(m_List)
            {
                for (int i = 0; i < m_List.Count;)
                {
                    IWorkItem item = m_List[i];
                    if (item.Tag != tag)
                    {
                        i++;
                        continue;
                    }
                    // Unlike type removal, matching items are terminated before they leave the
                    // queue. The loop stays on index i after a removal because the following item
                    // shifts into it.
                    item.Terminate();
                    m_List.RemoveAt(i);
                    removedItems.Add(item);

                    continue;
                }
            }
            return removedItems;
        }


    }}
