using System.Runtime.InteropServices;
using System;
using System.Reflection;

namespace RenneBex {

/// <summary>
/// The SHCOLUMNID structure uniquely identifies a column. This replaces the older SHELLCOLUMNID.
/// </summary>
[ComVisible(true)]
public struct SHCOLUMNID
{
   /// <summary>
   /// Property IDs used below. A column ID is only the pair of a format GUID and one of these, so
   /// the same number means a different column under another GUID.
   /// </summary>
   private const int PID_STG_STORAGETYPE = 4;
   private const int PKEY_Kind = 9;
   private const int PID_STG_NAME = 10;
   private const int PID_STG_SIZE = 12;
   private const int PID_STG_CREATETIME = 15;
   private const int PID_STG_ACCESSTIME = 16;

   /// <summary>
   /// Format ID: the property set the column belongs to.
   /// </summary>
   public Guid fmtid;
   /// <summary>
   /// Property ID within the set named by fmtid. Two columns are equal only when both fields match.
   /// </summary>
   public int pid;

   /// <summary>ctor</summary>
   public SHCOLUMNID(Guid p_fmtid, int p_pid)
   {
      fmtid = p_fmtid;
      pid = p_pid;
   }

   /// <summary>Creates a column ID for a device property.</summary>
   internal static SHCOLUMNID DevicePropertyColumnId(int pid)
   {
      // Columns built here carry the custom GUID, so IsCustomId returns true for them.
      return new SHCOLUMNID(DevicePropertiesGuid, pid);
   }

   /// <inheritdoc/>
   public override int GetHashCode()
   {
      // Uses the default value-type hash of the struct fields rather than combining fmtid and pid
      // explicitly.
      return base.GetHashCode();
   }

   /// <inheritdoc/>
   public override bool Equals(object obj)
   {
      // A boxed null or any other type is never equal, so the casts below cannot fail.
      if (obj == null)
         return false;

      if (!(obj is SHCOLUMNID))
         return false;

      // Compare the GUID first, since most columns differ by property set. The pid decides only
      // within the same set.
      if (((SHCOLUMNID)obj).fmtid != fmtid)
         return false;

      return ((SHCOLUMNID)obj).pid == pid;
   }

   #region + == != ToString IsInvalid IsCustomId
   /// <summary>
   /// Equality operator.
   /// </summary>
   /// <param name="pShellColumnId1"></param>
   /// <param name="pShellColumnId2"></param>
   /// <returns></returns>
   public static bool operator ==(SHCOLUMNID pShellColumnId1, SHCOLUMNID pShellColumnId2)
   {
      // Boxes the right operand and delegates, so == and Equals always agree.
      return pShellColumnId1.Equals(pShellColumnId2);
   }

   /// <summary>
   /// Inequality operator.
   /// </summary>
   /// <param name="pShellColumnId1"></param>
   /// <param name="pShellColumnId2"></param>
   /// <returns></returns>
   public static bool operator !=(SHCOLUMNID pShellColumnId1, SHCOLUMNID pShellColumnId2)
   {
      // Defined as the exact negation of ==, so the two operators can never both be true.
      return !pShellColumnId1.Equals(pShellColumnId2);
   }

   /// <inheritdoc/>
   public override string ToString()
   {
      // Note: This uses Reflection and is therefore, SLOW! It should only be used for debug purposes.
      var memberInfos = this.GetType().GetFields();
      // GetFields returns only public fields. Private constants and GUIDs are never candidates.
      for (int i = 0; i < memberInfos.Length; i++)
      {
         var memberInfo = memberInfos[i];
         // Instance fields (fmtid, pid) are skipped. Only the static predefined columns can supply
         // a name.
         if (!memberInfo.IsStatic)
            continue;

         // Filters out static fields of other types, so the cast below always succeeds.
         if (memberInfo.FieldType != this.GetType())
            continue;

         SHCOLUMNID columnId = (SHCOLUMNID)((memberInfo) as FieldInfo).GetValue(null);

         // The first static field with an equal value wins. If two predefined columns share an ID,
         // reflection order picks the name.
         if (!columnId.Equals(this))
            continue;

         var x = memberInfo.Name;

         return x as string;
      }

      // Fallback for IDs with no predefined field, such as device-property columns.
      return "Guid: " + fmtid.ToString() + " pid: " + pid.ToString();

   }

   /// <summary>Creates the column ID of a custom (non-shell) column with the given index.</summary>
   public static SHCOLUMNID CreateCustomColumnID(int index)
   {
      return DevicePropertyColumnId(index);
   }

   /// <summary>
   /// Location (folder path) property read from a search folder to name the scope it searches.
   /// </summary>
   public static readonly SHCOLUMNID SearchScope = new SHCOLUMNID(fmtidParentFolder, 7);

   /// <summary>
   /// Returns true if this is an invalid column.
   /// </summary>
   /// <returns></returns>
   public bool IsInvalid()
   {
      // The invalid column is the empty GUID with pid 0. A default(SHCOLUMNID) therefore counts as
      // invalid.
      return ShellColumnInvalid.Equals(this);
   }

   /// <summary>
   /// Is this is a custom Id.
   /// </summary>
   /// <returns></returns>
   public bool IsCustomId()
   {
      // Checks only the GUID. Every pid under the device-properties GUID counts as custom.
      return DevicePropertiesGuid.Equals(fmtid);
   }
   #endregion +/== IsInvalid IsCustomId

   #region Shell column IDs

   #region Format IDs
   // Note they all share the same Guid FMTID_Storage..
   private static readonly Guid fmtidStorage = new Guid("B725F130-47EF-101A-A5F1-02608C9EEBAC");
   // Note they all share the same Guid FMTID_Shell..
   private static readonly Guid fmtidShell = new Guid("28636AA6-953D-11D2-B5D6-00C04FD918D0");
   /// <summary>
   /// Each GUID below scopes the pids of the columns declared with it. Changing one silently remaps
   /// every column that uses it.
   /// </summary>
   private static readonly Guid fmtidVersionInfo = new Guid("0CEF7D53-FA64-11D1-A203-0000F81FEDEE");
   private static readonly Guid fmtidComputer = new Guid("9B174B33-40FF-11D2-A27E-00C04FC30871");
   private static readonly Guid fmtidOwner = new Guid("9B174B34-40FF-11D2-A27E-00C04FC30871");
   private static readonly Guid fmtidVolume = new Guid("9B174B35-40FF-11D2-A27E-00C04FC30871");
   private static readonly Guid fmtidMisc = new Guid("49691C90-7E17-101A-A91C-08002B2ECDA9");
   private static readonly Guid fmtidSummaryInformation = new Guid("F29F85E0-4FF9-1068-AB91-08002B27B3D9");
   private static readonly Guid fmtidMusic = new Guid("56a3372e-ce9c-11d2-9f0e-006097c686f6");
   private static readonly Guid fmtidAudioSummaryInformation = new Guid("64440490-4C8B-11D1-8B70-080036B11A03");
   private static readonly Guid fmtidMediaFileSummaryInformation = new Guid("64440492-4C8B-11D1-8B70-080036B11A03");
   private static readonly Guid fmtidImageSummaryInformation = new Guid("6444048F-4C8B-11D1-8B70-080036B11A03");
   private static readonly Guid fmtidPhoto = new Guid("14B81DA1-0135-4D31-96D9-6CBFC9671A99");
   private static readonly Guid fmtidLink = new Guid("b9b4b3fc-2b51-4a42-b5d8-324146afcf25");
   private static readonly Guid fmtidParentFolder = new Guid("E3E0584C-B788-4A5A-BB20-7F5A44C9ACDD");
   private static readonly Guid fmtidCategory = new Guid("305ca226-d286-468e-b848-2b2e8e697b74");
   /// <summary>
   /// Not a shell-defined set here. It marks IDs made by DevicePropertyColumnId and tested by
   /// IsCustomId.
   /// </summary>
   private static readonly Guid DevicePropertiesGuid = new Guid("4D91EDC5-E746-417F-8005-102A96A266C2");
   #endregion Format IDs

   #region FMTID_Storage
   /// <summary>
   /// Shell column name
   /// </summary>
   public static readonly SHCOLUMNID ShellColumnName =      new SHCOLUMNID(fmtidStorage, PID_STG_NAME);

   /// <summary>
   /// Shell column Size
   /// </summary>
   public static readonly SHCOLUMNID ShellColumnSize =      new SHCOLUMNID(fmtidStorage, PID_STG_SIZE);

   /// <summary>
   /// Shell column Invalid
   /// </summary>
   public static readonly SHCOLUMNID ShellColumnInvalid =   new SHCOLUMNID(Guid.Empty, 0); // invalid column id.

   /// <summary>
   /// Shell column Type
   /// </summary>
   public static readonly SHCOLUMNID ShellColumnType =      new SHCOLUMNID(fmtidStorage, PID_STG_STORAGETYPE);
   #endregion FMTID_Storage

   #region FMTID_Shell
   /// <summary>
   /// Shell property for file type according to windows.
   /// </summary>
   public static readonly SHCOLUMNID ShellColumnPerceivedType = new SHCOLUMNID(fmtidShell, PKEY_Kind);
   #endregion

   #region More FMTID_Storage
   /// <summary>
   /// Shell column Last modified date.
   /// </summary>
   public static readonly SHCOLUMNID ShellColumnWriteTime = new SHCOLUMNID(fmtidStorage, 14);

   /// <summary>
   /// Shell column Attributes
   /// </summary>
   public static readonly SHCOLUMNID ShellColumnAttributes = new SHCOLUMNID(fmtidStorage, 13);

   /// <summary>
   /// Shell column Creation date.
   /// </summary>
   public static readonly SHCOLUMNID ShellColumnCreateTime = new SHCOLUMNID(fmtidStorage, PID_STG_CREATETIME);

   /// <summary>
   /// Shell column Last access date.
   /// </summary>
   public static readonly SHCOLUMNID ShellColumnAccessTime = new SHCOLUMNID(fmtidStorage, PID_STG_ACCESSTIME);
   #endregion

   #region Volume
   /// <summary>
   /// Shell column Volume capacity
   /// </summary>
   public static readonly SHCOLUMNID ShellColumnVolumeFullCapacity = new SHCOLUMNID(fmtidVolume, 3);

   /// <summary>
   /// Shell column Volume free space
   /// </summary>
   public static readonly SHCOLUMNID ShellColumnVolumeFreeSize = new SHCOLUMNID(fmtidVolume, 2);

   /// <summary>
   /// Shell column Volume percentage occupied
   /// </summary>
   public static readonly SHCOLUMNID ShellColumnVolumePercentageOccupied = new SHCOLUMNID(fmtidVolume, 5);

   /// <summary>
   /// Shell column Volume file system
   /// </summary>
   public static readonly SHCOLUMNID ShellColumnVolumeFilesystem = new SHCOLUMNID(fmtidVolume, 4);
   #endregion

   #region Miscellaneous
   /// <summary>
   /// Shell column Parent folder
   /// </summary>
   public static readonly SHCOLUMNID ShellColumnParentFolder = new SHCOLUMNID(fmtidParentFolder, 6);

   /// <summary>
   /// Shell column Folder name
   /// </summary>
   public static readonly SHCOLUMNID ShellColumnFolderName = new SHCOLUMNID(fmtidStorage, 2);

   /// <summary>
   /// Shell column Element type
   /// </summary>
   public static readonly SHCOLUMNID ShellColumnElementType = new SHCOLUMNID(fmtidShell, 11);

   /// <summary>
   /// Shell column Network address
   /// </summary>
   public static readonly SHCOLUMNID ShellColumnNetworkAddress = new SHCOLUMNID(fmtidShell, 4);
   #endregion

   #region Media
   /// <summary>
   /// Shell column Rating
   /// </summary>
   public static readonly SHCOLUMNID ShellColumnMediaRating = new SHCOLUMNID(fmtidMediaFileSummaryInformation, 9);

   /// <summary>
   /// Shell column Album
   /// </summary>
   public static readonly SHCOLUMNID ShellColumnMusicAlbum = new SHCOLUMNID(fmtidMusic, 4);

   /// <summary>
   /// Shell column Year
   /// </summary>
   public static readonly SHCOLUMNID ShellColumnMusicYear = new SHCOLUMNID(fmtidMusic, 5);

   /// <summary>
   /// Shell column Genre
   /// </summary>
   public static readonly SHCOLUMNID ShellColumnMusicGenre = new SHCOLUMNID(fmtidMusic, 11);

   /// <summary>
   /// Shell column Album artist
   /// </summary>
   public static readonly SHCOLUMNID ShellColumnMusicAlbumArtist = new SHCOLUMNID(fmtidMusic, 13);

   /// <summary>
   /// Shell column Artist
   /// </summary>
   public static readonly SHCOLUMNID ShellColumnMusicArtist = new SHCOLUMNID(fmtidMusic, 2);

   /// <summary>
   /// Shell column Beats per minute
   /// </summary>
   public static readonly SHCOLUMNID ShellColumnMusicBeatsPerMinute = new SHCOLUMNID(fmtidMusic, 35);

   /// <summary>
   /// Shell column Lyrics
   /// </summary>
   public static readonly SHCOLUMNID ShellColumnMusicLyrics = new SHCOLUMNID(fmtidMusic, 12);

   /// <summary>
   /// Shell column Track number
   /// </summary>
   public static readonly SHCOLUMNID ShellColumnMusicTitlenumber = new SHCOLUMNID(fmtidMusic, 7);

   /// <summary>
   /// Shell column Audio length
   /// </summary>
   public static readonly SHCOLUMNID ShellColumnAudioLength = new SHCOLUMNID(fmtidAudioSummaryInformation, 3);

   /// <summary>
   /// Shell column Audio bitrate
   /// </summary>
   public static readonly SHCOLUMNID ShellColumnAudioBitrate = new SHCOLUMNID(fmtidAudioSummaryInformation, 4);
   #endregion

   #region Summary information
   /// <summary>
   /// Shell column Keywords
   /// </summary>
   public static readonly SHCOLUMNID ShellColumnSummaryKeywords = new SHCOLUMNID(fmtidSummaryInformation, 5);

   /// <summary>
   /// Shell column Authors
   /// </summary>
   public static readonly SHCOLUMNID ShellColumnSummaryAuthors = new SHCOLUMNID(fmtidSummaryInformation, 4);

   /// <summary>
   /// Shell column Title
   /// </summary>
   public static readonly SHCOLUMNID ShellColumnSummaryTitle = new SHCOLUMNID(fmtidSummaryInformation, 2);

   /// <summary>
   /// Shell column Comments
   /// </summary>
   public static readonly SHCOLUMNID ShellColumnSummaryComments = new SHCOLUMNID(fmtidSummaryInformation, 6);

   /// <summary>
   /// Shell column Topic
   /// </summary>
   public static readonly SHCOLUMNID ShellColumnSummaryTopic = new SHCOLUMNID(fmtidSummaryInformation, 3);

   /// <summary>
   /// Shell column Owner
   /// </summary>
   public static readonly SHCOLUMNID ShellColumnOwner = new SHCOLUMNID(fmtidOwner, 4);

   /// <summary>
   /// Shell column Link target
   /// </summary>
   public static readonly SHCOLUMNID ShellColumnLinkTarget = new SHCOLUMNID(fmtidLink, 2);

   /// <summary>
   /// Shell column Category
   /// </summary>
   public static readonly SHCOLUMNID ShellColumnCategory = new SHCOLUMNID(fmtidCategory, 2);

   /// <summary>
   /// Shell column File description
   /// </summary>
   public static readonly SHCOLUMNID ShellColumnFileDescription = new SHCOLUMNID(fmtidVersionInfo, 3);
   #endregion

   #region Image
   /// <summary>
   /// Shell column Bit depth
   /// </summary>
   public static readonly SHCOLUMNID ShellColumnImageBitDepth = new SHCOLUMNID(fmtidImageSummaryInformation, 7);

   /// <summary>
   /// Shell column Dimensions
   /// </summary>
   public static readonly SHCOLUMNID ShellColumnImageDimensions = new SHCOLUMNID(fmtidImageSummaryInformation, 13);

   /// <summary>
   /// Shell column Horizontal resolution
   /// </summary>
   public static readonly SHCOLUMNID ShellColumnImageHorizontalResolution = new SHCOLUMNID(fmtidImageSummaryInformation, 5);

   /// <summary>
   /// Shell column Width
   /// </summary>
   public static readonly SHCOLUMNID ShellColumnImageHorizontalSize = new SHCOLUMNID(fmtidImageSummaryInformation, 3);

   /// <summary>
   /// Shell column Vertical resolution
   /// </summary>
   public static readonly SHCOLUMNID ShellColumnImageVerticalResolution = new SHCOLUMNID(fmtidImageSummaryInformation, 6);

   /// <summary>
   /// Shell column Height
   /// </summary>
   public static readonly SHCOLUMNID ShellColumnImageVerticalSize = new SHCOLUMNID(fmtidImageSummaryInformation, 4);

   /// <summary>
   /// Shell column Date imported
   /// </summary>
   public static readonly SHCOLUMNID ShellColumnImageDateImported = new SHCOLUMNID(fmtidPhoto, 18258);

   /// <summary>
   /// Shell column Color space
   /// </summary>
   public static readonly SHCOLUMNID ShellColumnImageColorSpace = new SHCOLUMNID(fmtidPhoto, 40961);

   /// <summary>
   /// Shell column Compression
   /// </summary>
   public static readonly SHCOLUMNID ShellColumnImageCompression = new SHCOLUMNID(fmtidPhoto, 259);
   #endregion

   #endregion Shell column IDs

}

}
