/*
 * Keeps one ColumnProperties per kind of shell location, keyed by a special folder value or a
 * shared zip marker string. Indexing with an ItemIdList derives the key, makes it the current key
 * and adds an entry if needed, so Initialized then reads and writes the entry of the last
 * looked-up location. New entries copy DefaultSortColumn only when they are created.
 */
using System;
using System.Collections.Generic;

namespace RenneBex
{
	class SpecialFolderViewCache
	{
		SHCOLUMNID m_DefaultSortColumn = SHCOLUMNID.ShellColumnInvalid;
		/// <summary>
		/// This starting key has no entry yet, so Initialized needs a prior lookup or Key
		/// assignment.
		/// </summary>
		object m_Key = ShellFolder.Invalid;
		Dictionary<object, ColumnProperties> m_ColumnPropertiesForSpecialFolderDict = new Dictionary<object, ColumnProperties>();

		internal SHCOLUMNID DefaultSortColumn
		{
			set
			{
				m_DefaultSortColumn = value;
			}

			get
			{
				return m_DefaultSortColumn;
			}
		}

		public object Key
		{
			get
			{
				return m_Key;
			}

			set
			{
				m_Key = value;

				if (!m_ColumnPropertiesForSpecialFolderDict.ContainsKey(m_Key))
				{
					m_ColumnPropertiesForSpecialFolderDict.Add(m_Key, new ColumnProperties(DefaultSortColumn));
				}
			}
		}

		#region Public Methods

		private ColumnProperties this[object pKey]
		{
			get
			{
				// Setting Key adds any missing entry, so the index below always finds one.
				Key = pKey;

				return m_ColumnPropertiesForSpecialFolderDict[pKey];
			}
		}

		private object GetKeyForItemIdList(ItemIdList pItemIdList)
		{
			// Key is either the special folder or a marker for zip files

			if (pItemIdList != null)
			{
				if (!pItemIdList.IsInvalid)
				{
					ShellFolder l_SpecialFolder = pItemIdList.SpecialFolder;

					if (l_SpecialFolder != ShellFolder.Unknown)
					{
						if (l_SpecialFolder != ShellFolder.Invalid)
						{
							switch (l_SpecialFolder)
							{
								case ShellFolder.FileSystemFolder:
									{
										// Inside a library, the first match wins in the order
										// pictures, videos, music, documents; a folder in none of
										// them falls through and keeps the FileSystemFolder key.
										if (pItemIdList.IsInSpecialFolder(ShellFolder.Libraries))
										{
											if (pItemIdList.IsInSpecialFolder(ShellFolder.PicturesLibrary))
											{
												return ShellFolder.PicturesLibrary;
											}
											else
											{
												if (pItemIdList.IsInSpecialFolder(ShellFolder.VideosLibrary))
												{
													return ShellFolder.VideosLibrary;
												}
												else
												{
													if (pItemIdList.IsInSpecialFolder(ShellFolder.MusicLibrary))
													{
														return ShellFolder.MusicLibrary;
													}
													else
													{
														if (pItemIdList.IsInSpecialFolder(ShellFolder.DocumentsLibrary))
														{
															return ShellFolder.DocumentsLibrary;
														}
													}
												}
											}
										}
										else
										{
											// Outside libraries, any path ending in .ZIP gets one
											// shared key, so all zip folders share their column
											// settings.
											if (ShellBrowserBase.HasFileExtension(pItemIdList.Path, ".ZIP"))
											{
												return "ZIP-FILE";
											}
										}
										break;
									}

								default:
									break;
							}
						}
					}

					// Unknown, Invalid and every other special folder are used as keys just as
					// they are.
					return l_SpecialFolder;
				}
				else
				{
					return ShellFolder.Invalid;
				}
			}
			
			return ShellFolder.Invalid;
		}

		internal ColumnProperties this[ItemIdList pItemIdList]
		{
			get
			{
				return this[GetKeyForItemIdList(pItemIdList)];
			}
		}

		internal Boolean Initialized
		{
			set
			{
				m_ColumnPropertiesForSpecialFolderDict[m_Key].IsInitialized = value;
			}

			get
			{
				return m_ColumnPropertiesForSpecialFolderDict[m_Key].IsInitialized;
			}
		}
		#endregion
	}
}
