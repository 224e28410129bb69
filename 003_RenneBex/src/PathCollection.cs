using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using Directory = RenneBex.IO.Directory;
using File = RenneBex.IO.File;
using Path = RenneBex.IO.Path;

namespace RenneBex
{
    /// <summary>
    /// Collection von Strings die Pfade darstellen. Enthält automatische Pfadbereinigung beim
    /// hinzufügen neuer Elemente.
    /// </summary>
    /// <remarks>Benutzt <see cref="NameObjectCollectionBase"/> um die Strings aufzubewahren.</remarks>
    [Serializable]
    public class PathCollection : NameObjectCollectionBase, ICollection<string>, IDisposable
    {
        /// <summary>Prüfen ob ein neu hinzugefügter Pfad auch wirklich existiert. Bei <see langword="true"/> wird <see cref="Add(IEnumerable)"/> verlangsamt!</summary>
        private bool m_CheckIfExists;
        /// <summary>Solange dieser Zähler größer 0 ist, wird <see cref="Change"/> nicht ausgelöst.</summary>
        protected int m_UpdateCounter;
        /// <summary>Erlaubt doppelte Pfadeinträge. Ist dies der Fall wird die Auflistung lediglich langsamer.</summary>
        protected bool m_AllowDuplicates;
        /// <summary>Dieses Event wird ausgelöst wenn die Auflistung geändert wird.</summary>
        public event EventHandler Change;
        /// <summary>Dieses Event wird ausgelöst wenn die Auflistung bearbeitet wird.</summary>
        public event EventHandler Changing;

        static PathCollection()
        {
            // This is two separator characters, "\\" on Windows.
            DOUBLE_SLASH = Path.DirectorySeparatorChar.ToString() + Path.DirectorySeparatorChar.ToString();
        }

        /// <summary>Erzeugt eine neue Auflistung.</summary>
        public PathCollection()
        {}

        /// <summary>Erzeugt eine neue Pfad-Auflistung, die mit den Pfaden aus der angegebenen Auflistung gefüllt wird.</summary>
        /// <param name="p_StringCollection">Die Pfade die in die neue Auflistung kopiert werden.</param>
        public PathCollection(IEnumerable<string> p_StringCollection)
        {
            Add((IEnumerable)p_StringCollection);
        }
        
        /// <summary>Erzeugt eine neue Pfad-Auflistung, die mit den Pfaden aus der angegebenen Auflistung gefüllt wird.</summary>
        /// <param name="p_StringCollection">Die Pfade die in die neue Auflistung kopiert werden.</param>
        public PathCollection(StringCollection p_StringCollection)
        {
            Add((IEnumerable)p_StringCollection);
        }

        /// <summary>Erzeugt eine neue Pfad-Auflistung mit dem ersten Pfad <paramref name="p_InitialMember"/>.</summary>
        /// <param name="p_InitialMember">Der erste Pfad der neuen Auflistung.</param>
        public PathCollection(string p_InitialMember)
        {
            Add(p_InitialMember);
        }

        /// <summary>Beseitigt Ressourcen, die von <see cref="T:NameObjectCollectionBase"/> belegt werden.</summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>Beseitigt Ressourcen, die von <see cref="T:NameObjectCollectionBase"/> belegt werden. Ist zudem eine geerbte Klasse vorhanden, und <paramref name="disposing" /> ist <see langword="true" />, wird auch die <see cref="M:System.IDisposable.Dispose" />-Methode der geerbten Klasse aufgerufen. Ist <paramref name="disposing" /> False, wird <see cref="M:Dispose" /> von einem Finalizer aufgerufen, und es dürfen keine anderen Objekte, die auf Finalizer reagieren, referenziert werden. Finalizer-Code muss immer sicher sein, wenn das Anwendungsobjekt beendet wird.</summary>
        /// <param name="disposing">True, um verwaltete ebenso wie nicht verwaltete Ressourcen freizugeben; False, um nur nicht verwaltete Ressourcen freizugeben.</param>
        protected virtual void Dispose(bool disposing)
        {
        }

        /// <summary>
        /// Gibt eine Zeichenfolge zurück, die die aktuelle Auflistung auflistet.
        /// </summary>
        /// <returns>Eine Zeichenfolge, die die aktuelle Auflistung auflistet.</returns>
        public override string ToString()
        {
            var builder = new System.Text.StringBuilder();
            foreach (string s in this)
            {
                builder.Append(s);
                builder.Append("\n");
            }
            return builder.ToString();
        }

        /// <summary>Benachrichtigt das <see cref="Change"/> event.</summary>
        protected void OnChanged()
        {
            // Change is held back while the update counter is above zero. Changing is always
            // raised.
            if ((this.Change != null) && (m_UpdateCounter <= 0))
                this.Change(this, new EventArgs());
        }

        /// <summary>Benachrichtigt das <see cref="Changing"/> event.</summary>
        protected void OnChanging()
        {
            if (this.Changing != null)
                this.Changing(this, new EventArgs());
        }

        /// <summary>Fügt einen Pfad der Auflistung hinzu.</summary>
        /// <param name="aPath">der Pfad (keine <c>null</c> oder leere Zeichenkette).</param>
        /// <remarks>Fügt den Pfad automatisch in die <see cref="PathCollection"/> ein. 
        /// Und falls <see cref="m_CheckIfExists"/> <c>true</c> ist wird nicht existentes Verzeichnis und nicht existente Datei nicht hinzugefügt.</remarks>
        /// <exception cref="NotSupportedException"><see cref="PathCollection"/> ist schreibgeschützt.</exception>
        protected internal void AddPath(string aPath)
        {
            // Each entry is stored under its unified form. The existence check and the duplicate
            // check both run on that form.
            aPath = UnifyPath(aPath);

            // prüfen obs Verzeichnis oder Datei auch wirklich gibt
            if ((m_CheckIfExists) && (!FileOrFolderExists(aPath)))
                return;

            // wenn doppelte Pfad eingaben nicht erlaubt sind, dann auf doppeltes prüfen.
            if ((!m_AllowDuplicates) && (Contains(aPath))) 
                return;

            // wirklich was hinzufügen
            BaseAdd(aPath, null);
        }

        #region Members from ICollection<string>

        /// <summary>Fügt ein Element am Ende der <see cref="ICollection{T}" /> hinzu.</summary>
        /// <param name="item">Das <see cref="string"/>, das am Ende der <see cref="ICollection{T}" /> hinzugefügt werden soll. Kann <see langword="null"/> sein.</param>
        public void Add(string item)
        {
            OnChanging();

            AddPath(item);

            OnChanged();
        }

        /// <summary>Fügt die Elemente der angegebenen <see cref="ICollection{T}" /> am Ende von <see cref="ICollection{T}" /> hinzu.</summary>
        /// <param name="eEnum">Die <see cref="IEnumerable"/>, deren Elemente an das Ende von <see cref="ICollection{T}" /> angefügt werden sollen. Kann <see langword="null"/> sein.</param>
        public void Add(IEnumerable eEnum)
        {
            if (eEnum == null)
                return;

            OnChanging();

            // A null element throws here, after Changing has already fired and with earlier
            // elements already added.
            foreach (object obj in eEnum)
                AddPath(obj.ToString());

            OnChanged();
        }

        #endregion

        // self defined methodes

        /// <summary>Löscht den Eintrag am Angegebenen Index.</summary>
        /// <param name="index">Der Index des Eintrags.</param>
        /// <remarks>Vorgang nicht bestätigungspflichtig!</remarks>
        public void Delete(int index)
        {
            // Only the entry at the index is removed, even when duplicates are present.
            OnChanging();

            BaseRemoveAt(index);

            OnChanged();
        }

        /// <summary>
        /// Removes the first occurrence of a specific object from the <see cref="ICollection{T}" />.
        /// </summary>
        /// <param name="item">The <see cref="string"/> to remove from the <see cref="ICollection{T}" />. This parameter can be <see langword="null"/>.</param>
        /// <returns>
        /// True if the item was found in the <see cref="ICollection{T}" />; otherwise, false.
        /// </returns>
        /// <exception cref="NotSupportedException"><see cref="PathCollection"/> is read-only.</exception>
        public bool Remove(string item)
        {
            // The lookup uses SamePath, and the entry found at that index is removed.
            int index = IndexOf(item);
            bool found = index >= 0;

            OnChanging();

            if (found)
                BaseRemoveAt(index);

            OnChanged();

            return found;

        }

        /// <summary>Benachrichtigt die Auflistung daß ein Pfad umbenannt wurde.</summary>
        /// <param name="p_OldName">Der alte Pfad.</param>
        /// <param name="p_NewName">Der neue Pfad.</param>
        /// <remarks>Rufen Sie auf diese Methode immer nach dem Umbennen eines Pfads auf damit die Änderungen gültig gemacht werden.</remarks>
        public virtual void PathWasRenamed(string p_OldName, string p_NewName)
        {
            // Only the old name is unified before removal. The new name is unified inside AddPath.
            p_OldName = UnifyPath(p_OldName);

            OnChanging();

            BaseRemove(p_OldName);

            // The new path also goes through the existence and duplicate checks, so a rename can
            // leave the collection without the entry.
            AddPath(p_NewName);

            OnChanged();
        }

        #region Reference code

        System.Collections.Generic.IEnumerator<string> System.Collections.Generic.IEnumerable<string>.GetEnumerator()
        {
            // The base enumerator yields the key strings, so the cast to string always holds.
            return new CastEnumerator(base.GetEnumerator());
        }

        private class CastEnumerator : System.Collections.Generic.IEnumerator<string>, System.IDisposable
        {
            private readonly System.Collections.IEnumerator m_Original;

            internal CastEnumerator(System.Collections.IEnumerator p_Original)
            {
                this.m_Original = p_Original;
            }

            public string Current
            {
                get
                {
                    return (string)this.m_Original.Current;
                }
            }

            public void Dispose() { }

            object System.Collections.IEnumerator.Current
            {
                get
                {
                    return this.Current;
                }
            }

            public bool MoveNext()
            {
                return this.m_Original.MoveNext();
            }

            public void Reset()
            {
                this.m_Original.Reset();
            }
        }

        #endregion
        #region Predefined shared stuff

        /// <summary>
        /// Zwei aufeinanderfolgende Pfad-Trenner.
        /// </summary>
        /// <seealso cref="ExcludeTrailingPathDelimiter"/>
        /// <seealso cref="IncludeTrailingPathDelimiter"/>
        public static readonly string DOUBLE_SLASH;

        /// <summary>
        /// Prüfen ob ein neu hinzugefügter Pfad auch wirklich existiert.
        /// Bei <see langword="true"/> wird <see cref="Add(IEnumerable)"/> verlangsamt!
        /// </summary>
        public bool CheckIfExists
        {
            get { return m_CheckIfExists; }
            set { m_CheckIfExists = value; }
        }

        /// <summary>
        /// Setzt eine Wert, der angibt, ob die <see cref="PathCollection"/> schreibgeschützt ist.
        /// </summary>
        /// <value>
        /// Eine Wert, der angibt, ob die <see cref="PathCollection"/> schreibgeschützt ist oder nicht.
        /// Der standard Wert ist <see langword="false"/>.
        /// </value>
        public new bool IsReadOnly
        {
            get { return base.IsReadOnly; }
            set { base.IsReadOnly = value; }
        }

        /// <summary>
        /// Erlaubt doppelte Pfadeinträge. 
        /// Ist dies der Fall wird die Auflistung lediglich langsamer.
        /// </summary>
        public bool AllowDuplicates
        {
            get { return m_AllowDuplicates; }
            set { m_AllowDuplicates = value; }
        }

        /// <summary>Ruft den Wert anhand des Indexes ab.</summary>
        /// <param name="index">Der Index (Position) des Eintrags dessen Wert sie zurückbekommen möchten.</param>
        /// <returns>Der Wert des Pfads.</returns>
        public string this[int index]
        {
            get
            {
                return this.BaseGetKey(index);
            }
        }

        /// <summary>
        /// Returns all objects at an index into an <see cref="object"/>. This value can be
        /// null if there are no objects at the given index.
        /// </summary>
        /// <param name="index">The index of the objects you get.</param>
        /// <returns>The value of the corresponding node.</returns>
        public object Objects(int index)
        {
            return BaseGet(index);
        }

        /// <summary>Setzt den Wert des Eintrags anhand des Indexes.</summary>
        /// <param name="index">Der Index des Pfads.</param>
        /// <param name="o">Der neue Wert des Eintrags.</param>
        public void Update(int index, object o)
        {
            BaseSet(index, o);
        }

        #endregion

        #region Interface CICollection<string>
        /// <summary>
        /// Determines whether a <see cref="string"/> is in the <see cref="ICollection{T}" />.
        /// </summary>
        /// <param name="item">
        /// Das <see cref="string"/> das im <see cref="ICollection{T}" /> gesucht werden soll.
        /// Dies Kann <see langword="null"/> sein.</param>
        /// <returns>true if <paramref name="item"/> is found in the <see cref="ICollection{T}" />; otherwise, false.</returns>
        public bool Contains(string item)
        {
            return this.IndexOf(item) >= 0;
        }

        /// <summary>Ermittelt den Index im <see cref="ICollection{T}" /> von dem angegebenen <see cref="string"/>.</summary>
        /// <param name="item">Das item.</param>
        /// <returns>Den Index des <see cref="string"/> im <see cref="ICollection{T}" />; andernfalls -1.</returns>
        public int IndexOf(string item)
        {
            // The index is counted over the keys, which keep the order of insertion.
            int pos = 0;
            string[] keys = this.BaseGetAllKeys();
            for (var i = 0; i < keys.Length; i++)
            {
                string s = keys[i];
                if (SamePath(s, item))
                    return pos;
                pos++;
            }
            return -1;
        }

        /// <summary>
        /// Removes all items from the <see cref="ICollection{T}" />.
        /// </summary>
        /// <exception cref="NotSupportedException"><see cref="PathCollection"/> is read-only.</exception>
        public virtual void Clear()
        {
            // stop computationally expensive things from happening
            OnChanging();

            // do the clear
            this.BaseClear();

            OnChanged();
        }

        /// <summary>
        /// Erstellt eine flache Kopie dieser Auflistung.
        /// </summary>
        /// <returns> Generierte Kopie dieser Auflistung.</returns>
        public PathCollection Clone()
        {
            // The copy gets its own storage; the handlers of both events carry over to the copy.
            var copy = new PathCollection();
            copy.m_CheckIfExists = m_CheckIfExists;
            copy.m_UpdateCounter = m_UpdateCounter;
            copy.m_AllowDuplicates = m_AllowDuplicates;
            for (var i = 0; i < Count; i++)
                copy.BaseAdd(BaseGetKey(i), BaseGet(i));
            copy.IsReadOnly = IsReadOnly;
            copy.Change = Change;
            copy.Changing = Changing;
            return copy;
        }
        #endregion
        #region Wrapper for removed operations

        /// <summary>Kopiert die Pfade der Auflistung in ein Zeichenkettenarray (jede Zeichenkette ist ein Pfad).</summary>
        /// <param name="array">ZeichenkettenArray mit Pfaden</param>
        /// <param name="arrayIndex">Der Index an dem kopiert begonnen werden soll.</param>
        public void CopyTo(string[] array, int arrayIndex)
        {
            ((ICollection)this).CopyTo(array, arrayIndex);
        }

        #endregion
        #region Helper

        /// <summary>
        /// Unifies the specified <paramref name="aPath"/>: drive roots keep their trailing path delimiter,
        /// all other paths get it removed.
        /// </summary>
        /// <param name="aPath">A path.</param>
        /// <returns>The fixed up path.</returns>
        public static string UnifyPath(string aPath)
        {
            if (string.IsNullOrEmpty(aPath))
                return string.Empty;

            // Everything that is not a drive loses one trailing separator, for example "C:\a\"
            // becomes "C:\a".
            if (!IsDrive(aPath))
                return ExcludeTrailingPathDelimiter(aPath);

            // A drive form without a backslash, such as "C:", stays without a separator. A drive
            // root ending in "*" also loses it.
            if (!aPath.Contains("\\"))
                return ExcludeTrailingPathDelimiter(aPath);

            // Only a drive root with a backslash keeps or gains its trailing separator, for
            // example "C:" stays "C:" and "C:\" stays "C:\".
            return aPath.EndsWith("*", StringComparison.Ordinal) ? 
                ExcludeTrailingPathDelimiter(aPath) : 
                IncludeTrailingPathDelimiter(aPath);
        }

        /// <summary>Fügt einen abschließenden Pfadtrenner an <paramref name="aPath"/> an.</summary>
        /// <param name="aPath">Der Ordner.</param>
        /// <returns>Die Zeichenkette mit abschließendem Pfadtrenner.</returns>
        /// <remarks>Fügt eine Back-Slash an das Ende des Ordners falls dieser noch nicht vorhanden ist und der Pfad kein "//" enthält.</remarks>
        /// <exception cref="ArgumentNullException"><paramref name="aPath"/> = <c>null</c>.</exception>
        public static string IncludeTrailingPathDelimiter(string aPath)
        {
            if (aPath == null)
                throw new ArgumentNullException("aPath");

            int num = aPath.Length;
            if (num > 0)
            {
                // Nothing is appended when the path contains "//", so URL-like strings keep their
                // form.
                if ((aPath[num - 1] != Path.DirectorySeparatorChar) && (aPath.IndexOf("//") < 0))
                    return aPath + Path.DirectorySeparatorChar;
            }
            return aPath;
        }

        /// <summary>Entfernt den abschließenden Pfadtrenner des Ordners <paramref name="aPath"/>.</summary>
        /// <param name="aPath">Der Ordner.</param>
        /// <returns>Die übergebene Zeichenkette.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="aPath"/> = <c>null</c>.</exception>
        public static string ExcludeTrailingPathDelimiter(string aPath)
        {
            if (aPath == null)
                throw new ArgumentNullException("aPath");

            int num = aPath.Length;
            if (num > 0)
            {
                // Only one separator is removed, so "C:\a\\" becomes "C:\a\".
                if (aPath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                    return aPath.Substring(0, aPath.Length - 1);
            }
            return aPath;
        }

        /// <summary>
        /// Gibt an ob die Zeichenkette <paramref name="aPath"/> 
        /// eine Datei oder einen Ordner darstellt. wobei der Letzte Pfadtrenner egal ist.
        /// </summary>
        /// <param name="aPath">Datei/Ordner diese ReturnForm ist egal.</param>
        /// <returns><see langword="true"/> bei Datei/Ordner.</returns>
        public static bool FileOrFolderExists(string aPath)
        {
            // empty strings don't exist, so don't worry
            if (string.IsNullOrEmpty(aPath))
                return false;

            // punch off anything search-related
            aPath = aPath.TrimEnd('*');

            // then test for directories and files
            if (File.Exists(aPath))
                return true;

            // if not a file but a directory...
            return Directory.Exists(ExcludeTrailingPathDelimiter(aPath));
        }

        /// <summary>
        /// Bestimmt ob die Zeichenkette <paramref name="pPath"/> ein absolut gültiger Pfad ist.
        /// </summary>
        /// <param name="pPath">Der zu überprüfende Pfad.</param>
        /// <returns><see langword="true"/> bei gültigem Pfad.</returns>
        public static bool IsAbsolutePath(string pPath)
        {
            if (IsLocalPath(pPath))
                return true;

            if (IsUNCPath(pPath))
                return true;

            return false;
        }

        /// <summary>
        /// Gibt an ob die übergebene Zeichenkette ein lokaler Windows NT Pfad ist.
        /// </summary>
        /// <param name="pPath">Der zu überprüfende Pfad.</param>
        /// <returns><see langword="true"/> bei einem lokalen Pfad.</returns>
        public static bool IsLocalPath(string pPath)
        {
            // A local path needs a letter, a colon and a backslash, for example "d:\". A form
            // relative to the drive, such as "C:a", is not counted.
            if (pPath.Length < 3)
                return false;

            if (pPath[1] != ':')
                return false;

            if (pPath[2] != '\\')
                return false;

            if (pPath[0] < 'A' || pPath[0] > 'Z')
            {
                if ((pPath[0] < 'a') || (pPath[0] > 'z'))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Gibt an ob es sich bei der Zeichenkette <paramref name="pPath"/> um ein Laufwerk handelt.
        /// </summary>
        /// <param name="pPath">Der zu überprüfende Pfad.</param>
        /// <returns><see langword="true"/> bei Laufwerk.</returns>
        public static bool IsDrive(string pPath)
        {
            if (pPath == null)
                throw new ArgumentNullException("pPath");

            if (pPath.Length == 0)
                return false;

            // Strings starting with "{" are treated as non-drives before any path parsing is done.
            if (pPath.StartsWith("{", StringComparison.Ordinal))
                return false;

            if (!pPath.StartsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
            {
                // Apart from paths starting with "\" ("/" off Windows), only strings that begin with
                // an ASCII letter can be drives.
                if ((pPath[0] < 'A') || (pPath[0] > 'Z'))
                {
                    if ((pPath[0] < 'a') || (pPath[0] > 'z'))
                        return false;
                }
            }

            string root;
            try
            {
                root = Path.GetPathRoot(pPath);
            }
            catch (ArgumentException)
            {
                return false;
            }
            catch (PathTooLongException)
            {
                return false;
            }
            // It is a drive only when the whole string equals its own root, for example "C:\" yes
            // and "C:\x" no.
            return SamePath(pPath, root);
        }

        /// <summary>Ermittelt den wahren Pfad von dem angegebenen (möglicher Kurzpfad auf der Festplatte).</summary>
        /// <param name="pPath">Der Kurzpfad.</param>
        /// <returns>Der wahre Pfad.</returns>
        public static string GetLongPath(string pPath)
        {
            if (pPath == null) return null;
            StringBuilder sb;
            // Paths shorter than 10 characters are returned unexpanded without any native call.
            if (pPath.Length >= 10) sb = new StringBuilder(ShellApi.MAX_NTFSPATH);
            else
            {
                return pPath;
            }
            // A return of 0 means the call failed, for example for a path that does not exist, and
            // the input is then returned unchanged.
            if (ShellApi.NativeMethods.GetLongPathName(pPath, sb, (uint)ShellApi.MAX_NTFSPATH) == 0)
                return pPath;
            return sb.ToString();
        }

        /// <summary>Gibt an ob es sich bei diesen beiden Pfaden um den gleichen handelt (egal ob langer oder kurzer oder inkompletter).</summary>
        /// <param name="path1">Der erste zu vergleichende Pfad.</param>
        /// <param name="path2">Der zweite zu vergleichende Pfad.</param>
        /// <returns><see langword="true"/> bei gleichem Pfad.</returns>
        public static bool SamePath(string path1, string path2)
        {
            if (path1 == null)
                return false;

            if (path2 == null)
                return false;

            // Two empty strings are the same path, while null never matches anything, not even
            // null.
            if (string.IsNullOrEmpty(path1) && string.IsNullOrEmpty(path2))
                return true;

            if (string.IsNullOrEmpty(path1))
                return false;

            if (string.IsNullOrEmpty(path2))
                return false;

            // One trailing "*" is stripped from each side before comparing, so "C:\a*" and "C:\a"
            // count as the same path.
            if (path1.Substring(path1.Length - 1) == "*")
                path1 = path1.Substring(0, path1.Length - 1);

            if (path2.Substring(path2.Length - 1) == "*")
                path2 = path2.Substring(0, path2.Length - 1);

            if (path1.Length == 0)
                return false;

            if (path2.Length == 0)
                return false;

            // Only paths containing "~" are expanded, which is how short names are made comparable
            // with long names. Expanding means a disk access.
            if (path1.Contains("~"))
                path1 = GetLongPath(path1);

            if (path2.Contains("~"))
                path2 = GetLongPath(path2);

            // Trailing separators are evened out before the case-insensitive compare. "C:\a" and
            // "C:\a\" match, but a doubled separator on one side does not.
            if (path1[path1.Length - 1] != Path.DirectorySeparatorChar)
            {
                if (path2[path2.Length - 1] != Path.DirectorySeparatorChar)
                    return path1.Equals(path2, StringComparison.CurrentCultureIgnoreCase);
                // ReSharper disable once AssignNullToNotNullAttribute
                return IncludeTrailingPathDelimiter(path1).Equals(path2, StringComparison.CurrentCultureIgnoreCase);
            }
            return path1.Equals(IncludeTrailingPathDelimiter(path2), StringComparison.CurrentCultureIgnoreCase);
        }

        /// <summary>
        /// Gibt an ob die übergebene Zeichenkette ein gülitger Netzwerkpfad ist.
        /// </summary>
        /// <param name="aPath">Der zu überprüfende Pfad.</param>
        /// <returns><see langword="true"/> bei einem Netzwerkpfad.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="aPath"/> = <c>null</c>.</exception>
        public static bool IsUNCPath(string aPath)
        {
            if (aPath == null)
                throw new ArgumentNullException("aPath");

            if (aPath.Length <= 2)
                return false;

            if (aPath[0] != '\\')
                return false;

            if (aPath[1] != '\\')
                return false;

            // A short "\\x" counts as UNC only if a further backslash follows position 2, which at
            // this length cannot happen.
            if (aPath.Length < 4)
                return aPath.IndexOf('\\', 2) > 0;

            // Without the "\\?\" form, a UNC path needs a server part followed by another
            // backslash, for example "\\srv\share".
            if (aPath[2] != '?')
                return aPath.IndexOf('\\', 2) > 0;

            if (aPath[3] != '\\')
                return false;

            // The "\\?\UNC\" prefix is matched without regard to case. Other "\\?\" paths are not
            // UNC paths.
            if (aPath.Length < 8)
                return false;

            // \\?\UNC\ prefix
            if (aPath[4] != 'U' && aPath[4] != 'u')
                return false;

            if (aPath[5] != 'N' && aPath[5] != 'n')
                return false;

            if (aPath[6] != 'C' && aPath[6] != 'c')
                return false;

            return aPath[7] == '\\';
        }

        /// <summary>
        /// Gibt den Netzwerk Domain-Namen vom übergebenen Pfad zurück.
        /// </summary>
        /// <param name="aPath">Der Pfad.</param>
        /// <returns>Der Domain-Namen des Netzwerkrechners.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="aPath"/> = <c>null</c>.</exception>
        public static string GetDomainFromUNCPath(string aPath)
        {
            if (aPath == null)
                throw new ArgumentNullException("aPath");

            int pos;
            if (!IsUNCPath(aPath))
                return null;

            aPath = aPath.Substring(2);

            // The server name is the part between the leading "\\" and the next separator, for
            // example "\\srv\share" gives "srv".
            pos = aPath.IndexOfAny(new[] { Path.DirectorySeparatorChar });
            return aPath.Substring(0, pos);
        }

        /// <summary>
        /// Gibt den Netzwerk Pfad beim übergebenen Pfad eines verbundenen Netzwerkpfades zurück.
        /// </summary>
        /// <param name="filePath">Der Pfad des verbundenen Netzwerkpfades.</param>
        /// <returns>Der Pfad des Netwerkpfades.</returns>
        /// <exception cref="ArgumentException"><paramref name="filePath"/> ist leer oder kein absoluter Pfad.</exception>
        /// <exception cref="IOException">Der Netzwerkpfad konnte nicht ermittelt werden.</exception>
        public static string GetUNCPathFromMappedDrive(string filePath) {
            // The rooted check runs before the empty check, so null or an empty string is handled
            // by Path.IsPathRooted first.
            if (!Path.IsPathRooted(filePath))
                throw new ArgumentException("The given path is not rooted", "filePath");
            if (string.IsNullOrEmpty(filePath))
                throw new ArgumentException("The argument cannot be null or empty.", "filePath");
            // A colon after index 1 means this is not a plain "X:" drive form, and the path is
            // returned unchanged.
            if (filePath.IndexOf(Path.VolumeSeparatorChar) > 1)
                return filePath;
            // A path that starts with two separators is already a network path and is returned as
            // is.
            if (filePath.StartsWith(Path.DirectorySeparatorChar.ToString() + Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
                return filePath;
            var driveLetter = Path.GetPathRoot(filePath);
            // WNetGetConnection expects the device name without a trailing separator, for example
            // "Z:" and not "Z:\".
            driveLetter = driveLetter.TrimEnd(new [] { Path.DirectorySeparatorChar });
            var bufferSize = 1024;
            var sb = new StringBuilder(bufferSize);
            var ret = ShellApi.NativeMethods.WNetGetConnection(driveLetter, sb, ref bufferSize);
            if (ret == 0) {
                // The rest of the path after the root is joined onto the share. Example: with "Z:"
                // mapped to "\\srv\share", "Z:\a\b" becomes "\\srv\share\a\b".
                return Path.Combine(sb.ToString(), filePath.Substring(Path.GetPathRoot(filePath).Length));
            }
            WNetGetConnectionResultCodes connectionResult = (WNetGetConnectionResultCodes)ret;
            switch (connectionResult) {
                case WNetGetConnectionResultCodes.ERROR_EXTENDED_ERROR:
                case WNetGetConnectionResultCodes.ERROR_NOT_SUPPORTED:
                // The buffer is fixed at 1024, so a longer remote name ends up in the IOException
                // here.
                case WNetGetConnectionResultCodes.ERROR_MORE_DATA:
                case WNetGetConnectionResultCodes.ERROR_BAD_DEVICE:
                case WNetGetConnectionResultCodes.ERROR_CONNECTION_UNAVAIL:
                case WNetGetConnectionResultCodes.ERROR_DEVICE_ALREADY_REMEMBERED:
                case WNetGetConnectionResultCodes.ERROR_NOT_CONNECTED:
                case WNetGetConnectionResultCodes.ERROR_NO_NET_OR_BAD_PATH:
                case WNetGetConnectionResultCodes.ERROR_NO_NETWORK:
                    throw new IOException(string.Format(System.Globalization.CultureInfo.CurrentCulture,
                                                        "Error({0}) when retrieving network path for '{1}' - {2}",
                                                        ret, filePath, connectionResult));
                default:
                    // Codes not listed are handed to ThrowExceptionForHR, which does not throw for
                    // a code it treats as success. In that case the path is returned unchanged.
                    Marshal.ThrowExceptionForHR(ret);
                    return filePath;
            }
        }

        /// <summary>
        /// Ruft den übergeordneten Verzeichnispfad des durch eine Zeichenfolge angegebenen Pfades ab.
        /// </summary>
        /// <param name="aPath">Der Pfad, der Dateiname, oder UNC-Host und Freigabe. Darf nicht null sein.</param>
        /// <returns>
        /// Ein Zeichenfolgenobjekt, das alle Zeichen im path Parameter, mit Ausnahme aller Zeichen nach dem letzten Backslash ('\') enthält (unter Berücksichtigung der Vergrößerung von eventuell abgekürzten Pfaden). Wenn der path Parameter bereits eine Wurzel enthält (z. B. c:\), oder schon ein Root-UNC darstellt, enthält der von dieser Methode zurückgegebene Wert die ursprüngliche Zeichenfolge abzüglich der abschließenden Backslashberücksichtigung. . Wenn path einen UNC-Servernamen angibt, z. B. \\server1, wird null zurückgegeben. Ist path gleich Nothing, wird null zurückgegeben.
        /// </returns>
        /// <exception cref="ArgumentNullException"><paramref name="aPath"/> ist <c>null</c>.</exception>
        /// <exception cref="ArgumentException">Ein Fehler ist mit den path Zeichenfolgeninhalt aufgetreten - zum Beispiel, path ist leer, oder enthält nur Leerzeichen.</exception>
        /// <exception cref="PathTooLongException">Der path Parameter zur Unterstützung für das Netzwerk zu lang ist, beispielsweise &gt; 260.</exception>
        /// <exception cref="IOException">Eine I/O-Fehler aufgetreten.</exception>
        /// <exception cref="UnauthorizedAccessException">Das Netzwerk, BCL, und die Unterstützung des Betriebssystems nicht genügend Berechtigung haben, um den path Parameter als Präfix <c>@"\\?\"</c> enthalten, beispielsweise 'c:\documents...'</exception>
        /// <seealso cref="System.IO.Path.GetDirectoryName(string)"/>
        public static string GetParentPathFromPath(string aPath)
        {
            return Path.GetDirectoryName(ExcludeTrailingPathDelimiter(aPath));
        }

        /// <summary>
        /// Überprüft ob ein Pfad ein Unterpfad eines anderen ist.
        /// </summary>
        /// <param name="p_SuperiorPath">Der mögliche Pfad unter dem sich der andere befindet, evtl. auch <c>nur</c> das jeweilige Laufwerk (<c>C:\</c>).</param>
        /// <param name="p_PossibleSubPath">Der mögliche Unterpfad des anderen.</param>
        /// <returns>True wenn der Pfad ein Subpfad ist.</returns>
        public static bool IsSubPathOf(string p_SuperiorPath, string p_PossibleSubPath)
        {
            if (p_PossibleSubPath == null)
                throw new ArgumentNullException("p_PossibleSubPath");

            if (p_SuperiorPath == null)
                throw new ArgumentNullException("p_SuperiorPath");

            if (string.IsNullOrEmpty(p_PossibleSubPath))
                return false;

            // A path is never its own subpath.
            if (SamePath(p_SuperiorPath, p_PossibleSubPath))
                return false;

            // The trailing "*" is removed and a separator is ensured, so "C:\ab" is not taken as
            // under "C:\a".
            p_SuperiorPath = p_SuperiorPath.Trim('*');
            if (!p_SuperiorPath.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
                p_SuperiorPath += Path.DirectorySeparatorChar;

            return p_PossibleSubPath.StartsWith(p_SuperiorPath, StringComparison.CurrentCultureIgnoreCase);
        }

        /// <summary>Ermittelt die GesamtDateigröße im übergeben Verzeichnis (inkl. der Unterverzeichnisse).</summary>
        /// <param name="p_Path">Das Verzeichnis in dem nachgeschaut wird.</param>
        /// <returns>Die Dateigröße in byte.</returns>
        public static long GetFolderSize(string p_Path)
	    { 
            long size = 0; 
		    string[] directories = Directory.GetDirectories(p_Path); 
            // ReSharper disable once ForCanBeConvertedToForeach
            for (var i = 0; i < directories.Length; i++)
		    { 
                string directory = directories[i]; 
                try 
			    { 
				    // A subfolder whose path is too long contributes nothing. Any other exception
				    // ends the whole sum and reaches the caller.
				    size += GetFolderSize(directory);
			    } 
                catch (PathTooLongException) 
			    {
			    }
		    } 
            string[] files = Directory.GetFiles(p_Path); 
            // ReSharper disable once ForCanBeConvertedToForeach
            for (var i = 0; i < files.Length; i++) { 
                string file = files[i]; 
                try {
                    // Files whose path is too long are skipped in the same way.
                    long s = File.GetSize(file); 
			        size += s;
                } 
                catch (PathTooLongException) 
			    {
			    } 
            } 
		    return size; 
	    }

        /// <summary>Ermittelt die Größe einer Datei.</summary>
        /// <param name="path">Der Pfad der Datei.</param>
        /// <returns>Die Größe der Datei in byte.</returns>
        public static long GetFileSize(string path)
        {
            WIN32_FIND_DATA findData;
            IntPtr findHandle = FindFirstFile(path, out findData);
            // An invalid handle (-1) means nothing was found, and the size is reported as 0
            // instead of throwing.
            if (findHandle == new IntPtr(-1))
            {
                return 0;
            }
            try
            {
                // nFileSizeHigh holds the upper 32 bits and nFileSizeLow the lower 32 bits of the
                // size; casting the low half through uint keeps it from sign-extending. Example:
                // high 1 and low 16 give 4294967312 bytes.
                ulong high = (ulong)findData.nFileSizeHigh << 32;
                ulong low = (uint)findData.nFileSizeLow;

                return (long)(high | low);
            }
            finally
            {
                // The find handle is closed in every case once the size has been read.
                ShellApi.NativeMethods.FindClose(findHandle);
            }
        }

        /// <summary>
        /// Returns all files under the current directory.
        /// </summary>
        /// <param name="path">The path to start searching from.</param>
        /// <returns>An array of files.</returns>
        internal static string[] GetFiles(string path)
        {
            return GetFiles(path, "*", SearchOption.TopDirectoryOnly);
        }

        /// <summary>Returns the desired files under the directory.</summary>
        /// <param name="path">The path to start searching from.</param>
        /// <param name="searchPattern">The search string to match against the names of the files in path.</param>
        /// <param name="searchOption">One of the enumeration values that specifies whether the search operation should include only the current directory or all other subdirectories.</param>
        /// <returns>An array of file names.</returns>
        internal static string[] GetFiles(string path, string searchPattern, SearchOption searchOption)
        {
            var searchResultList = new List<string>();

            GetFilesInternal(searchResultList, path, searchPattern, searchOption);

            return searchResultList.ToArray();
        }

        internal static IntPtr FindFirstFile(string filePath, out WIN32_FIND_DATA findData)
        {
            var path = filePath;
            
            // Handling of path lengths
            if (filePath.Length > 260)
            {
                if (filePath.StartsWith(@"\\?\", StringComparison.Ordinal))
                    path = filePath;

                else if (filePath.StartsWith(@"\\", StringComparison.Ordinal))
                    path = @"\\?\UNC\" + filePath.Substring(2, filePath.Length - 2);
                
                else
                    path = @"\\?\" + filePath;
            }

            return ShellApi.NativeMethods.FindFirstFileW(path, out findData);
        }
        
        /// <summary>Internal method to return only desired files under the current directory.</summary>
        /// <param name="list">The list in where to collect the file system entries.</param>
        /// <param name="path">The path to start searching from.</param>
        /// <param name="searchPattern">The search string to match against the names of the files in path.</param>
        /// <param name="searchOption">One of the enumeration values that specifies whether the search operation should include only the current directory or all other subdirectories.</param>
        private static void GetFilesInternal(List<string> list, string path, string searchPattern, SearchOption searchOption)
        {
            WIN32_FIND_DATA findData;
            
            // The pattern is appended directly to the path, so the path must already end with a
            // separator. The recursive call below passes value plus a separator for that reason.
            IntPtr findHandle = FindFirstFile(path + searchPattern, out findData);
            if (findHandle == new IntPtr(-1))
            {
                SearchSubfolders(list, path, searchPattern, searchOption);
                return;
            }
            try
            {
                do
                {
                    if (0 != String.CompareOrdinal(findData.cFileName, "."))
                    {
                        if (0 != String.CompareOrdinal(findData.cFileName, ".."))
                        {
                            // Entries with attribute bit 1024 are left out entirely. Bit 16
                            // directories are only descended into with AllDirectories and are
                            // never added to the list themselves.
                            if (0 == ((int)findData.dwFileAttributes & (int)FileAttributes.ReparsePoint))
                            {
                                var value = path + findData.cFileName;
                                if (0 != ((int)findData.dwFileAttributes & (int)FileAttributes.Directory))
                                {
                                    if (searchOption == SearchOption.AllDirectories && searchPattern == "*")
                                    {
                                        GetFilesInternal(list, value + Path.DirectorySeparatorChar, searchPattern, searchOption);
                                        continue;
                                    }
                                    continue;
                                }
                                list.Add(value);
                            }
                        }
                    }
                } while (ShellApi.NativeMethods.FindNextFileW(findHandle, out findData));
            }
            finally
            {
                ShellApi.NativeMethods.FindClose(findHandle);
            }
            SearchSubfolders(list, path, searchPattern, searchOption);
        }

        private static void SearchSubfolders(List<string> list, string path, string searchPattern, SearchOption searchOption)
        {
            if (searchOption != SearchOption.AllDirectories || searchPattern == "*")
                return;
            WIN32_FIND_DATA findData;
            IntPtr findHandle = FindFirstFile(path + "*", out findData);
            if (findHandle == new IntPtr(-1))
                return;
            try
            {
                do
                {
                    var attributes = (int)findData.dwFileAttributes;
                    if (0 != (attributes & (int)FileAttributes.Directory) && 0 == (attributes & (int)FileAttributes.ReparsePoint) &&
                        0 != String.CompareOrdinal(findData.cFileName, ".") && 0 != String.CompareOrdinal(findData.cFileName, ".."))
                        GetFilesInternal(list, path + findData.cFileName + Path.DirectorySeparatorChar, searchPattern, searchOption);
                } while (ShellApi.NativeMethods.FindNextFileW(findHandle, out findData));
            }
            finally
            {
                ShellApi.NativeMethods.FindClose(findHandle);
            }
        }

        /// <summary>Determines the logical size in byte of a folder (with subfolders).</summary>
        /// <param name="p_Path">The folder to scan.</param>
        /// <param name="p_FileCount">The nr. of files found.</param>
        /// <param name="p_FolderCount">The nr. of folders found.</param>
        /// <returns>The logical size.</returns>
        /// <remarks>This method enumerates the folders directly using the Win32 find functions.</remarks>
        public static long GetFolderSize(string p_Path, out int p_FileCount, out int p_FolderCount)
	    {
            long size = 0;
		    p_FileCount = 0; 
		    // The folder count starts at 1 so the scanned folder counts itself. Each level adds
		    // its children's counts. Example: a folder with two empty subfolders reports three
		    // folders.
		    p_FolderCount = 1; // include the opened directory itself
            WIN32_FIND_DATA findData;
            // A trailing separator is added first, because "*" and the child names are appended to
            // the path directly.
            p_Path = IncludeTrailingPathDelimiter(p_Path);
            var h = FindFirstFile(p_Path + "*", out findData);
            // If the first find fails (path missing, no access or empty pattern result), the
            // method returns 0, and the out values stay at 0 files and 1 folder.
            if (h == new IntPtr(-1))
                return 0;
            try
            {
                do
                {
                    // FindFirstFileW also returns the "." and ".." pseudo entries. Counting them
                    // would make the recursion loop on the same folder or climb upward.
                    if (0 != String.Compare(findData.cFileName, ".", StringComparison.OrdinalIgnoreCase))
                    {
                        if (0 != String.Compare(findData.cFileName, "..", StringComparison.OrdinalIgnoreCase))
                        {
                            // Entries with attribute bit 1024 set are skipped. Subfolders reached
                            // through such entries are never followed and add nothing to the size
                            // or the counts.
                            if (0 == ((int)findData.dwFileAttributes & (int)FileAttributes.ReparsePoint))
                            {
                                long subDirSize = 0;
                                // Bit 16 marks a directory. Its size and counts come from a
                                // recursive call on the child path, and the child counts itself as
                                // one folder.
                                if (0 != ((int)findData.dwFileAttributes & (int)FileAttributes.Directory))
                                {
                                    int subFoldered;
                                    int subFolders;
                                    subDirSize = GetFolderSize(p_Path + findData.cFileName + Path.DirectorySeparatorChar, out subFoldered, out subFolders);
                                    p_FileCount += subFoldered;
                                    p_FolderCount += subFolders;
                                }
                                else
                                {
                                    p_FileCount += 1;
                                    // The high part is widened to long before the shift, so a file
                                    // of 4 GiB or more is counted in full. Example: high 2 and low
                                    // 0 add 8589934592 bytes.
                                    subDirSize = ((long)findData.nFileSizeHigh << 32 | findData.nFileSizeLow);
                                }
                                size += subDirSize;
                            }
                        }
                    }
                } while (ShellApi.NativeMethods.FindNextFileW(h, out findData));
            }
            finally
            {
                ShellApi.NativeMethods.FindClose(h);
            }
		    return size; 
	    }

        

        /// <summary>Determines the logical size in byte of a folder (with subfolders).</summary>
        /// <param name="p_Path">The folder to scan.</param>
        /// <param name="p_FileCount">The nr. of files found.</param>
        /// <param name="p_FolderCount">The nr. of folders found.</param>
        /// <returns>The logical size.</returns>
        /// <remarks>This method lists the top folder using the <see langword="System.IO"/> namespace;
        /// folders the caller has no access to are ignored.</remarks>
        public static long GetFolderSize260(string p_Path, out int p_FileCount, out int p_FolderCount)
	    {
            long size = 0;
		    p_FileCount = 0; 
		    p_FolderCount = 1; // include the opened directory itself
		    try
		    { 
			    var folder = new DirectoryInfo(p_Path); 
                DirectoryInfo[] dirs = folder.GetDirectories();
                // ReSharper disable once ForCanBeConvertedToForeach
                for (var i = 0; i < dirs.Length; i++)
			    {
                    DirectoryInfo dir = dirs[i];
                    int subFoldered = 0;
				    int subFolders = 0;
				    // Each subfolder is sized with the Win32 variant. This method only lists the
				    // top level through DirectoryInfo.
				    size += GetFolderSize(dir.FullName, out subFoldered, out subFolders); 
				    p_FileCount = p_FileCount + subFoldered; 
				    p_FolderCount = p_FolderCount + subFolders;
			    }
                FileInfo[] files = folder.GetFiles();
                // ReSharper disable once ForCanBeConvertedToForeach
                for (var i = 0; i < files.Length; i++)
			    {
                    FileInfo file = files[i];
                    p_FileCount += 1;
				    size += file.Length; 
			    }
		    } 
            catch (UnauthorizedAccessException)
            {
            }
		    return size;
	    }
        #endregion
    }
}
